using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Start page: open a PDF (button or drop) and the tools, basic and smart.
    /// </summary>
    public HomeView()
    {
        InitializeComponent();
    }
}
