/*
 * Shrinks a PDF by re-encoding its embedded JPEG images at a smaller size and lower quality,
 * leaving other objects untouched. Compress walks each page's XObject resources and passes each
 * distinct image to TryRecompressJpeg. It counts the images that were replaced and reports the
 * file size before and after. TryRecompressJpeg decodes only images whose sole filter is
 * DCTDecode, using SkiaSharp. It downscales them via ComputeTargetSize, optionally converts them
 * to grayscale, and keeps the new bytes only when they are smaller.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Optimization;
using SkiaSharp;

namespace PdfTool.PdfEngine;

public sealed class PdfCompressor : IPdfCompressor
{
    public Task<CompressResult> CompressAsync(
        string sourcePath,
        CompressOptions options,
        string destinationPath,
        CancellationToken ct) =>
        Task.Run(() => Compress(sourcePath, options, destinationPath), ct);

    private static CompressResult Compress(string sourcePath, CompressOptions options, string destinationPath)
    {
        (int maxDimension, int jpegQuality) = options.Mode switch
        {
            CompressionMode.Low => (3000, 90),
            CompressionMode.Balanced => (2000, 75),
            CompressionMode.Maximum => (1200, 45),
            _ => (2000, 75)
        };

        try
        {
            // The size is read before the document is opened, so a missing source fails here and
            // returns zero sizes.
            long originalSize = new FileInfo(sourcePath).Length;
            using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
            var optimized = 0;
            // An image shown on many pages is one object: it is re-encoded once.
            var seen = new HashSet<PdfDictionary>(ReferenceEqualityComparer.Instance);

            foreach (PdfPage page in document.Pages)
            {
                PdfDictionary? xObjects = page.Resources.Elements.GetDictionary("/XObject");
                if (xObjects is null)
                {
                    continue;
                }

                foreach (string key in xObjects.Elements.Keys.ToList())
                {
                    PdfDictionary? xObject = xObjects.Elements.GetDictionary(key);
                    // Only XObjects with Subtype /Image are handled, and images nested inside form
                    // XObjects are not visited. seen.Add returns false for an image already
                    // handled on an earlier page.
                    if (xObject is null || GetNameSafe(xObject, "/Subtype") != "/Image" || !seen.Add(xObject))
                    {
                        continue;
                    }

                    // A failure on one image is swallowed, so the remaining images are still
                    // processed and the document is still saved.
                    try
                    {
                        if (TryRecompressJpeg(xObject, maxDimension, jpegQuality, options.Grayscale))
                        {
                            optimized++;
                        }
                    }
                    catch
                    {
                        /* leave this image untouched */
                    }
                }
            }

            DocumentProvenance.MarkModified(document);
            document.Save(destinationPath);
            // The size is read back from the written file, so the result compares actual on-disk
            // sizes.
            long resultSize = new FileInfo(destinationPath).Length;
            return new CompressResult(true, null, originalSize, resultSize, optimized);
        }
        catch (Exception exception)
        {
            return new CompressResult(false, exception.Message, 0, 0, 0);
        }
    }

    private static bool TryRecompressJpeg(PdfDictionary imageDict, int maxDimension, int jpegQuality, bool grayscale)
    {
        // Any other filter setup, such as a chain of filters or no filter, is skipped because the
        // raw stream would then not be a plain JPEG that SkiaSharp can decode.
        if (!IsPlainDctDecode(imageDict))
        {
            return false;
        }

        PdfDictionary.PdfStream? pdfStream = imageDict.Stream;
        if (pdfStream is null || pdfStream.Length == 0)
        {
            return false;
        }

        using SKBitmap? decoded = SKBitmap.Decode(pdfStream.Value);
        if (decoded is null)
        {
            return false;
        }

        (int targetWidth, int targetHeight) = ComputeTargetSize(decoded.Width, decoded.Height, maxDimension);

        using SKBitmap resized = targetWidth == decoded.Width && targetHeight == decoded.Height
            ? decoded.Copy()
            : decoded.Resize(new SKImageInfo(targetWidth, targetHeight, decoded.ColorType, decoded.AlphaType), SKSamplingOptions.Default)!;

        // A null from Resize leaves the image unchanged. When no resize is needed, the bitmap is
        // still copied so that decoded and resized are separate objects, each disposed by its own
        // using.
        if (resized is null)
        {
            return false;
        }

        using SKBitmap? gray = grayscale && resized.ColorType != SKColorType.Gray8
            ? resized.Copy(SKColorType.Gray8)
            : null;
        // Grayscale conversion is skipped when the bitmap is already Gray8. The type of output
        // then decides the /ColorSpace written below.
        SKBitmap output = gray ?? resized;

        using SKData encoded = output.Encode(SKEncodedImageFormat.Jpeg, jpegQuality);
        byte[] newBytes = encoded.ToArray();

        // The new bytes replace the old ones only if the JPEG actually shrank. An equal or larger
        // result leaves the bytes and the dictionary intact, and the image is not counted.
        if (newBytes.Length >= pdfStream.Value.Length)
        {
            return false;
        }

        pdfStream.Value = newBytes;
        // The dictionary must describe the new JPEG: its new dimensions, 8 bits per component, and
        // a device colour space that replaces whatever space was declared before.
        imageDict.Elements.SetInteger("/Width", targetWidth);
        imageDict.Elements.SetInteger("/Height", targetHeight);
        imageDict.Elements.SetInteger("/BitsPerComponent", 8);
        imageDict.Elements.SetName("/ColorSpace", output.ColorType == SKColorType.Gray8 ? "/DeviceGray" : "/DeviceRGB");
        // Decode parameters and a Decode array that belonged to the old data are removed so they
        // are not applied to the new stream.
        imageDict.Elements.Remove("/DecodeParms");
        imageDict.Elements.Remove("/Decode");
        return true;
    }

    /// <summary>
    /// /Filter is accepted either as a single name or as a one-element array, the two forms a lone
    /// filter can take.
    /// </summary>
    private static bool IsPlainDctDecode(PdfDictionary imageDict)
    {
        PdfSharp.Pdf.PdfItem? filter = imageDict.Elements.GetValue("/Filter");
        if (filter is PdfName singleFilter)
        {
            return singleFilter.Value == "/DCTDecode";
        }

        if (filter is PdfArray filterArray && filterArray.Elements is { Count: 1 } &&
            filterArray.Elements[0] is PdfName firstFilter)
        {
            return firstFilter.Value == "/DCTDecode";
        }

        return false;
    }

    /// <summary>
    /// This returns null when the key is absent or not a name, so callers can compare the result
    /// without type checks.
    /// </summary>
    private static string? GetNameSafe(PdfDictionary dict, string key) =>
        dict.Elements.GetValue(key) is PdfName name ? name.Value : null;

    private static (int Width, int Height) ComputeTargetSize(int width, int height, int maxDimension)
    {
        if (width <= maxDimension && height <= maxDimension)
        {
            return (width, height);
        }

        // The longer side is scaled down to the cap and the aspect ratio is kept, e.g. 4000x3000
        // with a 2000 cap gives a scale of 0.5 and a size of 2000x1500. Max(1, ...) keeps a very
        // thin side at least one pixel.
        double scale = (double)maxDimension / Math.Max(width, height);
        return (Math.Max(1, (int)Math.Round(width * scale)), Math.Max(1, (int)Math.Round(height * scale)));
    }
}
