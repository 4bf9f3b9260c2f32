/*
 * Kinds of PDF form field, plus an Unsupported value.
 */
namespace PdfTool.Domain.Forms;

public enum FormFieldKind
{
    Text = 0,
    CheckBox = 1,
    RadioGroup = 2,
    ComboBox = 3,
    ListBox = 4,
    Unsupported = 5,
}
