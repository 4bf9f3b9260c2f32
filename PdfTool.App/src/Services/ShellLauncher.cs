using System.Diagnostics;

namespace PdfTool.App.Services;

/// <summary>Opens a file in its default program, or a folder in Explorer.</summary>
public sealed class ShellLauncher : IShellLauncher
{
    public void OpenFolder(string folder) => Open(folder);

    public void OpenFile(string path) => Open(path);

    private static void Open(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
}
