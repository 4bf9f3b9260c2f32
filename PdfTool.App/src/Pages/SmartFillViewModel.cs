using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Rendering;
using PdfTool.App.Services;
using PdfTool.Application.Documents;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Forms;
using PdfTool.Domain.Rendering;
using PdfTool.Vault;

namespace PdfTool.App.Pages;

/// <summary>
/// Smart form fill: reads the AcroForm fields of a PDF, proposes a value for each from the saved
/// profile, lets the person review them beside the field's page, and writes a filled copy.
/// </summary>
public sealed partial class SmartFillViewModel : ObservableObject, INavigationAware
{
    /// <summary>Longer side of the page preview, in pixels.</summary>
    private const int PreviewMaxDimension = 900;

    private readonly IFormDetector _detector;
    private readonly IFieldMapper _mapper;
    private readonly IProfileVault _vault;
    private readonly IFormFillWriter _writer;
    private readonly IPdfDocumentFactory _factory;
    private readonly IPdfRenderer _renderer;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;
    private readonly NavigationService _navigation;

    public SmartFillViewModel(
        IFormDetector detector,
        IFieldMapper mapper,
        IProfileVault vault,
        IFormFillWriter writer,
        IPdfDocumentFactory factory,
        IPdfRenderer renderer,
        DocumentWorkspaceService workspace,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages,
        NavigationService navigation)
    {
        _detector = detector;
        _mapper = mapper;
        _vault = vault;
        _writer = writer;
        _factory = factory;
        _renderer = renderer;
        _status = status;
        _loc = loc;
        _messages = messages;
        _navigation = navigation;

        Source = new PdfSource(factory, workspace, dialogs, loc, messages);
        Output = new OutputTarget(OutputKind.PdfFile, dialogs, loc);

        // A new source gets an output name beside it, loses the result of the previous file, and
        // has its form read at once.
        Source.Loaded += async (_, _) =>
        {
            Output.Suggest(Source.Folder, _loc.Format("SmartFill_DefaultFileName", Source.BaseName));
            Result = null;
            await LoadFormAsync();
        };
        // CanSave reads the rows and Output.HasPath, so both requery the command.
        Rows.CollectionChanged += (_, _) => SaveCommand.NotifyCanExecuteChanged();
        Output.PropertyChanged += (_, _) => SaveCommand.NotifyCanExecuteChanged();
    }

    public PdfSource Source { get; }
    public OutputTarget Output { get; }

    /// <summary>One row per detected field, in the order the detector returns them.</summary>
    public ObservableCollection<FieldReviewRow> Rows { get; } = [];

    /// <summary>The row whose field is marked on the page preview.</summary>
    [ObservableProperty] private FieldReviewRow? _selectedRow;

    /// <summary>Why there is nothing to review, e.g. a PDF without an AcroForm; null otherwise.</summary>
    [ObservableProperty] private string? _formMessage;

    /// <summary>True when no profile is saved, so no values could be proposed.</summary>
    [ObservableProperty] private bool _needsProfile;

    /// <summary>The selected field's page, rendered.</summary>
    [ObservableProperty] private BitmapSource? _pagePreview;

    /// <summary>The selected field on the preview, in page fractions; null when it has no bounds.</summary>
    [ObservableProperty] private NormalizedRect? _fieldMark;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isSaving;

    [ObservableProperty] private UserMessage? _result;

    public async void OnNavigatedTo()
    {
        await Source.PrefillFromWorkspaceAsync();
        // Back from Settings with a profile saved meanwhile: propose its values now.
        if (NeedsProfile && _vault.HasProfile) await LoadFormAsync();
    }

    [RelayCommand]
    private void OpenProfile() => _navigation.NavigateTo(AppPage.Settings, SettingsViewModel.ProfileSection);

    [RelayCommand]
    private void DismissResult() => Result = null;

    /// <summary>Detects the form and its fields, maps each to the profile and builds the rows.</summary>
    private async Task LoadFormAsync()
    {
        var path = Source.Path;
        if (path is null) return;
        Rows.Clear();
        SelectedRow = null;
        FormMessage = null;
        NeedsProfile = false;

        using var _ = _status.BeginActivity(_loc.Format("SmartFill_Status_Reading", Source.Name));
        try
        {
            // A PDF without an AcroForm, or with no fields in it, has nothing to fill.
            IReadOnlyList<DetectedFormField> fields = await _detector.DetectFormKindAsync(path, CancellationToken.None) == FormKind.AcroForm
                ? await _detector.DetectFieldsAsync(path, CancellationToken.None)
                : [];
            var profile = fields.Count > 0 ? await _vault.LoadProfileAsync() : null;
            // Another source chosen meanwhile has started its own load.
            if (path != Source.Path) return;

            if (fields.Count == 0)
            {
                FormMessage = _loc["SmartFill_NoForm"];
                return;
            }

            NeedsProfile = profile is null;
            var values = profile?.ToFieldDictionary() ?? new Dictionary<string, string>();
            foreach (var field in fields) Rows.Add(new FieldReviewRow(Propose(field, _mapper.MapToProfileField(field), values)));
            SelectedRow = Rows.FirstOrDefault();
        }
        catch (Exception ex)
        {
            Result = _messages.OperationFailed("SmartFill_Read_Failed", exception: ex);
        }
    }

    /// <summary>
    /// The profile's value for the mapped key, auto-filled only for a high-confidence match that
    /// needs no consent, on an editable field, with a value to give.
    /// </summary>
    private static ProposedFormField Propose(DetectedFormField field, MappingResult mapping, IReadOnlyDictionary<string, string> values)
    {
        var key = mapping.ProfileFieldKey;
        // Without a profile key there is no match whose confidence could be judged.
        var confidence = key is null ? ConfidenceLevel.Unknown : mapping.Level;
        var value = key is not null && values.TryGetValue(key, out var found) ? found : null;
        var autoFill = confidence == ConfidenceLevel.High && !mapping.RequiresExplicitConsent
            && !field.IsReadOnly && value is not null;
        return new ProposedFormField(field, key, confidence, mapping.RequiresExplicitConsent, autoFill, value);
    }

    partial void OnSelectedRowChanged(FieldReviewRow? value) => _ = ShowPreviewAsync(value);

    /// <summary>Renders the row's page and marks the field on it.</summary>
    private async Task ShowPreviewAsync(FieldReviewRow? row)
    {
        FieldMark = null;
        if (row is not { PageIndex: { } pageIndex } || Source.Path is not { } path)
        {
            PagePreview = null;
            return;
        }

        try
        {
            await using var document = await _factory.OpenAsync(path);
            var page = document.Pages[pageIndex];
            var (width, height) = RenderSizing.Fit(page, PreviewMaxDimension);
            var rendered = await _renderer.RenderPageAsync(document, pageIndex, new RenderOptions(width, height), CancellationToken.None);
            // A later selection has its own preview on the way.
            if (row != SelectedRow) return;
            PagePreview = BitmapConversion.ToBitmapSource(rendered);
            FieldMark = row.Bounds is { } bounds
                ? FieldOverlay.ToDisplay(bounds, page.WidthPoints, page.HeightPoints, page.Rotation)
                : null;
        }
        catch (Exception ex)
        {
            PagePreview = null;
            Result = _messages.OperationFailed("SmartFill_Preview_Failed", exception: ex);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        var input = Source.Path;
        if (input is null || !Output.Validate(input) || !Output.ConfirmOverwrite()) return;

        IsSaving = true;
        Result = null;
        using var _ = _status.BeginActivity(_loc.Format("SmartFill_Status_Saving", Source.Name));
        try
        {
            // Read-only fields are never written; a row left without a value keeps the document's.
            var values = new Dictionary<string, string>();
            foreach (var row in Rows.Where(r => !r.IsReadOnly && r.Value is not null)) values[row.FieldName] = row.Value!;
            var result = await _writer.FillAndSaveAsync(input, Output.Path, values, CancellationToken.None);
            Result = result.Success
                ? new UserMessage(MessageSeverity.Success, _loc["SmartFill_Result_Success"],
                    _loc.Format("SmartFill_Result_Success_Text", values.Count), FilePath: Output.Path)
                : _messages.OperationFailed("SmartFill_Result_Failed", result.Error);
        }
        catch (Exception ex) { Result = _messages.OperationFailed("SmartFill_Result_Failed", exception: ex); }
        finally { IsSaving = false; }
    }

    private bool CanSave() => Rows.Count > 0 && !IsSaving && Output.HasPath;
}
