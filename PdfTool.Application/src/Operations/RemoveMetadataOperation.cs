/*
 * Writes a copy of one PDF whose metadata has been replaced with DocumentMetadata.Empty. The
 * document is opened from the source, changed and saved to the destination, which is the base
 * class's temporary path. It is disposed when the method returns.
 */
using PdfTool.Domain.Documents;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Operations;

/// <summary>
/// Removes the document metadata. Pages are untouched.
/// </summary>
public sealed record RemoveMetadataOptions;

public sealed class RemoveMetadataOperation(IPdfDocumentFactory factory) : SingleFileOperation<RemoveMetadataOptions>
{
    private readonly IPdfDocumentFactory _factory = factory;

    public override string Name => "remove-metadata";

    protected override async Task<string?> RunToFileAsync(
        string source, string destination, RemoveMetadataOptions options, CancellationToken ct)
    {
        var document = await _factory.OpenAsync(source, cancellationToken: ct).ConfigureAwait(false);
        await using var documentScope = document.ConfigureAwait(false);
        // Only the metadata is set before saving; no page call is made.
        await document.SetMetadataAsync(DocumentMetadata.Empty, ct).ConfigureAwait(false);
        var result = await document.SaveAsync(new SaveOptions(destination, false), ct).ConfigureAwait(false);
        // A failed save with no error text falls back to a fixed message.
        return result.Success ? null : result.Error ?? "The file could not be saved.";
    }
}
