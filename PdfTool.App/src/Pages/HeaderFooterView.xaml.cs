using System.Windows.Controls;

namespace PdfTool.App.Pages;

/// <summary>
/// Header/footer controls: three-zone header over three-zone footer,
/// with font and size labels.
/// </summary>
public partial class HeaderFooterView : UserControl
{
    public HeaderFooterView()
    {
        // Named labels such as HeaderLeftLabel stay null until this call loads the XAML.
        InitializeComponent();
    }
}
