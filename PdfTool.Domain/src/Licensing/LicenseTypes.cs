/*
 * Records for a license's tier and expiry, and for an activation's outcome.
 */
namespace PdfTool.Domain.Licensing;

public sealed record LicenseInfo(LicenseTier Tier, DateTimeOffset? ExpiresAt);

public sealed record ActivationResult(bool Success, string? Error);
