namespace PdfTool.Domain.Watermarking;

/// <summary>Parameters for adding header, footer, and page-number text via <see cref="IHeaderFooterStamper"/>.</summary>
/// <param name="Entries">The slot/template pairs to apply.</param>
/// <param name="FontFamily">The font family name used for all slots (e.g., "Arial", "Liberation Sans").</param>
/// <param name="FontSize">The font size in points.</param>
/// <param name="PageIndexes">Zero-based page indexes to stamp. Null means all pages.</param>
public sealed record HeaderFooterOptions(
    IReadOnlyList<HeaderFooterEntry> Entries,
    string FontFamily,
    double FontSize,
    IReadOnlyList<int>? PageIndexes)
{
    /// <summary>Gets a default options instance with Arial 9 pt and no entries.</summary>
    public static HeaderFooterOptions Default { get; } = new(
        Entries: [],
        FontFamily: "Arial",
        FontSize: 9,
        PageIndexes: null);
}
