using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.App.Localization;

namespace PdfTool.App.Services;

/// <summary>
/// A panel entry derived from a <see cref="NavigationItem"/>. The localized
/// <see cref="Title"/>/<see cref="Description"/> are resolved for the current language and
/// re-evaluated on <see cref="ILocalizationService.LanguageChanged"/> so a live language
/// switch updates them without restarting.
/// </summary>
public sealed class ToolEntry : ObservableObject
{
    private readonly ILocalizationService _loc;

    public ToolEntry(NavigationItem item, ILocalizationService loc)
    {
        Item = item;
        _loc = loc;
        // The handler captures this entry and is never removed, so the entry lives as long as the
        // localization service does.
        loc.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Description));
        };
    }

    public NavigationItem Item { get; }

    public AppPage Page => Item.Page;

    /// <summary>
    /// The raw glyph key from the catalog entry.
    /// </summary>
    public string GlyphKey => Item.GlyphKey;

    public bool IsAvailable => Item.IsAvailable;

    /// <summary>
    /// Resolved on every read, so a change notification is all that is needed after a language
    /// switch.
    /// </summary>
    public string Title => _loc[Item.TitleKey];

    public string Description => _loc[Item.DescriptionKey];
}
