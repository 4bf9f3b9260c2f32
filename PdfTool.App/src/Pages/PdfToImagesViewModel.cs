/*
 * Renders chosen pages of a PDF to image files. A PdfSource supplies the document, a PageSelection
 * resolves which pages to render, and an OutputTarget supplies the destination folder. When a
 * source loads, the output folder and file-name prefix are suggested from it. The export command
 * checks the options, the pages and the output in that order, asks before overwriting existing
 * files, and passes a PdfToImagesOptions to the exporter. It then folds the per-page outcomes into
 * one Result message, and it can only run while a source is loaded and no export is in progress.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Documents;
using PdfTool.PdfEngine;

namespace PdfTool.App.Pages;

/// <summary>
/// View model for the PDF → Images tool: render every selected page to PNG or JPEG.
/// </summary>
public sealed partial class PdfToImagesViewModel : ObservableObject
{
    private readonly IPdfToImagesExporter _exporter;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    [ObservableProperty] private ImageExportFormat _format;
    /// <summary>
    /// ValidateOptions accepts 36 to 1200 DPI.
    /// </summary>
    [ObservableProperty] private int _dpi = 150;
    /// <summary>
    /// Checked for the range 1 to 100 only when Format is Jpeg; other formats ignore it.
    /// </summary>
    [ObservableProperty] private int _jpegQuality = 90;
    [ObservableProperty] private string _fileNamePrefix = "";

    /// <summary>
    /// Re-queries ExportCommand's CanExecute so the command disables while an export runs and
    /// re-enables afterwards.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private bool _isExporting;

    [ObservableProperty] private UserMessage _result;

    /// <summary>
    /// A blocking problem with the export options — an out-of-range DPI/quality or a malformed file
    /// name prefix — or <c>null</c> when the options are exportable.
    /// </summary>
    [ObservableProperty] private string _optionsError;

    public PdfToImagesViewModel(
        IPdfToImagesExporter exporter,
        IPdfDocumentFactory factory,
        Application.Documents.DocumentWorkspaceService workspace,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _exporter = exporter;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;

        Source = new PdfSource(factory, workspace, dialogs, loc, messages);
        Output = new OutputTarget(OutputKind.Folder, dialogs, loc);
        Pages = new PageSelection(messages);
        Formats = EnumOptions.For<ImageExportFormat>(loc);

        // Default the file-name prefix to the source file's base name, keeping the current
        // prefix when the source has none.
        Source.Loaded += (_, _) =>
        {
            Output.Suggest(Source.Folder);
            FileNamePrefix = Source.BaseName ?? FileNamePrefix;
            Result = null;
        };

        Source.PropertyChanged += (_, e) =>
        {
            // CanExport reads HasSource from another object, so its changes have to be relayed to
            // the command by hand.
            if (e.PropertyName == nameof(PdfSource.HasSource))
                ExportCommand.NotifyCanExecuteChanged();
        };
    }

    public PdfSource Source { get; }
    public OutputTarget Output { get; }
    public PageSelection Pages { get; }

    /// <summary>The export format choices, localized for the format combo box.</summary>
    public IReadOnlyList<LocalizedEntry<ImageExportFormat>> Formats { get; }

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        var path = Source.Path;
        // The checks short-circuit, so only the first failing one runs and reports its problem.
        if (path == null || !ValidateOptions()
            || !Pages.TryResolve(Source.PageCount, out var pages)
            || !Output.Validate())
            return;

        var prefix = FileNamePrefix.Trim();
        // A null page list means every page, so the plan uses indexes 0 to PageCount-1 (a 3-page
        // file gives 0, 1, 2). The exporter's own FileNameFor builds the names, so the overwrite
        // check sees the paths it will write.
        var plannedFiles = (pages ?? Enumerable.Range(0, Source.PageCount).ToList())
            .Select(i => Path.Combine(Output.Path,
                PdfToImagesExporter.FileNameFor(prefix, i, Source.PageCount, Format)))
            .ToList();
        // Declining the overwrite prompt returns before IsExporting or Result change, so the view
        // stays as it was.
        var overwriteCount = plannedFiles.Count(File.Exists);
        if (overwriteCount > 0 && !_dialogs.ConfirmOverwriteFiles(overwriteCount))
            return;

        IsExporting = true;
        Result = null;
        // The status activity is disposed when the method returns, after the finally block has
        // run.
        using var _ = _status.BeginActivity(_loc.Format("PdfToImages_Status_Exporting", plannedFiles.Count));

        try
        {
            var options = new PdfToImagesOptions(pages, Dpi, Format, JpegQuality, Output.Path, prefix);
            var outcomes = await _exporter.ExportAsync(path, options, CancellationToken.None);
            var successes = outcomes.Count(r => r.Success);
            var failures = outcomes.Count - successes;

            // For example, 10 outcomes with 2 failures give a Warning with the counts 8 and 2 and
            // each error message on its own line.
            Result = failures == 0
                ? new UserMessage(MessageSeverity.Success,
                    _loc.Format("PdfToImages_Result_Success", successes),
                    FolderPath: Output.Path)
                : new UserMessage(MessageSeverity.Warning,
                    _loc.Format("PdfToImages_Result_Partial", successes, failures),
                    _loc["Error_Operation_Text"],
                    string.Join(Environment.NewLine,
                        outcomes.Where(r => !r.Success).Select(r => r.Error)),
                    FolderPath: Output.Path);
        }
        catch (Exception ex)
        {
            // Catching the exception here turns it into a shown message instead of letting it
            // escape the async command.
            Result = _messages.OperationFailed("PdfToImages_Result_Failed", exception: ex);
        }
        finally
        {
            IsExporting = false;
        }
    }

    private bool CanExport() => Source.HasSource && !IsExporting;

    private bool ValidateOptions()
    {
        // The first failing rule wins, in this order: DPI, then JPEG quality, then prefix. The
        // prefix is checked before trimming, and only the trimmed value is used for export.
        OptionsError = Dpi is < 36 or > 1200
            ? _loc["Validation_Dpi"]
            : Format == ImageExportFormat.Jpeg && JpegQuality is < 1 or > 100
                ? _loc["Validation_JpegQuality"]
                : string.IsNullOrWhiteSpace(FileNamePrefix) || FileNamePrefix.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    ? _loc["Validation_FileNamePrefix"]
                    : null;
        return OptionsError == null;
    }

    // Editing any option clears the previous validation message.
    partial void OnDpiChanged(int value) => OptionsError = null;

    partial void OnJpegQualityChanged(int value) => OptionsError = null;

    partial void OnFileNamePrefixChanged(string value) => OptionsError = null;
}
