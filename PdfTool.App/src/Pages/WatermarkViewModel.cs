/*
 * Drives a page that burns a text watermark into a PDF. The constructor wires Source, Output and
 * the page selection together: a new load suggests an output file and clears the last result, and
 * changes to the source or the output refresh whether Apply can run. ApplyAsync checks the
 * options, the page range and the output path in turn. It then builds TextWatermarkOptions, awaits
 * the applier and shows the outcome as a Result banner. OptionsError holds the validation text,
 * and editing any of the validated fields clears it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Domain.Watermarking;

namespace PdfTool.App.Pages;

// Watermark page: burn a text watermark into every page of a PDF or a chosen range.
// Writes a new file to the chosen output path using the shared
// OutputTarget + PageSelection fragments.
public sealed partial class WatermarkViewModel : ObservableObject
{
    private readonly ITextWatermarkApplier _applier;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    public WatermarkViewModel(PdfSource source, ITextWatermarkApplier applier, IDialogService dialogs, IStatusService status, ILocalizationService loc, UserMessages messages)
    {
        _applier = applier;
        _status = status;
        _loc = loc;
        _messages = messages;

        Source = source;
        Output = new OutputTarget(OutputKind.PdfFile, dialogs, loc);
        Pages = new PageSelection(messages);
        Positions = EnumOptions.For<WatermarkPosition>(loc);
        // Assigning the backing field directly skips the generated setter, so OnTextChanged does
        // not fire while the object is being constructed.
        _text = loc["Watermark_DefaultText"];

        // Each time a document loads, an output name is proposed in its folder and the banner from
        // the previous document is cleared.
        Source.Loaded += (_, _) =>
        {
            Output.Suggest(Source.Folder, _loc.Format("Watermark_DefaultFileName", Source.BaseName));
            Result = null;
        };
        Source.PropertyChanged += (_, e) =>
        {
            // Of the Source properties, only HasSource feeds CanApply, so other property changes
            // are ignored.
            if (e.PropertyName == nameof(PdfSource.HasSource)) ApplyCommand.NotifyCanExecuteChanged();
        };
        // CanApply reads Output.HasPath, so any change to Output re-checks the command.
        Output.PropertyChanged += (_, _) => ApplyCommand.NotifyCanExecuteChanged();
    }

    public PdfSource Source { get; }
    public OutputTarget Output { get; }
    public PageSelection Pages { get; }

    public IReadOnlyList<LocalizedEntry<WatermarkPosition>> Positions { get; }

    // Installed font families, for the Font dropdown. Lazy so the font collection is only
    // enumerated once the Watermark page is actually used.
    internal static readonly Lazy<IReadOnlyList<string>> InstalledFonts = new(() =>
        System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.Source).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList());

    /// <summary>
    /// The first read enumerates the system fonts. Names that differ only by case collapse to one,
    /// and the list is sorted by the current culture.
    /// </summary>
    public IReadOnlyList<string> FontFamilies => InstalledFonts.Value;

    [ObservableProperty] private string _text;
    [ObservableProperty] private string _fontFamily = "Arial";
    [ObservableProperty] private double _fontSize = 48;
    /// <summary>
    /// This is kept as a percentage here and becomes a fraction only when the options are built, so
    /// 30 becomes 0.3.
    /// </summary>
    [ObservableProperty] private double _opacityPercent = 30;
    [ObservableProperty] private double _rotationDegrees = 45;
    [ObservableProperty] private WatermarkPosition _position;
    [ObservableProperty] private bool _tiled;
    [ObservableProperty] private bool _behindContent;
    [ObservableProperty] private string? _optionsError;           // validation banner (watermark options)

    /// <summary>
    /// Raising CanExecuteChanged here disables Apply while a run is in progress, which blocks a
    /// second concurrent run.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private bool _isApplying;
    [ObservableProperty] private UserMessage? _result;            // outcome banner (null = none yet)

    [RelayCommand]
    private void DismissResult() => Result = null;

    // Editing any option clears the (now-stale) validation banner.
    partial void OnTextChanged(string value) => OptionsError = null;
    /// <summary>
    /// These handlers cover exactly the three fields that ValidateOptions checks.
    /// </summary>
    partial void OnFontSizeChanged(double value) => OptionsError = null;
    partial void OnOpacityPercentChanged(double value) => OptionsError = null;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private async Task ApplyAsync()
    {
        // The guards run in order and stop before any work is done. Option errors are reported
        // before the page range and the output path are checked, and overwrite confirmation comes
        // last.
        var input = Source.Path;
        if (input is null) return;
        if (!ValidateOptions()) return;
        if (!Pages.TryResolve(Source.PageCount, out var targets)) return;
        if (!Output.Validate(input)) return;
        if (!Output.ConfirmOverwrite()) return;

        IsApplying = true;
        Result = null;
        // The status activity is disposed when the method exits, including when the apply fails.
        using var _ = _status.BeginActivity(_loc.Format("Watermark_Status_Applying", Source.Name));
        try
        {
            // Opacity is clamped to 0–100 before dividing, so 150 would become 1.0. The text is
            // trimmed, so surrounding spaces are not drawn.
            var options = new TextWatermarkOptions(
                Text.Trim(), FontFamily, FontSize, Math.Clamp(OpacityPercent, 0, 100) / 100.0,
                RotationDegrees, Position, Tiled, BehindContent, targets);
            // Passing CancellationToken.None means a run cannot be cancelled once it starts.
            var result = await _applier.ApplyAsync(input, options, Output.Path, CancellationToken.None);
            // The success banner carries Output.Path. A failed result and a thrown exception both
            // produce the same failure key.
            Result = result.Success
                ? new UserMessage(MessageSeverity.Success, _loc["Watermark_Result_Success"], null, null, Output.Path, null)
                : _messages.OperationFailed("Watermark_Result_Failed", result.Error);
        }
        catch (Exception ex) { Result = _messages.OperationFailed("Watermark_Result_Failed", exception: ex); }
        finally { IsApplying = false; }
    }

    private bool CanApply() => Source.HasSource && !IsApplying && Output.HasPath;

    // Shows a banner and returns false when the watermark options are unusable.
    private bool ValidateOptions()
    {
        // The first failing check sets the message. For example, a FontSize of 0 reports the
        // font-size error even if the opacity is also invalid. Opacity below 1 is rejected, so 0.5
        // fails here, even though ApplyAsync's clamp would allow 0.
        OptionsError =
            string.IsNullOrWhiteSpace(Text) ? _loc["Watermark_EnterText"]
            : FontSize <= 0 || FontSize > 1000 ? _loc["Validation_FontSize"]
            : OpacityPercent is < 1 or > 100 ? _loc["Validation_Opacity"]
            : null;
        return OptionsError is null;
    }
}
