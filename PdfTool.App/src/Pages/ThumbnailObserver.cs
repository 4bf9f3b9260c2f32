using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PdfTool.App.Rendering;
using PdfTool.Domain.Rendering;

namespace PdfTool.App.Pages;

/// <summary>Pushes each thumbnail onto the UI thread, marks placeholders as still loading, and
/// leaves the last frame in place if rendering fails outright.</summary>
internal sealed class ThumbnailObserver(PageThumbnailViewModel viewModel, Dispatcher dispatcher)
    : IObserver<ThumbnailResult>
{
    public void OnNext(ThumbnailResult value)
    {
        // A placeholder only sets the loading flag; the current thumbnail stays until a real
        // bitmap arrives.
        if (value.IsPlaceholder || value.Bitmap is null)
        {
            dispatcher.BeginInvoke(() => viewModel.IsLoading = true);
            return;
        }

        // Converted on the thread the result arrived on; only the assignment goes to the
        // dispatcher.
        BitmapSource thumbnail = BitmapConversion.ToBitmapSource(value.Bitmap);
        // BeginInvoke does not wait, so the rendering side is never blocked on the UI thread.
        dispatcher.BeginInvoke(() =>
        {
            viewModel.Thumbnail = thumbnail;
            viewModel.IsLoading = false;
        });
    }

    /// <summary>
    /// The last frame shown is kept; only the loading flag is cleared.
    /// </summary>
    public void OnError(Exception error) =>
        dispatcher.BeginInvoke(() => viewModel.IsLoading = false);

    public void OnCompleted()
    {
    }
}
