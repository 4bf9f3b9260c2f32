/*
 * Code-behind for ConvertView; its constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class ConvertView : UserControl
{
    public ConvertView() => InitializeComponent();
}
