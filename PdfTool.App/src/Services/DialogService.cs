/*
 * Wraps WPF file, folder and message-box dialogs behind IDialogService, taking every caption, text
 * and file filter from the localization service by key. Each dialog is owned by the application's
 * main window when one exists. File and folder pickers return the chosen path or paths, and return
 * null or an empty list when the user cancels. Confirmation methods turn the pressed button into a
 * bool or an UnsavedChangesChoice. The crop prompt returns the CropWindow result.
 */
using System.IO;
using System.Windows;
using PdfTool.App.Localization;
using PdfTool.Domain.Documents;
using PdfTool.App.Views;
using Microsoft.Win32;

namespace PdfTool.App.Services;

public sealed class DialogService(ILocalizationService loc) : IDialogService
{
    /// <summary>
    /// Read again on every access. It is null when there is no current Application or no main
    /// window yet, and then dialogs open without an owner.
    /// </summary>
    private static Window? Owner => System.Windows.Application.Current?.MainWindow;

    /// <summary>
    /// Looked up on each call, so a language switch changes the filter text for the next dialog.
    /// </summary>
    private string PdfFilter => loc["Dialog_Filter_Pdf"];

    public string? OpenPdf()
    {
        var d = new OpenFileDialog { Filter = PdfFilter };
        // ShowDialog returns bool?, so only an explicit true counts as a pick. False and null both
        // yield null.
        return d.ShowDialog(Owner) == true ? d.FileName : null;
    }

    public IReadOnlyList<string> OpenPdfs()
    {
        var d = new OpenFileDialog { Filter = PdfFilter, Multiselect = true };
        // Cancelling yields an empty list instead of null, so callers can iterate the result
        // without a check.
        return d.ShowDialog(Owner) == true ? d.FileNames : [];
    }

    public string? SavePdf(string suggestedFileName, string? initialDirectory = null)
    {
        // The initial directory falls back to an empty string when it is null or no longer exists,
        // which leaves the start folder to the dialog.
        var d = new SaveFileDialog
        {
            Filter = PdfFilter,
            FileName = suggestedFileName,
            InitialDirectory = initialDirectory is not null && Directory.Exists(initialDirectory) ? initialDirectory : "",
        };
        return d.ShowDialog(Owner) == true ? d.FileName : null;
    }

    public IReadOnlyList<string> OpenImages()
    {
        var d = new OpenFileDialog { Filter = loc["Dialog_Filter_Images"], Multiselect = true };
        return d.ShowDialog(Owner) == true ? d.FileNames : [];
    }

    public string? PickFolder(string? initialDirectory = null)
    {
        var d = new OpenFolderDialog
        {
            InitialDirectory = initialDirectory is not null && Directory.Exists(initialDirectory) ? initialDirectory : "",
        };
        return d.ShowDialog(Owner) == true ? d.FolderName : null;
    }

    /// <summary>
    /// Only the file name part of the path is put into the message text.
    /// </summary>
    public bool ConfirmOverwrite(string path) =>
        Ask(loc.Format("Dialog_Overwrite_Text", Path.GetFileName(path)), loc["Dialog_Overwrite_Title"],
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    public bool ConfirmOverwriteFiles(int count) =>
        Ask(loc.Format("Dialog_OverwriteMany_Text", count), loc["Dialog_Overwrite_Title"],
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    /// <summary>
    /// Yes maps to Save and No maps to Discard. Cancel, or closing the box any other way, maps to
    /// Cancel.
    /// </summary>
    public UnsavedChangesChoice ConfirmUnsavedChanges(string documentName) =>
        Ask(loc.Format("Dialog_Unsaved_Text", documentName), loc["Dialog_Unsaved_Title"],
            MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) switch
        {
            MessageBoxResult.Yes => UnsavedChangesChoice.Save,
            MessageBoxResult.No => UnsavedChangesChoice.Discard,
            _ => UnsavedChangesChoice.Cancel,
        };

    public bool ConfirmStopBatch() =>
        Ask(loc["Dialog_StopBatch_Text"], loc["Dialog_StopBatch_Title"],
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    public bool ConfirmInstallUpdate(string version) =>
        Ask(loc.Format("Dialog_InstallUpdate_Text", version), loc["Dialog_InstallUpdate_Title"],
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public bool ConfirmDeleteProfile() =>
        Ask(loc["Dialog_DeleteProfile_Text"], loc["Dialog_DeleteProfile_Title"],
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    public (CropRegion Region, PageBoxKind Box)? AskCrop(
        double pageWidthPoints, double pageHeightPoints)
    {
        // Result is read only when the modal window closes with true. Otherwise the caller gets
        // null.
        var window = new CropWindow(pageWidthPoints, pageHeightPoints) { Owner = Owner };
        return window.ShowDialog() == true ? window.Result : null;
    }

    /// <summary>
    /// Uses the owner-less MessageBox overload when no main window is available.
    /// </summary>
    private static MessageBoxResult Ask(string text, string caption, MessageBoxButton buttons,
        MessageBoxImage image) =>
        Owner is null
            ? System.Windows.MessageBox.Show(text, caption, buttons, image)
            : System.Windows.MessageBox.Show(Owner, text, caption, buttons, image);
}
