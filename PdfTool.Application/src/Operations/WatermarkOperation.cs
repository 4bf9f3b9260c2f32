/*
 * Applies a text watermark to one file through the injected applier, after rejecting empty text.
 * It then maps the applier's result to null for success or an error message.
 */
using PdfTool.Domain.Operations;
using PdfTool.Domain.Watermarking;

namespace PdfTool.Application.Operations;

/// <summary>
/// Applies a text watermark with the injected applier.
/// </summary>
public sealed class WatermarkOperation : SingleFileOperation<TextWatermarkOptions>
{
    private readonly ITextWatermarkApplier _applier;

    public WatermarkOperation(ITextWatermarkApplier applier)
    {
        _applier = applier;
    }

    public override string Name => "watermark";

    protected override IEnumerable<string> ValidateOptions(TextWatermarkOptions options)
    {
        // Whitespace-only text is rejected just like null or empty text.
        if (string.IsNullOrWhiteSpace(options.Text))
        {
            yield return "The watermark text is empty.";
        }
    }

    protected override async Task<string?> RunToFileAsync(
        string source,
        string destination,
        TextWatermarkOptions options,
        CancellationToken ct)
    {
        var result = await _applier.ApplyAsync(source, options, destination, ct).ConfigureAwait(false);
        // A failure without error text gets a fixed message, so it is never returned as null.
        return result.Success ? null : result.Error ?? "The watermark could not be applied.";
    }
}
