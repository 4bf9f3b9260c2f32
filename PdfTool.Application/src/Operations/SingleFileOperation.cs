using PdfTool.Application.Files;
using PdfTool.Domain.Operations;

namespace PdfTool.Application.Operations;

/// <summary>
/// Shared shell of an operation: one input file, an output folder, an output
/// name with {0} and typed options, and a collision-safe destination for the
/// result (UniquePaths).
/// </summary>
public abstract class SingleFileOperation<TOptions> : IPdfOperation
    where TOptions : class
{
    public abstract string Name { get; }

    public ValidationResult Validate(PdfOperationContext context)
    {
        var errors = new List<string>();
        // Validation collects every problem, so a caller sees all of them in one message.
        if (context.InputFilePaths.Count != 1)
        {
            errors.Add("Exactly one input file is expected.");
        }
        else if (!File.Exists(context.InputFilePaths[0]))
        {
            errors.Add("The input file does not exist: " + context.InputFilePaths[0]);
        }

        var outputFolder = Parameter<string>(context, OperationParameters.OutputFolder);
        if (outputFolder is null || !Directory.Exists(outputFolder))
        {
            errors.Add("The output folder does not exist.");
        }

        var outputName = Parameter<string>(context, OperationParameters.OutputName);
        // The name must contain {0} because string.Format later puts the input's base name there;
        // other braces in the name would make Format throw, so they are refused here.
        if (outputName is null || !outputName.Contains("{0}", StringComparison.Ordinal))
        {
            errors.Add("The output name must contain {0}.");
        }
        else if (outputName.Replace("{0}", "", StringComparison.Ordinal).IndexOfAny(['{', '}']) >= 0)
        {
            errors.Add("The output name may hold no braces other than {0}.");
        }

        // Options of the wrong type read as missing, because the "as" cast gives null.
        var options = Parameter<TOptions>(context, OperationParameters.Options);
        if (options is null)
        {
            errors.Add("Missing options of type " + typeof(TOptions).Name + ".");
        }
        else
        {
            errors.AddRange(ValidateOptions(options));
        }

        return errors.Count == 0 ? ValidationResult.Ok() : ValidationResult.Fail(errors.ToArray());
    }

    public Task<OperationEstimate> EstimateAsync(PdfOperationContext context, CancellationToken ct) =>
        Task.FromResult(new OperationEstimate(TimeSpan.Zero, null));

    public async Task<OperationResult> ExecuteAsync(
        PdfOperationContext context,
        IProgress<OperationProgress> progress,
        CancellationToken ct)
    {
        // ExecuteAsync validates again, so the non-null assertions below are backed by this check.
        var validation = Validate(context);
        if (!validation.IsValid)
        {
            return OperationResult.Failure(OperationErrorCodes.InvalidInput, string.Join(" ", validation.Errors));
        }

        var input = context.InputFilePaths[0];
        var folder = Parameter<string>(context, OperationParameters.OutputFolder)!;
        var name = string.Format(Parameter<string>(context, OperationParameters.OutputName)!, Path.GetFileNameWithoutExtension(input));
        var options = Parameter<TOptions>(context, OperationParameters.Options)!;

        // A unique temporary name, so nothing in the folder is overwritten
        // while the engine writes.
        var temporary = Path.Combine(folder, $".{name}.{Guid.NewGuid():N}.plico-tmp");
        progress.Report(new OperationProgress(0, Path.GetFileName(input)));

        try
        {
            string? error;
            if (ProducesFolder)
            {
                Directory.CreateDirectory(temporary);
                error = await RunToFolderAsync(input, temporary, options, ct).ConfigureAwait(false);
            }
            else
            {
                error = await RunToFileAsync(input, temporary, options, ct).ConfigureAwait(false);
            }

            // A run that finishes without noticing cancellation is still treated as cancelled, and
            // its output is discarded.
            ct.ThrowIfCancellationRequested();

            if (error is not null)
            {
                Delete(temporary);
                return OperationResult.Failure(OperationErrorCodes.Engine, error);
            }

            // Progress reaches 100 only after the move has succeeded.
            var output = MoveToUniqueName(temporary, folder, name);
            progress.Report(new OperationProgress(100, Path.GetFileName(input)));
            return OperationResult.Ok(output);
        }
        catch (OperationCanceledException)
        {
            Delete(temporary);
            return OperationResult.Failure(OperationErrorCodes.Cancelled, "Cancelled.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Delete(temporary);
            return OperationResult.Failure(OperationErrorCodes.FileSystem, exception.Message);
        }
        catch (Exception exception)
        {
            Delete(temporary);
            return OperationResult.Failure(OperationErrorCodes.Engine, exception.Message);
        }
    }

    /// <summary>Options checks beyond the presence of the parameter.</summary>
    protected virtual IEnumerable<string> ValidateOptions(TOptions options) => [];

    /// <summary>True when the operation writes a folder instead of a single file.</summary>
    protected virtual bool ProducesFolder => false;

    protected virtual Task<string?> RunToFileAsync(string source, string destination, TOptions options, CancellationToken ct) =>
        throw new NotSupportedException(Name + " produces a folder.");

    protected virtual Task<string?> RunToFolderAsync(string source, string folder, TOptions options, CancellationToken ct) =>
        throw new NotSupportedException(Name + " produces a single file.");

    private static T? Parameter<T>(PdfOperationContext context, string key)
        where T : class =>
        context.Parameters.TryGetValue(key, out var value) ? value as T : null;

    /// <summary>
    /// Moves the temporary next to its final name. A race with a file that
    /// appeared between checking UniquePaths and the move is answered with the
    /// next name instead of overwriting.
    /// </summary>
    private string MoveToUniqueName(string temporary, string folder, string name)
    {
        const int maxAttempts = 20;
        // A move fails with IOException when the destination appeared in the meantime; each retry
        // asks UniquePaths for a fresh name.
        for (var attempt = 1; ; attempt++)
        {
            var destination = ProducesFolder ? UniquePaths.ForFolder(folder, name) : UniquePaths.ForFile(folder, name);
            try
            {
                if (ProducesFolder)
                {
                    Directory.Move(temporary, destination);
                }
                else
                {
                    File.Move(temporary, destination);
                }

                return destination;
            }
            catch (IOException) when (attempt < maxAttempts && (File.Exists(destination) || Directory.Exists(destination)))
            {
                // The destination appeared after UniquePaths answered; the next
                // UniquePaths pass already accounts for it.
            }
        }
    }

    /// <summary>
    /// Delete must never throw, because it runs inside catch blocks and would hide the original
    /// failure.
    /// </summary>
    private static void Delete(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The temporary is discarded, not the real output: nothing to report.
        }
    }
}
