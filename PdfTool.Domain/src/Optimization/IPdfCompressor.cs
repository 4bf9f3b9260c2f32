/*
 * Declares compressing a PDF at a source path into a destination path using options.
 */
namespace PdfTool.Domain.Optimization;

public interface IPdfCompressor
{
    Task<CompressResult> CompressAsync(
        string sourcePath,
        CompressOptions options,
        string destinationPath,
        CancellationToken ct);
}
