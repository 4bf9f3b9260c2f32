/*
 * Renders chosen pages of a PDF to image files in a folder, one file per page, and reports for
 * each page whether it worked. The source is read once into a read-only memory stream, which is
 * rewound and reused for the page count and for every page render. PDFtoImage renders each page to
 * a SkiaSharp bitmap, which is encoded directly for PNG and JPEG; for TIFF it is passed through a
 * PNG buffer to Magick.NET. Out-of-range indexes and per-page errors become failed results, while
 * cancellation and errors before the page loop still throw.
 */
using ImageMagick;
using PdfTool.Domain.Conversion;
using PdfTool.PdfEngine;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PDFtoImage;
using Conversion = PDFtoImage.Conversion;


namespace PdfTool.PdfEngine;

public sealed class PdfToImagesExporter : IPdfToImagesExporter
{
    public Task<IReadOnlyList<PageExportResult>> ExportAsync(string sourcePath, PdfToImagesOptions options, CancellationToken ct)
        => Task.Run(() => Export(sourcePath, options, ct), ct);

    /// <summary>
    /// Pads the one-based page number to the digit count of the total so names sort in page order:
    /// prefix "scan", index 8 of 120 pages, Jpeg gives "scan_009.jpg". Any format other than Jpeg
    /// or Tiff gets "png".
    /// </summary>
    public static string FileNameFor(string prefix, int pageIndex, int totalPages, ImageExportFormat format)
    {
        var number = (pageIndex + 1).ToString().PadLeft(totalPages.ToString().Length, '0');
        var extension = format switch
        {
            ImageExportFormat.Jpeg => "jpg",
            ImageExportFormat.Tiff => "tiff",
            _ => "png",
        };
        return $"{prefix}_{number}.{extension}";
    }

    private static IReadOnlyList<PageExportResult> Export(string sourcePath, PdfToImagesOptions options, CancellationToken ct)
    {
        Directory.CreateDirectory(options.OutputDirectory);
        // The file is loaded into memory once, so each render reads from the buffer instead of
        // reopening the file.
        using var stream = new MemoryStream(File.ReadAllBytes(sourcePath), writable: false);
        // leaveOpen keeps the stream usable for the renders that follow.
        var pageCount = Conversion.GetPageCount(stream, leaveOpen: true);
        // Null PageIndexes means every page. Given indexes are processed as listed, so a duplicate
        // renders again to the same path and adds a second result.
        var pageIndices = options.PageIndexes ?? Enumerable.Range(0, pageCount).ToList();
        var results = new List<PageExportResult>();
        foreach (var index in pageIndices)
        {
            // Checked between pages; the exception discards the results gathered so far.
            ct.ThrowIfCancellationRequested();
            // The message is one-based: index 5 in a 3-page file gives "Page 6 is out of range."
            if (index < 0 || index >= pageCount)
            {
                results.Add(new PageExportResult(index, false, null, $"Page {index + 1} is out of range."));
                continue;
            }
            var outputPath = Path.Combine(
                options.OutputDirectory,
                FileNameFor(options.FileNamePrefix, index, pageCount, options.Format));
            try
            {
                // The earlier count or render moved the position, so the stream is rewound before
                // each ToImage reads it.
                stream.Position = 0;
                var renderOptions = new RenderOptions(Dpi: options.Dpi);
                using var bitmap = Conversion.ToImage(stream, index, leaveOpen: true, options: renderOptions);
                switch (options.Format)
                {
                    case ImageExportFormat.Png:
                        using (var output = File.Create(outputPath))
                        {
                            bitmap.Encode(output, SKEncodedImageFormat.Png, 100);
                        }
                        break;
                    case ImageExportFormat.Jpeg:
                        using (var output = File.Create(outputPath))
                        {
                            bitmap.Encode(output, SKEncodedImageFormat.Jpeg, options.JpegQuality);
                        }
                        break;
                    case ImageExportFormat.Tiff:
                        // For TIFF, the bitmap is first encoded to PNG in memory, and Magick.NET
                        // then decodes that buffer and writes the TIFF file.
                        using (var pngBuffer = new MemoryStream())
                        {
                            bitmap.Encode(pngBuffer, SKEncodedImageFormat.Png, 100);
                            pngBuffer.Position = 0;
                            using var magick = new MagickImage(pngBuffer);
                            magick.Write(outputPath, MagickFormat.Tiff);
                        }
                        break;
                }
                results.Add(new PageExportResult(index, true, outputPath, null));
            }
            catch (Exception ex)
            {
                // A page that throws records only the message, and the loop goes on to the next
                // index.
                results.Add(new PageExportResult(index, false, null, ex.Message));
            }
        }
        return results;
    }
}
