using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

/// <summary>Selects which of two connected child VMs (watermark / header-footer) the shared view shows, and prefills its source.</summary>
public sealed partial class StampViewModel : ObservableObject, INavigationAware
{
    /// <summary>The sub-section identifiers the navigation service reports for this tool.</summary>
    public const string WatermarkSection = "watermark";
    /// <summary>
    /// These must match the section names the navigation service reports, or OnNavigatedTo keeps
    /// the current tool.
    /// </summary>
    public const string HeaderFooterSection = "header-footer";

    private readonly NavigationService _navigation;

    [ObservableProperty] private StampTool _tool;

    public StampViewModel(
        WatermarkViewModel watermark,
        HeaderFooterViewModel headerFooter,
        NavigationService navigation)
    {
        // Both children own PdfSources that the shared view binds to in turn; if they are two
        // distinct but identical models, whichever one is on screen is never the one being edited.
        if (!ReferenceEquals(watermark.Source, headerFooter.Source))
            throw new ArgumentException("Both tools must share the page's source file.", nameof(headerFooter));
        Watermark = watermark;
        HeaderFooter = headerFooter;
        _navigation = navigation;
    }

    /// <summary>
    /// Taking the source from Watermark serves both tools only because the constructor requires
    /// them to share one source.
    /// </summary>
    public PdfSource Source => Watermark.Source;

    public WatermarkViewModel Watermark { get; }
    public HeaderFooterViewModel HeaderFooter { get; }

    public async void OnNavigatedTo()
    {
        // An unrecognised or missing section leaves the last chosen tool on screen.
        Tool = _navigation.Section switch
        {
            WatermarkSection => StampTool.Watermark,
            HeaderFooterSection => StampTool.HeaderFooter,
            _ => Tool,
        };
        // The source is shared, so this one prefill serves both tools.
        await Source.PrefillFromWorkspaceAsync();
    }
}
