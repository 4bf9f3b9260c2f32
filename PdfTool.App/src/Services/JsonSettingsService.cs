using System.IO;
using System.Text.Json;
using PdfTool.Domain;

namespace PdfTool.App.Services;

/// <summary>The window's last normal bounds and whether it was maximized.</summary>
public sealed record WindowBounds(double Left, double Top, double Width, double Height, bool IsMaximized);

/// <summary>UI preferences; a null Language follows the system language.</summary>
public sealed record UiSettings(
    string? Language = null,
    ThemePreference Theme = ThemePreference.System,
    bool CheckForUpdatesAtStartup = true,
    WindowBounds? Window = null);

/// <summary>
/// Keeps <see cref="UiSettings"/> in settings.json in the user-data folder. A missing or
/// unreadable file gives the defaults; a failed write keeps the new settings for this session.
/// </summary>
public sealed class JsonSettingsService : ISettingsService
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string _path;

    public JsonSettingsService(string? path = null)
    {
        _path = path ?? Path.Combine(ProductInfo.UserDataFolder, "settings.json");
        try
        {
            Current = JsonSerializer.Deserialize<UiSettings>(File.ReadAllText(_path), Json) ?? new UiSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            Current = new UiSettings();
        }
    }

    public UiSettings Current { get; private set; }

    public void Update(Func<UiSettings, UiSettings> change)
    {
        Current = change(Current);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(Current, Json));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
