/*
 * Formats a byte count using the largest binary unit below its limit, so 1536 bytes passes 1.5 to
 * "Size_KB".
 */
using PdfTool.App.Localization;

namespace PdfTool.App.Services;

public static class FileSizes
{
    public static string Format(long bytes, ILocalizationService loc) =>
        bytes switch
        {
            < 1024 => loc.Format("Size_Bytes", bytes),
            < 1024 * 1024 => loc.Format("Size_KB", bytes / 1024.0),
            < 1024L * 1024 * 1024 => loc.Format("Size_MB", bytes / (1024.0 * 1024)),
            _ => loc.Format("Size_GB", bytes / (1024.0 * 1024 * 1024)),
        };
}
