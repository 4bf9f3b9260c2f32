namespace PdfTool.App.ViewModels;

/// <summary>One file row in the merge workspace (path plus optional per-file details).</summary>
public sealed record MergeFileEntry(string Path, string? Details = null)
{
    /// <summary>
    /// Only the last path segment is shown: "C:\docs\a.pdf" displays as "a.pdf".
    /// </summary>
    public string DisplayName => System.IO.Path.GetFileName(Path);
}
