/*
 * Lists compression levels; Low is zero and so the default value.
 */
namespace PdfTool.Domain.Optimization;

public enum CompressionMode
{
    Low,
    Balanced,
    Maximum
}
