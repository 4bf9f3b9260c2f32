using PdfTool.Domain.Documents;

namespace PdfTool.Application.Documents;

// Drives the workspace's open, save and insert flows. The held document is owned
// by the workspace; closing the workspace disposes it.
public sealed class DocumentWorkspaceService : IAsyncDisposable
{
    private readonly IPdfDocumentFactory _documentFactory;
    private readonly List<IPdfDocument> _insertSources = [];

    public DocumentWorkspaceService(IPdfDocumentFactory documentFactory)
    {
        _documentFactory = documentFactory;
    }

    public IPdfDocument? CurrentDocument { get; private set; }

    public event EventHandler? DocumentChanged;

    public async Task OpenAsync(string path, CancellationToken ct)
    {
        var document = await _documentFactory.OpenAsync(path, null, ct);
        await ReplaceCurrentDocumentAsync(document);
    }

    // Overwrites the document's own file; refuses a document with no file
    // (those go through Save As).
    public Task<SaveResult> SaveAsync(CancellationToken ct)
    {
        var document = RequireDocument();
        if (document.SourcePath is null)
            throw new InvalidOperationException("The document has no file to save to; use Save As.");
        return document.SaveAsync(new SaveOptions(document.SourcePath, Overwrite: true), ct);
    }

    /// <summary>
    /// Unlike Save, any existing file at the destination is replaced.
    /// </summary>
    public async Task<SaveResult> SaveAsAsync(string destinationPath, CancellationToken ct) =>
        await RequireDocument().SaveAsync(new SaveOptions(destinationPath, Overwrite: true), ct);

    // Inserts the whole of the chosen file at the index.
    public async Task<int> InsertFromFileAsync(string path, int atIndex, CancellationToken ct)
    {
        var document = RequireDocument();
        var source = await _documentFactory.OpenAsync(path, null, ct);
        // Every page in order: a 3-page source gives indexes 0, 1, 2 and returns 3.
        var allPages = Enumerable.Range(0, source.PageCount).ToList();
        try
        {
            await document.InsertPagesAsync(atIndex, source, allPages, ct);
        }
        catch
        {
            // No page refers to a source whose insert failed, so it is released at once.
            await source.DisposeAsync();
            throw;
        }
        // Kept open after insertion; the source is recorded only once the insert succeeds.
        _insertSources.Add(source);
        return allPages.Count;
    }

    public async Task<SaveResult> ExtractPagesAsync(
        IReadOnlyList<int> pageIndexes, string destinationPath, CancellationToken ct)
    {
        var document = RequireDocument();
        // Gathered into a fresh (not loaded) document, so the Current document
        // stays untouched while the new file is assembled.
        var output = await _documentFactory.CreateEmptyAsync(ct);
        // The temporary output is always disposed, even when saving fails; the current document is
        // not.
        await using var outputScope = output.ConfigureAwait(false);
        await output.InsertPagesAsync(0, document, pageIndexes, ct);
        return await output.SaveAsync(new SaveOptions(destinationPath, Overwrite: true), ct);
    }

    private IPdfDocument RequireDocument() =>
        CurrentDocument ?? throw new InvalidOperationException("No document is open.");

    public async Task CloseAsync() => await ReplaceCurrentDocumentAsync(null);

    private async Task ReplaceCurrentDocumentAsync(IPdfDocument? next)
    {
        var previous = CurrentDocument;
        CurrentDocument = next;
        // Listeners see the new document before the old one is disposed, so none is handed a
        // disposed instance.
        DocumentChanged?.Invoke(this, EventArgs.Empty);
        if (previous is not null)
            await previous.DisposeAsync();
        // Insert sources are disposed only here, on replace or close, since the inserted pages may
        // still rely on them.
        await DisposeInsertSourcesAsync();
    }

    private async Task DisposeInsertSourcesAsync()
    {
        foreach (var source in _insertSources)
            await source.DisposeAsync();
        _insertSources.Clear();
    }

    public async ValueTask DisposeAsync()
    {
        // Unlike Close, no DocumentChanged event is raised here.
        if (CurrentDocument is not null)
            await CurrentDocument.DisposeAsync();
        await DisposeInsertSourcesAsync();
    }
}
