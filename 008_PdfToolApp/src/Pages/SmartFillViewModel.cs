namespace PdfTool.App.Pages;

// PLACEHOLDER until the SmartFill page is written.
public sealed class SmartFillViewModel
{

}
