namespace PdfTool.Domain.Documents;

/// <summary>
/// Values equal the clockwise angle in degrees, so casting to int gives degrees.
/// </summary>
public enum RotationDegrees
{
    None = 0,
    Clockwise90 = 90,
    Clockwise180 = 180,
    Clockwise270 = 270,
}
