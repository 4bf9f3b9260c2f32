/*
 * Holds the crop bounds the user edits for one page, in points. The bounds start as the full page,
 * with Left/Bottom as the lower corner and Right/Top as the upper corner. TryValidate checks them
 * and sets a localized message, which drives HasValidationMessage. ToRegion copies the four values
 * without checking them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.Domain.Documents;

namespace PdfTool.App.ViewModels;

public sealed partial class CropDialogViewModel(double pageWidthPoints, double pageHeightPoints) : ObservableObject
{
    /// <summary>
    /// Setting this also raises change notification for HasValidationMessage, so bound UI showing
    /// or hiding the message updates with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasValidationMessage))]
    private string? _validationMessage;

    [ObservableProperty]
    private double _left;

    [ObservableProperty]
    private double _bottom;

    [ObservableProperty]
    private double _right = pageWidthPoints;

    [ObservableProperty]
    private double _top = pageHeightPoints;

    [ObservableProperty]
    private PageBoxKind _boxKind = PageBoxKind.CropBox;
    public double PageWidthPoints { get; } = pageWidthPoints;

    public double PageHeightPoints { get; } = pageHeightPoints;

    public string PageSizeLabel => Localization.Loc.Service.Format("Crop_PageSize", PageWidthPoints, PageHeightPoints);

    public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

    public bool TryValidate()
    {
        // The bounds check runs first. For example, on a page 612 wide, Right = 620 reports the
        // bounds message even if the edges are also out of order.
        if (Left < 0 || Bottom < 0 || Right > PageWidthPoints || Top > PageHeightPoints)
        {
            ValidationMessage = Localization.Loc.Service.Format("Crop_Validation_Bounds", PageWidthPoints, PageHeightPoints);
            return false;
        }

        // Equal edges fail as well, so a region with zero width or zero height is rejected.
        if (Right <= Left || Top <= Bottom)
        {
            ValidationMessage = Localization.Loc.Service["Crop_Validation_Order"];
            return false;
        }

        // Clearing the message turns HasValidationMessage back to false.
        ValidationMessage = null;
        return true;
    }

    public CropRegion ToRegion() => new(Left, Bottom, Right, Top);
}
