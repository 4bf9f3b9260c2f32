/*
 * Opens a PDF file into a PdfDocument after checking that it exists and is within 2 GiB. It reads
 * the whole file into memory and then parses it on the thread pool. Each page becomes one entry
 * with its native rotation snapped to a quarter turn. CreateEmptyAsync builds a document with no
 * pages and an empty byte array.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Documents;

namespace PdfTool.PdfEngine;

public sealed class PdfDocumentFactory : IPdfDocumentFactory
{
    /// <summary>
    /// Evaluates to 2 × 1024³ = 2,147,483,648 bytes.
    /// </summary>
    private const long MaxFileSizeBytes = 2L * 1024L * 1024L * 1024L;

    public async Task<IPdfDocument> OpenAsync(string path, string? password, CancellationToken ct)
    {
        var fileInfo = new FileInfo(path);
        if (!fileInfo.Exists)
        {
            throw new FileNotFoundException("The PDF file was not found.", path);
        }

        if (fileInfo.Length > MaxFileSizeBytes)
        {
            throw new NotSupportedException($"File exceeds the supported size limit of {MaxFileSizeBytes} bytes.");
        }

        // The bytes are kept in the source after parsing, because the renderer re-reads them for
        // every page.
        var bytes = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);

        return await Task.Run(() => Parse(path, password, bytes), ct).ConfigureAwait(false);
    }

    private static IPdfDocument Parse(string path, string? password, byte[] bytes)
    {
        using var stream = new MemoryStream(bytes, writable: false);
        // Import mode is what allows these pages to be added to the new output document in
        // SaveCore.
        var sharpDocument = password is null
            ? PdfReader.Open(stream, PdfDocumentOpenMode.Import)
            : PdfReader.Open(stream, password, PdfDocumentOpenMode.Import);

        var source = new PdfSourceDocument
        {
            Bytes = bytes,
            SharpDocument = sharpDocument
        };

        var pages = Enumerable.Range(0, sharpDocument.PageCount)
            .Select(index =>
            {
                var nativeRotation = NormalizeRotation(sharpDocument.Pages[index].Rotate);
                // The native rotation fills both the stored and the native slots. RenderDelta is
                // therefore 0 until the page is rotated.
                return new PageEntry(source, index, nativeRotation, nativeRotation, Crop: null);
            })
            .ToList();

        return new PdfDocument(DocumentId.NewId(), path, source, pages);
    }

    public Task<IPdfDocument> CreateEmptyAsync(CancellationToken ct)
    {
        var source = new PdfSourceDocument
        {
            Bytes = [],
            SharpDocument = new PdfSharp.Pdf.PdfDocument()
        };

        IPdfDocument created = new PdfDocument(DocumentId.NewId(), null, source, []);
        return Task.FromResult(created);
    }

    private static RotationDegrees NormalizeRotation(int rawDegrees)
    {
        // Folds any integer into 0..359, for example -90 gives ((-90 % 360) + 360) % 360 = 270.
        var normalized = ((rawDegrees % 360) + 360) % 360;
        // Rounds to the nearest multiple of 90. For example, 100 gives 90, and 315 rounds 3.5 to
        // 4, giving 360 % 360 = 0.
        var snappedToQuarterTurn = (int)(Math.Round(normalized / 90.0) * 90) % 360;
        return (RotationDegrees)snappedToQuarterTurn;
    }
}
