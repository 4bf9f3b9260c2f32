using System.Windows.Controls;

namespace PdfTool.App.Pages;

/// <summary>Interaction logic for SettingsView.xaml.</summary>
public partial class SettingsView : UserControl
{
    /// <summary>Create a new instance of the <see cref="SettingsView"/> class.</summary>
    public SettingsView() => InitializeComponent();
}
