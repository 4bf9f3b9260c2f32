namespace PdfTool.Domain.Conversion;

/// <summary>
/// What the user wants to convert.
/// </summary>
public sealed record ConversionRequest(ConversionKind Kind, string SourcePath, string DestinationPath);

public sealed record ConversionResult(bool Success, string? OutputPath, string? Warning);

/// <summary>
/// Preferences for converting images into a new PDF.
/// </summary>
public sealed record ImagesToPdfOptions(
    PdfPageSizePreset PageSize,
    PageOrientation Orientation,
    ImageFitMode FitMode,
    double MarginPoints,
    double? CustomWidthPoints = null,
    double? CustomHeightPoints = null)
{
    /// <summary>
    /// One shared instance; records are immutable, so callers derive variants with "with" instead
    /// of altering it.
    /// </summary>
    public static ImagesToPdfOptions Default { get; } = new(PdfPageSizePreset.A4, PageOrientation.Auto, ImageFitMode.Fit, 0);
}

/// <summary>
/// Preferences for exporting PDF pages as raster images.
/// </summary>
public sealed record PdfToImagesOptions(
    IReadOnlyList<int>? PageIndexes,
    int Dpi,
    ImageExportFormat Format,
    int JpegQuality,
    string OutputDirectory,
    string FileNamePrefix)
{
    /// <summary>
    /// Parameters run prefix-then-directory, the reverse of the constructor, so they are passed
    /// crossed over here. PageIndexes starts null; quality 90 is set although the format is PNG.
    /// </summary>
    public static PdfToImagesOptions Default(string fileNamePrefix, string outputDirectory) =>
        new(null, 150, ImageExportFormat.Png, 90, outputDirectory, fileNamePrefix);
}

public sealed record PageExportResult(int PageIndex, bool Success, string? OutputPath, string? Error);
