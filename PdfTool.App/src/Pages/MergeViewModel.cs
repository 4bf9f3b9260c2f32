using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.App.ViewModels;
using PdfTool.Application.Merging;
using PdfTool.Domain.Documents;

namespace PdfTool.App.Pages;

/// <summary>
/// Merge page: several PDFs, chosen or dropped, combined into one new file in the order listed.
/// </summary>
public sealed partial class MergeViewModel : ObservableObject
{
    private readonly MergeDocumentsUseCase _merge;
    private readonly IPdfDocumentFactory _factory;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    public MergeViewModel(
        MergeDocumentsUseCase merge,
        IPdfDocumentFactory factory,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _merge = merge;
        _factory = factory;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;

        Output = new OutputTarget(OutputKind.PdfFile, dialogs, loc);

        // Adding and removing change whether Merge can run, and the first file
        // decides where the merged file is suggested.
        Files.Items.CollectionChanged += (_, _) =>
        {
            MergeCommand.NotifyCanExecuteChanged();
            if (Files.Items.Count > 0 && Path.GetDirectoryName(Files.Items[0].Path) is { } folder)
                Output.Suggest(folder, _loc.Format("Merge_DefaultFileName", Path.GetFileNameWithoutExtension(Files.Items[0].Path)));
        };
        // CanMerge reads Output.HasPath.
        Output.PropertyChanged += (_, _) => MergeCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The files to merge; their order is the order of the merged pages.</summary>
    public FileList Files { get; } = new();

    public OutputTarget Output { get; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(MergeCommand))]
    private bool _isMerging;

    [ObservableProperty] private UserMessage? _result;

    [RelayCommand]
    private Task AddAsync() => AddFilesAsync(_dialogs.OpenPdfs());

    /// <summary>Only the PDFs among the dropped files are added.</summary>
    [RelayCommand]
    private Task DroppedAsync(IReadOnlyList<string> paths) =>
        AddFilesAsync(paths.Where(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).ToList());

    /// <summary>
    /// Opens each file for its page count, and adds it at the end of the list. A file that cannot
    /// be opened is left out and reported; the rest are still added.
    /// </summary>
    private async Task AddFilesAsync(IReadOnlyList<string> paths)
    {
        if (paths.Count > 0) Result = null;
        foreach (var path in paths)
        {
            try
            {
                int pageCount;
                await using (var document = await _factory.OpenAsync(path))
                    pageCount = document.PageCount;
                var size = FileSizes.Format(new FileInfo(path).Length, _loc);
                Files.Items.Add(new MergeFileEntry(path,
                    _loc.Format("Common_FileDetailsWithPages", size, pageCount, Path.GetDirectoryName(path))));
            }
            catch (Exception ex)
            {
                // The file name leads the details, since the message alone does not say which of
                // several added files failed.
                var failure = _messages.OpenFailed(ex);
                Result = failure with { Details = $"{Path.GetFileName(path)}: {failure.Details}" };
            }
        }
    }

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanMerge))]
    private async Task MergeAsync()
    {
        // The list is read once, so the merge keeps this order even if the list changes meanwhile.
        var inputs = Files.Items.Select(f => f.Path).ToArray();
        if (inputs.Length < 2 || !Output.Validate(inputs) || !Output.ConfirmOverwrite()) return;

        IsMerging = true;
        Result = null;
        using var _ = _status.BeginActivity(_loc.Format("Merge_Status_Merging", inputs.Length));
        try
        {
            var outcome = await _merge.MergeAsync(inputs, Output.Path, CancellationToken.None);
            Result = outcome.Success
                ? new UserMessage(MessageSeverity.Success, _loc.Format("Merge_Result_Success", inputs.Length), FilePath: Output.Path)
                : _messages.OperationFailed("Merge_Result_Failed", outcome.Error);
        }
        catch (Exception ex) { Result = _messages.OperationFailed("Merge_Result_Failed", exception: ex); }
        finally { IsMerging = false; }
    }

    /// <summary>A merge needs at least two files and somewhere to write.</summary>
    private bool CanMerge() => Files.Items.Count >= 2 && !IsMerging && Output.HasPath;

}
