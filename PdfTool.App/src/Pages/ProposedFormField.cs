using PdfTool.Domain.Forms;

namespace PdfTool.App.Pages;

/// <summary>A detected field with the profile field it maps to, how sure the mapping is, and the value proposed for it.</summary>
public sealed record ProposedFormField(
    DetectedFormField Field,
    string? ProfileFieldKey,
    ConfidenceLevel Confidence,
    bool RequiresExplicitConsent,
    bool ShouldAutoFill,
    string? ProposedValue);
