/*
 * Code-behind for a WPF user control; constructing it just builds its XAML-declared content.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class StampView : UserControl
{
    public StampView()
    {
        InitializeComponent();
    }
}
