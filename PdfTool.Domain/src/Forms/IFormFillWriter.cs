/*
 * Fills the source PDF's form fields from values keyed by field name and saves the result to
 * destinationPath.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Forms;

public interface IFormFillWriter
{
    Task<SaveResult> FillAndSaveAsync(
        string sourcePath,
        string destinationPath,
        IReadOnlyDictionary<string, string> valuesByFieldName,
        CancellationToken ct);
}
