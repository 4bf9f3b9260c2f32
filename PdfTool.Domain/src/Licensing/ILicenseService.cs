/*
 * Declares the licensing contract: activation, deactivation, validation and refresh are
 * asynchronous, while the current license, entitlements and per-feature checks are synchronous
 * reads.
 */
namespace PdfTool.Domain.Licensing;

public interface ILicenseService
{
    LicenseInfo CurrentLicense { get; }
    Task<ActivationResult> ActivateAsync(string licenseKey, CancellationToken ct);
    Task DeactivateAsync(CancellationToken ct);
    Task<ValidationResult> ValidateAsync(CancellationToken ct);
    Task RefreshAsync(CancellationToken ct);
    IReadOnlySet<Feature> GetEntitlements();
    bool IsEnabled(Feature feature);
}
