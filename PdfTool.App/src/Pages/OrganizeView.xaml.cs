using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PdfTool.App.Pages;

/// <summary>
/// Dragging the selected pages to a new position: a ghost card follows the pointer, a marker shows
/// where they will land, and the drop hands that index to <see cref="OrganizeViewModel.MoveSelectedCommand"/>.
/// </summary>
public partial class OrganizeView : UserControl
{
    /// <summary>A private format, so only this list accepts a page drag and dropped files pass on to FileDrop.</summary>
    private const string PageDragFormat = "Plico.OrganizePages";
    private static readonly Size GhostSize = new(96, 128);

    private Point? _pressPoint;
    /// <summary>A selected page pressed without modifiers: it becomes the only selected page on
    /// release, unless the press turns into a drag of the whole selection.</summary>
    private ListBoxItem? _pressedSelected;
    private PageDragGhostAdorner? _ghost;
    private PageInsertionAdorner? _marker;

    public OrganizeView() => InitializeComponent();

    private void PageList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _pressedSelected = null;
        var item = ItemsControl.ContainerFromElement(PageList, (DependencyObject)e.OriginalSource) as ListBoxItem;
        _pressPoint = item is null ? null : e.GetPosition(PageList);
        if (item is { IsSelected: true } && Keyboard.Modifiers == ModifierKeys.None)
        {
            // Keeps the list from collapsing the selection to this page before a drag can start.
            _pressedSelected = item;
            item.Focus();
            e.Handled = true;
        }
    }

    private void PageList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_pressedSelected is { } item) PageList.SelectedItem = item.DataContext;
        _pressedSelected = null;
        _pressPoint = null;
    }

    private void PageList_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (_pressPoint is not { } start || e.LeftButton != MouseButtonState.Pressed
            || DataContext is not OrganizeViewModel viewModel) return;
        var moved = e.GetPosition(PageList) - start;
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

        _pressPoint = null;
        _pressedSelected = null;
        var pages = viewModel.Pages.Where(p => p.IsSelected).ToList();
        if (pages.Count == 0 || AdornerLayer.GetAdornerLayer(PageList) is not { } layer) return;

        _ghost = new PageDragGhostAdorner(PageList, pages[0].Thumbnail, pages.Count, GhostSize);
        _marker = new PageInsertionAdorner(PageList);
        layer.Add(_marker);
        layer.Add(_ghost);
        pages.ForEach(p => p.IsBeingMoved = true);
        try
        {
            DragDrop.DoDragDrop(PageList, new DataObject(PageDragFormat, pages.Count), DragDropEffects.Move);
        }
        finally
        {
            pages.ForEach(p => p.IsBeingMoved = false);
            layer.Remove(_ghost);
            layer.Remove(_marker);
            _ghost = null;
            _marker = null;
        }
    }

    private void PageList_DragOver(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(PageDragFormat)) return;
        var pointer = e.GetPosition(PageList);
        _ghost?.MoveTo(pointer);
        var (_, top, height) = InsertionAt(pointer);
        _marker?.Show(top, height);
        e.Effects = DragDropEffects.Move;
        e.Handled = true;
    }

    private void PageList_DragLeave(object sender, DragEventArgs e)
    {
        // Also raised when the pointer passes from one page to the next; only leaving the list hides.
        if (new Rect(PageList.RenderSize).Contains(e.GetPosition(PageList))) return;
        _ghost?.MoveTo(null);
        _marker?.Show(null);
    }

    private void PageList_Drop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(PageDragFormat)) return;
        var (index, _, _) = InsertionAt(e.GetPosition(PageList));
        if (DataContext is OrganizeViewModel { MoveSelectedCommand: var move } && move.CanExecute(index)) move.Execute(index);
        e.Handled = true;
    }

    /// <summary>
    /// The insertion index for a pointer over the list, in reading order: before the first page the
    /// pointer is above, or left of the middle of on that page's row; after the last page otherwise.
    /// The marker goes into the gap on that page's left, or on the last page's right.
    /// </summary>
    private (int Index, Point? Top, double Height) InsertionAt(Point pointer)
    {
        (Rect Bounds, double Gap)? last = null;
        for (var index = 0; index < PageList.Items.Count; index++)
        {
            if (PageList.ItemContainerGenerator.ContainerFromIndex(index) is not ListBoxItem item) continue;
            var bounds = item.TransformToAncestor(PageList).TransformBounds(new Rect(item.RenderSize));
            if (pointer.Y < bounds.Top || (pointer.Y < bounds.Bottom && pointer.X < bounds.Left + bounds.Width / 2))
                return (index, new Point(bounds.Left - item.Margin.Left, bounds.Top), bounds.Height);
            last = (bounds, item.Margin.Right);
        }
        return last is { } end
            ? (PageList.Items.Count, new Point(end.Bounds.Right + end.Gap, end.Bounds.Top), end.Bounds.Height)
            : (PageList.Items.Count, null, 0);
    }
}
