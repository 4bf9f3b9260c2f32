using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class OrganizeView : UserControl
{
    public OrganizeView() => InitializeComponent();
}
