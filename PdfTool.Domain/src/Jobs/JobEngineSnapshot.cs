namespace PdfTool.Domain.Jobs;

/// <summary>
/// An immutable view of all jobs currently managed by the engine.
/// </summary>
/// <param name="Jobs">The collection of all job status entries.</param>
/// <param name="GlobalPercentComplete">The overall calculated progress percentage.</param>
/// <param name="Elapsed">The duration since the batch was started.</param>
public sealed record JobEngineSnapshot(
    IReadOnlyList<JobStatusEntry> Jobs,
    double GlobalPercentComplete,
    TimeSpan Elapsed
);
