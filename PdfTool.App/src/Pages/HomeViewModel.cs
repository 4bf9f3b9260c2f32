using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

/// <summary>
/// The landing view: one entry per task, each opening its page. The Open command is shared with
/// the Organize view, so a PDF opened here is immediately usable in every tool.
/// </summary>
public sealed partial class HomeViewModel
{
    private readonly NavigationService _navigation;
    private readonly OrganizeViewModel _organize;

    public HomeViewModel(NavigationService navigation, OrganizeViewModel organize, ILocalizationService loc)
    {
        _navigation = navigation;
        _organize = organize;
        // Home and Settings are destinations rather than tools, and unavailable items are hidden.
        var tools = NavigationCatalog.Items
            .Where(i => i.IsAvailable && i.Page is not (AppPage.Home or AppPage.Settings))
            .Select(i => new ToolEntry(i, loc))
            .ToList();
        // Each list keeps the catalog order.
        BasicTools = tools.Where(t => !t.Item.IsSmartTool).ToList();
        SmartTools = tools.Where(t => t.Item.IsSmartTool).ToList();
    }

    public IReadOnlyList<ToolEntry> BasicTools { get; }
    public IReadOnlyList<ToolEntry> SmartTools { get; }
    public IAsyncRelayCommand OpenCommand => _organize.OpenCommand;

    /// <summary>
    /// Only the first dropped path is opened and any others are ignored. An empty drop does
    /// nothing.
    /// </summary>
    [RelayCommand]
    private Task OpenDroppedAsync(IReadOnlyList<string> paths) =>
        paths.Count > 0 ? _organize.OpenPathAsync(paths[0]) : Task.CompletedTask;

    [RelayCommand]
    private void OpenTool(ToolEntry tool) => _navigation.NavigateTo(tool.Page);
}
