using PdfTool.Domain.Documents;

namespace PdfTool.Application.Splitting;

/// <summary>
/// Splits a document into several files. The groups of pages are decided by the caller: pages
/// per file, odd and even, singles or page ranges. The use case only does the copying, as many
/// files as groups there are. Input and output are addressed by path.
/// </summary>
public sealed class SplitDocumentUseCase
{
    private readonly IPdfDocumentFactory _documentFactory;

    public SplitDocumentUseCase(IPdfDocumentFactory documentFactory)
    {
        _documentFactory = documentFactory;
    }

    /// <summary>Groups of N pages, given the page count of the document.</summary>
    public static IReadOnlyList<IReadOnlyList<int>> GroupEveryNPages(int totalPages, int n)
    {
        // Zero would make Chunk throw; the check gives a clearer parameter message.
        if (n < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(n), "Must split every 1 or more pages.");
        }

        // The last chunk may be shorter: 10 pages every 3 gives 0-2, 3-5, 6-8, 9. Zero pages gives
        // no groups.
        return Enumerable.Range(0, totalPages).Chunk(n).Select(chunk => (IReadOnlyList<int>)chunk.ToList()).ToList();
    }

    /// <summary>Odd pages (0-based indices 0, 2, 4, ...).</summary>
    public static IReadOnlyList<int> GroupOddPages(int totalPages) =>
        Enumerable.Range(0, totalPages).Where(i => i % 2 == 0).ToList();

    /// <summary>Even pages (0-based indices 1, 3, 5, ...).</summary>
    public static IReadOnlyList<int> GroupEvenPages(int totalPages) =>
        Enumerable.Range(0, totalPages).Where(i => i % 2 == 1).ToList();

    /// <summary>One group per page.</summary>
    public static IReadOnlyList<IReadOnlyList<int>> GroupSinglePages(int totalPages) =>
        Enumerable.Range(0, totalPages).Select(i => (IReadOnlyList<int>)new[] { i }).ToList();

    /// <summary>
    /// A file name for a split part, '{baseName}_{N}.pdf' for one page and
    /// '{baseName}_{first}-{last}.pdf' for several (pages from the group, 1-based).
    /// </summary>
    public static string FileNameFor(string baseName, IReadOnlyList<int> zeroBasedPages) =>
        zeroBasedPages.Count == 1
            ? $"{baseName}_{zeroBasedPages[0] + 1}.pdf"
            : $"{baseName}_{zeroBasedPages.Min() + 1}-{zeroBasedPages.Max() + 1}.pdf";

    /// <summary>
    /// Writes one file per group of pages (0-based page indices, in the order the user asked
    /// for). The caller chooses each destination path from the group index and its pages.
    /// </summary>
    public async Task<IReadOnlyList<SaveResult>> SplitAsync(
        string sourcePath,
        IReadOnlyList<IReadOnlyList<int>> pageGroups,
        Func<int, IReadOnlyList<int>, string> destinationPathSelector,
        CancellationToken ct)
    {
        // The source stays open for every group and is disposed only after the last part is saved.
        var source = await _documentFactory.OpenAsync(sourcePath, cancellationToken: ct);
        await using var sourceScope = source.ConfigureAwait(false);
        var results = new List<SaveResult>();
        for (var groupIndex = 0; groupIndex < pageGroups.Count; groupIndex++)
        {
            var group = pageGroups[groupIndex];
            var output = await _documentFactory.CreateEmptyAsync(ct);
            // Each output is disposed at the end of its own iteration, so only one part is held
            // open at a time.
            await using var outputScope = output.ConfigureAwait(false);
            // Pages go in at index 0 of an empty document, in the group's order.
            await output.InsertPagesAsync(0, source, group, ct);

            var destination = destinationPathSelector(groupIndex, group);
            // A failed save does not stop the loop; the caller gets one result per group,
            // including failures.
            results.Add(await output.SaveAsync(new SaveOptions(destination, true), ct));
        }

        return results;
    }
}
