/*
 * Declares page rendering by index, and a thumbnail provider keyed by document id, which registers
 * documents, streams thumbnails as observables, and invalidates or unregisters per document.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Rendering;

public interface IPdfRenderer
{
    Task<RenderedPage> RenderPageAsync(IPdfDocument document, int pageIndex, RenderOptions options, CancellationToken ct);
}

public interface IThumbnailProvider
{
    void RegisterDocument(IPdfDocument document);
    void UnregisterDocument(DocumentId documentId);
    IObservable<ThumbnailResult> GetThumbnail(DocumentId documentId, int pageIndex, ThumbnailSize size);
    void InvalidateCache(DocumentId documentId);
}
