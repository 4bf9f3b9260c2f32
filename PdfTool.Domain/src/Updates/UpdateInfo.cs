namespace PdfTool.Domain.Updates;

/// <summary>Describes an available application update.</summary>
/// <param name="Version">The version string of the available update (e.g. "0.5.0").</param>
/// <param name="ReleaseNotesUrl">The URL to release notes or the changelog for this version.</param>
/// <param name="SizeBytes">The size of the update package in bytes.</param>
public sealed record UpdateInfo(string Version, string ReleaseNotesUrl, long SizeBytes);
