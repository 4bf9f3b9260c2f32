using System.ComponentModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfTool.App.Localization;
using PdfTool.App.Services;
using PdfTool.Application.Documents;
using PdfTool.Application.Splitting;
using PdfTool.Domain.Documents;

namespace PdfTool.App.Pages;

/// <summary>Drives the split screen: the source file, where the pieces go, and one split, done
/// in the way the chosen mode describes.</summary>
public sealed partial class SplitViewModel : ObservableObject, INavigationAware
{
    /// <summary>
    /// Caps how many destination file names the plan line lists before it ends with an ellipsis.
    /// </summary>
    private const int PlanNamesShown = 3;
    private readonly SplitDocumentUseCase _splitUseCase;
    private readonly IDialogService _dialogs;
    private readonly IStatusService _status;
    private readonly ILocalizationService _loc;
    private readonly UserMessages _messages;

    public SplitViewModel(
        SplitDocumentUseCase splitUseCase,
        IPdfDocumentFactory factory,
        DocumentWorkspaceService workspace,
        IDialogService dialogs,
        IStatusService status,
        ILocalizationService loc,
        UserMessages messages)
    {
        _splitUseCase = splitUseCase;
        _dialogs = dialogs;
        _status = status;
        _loc = loc;
        _messages = messages;

        // The source and output are built here rather than injected, so each split screen has its
        // own file and folder choice.
        Source = new PdfSource(factory, workspace, dialogs, loc, messages);
        Output = new OutputTarget(OutputKind.Folder, dialogs, loc);

        // A new file means a new page count and folder, so the output suggestion, the plan and any
        // previous result must all be refreshed. A result left from an earlier file would describe
        // a split that no longer applies.
        Source.Loaded += (_, _) =>
        {
            Output.Suggest(Source.Folder, null);
            Result = null;
            UpdatePlan();
        };
        Source.PropertyChanged += (_, e) =>
        {
            // HasSource belongs to PdfSource, not this view model, so the command's CanSplit must
            // be re-queried by hand when it changes.
            if (e.PropertyName == nameof(PdfSource.HasSource)) SplitCommand.NotifyCanExecuteChanged();
        };
        // The plan line is generated from the language of the moment it was computed, so a
        // language change leaves it behind unless it is produced again here.
        loc.LanguageChanged += (_, _) => UpdatePlan();
    }

    public PdfSource Source { get; }
    public OutputTarget Output { get; }

    /// <summary>How the document is to be split. Changing it re-describes the plan.</summary>
    [ObservableProperty] private SplitMode _mode = SplitMode.Ranges;

    /// <summary>Page numbers and ranges, for <see cref="SplitMode.Ranges"/> and
    /// <see cref="SplitMode.ExtractPages"/>.</summary>
    [ObservableProperty] private string _rangeSpec = "";

    /// <summary>How many pages go into each file, for <see cref="SplitMode.EveryNPages"/>.</summary>
    [ObservableProperty] private int _everyN = 1;

    /// <summary>What the chosen mode and page count will produce, written out in full so it
    /// never has to be guessed from the form.</summary>
    [ObservableProperty] private string? _plan;

    /// <summary>
    /// True when Plan holds a problem rather than a description of the files to be made.
    /// </summary>
    [ObservableProperty] private bool _planIsError;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SplitCommand))]
    private bool _isSplitting;

    [ObservableProperty] private UserMessage? _result;

    public async void OnNavigatedTo() => await Source.PrefillFromWorkspaceAsync();

    partial void OnModeChanged(SplitMode value) => UpdatePlan();

    partial void OnRangeSpecChanged(string value) => UpdatePlan();

    partial void OnEveryNChanged(int value) => UpdatePlan();

    [RelayCommand]
    private void DismissResult() => Result = null;

    [RelayCommand(CanExecute = nameof(CanSplit))]
    private async Task SplitAsync()
    {
        // The path is read once, so the whole split uses this file even if the source changes
        // during the await.
        string? sourcePath = Source.Path;
        if (sourcePath is null) return;

        if (!TryBuildDestinations(out IReadOnlyList<IReadOnlyList<int>> groups,
                out IReadOnlyList<string> destinations, out string? problem))
        {
            // A broken rule never reaches the document, and it is shown where it arose rather
            // than in the result area, which is reserved for what a split did.
            UpdatePlan(problem);
            return;
        }

        if (!Output.Validate(Array.Empty<string>())) return;

        // All existing files are confirmed in one prompt. Declining stops the split before
        // anything is written.
        int existing = destinations.Count(File.Exists);
        if (existing > 0 && !_dialogs.ConfirmOverwriteFiles(existing)) return;

        // This disables the command through NotifyCanExecuteChangedFor, so a second split cannot
        // start while this one runs.
        IsSplitting = true;
        Result = null;

        using (_status.BeginActivity(_loc.Format("Split_Status_Splitting", Source.Name)))
        {
            try
            {
                // Destinations and groups come from the same call, so index i of one always
                // matches index i of the other. ConfigureAwait(true) keeps the Result assignments
                // below on the UI thread.
                IReadOnlyList<SaveResult> saved = await _splitUseCase.SplitAsync(sourcePath, groups,
                    (index, _) => destinations[index], CancellationToken.None).ConfigureAwait(true);

                // A file that fails to save is reported in its SaveResult rather than thrown. For
                // example, 5 files with 1 failure gives the partial message with 4 and 1, plus
                // that file's error.
                int succeeded = saved.Count(r => r.Success);
                int failed = saved.Count - succeeded;

                Result = failed == 0
                    ? new UserMessage(MessageSeverity.Success,
                        _loc.Format("Split_Result_Success", succeeded),
                        FolderPath: Output.Path)
                    : new UserMessage(MessageSeverity.Warning,
                        _loc.Format("Split_Result_Partial", succeeded, failed),
                        _loc["Error_Operation_Text"],
                        string.Join(Environment.NewLine, saved.Where(r => !r.Success).Select(r => r.Error)),
                        FolderPath: Output.Path);
            }
            catch (Exception ex) { Result = _messages.OperationFailed("Split_Result_Failed", exception: ex); }
            finally { IsSplitting = false; }
        }
    }

    private bool CanSplit() => Source.HasSource && !IsSplitting;

    /// <summary>Says, in full, what the chosen rules and page count will actually produce, so
    /// the form is never the only account of it.</summary>
    private void UpdatePlan(string? problem = null)
    {
        // An empty page entry in the range modes clears the plan instead of showing an error. A
        // problem passed in is still shown even when the entry is empty.
        if (!Source.HasSource
            || (problem is null && (Mode is SplitMode.Ranges or SplitMode.ExtractPages)
                && string.IsNullOrWhiteSpace(RangeSpec)))
        {
            Plan = null;
            return;
        }

        // A problem passed in is shown as is, without regrouping.
        if (problem is null
            && TryBuildDestinations(out _, out IReadOnlyList<string> destinations, out problem))
        {
            IEnumerable<string> names = destinations.Take(PlanNamesShown).Select(Path.GetFileName)!;
            // With 5 destinations this lists the first 3 names and an ellipsis. With 3 or fewer it
            // lists them all.
            string sample = string.Join(", ", names) + (destinations.Count > PlanNamesShown ? "…" : "");
            Plan = _loc.Format("Split_Plan", destinations.Count, sample);
            PlanIsError = false;
        }
        else
        {
            Plan = problem;
            PlanIsError = true;
        }
    }

    /// <summary>Works the groups and destinations out from the chosen mode and its entries,
    /// without touching the document. <paramref name="problem"/> describes why not.</summary>
    private bool TryBuildDestinations(
        out IReadOnlyList<IReadOnlyList<int>> groups,
        out IReadOnlyList<string> destinations,
        out string? problem)
    {
        groups = Array.Empty<IReadOnlyList<int>>();
        destinations = Array.Empty<string>();
        problem = null;

        // A count below 1 is reported as a validation message before any grouping is attempted.
        if (Mode == SplitMode.EveryNPages && EveryN < 1)
        {
            problem = _loc["Validation_EveryN"];
            return false;
        }

        // Only page-spec errors become a message here; any other exception propagates.
        try { groups = BuildGroups(Mode, RangeSpec, EveryN, Source.PageCount); }
        catch (PageSpecException ex) { problem = _messages.DescribePageSpec(ex); return false; }

        // The output folder resolves to the source file's folder until the user picks one, so
        // this is the folder the result will name rather than somewhere it leaves unconfirmed.
        string folder = Output.HasPath ? Output.Path : Source.Folder ?? "";
        string baseName = Source.BaseName ?? "";
        destinations = groups.Select(group => Path.Combine(folder, SplitDocumentUseCase.FileNameFor(baseName, group))).ToList();
        return true;
    }

    /// <summary>The groups a document is to be split into, from the chosen mode and its
    /// entries. Each group becomes a file named after the pages it holds.</summary>
    public static IReadOnlyList<IReadOnlyList<int>> BuildGroups(
        SplitMode mode, string rangeSpec, int everyN, int totalPages)
        => mode switch
        {
            SplitMode.Ranges => PageSpecParser.ParseGroups(rangeSpec, totalPages),
            SplitMode.EveryNPages => SplitDocumentUseCase.GroupEveryNPages(totalPages, everyN),
            SplitMode.OddPages => [SplitDocumentUseCase.GroupOddPages(totalPages)],
            SplitMode.EvenPages => [SplitDocumentUseCase.GroupEvenPages(totalPages)],
            SplitMode.SinglePages => SplitDocumentUseCase.GroupSinglePages(totalPages),
            SplitMode.ExtractPages =>
            [
                PageSpecParser.ParseGroups(rangeSpec, totalPages)
                    .SelectMany(group => group).Distinct().OrderBy(p => p).ToList(),
            ],
            _ => throw new InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(SplitMode)),
        };
}
