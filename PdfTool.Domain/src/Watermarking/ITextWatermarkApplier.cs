/*
 * Declares applying a text watermark to a source PDF, writing a destination file.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Watermarking;

public interface ITextWatermarkApplier
{
    Task<SaveResult> ApplyAsync(string sourcePath, TextWatermarkOptions options, string destinationPath, CancellationToken ct);
}
