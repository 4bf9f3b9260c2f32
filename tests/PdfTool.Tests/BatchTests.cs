/*
 * Tests JobEngine and PipelineJob end to end, both with two-step watermark-then-compress pipelines
 * on files from TestFiles and with a GateOperation that holds runs open, so that cancellation and
 * concurrency can be observed mid-run. Each test subscribes through Until before the action it
 * waits for, then awaits the first snapshot that matches a condition. Snapshots reach observers
 * under the engine's lock, in order, so a test's observer state is never updated by two threads at
 * once.
 */
using PdfTool.Application.Batch;
using PdfTool.Application.Operations;
using PdfTool.Batch;
using PdfTool.Domain.Jobs;
using PdfTool.Domain.Operations;
using PdfTool.Domain.Optimization;
using PdfTool.Domain.Watermarking;
using PdfTool.PdfEngine;

namespace PdfTool.Tests;

public sealed class BatchTests
{
    /// <summary>
    /// Only the second step writes into the output folder, under its default name "{0}.pdf", so
    /// a.pdf ends as out/a.pdf; the watermarked intermediate stays in the job's temporary folder.
    /// </summary>
    private static readonly PipelineStep[] WatermarkThenCompress =
    [
        new(new WatermarkOperation(new TextWatermarkApplier()), TextWatermarkOptions.Default("DRAFT")),
        new(new CompressOperation(new PdfCompressor()), new CompressOptions(CompressionMode.Balanced)),
    ];

    [Fact]
    public async Task TwoFilesGoThroughTheWholePipelineIntoTheOutputFolder()
    {
        var folder = TestFiles.NewFolder();
        var output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
        var engine = new JobEngine();
        // The subscription is made before the jobs are queued so that no snapshot is missed; the
        // task is awaited only afterwards.
        var ended = Until(engine, AllEnded(2));

        engine.Enqueue(new PipelineJob(TestFiles.Pdf(folder, 2, "a.pdf"), output, WatermarkThenCompress));
        engine.Enqueue(new PipelineJob(TestFiles.Pdf(folder, 1, "b.pdf"), output, WatermarkThenCompress));
        var snapshot = await ended;

        Assert.All(snapshot.Jobs, j => Assert.Equal(JobStatus.Completed, j.Status));
        // Each reported OutputPath must match a file in the folder, and no other file may be
        // there, so no intermediate leaked into it.
        Assert.Equal(snapshot.Jobs.Select(j => j.OutputPath).Order(), Directory.GetFiles(output).Order());
        Assert.Equal(["a.pdf", "b.pdf"], Directory.GetFiles(output).Select(Path.GetFileName).Order());
        // Ended jobs count as 100 each, so two ended jobs average to 100.
        Assert.Equal(100, snapshot.GlobalPercentComplete);
    }

    [Fact]
    public async Task AFileThatIsNotAPdfFailsWithItsCodeWhileTheOtherCompletes()
    {
        var folder = TestFiles.NewFolder();
        var bad = Path.Combine(folder, "bad.pdf");
        File.WriteAllText(bad, "not a pdf");
        var output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
        var engine = new JobEngine();
        var ended = Until(engine, AllEnded(2));

        engine.Enqueue(new PipelineJob(bad, output, WatermarkThenCompress));
        engine.Enqueue(new PipelineJob(TestFiles.Pdf(folder, 1, "good.pdf"), output, WatermarkThenCompress));
        var snapshot = await ended;

        // Jobs keep the order they were queued in, so index 0 is bad.pdf.
        Assert.Equal((JobStatus.Failed, OperationErrorCodes.Engine), (snapshot.Jobs[0].Status, snapshot.Jobs[0].ErrorCode));
        Assert.NotNull(snapshot.Jobs[0].Error);
        Assert.Equal(JobStatus.Completed, snapshot.Jobs[1].Status);
    }

    [Fact]
    public async Task RetryFailedRunsTheFailedJobsAgain()
    {
        var folder = TestFiles.NewFolder();
        var output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
        var engine = new JobEngine();
        // The list pattern matches only a snapshot that holds exactly one job. late.pdf does not
        // exist yet, so the job fails.
        var failed = Until(engine, s => s.Jobs is [{ Status: JobStatus.Failed }]);
        engine.Enqueue(new PipelineJob(Path.Combine(folder, "late.pdf"), output, WatermarkThenCompress));
        Assert.Equal(OperationErrorCodes.InvalidInput, (await failed).Jobs[0].ErrorCode);

        // Writing the file now lets the same job succeed once RetryFailed has reset it to Queued
        // and queued it again.
        TestFiles.Pdf(folder, 1, "late.pdf");
        var completed = Until(engine, s => s.Jobs is [{ Status: JobStatus.Completed }]);
        engine.RetryFailed();

        Assert.True(File.Exists((await completed).Jobs[0].OutputPath));
    }

    [Fact]
    public async Task CancelAllCancelsTheRunningAndTheQueuedJobs()
    {
        var gate = new GateOperation();
        // With one slot, a.pdf runs and blocks in the gate while b.pdf stays queued, so CancelAll
        // covers both paths. The running job ends when its wait throws; the queued one ends at
        // once inside Cancel.
        var engine = new JobEngine { MaxConcurrency = 1 };
        var started = Until(engine, s => s.Jobs.Count(j => j.Status == JobStatus.Processing) == 1);
        engine.Enqueue(new PipelineJob("a.pdf", "out", [new(gate, new object())]));
        engine.Enqueue(new PipelineJob("b.pdf", "out", [new(gate, new object())]));
        await started;

        var ended = Until(engine, AllEnded(2));
        engine.CancelAll();

        Assert.All((await ended).Jobs, j => Assert.Equal((JobStatus.Cancelled, OperationErrorCodes.Cancelled), (j.Status, j.ErrorCode)));
    }

    [Fact]
    public async Task NoMoreThanMaxConcurrencyJobsRunAtOnce()
    {
        var gate = new GateOperation();
        var engine = new JobEngine { MaxConcurrency = 2 };
        var mostRunning = 0;
        // The gate opens only once two jobs are Processing at the same time. Every later run
        // passes through at once, and a peak of exactly 2 shows that the third and fourth jobs
        // waited for a slot.
        using var watch = engine.Snapshot.Subscribe(new Observer(s =>
        {
            mostRunning = Math.Max(mostRunning, s.Jobs.Count(j => j.Status == JobStatus.Processing));
            if (mostRunning == 2)
            {
                gate.Open.TrySetResult();
            }
        }));
        var ended = Until(engine, AllEnded(4));

        for (var i = 0; i < 4; i++)
        {
            engine.Enqueue(new PipelineJob($"{i}.pdf", "out", [new(gate, new object())]));
        }

        Assert.All((await ended).Jobs, j => Assert.Equal(JobStatus.Completed, j.Status));
        Assert.Equal(2, mostRunning);
    }

    /// <summary>
    /// The count check keeps snapshots published before every job was queued from matching.
    /// </summary>
    private static Func<JobEngineSnapshot, bool> AllEnded(int count) => s =>
        s.Jobs.Count == count && s.Jobs.All(j => j.Status is JobStatus.Completed or JobStatus.Failed or JobStatus.Cancelled);

    /// <summary>Subscribes at once, so call it before the action it waits for.</summary>
    private static async Task<JobEngineSnapshot> Until(JobEngine engine, Func<JobEngineSnapshot, bool> condition)
    {
        // TrySetResult runs inside OnNext under the engine's lock; asynchronous continuations keep
        // the awaiting test from resuming on that thread while the lock is held.
        var reached = new TaskCompletionSource<JobEngineSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var subscription = engine.Snapshot.Subscribe(new Observer(s =>
        {
            if (condition(s))
            {
                reached.TrySetResult(s);
            }
        }));
        // After 60 seconds WaitAsync throws a TimeoutException, so a stuck engine fails the test
        // instead of hanging it; the using disposes the subscription on either outcome.
        return await reached.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    private sealed class Observer(Action<JobEngineSnapshot> next) : IObserver<JobEngineSnapshot>
    {
        public void OnNext(JobEngineSnapshot value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    /// <summary>Holds every run until Open is set, then passes its input on as its output.</summary>
    private sealed class GateOperation : IPdfOperation
    {
        /// <summary>
        /// All runs share this one source. Once it is set, every later WaitAsync completes at once.
        /// It is set from an observer under the engine's lock, hence the asynchronous
        /// continuations.
        /// </summary>
        public TaskCompletionSource Open { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public string Name => "gate";
        public ValidationResult Validate(PdfOperationContext context) => ValidationResult.Ok();

        public Task<OperationEstimate> EstimateAsync(PdfOperationContext context, CancellationToken ct) =>
            Task.FromResult(new OperationEstimate(TimeSpan.Zero, null));

        public async Task<OperationResult> ExecuteAsync(PdfOperationContext context, IProgress<OperationProgress> progress, CancellationToken ct)
        {
            // On cancellation WaitAsync throws OperationCanceledException, which PipelineJob turns
            // into a Cancelled job.
            await Open.Task.WaitAsync(ct);
            // Returning the input path as the output writes no file, so the placeholder paths
            // "a.pdf" and "out" are never touched.
            return OperationResult.Ok(context.InputFilePaths[0]);
        }
    }
}
