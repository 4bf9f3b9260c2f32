/*
 * Stamps header and footer text onto one file through the injected stamper. It refuses options in
 * which every entry's template is blank, and maps the stamper's result to null on success or an
 * error message on failure.
 */
using PdfTool.Domain.Operations;
using PdfTool.Domain.Watermarking;

namespace PdfTool.Application.Operations;

/// <summary>
/// Stamps header/footer text with the injected stamper.
/// </summary>
public sealed class HeaderFooterOperation : SingleFileOperation<HeaderFooterOptions>
{
    private readonly IHeaderFooterStamper _stamper;

    public HeaderFooterOperation(IHeaderFooterStamper stamper)
    {
        _stamper = stamper;
    }

    public override string Name => "header-footer";

    protected override IEnumerable<string> ValidateOptions(HeaderFooterOptions options)
    {
        // A single entry may be empty, but not all of them.
        if (options.Entries.All(e => string.IsNullOrWhiteSpace(e.Template)))
        {
            // All() is true for an empty Entries list, so options with no entries at all also fail
            // here.
            yield return "No header or footer text.";
        }
    }

    protected override async Task<string?> RunToFileAsync(
        string source,
        string destination,
        HeaderFooterOptions options,
        CancellationToken ct)
    {
        var result = await _stamper.ApplyAsync(source, options, destination, ct).ConfigureAwait(false);
        // A failure without error text falls back to a fixed message, so it is never reported as
        // success.
        return result.Success ? null : result.Error ?? "The header and footer could not be applied.";
    }
}
