/*
 * Draws a floating preview card that follows the pointer during a page drag. The preview shows the
 * thumbnail fitted inside a rounded card, up to two offset sheets behind it when several pages are
 * dragged, and a count badge at the top-right corner. Its position is held in one
 * TranslateTransform, which MoveTo updates and GetDesiredTransform places in front of the layer's
 * own transform, so pointer moves change only that transform. It starts hidden and is shown once
 * MoveTo receives a position. Colours come from the adorned element's resources, with fixed
 * fallbacks.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PdfTool.App.Pages;

internal sealed class PageDragGhostAdorner : Adorner
{
    /// <summary>
    /// Keeps the card below and to the right of the pointer; a pointer at (100, 50) puts the card's
    /// top-left at (116, 66).
    /// </summary>
    private static readonly Vector PointerOffset = new(16, 16);
    /// <summary>
    /// Shift per stacked sheet, so the second sheet behind the card sits 8 units right and down.
    /// </summary>
    private const double StackOffset = 4;
    private readonly ImageSource? _image;
    private readonly int _count;
    private readonly Size _cardSize;
    private readonly TranslateTransform _translation = new();

    public PageDragGhostAdorner(
        UIElement adornedElement, ImageSource? image, int count, Size cardSize)
        : base(adornedElement)
    {
        _image = image;
        _count = count;
        _cardSize = cardSize;
        // Lets hit tests pass through to the elements beneath, so the ghost never becomes the drop
        // target under the pointer.
        IsHitTestVisible = false;
        Opacity = 0.9;
        Effect = new DropShadowEffect
        { BlurRadius = 18, ShadowDepth = 6, Direction = 270, Opacity = 0.3 };
        // Stays invisible until the first MoveTo call with a position.
        Visibility = Visibility.Hidden;
    }

    public void MoveTo(Point? pointer)
    {
        // A null pointer hides the card but leaves the last translation in place.
        if (pointer is not { } position)
        {
            Visibility = Visibility.Hidden;
            return;
        }
        // After this, the layer update makes the layer query GetDesiredTransform again, so the new
        // translation takes effect.
        _translation.X = position.X + PointerOffset.X;
        _translation.Y = position.Y + PointerOffset.Y;
        Visibility = Visibility.Visible;
        (Parent as AdornerLayer)?.Update(AdornedElement);
    }

    public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
    {
        // The translation is added first, so it moves the card in its own space before the layer's
        // transform maps it onto the screen.
        var group = new GeneralTransformGroup();
        group.Children.Add(_translation);
        group.Children.Add(base.GetDesiredTransform(transform));
        return group;
    }

    protected override void OnRender(DrawingContext dc)
    {
        var surface = Brush("Brush.Surface", Brushes.White);
        var border = Brush("Brush.Border", Brushes.Gray);
        var accent = Brush("Brush.Accent", Brushes.RoyalBlue);
        var card = new Rect(_cardSize);

        // Stacked sheet illusion behind the card for multi-selections.
        for (var layer = Math.Min(_count - 1, 2); layer > 0; layer--)
        {
            // The loop runs from the farthest sheet inward so nearer sheets overlap farther ones;
            // a count of 5 draws offsets 8 then 4, and a count of 1 or less draws none.
            var offset = layer * StackOffset;
            dc.DrawRoundedRectangle(surface, new Pen(border, 1),
                new Rect(card.X + offset, card.Y + offset, card.Width, card.Height),
                4, 4);
        }
        // The front card is drawn last so it covers the sheets, and it uses the accent border to
        // stand out.
        dc.DrawRoundedRectangle(surface, new Pen(accent, 2), card, 4, 4);

        if (_image is not null)
        {
            var pad = Rect.Inflate(card, -4, -4);
            dc.DrawImage(_image, Fit(_image, pad));
        }

        if (_count > 1)
        {
            var badge = new FormattedText(
                _count.ToString(System.Globalization.CultureInfo.CurrentCulture),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
                    FontWeights.SemiBold, FontStretches.Normal),
                12,
                Brush("Brush.OnAccent", Brushes.White),
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Badge height is fixed at 22 while its width grows with the text; a text width of 14
            // gives a horizontal radius of 13.
            var radius = Math.Max(11, badge.Width / 2 + 6);
            // The centre is 2 units inside the top-right corner, so the badge overhangs the card's
            // edge.
            var center = new Point(card.Right - 2, card.Top + 2);
            dc.DrawEllipse(accent, new Pen(surface, 2), center, radius, 11);
            dc.DrawText(badge, new Point(
                center.X - badge.Width / 2, center.Y - badge.Height / 2));
        }
    }

    private static Rect Fit(ImageSource image, Rect box)
    {
        // The smaller ratio keeps the aspect ratio and fits both sides; a 200×100 image in a
        // 100×100 box scales by 0.5 to 100×50 and is centred 25 units down.
        var scale = Math.Min(box.Width / image.Width, box.Height / image.Height);
        var size = new Size(image.Width * scale, image.Height * scale);
        return new Rect(
            box.X + (box.Width - size.Width) / 2,
            box.Y + (box.Height - size.Height) / 2,
            size.Width, size.Height);
    }

    /// <summary>
    /// Falls back when the adorned element is not a FrameworkElement, or when the key is missing or
    /// not a Brush.
    /// </summary>
    private Brush Brush(string key, Brush fallback)
    {
        return AdornedElement is FrameworkElement element
               && element.TryFindResource(key) is Brush brush ? brush : fallback;
    }
}
