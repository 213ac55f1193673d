/*
 * Four comparers sort file-explorer rows by name, modification date, size or sync state, and each
 * takes its sort direction at construction. All four use the same scheme: folders rank before
 * files, then the chosen key decides, and ties fall back to a case-sensitive name comparison. That
 * name comparison uses the UI culture read from PlatformSupport when the comparer is built.
 * Descending order negates the whole result, so the folder-first rule also flips and files come
 * before folders. Both arguments are cast to FileExplorerObject, so passing any other object type
 * throws InvalidCastException.
 */
using System.Collections.Generic;
using Syncfusion.Data;
using syrinex.platform;

namespace syrinex.ui.helper
{
    class FileExplorerNameComparer : IComparer<object>
    {
        ListSortDirection sortDirection;
        System.Globalization.CultureInfo CultureInfo;
        public FileExplorerNameComparer(ListSortDirection sortorder)
        {
            this.sortDirection = sortorder;
            // The culture is captured once here, so a later change to PlatformSupport.UiCulture
            // does not affect a comparer that already exists.
            CultureInfo = PlatformSupport.UiCulture;
        }
        public int Compare(object x, object y)
        {

            FileExplorerObject file1 = (FileExplorerObject)x;
            FileExplorerObject file2 = (FileExplorerObject)y;
            int compareresult = 0;
            // The folder/file split is checked first: in ascending order a folder against a file
            // gives -1, and in descending order that becomes +1, so the file sorts first.
            if (file1.IsFolder && !file2.IsFolder)
                compareresult = -1;
            else if (!file1.IsFolder && file2.IsFolder)
                compareresult = +1;
            else
            {
                // ignoreCase is false, so "a.txt" and "A.txt" do not compare equal; the captured
                // culture's rules decide which of them comes first.
                compareresult = string.Compare(file1.Name, file2.Name, false, CultureInfo);
            }
            return (sortDirection == ListSortDirection.Descending) ? -compareresult : compareresult;
        }
    }

    class FileExplorerDateComparer : IComparer<object>
    {
        ListSortDirection sortDirection;
        System.Globalization.CultureInfo CultureInfo;
        public FileExplorerDateComparer(ListSortDirection sortorder)
        {
            this.sortDirection = sortorder;
            CultureInfo = PlatformSupport.UiCulture;
        }
        public int Compare(object x, object y)
        {

            FileExplorerObject file1 = (FileExplorerObject)x;
            FileExplorerObject file2 = (FileExplorerObject)y;
            int compareresult = 0;
            if (file1.IsFolder && !file2.IsFolder)
                compareresult = -1;
            else if (!file1.IsFolder && file2.IsFolder)
                compareresult = +1;
            else if(file1.DateModification < file2.DateModification)
                compareresult = -1;
            else if(file1.DateModification > file2.DateModification)
                compareresult = +1;
            else
                compareresult = string.Compare(file1.Name, file2.Name, false, CultureInfo);

            // The negation is applied after every tie-break, so in descending order two entries
            // with equal dates also come out in reverse name order.
            return (sortDirection == ListSortDirection.Descending) ? -compareresult : compareresult;
        }
    }

    class FileExplorerSizeComparer : IComparer<object>
    {
        ListSortDirection sortDirection;
        System.Globalization.CultureInfo CultureInfo;
        public FileExplorerSizeComparer(ListSortDirection sortorder)
        {
            this.sortDirection = sortorder;
            CultureInfo = PlatformSupport.UiCulture;
        }
        public int Compare(object x, object y)
        {

            FileExplorerObject file1 = (FileExplorerObject)x;
            FileExplorerObject file2 = (FileExplorerObject)y;
            int compareresult = 0;
            // Sizes are compared only between two folders or between two files; when sizes are
            // equal, for example two 0-byte files, the name decides.
            if (file1.IsFolder && !file2.IsFolder)
                compareresult = -1;
            else if (!file1.IsFolder && file2.IsFolder)
                compareresult = +1;
            else if (file1.Size < file2.Size)
                compareresult = -1;
            else if (file1.Size > file2.Size)
                compareresult = +1;
            else
                compareresult = string.Compare(file1.Name, file2.Name, false, CultureInfo);

            return (sortDirection == ListSortDirection.Descending) ? -compareresult : compareresult;
        }
    }


    class FileExplorerSyncStateComparer : IComparer<object>
    {
        ListSortDirection sortDirection;
        System.Globalization.CultureInfo CultureInfo;
        public FileExplorerSyncStateComparer(ListSortDirection sortorder)
        {
            this.sortDirection = sortorder;
            CultureInfo = PlatformSupport.UiCulture;
        }
        public int Compare(object x, object y)
        {

            FileExplorerObject file1 = (FileExplorerObject)x;
            FileExplorerObject file2 = (FileExplorerObject)y;
            int compareresult = 0;
            // SyncState is ordered by its underlying integer value, so the numbers declared in the
            // enum, not the member names, set the ascending order.
            if (file1.IsFolder && !file2.IsFolder)
                compareresult = -1;
            else if (!file1.IsFolder && file2.IsFolder)
                compareresult = +1;
            else if ((int)file1.SyncState < (int)file2.SyncState)
                compareresult = -1;
            else if ((int)file1.SyncState > (int)file2.SyncState)
                compareresult = +1;
            else
                compareresult = string.Compare(file1.Name, file2.Name, false, CultureInfo);

            return (sortDirection == ListSortDirection.Descending) ? -compareresult : compareresult;
        }
    }
}
