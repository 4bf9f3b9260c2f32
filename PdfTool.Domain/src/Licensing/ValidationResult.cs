namespace PdfTool.Domain.Licensing;

/// <summary>
/// Encapsulates the outcome of a license validation query.
/// </summary>
/// <param name="IsValid">Specifies whether the license is active and completely valid.</param>
/// <param name="WasOffline">Specifies whether the result was determined via offline check.</param>
/// <param name="Error">Optional error message.</param>
public sealed record ValidationResult(
    bool IsValid,
    bool WasOffline,
    string? Error
);
