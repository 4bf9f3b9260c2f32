/*
 * Rasterizes one page entry of a PdfDocument into a BGRA bitmap of the requested size. Each call
 * opens a read-only stream over the source's stored bytes and renders that entry's original page
 * index. Uncropped pages are rendered directly, using the difference between the stored and native
 * rotation. Cropped pages are rendered in full at a scale that makes the crop region come out at
 * the target size. The region is then cut out and rotated by the stored rotation.
 */
using PDFtoImage;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Rendering;
using SkiaSharp;
using RenderOptions = PdfTool.Domain.Rendering.RenderOptions;

namespace PdfTool.PdfEngine;

public sealed class PdfRenderer : IPdfRenderer
{
    public Task<RenderedPage> RenderPageAsync(IPdfDocument document, int pageIndex, RenderOptions options, CancellationToken ct)
    {
        if (document is not PdfTool.PdfEngine.PdfDocument concrete)
        {
            throw new NotSupportedException("PdfRenderer only supports documents opened through PdfDocumentFactory.");
        }

        // Rendering runs on the thread pool. As with Task.Run, the token only prevents the work
        // from starting.
        return Task.Run(() => Render(concrete, pageIndex, options), ct);
    }

    private static RenderedPage Render(PdfTool.PdfEngine.PdfDocument document, int pageIndex, RenderOptions options)
    {
        var entry = document.GetPageEntry(pageIndex);
        using var stream = new MemoryStream(entry.Source.Bytes, writable: false);

        var bitmap = entry.Crop is null
            ? RenderWhole(stream, entry, options)
            : RenderCropped(stream, entry, entry.Crop, options);

        try
        {
            // The pixel bytes are taken before the bitmap is disposed in the finally block.
            return new RenderedPage(pageIndex, bitmap.Width, bitmap.Height, bitmap.Bytes);
        }
        finally
        {
            bitmap?.Dispose();
        }
    }

    private static SKBitmap RenderWhole(Stream pdfStream, PageEntry entry, RenderOptions options)
    {
        // When the native rotation is 90 or 270, the requested width and height are passed to the
        // library swapped.
        var renderWidth = IsQuarterTurn(entry.NativeRotation)
            ? options.TargetHeightPixels
            : options.TargetWidthPixels;
        var renderHeight = IsQuarterTurn(entry.NativeRotation)
            ? options.TargetWidthPixels
            : options.TargetHeightPixels;

        // Only the change from the native rotation is requested. For example, stored 90 and native
        // 270 give (90 - 270 + 360) % 360 = 180.
        var delta = RenderDelta(entry);
        var image = Conversion.ToImage(
            pdfStream,
            entry.OriginalPageIndex,
            leaveOpen: false,
            password: null,
            new PDFtoImage.RenderOptions(
                300,
                renderWidth,
                renderHeight,
                false,
                false,
                false,
                ToPdfRotation(delta),
                PdfAntiAliasing.All,
                null,
                null,
                false,
                false,
                options.GrayScale));

        try
        {
            // Copies the image into Bgra8888 so callers always get one pixel format. The original
            // image is disposed in the finally block.
            return image.Copy(SKColorType.Bgra8888);
        }
        finally
        {
            image?.Dispose();
        }
    }

    private static SKBitmap RenderCropped(Stream pdfStream, PageEntry entry, PageCropOverride crop, RenderOptions options)
    {
        var sourcePage = entry.Source.SharpDocument.Pages[entry.OriginalPageIndex];
        double rawWidth = sourcePage.Width.Point;
        double rawHeight = sourcePage.Height.Point;

        var region = crop.Region;
        var cropWidth = region.Right - region.Left;
        var cropHeight = region.Top - region.Bottom;
        // Scales are chosen so that the crop region maps exactly onto the target. For example, a
        // 612 by 792 point page with a 306-point-wide crop and a 600-pixel target gives scaleX ≈
        // 1.96 and a full render width of 1200.
        var scaleX = options.TargetWidthPixels / cropWidth;
        var scaleY = options.TargetHeightPixels / cropHeight;

        // The size is clamped to at least 1 pixel so a tiny page or scale never asks for a
        // zero-sized render.
        var fullWidthPx = Math.Max(1, (int)Math.Round(rawWidth * scaleX));
        var fullHeightPx = Math.Max(1, (int)Math.Round(rawHeight * scaleY));

        var renderWidth = IsQuarterTurn(entry.NativeRotation) ? fullHeightPx : fullWidthPx;
        var renderHeight = IsQuarterTurn(entry.NativeRotation) ? fullWidthPx : fullHeightPx;

        // Gives the turn that cancels the native rotation. Native 90 gives 270, and native 0 gives
        // (360 - 0) % 360 = 0.
        var nativeDelta = (RotationDegrees)((360 - (int)entry.NativeRotation) % 360);
        // Render the full page with its native rotation undone, then crop post-render.
        var image = Conversion.ToImage(
            pdfStream,
            entry.OriginalPageIndex,
            leaveOpen: false,
            password: null,
            new PDFtoImage.RenderOptions(
                300,
                renderWidth,
                renderHeight,
                false,
                false,
                false,
                ToPdfRotation(nativeDelta),
                PdfAntiAliasing.All,
                null,
                null,
                false,
                false,
                options.GrayScale));

        try
        {
            // Apply crop in PDF space (origin bottom-left, Y up) by converting
            // the region into bitmap space (origin top-left).
            var cropLeft = (float)(region.Left * scaleX);
            // PDF Y grows upward, so the distance from the top edge is page height minus region
            // Top. For example, (792 - 700) × 2 = 184 pixels.
            var cropTopFromTop = (float)((rawHeight - region.Top) * scaleY);
            // The region's scaled size equals the target by construction, so the source rectangle
            // is exactly the target dimensions.
            var cropWidthPx = (float)options.TargetWidthPixels;
            var cropHeightPx = (float)options.TargetHeightPixels;

            var sourceRect = SKRect.Create(cropLeft, cropTopFromTop, cropWidthPx, cropHeightPx);
            var output = new SKBitmap(options.TargetWidthPixels, options.TargetHeightPixels, SKColorType.Bgra8888, SKAlphaType.Premul);

            using (var canvas = new SKCanvas(output))
            {
                // Any part of the source rectangle outside the rendered page shows as white rather
                // than transparent.
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(image, sourceRect, new SKRect(0, 0, options.TargetWidthPixels, options.TargetHeightPixels), SKSamplingOptions.Default);
            }

            // Apply per-page rotation override on top of the cropped output.
            return entry.Rotation == RotationDegrees.Rotate0
                ? output
                : Rotate(output, entry.Rotation);
        }
        finally
        {
            image?.Dispose();
        }
    }

    private static RotationDegrees RenderDelta(PageEntry entry)
    {
        // Stored rotation minus native rotation -> delta needed to reach stored rotation.
        var delta = ((int)entry.Rotation - (int)entry.NativeRotation + 360) % 360;
        // The +360 keeps the sum non-negative before the modulo. For example, stored 0 and native
        // 90 give (0 - 90 + 360) % 360 = 270.
        return (RotationDegrees)delta;
    }

    private static bool IsQuarterTurn(RotationDegrees rotation) =>
        rotation is RotationDegrees.Rotate90 or RotationDegrees.Rotate270;

    private static SKBitmap Rotate(SKBitmap source, RotationDegrees rotation)
    {
        // Takes ownership of the source bitmap and disposes it once the rotated copy is drawn.
        using (source)
        {
            var quarterTurn = rotation is RotationDegrees.Rotate90 or RotationDegrees.Rotate270;
            // Quarter turns swap the dimensions, so a 200 by 100 bitmap rotated 90 becomes 100 by
            // 200.
            var rotatedWidth = quarterTurn ? source.Height : source.Width;
            var rotatedHeight = quarterTurn ? source.Width : source.Height;

            var output = new SKBitmap(rotatedWidth, rotatedHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var canvas = new SKCanvas(output);
            // Rotates about the centre. The canvas moves to the output's centre, turns, and then
            // shifts back by half the source size so the source lands centred.
            canvas.Translate(rotatedWidth / 2f, rotatedHeight / 2f);
            canvas.RotateDegrees((int)rotation);
            canvas.Translate(-source.Width / 2f, -source.Height / 2f);
            canvas.DrawBitmap(source, 0, 0, SKSamplingOptions.Default);
            return output;
        }
    }

    /// <summary>
    /// Any value other than the four quarter turns renders unrotated.
    /// </summary>
    private static PdfRotation ToPdfRotation(RotationDegrees rotation) => rotation switch
    {
        RotationDegrees.Rotate0 => PdfRotation.Rotate0,
        RotationDegrees.Rotate90 => PdfRotation.Rotate90,
        RotationDegrees.Rotate180 => PdfRotation.Rotate180,
        RotationDegrees.Rotate270 => PdfRotation.Rotate270,
        _ => PdfRotation.Rotate0
    };
}
