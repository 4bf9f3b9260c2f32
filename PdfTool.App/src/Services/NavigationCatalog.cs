/*
 * Holds the fixed list of sidebar entries. Each entry pairs an AppPage with localization keys for
 * its title and description, a glyph resource key and an availability flag. Get finds the entry
 * for a page.
 */
using System.Collections.Generic;
using System.Linq;

namespace PdfTool.App.Services;

/// <summary>
/// Every navigable page, in sidebar order. <see cref="NavigationItem.IsAvailable"/> is false
/// for the tools not available in this version (OCR / SmartSplit).
/// </summary>
public static class NavigationCatalog
{
    /// <summary>
    /// List order is the sidebar order, so inserting an entry here moves it in the sidebar. Ocr and
    /// SmartSplit are the only entries marked unavailable.
    /// </summary>
    public static IReadOnlyList<NavigationItem> Items { get; } =
    [
        new(AppPage.Home, "Nav_Home", "Home_Description", "Icon.Home", true),
        new(AppPage.Organize, "Nav_Organize", "Organize_Description", "Icon.Organize", true),
        new(AppPage.Merge, "Nav_Merge", "Merge_Description", "Icon.Merge", true),
        new(AppPage.Split, "Nav_Split", "Split_Description", "Icon.Split", true),
        new(AppPage.Compress, "Nav_Compress", "Compress_Description", "Icon.Compress", true),
        new(AppPage.Convert, "Nav_Convert", "Convert_Description", "Icon.Convert", true),
        new(AppPage.Stamp, "Nav_Stamp", "Stamp_Description", "Icon.Stamp", true),
        new(AppPage.Ocr, "Nav_Ocr", "Ocr_Description", "Icon.Ocr", false),
        new(AppPage.SmartFill, "Nav_SmartFill", "SmartFill_Description", "Icon.SmartFill", true),
        new(AppPage.SmartSplit, "Nav_SmartSplit", "SmartSplit_Description", "Icon.SmartSplit", false),
        new(AppPage.Batch, "Nav_Batch", "Batch_Description", "Icon.Batch", true),
        new(AppPage.Settings, "Nav_Settings", "Settings_Description", "Icon.Settings", true),
    ];

    /// <summary>
    /// Does a linear scan. First throws InvalidOperationException for a page that has no entry in
    /// Items.
    /// </summary>
    public static NavigationItem Get(AppPage page) => Items.First(i => i.Page == page);
}
