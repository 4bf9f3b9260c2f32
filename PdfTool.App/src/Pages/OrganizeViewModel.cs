using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Application.Documents;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Rendering;

namespace PdfTool.App.Pages;

/// <summary>
/// The Organize page: the workspace document's pages as thumbnails, and the edits on the selected
/// pages (rotate, delete, duplicate, move, crop, extract), inserting another PDF, undo, redo and
/// save. The document is the workspace's, so the other tools see the same one. Outcomes and
/// failures go to the status bar, since an open started from Home or the command line has no page
/// of its own on screen.
/// </summary>
public sealed partial class OrganizeViewModel : ObservableObject
{
    private readonly DocumentWorkspaceService _workspace;
    private readonly IThumbnailProvider _thumbnails;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly NavigationService _navigation;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;
    private readonly Dispatcher _dispatcher;

    /// <summary>One thumbnail subscription per page, disposed whenever the pages are rebuilt.</summary>
    private readonly List<IDisposable> _subscriptions = [];

    /// <summary>The document registered with the thumbnail provider, unregistered when it is replaced.</summary>
    private DocumentId? _registered;

    [ObservableProperty] private string? _documentName;
    [ObservableProperty] private bool _hasUnsavedChanges;

    /// <summary>True while an edit, save or extract runs, so no second one starts meanwhile.</summary>
    [ObservableProperty] private bool _isBusy;

    public OrganizeViewModel(
        DocumentWorkspaceService workspace,
        IThumbnailProvider thumbnails,
        IDialogService dialogs,
        IStatusService status,
        NavigationService navigation,
        ILocalizationService loc,
        UserMessages messages)
    {
        _workspace = workspace;
        _thumbnails = thumbnails;
        _dialogs = dialogs;
        _status = status;
        _navigation = navigation;
        _loc = loc;
        _messages = messages;
        // Built while the shell starts, on the UI thread; thumbnails are handed to it.
        _dispatcher = Dispatcher.CurrentDispatcher;
        _workspace.DocumentChanged += OnDocumentChanged;
    }

    public ObservableCollection<PageThumbnailViewModel> Pages { get; } = [];

    public bool HasDocument => _workspace.CurrentDocument is not null;

    [RelayCommand]
    private Task OpenAsync() => _dialogs.OpenPdf() is { } path ? OpenPathAsync(path) : Task.CompletedTask;

    /// <summary>Only the first PDF among the dropped paths opens; a drop with no PDF changes nothing.</summary>
    [RelayCommand]
    private Task OpenDroppedAsync(IReadOnlyList<string> paths) =>
        paths.FirstOrDefault(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) is { } pdf
            ? OpenPathAsync(pdf) : Task.CompletedTask;

    /// <summary>
    /// Opens <paramref name="path"/> as the workspace document and shows this page, after asking
    /// about unsaved changes in the document open now. The pages are rebuilt by OnDocumentChanged.
    /// </summary>
    public async Task OpenPathAsync(string path)
    {
        if (!await ResolveUnsavedChangesAsync()) return;

        using var _ = _status.BeginActivity(_loc.Format("Organize_Status_Opening", Path.GetFileName(path)));
        try
        {
            await _workspace.OpenAsync(path, CancellationToken.None);
            _navigation.NavigateTo(AppPage.Organize);
        }
        catch (Exception exception)
        {
            _status.Show(_messages.OpenFailed(exception));
        }
    }

    /// <summary>
    /// True when the open document may be replaced: it has no unsaved changes, or the person saves
    /// them (through Save As for a document with no file) or discards them. Cancel, or a save that
    /// fails or is cancelled, keeps it. The shell's close guard asks the same.
    /// </summary>
    public async Task<bool> ResolveUnsavedChangesAsync()
    {
        if (_workspace.CurrentDocument is not { HasUnsavedChanges: true }) return true;
        return _dialogs.ConfirmUnsavedChanges(DocumentName ?? _loc["Organize_Untitled"]) switch
        {
            UnsavedChangesChoice.Save => await SaveDocumentAsync(saveAs: false),
            UnsavedChangesChoice.Discard => true,
            _ => false,
        };
    }

    [RelayCommand(CanExecute = nameof(CanEditDocument))]
    private Task SaveAsync() => SaveDocumentAsync(saveAs: false);

    [RelayCommand(CanExecute = nameof(CanEditDocument))]
    private Task SaveAsAsync() => SaveDocumentAsync(saveAs: true);

    /// <summary>Saves in place, or through the save dialog for Save As and for a document with no
    /// file. True once saved.</summary>
    private async Task<bool> SaveDocumentAsync(bool saveAs)
    {
        if (_workspace.CurrentDocument is not { } document) return false;
        var inPlace = !saveAs && document.SourcePath is not null;
        var target = inPlace ? document.SourcePath
            : _dialogs.SavePdf(DocumentName ?? _loc["Organize_Untitled"], Path.GetDirectoryName(document.SourcePath));
        if (target is null) return false;

        IsBusy = true;
        using var _ = _status.BeginActivity(_loc.Format("Organize_Status_Saving", Path.GetFileName(target)));
        try
        {
            var saved = inPlace
                ? await _workspace.SaveAsync(CancellationToken.None)
                : await _workspace.SaveAsAsync(target, CancellationToken.None);
            _status.Show(saved.Success
                ? new UserMessage(MessageSeverity.Success, _loc["Organize_Result_Saved"], FilePath: target)
                : _messages.OperationFailed("Organize_Result_SaveFailed", saved.Error));
            return saved.Success;
        }
        catch (Exception exception)
        {
            _status.Show(_messages.OperationFailed("Organize_Result_SaveFailed", exception: exception));
            return false;
        }
        finally
        {
            IsBusy = false;
            RefreshState();
        }
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        _workspace.CurrentDocument?.Undo();
        Redraw(null);
    }

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        _workspace.CurrentDocument?.Redo();
        Redraw(null);
    }

    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task RotateLeftAsync() => RotateAsync(RotationDegrees.Rotate270);

    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task RotateRightAsync() => RotateAsync(RotationDegrees.Rotate90);

    private Task RotateAsync(RotationDegrees degrees)
    {
        var selected = SelectedIndexes();
        return EditAsync((document, ct) => document.RotatePagesAsync(selected, degrees, ct), selected);
    }

    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task DeleteAsync()
    {
        var selected = SelectedIndexes();
        return EditAsync((document, ct) => document.DeletePagesAsync(selected, ct));
    }

    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task DuplicateAsync()
    {
        var selected = SelectedIndexes();
        return EditAsync((document, ct) => document.DuplicatePagesAsync(selected, ct));
    }

    /// <summary>
    /// Moves the selected pages, in their order, to <paramref name="targetIndex"/>: an insertion
    /// point among the pages as shown (0 before the first page, Pages.Count after the last). With
    /// pages 2 and 3 of 0–4 selected, 0 gives 2, 3, 0, 1, 4. The moved pages stay selected.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task MoveSelectedAsync(int targetIndex)
    {
        var selected = SelectedIndexes();
        var others = Enumerable.Range(0, Pages.Count).Except(selected).ToList();
        var before = others.Count(index => index < targetIndex);
        var order = others.Take(before).Concat(selected).Concat(others.Skip(before)).ToList();
        // A drop that leaves every page where it was is not recorded as an edit.
        if (order.SequenceEqual(Enumerable.Range(0, order.Count))) return Task.CompletedTask;
        return EditAsync((document, ct) => document.ReorderPagesAsync(order, ct), Enumerable.Range(before, selected.Count).ToList());
    }

    /// <summary>Inserts every page of a chosen PDF after the last selected page, or at the end when
    /// nothing is selected.</summary>
    [RelayCommand(CanExecute = nameof(CanEditDocument))]
    private Task InsertFromFileAsync()
    {
        if (_dialogs.OpenPdf() is not { } path) return Task.CompletedTask;
        var selected = SelectedIndexes();
        var atIndex = selected.Count > 0 ? selected[^1] + 1 : Pages.Count;
        return EditAsync((_, ct) => _workspace.InsertFromFileAsync(path, atIndex, ct), failedKey: "Organize_Result_InsertFailed");
    }

    /// <summary>The dialog starts from the first selected page's size; the region is applied to
    /// every selected page.</summary>
    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private Task CropAsync()
    {
        var selected = SelectedIndexes();
        var page = _workspace.CurrentDocument!.Pages[selected[0]];
        if (_dialogs.AskCrop(page.WidthPoints, page.HeightPoints) is not { } crop) return Task.CompletedTask;
        return EditAsync((document, ct) => document.CropPagesAsync(selected, crop.Region, crop.Box, ct), selected);
    }

    /// <summary>Saves the selected pages as a new PDF; the open document is left as it is.</summary>
    [RelayCommand(CanExecute = nameof(CanEditSelection))]
    private async Task ExtractAsync()
    {
        var selected = SelectedIndexes();
        var source = _workspace.CurrentDocument!.SourcePath;
        var name = _loc.Format("Organize_ExtractFileName", Path.GetFileNameWithoutExtension(DocumentName));
        if (_dialogs.SavePdf(name, Path.GetDirectoryName(source)) is not { } target) return;

        IsBusy = true;
        using var _ = _status.BeginActivity(_loc["Organize_Status_Extracting"]);
        try
        {
            var saved = await _workspace.ExtractPagesAsync(selected, target, CancellationToken.None);
            _status.Show(saved.Success
                ? new UserMessage(MessageSeverity.Success, _loc.Format("Organize_Result_Extracted", selected.Count), FilePath: target)
                : _messages.OperationFailed("Organize_Result_ExtractFailed", saved.Error));
        }
        catch (Exception exception)
        {
            _status.Show(_messages.OperationFailed("Organize_Result_ExtractFailed", exception: exception));
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Runs one edit of the open document, then redraws the pages with <paramref name="select"/>
    /// selected. Redrawn after a failure too, since the document may have changed before it failed.
    /// </summary>
    private async Task EditAsync(Func<IPdfDocument, CancellationToken, Task> edit,
        IReadOnlyCollection<int>? select = null, string failedKey = "Organize_Result_EditFailed")
    {
        if (_workspace.CurrentDocument is not { } document) return;
        IsBusy = true;
        using var _ = _status.BeginActivity(_loc["Organize_Status_Working"]);
        try
        {
            await edit(document, CancellationToken.None);
        }
        catch (Exception exception)
        {
            _status.Show(_messages.OperationFailed(failedKey, exception: exception));
            select = null;
        }
        finally
        {
            IsBusy = false;
        }
        Redraw(select);
    }

    /// <summary>The thumbnails cached for the document show its pages before the edit, so they go.</summary>
    private void Redraw(IReadOnlyCollection<int>? select)
    {
        if (_workspace.CurrentDocument is { } document) _thumbnails.InvalidateCache(document.Id);
        RebuildPages(select);
    }

    /// <summary>
    /// Raised on open (and close): the new document replaces the old one with the thumbnail
    /// provider before the old one is disposed by the workspace.
    /// </summary>
    private void OnDocumentChanged(object? sender, EventArgs e)
    {
        DisposeSubscriptions();
        if (_registered is { } previous) _thumbnails.UnregisterDocument(previous);
        _registered = _workspace.CurrentDocument?.Id;
        if (_workspace.CurrentDocument is { } document) _thumbnails.RegisterDocument(document);
        RebuildPages(null);
    }

    /// <summary>One thumbnail per page of the open document, each fed by its own subscription.</summary>
    private void RebuildPages(IReadOnlyCollection<int>? select)
    {
        DisposeSubscriptions();
        Pages.Clear();
        if (_workspace.CurrentDocument is { } document)
        {
            for (var index = 0; index < document.PageCount; index++)
            {
                var page = new PageThumbnailViewModel(index, _loc.Format("Organize_PageName", index + 1))
                {
                    IsSelected = select?.Contains(index) == true,
                };
                page.PropertyChanged += OnPagePropertyChanged;
                Pages.Add(page);
                _subscriptions.Add(_thumbnails.GetThumbnail(document.Id, index, ThumbnailSize.Medium)
                    .Subscribe(new ThumbnailObserver(page, _dispatcher)));
            }
        }
        RefreshState();
    }

    private void DisposeSubscriptions()
    {
        foreach (var subscription in _subscriptions) subscription.Dispose();
        _subscriptions.Clear();
    }

    private void OnPagePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PageThumbnailViewModel.IsSelected)) NotifyCommands();
    }

    private void RefreshState()
    {
        var document = _workspace.CurrentDocument;
        DocumentName = document is null ? null
            : document.SourcePath is { } path ? Path.GetFileName(path) : _loc["Organize_Untitled"];
        HasUnsavedChanges = document?.HasUnsavedChanges == true;
        OnPropertyChanged(nameof(HasDocument));
        NotifyCommands();
    }

    partial void OnIsBusyChanged(bool value) => NotifyCommands();

    private void NotifyCommands()
    {
        SaveCommand.NotifyCanExecuteChanged();
        SaveAsCommand.NotifyCanExecuteChanged();
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        RotateLeftCommand.NotifyCanExecuteChanged();
        RotateRightCommand.NotifyCanExecuteChanged();
        DeleteCommand.NotifyCanExecuteChanged();
        DuplicateCommand.NotifyCanExecuteChanged();
        MoveSelectedCommand.NotifyCanExecuteChanged();
        InsertFromFileCommand.NotifyCanExecuteChanged();
        CropCommand.NotifyCanExecuteChanged();
        ExtractCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The selected pages' indexes in ascending order.</summary>
    private List<int> SelectedIndexes() => Pages.Where(p => p.IsSelected).Select(p => p.PageIndex).ToList();

    private bool CanEditDocument() => HasDocument && !IsBusy;

    private bool CanEditSelection() => CanEditDocument() && Pages.Any(p => p.IsSelected);

    private bool CanUndo() => CanEditDocument() && _workspace.CurrentDocument!.CanUndo;

    private bool CanRedo() => CanEditDocument() && _workspace.CurrentDocument!.CanRedo;
}
