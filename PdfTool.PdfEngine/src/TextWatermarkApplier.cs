/*
 * Draws a semi-transparent grey text watermark onto chosen pages of a PDF with PdfSharp and saves
 * the result to a destination path. Each selected page gets an XGraphics that either prepends the
 * drawing beneath the existing content or appends it on top. The text is drawn once at an anchor
 * chosen from a nine-position grid inset by a fixed margin, or tiled across the page. Every copy
 * is rotated about its own centre. Any exception is returned as a failed SaveResult carrying the
 * message instead of being thrown.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Watermarking;
using PdfTool.PdfEngine;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PdfPage = PdfSharp.Pdf.PdfPage;


namespace PdfTool.PdfEngine;

public sealed class TextWatermarkApplier : ITextWatermarkApplier
{
    /// <summary>
    /// 36 points is half an inch at 72 points per inch; it is the inset for edge and corner
    /// anchors.
    /// </summary>
    private const double PageMarginPoints = 36.0;

    /// <summary>
    /// The token only prevents the work from starting; Apply never checks it.
    /// </summary>
    public Task<SaveResult> ApplyAsync(string sourcePath, TextWatermarkOptions options, string destinationPath, CancellationToken ct)
        => Task.Run(() => Apply(sourcePath, options, destinationPath), ct);

    private static SaveResult Apply(string sourcePath, TextWatermarkOptions options, string destinationPath)
    {
        try
        {
            using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
            // Null means every page; out-of-range indexes are skipped silently in the loop.
            var pageIndexes = options.PageIndexes ?? Enumerable.Range(0, document.PageCount).ToList();
            var font = new XFont(options.FontFamily, options.FontSize);
            // Opacity is clamped to 0..1 and then scaled to an alpha byte: 0.4 gives 102, and 1.5
            // clamps to 255.
            var alpha = (int)Math.Round(Math.Clamp(options.Opacity, 0.0, 1.0) * 255);
            // The colour is fixed at mid grey; only the alpha varies.
            var brush = new XSolidBrush(XColor.FromArgb(alpha, 128, 128, 128));
            // Prepend draws before the page's existing content, so that content paints over the
            // watermark; Append draws on top of it.
            var graphicsOptions = options.BehindContent
                ? XGraphicsPdfPageOptions.Prepend
                : XGraphicsPdfPageOptions.Append;
            foreach (var index in pageIndexes)
            {
                if (index < 0 || index >= document.PageCount)
                {
                    continue;
                }
                var page = document.Pages[index];
                // Disposed at the end of each iteration, which ends drawing on this page before
                // the next one starts.
                using var gfx = XGraphics.FromPdfPage(page, graphicsOptions);
                var pageWidth = page.Width.Point;
                var pageHeight = page.Height.Point;
                if (options.Tiled)
                {
                    DrawTiled(gfx, options.Text, font, brush, options.RotationDegrees, pageWidth, pageHeight);
                }
                else
                {
                    var anchor = ComputeAnchor(options.Position, pageWidth, pageHeight);
                    DrawRotated(gfx, options.Text, font, brush, anchor, options.RotationDegrees);
                }
            }
            // Called before Save so that whatever it records is part of the written file.
            DocumentProvenance.MarkModified(document);
            document.Save(destinationPath);
            return new SaveResult(true, null);
        }
        catch (Exception ex)
        {
            return new SaveResult(false, ex.Message);
        }
    }

    /// <summary>
    /// The grid step is the unrotated text size plus a 60-point gap. Loops start half a step in and
    /// run one step past the page edge so that edges are covered. For text 200×20 on a 612×792
    /// page, stepX is 260, giving x = 130, 390 and 650; stepY is 80, giving 11 rows.
    /// </summary>
    private static void DrawTiled(XGraphics gfx, string text, XFont font, XBrush brush, double rotationDegrees, double pageWidth, double pageHeight)
    {
        var measured = gfx.MeasureString(text, font);
        var stepX = measured.Width + 60;
        var stepY = measured.Height + 60;
        for (var y = stepY / 2; y < pageHeight + stepY; y += stepY)
        {
            for (var x = stepX / 2; x < pageWidth + stepX; x += stepX)
            {
                DrawRotated(gfx, text, font, brush, new XPoint(x, y), rotationDegrees);
            }
        }
    }

    /// <summary>
    /// Save and Restore confine the rotation to this one string. The angle is negated because
    /// XGraphics turns positive angles clockwise in its y-down space, so a positive RotationDegrees
    /// tilts the text counter-clockwise.
    /// </summary>
    private static void DrawRotated(XGraphics gfx, string text, XFont font, XBrush brush, XPoint anchor, double rotationDegrees)
    {
        gfx.Save();
        gfx.RotateAtTransform(-rotationDegrees, anchor);
        gfx.DrawString(text, font, brush, anchor, XStringFormats.Center);
        gfx.Restore();
    }

    /// <summary>
    /// The XGraphics origin is top-left with y pointing down, so TopRight on a 612×792 page is
    /// (576, 36); an unknown value falls back to the centre.
    /// </summary>
    private static XPoint ComputeAnchor(WatermarkPosition position, double pageWidth, double pageHeight)
        => position switch
        {
            WatermarkPosition.Center => new XPoint(pageWidth / 2, pageHeight / 2),
            WatermarkPosition.TopLeft => new XPoint(PageMarginPoints, PageMarginPoints),
            WatermarkPosition.TopCenter => new XPoint(pageWidth / 2, PageMarginPoints),
            WatermarkPosition.TopRight => new XPoint(pageWidth - PageMarginPoints, PageMarginPoints),
            WatermarkPosition.MiddleLeft => new XPoint(PageMarginPoints, pageHeight / 2),
            WatermarkPosition.MiddleRight => new XPoint(pageWidth - PageMarginPoints, pageHeight / 2),
            WatermarkPosition.BottomLeft => new XPoint(PageMarginPoints, pageHeight - PageMarginPoints),
            WatermarkPosition.BottomCenter => new XPoint(pageWidth / 2, pageHeight - PageMarginPoints),
            WatermarkPosition.BottomRight => new XPoint(pageWidth - PageMarginPoints, pageHeight - PageMarginPoints),
            _ => new XPoint(pageWidth / 2, pageHeight / 2),
        };
}
