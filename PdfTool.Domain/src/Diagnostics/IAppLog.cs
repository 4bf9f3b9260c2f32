/*
 * Logs messages tagged with an area at info, warning or error level; warnings and errors can carry
 * an exception.
 */
namespace PdfTool.Domain.Diagnostics;

public interface IAppLog
{
    string Folder { get; }

    void Info(string area, string message);
    void Warning(string area, string message, Exception? exception = null);
    void Error(string area, string message, Exception? exception = null);
}
