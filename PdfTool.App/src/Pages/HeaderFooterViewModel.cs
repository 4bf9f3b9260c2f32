/*
 * Collects six slot texts, a font and a page selection, validates them, and hands them as one
 * HeaderFooterOptions to the stamper, which writes the stamped PDF to the chosen output path. The
 * shared PdfSource drives the flow. Its Loaded event proposes an output file beside the source and
 * clears any earlier result. Changes to its HasSource, or to any output property, re-evaluate
 * whether Apply may run. ApplyAsync checks options, pages and output before any work, then reports
 * success or failure through Result, which DismissResult clears.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.App.ViewModels;
using PdfTool.Domain.Watermarking;

namespace PdfTool.App.Pages;

/// <summary>Adds text to the page header and footer (the watermark sibling; see
/// <see cref="IHeaderFooterStamper"/>).</summary>
public sealed partial class HeaderFooterViewModel : ObservableObject
{
    private readonly IHeaderFooterStamper _stamper;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    // Each slot keeps its own text: plain text, with {page} / {pages} for placeholders.
    [ObservableProperty] private string _headerLeft = "";
    [ObservableProperty] private string _headerCenter = "";
    [ObservableProperty] private string _headerRight = "";
    [ObservableProperty] private string _footerLeft = "";
    /// <summary>
    /// Only the footer center starts filled, so a freshly opened page numbers every page with
    /// current and total without any typing.
    /// </summary>
    [ObservableProperty] private string _footerCenter = "{page} / {pages}";
    [ObservableProperty] private string _footerRight = "";

    [ObservableProperty] private string _fontFamily = HeaderFooterOptions.Default.FontFamily;
    [ObservableProperty] private double _fontSize = HeaderFooterOptions.Default.FontSize;

    [ObservableProperty] private string? _optionsError;
    /// <summary>
    /// Toggling this re-queries CanApply, so Apply is disabled while a run is in flight and
    /// re-enabled by the finally block.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ApplyCommand))] private bool _isApplying;
    [ObservableProperty] private UserMessage? _result;

    public HeaderFooterViewModel(
        PdfSource source,
        IHeaderFooterStamper stamper,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _stamper = stamper;
        _status = status;
        _loc = loc;
        _messages = messages;

        Source = source;
        Output = new OutputTarget(OutputKind.PdfFile, dialogs, loc);
        Pages = new PageSelection(messages);

        Source.Loaded += (_, _) =>
        {
            // Runs on every load and replaces the suggested output with a file in the source's
            // folder, named from the localized pattern and the source base name.
            Output.Suggest(Source.Folder, _loc.Format("HeaderFooter_DefaultFileName", Source.BaseName));
            Result = null;
        };
        Source.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(PdfSource.HasSource)) ApplyCommand.NotifyCanExecuteChanged();
        };
        // Any output change re-checks CanApply, since the command needs Output.HasPath.
        Output.PropertyChanged += (_, _) => ApplyCommand.NotifyCanExecuteChanged();
    }

    public PdfSource Source { get; }
    public OutputTarget Output { get; }
    public PageSelection Pages { get; }

    // Shared with the watermark page through the process-wide cache: enumerated once, on first use.
    public IReadOnlyList<string> FontFamilies => WatermarkViewModel.InstalledFonts.Value;

    // Editing an option clears a stale validation message.
    partial void OnHeaderLeftChanged(string value) => OptionsError = null;
    partial void OnHeaderCenterChanged(string value) => OptionsError = null;
    partial void OnHeaderRightChanged(string value) => OptionsError = null;
    partial void OnFooterLeftChanged(string value) => OptionsError = null;
    partial void OnFooterCenterChanged(string value) => OptionsError = null;
    partial void OnFooterRightChanged(string value) => OptionsError = null;
    partial void OnFontSizeChanged(double value) => OptionsError = null;

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private async Task ApplyAsync()
    {
        var entries = new List<HeaderFooterEntry>
        {
            new(HeaderFooterSlot.HeaderLeft, HeaderLeft),
            new(HeaderFooterSlot.HeaderCenter, HeaderCenter),
            new(HeaderFooterSlot.HeaderRight, HeaderRight),
            new(HeaderFooterSlot.FooterLeft, FooterLeft),
            new(HeaderFooterSlot.FooterCenter, FooterCenter),
            new(HeaderFooterSlot.FooterRight, FooterRight),
        };
        // The blank-text check wins over font size: with all six slots empty and a size of 0, only
        // the enter-text message shows. The size must lie in (0, 200]: 200 passes, while 0 and
        // 200.5 fail.
        OptionsError = entries.All(e => string.IsNullOrWhiteSpace(e.Template))
            ? _loc["HeaderFooter_EnterText"]
            : FontSize is <= 0 or > 200
                ? _loc["Validation_FontSize"]
                : null;

        // The checks short-circuit in order, so the overwrite prompt appears only after the
        // source, options, page range and output path have all passed. Any failure returns before
        // IsApplying or the status activity is touched.
        if (Source.Path is not { } sourcePath || OptionsError is not null
            || !Pages.TryResolve(Source.PageCount, out var pages)
            || !Output.Validate(sourcePath) || !Output.ConfirmOverwrite())
        {
            return;
        }

        IsApplying = true;
        Result = null;
        // Disposal at method exit ends the status activity whether the run succeeds, reports
        // failure or throws.
        using var activity = _status.BeginActivity(_loc.Format("HeaderFooter_Status_Applying", Source.Name));
        try
        {
            var options = new HeaderFooterOptions(entries, FontFamily, FontSize, pages);
            // The run cannot be cancelled from this screen.
            var save = await _stamper.ApplyAsync(sourcePath, options, Output.Path, CancellationToken.None);
            // A failure reported by the stamper and a thrown exception both yield the same
            // localized failure message. The first carries the stamper's error, the second the
            // exception.
            Result = save.Success
                ? new UserMessage(MessageSeverity.Success, _loc["HeaderFooter_Result_Success"], null, null, Output.Path)
                : _messages.OperationFailed("HeaderFooter_Result_Failed", save.Error);
        }
        catch (Exception ex)
        {
            Result = _messages.OperationFailed("HeaderFooter_Result_Failed", null, ex);
        }
        finally
        {
            IsApplying = false;
        }
    }

    /// <summary>
    /// Empty text and bad font sizes do not disable the command. ApplyAsync reports them through
    /// OptionsError instead.
    /// </summary>
    private bool CanApply() => Source.HasSource && !IsApplying && Output.HasPath;
}
