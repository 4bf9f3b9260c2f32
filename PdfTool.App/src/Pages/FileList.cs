using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.ViewModels;

namespace PdfTool.App.Pages;

/// <summary>
/// An ordered list of input files, whose order is the output's order, with the selected row
/// removed or moved. The row is selected by position, so a file listed twice is still handled as
/// the row the person picked.
/// </summary>
public sealed partial class FileList : ObservableObject
{
    public FileList() => Items.CollectionChanged += (_, _) => NotifyCommands();

    public ObservableCollection<MergeFileEntry> Items { get; } = [];

    [ObservableProperty] private int _selectedIndex = -1;

    partial void OnSelectedIndexChanged(int value) => NotifyCommands();

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Remove()
    {
        var index = SelectedIndex;
        Items.RemoveAt(index);
        // The next row (or the new last one) is selected, so several rows can be removed in turn.
        SelectedIndex = Math.Min(index, Items.Count - 1);
    }

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    private void MoveUp() => MoveSelected(-1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MoveDown() => MoveSelected(1);

    private void MoveSelected(int offset)
    {
        var index = SelectedIndex;
        Items.Move(index, index + offset);
        SelectedIndex = index + offset;
    }

    private bool HasSelection() => SelectedIndex >= 0 && SelectedIndex < Items.Count;

    private bool CanMoveUp() => HasSelection() && SelectedIndex > 0;

    private bool CanMoveDown() => HasSelection() && SelectedIndex < Items.Count - 1;

    private void NotifyCommands()
    {
        RemoveCommand.NotifyCanExecuteChanged();
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
    }
}
