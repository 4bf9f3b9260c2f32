/*
 * Produces documents, either opened from a path with an optional password or created empty.
 */
namespace PdfTool.Domain.Documents;

public interface IPdfDocumentFactory
{
    Task<IPdfDocument> OpenAsync(string path, string? password = null, CancellationToken cancellationToken = default);
    Task<IPdfDocument> CreateEmptyAsync(CancellationToken ct);
}
