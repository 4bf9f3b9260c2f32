using System.IO;

using PdfTool.Domain.Conversion;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Operations;

/// <summary>
/// Exports every page as an image into a folder; the folder then moves to a
/// collision-safe name as a whole.
/// </summary>
public sealed class ExportImagesOperation : SingleFileOperation<PdfToImagesOptions>
{
    private readonly IPdfToImagesExporter _exporter;

    public ExportImagesOperation(IPdfToImagesExporter exporter)
    {
        _exporter = exporter;
    }

    public override string Name => "export-images";

    protected override bool ProducesFolder => true;

    protected override IEnumerable<string> ValidateOptions(PdfToImagesOptions options)
    {
        // Both limits are inclusive: 36 and 1200 DPI pass.
        if (options.Dpi < 36 || options.Dpi > 1200)
        {
            yield return "The resolution must be between 36 and 1200 DPI.";
        }
    }

    protected override async Task<string?> RunToFolderAsync(
        string source,
        string folder,
        PdfToImagesOptions options,
        CancellationToken ct)
    {
        // The document name becomes the prefix of every image file name.
        var withTarget = options with
        {
            OutputDirectory = folder,
            FileNamePrefix = Path.GetFileNameWithoutExtension(source),
        };

        var results = await _exporter.ExportAsync(source, withTarget, ct).ConfigureAwait(false);
        var failures = results.Where(r => !r.Success).ToList();
        // Identical messages from many pages collapse to one; a null error from the exporter joins
        // as an empty piece.
        return failures.Count == 0 ? null : string.Join(" ", failures.Select(r => r.Error).Distinct());
    }
}
