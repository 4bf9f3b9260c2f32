namespace PdfTool.App.Pages;

// PLACEHOLDER until the Merge page is written.
public sealed class MergeViewModel
{

}
