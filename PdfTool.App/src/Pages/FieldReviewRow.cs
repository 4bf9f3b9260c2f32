/*
 * Turns one proposed form field into an observable row. It copies the field's metadata once and
 * derives a fixed status and an editable starting value from the proposal. Checkbox rows expose
 * their string value as a boolean through IsChecked.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.Domain.Forms;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

/// <summary>One recognized field in the review table: the matched profile field, its
/// confidence and explanation, and the value shown in the form and written on save.</summary>
public sealed partial class FieldReviewRow : ObservableObject
{
    public FieldReviewRow(ProposedFormField proposal)
    {
        FieldName = proposal.Field.FieldName;
        // Falls back to the field name when the field has no label.
        Label = proposal.Field.Label ?? proposal.Field.FieldName;
        Kind = proposal.Field.Kind;
        IsReadOnly = proposal.Field.IsReadOnly;
        PageIndex = proposal.Field.PageIndex;
        Bounds = proposal.Field.Bounds;
        ProfileFieldKey = proposal.ProfileFieldKey;
        Confidence = proposal.Confidence;
        RequiresExplicitConsent = proposal.RequiresExplicitConsent;
        IsAutoFilled = proposal.ShouldAutoFill;
        // Patterns are tried top to bottom, so consent outranks auto-fill; a Medium proposal with
        // value "Smith" that is neither needs confirmation, while an empty value with a profile
        // key needs input.
        Status = proposal switch
        {
            { RequiresExplicitConsent: true } => FieldStatus.ConfirmationRequired,
            { ShouldAutoFill: true } => FieldStatus.AutoFilled,
            { Confidence: ConfidenceLevel.Medium, ProposedValue: { Length: > 0 } } => FieldStatus.ConfirmationRequired,
            { ProfileFieldKey: not null } => FieldStatus.InputRequired,
            _ => FieldStatus.Unrecognized,
        };
        // The proposed value is used only when confidence is known and no consent is needed.
        // Otherwise text fields start empty and checkboxes keep the document's current value,
        // which is also the fallback when nothing is proposed.
        _value = Confidence != ConfidenceLevel.Unknown && !RequiresExplicitConsent
            ? proposal.ProposedValue ?? (Kind == FormFieldKind.CheckBox ? proposal.Field.CurrentValue : null)
            : Kind == FormFieldKind.CheckBox ? proposal.Field.CurrentValue : null;
    }

    public string FieldName { get; }

    public string Label { get; }

    public FormFieldKind Kind { get; }

    public bool IsReadOnly { get; }

    public int? PageIndex { get; }

    public FieldBounds? Bounds { get; }

    public string? ProfileFieldKey { get; }

    public ConfidenceLevel Confidence { get; }

    public bool RequiresExplicitConsent { get; }

    public bool IsAutoFilled { get; }

    public FieldStatus Status { get; }

    public bool IsCheckBox => Kind == FormFieldKind.CheckBox;

    public bool IsTextInput => !IsCheckBox;

    /// <summary>The value written on save: a "true"/"false" string for a checkbox, or
    /// the text for an input field.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsChecked))]
    private string? _value;

    public bool IsChecked
    {
        // Anything that does not parse as a boolean, including null, shows as unchecked.
        get => bool.TryParse(Value, out var checkedState) && checkedState;
        set => Value = value ? "true" : "false";
    }
}
