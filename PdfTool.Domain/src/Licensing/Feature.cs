/*
 * Lists the product capabilities licensing can gate and the license levels. Each enum takes
 * implicit integer values in declaration order, so inserting a member renumbers those after it.
 */
namespace PdfTool.Domain.Licensing;

public enum Feature
{
    OrganizePages,
    Merge,
    Split,
    ImagesToPdf,
    PdfToImages,
    Compress,
    Crop,
    Watermark,
    PageNumbering,
    MetadataCleaner,
    PasswordProtect,
    Batch,
    Ocr,
    ScanCleanup,
    SecureRedaction,
    Compare,
    PdfA,
    AdvancedCompression,
    TextEditing,
    ImageEditing,
    PdfToWord,
    PdfToExcel,
    OfficeToPdf,
    DigitalSignature,
    Forms,
    PdfRepair,
    DocumentCleanupPipeline,
    Workflows,
    WatchedFolders
}

/// <summary>
/// Free is zero, so a default LicenseTier is Free.
/// </summary>
public enum LicenseTier
{
    Free,
    Standard,
    Pro,
    Advanced
}
