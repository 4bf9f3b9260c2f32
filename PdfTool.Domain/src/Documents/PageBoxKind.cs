/*
 * Names the PDF page boundary boxes that a crop can target.
 */
namespace PdfTool.Domain.Documents;

public enum PageBoxKind
{
    MediaBox = 0,
    CropBox = 1,
    BleedBox = 2,
    TrimBox = 3,
}
