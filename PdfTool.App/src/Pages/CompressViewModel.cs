/*
 * Drives a page that writes a compressed copy of a PDF to a separate output file. A source comes
 * from the workspace's current document on arrival, from a file dialog, or from a drop, and each
 * route goes through LoadSource. LoadSource fills the display fields and proposes a unique default
 * output beside the source. Two flags work with the generated OutputPath change hook so that only
 * the user's own edits mark the output as chosen. CompressAsync validates the output, asks before
 * overwriting, runs the compressor under a status activity, and turns its outcome or any exception
 * into a Result message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Domain.Optimization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.Application.Documents;

namespace PdfTool.App.Pages;

/// <summary>Compression for reduced sharing size. The source is the open document,
/// or any PDF dropped onto the page; it is never modified in place.</summary>
public sealed partial class CompressViewModel : ObservableObject, INavigationAware
{
    private readonly IPdfCompressor _compressor;
    private readonly DocumentWorkspaceService _workspace;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    // True once the user has chosen an output location themselves; reselecting
    // the source document afterwards must not clobber that choice.
    private bool _outputChosenByUser;
    /// <summary>
    /// Set only around LoadSource's own write of OutputPath, so OnOutputPathChanged can tell that
    /// write apart from a user edit.
    /// </summary>
    private bool _settingOutputInternally;

    /// <summary>
    /// Changing the source refreshes HasSource and makes CompressCommand check again whether it can
    /// run.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSource)), NotifyCanExecuteChangedFor(nameof(CompressCommand))]
    private string? _sourcePath;

    [ObservableProperty] private string? _sourceName;
    [ObservableProperty] private string? _sourceDetails;
    [ObservableProperty] private bool _sourceHasUnsavedChanges;

    [ObservableProperty] private CompressionMode _mode = CompressionMode.Balanced;
    [ObservableProperty] private bool _grayscale;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CompressCommand))] private string _outputPath = "";
    [ObservableProperty] private string? _outputError;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CompressCommand))] private bool _isCompressing;
    [ObservableProperty] private UserMessage? _result;

    public CompressViewModel(
        IPdfCompressor compressor,
        DocumentWorkspaceService workspace,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _compressor = compressor;
        _workspace = workspace;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;
    }

    public bool HasSource => SourcePath is not null;

    public void OnNavigatedTo()
    {
        // Only an empty page picks up the workspace document; a source already selected is kept,
        // even if it is a different file.
        if (SourcePath is null && _workspace.CurrentDocument?.SourcePath is { } current)
        {
            LoadSource(current);
        }

        // Runs even when the source is kept, because the workspace document may have gained or
        // lost unsaved edits while the page was away.
        UpdateUnsavedWarning();
    }

    [RelayCommand]
    private void ChooseSource()
    {
        if (_dialogs.OpenPdf() is { } path)
        {
            LoadSource(path);
        }
    }

    [RelayCommand]
    private void SourceDropped(IReadOnlyList<string> paths)
    {
        // Only the first dropped path is used, and an empty drop does nothing.
        if (paths.Count > 0)
        {
            LoadSource(paths[0]);
        }
    }

    /// <summary>Selects the PDF the page compresses and derives a safe default
    /// output path beside it, unless the user already picked their own.</summary>
    public void LoadSource(string path)
    {
        SourcePath = path;
        SourceName = Path.GetFileName(path);
        // A path that does not exist still becomes the source, just without size and folder
        // details.
        SourceDetails = File.Exists(path)
            ? _loc.Format("Common_FileDetails", FileSizes.Format(new FileInfo(path).Length, _loc), Path.GetDirectoryName(path)!)
            : null;
        // Clears a result from the previous source so it is not shown against the new one.
        Result = null;
        UpdateUnsavedWarning();

        // When GetDirectoryName yields null, the existing output path is left as it is.
        if (!_outputChosenByUser && Path.GetDirectoryName(path) is { } folder)
        {
            _settingOutputInternally = true;
            OutputPath = OutputPaths.Unique(folder, _loc.Format("Compress_DefaultFileName", Path.GetFileNameWithoutExtension(path)));
            _settingOutputInternally = false;
        }
    }

    [RelayCommand]
    private void BrowseOutput()
    {
        // A blank output path opens the dialog with no starting folder.
        var directory = string.IsNullOrWhiteSpace(OutputPath) ? null : Path.GetDirectoryName(OutputPath);
        if (_dialogs.SavePdf(Path.GetFileName(OutputPath), directory) is { } path)
        {
            OutputPath = path;
        }
    }

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanCompress))]
    private async Task CompressAsync()
    {
        if (SourcePath is not { } source)
        {
            return;
        }

        // The error is stored for display, while declining the overwrite prompt just stops without
        // setting an error.
        OutputError = ValidateOutput(source);
        if (OutputError is not null || (File.Exists(OutputPath) && !_dialogs.ConfirmOverwrite(OutputPath)))
        {
            return;
        }

        IsCompressing = true;
        Result = null;

        // The activity is disposed at the end of the method, after the finally block, so the
        // status indicator covers the whole run.
        using var _ = _status.BeginActivity(_loc.Format("Compress_Status_Compressing", SourceName ?? ""));
        try
        {
            // No cancellation is offered, so the run always ends in completion or failure.
            var outcome = await _compressor.CompressAsync(source, new CompressOptions(Mode, Grayscale), OutputPath, CancellationToken.None);
            Result = outcome.Success ? DescribeResult(outcome) : _messages.OperationFailed("Compress_Result_Failed", outcome.Error);
        }
        catch (Exception exception)
        {
            // Any thrown exception becomes a failure message instead of escaping the command.
            Result = _messages.OperationFailed("Compress_Result_Failed", exception: exception);
        }
        finally
        {
            IsCompressing = false;
        }
    }

    /// <summary>
    /// The change notifications on SourcePath, OutputPath and IsCompressing make the command check
    /// this again, so the button stays disabled during a run.
    /// </summary>
    private bool CanCompress() => HasSource && !IsCompressing && !string.IsNullOrWhiteSpace(OutputPath);

    /// <summary>A run that finished but actually grew the file, or recompressed nothing,
    /// is reported as "no reduction" information rather than a success claiming a
    /// saving that doesn't exist.</summary>
    public UserMessage DescribeResult(CompressResult result)
    {
        var before = FileSizes.Format(result.OriginalSizeBytes, _loc);
        var after = FileSizes.Format(result.NewSizeBytes, _loc);

        // For example, 2,000,000 bytes down to 1,500,000 with 3 images recompressed is a success,
        // but an equal or larger size, or zero images, gives the info message.
        if (result.ImagesRecompressed == 0 || result.NewSizeBytes >= result.OriginalSizeBytes)
        {
            return new UserMessage(MessageSeverity.Info, _loc["Compress_Result_NoGain_Title"], _loc.Format("Compress_Result_NoGain_Text", before, after), null, OutputPath);
        }

        // Share of the original removed: 100 × (2,000,000 − 1,500,000) / 2,000,000 = 25; the check
        // above ensures the original is larger than the new size here.
        var saving = 100.0 * (result.OriginalSizeBytes - result.NewSizeBytes) / result.OriginalSizeBytes;
        return new UserMessage(MessageSeverity.Success, _loc["Compress_Result_Success_Title"], _loc.Format("Compress_Result_Success_Text", before, after, saving, result.ImagesRecompressed), null, OutputPath);
    }

    private string? ValidateOutput(string source)
    {
        // Checks run in order and the first failure is returned; the extension test ignores case,
        // so "REPORT.PDF" passes.
        if (!OutputPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            return _loc["Validation_Output_NotPdf"];
        }

        var directory = Path.GetDirectoryName(OutputPath);
        // A bare file name has an empty directory part and is rejected here instead of being
        // resolved against the working directory.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            return _loc["Validation_Output_FolderMissing"];
        }

        // Writing onto the source file itself is refused.
        return OutputPaths.IsSameFile(source, OutputPath) ? _loc["Validation_Output_IsInput"] : null;
    }

    // The compressor reads SourcePath from disk, never the open document's dirty bytes.
    private void UpdateUnsavedWarning() =>
        SourceHasUnsavedChanges = SourcePath is not null
            && _workspace.CurrentDocument is { HasUnsavedChanges: true } document
            && document.SourcePath is { } current
            && OutputPaths.IsSameFile(current, SourcePath);

    partial void OnOutputPathChanged(string value)
    {
        // Any edit clears a stale validation message.
        OutputError = null;
        if (!_settingOutputInternally)
        {
            // Clearing the path by hand hands it back to LoadSource's default, while any non-blank
            // path, including one from BrowseOutput, locks it.
            _outputChosenByUser = !string.IsNullOrWhiteSpace(value);
        }
    }
}
