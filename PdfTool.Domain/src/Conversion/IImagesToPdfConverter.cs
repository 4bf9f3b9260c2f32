using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Conversion;

/// <summary>
/// Image order in imagePaths sets page order; the outcome is reported via SaveResult.
/// </summary>
public interface IImagesToPdfConverter
{
    Task<SaveResult> ConvertAsync(
        IReadOnlyList<string> imagePaths,
        ImagesToPdfOptions options,
        string destinationPath,
        CancellationToken ct);
}
