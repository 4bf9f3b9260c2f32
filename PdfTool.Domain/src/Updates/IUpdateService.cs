/*
 * Declares an update service with a support flag, an update check, and download-and-apply with
 * progress.
 */
namespace PdfTool.Domain.Updates;

public interface IUpdateService
{
    bool IsSupported { get; }
    Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken ct);
    Task DownloadAndApplyAsync(UpdateInfo update, IProgress<double> progress, CancellationToken ct);
}
