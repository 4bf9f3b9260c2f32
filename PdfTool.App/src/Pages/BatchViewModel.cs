using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Application.Batch;
using PdfTool.Application.Operations;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Jobs;
using PdfTool.Domain.Optimization;
using PdfTool.Domain.Watermarking;

namespace PdfTool.App.Pages;

/// <summary>
/// Runs a chain of operations over many PDFs: Start queues one <see cref="PipelineJob"/> per file
/// on the job engine, and the engine's snapshots drive each row's status and the overall
/// progress. A preset keeps the chosen operations with their options under a name.
/// </summary>
public sealed partial class BatchViewModel : ObservableObject
{
    private readonly IJobEngine _engine;
    private readonly BatchOperations _operations;
    private readonly IBatchPresetStore _presetStore;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    // Open while any row is queued or processing.
    private IDisposable? _activity;
    // The folder of the last Start, offered by the summary at the end of a run.
    private string? _runFolder;

    public BatchViewModel(
        IJobEngine engine,
        BatchOperations operations,
        IBatchPresetStore presetStore,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _engine = engine;
        _operations = operations;
        _presetStore = presetStore;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;

        Output = new OutputTarget(OutputKind.Folder, dialogs, loc);
        Positions = EnumOptions.For<WatermarkPosition>(loc);
        Formats = EnumOptions.For<ImageExportFormat>(loc);
        Presets = new(presetStore.Load());
        // The options start from the preset defaults; the watermark text in the current language.
        Apply(new BatchPreset("", [], WatermarkText: loc["Watermark_DefaultText"]));

        // Snapshots come on the engine's threads, under its lock: they are posted to the UI thread,
        // never waited on. Subscribed once, for the life of this singleton.
        var dispatcher = System.Windows.Application.Current.Dispatcher;
        engine.Snapshot.Subscribe(new SnapshotObserver(snapshot => dispatcher.BeginInvoke(() => Show(snapshot))));
    }

    public ObservableCollection<BatchItem> Items { get; } = [];
    public OutputTarget Output { get; }
    public IReadOnlyList<LocalizedEntry<WatermarkPosition>> Positions { get; }
    public IReadOnlyList<LocalizedEntry<ImageExportFormat>> Formats { get; }
    public ObservableCollection<BatchPreset> Presets { get; }

    /// <summary>True while any file is queued or processing; the shell's close guard reads it.</summary>
    public bool IsRunning => Items.Any(i => i.IsActive);

    // The chain: one switch per operation, run in BatchOperationKind order.
    [ObservableProperty] private bool _compress;
    [ObservableProperty] private bool _watermark;
    [ObservableProperty] private bool _pageNumbers;
    [ObservableProperty] private bool _removeMetadata;
    [ObservableProperty] private bool _exportImages;
    [ObservableProperty] private bool _split;

    [ObservableProperty] private CompressionMode _compressMode;
    [ObservableProperty] private bool _grayscale;
    [ObservableProperty] private string _watermarkText = "";
    [ObservableProperty] private double _watermarkFontSize;
    [ObservableProperty] private double _watermarkOpacityPercent;
    [ObservableProperty] private double _watermarkRotation;
    [ObservableProperty] private WatermarkPosition _watermarkPosition;
    [ObservableProperty] private string _pageNumberTemplate = "";
    [ObservableProperty] private ImageExportFormat _imageFormat;
    [ObservableProperty] private int _imageDpi;
    [ObservableProperty] private int _pagesPerFile;

    [ObservableProperty] private string? _optionsError;
    [ObservableProperty] private double _overallPercent;
    [ObservableProperty] private UserMessage? _result;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SavePresetCommand))] private string _presetName = "";
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadPresetCommand), nameof(DeletePresetCommand))] private BatchPreset? _selectedPreset;

    // Export images and Split both write a folder, which only the last step may do: choosing one
    // drops the other.
    partial void OnExportImagesChanged(bool value) { if (value) Split = false; }
    partial void OnSplitChanged(bool value) { if (value) ExportImages = false; }

    // Editing a checked option clears a stale validation message.
    partial void OnWatermarkTextChanged(string value) => OptionsError = null;
    partial void OnWatermarkFontSizeChanged(double value) => OptionsError = null;
    partial void OnWatermarkOpacityPercentChanged(double value) => OptionsError = null;
    partial void OnPageNumberTemplateChanged(string value) => OptionsError = null;
    partial void OnImageDpiChanged(int value) => OptionsError = null;
    partial void OnPagesPerFileChanged(int value) => OptionsError = null;

    [RelayCommand]
    private void AddFiles() => Add(_dialogs.OpenPdfs());

    [RelayCommand]
    private void FilesDropped(IReadOnlyList<string> paths) => Add(paths);

    /// <summary>Adds the PDFs not in the list yet; other files are left out.</summary>
    private void Add(IEnumerable<string> paths)
    {
        foreach (var path in paths.Where(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
        {
            if (!Items.Any(i => OutputPaths.IsSameFile(i.Path, path))) Items.Add(new BatchItem(path));
        }

        // The output follows the first file's folder until the person picks one.
        if (Items.FirstOrDefault()?.Folder is { } folder) Output.Suggest(folder);
        Refresh();
    }

    /// <summary>Only a file not yet sent to the engine is removed here; the others leave with
    /// <see cref="ClearFinished"/>, which also clears them from the engine.</summary>
    [RelayCommand(CanExecute = nameof(CanRemove))]
    private void Remove(BatchItem item)
    {
        Items.Remove(item);
        Refresh();
    }

    private bool CanRemove(BatchItem? item) => item is { JobId: null };

    [RelayCommand(CanExecute = nameof(CanStart))]
    private void Start()
    {
        if (BuildSteps() is not { } steps || !Output.Validate()) return;

        Result = null;
        _runFolder = Output.Path;
        foreach (var item in Items.Where(i => i.Status == BatchItemStatus.Ready))
        {
            var job = new PipelineJob(item.Path, Output.Path, steps);
            // The engine's snapshots are handled on this thread after Start returns, when every row
            // already knows its job.
            item.JobId = job.Id;
            item.Status = BatchItemStatus.Queued;
            _engine.Enqueue(job);
        }

        Refresh();
    }

    private bool CanStart() => Items.Any(i => i.Status == BatchItemStatus.Ready);

    [RelayCommand(CanExecute = nameof(IsRunning))]
    private void Stop()
    {
        if (_dialogs.ConfirmStopBatch()) _engine.CancelAll();
    }

    [RelayCommand(CanExecute = nameof(HasFailed))]
    private void RetryFailed()
    {
        // The engine queues its failed jobs again at once; the rows follow now, so a Clear before
        // the next snapshot cannot drop a row whose job runs again.
        foreach (var item in Items.Where(i => i.Status == BatchItemStatus.Failed)) item.Status = BatchItemStatus.Queued;
        Result = null;
        _engine.RetryFailed();
        Refresh();
    }

    private bool HasFailed() => Items.Any(i => i.Status == BatchItemStatus.Failed);

    /// <summary>Removes the finished files from the list, and their jobs from the engine.</summary>
    [RelayCommand(CanExecute = nameof(HasFinished))]
    private void ClearFinished()
    {
        _engine.Clear();
        foreach (var item in Items.Where(i => i.IsFinished).ToList()) Items.Remove(item);
        Result = null;
        Refresh();
    }

    private bool HasFinished() => Items.Any(i => i.IsFinished);

    [RelayCommand]
    private void DismissResult() => Result = null;

    /// <summary>Saves the current choices under the name, replacing a preset of the same name.</summary>
    [RelayCommand(CanExecute = nameof(CanSavePreset))]
    private void SavePreset()
    {
        var preset = Current(PresetName.Trim());
        var presets = Presets.ToList();
        var index = presets.FindIndex(p => string.Equals(p.Name, preset.Name, StringComparison.CurrentCultureIgnoreCase));
        if (index >= 0) presets[index] = preset;
        else presets.Add(preset);
        if (!TrySavePresets(presets, "Batch_Preset_SaveFailed")) return;

        if (index >= 0) Presets[index] = preset;
        else Presets.Add(preset);
        SelectedPreset = preset;
    }

    private bool CanSavePreset() => !string.IsNullOrWhiteSpace(PresetName);

    [RelayCommand(CanExecute = nameof(HasSelectedPreset))]
    private void LoadPreset()
    {
        if (SelectedPreset is { } preset) Apply(preset);
    }

    /// <summary>Deletes the selected preset, so it is no longer kept across restarts.</summary>
    [RelayCommand(CanExecute = nameof(HasSelectedPreset))]
    private void DeletePreset()
    {
        if (SelectedPreset is not { } preset) return;
        if (!TrySavePresets(Presets.Where(p => p != preset).ToList(), "Batch_Preset_DeleteFailed")) return;

        Presets.Remove(preset);
        SelectedPreset = null;
    }

    /// <summary>Saves the whole list; on failure shows the message under <paramref name="failedKey"/>.</summary>
    private bool TrySavePresets(IReadOnlyList<BatchPreset> presets, string failedKey)
    {
        try
        {
            _presetStore.Save(presets);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Result = _messages.OperationFailed(failedKey, exception: ex);
            return false;
        }
    }

    private bool HasSelectedPreset() => SelectedPreset is not null;

    private BatchPreset Current(string name) => new(
        name, Chosen(), CompressMode, Grayscale, WatermarkText, WatermarkFontSize, WatermarkOpacityPercent,
        WatermarkRotation, WatermarkPosition, PageNumberTemplate, ImageFormat, ImageDpi, PagesPerFile);

    private void Apply(BatchPreset preset)
    {
        Compress = preset.Operations.Contains(BatchOperationKind.Compress);
        Watermark = preset.Operations.Contains(BatchOperationKind.Watermark);
        PageNumbers = preset.Operations.Contains(BatchOperationKind.PageNumbers);
        RemoveMetadata = preset.Operations.Contains(BatchOperationKind.RemoveMetadata);
        ExportImages = preset.Operations.Contains(BatchOperationKind.ExportImages);
        Split = preset.Operations.Contains(BatchOperationKind.Split);
        CompressMode = preset.CompressMode;
        Grayscale = preset.Grayscale;
        WatermarkText = preset.WatermarkText;
        WatermarkFontSize = preset.WatermarkFontSize;
        WatermarkOpacityPercent = preset.WatermarkOpacityPercent;
        WatermarkRotation = preset.WatermarkRotation;
        WatermarkPosition = preset.WatermarkPosition;
        PageNumberTemplate = preset.PageNumberTemplate;
        ImageFormat = preset.ImageFormat;
        ImageDpi = preset.ImageDpi;
        PagesPerFile = preset.PagesPerFile;
        PresetName = preset.Name;
        OptionsError = null;
    }

    private List<BatchOperationKind> Chosen() => Enum.GetValues<BatchOperationKind>().Where(kind => kind switch
    {
        BatchOperationKind.Compress => Compress,
        BatchOperationKind.Watermark => Watermark,
        BatchOperationKind.PageNumbers => PageNumbers,
        BatchOperationKind.RemoveMetadata => RemoveMetadata,
        BatchOperationKind.ExportImages => ExportImages,
        _ => Split,
    }).ToList();

    /// <summary>The steps of the chosen operations, or null with <see cref="OptionsError"/> set.</summary>
    private List<PipelineStep>? BuildSteps()
    {
        var chosen = Chosen();
        // The limits are those of the single-file pages.
        OptionsError = chosen.Count == 0 ? _loc["Batch_ChooseOperation"]
            : Watermark && string.IsNullOrWhiteSpace(WatermarkText) ? _loc["Watermark_EnterText"]
            : Watermark && WatermarkFontSize is <= 0 or > 1000 ? _loc["Validation_FontSize"]
            : Watermark && WatermarkOpacityPercent is < 1 or > 100 ? _loc["Validation_Opacity"]
            : PageNumbers && string.IsNullOrWhiteSpace(PageNumberTemplate) ? _loc["Batch_EnterPageNumbers"]
            : ExportImages && ImageDpi is < 36 or > 1200 ? _loc["Validation_Dpi"]
            : Split && PagesPerFile < 1 ? _loc["Validation_EveryN"]
            : null;
        return OptionsError is null ? chosen.Select(Step).ToList() : null;
    }

    /// <summary>One operation of <see cref="BatchOperations"/> with the options set on the page.</summary>
    private PipelineStep Step(BatchOperationKind kind) => kind switch
    {
        BatchOperationKind.Compress => new(_operations.Compress, new CompressOptions(CompressMode, Grayscale)),
        BatchOperationKind.Watermark => new(_operations.Watermark, TextWatermarkOptions.Default(WatermarkText.Trim()) with
        {
            FontSize = WatermarkFontSize,
            Opacity = WatermarkOpacityPercent / 100.0,
            RotationDegrees = WatermarkRotation,
            Position = WatermarkPosition,
        }),
        // The page numbers go in the footer's center, in the default font.
        BatchOperationKind.PageNumbers => new(_operations.HeaderFooter,
            HeaderFooterOptions.Default with { Entries = [new HeaderFooterEntry(HeaderFooterSlot.FooterCenter, PageNumberTemplate)] }),
        BatchOperationKind.RemoveMetadata => new(_operations.RemoveMetadata, new RemoveMetadataOptions()),
        // The last two write a folder named after the file ("{0}"); the export operation sets the
        // images' folder and prefix itself.
        BatchOperationKind.ExportImages => new(_operations.ExportImages,
            PdfToImagesOptions.Default("", "") with { Format = ImageFormat, Dpi = ImageDpi }, "{0}"),
        _ => new(_operations.Split, new SplitEveryNOptions(PagesPerFile), "{0}"),
    };

    /// <summary>Copies a snapshot into the rows of its jobs; jobs of rows no longer listed are skipped.</summary>
    private void Show(JobEngineSnapshot snapshot)
    {
        var rows = Items.Where(i => i.JobId is not null).ToDictionary(i => i.JobId!.Value);
        foreach (var entry in snapshot.Jobs)
        {
            if (!rows.TryGetValue(entry.Id, out var item)) continue;
            var failed = entry.Status == JobStatus.Failed;
            item.Status = entry.Status switch
            {
                JobStatus.Queued => BatchItemStatus.Queued,
                JobStatus.Processing => BatchItemStatus.Processing,
                JobStatus.Completed => BatchItemStatus.Completed,
                JobStatus.Failed => BatchItemStatus.Failed,
                _ => BatchItemStatus.Cancelled,
            };
            item.Percent = entry.PercentComplete;
            item.ErrorText = failed ? DescribeError(entry.ErrorCode) : null;
            item.ErrorDetails = failed ? entry.Error : null;
            item.OutputPath = entry.OutputPath;
        }

        OverallPercent = snapshot.GlobalPercentComplete;
        Refresh();
    }

    private string DescribeError(string? code) => _loc[code switch
    {
        OperationErrorCodes.InvalidInput => "Batch_Error_InvalidInput",
        OperationErrorCodes.FileSystem => "Batch_Error_FileSystem",
        _ => "Batch_Error_Engine",
    }];

    /// <summary>After the rows changed: the running flag, the status activity (with a summary when
    /// a run ends) and the commands.</summary>
    private void Refresh()
    {
        OnPropertyChanged(nameof(IsRunning));
        if (IsRunning && _activity is null)
        {
            _activity = _status.BeginActivity(_loc["Batch_Status_Running"]);
        }
        else if (!IsRunning && _activity is not null)
        {
            _activity.Dispose();
            _activity = null;
            Result = Summary();
        }

        StartCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
        RetryFailedCommand.NotifyCanExecuteChanged();
        ClearFinishedCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
    }

    private UserMessage Summary()
    {
        int Count(BatchItemStatus status) => Items.Count(i => i.Status == status);
        var failed = Count(BatchItemStatus.Failed);
        var cancelled = Count(BatchItemStatus.Cancelled);
        return new UserMessage(
            failed + cancelled == 0 ? MessageSeverity.Success : MessageSeverity.Warning,
            _loc.Format("Batch_Result", Count(BatchItemStatus.Completed), failed, cancelled),
            FolderPath: _runFolder);
    }

    private sealed class SnapshotObserver(Action<JobEngineSnapshot> next) : IObserver<JobEngineSnapshot>
    {
        public void OnNext(JobEngineSnapshot value) => next(value);

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
