/*
 * Names six header and footer slots, three per band, and declares stamping them from a source PDF
 * into a destination.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Watermarking;

public enum HeaderFooterSlot
{
    HeaderLeft,
    HeaderCenter,
    HeaderRight,
    FooterLeft,
    FooterCenter,
    FooterRight
}

public interface IHeaderFooterStamper
{
    Task<SaveResult> ApplyAsync(
        string sourcePath,
        HeaderFooterOptions options,
        string destinationPath,
        CancellationToken ct);
}
