/*
 * Code-behind for the view; the constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class PdfToImagesView : UserControl
{
    public PdfToImagesView()
    {
        InitializeComponent();
    }
}
