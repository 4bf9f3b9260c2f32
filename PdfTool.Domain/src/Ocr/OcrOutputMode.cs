/*
 * Chooses whether OCR output is a searchable PDF or plain text.
 */
namespace PdfTool.Domain.Ocr;

public enum OcrOutputMode
{
    SearchablePdf,
    PlainText
}
