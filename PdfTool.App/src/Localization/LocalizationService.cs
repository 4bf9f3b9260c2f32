using System.ComponentModel;
using System.Globalization;
using System.Text.Json;

namespace PdfTool.App.Localization;

/// <summary>A language the app has a string table for.</summary>
public sealed record SupportedLanguage(string Code)
{
    /// <summary>The language's own name, capitalized: "English", "Italiano".</summary>
    public string DisplayName
    {
        get
        {
            var name = CultureInfo.GetCultureInfo(Code).NativeName;
            return char.ToUpper(name[0], CultureInfo.GetCultureInfo(Code)) + name[1..];
        }
    }
}

/// <summary>
/// The UI strings of the current language. A binding source for <c>{loc:Tr Key}</c>: a language
/// switch raises <c>Item[]</c>, so every bound label updates.
/// </summary>
public interface ILocalizationService : INotifyPropertyChanged
{
    string this[string key] { get; }

    /// <summary>The string for <paramref name="key"/> with its placeholders filled in.</summary>
    string Format(string key, params object?[] args);

    event EventHandler? LanguageChanged;

    /// <summary>Switches the language; null follows the system language.</summary>
    void SetLanguage(string? code);

    /// <summary>The chosen language code, or null when the system language is followed.</summary>
    string? LanguagePreference { get; }

    SupportedLanguage SystemLanguage { get; }
}

/// <summary>
/// Reads one string table per supported language (Strings.{code}.json, embedded). A key missing
/// from the current table falls back to English, then to the key itself.
/// </summary>
public sealed class LocalizationService : ILocalizationService
{
    private static readonly Dictionary<string, Dictionary<string, string>> Tables = new();

    private Dictionary<string, string> _table;

    public LocalizationService(CultureInfo? systemCulture)
    {
        SystemLanguage = SupportedLanguages.Resolve(systemCulture ?? CultureInfo.CurrentUICulture);
        _table = TableFor(SystemLanguage.Code);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? LanguageChanged;

    public SupportedLanguage SystemLanguage { get; }

    public string? LanguagePreference { get; private set; }

    public string this[string key] =>
        _table.TryGetValue(key, out var text) || TableFor(SupportedLanguages.Base).TryGetValue(key, out text) ? text : key;

    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, this[key], args);

    public void SetLanguage(string? code)
    {
        // An unknown code is treated like no preference, so the system language is used.
        var language = SupportedLanguages.All.FirstOrDefault(l => l.Code == code);
        LanguagePreference = language?.Code;
        _table = TableFor((language ?? SystemLanguage).Code);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    private static Dictionary<string, string> TableFor(string code)
    {
        lock (Tables)
        {
            if (!Tables.TryGetValue(code, out var table))
            {
                using var stream = typeof(LocalizationService).Assembly.GetManifestResourceStream($"Strings.{code}.json")
                    ?? throw new InvalidOperationException($"No string table for '{code}'.");
                Tables[code] = table = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
            }

            return table;
        }
    }
}
