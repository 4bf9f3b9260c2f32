namespace PdfTool.Domain.Watermarking;

/// <summary>Binds a <see cref="HeaderFooterSlot"/> to a template string.</summary>
public sealed record HeaderFooterEntry(HeaderFooterSlot Slot, string Template);
