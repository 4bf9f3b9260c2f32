/*
 * Immutable records describing an operation: its named parameters and input paths, validation
 * outcome with errors, estimated duration and size, and progress.
 */
namespace PdfTool.Domain.Operations;

public sealed record PdfOperationContext(
    IReadOnlyDictionary<string, object> Parameters,
    IReadOnlyList<string> InputFilePaths);

public sealed record ValidationResult(
    bool IsValid,
    IReadOnlyList<string> Errors)
{
    public static ValidationResult Ok() => new(true, Array.Empty<string>());
    /// <summary>
    /// Called with no errors, it still returns IsValid false.
    /// </summary>
    public static ValidationResult Fail(params string[] errors) => new(false, errors);
}

public sealed record OperationEstimate(
    TimeSpan EstimatedDuration,
    long? EstimatedOutputSizeBytes);

public sealed record OperationProgress(
    double PercentComplete,
    string? CurrentFile);
