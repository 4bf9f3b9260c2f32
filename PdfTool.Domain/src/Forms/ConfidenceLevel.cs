namespace PdfTool.Domain.Forms;

/// <summary>
/// Ordered from most to least confident; High is the zero default. Unknown means no match was
/// found to judge.
/// </summary>
public enum ConfidenceLevel
{
    High = 0,
    Medium = 1,
    Low = 2,
    Unknown = 3,
}
