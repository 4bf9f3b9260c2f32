/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class CompressView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the matching XAML file.
    /// </summary>
    public CompressView() => InitializeComponent();
}
