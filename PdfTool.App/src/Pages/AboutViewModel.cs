using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Domain;
using PdfTool.Domain.Diagnostics;
using PdfTool.Domain.Updates;

namespace PdfTool.App.Pages;

/// <summary>A third-party component of the build, with its version and licence identifier.</summary>
public sealed record ThirdPartyComponent(string Name, string Version, string License);

/// <summary>The lifecycle of a self-update as shown on the About page.</summary>
public enum UpdateState
{
    /// <summary>The build cannot update itself.</summary>
    Unsupported,
    /// <summary>
    /// Supported but not yet checked; checking is allowed from here, from UpToDate, Available and
    /// Failed.
    /// </summary>
    Idle,
    Checking,
    UpToDate,
    Available,
    Downloading,
    Failed,
}

/// <summary>
/// The ViewModel of the About page: version details, the log folder, the
/// bundled notices, and the self-update. It holds no WPF object — opening a
/// folder goes through the services, and swapping a version in goes through
/// the update service.
/// </summary>
public sealed partial class AboutViewModel : ObservableObject
{
    private readonly IUpdateService _updates;
    private readonly ISettingsService _settings;
    private readonly IShellLauncher _shell;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ICloseGuard _closeGuard;
    private readonly ILocalizationService _loc;
    private readonly IAppLog _log;

    private UpdateInfo? _available;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CheckForUpdatesCommand))]
    [NotifyCanExecuteChangedFor(nameof(InstallUpdateCommand))]
    private UpdateState _state;

    [ObservableProperty] private string? _availableVersion;
    [ObservableProperty] private double _downloadPercent;
    [ObservableProperty] private string? _updateError;
    [ObservableProperty] private bool _checkAtStartup;

    public AboutViewModel(
        IUpdateService updates,
        ISettingsService settings,
        IShellLauncher shell,
        IDialogService dialogs,
        IStatusService status,
        ICloseGuard closeGuard,
        ILocalizationService loc,
        IAppLog log)
    {
        _updates = updates;
        _settings = settings;
        _shell = shell;
        _dialogs = dialogs;
        _status = status;
        _closeGuard = closeGuard;
        _loc = loc;
        _log = log;

        // Set through the field, not the property, so no change notification fires while the
        // commands are still being built.
        _state = updates.IsSupported ? UpdateState.Idle : UpdateState.Unsupported;
        // Set through the field so OnCheckAtStartupChanged does not run and write the same value
        // back to the settings.
        _checkAtStartup = settings.Current.CheckForUpdatesAtStartup;
    }

    /// <summary>
    /// Every third-party component that ends up in the build, each with its
    /// version and the license it is distributed under.
    /// </summary>
    public static IReadOnlyList<ThirdPartyComponent> AllComponents { get; } =
    [
        new("PDFium", "152.0.7961", "BSD-3-Clause, Apache-2.0"),
        new("PDFtoImage", "5.3.0", "MIT"),
        new("PDFsharp", "6.2.4", "MIT"),
        new("SkiaSharp", "4.150.1", "MIT"),
        new("Magick.NET / ImageMagick", "14.17.2", "Apache-2.0"),
        new("CommunityToolkit.Mvvm", "8.4.2", "MIT"),
        new("Microsoft.Extensions.DependencyInjection", "9.0.0", "MIT"),
        new("System.Security.Cryptography.ProtectedData", "10.0.12", "MIT"),
        new("Velopack", "1.2.161", "MIT"),
    ];

    /// <summary>Every component drawn into the page.</summary>
    public IReadOnlyList<ThirdPartyComponent> Components => AllComponents;

    /// <summary>The product name, for the version block.</summary>
    public string ProductName => "Plico";

    /// <summary>The version, for the version block.</summary>
    public string Version => ProductInfo.Version;

    /// <summary>The version as it is copied and shown — the release and the
    /// commit it was built from, so a report can be tied to an exact build.</summary>
    public string VersionText
    {
        get
        {
            var revision = ProductInfo.Revision;
            // The revision is cut to at most seven characters, e.g. a 40-character commit hash
            // shows as its first seven; a shorter one shows whole, and an empty one leaves only
            // the version.
            return string.IsNullOrEmpty(revision)
                ? ProductInfo.Version
                : $"{ProductInfo.Version} ({revision[..Math.Min(7, revision.Length)]})";
        }
    }

    /// <summary>The runtime and the OS, for a bug report.</summary>
    public string RuntimeText =>
        $"{RuntimeInformation.FrameworkDescription} · {RuntimeInformation.OSDescription} · {RuntimeInformation.ProcessArchitecture}";

    /// <summary>The folder logs are written to.</summary>
    public string LogFolder => _log.Folder;

    /// <summary>The folder the bundled notices live in.</summary>
    public static string NoticesFolder =>
        Path.Combine(AppContext.BaseDirectory, "Licenses");

    /// <summary>Whether this build can update itself.</summary>
    public bool IsUpdateSupported => _updates.IsSupported;

    // ── folders and files ──────────────────────────────────────────────

    [RelayCommand]
    private void OpenLogFolder()
    {
        // The log folder may not exist yet if nothing has been logged, and opening a missing
        // folder would fail.
        Directory.CreateDirectory(LogFolder);
        _shell.OpenFolder(LogFolder);
    }

    [RelayCommand]
    private void OpenNotices() => _shell.OpenFolder(NoticesFolder);

    // ── updates ────────────────────────────────────────────────────────

    [RelayCommand(CanExecute = nameof(CanCheck))]
    private async Task CheckForUpdatesAsync()
    {
        State = UpdateState.Checking;
        UpdateError = null;

        try
        {
            var result = await _updates.CheckForUpdatesAsync(CancellationToken.None);
            // Update is read only when UpdateAvailable is true; otherwise _available is cleared,
            // so an older result is never offered again.
            _available = result.UpdateAvailable ? result.Update : null;
            AvailableVersion = _available?.Version;
            State = _available is null ? UpdateState.UpToDate : UpdateState.Available;
        }
        catch (Exception ex)
        {
            _log.Warning("updates", "Update check failed.", ex);
            UpdateError = ex.Message;
            State = UpdateState.Failed;
        }
    }

    /// <summary>
    /// Checking and Downloading are left out so a second check cannot start over a running one;
    /// Unsupported is left out because the build cannot update itself.
    /// </summary>
    private bool CanCheck() => State is UpdateState.Idle or UpdateState.UpToDate or UpdateState.Available or UpdateState.Failed;

    [RelayCommand(CanExecute = nameof(CanInstall))]
    private async Task InstallUpdateAsync()
    {
        // Taken into a local before the awaits, so a check finishing meanwhile cannot change which
        // update gets installed.
        var update = _available;
        if (update is null || !_dialogs.ConfirmInstallUpdate(update.Version))
            return;
        // Asked after the version is confirmed, so declining the dialog never touches the close
        // guard.
        if (!await _closeGuard.CanCloseAsync())
            return; // a batch is running; installing replaces the app under it

        // After a successful swap the process restarts; DownloadAndApplyAsync returns only when
        // nothing was swapped in, so the update is offered again, or throws, which sets Failed.
        State = UpdateState.Downloading;
        try
        {
            await _updates.DownloadAndApplyAsync(
                update,
                new Progress<double>(p => DownloadPercent = p),
                CancellationToken.None);
            State = UpdateState.Available;
        }
        catch (Exception ex)
        {
            _log.Warning("updates", "Update download or install failed.", ex);
            UpdateError = ex.Message;
            State = UpdateState.Failed;
        }
    }

    private bool CanInstall() => State == UpdateState.Available;

    // ── settings ───────────────────────────────────────────────────────

    partial void OnCheckAtStartupChanged(bool value) =>
        _settings.Update(s => s with { CheckForUpdatesAtStartup = value });

    /// <summary>Checks for an update when the window opens, if asked to, and
    /// says so on the status strip when there is one — without a dialog.</summary>
    public async Task CheckAtStartupAsync()
    {
        if (!CheckAtStartup || !_updates.IsSupported)
            return;

        await CheckForUpdatesAsync();
        if (State == UpdateState.Available && AvailableVersion is { } version)
            _status.Show(new UserMessage(
                MessageSeverity.Info,
                _loc.Format("About_Update_AvailableTitle", version),
                _loc["About_Update_AvailableHint"]));
    }
}
