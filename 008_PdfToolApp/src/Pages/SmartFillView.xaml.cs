using System.Windows;
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class SmartFillView : System.Windows.Controls.UserControl
{
    public SmartFillView()
    {
        // Loads the markup layout; named elements stay null until this runs.
        InitializeComponent();
    }
}
