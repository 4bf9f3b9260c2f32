namespace PdfTool.Domain.Documents;

/// <summary>
/// Identifies an open document, e.g. for thumbnails requested by id.
/// </summary>
public readonly record struct DocumentId(Guid Value)
{
    public static DocumentId NewId() => new(Guid.NewGuid());
}

/// <summary>
/// Outcome of writing a file; Error carries the reason when Success is false.
/// </summary>
public sealed record SaveResult(bool Success, string? Error = null);

public sealed record SaveOptions(string DestinationPath, bool Overwrite);

/// <summary>
/// One page as shown: its index, size in points and absolute rotation.
/// </summary>
public sealed record PdfPageInfo(int Index, double WidthPoints, double HeightPoints, RotationDegrees Rotation);

/// <summary>
/// A rectangle in PDF points, origin bottom-left.
/// </summary>
public sealed record CropRegion(double Left, double Bottom, double Right, double Top);

public sealed record DocumentMetadata(
    string? Title,
    string? Author,
    string? Subject,
    string? Keywords,
    string? Creator,
    string? Producer)
{
    public static DocumentMetadata Empty { get; } = new(null, null, null, null, null, null);
}
