namespace PdfTool.App.Pages;

// PLACEHOLDER until the Convert page is written (issue 7).
public sealed class ImagesToPdfViewModel
{
}
