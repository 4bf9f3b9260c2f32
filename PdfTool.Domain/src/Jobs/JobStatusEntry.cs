namespace PdfTool.Domain.Jobs;

/// <summary>
/// An immutable snapshot of a single job's execution status and progress.
/// </summary>
/// <param name="Id">The unique identifier of the job.</param>
/// <param name="FileName">The display name for the document being processed.</param>
/// <param name="Status">The current lifecycle status of the job.</param>
/// <param name="PercentComplete">The progress percentage, from 0.0 to 100.0.</param>
/// <param name="Error">Optional error message if the job failed.</param>
/// <param name="OutputPath">Optional path to the output file if the job completed successfully.</param>
/// <param name="ErrorCode">Optional error code if the job failed.</param>
public sealed record JobStatusEntry(
    JobId Id,
    string FileName,
    JobStatus Status,
    double PercentComplete,
    string? Error,
    string? OutputPath = null,
    string? ErrorCode = null
);
