/*
 * Draws header and footer text onto chosen pages of an existing PDF and saves the result to a new
 * path. ApplyAsync runs the synchronous Apply on a thread-pool task. Apply opens the source for
 * modification and expands each entry's template for each page. It places the text in a band
 * computed by GetSlotLayout. It returns a SaveResult holding either success or the exception
 * message, so it never throws.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Watermarking;

namespace PdfTool.PdfEngine;

public sealed class HeaderFooterStamper : IHeaderFooterStamper
{
    private const double HorizontalMarginPoints = 36;
    private const double VerticalMarginPoints = 24;

    public Task<SaveResult> ApplyAsync(
        string sourcePath,
        HeaderFooterOptions options,
        string destinationPath,
        CancellationToken ct)
    {
        // The token only stops a run that has not yet started; once Apply is running it is not
        // checked again.
        return Task.Run(() => Apply(sourcePath, options, destinationPath), ct);
    }

    private static SaveResult Apply(string sourcePath, HeaderFooterOptions options, string destinationPath)
    {
        try
        {
            using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
            // A null PageIndexes means every page. Indexes are zero-based, and any outside the
            // document are skipped below rather than causing a failure.
            IReadOnlyList<int> indexes = options.PageIndexes ?? Enumerable.Range(0, document.PageCount).ToList();
            string fileName = Path.GetFileName(sourcePath);
            var font = new XFont(options.FontFamily, options.FontSize);
            var brush = XBrushes.Black;
            // The band is 1.6 times the font size, e.g. 16 points tall for a 10-point font, enough
            // for one line of text.
            double bandHeight = options.FontSize * 1.6;

            foreach (int index in indexes)
            {
                if (index < 0 || index >= document.PageCount)
                {
                    continue;
                }

                PdfPage page = document.Pages[index];
                using XGraphics gfx = XGraphics.FromPdfPage(page);
                double pageWidth = page.Width.Point;
                double pageHeight = page.Height.Point;
                // All slots share a band spanning the page width minus 36 points on each side,
                // e.g. 540 points on a 612-point-wide page.
                double innerWidth = pageWidth - HorizontalMarginPoints * 2;

                foreach (HeaderFooterEntry entry in options.Entries)
                {
                    if (string.IsNullOrWhiteSpace(entry.Template))
                    {
                        continue;
                    }

                    // The page number shown to readers is one-based, while index is zero-based.
                    string text = ResolveTemplate(entry.Template, fileName, index + 1, document.PageCount);
                    (XRect rect, XStringFormat format) = GetSlotLayout(entry.Slot, pageWidth, pageHeight, innerWidth, bandHeight);
                    gfx.DrawString(text, font, brush, rect, format);
                }
            }

            // This fills Creator only when the source had none, so an existing producer entry
            // stays as it was.
            DocumentProvenance.MarkModified(document);
            document.Save(destinationPath);
            return new SaveResult(true);
        }
        catch (Exception exception)
        {
            // Any failure, such as an unreadable source, a bad font or an unwritable destination,
            // becomes a failed result carrying the message.
            return new SaveResult(false, exception.Message);
        }
    }

    /// <summary>
    /// Header slots start 24 points below the top edge, and footer slots end 24 points above the
    /// bottom edge. Left, centre and right use the same rectangle and differ only in alignment. An
    /// unknown slot falls back to header left.
    /// </summary>
    private static (XRect Rect, XStringFormat Format) GetSlotLayout(
        HeaderFooterSlot slot,
        double pageWidth,
        double pageHeight,
        double innerWidth,
        double bandHeight) =>
        slot switch
        {
            HeaderFooterSlot.HeaderLeft =>
                (new XRect(HorizontalMarginPoints, VerticalMarginPoints, innerWidth, bandHeight), XStringFormats.TopLeft),
            HeaderFooterSlot.HeaderCenter =>
                (new XRect(HorizontalMarginPoints, VerticalMarginPoints, innerWidth, bandHeight), XStringFormats.TopCenter),
            HeaderFooterSlot.HeaderRight =>
                (new XRect(HorizontalMarginPoints, VerticalMarginPoints, innerWidth, bandHeight), XStringFormats.TopRight),
            HeaderFooterSlot.FooterLeft =>
                (new XRect(HorizontalMarginPoints, pageHeight - VerticalMarginPoints - bandHeight, innerWidth, bandHeight), XStringFormats.BottomLeft),
            HeaderFooterSlot.FooterCenter =>
                (new XRect(HorizontalMarginPoints, pageHeight - VerticalMarginPoints - bandHeight, innerWidth, bandHeight), XStringFormats.BottomCenter),
            HeaderFooterSlot.FooterRight =>
                (new XRect(HorizontalMarginPoints, pageHeight - VerticalMarginPoints - bandHeight, innerWidth, bandHeight), XStringFormats.BottomRight),
            _ =>
                (new XRect(HorizontalMarginPoints, VerticalMarginPoints, innerWidth, bandHeight), XStringFormats.TopLeft)
        };

    /// <summary>
    /// Placeholders are case-sensitive and replaced in sequence, so text inserted by an earlier
    /// step is expanded by later ones, e.g. a file name containing {page}. Dates use the current
    /// culture's short formats, and the clock is read separately for each placeholder.
    /// </summary>
    private static string ResolveTemplate(string template, string fileName, int pageNumber, int totalPages) =>
        template
            .Replace("{filename}", fileName)
            .Replace("{pages}", totalPages.ToString())
            .Replace("{page}", pageNumber.ToString())
            .Replace("{datetime}", DateTime.Now.ToString("g"))
            .Replace("{date}", DateTime.Now.ToString("d"));
}
