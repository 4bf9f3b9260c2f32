/*
 * Tests editing pages in a workspace document, merging files and splitting them by a page spec or
 * into parts of N pages. Pages are told apart by their "Page n" text and by their width: doc.pdf
 * pages are 595 points wide and other.pdf pages are 300. Read opens files for import only. Widths
 * lists the MediaBox width of each page in order.
 */
using PdfSharp.Pdf.IO;
using PdfTool.Application.Documents;
using PdfTool.Application.Merging;
using PdfTool.Application.Operations;
using PdfTool.Application.Splitting;
using PdfTool.Domain.Documents;
using PdfTool.PdfEngine;

namespace PdfTool.Tests;

public class OrganizeTests
{
    private readonly IPdfDocumentFactory _factory = new PdfDocumentFactory();
    private readonly string _folder = TestFiles.NewFolder();

    private static PdfSharp.Pdf.PdfDocument Read(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);

    private static double[] Widths(PdfSharp.Pdf.PdfDocument document) =>
        document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => page.MediaBox.Width).ToArray();

    [Fact]
    public async Task Organize_edits_save_in_place_save_as_and_extract()
    {
        var path = TestFiles.Pdf(_folder, 3);
        var other = TestFiles.Pdf(_folder, 2, "other.pdf", 300, 400);
        // The workspace is disposed asynchronously when the test ends.
        await using var workspace = new DocumentWorkspaceService(_factory);
        await workspace.OpenAsync(path, default);
        var document = workspace.CurrentDocument!;

        await document.RotatePagesAsync([0], RotationDegrees.Rotate90, default);      // 1r 2 3
        await document.DeletePagesAsync([2], default);                                 // 1r 2
        await document.DuplicatePagesAsync([1], default);                              // 1r 2 2
        await document.ReorderPagesAsync([1, 0, 2], default);                          // 2 1r 2
        // The crop is applied to the third page, the duplicate, shown as "2c" below.
        await document.CropPagesAsync([2], new CropRegion(10, 20, 310, 420), PageBoxKind.CropBox, default);
        // The two pages of other.pdf go in at index 1, and the call returns how many pages were
        // inserted.
        Assert.Equal(2, await workspace.InsertFromFileAsync(other, 1, default));      // 2 o1 o2 1r 2c
        // Delete, undo, redo, undo: the delete is undone in the end, so five pages remain.
        await document.DeletePagesAsync([0], default);
        document.Undo();
        document.Redo();
        document.Undo();
        await document.SetMetadataAsync(DocumentMetadata.Empty with { Title = "Plan", Author = "Ada" }, default);

        // SaveAsync writes back to the path that was opened, and that file is read below.
        Assert.True((await workspace.SaveAsync(default)).Success);
        var copy = Path.Combine(_folder, "copy.pdf");
        Assert.True((await workspace.SaveAsAsync(copy, default)).Success);
        var extracted = Path.Combine(_folder, "extracted.pdf");
        // Indices 1 and 2 are the two inserted pages of other.pdf, so the extract has two pages
        // 300 points wide.
        Assert.True((await workspace.ExtractPagesAsync([1, 2], extracted, default)).Success);

        using (var saved = Read(path))
        {
            Assert.Equal(["Page 2", "Page 1", "Page 2", "Page 1", "Page 2"], TestFiles.Texts(path));
            // Rotating a page leaves its MediaBox width at 595, and cropping sets only the
            // CropBox, so the last page is still 595 wide.
            Assert.Equal([595, 300, 300, 595, 595], Widths(saved));
            // Only the fourth page, the first original page, keeps its 90-degree rotation.
            Assert.Equal([0, 0, 0, 90, 0], saved.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => page.Rotate));
            var crop = saved.Pages[4].CropBox;
            // The CropBox of the last page matches the region given to CropPagesAsync.
            Assert.Equal((10, 20, 310, 420), (crop.X1, crop.Y1, crop.X2, crop.Y2));
            Assert.Equal(("Plan", "Ada"), (saved.Info.Title, saved.Info.Author));
        }

        // The saved copy has the same five pages.
        Assert.Equal(5, Read(copy).PageCount);
        Assert.Equal([300, 300], Widths(Read(extracted)));
    }

    [Fact]
    public async Task Merge_appends_sources_in_order()
    {
        var first = TestFiles.Pdf(_folder, 2, "a.pdf");
        var second = TestFiles.Pdf(_folder, 3, "b.pdf", 300, 400);
        var merged = Path.Combine(_folder, "merged.pdf");

        // The sources are appended in the order they are listed: two pages of a.pdf, then three of
        // b.pdf.
        var result = await new MergeDocumentsUseCase(_factory).MergeAsync([first, second], merged, default);

        Assert.True(result.Success, result.Error);
        Assert.Equal([595, 595, 300, 300, 300], Widths(Read(merged)));
        Assert.Equal(["Page 1", "Page 2", "Page 1", "Page 2", "Page 3"], TestFiles.Texts(merged));
    }

    [Fact]
    public async Task Split_by_page_spec_writes_one_file_per_group()
    {
        var source = TestFiles.Pdf(_folder, 5);
        // The reversed range "4-2" still yields pages 2 to 4 in ascending order, and the 5 after
        // the comma forms a group of its own.
        var groups = PageSpecParser.ParseGroups("4-2, 5", 5);

        var results = await new SplitDocumentUseCase(_factory).SplitAsync(source, groups,
            (_, pages) => Path.Combine(_folder, SplitDocumentUseCase.FileNameFor("doc", pages)), default);

        Assert.All(results, result => Assert.True(result.Success, result.Error));
        Assert.Equal(["Page 2", "Page 3", "Page 4"], TestFiles.Texts(Path.Combine(_folder, "doc_2-4.pdf")));
        Assert.Equal(["Page 5"], TestFiles.Texts(Path.Combine(_folder, "doc_5.pdf")));
    }

    [Fact]
    public async Task Split_every_n_pages_writes_a_folder_of_parts()
    {
        var source = TestFiles.Pdf(_folder, 5);
        var operation = new SplitEveryNOperation(new SplitDocumentUseCase(_factory), _factory);

        // Here the name pattern names a folder, which receives the parts.
        var result = await Run.Operation(operation, source, _folder, new SplitEveryNOptions(2), "{0}-parts");

        Assert.True(result.Success, result.Error);
        Assert.Equal(Path.Combine(_folder, "doc-parts"), result.OutputPath);
        // Five pages in parts of 2 give 1–2, 3–4 and a last part holding only page 5, named
        // without a range.
        Assert.Equal(["doc_1-2.pdf", "doc_3-4.pdf", "doc_5.pdf"],
            Directory.GetFiles(result.OutputPath!).Select(Path.GetFileName).Order());
        Assert.Equal(["Page 3", "Page 4"], TestFiles.Texts(Path.Combine(result.OutputPath!, "doc_3-4.pdf")));
    }
}
