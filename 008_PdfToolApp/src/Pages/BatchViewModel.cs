namespace PdfTool.App.Pages;

// PLACEHOLDER until the Batch page is written.
public sealed class BatchViewModel
{
    public bool IsRunning => false;
}
