using PdfTool.App.Services;

namespace PdfTool.App.Pages;

/// <summary>The page shown for a tool that is listed but not available yet (OCR, Smart Split).</summary>
public sealed class NotAvailableViewModel(ToolEntry tool)
{
    public ToolEntry Tool { get; } = tool;
}
