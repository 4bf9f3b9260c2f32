/*
 * Builds a new PDF with one page for each image frame, so a file holding several frames produces
 * several pages. Convert reads each file with ImageMagick and re-encodes every frame as PNG into a
 * memory stream. It loads that stream as an XImage and passes it to AddPage. AddPage sizes the
 * page through GetPageSizePoints and places the image according to the fit mode. Streams and
 * images are kept alive until after Save and are released in the finally block.
 */
using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Documents;

namespace PdfTool.PdfEngine;

public sealed class ImagesToPdfConverter : IImagesToPdfConverter
{
    public Task<SaveResult> ConvertAsync(
        IReadOnlyList<string> imagePaths,
        ImagesToPdfOptions options,
        string destinationPath,
        CancellationToken ct)
    {
        // The token is also checked before each file inside Convert. A cancellation there is
        // caught like any other exception and returned as a failed SaveResult.
        return Task.Run(() => Convert(imagePaths, options, destinationPath, ct), ct);
    }

    private static SaveResult Convert(
        IReadOnlyList<string> imagePaths,
        ImagesToPdfOptions options,
        string destinationPath,
        CancellationToken ct)
    {
        // An empty list is rejected up front, so no document or destination file is created.
        if (imagePaths.Count == 0)
        {
            return new SaveResult(false, "No images to convert.");
        }

        // Every stream and image is collected here and disposed only in finally, after the
        // document has been saved.
        var streams = new List<MemoryStream>();
        var ximages = new List<XImage>();

        try
        {
            using var document = new PdfSharp.Pdf.PdfDocument();
            foreach (string path in imagePaths)
            {
                ct.ThrowIfCancellationRequested();
                using var collection = new MagickImageCollection(path);
                foreach (IMagickImage<byte> frame in collection)
                {
                    var ms = new MemoryStream();
                    streams.Add(ms);
                    // PNG keeps frames lossless. Png32 is used only when the frame has an alpha
                    // channel, so transparency survives; otherwise Png24 is used.
                    frame.Format = frame.HasAlpha ? MagickFormat.Png32 : MagickFormat.Png24;
                    frame.Write(ms);
                    // The stream is rewound so XImage reads the PNG from its first byte.
                    ms.Position = 0;
                    var xImage = XImage.FromStream(ms);
                    ximages.Add(xImage);
                    AddPage(document, xImage, options);
                }
            }

            DocumentProvenance.MarkCreated(document);
            document.Save(destinationPath);
            return new SaveResult(true);
        }
        catch (Exception ex)
        {
            return new SaveResult(false, ex.Message);
        }
        finally
        {
            foreach (XImage x in ximages)
            {
                x.Dispose();
            }

            foreach (MemoryStream ms in streams)
            {
                ms.Dispose();
            }
        }
    }

    private static void AddPage(PdfSharp.Pdf.PdfDocument document, XImage image, ImagesToPdfOptions options)
    {
        (double pageW, double pageH) = GetPageSizePoints(options, image);
        PdfPage page = document.AddPage();
        page.Width = XUnit.FromPoint(pageW);
        page.Height = XUnit.FromPoint(pageH);

        using XGraphics gfx = XGraphics.FromPdfPage(page);
        // The margin applies to all four sides, e.g. a 595x842 page with a 36-point margin leaves
        // 523x770 for the image.
        double margin = options.MarginPoints;
        double availW = pageW - margin * 2;
        double availH = pageH - margin * 2;

        double imageAspect = (double)image.PixelWidth / image.PixelHeight;
        double availAspect = availW / availH;

        double drawW;
        double drawH;
        switch (options.FitMode)
        {
            case ImageFitMode.Stretch:
                drawW = availW;
                drawH = availH;
                break;
            // Fill covers the whole area and overflows on one axis. For a 2:1 image in 523x770,
            // availAspect is about 0.68, so height becomes 770 and width 1540, which the clip
            // below trims.
            case ImageFitMode.Fill:
                if (imageAspect > availAspect)
                {
                    drawH = availH;
                    drawW = availH * imageAspect;
                }
                else
                {
                    drawW = availW;
                    drawH = availW / imageAspect;
                }

                break;
            // Any other mode fits the whole image inside the area. A relatively wide image pins
            // the width and shrinks the height, leaving empty bands that the centring below splits
            // evenly.
            default:
                if (imageAspect > availAspect)
                {
                    drawW = availW;
                    drawH = availW / imageAspect;
                }
                else
                {
                    drawH = availH;
                    drawW = availH * imageAspect;
                }

                break;
        }

        // This centres the image in the area. In Fill mode the offset goes negative on the
        // overflowing axis, e.g. 36 + (523 - 1540) / 2 = -472.5.
        double x = margin + (availW - drawW) / 2;
        double y = margin + (availH - drawH) / 2;

        // Clipping to the margin box keeps Fill overflow out of the margins. Save and Restore stop
        // the clip from affecting anything drawn afterwards on this page.
        if (options.FitMode == ImageFitMode.Fill)
        {
            gfx.Save();
            gfx.IntersectClip(new XRect(margin, margin, availW, availH));
            gfx.DrawImage(image, x, y, drawW, drawH);
            gfx.Restore();
        }
        else
        {
            gfx.DrawImage(image, x, y, drawW, drawH);
        }
    }

    /// <summary>
    /// Page size in PdfSharp points for the current options, image aspect and orientation.
    /// </summary>
    private static (double Width, double Height) GetPageSizePoints(ImagesToPdfOptions options, XImage image)
    {
        // Pixel counts are used directly as points, so a 1000x800-pixel image makes a
        // 1000x800-point page regardless of its resolution.
        if (options.PageSize == PdfPageSizePreset.OriginalImageSize)
        {
            return (image.PixelWidth, image.PixelHeight);
        }

        (double width, double height) = options.PageSize switch
        {
            PdfPageSizePreset.A4 => (595, 842),
            PdfPageSizePreset.A3 => (842, 1191),
            PdfPageSizePreset.Letter => (612, 792),
            PdfPageSizePreset.Custom => (options.CustomWidthPoints ?? 595, options.CustomHeightPoints ?? 842),
            _ => (595, 842)
        };

        // Automatic orientation is landscape only when the image is wider than it is tall, so a
        // square image counts as portrait.
        bool landscape = options.Orientation switch
        {
            PageOrientation.Portrait => false,
            PageOrientation.Landscape => true,
            _ => image.PixelWidth > image.PixelHeight
        };

        // The width and height are swapped when they do not match the requested orientation, e.g.
        // A4 at 595x842 with landscape requested becomes 842x595. A square custom size never
        // counts as landscape, and swapping it changes nothing.
        bool pageIsLandscape = width > height;
        if (landscape != pageIsLandscape)
        {
            (width, height) = (height, width);
        }

        return (width, height);
    }
}
