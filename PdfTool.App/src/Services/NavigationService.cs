using CommunityToolkit.Mvvm.ComponentModel;

namespace PdfTool.App.Services;

/// <summary>
/// Drives the shell content area through <see cref="CurrentPage"/>; navigating to the page
/// already shown still raises a change notification so the new section is picked up.
/// </summary>
public sealed partial class NavigationService : ObservableObject
{
    [ObservableProperty]
    private AppPage _currentPage;

    public string? Section { get; private set; }

    public void NavigateTo(AppPage page, string? section = null)
    {
        // Section is set before the property changes so that listeners reacting to the
        // notification read the new section.
        Section = section;
        if (CurrentPage == page)
        {
            // Assigning an equal value to the generated property raises no notification, so it is
            // raised by hand here for a same-page section change.
            OnPropertyChanged(nameof(CurrentPage));
        }
        else
        {
            CurrentPage = page;
        }
    }
}
