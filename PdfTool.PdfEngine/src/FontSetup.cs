/*
 * Runs at module load so PdfSharp uses installed Windows fonts on Windows.
 */
using PdfSharp.Fonts;

namespace PdfTool.PdfEngine;

internal static class FontSetup
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    public static void Initialize() => GlobalFontSettings.UseWindowsFontsUnderWindows = true;
}
