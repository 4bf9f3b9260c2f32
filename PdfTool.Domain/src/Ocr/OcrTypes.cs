/*
 * Records for OCR: a selectable language, a request with its source, destination, language codes
 * and output mode, its result, and page progress.
 */
namespace PdfTool.Domain.Ocr;

public sealed record OcrLanguage(string Code, string DisplayName);

public sealed record OcrRequest(string SourcePath, string DestinationPath, IReadOnlyList<string> LanguageCodes, OcrOutputMode OutputMode);

public sealed record OcrResult(bool Success, string? OutputPath, string? Error);

public sealed record OcrProgress(int PageIndex, int PageCount);
