using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using PdfTool.App.Services;
using PdfTool.Application.Splitting;

namespace PdfTool.App.Pages;

/// <summary>
/// How a page picks its PDF pages: <b>every page</b> or a range spec ("5", "1, 3", "2-5, 8"). A spec
/// is parsed up front so a malformed range or a number past the page count is reported before
/// processing, not part-way through it.
/// </summary>
public sealed partial class PageSelection : ObservableObject
{
    private readonly UserMessages _messages;

    public PageSelection(UserMessages messages)
    {
        _messages = messages;
        // Spec starts non-null, which the NotNull promise and Spec! rely on.
        AllPages = true;
        Spec = "";
    }

    [ObservableProperty] private bool _allPages;
    [ObservableProperty, NotNull] private string? _spec;
    [ObservableProperty] private string? _error;

    /// <summary>
    /// Resolves the selection into the pages it names, clearing the stale error first. <c>null</c>
    /// means "process every page".
    /// </summary>
    public bool TryResolve(int pageCount, out IReadOnlyList<int>? pageIndexes)
    {
        pageIndexes = null;
        Error = null;

        // With every page selected the spec is not parsed at all, even if it holds text.
        if (AllPages) return true;

        try
        {
            // Groups are merged, deduplicated and sorted, so "3, 1-3" yields 1, 2, 3.
            pageIndexes = PageSpecParser.ParseGroups(Spec!, pageCount)
                .SelectMany(g => g)
                .Distinct()
                .Order()
                .ToList();
            return true;
        }
        catch (PageSpecException e)
        {
            Error = _messages.DescribePageSpec(e);
            return false;
        }
    }

    partial void OnAllPagesChanged(bool value) => Error = null;

    partial void OnSpecChanged(string? value) => Error = null;
}
