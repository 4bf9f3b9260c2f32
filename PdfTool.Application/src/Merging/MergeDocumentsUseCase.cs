/*
 * Merges the PDFs at the given paths into one new document, appending each file's pages in list
 * order, and saves the result to the destination path. All sources are opened before the output is
 * created. The output is disposed when the try block ends, and the sources are disposed afterwards
 * in the finally block.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Application.Merging;

/// <summary>
/// Merges several PDFs into a new document. Source order is destination order.
/// </summary>
public sealed class MergeDocumentsUseCase
{
    private readonly IPdfDocumentFactory _documentFactory;

    public MergeDocumentsUseCase(IPdfDocumentFactory documentFactory)
    {
        _documentFactory = documentFactory;
    }

    public async Task<SaveResult> MergeAsync(
        IReadOnlyList<string> sourcePaths,
        string destinationPath,
        CancellationToken ct)
    {
        // An empty list returns a failed result before any file is opened or created.
        if (sourcePaths.Count == 0)
        {
            return new SaveResult(false, "No files to merge.");
        }

        // Each source is added here as soon as it opens, so the finally block disposes exactly
        // those opened. For example, if the third of five files fails to open, the first two are
        // still disposed.
        var openedSources = new List<IPdfDocument>();
        try
        {
            foreach (var source in sourcePaths)
            {
                openedSources.Add(await _documentFactory.OpenAsync(source, cancellationToken: ct));
            }

            var output = await _documentFactory.CreateEmptyAsync(ct);
            await using var outputScope = output.ConfigureAwait(false);
            foreach (var source in openedSources)
            {
                var pageIndices = Enumerable.Range(0, source.PageCount).ToList();
                // Inserting at the current page count appends. With sources of 3 and 2 pages, the
                // second insert starts at index 3, which keeps the source order.
                await output.InsertPagesAsync(output.PageCount, source, pageIndices, ct);
            }

            return await output.SaveAsync(new SaveOptions(destinationPath, true), ct);
        }
        finally
        {
            foreach (var source in openedSources)
            {
                await source.DisposeAsync();
            }
        }
    }
}
