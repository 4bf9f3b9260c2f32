/*
 * Classifies a PDF's form as none, AcroForm fields, static text or scanned.
 */
namespace PdfTool.Domain.Forms;

public enum FormKind
{
    None = 0,

    AcroForm = 1,

    StaticText = 2,

    Scanned = 3,
}
