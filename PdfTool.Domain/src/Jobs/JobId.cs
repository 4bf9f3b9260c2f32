namespace PdfTool.Domain.Jobs;

/// <summary>
/// Strongly typed identifier for a job in the engine.
/// </summary>
public readonly record struct JobId(Guid Value)
{
    /// <summary>
    /// Creates a new unique <see cref="JobId"/>.
    /// </summary>
    /// <returns>A newly generated <see cref="JobId"/>.</returns>
    public static JobId NewId() => new(Guid.NewGuid());
}
