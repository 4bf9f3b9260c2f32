/*
 * Lists nine watermark anchor points; Center is the default value.
 */
namespace PdfTool.Domain.Watermarking;

public enum WatermarkPosition
{
    Center,
    TopLeft,
    TopCenter,
    TopRight,
    MiddleLeft,
    MiddleRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}
