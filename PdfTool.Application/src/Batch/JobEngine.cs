using System.Diagnostics;
using PdfTool.Application.Batch;
using PdfTool.Domain.Jobs;

namespace PdfTool.Batch;

/// <summary>
/// Runs queued PipelineJobs in their order, at most MaxConcurrency at once. Snapshot publishes
/// every job's state after each change (a job queued, started, progressed or ended; Clear).
/// Observers are called in order under the engine's lock, on the thread of the change, so they
/// should post to the UI thread rather than wait on it.
/// </summary>
public sealed class JobEngine : IJobEngine
{
    private readonly object _gate = new();
    private readonly List<PipelineJob> _jobs = [];
    private readonly Queue<PipelineJob> _waiting = new();
    private readonly List<IObserver<JobEngineSnapshot>> _observers = [];

    // Started when a job is queued into an idle engine; stopped when every job has ended.
    private readonly Stopwatch _clock = new();
    private int _maxConcurrency = Math.Max(1, Environment.ProcessorCount / 2);
    private int _running;

    public JobEngine()
    {
        Snapshot = new Observable(this);
    }

    /// <summary>Values below 1 count as 1; a raise starts waiting jobs at once.</summary>
    public int MaxConcurrency
    {
        get
        {
            lock (_gate)
            {
                return _maxConcurrency;
            }
        }
        set
        {
            lock (_gate)
            {
                _maxConcurrency = Math.Max(1, value);
                StartWaiting();
            }
        }
    }

    public IObservable<JobEngineSnapshot> Snapshot { get; }

    /// <summary>Queues a job; the engine runs <see cref="PipelineJob"/>s only.</summary>
    public JobId Enqueue(IPdfJob job)
    {
        var pipelineJob = job as PipelineJob
            ?? throw new ArgumentException("The engine runs PipelineJob instances only.", nameof(job));
        lock (_gate)
        {
            pipelineJob.Changed += Publish;
            _jobs.Add(pipelineJob);
            Queue(pipelineJob);
            Publish();
            StartWaiting();
        }

        return job.Id;
    }

    public void RetryFailed()
    {
        lock (_gate)
        {
            foreach (var job in _jobs.Where(j => j.Status == JobStatus.Failed).ToList())
            {
                job.Reset();
                Queue(job);
            }

            Publish();
            StartWaiting();
        }
    }

    public void CancelAll()
    {
        lock (_gate)
        {
            // Cancelling may run a job's continuations on this thread, which may change the list.
            foreach (var job in _jobs.ToList())
            {
                job.Cancel();
            }

            _waiting.Clear();
        }
    }

    /// <summary>Removes the jobs that have ended; queued and running ones stay.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            foreach (var job in _jobs.Where(j => Ended(j.Status)).ToList())
            {
                job.Changed -= Publish;
                _jobs.Remove(job);
            }

            Publish();
        }
    }

    private static bool Ended(JobStatus status) =>
        status is JobStatus.Completed or JobStatus.Failed or JobStatus.Cancelled;

    private void Queue(PipelineJob job)
    {
        if (!_clock.IsRunning)
        {
            _clock.Restart();
        }

        _waiting.Enqueue(job);
    }

    private void StartWaiting()
    {
        while (_running < _maxConcurrency && _waiting.TryDequeue(out var job))
        {
            // A job cancelled while it waited has already ended.
            if (job.Status == JobStatus.Queued)
            {
                _running++;
                _ = Task.Run(() => RunAsync(job));
            }
        }
    }

    private async Task RunAsync(PipelineJob job)
    {
        try
        {
            await job.RunAsync(CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            lock (_gate)
            {
                _running--;
                StartWaiting();
            }
        }
    }

    /// <summary>Ended jobs count as 100 in the overall percent, whatever their own progress.</summary>
    private void Publish()
    {
        lock (_gate)
        {
            if (_jobs.All(j => Ended(j.Status)))
            {
                _clock.Stop();
            }

            var entries = _jobs
                .Select(j => new JobStatusEntry(j.Id, j.FileName, j.Status, j.PercentComplete, j.Error, j.OutputPath, j.ErrorCode))
                .ToList();
            var percent = entries.Count == 0 ? 0 : entries.Average(e => Ended(e.Status) ? 100 : e.PercentComplete);
            var snapshot = new JobEngineSnapshot(entries, percent, _clock.Elapsed);
            foreach (var observer in _observers.ToList())
            {
                observer.OnNext(snapshot);
            }
        }
    }

    private sealed class Observable(JobEngine engine) : IObservable<JobEngineSnapshot>
    {
        public IDisposable Subscribe(IObserver<JobEngineSnapshot> observer)
        {
            lock (engine._gate)
            {
                engine._observers.Add(observer);
            }

            return new Subscription(engine, observer);
        }
    }

    private sealed class Subscription(JobEngine engine, IObserver<JobEngineSnapshot> observer) : IDisposable
    {
        public void Dispose()
        {
            lock (engine._gate)
            {
                engine._observers.Remove(observer);
            }
        }
    }
}
