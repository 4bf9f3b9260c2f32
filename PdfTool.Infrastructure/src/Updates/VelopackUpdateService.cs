using System.Reflection;
using PdfTool.Domain.Diagnostics;
using PdfTool.Domain.Updates;
using Velopack;

namespace PdfTool.Infrastructure.Updates;

/// <summary>
/// Checks a GitHub release feed for a newer Plico build and installs it. The feed
/// URL is stamped into the assembly at build time; without one, or outside an
/// installed copy, every call reports that updating is unavailable.
/// </summary>
public sealed class VelopackUpdateService : IUpdateService
{
    private readonly IAppLog _log;
    private readonly string? _feedUrl;
    private readonly UpdateManager? _manager;
    private Velopack.UpdateInfo? _found;

    /// <param name="feedUrl">Release-asset directory, e.g. https://github.com/owner/repo/releases/latest/download</param>
    public VelopackUpdateService(string? feedUrl, IAppLog log)
    {
        _log = log;
        // Blank or whitespace is treated the same as no feed, so no manager is created.
        _feedUrl = string.IsNullOrWhiteSpace(feedUrl) ? null : feedUrl;
        if (_feedUrl is null) return;
        try
        {
            var manager = new UpdateManager(_feedUrl);
            // A manager outside an installed copy is dropped, so IsSupported stays false and every
            // call reports no update.
            _manager = manager.IsInstalled ? manager : null;
        }
        catch (Exception ex) { log.Warning("updates", "The update manager could not start.", ex); }
    }

    /// <summary>Reads the feed URL stamped into the assembly at build time.</summary>
    public static string? ConfiguredFeedUrl(Assembly assembly)
        => assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
           .FirstOrDefault(a => a.Key == "UpdateFeedUrl")?.Value;

    public bool IsSupported => _manager is not null;

    public async Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken ct)
    {
        if (_manager is null)
            return new UpdateCheckResult(false, null);
        var update = await _manager.CheckForUpdatesAsync().WaitAsync(ct).ConfigureAwait(false);
        // Kept even when null, so a download after an up-to-date check is refused rather than
        // using an older result.
        _found = update;
        if (update is null)
        {
            _log.Info("updates", $"Up to date ({_manager.CurrentVersion}).");
            return new UpdateCheckResult(false, null);
        }
        var asset = update.TargetFullRelease;
        _log.Info("updates", $"Version {asset.Version} available (installed {_manager.CurrentVersion}).");
        return new UpdateCheckResult(true,
            new PdfTool.Domain.Updates.UpdateInfo(asset.Version.ToString(), _feedUrl!, asset.Size));
    }

    public async Task DownloadAndApplyAsync(PdfTool.Domain.Updates.UpdateInfo update, IProgress<double> progress, CancellationToken ct)
    {
        // Only the version found by the most recent check can be installed; a version string that
        // differs from it throws.
        if (_manager is null || _found is null || _found.TargetFullRelease.Version.ToString() != update.Version)
            throw new InvalidOperationException("Check for updates first: this version was not found by the last check.");
        await _manager.DownloadUpdatesAsync(_found, percent => progress.Report(percent), ct).ConfigureAwait(false);
        _log.Info("updates", $"Version {update.Version} downloaded; restarting to apply it.");
        // Nothing after this line runs, because the process exits to apply the update.
        _manager.ApplyUpdatesAndRestart(_found.TargetFullRelease);
    }
}
