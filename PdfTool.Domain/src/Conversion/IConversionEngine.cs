/*
 * Lists PDF to and from Word, Excel and PowerPoint conversions; an engine reports which kinds it
 * supports through CanConvert, and ConvertAsync runs one request.
 */
namespace PdfTool.Domain.Conversion;

public enum ConversionKind
{
    PdfToWord = 0,
    PdfToExcel = 1,
    WordToPdf = 2,
    ExcelToPdf = 3,
    PowerPointToPdf = 4,
}

public interface IConversionEngine
{
    bool CanConvert(ConversionKind kind);
    Task<ConversionResult> ConvertAsync(ConversionRequest request, CancellationToken ct);
}
