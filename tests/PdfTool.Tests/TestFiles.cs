using System.Runtime.CompilerServices;
using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace PdfTool.Tests;

/// <summary>
/// Makes the PDFs and images the tests work on, in a fresh temporary folder per test.
/// </summary>
internal static class TestFiles
{
    [ModuleInitializer]
    internal static void UseInstalledFonts()
    {
        if (!OperatingSystem.IsWindows())
            GlobalFontSettings.FontResolver = new PdfTool.Stubs.LinuxFontResolver();
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("plico-tests-").FullName;

    /// <summary>A PDF whose pages each say "Page n" and have the given size in points.</summary>
    public static string Pdf(string folder, int pages, string name = "doc.pdf", double width = 595, double height = 842)
    {
        var path = Path.Combine(folder, name);
        using var document = new PdfSharp.Pdf.PdfDocument();
        for (var i = 1; i <= pages; i++)
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            using var gfx = XGraphics.FromPdfPage(page);
            gfx.DrawString($"Page {i}", new XFont("Arial", 24), XBrushes.Black, 50, 80);
        }
        document.Save(path);
        return path;
    }

    /// <summary>A noisy JPEG (noise keeps it from compressing well), or another format by extension.</summary>
    public static string Image(string folder, int width, int height, string name = "image.jpg")
    {
        var path = Path.Combine(folder, name);
        using var image = new MagickImage("plasma:", (uint)width, (uint)height);
        image.AddNoise(NoiseType.Random);
        image.Quality = 95;
        image.Write(path);
        return path;
    }

    /// <summary>The text strings on each page, read from its content (PDFsharp writes them as plain strings).</summary>
    public static string[] Texts(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        return document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => string.Join(" ", Strings(ContentReader.ReadContent(page)))).ToArray();
    }

    private static IEnumerable<string> Strings(CObject item) => item switch
    {
        CSequence sequence => sequence.SelectMany(Strings),
        COperator op => op.Operands.SelectMany(Strings),
        CString text => [text.Value],
        _ => [],
    };
}
