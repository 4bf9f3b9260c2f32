using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.App.ViewModels;
using PdfTool.Domain.Conversion;

namespace PdfTool.App.Pages;

/// <summary>
/// The Images → PDF tool: image files, in the order listed, become the pages of one new PDF.
/// </summary>
public sealed partial class ImagesToPdfViewModel : ObservableObject
{
    /// <summary>The extensions a drop accepts: those the image picker offers.</summary>
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif", ".webp"];

    /// <summary>The largest page side a PDF allows, in points (200 inches).</summary>
    private const double MaxPageSidePoints = 14400;

    /// <summary>The widest margin offered, in points (2 inches).</summary>
    private const double MaxMarginPoints = 144;

    private readonly IImagesToPdfConverter _converter;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    public ImagesToPdfViewModel(
        IImagesToPdfConverter converter,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _converter = converter;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;

        Output = new OutputTarget(OutputKind.PdfFile, dialogs, loc);
        PageSizes = EnumOptions.For<PdfPageSizePreset>(loc);
        Orientations = EnumOptions.For<PageOrientation>(loc);
        FitModes = EnumOptions.For<ImageFitMode>(loc);

        // Adding and removing change whether Convert can run, and the first image
        // decides where the PDF is suggested.
        Images.Items.CollectionChanged += (_, _) =>
        {
            ConvertCommand.NotifyCanExecuteChanged();
            if (Images.Items.Count > 0 && Path.GetDirectoryName(Images.Items[0].Path) is { } folder)
                Output.Suggest(folder, Path.GetFileNameWithoutExtension(Images.Items[0].Path) + ".pdf");
        };
        // CanConvert reads Output.HasPath.
        Output.PropertyChanged += (_, _) => ConvertCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The images to convert; their order is the page order.</summary>
    public FileList Images { get; } = new();

    public OutputTarget Output { get; }

    public IReadOnlyList<LocalizedEntry<PdfPageSizePreset>> PageSizes { get; }
    public IReadOnlyList<LocalizedEntry<PageOrientation>> Orientations { get; }
    public IReadOnlyList<LocalizedEntry<ImageFitMode>> FitModes { get; }

    [ObservableProperty] private PdfPageSizePreset _pageSize = ImagesToPdfOptions.Default.PageSize;
    [ObservableProperty] private PageOrientation _orientation = ImagesToPdfOptions.Default.Orientation;
    [ObservableProperty] private ImageFitMode _fitMode = ImagesToPdfOptions.Default.FitMode;
    [ObservableProperty] private double _marginPoints = ImagesToPdfOptions.Default.MarginPoints;

    /// <summary>The page size used with <see cref="PdfPageSizePreset.Custom"/>; A4 to begin with.</summary>
    [ObservableProperty] private double _customWidthPoints = 595;
    [ObservableProperty] private double _customHeightPoints = 842;

    /// <summary>A blocking problem with the margin or the custom size, or <c>null</c>.</summary>
    [ObservableProperty] private string? _optionsError;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ConvertCommand))]
    private bool _isConverting;

    [ObservableProperty] private UserMessage? _result;

    // Editing a validated option clears the previous validation message.
    partial void OnPageSizeChanged(PdfPageSizePreset value) => OptionsError = null;
    partial void OnMarginPointsChanged(double value) => OptionsError = null;
    partial void OnCustomWidthPointsChanged(double value) => OptionsError = null;
    partial void OnCustomHeightPointsChanged(double value) => OptionsError = null;

    [RelayCommand]
    private void Add() => AddImages(_dialogs.OpenImages());

    /// <summary>Only image files among the dropped files are added.</summary>
    [RelayCommand]
    private void Dropped(IReadOnlyList<string> paths) =>
        AddImages(paths.Where(p => ImageExtensions.Contains(Path.GetExtension(p), StringComparer.OrdinalIgnoreCase)).ToList());

    /// <summary>
    /// Adds the images at the end of the list. They are read only when converting, so a file the
    /// converter cannot read is reported then.
    /// </summary>
    private void AddImages(IReadOnlyList<string> paths)
    {
        if (paths.Count > 0) Result = null;
        foreach (var path in paths.Where(File.Exists))
        {
            var size = FileSizes.Format(new FileInfo(path).Length, _loc);
            Images.Items.Add(new MergeFileEntry(path, _loc.Format("Common_FileDetails", size, Path.GetDirectoryName(path))));
        }
    }

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanConvert))]
    private async Task ConvertAsync()
    {
        // The list is read once, so the PDF keeps this page order even if the list changes meanwhile.
        var inputs = Images.Items.Select(i => i.Path).ToArray();
        if (inputs.Length == 0 || !ValidateOptions() || !Output.Validate(inputs) || !Output.ConfirmOverwrite()) return;

        IsConverting = true;
        Result = null;
        using var _ = _status.BeginActivity(_loc["ImagesToPdf_Status_Converting"]);
        try
        {
            // The custom width and height are passed only with the custom size, which alone uses them.
            var custom = PageSize == PdfPageSizePreset.Custom;
            var options = new ImagesToPdfOptions(PageSize, Orientation, FitMode, MarginPoints,
                custom ? CustomWidthPoints : null, custom ? CustomHeightPoints : null);
            var outcome = await _converter.ConvertAsync(inputs, options, Output.Path, CancellationToken.None);
            Result = outcome.Success
                ? new UserMessage(MessageSeverity.Success, _loc["ImagesToPdf_Result_Success"], FilePath: Output.Path)
                : _messages.OperationFailed("ImagesToPdf_Result_Failed", outcome.Error);
        }
        catch (Exception ex) { Result = _messages.OperationFailed("ImagesToPdf_Result_Failed", exception: ex); }
        finally { IsConverting = false; }
    }

    private bool CanConvert() => Images.Items.Count > 0 && !IsConverting && Output.HasPath;

    /// <summary>
    /// The margin must be 0–144 pt; a custom page must be at most 14400 pt a side and wider and
    /// taller than its two margins, or the image would have no room.
    /// </summary>
    private bool ValidateOptions()
    {
        OptionsError = MarginPoints is < 0 or > MaxMarginPoints
            ? _loc["Validation_Margin"]
            : PageSize == PdfPageSizePreset.Custom
              && (Math.Min(CustomWidthPoints, CustomHeightPoints) <= 2 * MarginPoints
                  || Math.Max(CustomWidthPoints, CustomHeightPoints) > MaxPageSidePoints)
                ? _loc["Validation_PageSize"]
                : null;
        return OptionsError == null;
    }

}
