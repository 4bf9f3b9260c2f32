using PdfTool.Domain;
using PdfTool.Domain.Diagnostics;

namespace PdfTool.Infrastructure.Logging;

/// <summary>
/// Writes dated log files under the user data folder. Nothing leaves the
/// machine; the file is the whole diagnostics story.
/// </summary>
public sealed partial class FileAppLog : IAppLog
{
    /// <summary>Days of log files kept; older ones are deleted when a log is opened.</summary>
    public const int RetentionDays = 14;

    /// <summary>
    /// 5 × 1024 × 1024 = 5,242,880 bytes.
    /// </summary>
    public const long MaxFileBytes = 5 * 1024 * 1024;

    private readonly Func<DateTime> _now;
    private readonly string _userProfile;
    private readonly object _gate = new();

    public string Folder { get; }

    public FileAppLog(string? folder = null, Func<DateTime>? now = null)
    {
        Folder = folder ?? Path.Combine(ProductInfo.UserDataFolder, "Logs");
        // Injectable clock, so retention can be tested against a fixed date.
        _now = now ?? (() => DateTime.Now);
        _userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Runs once per construction; a process that stays open longer than the retention window
        // does not prune again.
        DeleteOldFiles();
    }

    public void Info(string area, string message) => Write("INFO", area, message, null);
    public void Warning(string area, string message, Exception? exception = null) => Write("WARN", area, message, exception);
    public void Error(string area, string message, Exception? exception = null) => Write("ERROR", area, message, exception);

    /// <summary>
    /// Replaces the real user-profile path with %USERPROFILE% everywhere in a
    /// string, for text the user is about to read or export.
    /// </summary>
    public string Mask(string text)
        => string.IsNullOrEmpty(_userProfile)
            ? text
            : text.Replace(_userProfile, "%USERPROFILE%", StringComparison.OrdinalIgnoreCase);

    private void DeleteOldFiles()
    {
        try
        {
            if (!Directory.Exists(Folder)) return;
            // Counted from midnight: on the 20th the cutoff is midnight on the 6th, so files last
            // written before then are deleted.
            var cutoff = _now().Date.AddDays(-RetentionDays);
            // Only files matching this name pattern are touched; anything else in the folder is
            // left alone.
            foreach (var file in Directory.EnumerateFiles(Folder, "plico-*.log"))
                if (File.GetLastWriteTime(file) < cutoff)
                    File.Delete(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
