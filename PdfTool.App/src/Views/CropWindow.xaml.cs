using System.Windows;
using System.Windows.Controls;
using PdfTool.App.ViewModels;
using PdfTool.Domain.Documents;

namespace PdfTool.App.Views;

/// <summary>
/// The dialog for the crop region (<see cref="CropDialogViewModel"/>): four margins and the PDF
/// page box the region is measured against.
/// </summary>
public partial class CropWindow : Window
{
    private readonly CropDialogViewModel _viewModel;

    public CropWindow(double pageWidthPoints, double pageHeightPoints)
    {
        InitializeComponent();
        _viewModel = new CropDialogViewModel(pageWidthPoints, pageHeightPoints);
        DataContext = _viewModel;
    }

    /// <summary>The region chosen in <see cref="CropDialogViewModel"/> in points, with its page box kind;
    /// <c>null</c> if the dialog has not been applied.</summary>
    public (Domain.Documents.CropRegion Region, PageBoxKind BoxKind)? Result { get; private set; }

    // --- Dialog buttons ----------------------------------------------------

    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        // Invalid input keeps the dialog open and leaves Result null.
        if (!_viewModel.TryValidate())
        {
            return;
        }

        Result = (_viewModel.ToRegion(), _viewModel.BoxKind);
        // Setting DialogResult closes the window. This works only when it was shown with
        // ShowDialog.
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Result stays null, so callers treat Cancel like closing the window.
        DialogResult = false;
    }
}
