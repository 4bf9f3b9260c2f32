/*
 * Code-behind for BatchView; its constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace PdfTool.App.Pages;

public partial class BatchView : UserControl
{
    public BatchView() => InitializeComponent();
}
