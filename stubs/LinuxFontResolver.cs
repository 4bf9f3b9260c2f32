// Stand-in for the Windows fonts PDFsharp looks for: off Windows PDFsharp finds no font
// ("No appropriate font found for family name 'Arial'"). This resolver serves the TrueType
// fonts installed under /usr/share/fonts, falling back to DejaVu Sans for a family that is not
// installed. The tests assign it to GlobalFontSettings.FontResolver when not on Windows.
using PdfSharp.Fonts;

namespace PdfTool.Stubs;

public sealed class LinuxFontResolver : IFontResolver
{
    private const string Fallback = "DejaVuSans";

    private static readonly Dictionary<string, string> Files = Directory
        .EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories)
        .GroupBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(g => g.Key!, g => g.First(), StringComparer.OrdinalIgnoreCase);

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        var family = familyName.Replace(" ", "");
        if (!Files.ContainsKey(family))
            family = Fallback;
        var styled = $"{family}-{(isBold ? "Bold" : "")}{(isItalic ? "Oblique" : "")}";
        // A style with no file of its own is simulated by PDFsharp on the regular face.
        return (isBold || isItalic) && Files.ContainsKey(styled)
            ? new FontResolverInfo(styled)
            : new FontResolverInfo(family, isBold, isItalic);
    }

    public byte[]? GetFont(string faceName) =>
        Files.TryGetValue(faceName, out var path) ? File.ReadAllBytes(path) : null;
}
