/*
 * Job states, with Queued as the zero default value.
 */
namespace PdfTool.Domain.Jobs;

public enum JobStatus
{
    Queued = 0,
    Processing = 1,
    Completed = 2,
    Failed = 3,
    Cancelled = 4,
}
