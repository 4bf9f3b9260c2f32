namespace PdfTool.Domain.Operations;

/// <summary>
/// Outcome of an operation: the output path on success, an error code and message on failure.
/// </summary>
public sealed record OperationResult(bool Success, string? OutputPath, string? ErrorCode, string? Error)
{
    public static OperationResult Ok(string outputPath) => new(true, outputPath, null, null);
    public static OperationResult Failure(string code, string message) => new(false, null, code, message);
}
