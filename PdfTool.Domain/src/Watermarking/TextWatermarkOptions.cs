/*
 * Holds the settings for one text watermark as an immutable record, plus a factory that fills
 * every field except the text with fixed values.
 */
namespace PdfTool.Domain.Watermarking;

/// <summary>Parameters for adding a text watermark via <see cref="ITextWatermarkApplier"/>.</summary>
public sealed record TextWatermarkOptions(
    string Text,
    string FontFamily,
    double FontSize,
    double Opacity,
    double RotationDegrees,
    WatermarkPosition Position,
    bool Tiled,
    bool BehindContent,
    IReadOnlyList<int>? PageIndexes)
{
    /// <summary>
    /// Gives one centred, untiled 48 pt Arial mark at 0.3 opacity, rotated 45 degrees, with
    /// BehindContent false and PageIndexes null.
    /// </summary>
    public static TextWatermarkOptions Default(string text) => new(
        Text: text,
        FontFamily: "Arial",
        FontSize: 48,
        Opacity: 0.3,
        RotationDegrees: 45,
        Position: WatermarkPosition.Center,
        Tiled: false,
        BehindContent: false,
        PageIndexes: null);
}
