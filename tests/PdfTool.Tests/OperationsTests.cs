/*
 * Runs the PDF operations through the context the batch page builds. The cases are compression,
 * metadata removal with names that don't clash, numbering of unique paths, validation, option
 * rules, clean-up after an engine failure, and page-spec errors. Run.Context puts the output
 * folder, the name pattern and the options into the parameter dictionary, with a single input
 * path. Run.Operation executes the operation with a Progress that has no handler and a default
 * cancellation token.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using PdfTool.Application.Files;
using PdfTool.Application.Operations;
using PdfTool.Application.Splitting;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Operations;
using PdfTool.Domain.Optimization;
using PdfTool.Domain.Watermarking;
using PdfTool.PdfEngine;

namespace PdfTool.Tests;

/// <summary>Runs an operation the way the batch page does: one input, an output folder, a name and options.</summary>
internal static class Run
{
    /// <summary>
    /// In the name pattern, {0} stands for the input's base name: "{0}-clean.pdf" applied to
    /// doc.pdf gives doc-clean.pdf, as the metadata test asserts.
    /// </summary>
    public static PdfOperationContext Context(string input, string folder, string name, object options) =>
        new(new Dictionary<string, object>
        {
            [OperationParameters.OutputFolder] = folder,
            [OperationParameters.OutputName] = name,
            [OperationParameters.Options] = options,
        }, [input]);

    public static Task<OperationResult> Operation(IPdfOperation operation, string input, string folder, object options, string name = "{0}-out.pdf") =>
        operation.ExecuteAsync(Context(input, folder, name, options), new Progress<OperationProgress>(), default);
}

public class OperationsTests
{
    private static readonly IPdfDocumentFactory Factory = new PdfDocumentFactory();
    private readonly string _folder = TestFiles.NewFolder();

    [Fact]
    public async Task Compress_recompresses_a_large_jpeg_into_a_smaller_file()
    {
        var source = Path.Combine(_folder, "photo.pdf");
        using (var document = new PdfSharp.Pdf.PdfDocument())
        {
            // A noisy 1600×1200 JPEG is drawn at 400×300 points on each of two pages, so the
            // source carries far more pixels than it shows.
            using var image = XImage.FromFile(TestFiles.Image(_folder, 1600, 1200));
            foreach (var page in new[] { document.AddPage(), document.AddPage() })
            {
                using var gfx = XGraphics.FromPdfPage(page);
                gfx.DrawImage(image, 0, 0, 400, 300);
            }
            document.Save(source);
        }

        var result = await Run.Operation(new CompressOperation(new PdfCompressor()), source, _folder, new CompressOptions(CompressionMode.Maximum));
        // Both pages show one image object, which is re-encoded once.
        var direct = await new PdfCompressor().CompressAsync(source, new CompressOptions(CompressionMode.Maximum), Path.Combine(_folder, "direct.pdf"), default);
        Assert.Equal(1, direct.ImagesRecompressed);

        Assert.True(result.Success, result.Error);
        // The output must be less than half the size of the source.
        Assert.True(new FileInfo(result.OutputPath!).Length < new FileInfo(source).Length / 2);
        using var output = PdfReader.Open(result.OutputPath!, PdfDocumentOpenMode.Import);
        var images = output.Pages[0].Resources.Elements.GetDictionary("/XObject")!;
        // Single() also asserts that the first page refers to exactly one image object.
        var stored = images.Elements.GetDictionary(images.Elements.Keys.Single())!;
        // The stored image is scaled to 1200×900, which is three quarters of 1600×1200 in each
        // direction.
        Assert.Equal((1200, 900), (stored.Elements.GetInteger("/Width"), stored.Elements.GetInteger("/Height")));
    }

    [Fact]
    public async Task Remove_metadata_run_twice_gives_two_distinct_outputs()
    {
        var source = TestFiles.Pdf(_folder, 1);
        using (var document = PdfReader.Open(source, PdfDocumentOpenMode.Modify))
        {
            document.Info.Author = "Ada";
            document.Save(source);
        }

        var operation = new RemoveMetadataOperation(Factory);
        // Both runs use the same pattern on the same input, so the second must not overwrite the
        // first.
        var first = await Run.Operation(operation, source, _folder, new RemoveMetadataOptions(), "{0}-clean.pdf");
        var second = await Run.Operation(operation, source, _folder, new RemoveMetadataOptions(), "{0}-clean.pdf");

        Assert.Equal(Path.Combine(_folder, "doc-clean.pdf"), first.OutputPath);
        // The clashing name gets " (2)" before the extension.
        Assert.Equal(Path.Combine(_folder, "doc-clean (2).pdf"), second.OutputPath);
        using var output = PdfReader.Open(second.OutputPath!, PdfDocumentOpenMode.Import);
        // The author set above reads back as an empty string.
        Assert.Equal("", output.Info.Author);
    }

    [Fact]
    public void Unique_paths_number_from_2_and_either_kind_blocks_a_name()
    {
        // Since a.pdf and a (2).pdf both exist, the next free file name is a (3).pdf. A plain file
        // called Out blocks that name for a folder as well.
        File.WriteAllText(Path.Combine(_folder, "a.pdf"), "");
        File.WriteAllText(Path.Combine(_folder, "a (2).pdf"), "");
        File.WriteAllText(Path.Combine(_folder, "Out"), "");

        Assert.Equal(Path.Combine(_folder, "a (3).pdf"), UniquePaths.ForFile(_folder, "a.pdf"));
        Assert.Equal(Path.Combine(_folder, "Out (2)"), UniquePaths.ForFolder(_folder, "Out"));
    }

    [Fact]
    public async Task Validation_lists_every_problem_and_execution_reports_invalid_input()
    {
        // Both the output folder and the input are missing, and the options are compress options
        // given to a watermark operation.
        var context = new PdfOperationContext(new Dictionary<string, object>
        {
            [OperationParameters.OutputFolder] = Path.Combine(_folder, "missing"),
            [OperationParameters.OutputName] = "out",
            [OperationParameters.Options] = new CompressOptions(CompressionMode.Low),
        }, [Path.Combine(_folder, "missing.pdf")]);
        var operation = new WatermarkOperation(new TextWatermarkApplier());

        // Validation collects all four errors instead of stopping at the first one.
        Assert.Equal(4, operation.Validate(context).Errors.Count);
        var result = await operation.ExecuteAsync(context, new Progress<OperationProgress>(), default);
        // ExecuteAsync runs the same validation and reports InvalidInput as its error code.
        Assert.Equal(OperationErrorCodes.InvalidInput, result.ErrorCode);
    }

    /// <summary>
    /// Each row pairs an operation with options that break one rule: blank watermark text, an empty
    /// footer entry, a DPI of 35 and a split size of 0.
    /// </summary>
    public static TheoryData<IPdfOperation, object> RejectedOptions => new()
    {
        { new WatermarkOperation(new TextWatermarkApplier()), TextWatermarkOptions.Default(" ") },
        { new HeaderFooterOperation(new HeaderFooterStamper()), HeaderFooterOptions.Default with { Entries = [new(HeaderFooterSlot.FooterLeft, "")] } },
        { new ExportImagesOperation(new PdfToImagesExporter()), PdfToImagesOptions.Default("", "") with { Dpi = 35 } },
        { new SplitEveryNOperation(new SplitDocumentUseCase(Factory), Factory), new SplitEveryNOptions(0) },
    };

    [Theory]
    [MemberData(nameof(RejectedOptions))]
    public void Options_rules_reject_bad_options(IPdfOperation operation, object options)
    {
        // The input is a real one-page PDF and the folder exists, so the only error left can come
        // from the options.
        var context = Run.Context(TestFiles.Pdf(_folder, 1), _folder, "{0}-out.pdf", options);

        Assert.Single(operation.Validate(context).Errors);
    }

    [Fact]
    public async Task Engine_failure_reports_engine_and_leaves_no_output()
    {
        var source = Path.Combine(_folder, "broken.pdf");
        // The file has a .pdf name but is plain text, so the PDF engine fails when it opens it.
        File.WriteAllText(source, "not a pdf");

        var result = await Run.Operation(new CompressOperation(new PdfCompressor()), source, _folder, new CompressOptions(CompressionMode.Balanced));

        Assert.Equal(OperationErrorCodes.Engine, result.ErrorCode);
        // Only the source remains in the folder, so a failed run leaves no partial output file or
        // folder.
        Assert.Equal([source], Directory.GetFileSystemEntries(_folder));
    }

    [Theory]
    [InlineData(" ", PageSpecError.Empty)]
    [InlineData("1,x", PageSpecError.InvalidNumber)]
    [InlineData("2-6", PageSpecError.OutOfRange)]
    public void Page_spec_errors_name_their_kind(string spec, PageSpecError error)
    {
        // The parser throws a PageSpecException, and the test reads its kind from the Error
        // property.
        Assert.Equal(error, Assert.Throws<PageSpecException>(() => PageSpecParser.ParseGroups(spec, 5)).Error);
    }
}
