/*
 * A job with an id, a status and a pipeline of PDF operations; RunAsync executes it and Cancel
 * stops it.
 */
using PdfTool.Domain.Operations;

namespace PdfTool.Domain.Jobs;

public interface IPdfJob
{
    JobId Id { get; }
    JobStatus Status { get; }
    IReadOnlyList<IPdfOperation> Pipeline { get; }
    Task RunAsync(CancellationToken ct);
    void Cancel();
}
