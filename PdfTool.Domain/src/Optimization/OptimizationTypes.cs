/*
 * Compression settings going in; success, error, before/after sizes and recompressed image count
 * coming out.
 */
namespace PdfTool.Domain.Optimization;

public sealed record CompressOptions(
    CompressionMode Mode,
    bool Grayscale = false);

public sealed record CompressResult(
    bool Success,
    string? Error,
    long OriginalSizeBytes,
    long NewSizeBytes,
    int ImagesRecompressed);
