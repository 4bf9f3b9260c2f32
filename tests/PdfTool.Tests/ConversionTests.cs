/*
 * Tests conversions and rendering on real files: the page size and orientation of images converted
 * to PDF, page images exported in each format, a per-page error for an out-of-range index while
 * the other pages still export, and thumbnails that arrive as a placeholder, then a render, then
 * from cache. Each test works in a folder of its own.
 */
using ImageMagick;
using PdfSharp.Pdf.IO;
using PdfTool.Application.Operations;
using PdfTool.Domain.Conversion;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Rendering;
using PdfTool.PdfEngine;
using PdfTool.Rendering;

namespace PdfTool.Tests;

public class ConversionTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets a fresh folder.
    /// </summary>
    private readonly string _folder = TestFiles.NewFolder();

    [Fact]
    public async Task Images_to_pdf_gives_a_page_per_frame_oriented_like_the_image()
    {
        var gif = Path.Combine(_folder, "two.gif");
        // Two 300×200 frames, both landscape, should give two landscape pages.
        using (var frames = new MagickImageCollection())
        {
            frames.Add(new MagickImage(MagickColors.Red, 300, 200));
            frames.Add(new MagickImage(MagickColors.Blue, 300, 200));
            frames.Write(gif);
        }
        var output = Path.Combine(_folder, "images.pdf");

        var result = await new ImagesToPdfConverter().ConvertAsync(
            [gif, TestFiles.Image(_folder, 200, 400)], ImagesToPdfOptions.Default, output, default);

        Assert.True(result.Success, result.Error);
        using var document = PdfReader.Open(output, PdfDocumentOpenMode.Import);
        // A4 in points: both GIF frames give landscape 842×595 pages, and the second input, 200
        // wide by 400 tall, gives a portrait 595×842 page.
        Assert.Equal([(842.0, 595.0), (842.0, 595.0), (595.0, 842.0)],
            document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => (page.MediaBox.Width, page.MediaBox.Height)));
    }

    [Theory]
    [InlineData(ImageExportFormat.Png, "png", "PNG")]
    [InlineData(ImageExportFormat.Jpeg, "jpg", "JPEG")]
    [InlineData(ImageExportFormat.Tiff, "tiff", "TIFF")]
    public async Task Pdf_to_images_writes_a_folder_of_page_images(ImageExportFormat format, string extension, string magickFormat)
    {
        var source = TestFiles.Pdf(_folder, 2);
        // At 72 DPI one pixel stands for one point, so a page 595 points wide renders about 595
        // pixels wide, checked with a tolerance of one pixel below.
        var options = PdfToImagesOptions.Default("", "") with { Format = format, Dpi = 72 };

        // An output name with no extension suits an operation that writes a folder; OutputPath is
        // then that folder.
        var result = await Run.Operation(new ExportImagesOperation(new PdfToImagesExporter()), source, _folder, options, "{0}-images");

        Assert.True(result.Success, result.Error);
        var files = Directory.GetFiles(result.OutputPath!).Order().ToList();
        // Page images are numbered from 1, while page indexes start at 0.
        Assert.Equal([$"doc_1.{extension}", $"doc_2.{extension}"], files.Select(Path.GetFileName));
        var image = new MagickImageInfo(files[0]);
        // MagickFormat names such as Png print in mixed case, hence the upper-casing before the
        // comparison.
        Assert.Equal(magickFormat, image.Format.ToString().ToUpperInvariant());
        Assert.InRange((int)image.Width, 594, 596);
    }

    [Fact]
    public async Task Pdf_to_images_reports_an_out_of_range_page_and_exports_the_rest()
    {
        // A two-page file has indexes 0 and 1, so index 2 is out of range while index 1 still
        // exports.
        var options = PdfToImagesOptions.Default("doc", _folder) with { PageIndexes = [1, 2] };

        var results = await new PdfToImagesExporter().ExportAsync(TestFiles.Pdf(_folder, 2), options, default);

        Assert.True(results[0].Success && File.Exists(results[0].OutputPath), results[0].Error);
        Assert.False(results[1].Success);
        Assert.Contains("out of range", results[1].Error);
    }

    [Fact]
    public async Task Thumbnail_is_a_placeholder_then_the_render_then_served_from_cache()
    {
        IPdfDocumentFactory factory = new PdfDocumentFactory();
        var document = await factory.OpenAsync(TestFiles.Pdf(_folder, 1));
        var provider = new ThumbnailProvider(new PdfRenderer());
        provider.RegisterDocument(document);

        var first = await Collect(provider.GetThumbnail(document.Id, 0, ThumbnailSize.Small));
        // The second request for the same page and size should be served from the cache.
        var second = await Collect(provider.GetThumbnail(document.Id, 0, ThumbnailSize.Small));

        // The first request emits a placeholder and then the rendered bitmap; the second emits one
        // result, the very same bitmap instance.
        Assert.Equal([true, false], first.Select(result => result.IsPlaceholder));
        var bitmap = first[1].Bitmap!;
        // 68×96 pixels at 4 bytes per BGRA pixel give 26,112 bytes.
        Assert.Equal((68, 96, 68 * 96 * 4), (bitmap.WidthPixels, bitmap.HeightPixels, bitmap.Bgra32Pixels.Length));
        // A byte below 128 shows that something dark was drawn, so the thumbnail is not a blank
        // white page.
        Assert.Contains(bitmap.Bgra32Pixels, value => value < 128);
        Assert.Same(bitmap, Assert.Single(second).Bitmap);
    }

    private static async Task<List<ThumbnailResult>> Collect(IObservable<ThumbnailResult> thumbnails)
    {
        var collector = new Collector();
        // The subscription is disposed once OnCompleted or OnError has fired, or when the
        // 30-second wait throws.
        using (thumbnails.Subscribe(collector))
            await collector.Done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        return collector.Results;
    }

    private sealed class Collector : IObserver<ThumbnailResult>
    {
        public List<ThumbnailResult> Results { get; } = [];
        public TaskCompletionSource Done { get; } = new();
        public void OnNext(ThumbnailResult value) => Results.Add(value);
        public void OnCompleted() => Done.TrySetResult();
        /// <summary>
        /// An error from the provider faults Done, which fails the awaiting test.
        /// </summary>
        public void OnError(Exception error) => Done.TrySetException(error);
    }
}
