/*
 * Settings enums for conversions: page orientation, page size preset, how an image fits a page,
 * and image export format.
 */
using PdfTool.Domain.Documents;

namespace PdfTool.Domain.Conversion;

public enum PageOrientation
{
    Auto = 0,
    Portrait = 1,
    Landscape = 2,
}

public enum PdfPageSizePreset
{
    A4 = 0,
    A3 = 1,
    Letter = 2,
    OriginalImageSize = 3,
    Custom = 4,
}

public enum ImageFitMode
{
    Fit = 0,
    Fill = 1,
    Stretch = 2,
}

public enum ImageExportFormat
{
    Png = 0,
    Jpeg = 1,
    Tiff = 2,
}
