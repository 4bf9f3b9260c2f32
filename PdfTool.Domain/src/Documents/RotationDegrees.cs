/*
 * Page rotation steps whose numeric values equal their angles in degrees.
 */
namespace PdfTool.Domain.Documents;

public enum RotationDegrees
{
    Rotate0 = 0,
    Rotate90 = 90,
    Rotate180 = 180,
    Rotate270 = 270,
}
