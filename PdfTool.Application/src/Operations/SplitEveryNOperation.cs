/*
 * Splits one PDF into files of N pages inside the folder the base class provides. The source is
 * opened once just to read its page count and is disposed again. The pages are then chunked into
 * groups and handed to SplitDocumentUseCase, which reopens the source by path and writes each
 * group to a file named from the base name and its 1-based page range.
 */
using PdfTool.Application.Splitting;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Operations;

public sealed record SplitEveryNOptions(int PagesPerFile);

/// <summary>The split into files of N pages, into a folder: one file every N pages.</summary>
public sealed class SplitEveryNOperation : SingleFileOperation<SplitEveryNOptions>
{
    private readonly SplitDocumentUseCase _splitter;
    private readonly IPdfDocumentFactory _factory;

    public SplitEveryNOperation(SplitDocumentUseCase splitter, IPdfDocumentFactory factory)
    {
        _splitter = splitter;
        _factory = factory;
    }

    public override string Name => "split";

    protected override bool ProducesFolder => true;

    protected override IEnumerable<string> ValidateOptions(SplitEveryNOptions options)
    {
        // Rejecting values below 1 here means GroupEveryNPages never throws its
        // ArgumentOutOfRangeException on this path.
        if (options.PagesPerFile < 1)
        {
            yield return "Pages per file must be 1 or more.";
        }
    }

    protected override async Task<string?> RunToFolderAsync(
        string source,
        string folder,
        SplitEveryNOptions options,
        CancellationToken ct)
    {
        int pageCount;
        // Only for the count of pages; the source is opened by path in SplitAsync afterwards.
        var document = await _factory.OpenAsync(source, cancellationToken: ct).ConfigureAwait(false);
        // The document is disposed before SplitAsync opens the same file again.
        await using (document.ConfigureAwait(false))
        {
            pageCount = document.PageCount;
        }

        var baseName = Path.GetFileNameWithoutExtension(source);
        // For example, 7 pages with N = 3 give groups [0,1,2], [3,4,5] and [6], which become
        // base_1-3.pdf, base_4-6.pdf and base_7.pdf.
        var groups = SplitDocumentUseCase.GroupEveryNPages(pageCount, options.PagesPerFile);
        var failures = (await _splitter.SplitAsync(
            source,
            groups,
            (_, pages) => Path.Combine(folder, SplitDocumentUseCase.FileNameFor(baseName, pages)),
            ct).ConfigureAwait(false))
            .Where(r => !r.Success)
            .ToList();
        // Duplicate messages are joined once. A document with zero pages produces no groups and
        // therefore no failures, so it counts as success.
        return failures.Count == 0 ? null : string.Join(" ", failures.Select(r => r.Error).Distinct());
    }
}
