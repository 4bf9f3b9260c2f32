using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Pages;
using PdfTool.App.Services;
using PdfTool.Domain.Jobs;

namespace PdfTool.App.Shell;

/// <summary>
/// The main window's model: the sidebar, the page shown for <see cref="NavigationService.CurrentPage"/>,
/// the status bar, and the guard that keeps unsaved work and a running batch from being closed away.
/// </summary>
public sealed partial class ShellViewModel : ObservableObject, ICloseGuard
{
    private readonly NavigationService _navigation;
    private readonly Func<AppPage, object> _pages;
    private readonly OrganizeViewModel _organize;
    private readonly IDialogService _dialogs;
    private readonly IShellLauncher _shell;
    private readonly IJobEngine _jobs;

    [ObservableProperty] private bool _isNarrow;
    [ObservableProperty] private object? _currentPage;
    [ObservableProperty] private ToolEntry? _selectedEntry;

    public ShellViewModel(
        NavigationService navigation,
        Func<AppPage, object> pages,
        IStatusService status,
        OrganizeViewModel organize,
        IDialogService dialogs,
        IShellLauncher shell,
        IJobEngine jobs,
        ILocalizationService loc)
    {
        _navigation = navigation;
        _pages = pages;
        _organize = organize;
        _dialogs = dialogs;
        _shell = shell;
        _jobs = jobs;
        Status = status;
        NavigationItems = NavigationCatalog.Items.Select(item => new ToolEntry(item, loc)).ToList();
        // Also raised when the page already shown is asked for again with another section.
        navigation.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(NavigationService.CurrentPage)) ShowCurrentPage();
        };
        ShowCurrentPage();
    }

    public IReadOnlyList<ToolEntry> NavigationItems { get; }

    public IStatusService Status { get; }

    /// <summary>Picking a sidebar entry navigates to its page.</summary>
    partial void OnSelectedEntryChanged(ToolEntry? value)
    {
        if (value is not null && value.Page != _navigation.CurrentPage) _navigation.NavigateTo(value.Page);
    }

    private void ShowCurrentPage()
    {
        var page = _pages(_navigation.CurrentPage);
        CurrentPage = page;
        SelectedEntry = NavigationItems.First(entry => entry.Page == _navigation.CurrentPage);
        (page as INavigationAware)?.OnNavigatedTo();
    }

    [RelayCommand]
    private void DismissMessage() => Status.Dismiss();

    [RelayCommand]
    private void OpenFile(string path) => _shell.OpenFile(path);

    [RelayCommand]
    private void OpenFolder(string path) => _shell.OpenFolder(path);

    /// <summary>
    /// Asks about an unsaved workspace document as Organize does (Save saves it, Discard closes,
    /// Cancel keeps the window), then about a running batch, which is cancelled when the person
    /// agrees to stop it.
    /// </summary>
    public async Task<bool> CanCloseAsync()
    {
        if (!await _organize.ResolveUnsavedChangesAsync()) return false;

        if (_pages(AppPage.Batch) is BatchViewModel { IsRunning: true })
        {
            if (!_dialogs.ConfirmStopBatch()) return false;
            _jobs.CancelAll();
        }

        return true;
    }
}
