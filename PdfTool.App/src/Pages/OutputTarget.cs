using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

/// <summary>
/// The "save here" half of a tool page: a bound path with a [Browse…] command, plus the checks
/// every tool runs before processing — the target must exist, a written file must not be one of
/// the operation's inputs, and (via <see cref="ConfirmOverwrite"/>) must not replace a file
/// the user didn't mean to touch.
/// </summary>
public sealed partial class OutputTarget : ObservableObject
{
    private readonly IDialogService _dialogs;
    private readonly ILocalizationService _loc;
    private bool _chosenByUser;
    private bool _settingInternally;

    public OutputTarget(OutputKind kind, IDialogService dialogs, ILocalizationService loc)
    {
        Kind = kind;
        _dialogs = dialogs;
        _loc = loc;
    }

    public OutputKind Kind { get; }

    [ObservableProperty] private string _path = "";

    [ObservableProperty] private string? _error;

    public bool HasPath => !string.IsNullOrWhiteSpace(Path);

    /// <summary>
    /// A default folder the target follows. Ignored once the user has picked a target themselves.
    /// For a <see cref="OutputKind.PdfFile"/> target, <paramref name="fileName"/> names the suggested
    /// file inside the suggested folder.
    /// </summary>
    public void Suggest(string folder, string? fileName = null)
    {
        // An empty folder is ignored so a suggestion never blanks the path, and a user choice
        // always wins over it.
        if (_chosenByUser || string.IsNullOrEmpty(folder)) return;

        // OnPathChanged runs inside the setter; this flag keeps a suggestion from counting as a
        // user choice and freezing later suggestions.
        _settingInternally = true;
        Path = Kind == OutputKind.Folder || fileName is null
            ? folder
            : OutputPaths.Unique(folder, fileName);
        _settingInternally = false;
    }

    [RelayCommand]
    private void Browse()
    {
        if (Kind == OutputKind.Folder)
        {
            var folder = _dialogs.PickFolder(HasPath ? Path : null);
            if (folder != null) Path = folder;
            return;
        }

        var dir = HasPath ? System.IO.Path.GetDirectoryName(Path) : null;
        var file = _dialogs.SavePdf(HasPath ? System.IO.Path.GetFileName(Path) : "", dir);
        if (file != null) Path = file;
    }

    /// <summary>
    /// The stale validation is cleared the moment the path changes — whether the user types or
    /// picks via Browse.
    /// </summary>
    partial void OnPathChanged(string value)
    {
        Error = null;
        OnPropertyChanged(nameof(HasPath));
        // Clearing the path to blank hands control back to Suggest.
        if (!_settingInternally) _chosenByUser = !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Validates the target for processing, setting <see cref="Error"/>. <paramref name="inputs"/>
    /// are the files the operation reads — a file target may not point at any of them.
    /// </summary>
    public bool Validate(params string[] inputs)
    {
        // Error is overwritten on every call, so a passing check clears an earlier failure.
        Error = Kind == OutputKind.Folder ? ValidateFolder() : ValidateFile(inputs);
        return Error == null;
    }

    /// <summary>
    /// Confirms before replacing an existing file at the target — <b>asking rather than validating</b>.
    /// </summary>
    public bool ConfirmOverwrite() => Kind == OutputKind.Folder
        || !File.Exists(Path)
        || _dialogs.ConfirmOverwrite(Path);

    private string? ValidateFolder()
    {
        // Directory.Exists is false for a path that names a file, so that fails too.
        return HasPath && Directory.Exists(Path) ? null : _loc["Validation_Output_FolderMissing"];
    }

    /// <summary>
    /// A file target must be a .pdf, its folder must already exist, and it may not be any of the
    /// operation's own input files.
    /// </summary>
    private string? ValidateFile(string[] inputs)
    {
        // An empty path fails here and is reported as not a PDF.
        if (!Path.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            return _loc["Validation_Output_NotPdf"];

        var dir = System.IO.Path.GetDirectoryName(Path);
        // A bare file name has an empty directory part and is reported as a missing folder.
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            return _loc["Validation_Output_FolderMissing"];

        // Null inputs are skipped, so callers may pass optional inputs as they are.
        return inputs.Any(input => input is not null && OutputPaths.IsSameFile(input, Path))
            ? _loc["Validation_Output_IsInput"]
            : null;
    }
}
