/*
 * Lists thumbnail sizes a provider can be asked for; Small is the default.
 */
namespace PdfTool.Domain.Rendering;

public enum ThumbnailSize
{
    Small,
    Medium,
    Large
}
