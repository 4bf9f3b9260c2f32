/*
 * Exports pages of the PDF at sourcePath as images and returns a list of per-page results.
 */
using PdfTool.Domain.Conversion;

namespace PdfTool.Domain.Conversion;

public interface IPdfToImagesExporter
{
    Task<IReadOnlyList<PageExportResult>> ExportAsync(
        string sourcePath,
        PdfToImagesOptions options,
        CancellationToken ct);
}
