/*
 * Writes the product name and version into the PDF Creator metadata. A new document is always
 * stamped, while a modified one keeps any non-blank Creator it already had.
 */
using PdfSharp.Pdf;
using PdfTool.Domain;

namespace PdfTool.PdfEngine;

public static class DocumentProvenance
{
    public const string ProductName = "Plico";
    public static string Creator { get; } = $"{ProductName} {ProductInfo.Version}";

    public static void MarkCreated(PdfSharp.Pdf.PdfDocument document)
    {
        document.Info.Creator = Creator;
    }

    public static void MarkModified(PdfSharp.Pdf.PdfDocument document)
    {
        if (string.IsNullOrWhiteSpace(document.Info.Creator))
        {
            document.Info.Creator = Creator;
        }
    }
}
