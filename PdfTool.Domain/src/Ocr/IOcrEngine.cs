/*
 * Declares OCR recognition with progress reporting, plus listing installed languages and
 * installing another by its language code.
 */
namespace PdfTool.Domain.Ocr;

public interface IOcrEngine
{
    IReadOnlyCollection<OcrLanguage> InstalledLanguages { get; }
    Task<OcrResult> RecognizeAsync(OcrRequest request, IProgress<OcrProgress> progress, CancellationToken ct);
    Task InstallLanguageAsync(string languageCode, IProgress<double> progress, CancellationToken ct);
}
