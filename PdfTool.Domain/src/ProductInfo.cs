using System;
using System.IO;
using System.Reflection;

namespace PdfTool.Domain;

/// <summary>
/// Product identifiers: the public name, the version and revision read from
/// the assembly metadata, and the user-data folders.
///
/// <para>
/// Plico is the public product name. The older <c>"PdfTool"</c> folder is kept
/// as a read-only fallback (the <see cref="LegacyUserDataFolder"/> property).
/// </para>
/// </summary>
public static class ProductInfo
{
    /// <summary>
    /// Only the public name; the older folder keeps the "PdfTool" name so existing user data is
    /// still found.
    /// </summary>
    public const string Name = "Plico";

    /// <summary>
    /// Full <c>ProductVersion</c> from the assembly metadata — for example
    /// <c>"0.3.5"</c> or <c>"0.3.5+abc1234"</c>. Read via reflection so the
    /// domain layer never references an .exe type. Falls back to the assembly
    /// version (three parts), then to <c>"0.0.0"</c>.
    /// </summary>
    private static string InformationalVersion =>
        typeof(ProductInfo).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? typeof(ProductInfo).Assembly.GetName().Version?.ToString(3)
        ?? "0.0.0";

    /// <summary>
    /// The <c>x.y.z</c> portion of <see cref="InformationalVersion"/>, i.e.
    /// everything before the <c>+</c> separator.
    /// </summary>
    private static string ReadVersion()
    {
        // The property re-reads the attribute on each access; it is read once here because Version
        // and Revision are computed at type initialization.
        var full = InformationalVersion;
        // Only the first "+" splits; any later "+" stays part of the revision.
        var plus = full.IndexOf('+');
        // Without a "+" the whole string is returned unchanged, so the assembly-version fallback
        // and "0.0.0" pass through as the version.
        return plus < 0 ? full : full[..plus];
    }

    /// <summary>
    /// The revision embedded after the <c>+</c> separator. <c>null</c> when
    /// there is no separator or nothing follows it.
    /// </summary>
    private static string? ReadRevision()
    {
        var full = InformationalVersion;
        var plus = full.IndexOf('+');
        // A trailing "+" with nothing after it yields null rather than an empty string, so callers
        // see no revision; e.g. "0.3.5+abc1234" gives "abc1234", "0.3.5+" gives null.
        return plus < 0 || plus >= full.Length - 1 ? null : full[(plus + 1)..];
    }

    /// <summary>
    /// The user-data folder: <c>PlicoData</c> under the local application
    /// data folder.
    /// </summary>
    public static string UserDataFolder { get; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PlicoData");

    /// <summary>
    /// The pre-rename user-data folder (<c>PdfTool</c> under the local
    /// application data folder), kept as a read-only fallback.
    /// </summary>
    public static string LegacyUserDataFolder { get; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PdfTool");

    /// <summary>
    /// The <c>x.y.z</c> version. Note the informational version carries no
    /// <c>v</c> prefix.
    /// </summary>
    public static string Version { get; } = ReadVersion();

    /// <summary>
    /// The embedded revision, or <c>null</c> when the informational version
    /// carries none.
    /// </summary>
    public static string? Revision { get; } = ReadRevision();
}
