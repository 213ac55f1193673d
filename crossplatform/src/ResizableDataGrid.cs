/*
 * A Syncfusion grid for file explorer rows that installs a custom style and selection controller
 * and registers ascending comparers for name, date, size and sync-state sorting. It fits the four
 * column widths to the grid width each time a size is allocated, but only until the user drags a
 * column. The ColumnResizing handler sets _columnIsResized, and OnSizeAllocated checks it before
 * calling ManageWidth. ManageWidth takes base widths from DiagnosticsState.sampleBuckets when that
 * is set, otherwise from defaults for each platform, and then gives any spare room to the name
 * column.
 */
using System.Runtime.CompilerServices;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data;
using syrinex.ui;
using syrinex.ui.helper;
using syrinex.platform;

class ResizableDataGrid : SfDataGrid
{
    /// <summary>
    /// Set once and never cleared, so after a user drag the grid keeps the user's widths for the
    /// rest of its life.
    /// </summary>
    private bool _columnIsResized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ResizableDataGrid()
    {
        this.GridStyle = new CustomDataGridStyle();

        this.SelectionController = new CustomGridSelectionController(this);

        // Each SortComparer links a column property to a custom comparer, and the grid uses it in
        // place of default sorting.
        SortComparers.Add(new SortComparer { PropertyName = Module.t<string>(-214763547), 
            Comparer = new FileExplorerNameComparer(ListSortDirection.Ascending) });
        SortComparers.Add(new SortComparer { PropertyName = Module.u<string>(-1768741160),
            Comparer = new FileExplorerDateComparer(ListSortDirection.Ascending) });

        SortComparers.Add(new SortComparer
        {
            PropertyName = Module.r<string>(-1608627426),
            Comparer = new FileExplorerSizeComparer(ListSortDirection.Ascending)
        });

        SortComparers.Add(new SortComparer
        {
            PropertyName = Module.v<string>(1515208065),
            Comparer = new FileExplorerSyncStateComparer(ListSortDirection.Ascending)
        });


        // Subscribed in the constructor so that a drag is seen before any later size allocation.
        this.ColumnResizing += GridColumnResizing;

    }
    
    
    private void GridColumnResizing(object sender, GridResizingEventArgs e)
    {
        // Any drag that reaches the Progressing state stops automatic width fitting.
        if (e.ResizingState == ProgressStates.Progressing)
        {
            _columnIsResized = true;
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        if(!_columnIsResized)
            ManageWidth((double)(width - 1));
        base.OnSizeAllocated(width, height);
    }

    private void ManageWidth(double width)
    {
        // The code assumes the columns run in the order name, date, size, sync state. With any
        // other count the widths are left untouched.
        if (Columns.Count != 4)
            return;

        var columnName = Columns[0];
        var columnDate = Columns[1];
        var columnSize = Columns[2];
        var columnSyncState = Columns[3];
        
        
        double columnNameWidth;
        double columnDateWidth;
        double columnSizeWidth;
        double columnSyncStateWidth;
        
        // When set, the entries at indices 0 to 3 replace the platform defaults for the four
        // columns in order.
        var width4Columns = DiagnosticsState.sampleBuckets;
        if (width4Columns != null)
        {
            columnNameWidth = width4Columns[0];
            columnDateWidth = width4Columns[1];
            columnSizeWidth= width4Columns[2];
            columnSyncStateWidth= width4Columns[3];
        }
        else
        {
            // Android and iOS get narrow defaults. Any other platform gets 170, 150, 100 and 120.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
            {
                columnNameWidth = 100;
                columnDateWidth = 100;
                columnSizeWidth = 50;
                columnSyncStateWidth = 50;
            }
            else if(PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
            {
                columnNameWidth = 100;
                columnDateWidth = 100;
                columnSizeWidth = 55;
                columnSyncStateWidth = 55;
            }
            else
            {
                columnNameWidth = 170;
                columnDateWidth = 150;
                columnSizeWidth = 100;
                columnSyncStateWidth = 120;
            }
        }
            

        // Worked example: the desktop defaults sum to 540, so at width 800 the name column becomes
        // 800 - 370 = 430. When the width is no larger than the sum, the base widths are kept
        // unchanged.
        if (columnNameWidth + columnDateWidth + columnSizeWidth + columnSyncStateWidth < width)
        {
            columnNameWidth = width - (columnDateWidth + columnSizeWidth + columnSyncStateWidth);
        }

        columnName.Width = columnNameWidth;
        columnDate.Width = columnDateWidth;
        columnSize.Width = columnSizeWidth;
        columnSyncState.Width = columnSyncStateWidth;
    }
    
}
