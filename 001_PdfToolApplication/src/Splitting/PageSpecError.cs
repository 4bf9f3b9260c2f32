namespace PdfTool.Application.Splitting;

/// <summary>
/// Reasons a page specification fails to parse.
/// </summary>
public enum PageSpecError
{
    Empty,
    InvalidNumber,
    OutOfRange
}
