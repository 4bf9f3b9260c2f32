using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.Application.Batch;
using PdfTool.Application.Operations;

namespace PdfTool.App.Pages;

/// <summary>The operation params the batch page sources from their sections.</summary>
public sealed record BatchOperations(
    CompressOperation Compress, WatermarkOperation Watermark, HeaderFooterOperation HeaderFooter,
    RemoveMetadataOperation RemoveMetadata, ExportImagesOperation ExportImages, SplitEveryNOperation Split);
