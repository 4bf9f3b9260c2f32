/*
 * Draws a vertical accent bar with round caps at both ends to mark where dropped pages will be
 * inserted. Show stores the bar's top point and height and redraws only when either one changes; a
 * null top draws nothing. Clipping keeps the marker inside the adorned element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PdfTool.App.Pages;

internal sealed class PageInsertionAdorner : Adorner
{
    private const double Thickness = 3;
    private const double CapRadius = 4;
    private Point? _top;
    private double _height;

    public PageInsertionAdorner(UIElement adornedElement) : base(adornedElement)
    {
        IsHitTestVisible = false;
        IsClipEnabled = true;
    }

    public void Show(Point? top, double height = 0)
    {
        // Skips the redraw when repeated drag-over events report the same spot.
        if (_top == top && _height.Equals(height)) return;
        _top = top;
        _height = height;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_top is not { } top) return;
        var accent = AdornedElement is FrameworkElement element
                     && element.TryFindResource("Brush.Accent") is Brush brush
            ? brush : Brushes.RoyalBlue;

        // The bar is centred on top.X: with a thickness of 3 it spans from top.X − 1.5 to top.X +
        // 1.5.
        dc.DrawRoundedRectangle(accent, null,
            new Rect(top.X - Thickness / 2, top.Y, Thickness, _height),
            Thickness / 2, Thickness / 2);
        dc.DrawEllipse(accent, null, top, CapRadius, CapRadius);
        dc.DrawEllipse(accent, null, new Point(top.X, top.Y + _height), CapRadius, CapRadius);
    }
}
