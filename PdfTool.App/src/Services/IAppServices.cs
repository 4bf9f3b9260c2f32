using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PdfTool.Domain.Documents;

namespace PdfTool.App.Services;

/// <summary>
/// Tool pages a person can navigate to; Home and Settings sit alongside the PDF tools.
/// </summary>
public enum AppPage
{
    Home,
    Organize,
    Merge,
    Split,
    Compress,
    Convert,
    Stamp,
    Ocr,
    SmartFill,
    SmartSplit,
    Batch,
    Settings
}

public enum ThemePreference
{
    System,
    Light,
    Dark
}

public enum UnsavedChangesChoice
{
    Save,
    Discard,
    Cancel
}

/// <summary>Provides file and folder pickers without hard-coding system dialogs in view models.</summary>
public interface IDialogService
{
    /// <summary>
    /// Null means the person cancelled the picker.
    /// </summary>
    string? OpenPdf();

    /// <summary>Multi-selection PDF pickers. Empty list means cancelled.</summary>
    IReadOnlyList<string> OpenPdfs();

    /// <summary>
    /// Save dialog for a single PDF output.
    /// </summary>
    string? SavePdf(string suggestedFileName, string? initialDirectory = null);

    /// <summary>
    /// Multi-selection image picker; an empty list means cancelled, as with OpenPdfs.
    /// </summary>
    IReadOnlyList<string> OpenImages();

    /// <summary>
    /// Null means no folder was chosen; initialDirectory only sets where the picker starts.
    /// </summary>
    string? PickFolder(string? initialDirectory = null);

    /// <summary>
    /// Asks whether an existing user-selected output may be replaced. False cancels the output
    /// decision without treating it as an error.
    /// </summary>
    bool ConfirmOverwrite(string path);

    /// <summary>
    /// Asks whether existing user-selected batch outputs may be replaced.
    /// </summary>
    bool ConfirmOverwriteFiles(int count);

    /// <summary>
    /// Cancel means the pending action is abandoned, not that changes are thrown away; Discard
    /// drops them.
    /// </summary>
    UnsavedChangesChoice ConfirmUnsavedChanges(string documentName);

    /// <summary>
    /// Asks whether an in-flight <b>writing</b> batch should be stopped.
    /// </summary>
    bool ConfirmStopBatch();

    /// <summary>
    /// Asks whether the update to the given version should be installed.
    /// </summary>
    bool ConfirmInstallUpdate(string version);

    /// <summary>
    /// Asks whether the selected user profile should be deleted permanently.
    /// </summary>
    bool ConfirmDeleteProfile();

    /// <summary>
    /// Asks for a crop region and the page box it applies to. Null when the person declines;
    /// the view model then leaves the crop untouched.
    /// </summary>
    (CropRegion Region, PageBoxKind Box)? AskCrop(double pageWidthPoints, double pageHeightPoints);
}

/// <summary>Allows a page to prepare data without reacting to every intermediate selection change.</summary>
public interface INavigationAware
{
    /// <summary>
    /// Called when the page becomes current, so data can be prepared once rather than on every
    /// selection change.
    /// </summary>
    void OnNavigatedTo();
}

/// <summary>Opens folders and documents through the shell.</summary>
public interface IShellLauncher
{
    void OpenFolder(string folder);
    void OpenFile(string path);
}

/// <summary>
/// Global status feedback shared by tools and batch processing.
/// </summary>
public interface IStatusService
{
    /// <summary>
    /// Null when no message is shown, for example after Dismiss.
    /// </summary>
    UserMessage? CurrentMessage { get; }

    /// <summary>
    /// Null when no activity scope is open.
    /// </summary>
    string? ActivityText { get; }

    /// <summary>True while work that blocks tool actions is running.</summary>
    bool IsBusy { get; }

    void Show(UserMessage message);

    void Dismiss();

    /// <summary>
    /// Shows an activity text until the returned scope is disposed, and blocks tool actions
    /// meanwhile.
    /// </summary>
    IDisposable BeginActivity(string text);
}

/// <summary>Severity of a message shown in the status bar or a dialog.</summary>
public enum MessageSeverity
{
    Info,
    Success,
    Warning,
    Error
}

/// <summary>
/// Persists UI preferences.
/// </summary>
public interface ISettingsService
{
    UiSettings Current { get; }

    /// <summary>
    /// Receives the current settings and returns the replacement, so callers change settings
    /// without mutating the shared instance.
    /// </summary>
    void Update(Func<UiSettings, UiSettings> change);
}

/// <summary>Applies light, dark, or system theme immediately after a settings change.</summary>
public interface IThemeService
{
    void Apply(ThemePreference preference);
}

/// <summary>Persists the user's batch presets across restarts.</summary>
public interface IBatchPresetStore
{
    IReadOnlyList<BatchPreset> Load();
    /// <summary>
    /// Takes the whole list, so a preset left out of it is no longer kept across restarts.
    /// </summary>
    void Save(IReadOnlyList<BatchPreset> presets);
}

/// <summary>The per-file operations a batch transform can chain.</summary>
public enum BatchOperationKind
{
    Compress,
    Watermark,
    PageNumbers,
    RemoveMetadata,
    ExportImages,
    Split
}

/// <summary>Lets view models veto closing the window or the app.</summary>
public interface ICloseGuard
{
    /// <summary>
    /// Asynchronous so a guard can ask the person or finish work first; false keeps the window or
    /// app open.
    /// </summary>
    Task<bool> CanCloseAsync();
}
