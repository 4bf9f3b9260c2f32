/*
 * Inspects the PDF at sourcePath: one call classifies its FormKind, the other lists its detected
 * fields.
 */
namespace PdfTool.Domain.Forms;

public interface IFormDetector
{
    Task<FormKind> DetectFormKindAsync(
        string sourcePath,
        CancellationToken ct);

    Task<IReadOnlyList<DetectedFormField>> DetectFieldsAsync(
        string sourcePath,
        CancellationToken ct);
}
