// Stand-in for the Syncfusion data grid for Xamarin.Forms (assemblies Syncfusion.SfDataGrid.XForms and Syncfusion.Data),
// which is licensed and not served. A working grid over Xamarin.Forms with only the members the program calls: columns,
// ItemsSource, selection kept on the record, rows ordered by SortColumnDescriptions (through SortComparers, else by the
// column's property; Descending reverses the comparer), GridTapped/GridDoubleTapped/GridLoaded/ColumnResizing, style.
// It draws nothing: Rows is what it would show (row index = position + 1, row 0 is the header), and Tap, DoubleTap and
// ResizeColumn play what the platform renderer reports from the user's touch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.Data
{
    public enum ListSortDirection { Ascending, Descending }

    public class SortComparer
    {
        public string PropertyName { get; set; }
        public IComparer<object> Comparer { get; set; }
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    using Syncfusion.Data;

    public enum SelectionMode { None, Single }
    public enum SelectionUnit { Row }
    public enum NavigationMode { Row, Cell }
    public enum ColumnSizer { None }
    public enum GridLinesVisibility { None, Horizontal, Vertical, Both }
    public enum ProgressStates { Started, Progressing, Completed }

    public class GridColumn
    {
        public string MappingName { get; set; }
        public double Width { get; set; } = double.NaN;
    }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate CellTemplate { get; set; }
    }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GridTappedEventsArgs : EventArgs
    {
        public GridTappedEventsArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
    }

    public class GridDoubleTappedEventsArgs : EventArgs
    {
        public GridDoubleTappedEventsArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
    }

    public class GridLoadedEventArgs : EventArgs { }

    public class GridResizingEventArgs : EventArgs
    {
        public GridResizingEventArgs(ProgressStates state) { ResizingState = state; }
        public ProgressStates ResizingState { get; }
    }

    /// <summary>Colours and images the renderer would paint with.</summary>
    public class DataGridStyle
    {
        public virtual GridLinesVisibility GetGridLinesVisibility() => GridLinesVisibility.Horizontal;
        public virtual Color GetHeaderBackgroundColor() => Color.White;
        public virtual Color GetRecordBackgroundColor() => Color.White;
        public virtual Color GetSelectionBackgroundColor() => Color.LightGray;
        public virtual Color GetSelectionForegroundColor() => Color.Black;
        public virtual ImageSource GetHeaderSortIndicatorDown() => null;
        public virtual ImageSource GetHeaderSortIndicatorUp() => null;
    }

    /// <summary>Told of every selection change; the base would have the renderer repaint the selected row.</summary>
    public class GridSelectionController
    {
        public GridSelectionController(SfDataGrid dataGrid) { }
        protected virtual void OnSelectionChanged(string name, bool selected, bool raiseEvent) { }
        internal void Notify(string name, bool selected) => OnSelectionChanged(name, selected, true);
    }

    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(object), typeof(SfDataGrid), null, propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o, n));

        private List<object> _rows = new List<object>();
        private object _selected;
        private bool _loaded;

        public SfDataGrid()
        {
            SelectionController = new GridSelectionController(this);
            SortColumnDescriptions.CollectionChanged += (s, e) => Refresh();
            SortComparers.CollectionChanged += (s, e) => Refresh();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public ObservableCollection<SortColumnDescription> SortColumnDescriptions { get; } = new ObservableCollection<SortColumnDescription>();
        public ObservableCollection<SortComparer> SortComparers { get; } = new ObservableCollection<SortComparer>();
        public GridSelectionController SelectionController { get; set; }
        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();
        public ColumnSizer ColumnSizer { get; set; }
        public SelectionUnit SelectionUnit { get; set; }
        public NavigationMode NavigationMode { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public bool AllowSorting { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowResizingColumn { get; set; }

        public event EventHandler<GridTappedEventsArgs> GridTapped;
        public event EventHandler<GridDoubleTappedEventsArgs> GridDoubleTapped;
        public event EventHandler<GridLoadedEventArgs> GridLoaded;
        public event EventHandler<GridResizingEventArgs> ColumnResizing;

        /// <summary>The records in the order shown.</summary>
        public IReadOnlyList<object> Rows => _rows;

        public object SelectedItem
        {
            get => _selected;
            set => Select(value != null && _rows.Contains(value) ? value : null);
        }

        /// <summary>The selected row: 1 for the first record (row 0 is the header), -1 for none.</summary>
        public int SelectedIndex
        {
            get => _selected == null ? -1 : _rows.IndexOf(_selected) + 1;
            set => Select(RowData(value));
        }

        public void ClearSelection() => Select(null);

        /// <summary>Nothing is drawn, so there is nothing to scroll.</summary>
        public void ScrollToRowIndex(int rowIndex, bool canAnimate, ScrollToPosition position) { }

        /// <summary>A tap: on the header it sorts by that column (ascending, then descending), on a record it selects
        /// the row unless SelectionMode is None, then raises GridTapped.</summary>
        public void Tap(int rowIndex, int columnIndex = 0)
        {
            if (rowIndex == 0)
            {
                SortBy(columnIndex);
                return;
            }
            var data = RowData(rowIndex);
            if (data != null && SelectionMode != SelectionMode.None)
                Select(data);
            GridTapped?.Invoke(this, new GridTappedEventsArgs(data));
        }

        /// <summary>A double tap on a record: selects it as a tap does, then raises GridDoubleTapped.</summary>
        public void DoubleTap(int rowIndex)
        {
            var data = RowData(rowIndex);
            if (data != null && SelectionMode != SelectionMode.None)
                Select(data);
            GridDoubleTapped?.Invoke(this, new GridDoubleTappedEventsArgs(data));
        }

        /// <summary>A drag of a column's edge, where AllowResizingColumn: ColumnResizing reports Started, Progressing
        /// (the width set) and Completed.</summary>
        public void ResizeColumn(int columnIndex, double width)
        {
            if (!AllowResizingColumn)
                return;
            ColumnResizing?.Invoke(this, new GridResizingEventArgs(ProgressStates.Started));
            Columns[columnIndex].Width = width;
            ColumnResizing?.Invoke(this, new GridResizingEventArgs(ProgressStates.Progressing));
            ColumnResizing?.Invoke(this, new GridResizingEventArgs(ProgressStates.Completed));
        }

        /// <summary>The grid counts as loaded at its first layout.</summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (_loaded || width <= 0)
                return;
            _loaded = true;
            GridLoaded?.Invoke(this, new GridLoadedEventArgs());
        }

        private object RowData(int rowIndex) => rowIndex >= 1 && rowIndex <= _rows.Count ? _rows[rowIndex - 1] : null;

        private void Select(object item)
        {
            if (Equals(item, _selected))
                return;
            _selected = item;
            SelectionController?.Notify(nameof(SelectedItem), item != null);
        }

        private void SortBy(int columnIndex)
        {
            if (!AllowSorting || columnIndex < 0 || columnIndex >= Columns.Count)
                return;
            var name = Columns[columnIndex].MappingName;
            var current = SortColumnDescriptions.FirstOrDefault(d => d.ColumnName == name);
            var direction = current != null && current.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortColumnDescriptions.Clear();
            SortColumnDescriptions.Add(new SortColumnDescription { ColumnName = name, SortDirection = direction });
        }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldList)
                oldList.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newList)
                newList.CollectionChanged += OnCollectionChanged;
            Refresh();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        private void Refresh()
        {
            var keys = SortColumnDescriptions.Select(d => (compare: ComparerFor(d.ColumnName),
                sign: d.SortDirection == ListSortDirection.Descending ? -1 : 1)).ToList();
            var order = Comparer<object>.Create((a, b) =>
            {
                foreach (var (compare, sign) in keys)
                {
                    int c = compare.Compare(a, b);
                    if (c != 0)
                        return c < 0 ? -sign : sign;
                }
                return 0;
            });
            // OrderBy is stable: rows that compare equal keep the collection's order.
            _rows = (ItemsSource as IEnumerable)?.Cast<object>().OrderBy(x => x, order).ToList() ?? new List<object>();
            if (_selected != null && !_rows.Contains(_selected))
                Select(null);
        }

        private IComparer<object> ComparerFor(string column)
        {
            var custom = SortComparers.FirstOrDefault(s => s.PropertyName == column)?.Comparer;
            return custom ?? Comparer<object>.Create((a, b) => CompareValues(Value(a, column), Value(b, column)));
        }

        private static object Value(object item, string property) => item?.GetType().GetProperty(property)?.GetValue(item);

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable comparable && a.GetType() == b.GetType())
                return comparable.CompareTo(b);
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
