/*
 * Pairs a source PDF's raw bytes with its parsed PdfSharp document, sharing both among page
 * entries.
 */
using PdfSharp.Pdf;

namespace PdfTool.PdfEngine;

internal sealed class PdfSourceDocument
{
    public required byte[] Bytes { get; init; }

    public required PdfSharp.Pdf.PdfDocument SharpDocument { get; init; }
}
