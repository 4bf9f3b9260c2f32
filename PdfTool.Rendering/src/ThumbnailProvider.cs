/*
 * Serves page thumbnails to subscribers from an in-memory cache, or renders them on demand.
 * Documents are registered by id. Each subscription first checks the cache, then sends a
 * placeholder and starts a background render. The render is limited by a shared gate, stores its
 * result in the cache and then publishes it. Unregistering or invalidating a document drops its
 * cached entries.
 */
using System.Collections.Concurrent;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Rendering;

namespace PdfTool.Rendering;

public sealed class ThumbnailProvider : IThumbnailProvider
{
    private readonly IPdfRenderer _renderer;
    private readonly ConcurrentDictionary<DocumentId, IPdfDocument> _documents = new();
    private readonly ConcurrentDictionary<ThumbnailCacheKey, RenderedPage> _cache = new();
    /// <summary>
    /// Caps concurrent renders at the processor count clamped to 1..4: 8 cores allow 4 renders, 2
    /// cores allow 2.
    /// </summary>
    private readonly SemaphoreSlim _renderGate = new(Math.Clamp(Environment.ProcessorCount, 1, 4));

    public ThumbnailProvider(IPdfRenderer renderer)
    {
        _renderer = renderer;
    }

    public void RegisterDocument(IPdfDocument document)
    {
        _documents[document.Id] = document;
    }

    public void UnregisterDocument(DocumentId documentId)
    {
        _documents.TryRemove(documentId, out _);
        InvalidateCache(documentId);
    }

    public void InvalidateCache(DocumentId documentId)
    {
        // Keys is a snapshot, so removing entries inside the loop does not disturb the
        // enumeration.
        foreach (var key in _cache.Keys.Where(k => k.DocumentId == documentId))
        {
            _cache.TryRemove(key, out _);
        }
    }

    public IObservable<ThumbnailResult> GetThumbnail(DocumentId documentId, int pageIndex, ThumbnailSize size)
    {
        // Nothing runs until Subscribe is called, and each subscription checks the cache again.
        return new FuncObservable<ThumbnailResult>(observer =>
        {
            var cacheKey = new ThumbnailCacheKey(documentId, pageIndex, size);

            if (_cache.TryGetValue(cacheKey, out var cached))
            {
                observer.OnNext(new ThumbnailResult(pageIndex, size, cached, false));
                observer.OnCompleted();
                return NoopDisposable.Instance;
            }

            // On a miss, subscribers get this placeholder with a null image and the last flag
            // true, then the rendered result.
            observer.OnNext(new ThumbnailResult(pageIndex, size, null, true));

            var cts = new CancellationTokenSource();
            // Not awaited; disposing the subscription cancels the token, which stops the gate wait
            // or the render.
            _ = RenderAndPublishAsync(documentId, pageIndex, size, cacheKey, observer, cts.Token);
            return new CancelOnDispose(cts);
        });
    }

    private readonly record struct ThumbnailCacheKey(DocumentId DocumentId, int PageIndex, ThumbnailSize Size);

    private async Task RenderAndPublishAsync(
        DocumentId documentId,
        int pageIndex,
        ThumbnailSize size,
        ThumbnailCacheKey cacheKey,
        IObserver<ThumbnailResult> observer,
        CancellationToken ct)
    {
        // An unregistered document completes the sequence without sending a rendered image.
        if (!_documents.TryGetValue(documentId, out var document))
        {
            observer.OnCompleted();
            return;
        }

        try
        {
            // A cancelled wait throws before the gate is acquired, so the inner finally releases
            // only what was taken.
            await _renderGate.WaitAsync(ct);
            try
            {
                var (targetWidth, targetHeight) = ComputeTargetSize(document.Pages[pageIndex], size);
                var renderOptions = new RenderOptions(targetWidth, targetHeight, GrayScale: false);
                var rendered = await _renderer.RenderPageAsync(document, pageIndex, renderOptions, ct);

                // Cached before notifying, so a later subscriber gets a hit even while this one is
                // still handling the result.
                _cache[cacheKey] = rendered;
                observer.OnNext(new ThumbnailResult(pageIndex, size, rendered, false));
                observer.OnCompleted();
            }
            finally
            {
                _renderGate.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation sends no terminal call, while any other failure from this block ends
            // the sequence through OnError.
            observer.OnError(ex);
        }
    }

    private static (int Width, int Height) ComputeTargetSize(PdfPageInfo page, ThumbnailSize size)
    {
        // Long-edge length in pixels; an unrecognised size falls back to the Medium value of 160.
        var longEdge = size switch
        {
            ThumbnailSize.Small => 96,
            ThumbnailSize.Medium => 160,
            ThumbnailSize.Large => 240,
            _ => 160
        };

        return RenderSizing.Fit(page, longEdge);
    }
}
