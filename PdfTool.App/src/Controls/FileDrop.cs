/*
 * An attached property that makes an element a drop target for files: setting a command turns on
 * AllowDrop and hooks the drag handlers, and clearing it unhooks them. A drop hands the dropped
 * paths to the command that is read from the element at that moment.
 */
using System.Windows;
using System.Windows.Input;

namespace PdfTool.App.Controls;

/// <summary>
/// <c>controls:FileDrop.Command="{Binding DroppedCommand}"</c>: files dropped on the element are
/// handed to the command as a list of paths.
/// </summary>
public static class FileDrop
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(FileDrop), new PropertyMetadata(null, OnCommandChanged));

    public static ICommand? GetCommand(DependencyObject element) => (ICommand?)element.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject element, ICommand? value) => element.SetValue(CommandProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element) return;
        element.AllowDrop = e.NewValue is not null;
        // Handlers are removed before they are added, so replacing one command with another never
        // attaches them twice.
        element.DragOver -= OnDragOver;
        element.Drop -= OnDrop;
        if (e.NewValue is null) return;
        element.DragOver += OnDragOver;
        element.Drop += OnDrop;
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        // When the data holds no file list or CanExecute refuses, nothing runs, but the drop is
        // still marked handled.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths
            && GetCommand((DependencyObject)sender) is { } command && command.CanExecute(paths))
            command.Execute(paths);
        e.Handled = true;
    }
}
