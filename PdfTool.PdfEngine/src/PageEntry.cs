/*
 * Records pairing a source document page index with two rotation values and an optional crop
 * override.
 */
using PdfSharp.Pdf;
using PdfTool.Domain.Documents;

namespace PdfTool.PdfEngine;

internal sealed record PageEntry(
    PdfSourceDocument Source,
    int OriginalPageIndex,
    RotationDegrees Rotation,
    RotationDegrees NativeRotation,
    PageCropOverride? Crop = null);

/// <summary>
/// Couples a crop region with the page box kind it targets.
/// </summary>
internal sealed record PageCropOverride(CropRegion Region, PageBoxKind BoxKind);
