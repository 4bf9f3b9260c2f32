namespace PdfTool.App.Services;

/// <summary>A page in the sidebar: its title and description keys, icon key, and whether it can be used yet.</summary>
public sealed record NavigationItem(AppPage Page, string TitleKey, string DescriptionKey, string GlyphKey, bool IsAvailable)
{
    /// <summary>The tools that work out what a document holds, shown apart on Home.</summary>
    public bool IsSmartTool => Page is AppPage.SmartFill or AppPage.SmartSplit;
}
