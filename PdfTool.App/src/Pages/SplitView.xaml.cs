/*
 * WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class SplitView : UserControl
{
    public SplitView()
    {
        InitializeComponent();
    }
}
