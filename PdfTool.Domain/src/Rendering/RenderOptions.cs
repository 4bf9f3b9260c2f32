namespace PdfTool.Domain.Rendering;

/// <summary>Rendering parameters for <see cref="IPdfRenderer"/>.</summary>
/// <param name="TargetWidthPixels">Target render width in pixels.</param>
/// <param name="TargetHeightPixels">Target render height in pixels.</param>
/// <param name="GrayScale">Whether to render in grayscale.</param>
public sealed record RenderOptions(int TargetWidthPixels, int TargetHeightPixels, bool GrayScale = false);
