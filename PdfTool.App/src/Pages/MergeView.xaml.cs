/*
 * Code-behind for MergeView; its constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class MergeView : UserControl
{
    public MergeView() => InitializeComponent();
}
