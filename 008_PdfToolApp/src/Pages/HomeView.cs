using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Start page; its XAML declares only an empty Grid, so nothing shows.
    /// </summary>
    public HomeView()
    {
        InitializeComponent();
    }
}
