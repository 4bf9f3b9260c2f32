namespace PdfTool.Domain.Forms;

/// <summary>
/// Represents the confidence and recommendation for mapping a field to a profile value.
/// </summary>
/// <param name="ProfileFieldKey">The mapped key, or null if no match was found.</param>
/// <param name="Confidence">Confidence score between 0.0 and 1.0.</param>
/// <param name="RequiresExplicitConsent">Indicates whether applying the mapping requires explicit user consent.</param>
public sealed record MappingResult(
    string? ProfileFieldKey,
    double Confidence,
    bool RequiresExplicitConsent
)
{
    /// <summary>
    /// Gets the <see cref="ConfidenceLevel"/> correlating to the <see cref="Confidence"/> score.
    /// </summary>
    public ConfidenceLevel Level =>
        Confidence switch
        {
            >= 0.9 => ConfidenceLevel.High,
            >= 0.6 => ConfidenceLevel.Medium,
            _ => ConfidenceLevel.Low
        };

    /// <summary>
    /// Gets a canonical "no-match" result.
    /// </summary>
    public static MappingResult None { get; } = new(null, 0.0, false);
}
