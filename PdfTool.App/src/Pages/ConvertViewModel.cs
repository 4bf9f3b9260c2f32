/*
 * Hosts the two conversion tools as child view models and picks the visible one from the
 * navigation section, keeping the current tool when the section matches neither constant. On each
 * arrival it also asks the PDF-to-images source to prefill from the workspace.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.App.Services;

namespace PdfTool.App.Pages;

public sealed partial class ConvertViewModel : ObservableObject, INavigationAware
{
    private readonly NavigationService navigation;

    [ObservableProperty] private ConvertTool _tool = ConvertTool.PdfToImages;

    public const string ImagesToPdfSection = "images-to-pdf";
    public const string PdfToImagesSection = "pdf-to-images";

    public ConvertViewModel(
        ImagesToPdfViewModel imagesToPdf,
        PdfToImagesViewModel pdfToImages,
        NavigationService navigation)
    {
        this.navigation = navigation;
        ImagesToPdf = imagesToPdf;
        PdfToImages = pdfToImages;
    }

    public ImagesToPdfViewModel ImagesToPdf { get; }

    public PdfToImagesViewModel PdfToImages { get; }

    public async void OnNavigatedTo()
    {
        Tool = navigation.Section switch
        {
            PdfToImagesSection => ConvertTool.PdfToImages,
            ImagesToPdfSection => ConvertTool.ImagesToPdf,
            _ => Tool,
        };

        // Runs after the tool is chosen, whichever tool that is.
        await PdfToImages.Source.PrefillFromWorkspaceAsync();
    }
}
