using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfTool.Domain.Rendering;

namespace PdfTool.App.Rendering;

public static class BitmapConversion
{
    /// <summary>
    /// Wraps rendered pixels (premultiplied BGRA) in a frozen bitmap, so it can be created on a
    /// worker thread and shown on the UI thread.
    /// </summary>
    public static BitmapSource ToBitmapSource(RenderedPage page)
    {
        var bitmap = BitmapSource.Create(page.WidthPixels, page.HeightPixels, 96, 96,
            PixelFormats.Pbgra32, null, page.Bgra32Pixels, page.WidthPixels * 4);
        bitmap.Freeze();
        return bitmap;
    }
}
