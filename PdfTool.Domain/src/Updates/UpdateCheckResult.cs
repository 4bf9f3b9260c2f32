namespace PdfTool.Domain.Updates;

/// <summary>The result of checking for an application update.</summary>
/// <param name="UpdateAvailable">True when a newer version is available.</param>
/// <param name="Update">Details about the available update; null when no update is available.</param>
public sealed record UpdateCheckResult(bool UpdateAvailable, UpdateInfo? Update);
