/*
 * Holds an editable PDF as an ordered list of page entries, where each entry points at a parsed
 * source document and one of its original pages. Edits to that list never touch the source PDFs.
 * Every page edit first pushes a copy of the current list onto the undo stack and then marks the
 * document dirty. Undo and Redo swap whole list copies between the two stacks. SaveAsync builds a
 * new PdfSharp document from the entries, checks the written file's page count, and only then
 * moves it onto the destination.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Documents;

namespace PdfTool.PdfEngine;

public sealed class PdfDocument : IPdfDocument, IAsyncDisposable
{
    /// <summary>
    /// The working page order. Each entry carries its source, original page index, native and
    /// stored rotation, and optional crop. Entries are replaced with `with` copies rather than
    /// changed in place, so the lists already on the undo and redo stacks keep their old values.
    /// </summary>
    private readonly List<PageEntry> _pages;
    /// <summary>
    /// The document this instance was opened from. IsEncrypted and the default metadata are read
    /// from it, even after pages from other documents are inserted.
    /// </summary>
    private readonly PdfSourceDocument _primarySource;

    private bool _hasUnsavedChanges;
    /// <summary>
    /// Each element is a full copy of the page list taken before an edit. Metadata changes are not
    /// recorded here.
    /// </summary>
    private readonly Stack<List<PageEntry>> _undoStack = new();
    private readonly Stack<List<PageEntry>> _redoStack = new();

    internal PdfDocument(DocumentId id, string sourcePath, PdfSourceDocument primarySource, List<PageEntry> pages)
    {
        Id = id;
        SourcePath = sourcePath;
        _primarySource = primarySource;
        _pages = pages;
    }

    public DocumentId Id { get; }

    public string SourcePath { get; }

    public int PageCount => _pages.Count;

    /// <summary>
    /// Reflects only the primary source, not the sources of any inserted pages.
    /// </summary>
    public bool IsEncrypted => _primarySource.SharpDocument.SecuritySettings.IsEncrypted;

    public bool HasUnsavedChanges => _hasUnsavedChanges;

    public bool CanUndo => _undoStack.Count > 0;

    public bool CanRedo => _redoStack.Count > 0;

    /// <summary>
    /// Computes the size from the crop rectangle when one is set, for example Left 50, Right 300,
    /// Bottom 100, Top 700 gives 250 by 600 points. Otherwise it uses the source page's size. Width
    /// and height are not swapped for rotation. A new list is built on every read.
    /// </summary>
    public IReadOnlyList<PdfPageInfo> Pages => _pages
        .Select((entry, index) =>
        {
            var crop = entry.Crop;
            if (crop is not null)
            {
                return new PdfPageInfo(index, crop.Region.Right - crop.Region.Left, crop.Region.Top - crop.Region.Bottom, entry.Rotation);
            }

            var page = entry.Source.SharpDocument.Pages[entry.OriginalPageIndex];
            return new PdfPageInfo(index, page.Width.Point, page.Height.Point, entry.Rotation);
        })
        .ToList();

    internal PageEntry GetPageEntry(int pageIndex) => _pages[pageIndex];

    public Task ReorderPagesAsync(IReadOnlyList<int> newPageOrder, CancellationToken ct)
    {
        // The three checks together require a permutation of 0..Count-1. For 3 pages, [2,0,1]
        // passes, while [0,0,1] fails the Distinct check and [0,1,3] fails the range check.
        // Validation runs before the snapshot, so a rejected order leaves the undo history
        // unchanged.
        if (newPageOrder.Count != _pages.Count
            || newPageOrder.Any(originalIndex => originalIndex < 0 || originalIndex >= _pages.Count)
            || newPageOrder.Distinct().Count() != _pages.Count)
        {
            throw new ArgumentException("The new page order must reference every existing page exactly once.", nameof(newPageOrder));
        }

        PushUndoSnapshot();
        // New position i takes the entry that was at newPageOrder[i]. With pages A B C and order
        // [2,0,1], the result is C A B. The Select is materialized before Clear because it reads
        // from _pages.
        var reordered = newPageOrder.Select(originalIndex => _pages[originalIndex]).ToList();
        _pages.Clear();
        _pages.AddRange(reordered);
        MarkDirty();
        return Task.CompletedTask;
    }

    public Task RotatePagesAsync(IReadOnlyList<int> pageIndexes, RotationDegrees degrees, CancellationToken ct)
    {
        PushUndoSnapshot();
        foreach (var index in pageIndexes)
        {
            var entry = _pages[index];
            // The stored rotation accumulates. For example, 270 plus 180 gives 450 % 360 = 90.
            _pages[index] = entry with { Rotation = Combine(entry.Rotation, degrees) };
        }
        MarkDirty();
        return Task.CompletedTask;
    }

    public Task DeletePagesAsync(IReadOnlyList<int> pageIndexes, CancellationToken ct)
    {
        PushUndoSnapshot();
        // Removing from the highest index down keeps the lower indexes valid. For example, when
        // deleting [1,3], removing index 1 first would shift the page at 3 to index 2.
        foreach (var index in pageIndexes.OrderDescending())
        {
            _pages.RemoveAt(index);
        }
        MarkDirty();
        return Task.CompletedTask;
    }

    public Task DuplicatePagesAsync(IReadOnlyList<int> pageIndexes, CancellationToken ct)
    {
        PushUndoSnapshot();
        // Working from the highest index down leaves the lower indexes unchanged. With A B C and
        // [0,2], index 2 gives A B C C and then index 0 gives A A B C C. Each copy is the same
        // entry placed right after its original.
        foreach (var index in pageIndexes.OrderDescending())
        {
            _pages.Insert(index + 1, _pages[index]);
        }
        MarkDirty();
        return Task.CompletedTask;
    }

    public Task CropPagesAsync(IReadOnlyList<int> pageIndexes, CropRegion region, PageBoxKind boxKind, CancellationToken ct)
    {
        PushUndoSnapshot();
        foreach (var index in pageIndexes)
        {
            // Replaces any earlier crop on the page. Only one box kind is held per entry at a
            // time.
            _pages[index] = _pages[index] with { Crop = new PageCropOverride(region, boxKind) };
        }
        MarkDirty();
        return Task.CompletedTask;
    }

    public DocumentMetadata GetMetadata()
    {
        // Once set, the override is returned as is and the source Info is no longer consulted.
        if (_metadataOverride is not null)
        {
            return _metadataOverride;
        }

        var info = _primarySource.SharpDocument.Info;
        return new DocumentMetadata(
            NullIfEmpty(info.Title),
            NullIfEmpty(info.Author),
            NullIfEmpty(info.Subject),
            NullIfEmpty(info.Keywords),
            NullIfEmpty(info.Creator),
            NullIfEmpty(info.Producer));
    }

    public Task SetMetadataAsync(DocumentMetadata metadata, CancellationToken ct)
    {
        // Only affects what GetMetadata returns and what SaveCore writes. The source document's
        // Info is left as it was.
        _metadataOverride = metadata;
        MarkDirty();
        return Task.CompletedTask;
    }

    private DocumentMetadata? _metadataOverride;

    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrEmpty(value) ? null : value;

    public Task InsertPagesAsync(int atIndex, IPdfDocument source, IReadOnlyList<int> sourcePageIndexes, CancellationToken ct)
    {
        if (source is not PdfDocument typedSource)
        {
            throw new NotSupportedException("InsertPagesAsync only supports documents opened through PdfDocumentFactory.");
        }

        PushUndoSnapshot();
        // The inserted entries keep pointing at the other document's source, so saving and
        // rendering still read from that document's parsed pages and bytes. They appear at atIndex
        // in the order given.
        var inserted = sourcePageIndexes.Select(typedSource.GetPageEntry).ToList();
        _pages.InsertRange(atIndex, inserted);
        MarkDirty();
        return Task.CompletedTask;
    }

    public void Undo()
    {
        if (!CanUndo)
        {
            return;
        }

        // The current list goes to the redo stack before the older copy replaces it, so Redo can
        // return to this state. The document stays dirty even when undoing back to the last saved
        // state.
        _redoStack.Push(_pages.ToList());
        var previous = _undoStack.Pop();
        _pages.Clear();
        _pages.AddRange(previous);
        _hasUnsavedChanges = true;
    }

    public void Redo()
    {
        if (!CanRedo)
        {
            return;
        }

        _undoStack.Push(_pages.ToList());
        var next = _redoStack.Pop();
        _pages.Clear();
        _pages.AddRange(next);
        _hasUnsavedChanges = true;
    }

    public async Task<SaveResult> SaveAsync(SaveOptions options, CancellationToken ct)
    {
        // The token is only passed to Task.Run, so it can stop the save before it starts but not
        // once SaveCore is running.
        return await Task.Run(() => SaveCore(options), ct);
    }

    private SaveResult SaveCore(SaveOptions options)
    {
        // The temporary file sits in the destination's own directory, with a dot prefix and a
        // random GUID. The final Move or Replace therefore stays within one directory, and
        // concurrent saves do not collide.
        var tempPath = Path.Combine(
            Path.GetDirectoryName(Path.GetFullPath(options.DestinationPath)) ?? ".",
            $".{Path.GetFileName(options.DestinationPath)}.{Guid.NewGuid():N}.plico-tmp");

        try
        {
            using (var output = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var entry in _pages)
                {
                    // AddPage copies the source page into the new output. Rotate then takes the
                    // stored rotation, which replaces whatever /Rotate the source page had.
                    var imported = output.AddPage(entry.Source.SharpDocument.Pages[entry.OriginalPageIndex]);
                    imported.Rotate = (int)entry.Rotation;

                    if (entry.Crop is { } crop)
                    {
                        ApplyCropOverride(imported, crop);
                    }
                }

                ApplyMetadata(output, GetMetadata());
                output.Save(tempPath);
            }

            // Re-opens the written file and compares its page count with the entry count. A
            // mismatch or an unreadable file discards the temporary file and leaves the
            // destination untouched.
            if (!ValidateSavedFile(tempPath, _pages.Count))
            {
                File.Delete(tempPath);
                return new SaveResult(false, "The saved file failed post-save validation.");
            }

            // An existing destination is swapped by File.Replace only when Overwrite is set;
            // otherwise the save is refused. A new destination is simply moved into place.
            if (File.Exists(options.DestinationPath))
            {
                if (!options.Overwrite)
                {
                    File.Delete(tempPath);
                    return new SaveResult(false, "Destination already exists and Overwrite was not requested.");
                }

                File.Replace(tempPath, options.DestinationPath, null);
            }
            else
            {
                File.Move(tempPath, options.DestinationPath);
            }

            // The dirty flag is cleared only on this success path. Every failure return keeps it
            // set.
            _hasUnsavedChanges = false;
            return new SaveResult(true, null);
        }
        catch (Exception ex)
        {
            // Any exception, from building, writing, validating or moving, removes the temporary
            // file and is reported as a failed SaveResult rather than thrown.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            return new SaveResult(false, ex.Message);
        }
    }

    private static void ApplyCropOverride(PdfPage page, PageCropOverride crop)
    {
        // PdfSharp takes the rectangle as its lower-left corner (Left, Bottom) and upper-right
        // corner (Right, Top), in PDF points.
        var rect = new PdfSharp.Pdf.PdfRectangle(
            new XPoint(crop.Region.Left, crop.Region.Bottom),
            new XPoint(crop.Region.Right, crop.Region.Top));

        // Sets only the box named by BoxKind. Any other value leaves the page's boxes as imported.
        switch (crop.BoxKind)
        {
            case PageBoxKind.MediaBox:
                page.MediaBox = rect;
                break;
            case PageBoxKind.CropBox:
                page.CropBox = rect;
                break;
            case PageBoxKind.BleedBox:
                page.BleedBox = rect;
                break;
            case PageBoxKind.TrimBox:
                page.TrimBox = rect;
                break;
        }
    }

    private static void ApplyMetadata(PdfSharp.Pdf.PdfDocument output, DocumentMetadata metadata)
    {
        // Null fields become empty strings. Creator alone falls back to
        // DocumentProvenance.Creator. Only these five Info fields are written here.
        output.Info.Title = metadata.Title ?? "";
        output.Info.Author = metadata.Author ?? "";
        output.Info.Subject = metadata.Subject ?? "";
        output.Info.Keywords = metadata.Keywords ?? "";
        output.Info.Creator = metadata.Creator ?? DocumentProvenance.Creator;
    }

    private static bool ValidateSavedFile(string path, int expectedPageCount)
    {
        try
        {
            using var verification = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            return verification.PageCount == expectedPageCount;
        }
        catch
        {
            return false;
        }
    }

    private void PushUndoSnapshot()
    {
        _undoStack.Push(_pages.ToList());
        // A new edit discards the redo history, so Redo cannot return to a branch that was edited
        // away.
        _redoStack.Clear();
    }

    private void MarkDirty() => _hasUnsavedChanges = true;

    private static RotationDegrees Combine(RotationDegrees current, RotationDegrees delta) =>
        (RotationDegrees)(((int)current + (int)delta) % 360);

    /// <summary>
    /// Holds nothing that needs releasing, so it completes at once.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
