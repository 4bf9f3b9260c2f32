/*
 * Holds the bindable state for one page thumbnail; the toolkit generates the properties from the
 * underscore fields. Changing PageIndex also raises a notification for DisplayNumber, the
 * one-based number, so index 0 shows as 1.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media.Imaging;

namespace PdfTool.App.Pages;

public sealed partial class PageThumbnailViewModel : ObservableObject
{
    public PageThumbnailViewModel(int pageIndex, string accessibleName)
    {
        PageIndex = pageIndex;
        AccessibleName = accessibleName;
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DisplayNumber))]
    private int _pageIndex;

    public int DisplayNumber => PageIndex + 1;
    public string AccessibleName { get; }
    [ObservableProperty] private BitmapSource? _thumbnail;
    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isBeingMoved;
}
