using System.ComponentModel;
using System.Windows;
using PdfTool.App.Services;

namespace PdfTool.App.Shell;

/// <summary>
/// Application shell window: narrow-window switch and settings-backed
/// size + position persistence (including maximized state).
/// </summary>
public partial class MainWindow : Window
{
    private const double NarrowWidth = 1000d;

    private readonly ShellViewModel _viewModel;
    private readonly ISettingsService _settings;
    private bool _closeConfirmed;
    private bool _closeRequested;

    public MainWindow(ShellViewModel viewModel, ISettingsService settings)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _settings = settings;
        DataContext = viewModel;
        RestorePlacement();
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e) =>
        _viewModel.IsNarrow = ActualWidth < NarrowWidth;

    private async void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (_closeConfirmed)
        {
            SavePlacement();
            return;
        }
        // Cancel before awaiting, because the close proceeds as soon as this handler returns at
        // its first await.
        e.Cancel = true;
        // Further close attempts while the workspace is still deciding are dropped rather than
        // asking again.
        if (_closeRequested)
            return;

        _closeRequested = true;
        try
        {
            if (await _viewModel.CanCloseAsync())
            {
                _closeConfirmed = true;
                // Deferred, because calling Close while a Closing handler is still running throws
                // in WPF. The re-entered Closing then takes the confirmed path.
                Dispatcher.BeginInvoke(Close);
            }
        }
        finally
        {
            // Reset even when CanCloseAsync throws, so a later close can ask again.
            _closeRequested = false;
        }
    }

    /// <summary>Restores size/position/maximized state; falls back to the centre
    /// of the primary screen when there is no stored placement or it is fully
    /// off every screen.</summary>
    private void RestorePlacement()
    {
        var area = SystemParameters.WorkArea;
        var stored = _settings.Current.Window;
        if (stored is not null && IsOnAScreen(stored))
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = stored.Left;
            Top = stored.Top;
            Width = Math.Max(stored.Width, MinWidth);
            Height = Math.Max(stored.Height, MinHeight);
            // Left and Top are set first so a maximized window opens on the screen it was saved
            // from.
            WindowState = stored.IsMaximized ? WindowState.Maximized : WindowState.Normal;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Keeps the default size within the work area, so the centred window fits.
            Width = Math.Min(Width, area.Width);
            Height = Math.Min(Height, area.Height);
        }
    }

    private void SavePlacement()
    {
        // Save the restore (normal) bounds, not the maximized ones, when maximized.
        var bounds = WindowState == WindowState.Normal
            ? new Rect(Left, Top, Width, Height)
            : RestoreBounds;
        _settings.Update(s => s with
        {
            Window = new WindowBounds(
                bounds.Left, bounds.Top, bounds.Width, bounds.Height,
                WindowState == WindowState.Maximized),
        });
    }

    private static bool IsOnAScreen(WindowBounds bounds)
    {
        var virtualScreen = new Rect(
            SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        // A slim horizontal band near the title bar: enough of it on a screen to
        // locate and drag the window back, without caring where the height lands. A negative
        // width is clamped, since Rect throws on it before the size check below can refuse it.
        var band = new Rect(bounds.Left, bounds.Top, Math.Max(bounds.Width, 0d), 32d);
        // A zero or negative size counts as no stored placement.
        return bounds.Width > 0 && bounds.Height > 0 && virtualScreen.IntersectsWith(band);
    }
}
