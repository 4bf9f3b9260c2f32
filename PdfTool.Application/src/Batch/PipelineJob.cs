using System.Globalization;
using PdfTool.Application.Operations;
using PdfTool.Domain.Jobs;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Batch;

/// <summary>
/// One step of a pipeline: the operation, its options object and the name of its result, where
/// {0} stands for the input's base name. "{0}" without an extension suits a step that writes a
/// folder.
/// </summary>
public sealed record PipelineStep(IPdfOperation Operation, object Options, string OutputName = "{0}.pdf");

/// <summary>
/// Runs its steps on one input file, each step's output the next step's input. Intermediate
/// results stay in a temporary folder that is removed at the end; only the last step writes into
/// the output folder, so only the last step may write a folder.
/// </summary>
public sealed class PipelineJob : IPdfJob
{
    private CancellationTokenSource _cancel = new();

    public PipelineJob(string inputPath, string outputFolder, IReadOnlyList<PipelineStep> steps)
    {
        if (steps.Count == 0)
        {
            throw new ArgumentException("A job needs at least one step.", nameof(steps));
        }

        InputPath = inputPath;
        OutputFolder = outputFolder;
        Steps = steps;
        Pipeline = steps.Select(s => s.Operation).ToArray();
    }

    public JobId Id { get; } = JobId.NewId();
    public string InputPath { get; }
    public string OutputFolder { get; }
    public IReadOnlyList<PipelineStep> Steps { get; }
    public IReadOnlyList<IPdfOperation> Pipeline { get; }
    public string FileName => Path.GetFileName(InputPath);
    public JobStatus Status { get; private set; }

    /// <summary>From 0 to 100 over the whole pipeline; each step takes an equal share.</summary>
    public double PercentComplete { get; private set; }

    /// <summary>The last step's output (a file or a folder) once the job has completed.</summary>
    public string? OutputPath { get; private set; }
    public string? Error { get; private set; }

    /// <summary>One of <see cref="OperationErrorCodes"/> when the job failed or was cancelled.</summary>
    public string? ErrorCode { get; private set; }

    /// <summary>Raised after the status or the progress changed, on the thread that changed it.</summary>
    internal event Action? Changed;

    /// <summary>
    /// Never throws: a failure of any step, or of the temporary folder, ends the job Failed with
    /// its code, and cancellation ends it Cancelled.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, _cancel.Token);
        Update(JobStatus.Processing, 0);
        string? temporary = null;
        OperationResult result;
        try
        {
            temporary = Directory.CreateTempSubdirectory("plico-job-").FullName;
            result = await RunStepsAsync(temporary, linked.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            result = OperationResult.Failure(OperationErrorCodes.Cancelled, "Cancelled.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            result = OperationResult.Failure(OperationErrorCodes.FileSystem, exception.Message);
        }
        catch (Exception exception)
        {
            result = OperationResult.Failure(OperationErrorCodes.Engine, exception.Message);
        }
        finally
        {
            Delete(temporary);
        }

        Finish(result);
    }

    /// <summary>A queued job ends Cancelled at once; a running one at its next cancellation check.</summary>
    public void Cancel()
    {
        _cancel.Cancel();
        if (Status == JobStatus.Queued)
        {
            Finish(OperationResult.Failure(OperationErrorCodes.Cancelled, "Cancelled."));
        }
    }

    /// <summary>Makes an ended job Queued again, with no result, so it can run once more.</summary>
    internal void Reset()
    {
        _cancel = new CancellationTokenSource();
        Status = JobStatus.Queued;
        PercentComplete = 0;
        OutputPath = Error = ErrorCode = null;
    }

    private async Task<OperationResult> RunStepsAsync(string temporary, CancellationToken ct)
    {
        var input = InputPath;
        for (var i = 0; ; i++)
        {
            var step = i;
            var last = step == Steps.Count - 1;
            // Each intermediate step has its own folder, so its result keeps the input's name.
            var folder = last
                ? OutputFolder
                : Directory.CreateDirectory(Path.Combine(temporary, step.ToString(CultureInfo.InvariantCulture))).FullName;
            var parameters = new Dictionary<string, object>
            {
                [OperationParameters.OutputFolder] = folder,
                [OperationParameters.OutputName] = Steps[step].OutputName,
                [OperationParameters.Options] = Steps[step].Options,
            };
            var progress = new StepProgress(p => Update(JobStatus.Processing, (step * 100 + p.PercentComplete) / Steps.Count));
            var result = await Steps[step].Operation
                .ExecuteAsync(new PdfOperationContext(parameters, [input]), progress, ct)
                .ConfigureAwait(false);
            if (!result.Success || last)
            {
                return result;
            }

            if (Directory.Exists(result.OutputPath))
            {
                return OperationResult.Failure(
                    OperationErrorCodes.InvalidInput,
                    Steps[step].Operation.Name + " writes a folder, so it can only be the last step.");
            }

            input = result.OutputPath!;
        }
    }

    private void Finish(OperationResult result)
    {
        OutputPath = result.OutputPath;
        Error = result.Error;
        ErrorCode = result.ErrorCode;
        var status = result.Success ? JobStatus.Completed
            : result.ErrorCode == OperationErrorCodes.Cancelled ? JobStatus.Cancelled
            : JobStatus.Failed;
        Update(status, result.Success ? 100 : PercentComplete);
    }

    private void Update(JobStatus status, double percent)
    {
        Status = status;
        PercentComplete = percent;
        Changed?.Invoke();
    }

    /// <summary>Must never throw, because it runs in a finally block.</summary>
    private static void Delete(string? folder)
    {
        try
        {
            if (folder is not null)
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only intermediate results are left behind: nothing to report.
        }
    }

    /// <summary>Reports on the calling thread, unlike Progress, so no report arrives after the end.</summary>
    private sealed class StepProgress(Action<OperationProgress> report) : IProgress<OperationProgress>
    {
        public void Report(OperationProgress value) => report(value);
    }
}
