using System.Globalization;

namespace PdfTool.App.Localization;

/// <summary>
/// Languages the app supports (en, it). Resolve falls back to the base language
/// when the culture has no match.
/// </summary>
public static class SupportedLanguages
{
    public const string Base = "en";

    public static IReadOnlyList<SupportedLanguage> All { get; } =
    [
        new("en"), new("it"),
    ];

    public static SupportedLanguage Resolve(CultureInfo culture)
    {
        // The match uses only the two-letter code, so a regional culture such as it-CH resolves to
        // "it".
        var match = All.FirstOrDefault(l => string.Equals(l.Code, culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));
        // First throws if Base is not in All, so "en" must stay listed.
        return match ?? All.First(l => l.Code == Base);
    }
}
