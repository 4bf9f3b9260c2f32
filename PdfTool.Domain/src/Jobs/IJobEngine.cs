/*
 * Queues PDF jobs and returns their ids, offers bulk retry, cancel and clear, and publishes engine
 * snapshots.
 */
namespace PdfTool.Domain.Jobs;

public interface IJobEngine
{
    JobId Enqueue(IPdfJob job);
    void RetryFailed();
    void CancelAll();
    void Clear();

    int MaxConcurrency { get; set; }
    IObservable<JobEngineSnapshot> Snapshot { get; }
}
