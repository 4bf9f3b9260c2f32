using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PdfTool.App.Pages;

public partial class SmartFillView : System.Windows.Controls.UserControl
{
    public SmartFillView()
    {
        // Loads the markup layout; named elements stay null until this runs.
        InitializeComponent();
    }

    /// <summary>Focus inside a row (its text box or check box) selects it, so its field is shown on the page.</summary>
    private void OnRowFocused(object sender, KeyboardFocusChangedEventArgs e) => ((ListBoxItem)sender).IsSelected = true;
}
