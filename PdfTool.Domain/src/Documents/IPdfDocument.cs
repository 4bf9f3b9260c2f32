/*
 * An opened or newly created PDF document. Page edits and metadata changes are made through this
 * object, CanUndo and CanRedo report whether Undo and Redo can act, and SaveAsync writes the
 * document out and returns a SaveResult. Dispose it asynchronously when done.
 */
namespace PdfTool.Domain.Documents;

public interface IPdfDocument : IAsyncDisposable
{
    DocumentId Id { get; }
    string? SourcePath { get; }
    int PageCount { get; }
    bool IsEncrypted { get; }
    bool HasUnsavedChanges { get; }

    IReadOnlyList<PdfPageInfo> Pages { get; }
    bool CanUndo { get; }
    bool CanRedo { get; }

    Task ReorderPagesAsync(IReadOnlyList<int> newPageOrder, CancellationToken ct);
    Task RotatePagesAsync(IReadOnlyList<int> pageIndexes, RotationDegrees degrees, CancellationToken ct);
    Task DeletePagesAsync(IReadOnlyList<int> pageIndexes, CancellationToken ct);
    Task DuplicatePagesAsync(IReadOnlyList<int> pageIndexes, CancellationToken ct);
    /// <summary>
    /// Copies pages from another open document, chosen by their indexes in that source, into this
    /// document starting at atIndex.
    /// </summary>
    Task InsertPagesAsync(int atIndex, IPdfDocument source, IReadOnlyList<int> sourcePageIndexes, CancellationToken ct);

    /// <summary>
    /// boxKind picks which of the page's boxes the crop region is written to.
    /// </summary>
    Task CropPagesAsync(IReadOnlyList<int> pageIndexes, CropRegion region, PageBoxKind boxKind, CancellationToken ct);
    DocumentMetadata GetMetadata();
    Task SetMetadataAsync(DocumentMetadata metadata, CancellationToken ct);

    void Undo();
    void Redo();

    Task<SaveResult> SaveAsync(SaveOptions options, CancellationToken ct);
}
