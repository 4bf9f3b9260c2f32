using System.IO;
using PdfTool.Application.Files;

namespace PdfTool.App.Services;

/// <summary>
/// Collision-free output names for the app pages, delegating to <see cref="UniquePaths"/>.
/// </summary>
public static class OutputPaths
{
    public static string Unique(string folder, string fileName) => UniquePaths.ForFile(folder, fileName);

    /// <summary>
    /// Compares full paths case-insensitively, so relative and absolute forms of the same path
    /// match.
    /// </summary>
    public static bool IsSameFile(string a, string b) =>
        string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
}
