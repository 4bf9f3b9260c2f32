namespace PdfTool.Domain.Forms;

/// <summary>
/// Represents an interactive AcroForm field found inside a PDF document.
/// </summary>
/// <param name="FieldName">The unique partial name of the field.</param>
/// <param name="Label">The human-readable label derived from tooltips or internal structures.</param>
/// <param name="Kind">The type of field (Text, CheckBox, Radio).</param>
/// <param name="CurrentValue">The value currently saved in the document field.</param>
/// <param name="IsReadOnly">Indicates if the field is read-only and must be skipped.</param>
/// <param name="PageIndex">The 0-based index of the page containing the field widget.</param>
/// <param name="Bounds">The rectangle coordinates of the field widget.</param>
public sealed record DetectedFormField(
    string FieldName,
    string Label,
    FormFieldKind Kind,
    string? CurrentValue,
    bool IsReadOnly,
    int? PageIndex = null,
    FieldBounds? Bounds = null
);
