/*
 * Compresses one file through the injected compressor and turns its result into the base class's
 * convention, where null means success and any text is an error.
 */
using PdfTool.Domain.Optimization;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Operations;

/// <summary>Compresses one file with the injected engine.</summary>
public sealed class CompressOperation : SingleFileOperation<CompressOptions>
{
    private readonly IPdfCompressor _compressor;

    public CompressOperation(IPdfCompressor compressor)
    {
        _compressor = compressor;
    }

    public override string Name => "compress";

    protected override async Task<string?> RunToFileAsync(
        string source,
        string destination,
        CompressOptions options,
        CancellationToken ct)
    {
        var result = await _compressor.CompressAsync(source, options, destination, ct).ConfigureAwait(false);
        // A failed result with no error text still gets a non-null message, so it is never
        // mistaken for success.
        return result.Success ? null : result.Error ?? "Compression failed.";
    }
}
