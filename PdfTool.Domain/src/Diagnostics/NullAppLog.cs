namespace PdfTool.Domain.Diagnostics;

/// <summary>
/// A log that writes nothing, for use before the real log exists.
/// </summary>
public sealed class NullAppLog : IAppLog
{
    public static NullAppLog Instance { get; } = new();

    private NullAppLog() { }

    public string Folder => "";

    public void Info(string area, string message) { }
    public void Warning(string area, string message, Exception? exception = null) { }
    public void Error(string area, string message, Exception? exception = null) { }
}
