/*
 * Picks an output path that no existing file or folder uses yet, adding " (2)", " (3)" and so on
 * to the name until it is free.
 */
namespace PdfTool.Application.Files;

// Naming of operation outputs: clashes become " (n)" rather than overwriting.
public static class UniquePaths
{
    public static string ForFile(string folder, string fileName)
    {
        var path = Path.Combine(folder, fileName);
        var stem = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName);
        // The number goes before the extension and starts at 2, so a clash on "report.pdf" gives
        // "report (2).pdf" first.
        var n = 2;
        while (Exists(path))
        {
            path = Path.Combine(folder, $"{stem} ({n}){ext}");
            n++;
        }

        return path;
    }

    public static string ForFolder(string parent, string name)
    {
        var path = Path.Combine(parent, name);
        var n = 2;
        while (Exists(path))
        {
            path = Path.Combine(parent, $"{name} ({n})");
            n++;
        }

        return path;
    }

    /// <summary>
    /// A file and a folder both count as taken.
    /// </summary>
    private static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
}
