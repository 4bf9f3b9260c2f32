namespace PdfTool.Domain.Forms;

/// <summary>
/// Represents the rectangular bounds of a PDF form field widget on its page Media Box.
/// </summary>
/// <param name="Left">The left coordinate in PDF points.</param>
/// <param name="Bottom">The bottom coordinate in PDF points.</param>
/// <param name="Right">The right coordinate in PDF points.</param>
/// <param name="Top">The top coordinate in PDF points.</param>
public sealed record FieldBounds(
    double Left,
    double Bottom,
    double Right,
    double Top
);
