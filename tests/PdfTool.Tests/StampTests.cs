/*
 * Checks the stamping operations by their effect on the output. A watermark must change the
 * rendered pixels of the first page. Header and footer text is read back from the page content.
 * Render opens the file through the document factory and returns the first page's BGRA bytes.
 */
using PdfTool.Application.Operations;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Rendering;
using PdfTool.Domain.Watermarking;
using PdfTool.PdfEngine;

namespace PdfTool.Tests;

public class StampTests
{
    private readonly string _folder = TestFiles.NewFolder();

    private static async Task<byte[]> Render(string path)
    {
        IPdfDocumentFactory factory = new PdfDocumentFactory();
        await using var document = await factory.OpenAsync(path);
        return (await new PdfRenderer().RenderPageAsync(document, 0, new RenderOptions(150, 212), default)).Bgra32Pixels;
    }

    [Fact]
    public async Task Watermark_changes_the_rendered_page()
    {
        var source = TestFiles.Pdf(_folder, 1);

        var result = await Run.Operation(new WatermarkOperation(new TextWatermarkApplier()), source, _folder, TextWatermarkOptions.Default("DRAFT"));

        Assert.True(result.Success, result.Error);
        // The whole pixel arrays are compared, so a change to any single pixel makes them differ.
        Assert.NotEqual(await Render(source), await Render(result.OutputPath!));
    }

    [Fact]
    public async Task Header_footer_fills_in_page_numbers_and_file_name()
    {
        var source = TestFiles.Pdf(_folder, 2);
        var options = HeaderFooterOptions.Default with
        {
            Entries = [new(HeaderFooterSlot.FooterCenter, "{page} of {pages}"), new(HeaderFooterSlot.HeaderRight, "{filename}")],
        };

        var result = await Run.Operation(new HeaderFooterOperation(new HeaderFooterStamper()), source, _folder, options);

        Assert.True(result.Success, result.Error);
        // Each page joins its strings in content order: the original "Page n", then the filled
        // footer, then the header. The placeholders become 1 of 2 and doc.pdf.
        Assert.Equal(["Page 1 1 of 2 doc.pdf", "Page 2 2 of 2 doc.pdf"], TestFiles.Texts(result.OutputPath!));
    }
}
