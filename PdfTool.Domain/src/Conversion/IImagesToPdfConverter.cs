using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Conversion;

/// <summary>
/// Image order in imagePaths presumably sets page order; outcome reported via SaveResult.
/// </summary>
public interface IImagesToPdfConverter
{
    Task<SaveResult> ConvertAsync(
        IReadOnlyList<string> imagePaths,
        ImagesToPdfOptions options,
        string destinationPath,
        CancellationToken ct);
}
