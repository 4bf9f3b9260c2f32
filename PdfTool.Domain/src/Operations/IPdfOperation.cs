/*
 * Declares one PDF operation that can be validated, estimated and executed against a context; only
 * execution reports progress.
 */
namespace PdfTool.Domain.Operations;

public interface IPdfOperation
{
    string Name { get; }
    ValidationResult Validate(PdfOperationContext context);
    Task<OperationEstimate> EstimateAsync(PdfOperationContext context, CancellationToken ct);
    Task<OperationResult> ExecuteAsync(PdfOperationContext context, IProgress<OperationProgress> progress, CancellationToken ct);
}
