using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Application.Documents;
using PdfTool.Domain.Documents;

namespace PdfTool.App.Pages;

/// <summary>
/// The input half of a tool page: one PDF chosen by drop or dialog, its page count and size,
/// and the unsaved-workspace warning. A page's source can be prefilled from the workspace document.
/// </summary>
public sealed partial class PdfSource : ObservableObject
{
    private readonly IPdfDocumentFactory _factory;
    private readonly DocumentWorkspaceService _workspace;
    private readonly IDialogService _dialogs;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    public PdfSource(
        IPdfDocumentFactory factory,
        DocumentWorkspaceService workspace,
        IDialogService dialogs,
        ILocalizationService loc,
        UserMessages messages)
    {
        _factory = factory;
        _workspace = workspace;
        _dialogs = dialogs;
        _loc = loc;
        _messages = messages;

        // The details line is localized, so a language switch re-formats it.
        loc.LanguageChanged += (_, _) => UpdateDetails();
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSource))] private string? _path;
    [ObservableProperty] private string? _name;
    [ObservableProperty] private string? _details;
    [ObservableProperty] private int _pageCount;
    [ObservableProperty] private bool _hasUnsavedChanges;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private UserMessage? _error;

    /// <summary>
    /// Kept so a language switch can re-format the details without reading the file again.
    /// </summary>
    private long _sizeBytes;

    /// <summary>Raised after a source loads.</summary>
    public event EventHandler? Loaded;

    public bool HasSource => Path != null;

    /// <summary>The folder the source lives in.</summary>
    public string? Folder => Path != null ? System.IO.Path.GetDirectoryName(Path) : null;

    /// <summary>The source's file name without its extension.</summary>
    public string? BaseName => Path != null ? System.IO.Path.GetFileNameWithoutExtension(Path) : null;

    [RelayCommand]
    private Task ChooseAsync()
    {
        var path = _dialogs.OpenPdf();
        // A cancelled dialog keeps the current source.
        return path == null ? Task.CompletedTask : LoadAsync(path);
    }

    [RelayCommand]
    private Task DroppedAsync(IReadOnlyList<string> paths)
    {
        // Only the first PDF among the dropped paths loads; a drop with no PDF changes nothing.
        var pdf = paths.FirstOrDefault(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
        return pdf == null ? Task.CompletedTask : LoadAsync(pdf);
    }

    [RelayCommand]
    private void DismissError() => Error = null;

    /// <summary>
    /// Opens the PDF at <paramref name="path"/>. A load failure sets <see cref="Error"/> to a
    /// <see cref="UserMessage"/> unless <paramref name="quiet"/> is set, so a stale workspace path
    /// doesn't punish a page that never asked for it.
    /// </summary>
    public async Task<bool> LoadAsync(string path, bool quiet = false)
    {
        IsLoading = true;
        // Cleared even on a quiet load, so a retry never shows an old failure.
        Error = null;

        try
        {
            // Fields are set only after OpenAsync succeeds, and the document is disposed straight
            // after, so the source keeps just the path and its facts.
            await using (var doc = await _factory.OpenAsync(path))
            {
                Path = path;
                Name = System.IO.Path.GetFileName(path);
                PageCount = doc.PageCount;
                _sizeBytes = new FileInfo(path).Length;
                UpdateDetails();
            }
            // Runs after Path changes, since the warning compares Path with the workspace file.
            RefreshUnsavedWarning();
            Loaded?.Invoke(this, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            // Every failure is caught and reported as false.
            if (!quiet) Error = _messages.OpenFailed(ex);
            return false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Takes the source from the workspace document when no file is chosen, then refreshes the
    /// unsaved-changes warning.
    /// </summary>
    public async Task PrefillFromWorkspaceAsync()
    {
        // A prefill never replaces a source the page already has.
        if (Path == null)
        {
            var sourcePath = _workspace.CurrentDocument?.SourcePath;
            if (sourcePath != null) await LoadAsync(sourcePath, quiet: true);
        }

        // Refreshed even when the source was already chosen, because the workspace may have gained
        // or saved edits since.
        RefreshUnsavedWarning();
    }

    private void UpdateDetails()
    {
        Details = Path == null
            ? null
            : _loc.Format("Common_FileDetailsWithPages", FileSizes.Format(_sizeBytes, _loc), PageCount, Folder);
    }

    /// <summary>
    /// Shown only when the source is the very file the workspace edits, and that file carries work
    /// not yet saved to disk.
    /// </summary>
    public void RefreshUnsavedWarning()
    {
        var doc = _workspace.CurrentDocument;
        // Paths are compared through IsSameFile, not plain string equality.
        HasUnsavedChanges = Path != null
            && doc is { HasUnsavedChanges: true, SourcePath: { } src }
            && OutputPaths.IsSameFile(src, Path);
    }
}
