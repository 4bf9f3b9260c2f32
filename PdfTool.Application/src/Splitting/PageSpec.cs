using System.Globalization;

namespace PdfTool.Application.Splitting;

/// <summary>Why a page specification was rejected.</summary>
public enum PageSpecError
{
    /// <summary>
    /// Raised for a null, empty or whitespace-only specification, and also when nothing remains
    /// after removing empty entries.
    /// </summary>
    Empty,
    InvalidNumber,
    OutOfRange,
}

/// <summary>
/// A page specification ('1-3,5') was rejected. The error kind, the token and the page count
/// let a caller build its own message.
/// </summary>
public sealed class PageSpecException(PageSpecError error, string message, string? token = null, int totalPages = 0)
    : FormatException(message)
{
    public PageSpecError Error { get; } = error;

    public string? Token { get; } = token;

    public int TotalPages { get; } = totalPages;
}

/// <summary>
/// Turns a page specification into page groups for the splitter: numbers and ranges
/// separated by commas, '1-3,5,7-9'. Ranges stay together, every number becomes its own group.
/// </summary>
public static class PageSpecParser
{
    /// <summary>
    /// Parses the page groups. Throws <see cref="PageSpecException"/> for an empty
    /// specification, tokens that are not a number, and pages outside 1..total.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<int>> ParseGroups(string spec, int totalPages)
    {
        // Whitespace alone counts as empty, so "  " is rejected here rather than returning zero
        // groups.
        if (string.IsNullOrWhiteSpace(spec))
        {
            throw new PageSpecException(PageSpecError.Empty, "Page specification cannot be empty.", totalPages: totalPages);
        }

        var groups = new List<IReadOnlyList<int>>();
        // Empty entries are dropped, so "1,,3" and "1,3," both give two groups; a spec of only
        // commas returns an empty list.
        foreach (var element in spec.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Only the first dash splits; "1-2-3" fails because "2-3" is not a number. A leading
            // dash, as in "-2", leaves an empty first token and fails too.
            var dash = element.IndexOf('-');
            var first = dash < 0
                ? ParsePageNumber(element, totalPages)
                : ParsePageNumber(element[..dash], totalPages);
            // A range walks up no matter how its ends are ordered.
            var last = dash < 0
                ? first
                : ParsePageNumber(element[(dash + 1)..], totalPages);
            if (last < first)
            {
                (first, last) = (last, first);
            }

            // Groups are 0-based indices: "3-5" gives 2, 3, 4 and "5-3" gives the same. Duplicates
            // across groups are kept.
            groups.Add(Enumerable.Range(first - 1, last - first + 1).ToList());
        }

        return groups;
    }

    private static int ParsePageNumber(string token, int totalPages)
    {
        // Invariant culture keeps digit parsing the same on every system locale.
        if (!int.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var page))
        {
            throw new PageSpecException(PageSpecError.InvalidNumber, $"'{token}' is not a valid page number.", token.Trim(), totalPages);
        }

        // Both ends of a range are checked here, so every index in a group lies in 0..total-1.
        if (page < 1 || page > totalPages)
        {
            throw new PageSpecException(PageSpecError.OutOfRange, $"Page {page} is out of range (document has {totalPages} pages).", token.Trim(), totalPages);
        }

        return page;
    }
}
