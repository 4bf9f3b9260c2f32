using System.Globalization;
using System.Text;

namespace PdfTool.Infrastructure.Logging;

public sealed partial class FileAppLog
{
    /// <summary>
    /// Appends one line to today's file. A line that would take the file past MaxFileBytes is
    /// dropped, and a failure to write is swallowed: logging must never break the caller.
    /// </summary>
    private void Write(string level, string area, string message, Exception? exception)
    {
        var now = _now();
        var text = $"{now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {level} [{area}] {message}";
        if (exception is not null)
            text += " | " + exception.ToString().ReplaceLineEndings(" | ");
        var bytes = Encoding.UTF8.GetBytes(text + Environment.NewLine);
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                var path = Path.Combine(Folder, $"plico-{now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}.log");
                var file = new FileInfo(path);
                if ((file.Exists ? file.Length : 0) + bytes.Length > MaxFileBytes) return;
                using var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                stream.Write(bytes);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }
}
