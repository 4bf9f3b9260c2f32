/*
 * Code-behind for ImagesToPdfView; its constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class ImagesToPdfView : UserControl
{
    public ImagesToPdfView() => InitializeComponent();
}
