using PdfTool.Domain.Documents;
using PdfTool.Domain.Forms;

namespace PdfTool.App.Services;

/// <summary>
/// Projects PDF user-space field bounds into the displayed page coordinate system.
/// PDF origin is bottom-left and widgets may live on rotated pages, so the overlay applies
/// the page rotation instead of assuming 0° geometry.
/// 将 PDF 用户空间字段边界映射到当前显示方向。PDF 原点位于左下角且文档可能带有页面旋转，
/// 遮罩需按页面旋转进行映射，而不是依赖 0° 页面假设。
/// </summary>
public static class FieldOverlay
{
    public static NormalizedRect ToDisplay(FieldBounds bounds, double pageWidth, double pageHeight,
        RotationDegrees rotation)
    {
        // A zero or negative page size would divide by zero, so an empty rectangle is returned
        // instead.
        if (pageWidth <= 0 || pageHeight <= 0) return default;
        // The Y values are flipped so that 0 is the top edge. Example: on a page 792 high, Top =
        // 692 gives (792 - 692) / 792 ≈ 0.126.
        var topLeft = (bounds.Left / pageWidth, (pageHeight - bounds.Top) / pageHeight);
        var bottomRight = (bounds.Right / pageWidth, (pageHeight - bounds.Bottom) / pageHeight);
        var first = Rotate(topLeft, rotation);
        var second = Rotate(bottomRight, rotation);
        // Corners can swap after rotation, so the origin takes the minima and the size takes
        // absolute differences; every value is clamped into the 0..1 page range.
        return new NormalizedRect(
            Clamp(Math.Min(first.X, second.X)),
            Clamp(Math.Min(first.Y, second.Y)),
            Clamp(Math.Abs(second.X - first.X)),
            Clamp(Math.Abs(second.Y - first.Y)));
    }

    /// <summary>
    /// Rotates a normalized point within the unit square. Example: at 90°, (0.2, 0.1) becomes (0.9,
    /// 0.2).
    /// </summary>
    private static (double X, double Y) Rotate((double X, double Y) p, RotationDegrees rotation) =>
        rotation switch
        {
            RotationDegrees.Rotate90 => (1 - p.Y, p.X),
            RotationDegrees.Rotate180 => (1 - p.X, 1 - p.Y),
            RotationDegrees.Rotate270 => (p.Y, 1 - p.X),
            _ => p,
        };

    private static double Clamp(double value) => Math.Clamp(value, 0, 1);
}

/// <summary>A rectangle in page fractions (0..1), origin top-left, for drawing over a scaled page image.</summary>
public readonly record struct NormalizedRect(double X, double Y, double Width, double Height);
