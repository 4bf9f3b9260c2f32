using CommunityToolkit.Mvvm.ComponentModel;

namespace PdfTool.App.Localization;

/// <summary>
/// Helpers to make an enum localizable in XAML. Provide a dictionary key convention
/// `Enum_{Type}_{Value}` and a `LocalizedEntry<T>` that re-reads the title on language change.
///
/// Example: `EnumOptions.For<ImageExportFormat>(loc)` produces entries whose Title is the
/// localized label (`Enum_ImageExportFormat_Png`) for the current culture and updates when
/// the user changes language.
/// </summary>
public static class EnumOptions
{
    /// <summary>Build a list of localized options for an enum (`Enum_{TypeName}_{Value}` keys).</summary>
    public static IReadOnlyList<LocalizedEntry<T>> For<T>(ILocalizationService loc) where T : struct, Enum
        => Enum.GetValues<T>().Select(value => new LocalizedEntry<T>(value, () => loc[$"Enum_{typeof(T).Name}_{value}"], loc)).ToList();
}

/// <summary>An enum value paired with a localized label + optional glyph (for icon buttons).</summary>
public sealed class LocalizedEntry<T> : ObservableObject
{
    private readonly Func<string> _title;

    public LocalizedEntry(T value, Func<string> title, ILocalizationService loc, string? glyphKey = null)
    {
        Value = value;
        _title = title;
        GlyphKey = glyphKey;
        // Through this handler the service holds a reference to each entry, so entries live as
        // long as the service.
        loc.LanguageChanged += (_, _) => OnPropertyChanged(nameof(Title));
    }

    public T Value { get; }
    /// <summary>Optional icon key (e.g. "Icon.Theme").</summary>
    public string? GlyphKey { get; }
    /// <summary>
    /// The label is not cached and is read again on every access, so it always reflects the current
    /// language.
    /// </summary>
    public string Title => _title();
}
