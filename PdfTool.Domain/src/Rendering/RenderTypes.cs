/*
 * Page bitmap and thumbnail records, plus Fit, which scales a page's points to pixels within a
 * bound while keeping its aspect ratio.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Rendering;

public sealed record RenderedPage(
    int PageIndex,
    int WidthPixels,
    int HeightPixels,
    byte[] Bgra32Pixels);

public sealed record ThumbnailResult(
    int PageIndex,
    ThumbnailSize Size,
    RenderedPage? Bitmap,
    bool IsPlaceholder);

public static class RenderSizing
{
    public static (int Width, int Height) Fit(PdfPageInfo page, int maxDimension)
    {
        double aspect = page.WidthPoints / page.HeightPoints;
        // Wide or square pages take the full width: 792x612 at 200 gives height 155, and Max keeps
        // each side at least 1.
        if (aspect >= 1) return (maxDimension, Math.Max(1, (int)Math.Round(maxDimension / aspect)));
        return (Math.Max(1, (int)Math.Round(maxDimension * aspect)), maxDimension);
    }
}
