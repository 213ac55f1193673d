/*
 * Holds the file explorer's rows as an observable list and formats byte counts for display.
 * ReplaceItems clears and refills the list under a lock, then raises one Reset notification in
 * place of a notification for each row. LoadFolderItems takes the file index and other services
 * from AppServices and asks a FolderLoader for the listing. It returns the folder's own rows
 * followed by its parent's rows, in a form that can be passed to ReplaceItems. UpdateSyncProgress
 * changes one row in place and relies on that row's own change notification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using syrinex.ui.helper;

internal class ObservableFileExplorerCollection : ObservableCollection<FileExplorerObject>
{
    /// <summary>
    /// Held only while ReplaceItems clears and refills the list.
    /// </summary>
    readonly object _lockObject;

    public ObservableFileExplorerCollection()
    {
        _lockObject = new object();
    }

    public void ReplaceItems(IEnumerable<FileExplorerObject> files)
    {
        lock (_lockObject)
        {
            // Writing to the protected Items list bypasses the change events of Clear and Add, so
            // bound views hear nothing until the Reset below.
            Items.Clear();
            foreach (var file in files)
            {
                Items.Add(file);
            }
        }
        
        // A single Reset tells bound views to reread the whole list, and it is raised after the
        // lock is released.
        var e = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
            System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
        OnCollectionChanged(e);
    }
    
    public void UpdateSyncProgress(long pathId, string progress)
    {
        // Takes the first row whose PathId matches. An id that is not in the list is ignored. The
        // row raises PropertyChanged itself, so the collection raises nothing.
        var fileItem = Items.Where(item => item.PathId == pathId).FirstOrDefault();
        if (fileItem != null)
        {
            fileItem.SyncProgress = progress;
        }
    }
    
    static internal List<FileExplorerObject> LoadFolderItems(long pathId, string[] nameAndPath)
    {
        var list = new List<FileExplorerObject>();
        var fileIndex = AppServices.AppServices.FileIndex;
        // With no file index available the result is an empty list rather than a failure.
        if (fileIndex == null)
        {
            return list;
        }

        var preferences = AppServices.AppServices.Preferences;
        var folderLocator = AppServices.AppServices.FolderLocator;
        var syncManager = AppServices.AppServices.SyncManager;
        var syncScheduler = AppServices.AppServices.SyncScheduler;
        var folderLoader = new FolderLoader(fileIndex, preferences.Version, syncManager, syncScheduler);
        var folder = folderLocator.GetRepositoryFolder(pathId);
        var result = folderLoader.BuildFolderListing(folder, pathId, nameAndPath);
        
        // Content rows come before ParentContent rows, and either one is skipped when null.
        if (result.Content != null)
            list.AddRange(result.Content);
        if (result.ParentContent != null)
            list.AddRange(result.ParentContent);
        return list;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FormatFileSize(long fileSize)
    {
        // Values below 1024, negatives included, print as a raw count, e.g. 512 gives "512 B".
        // Larger values are rounded to two decimals with midpoint away from zero, and "#.##" drops
        // trailing zeros: 1536 gives "1.5 KB" and 2048 gives "2 KB".
        if (fileSize < 1024)
            return fileSize + " B";
        
        if (fileSize < 1024 * 1024)
        {
            var temp = System.Math.Round(fileSize / 1024.0, 2, System.MidpointRounding.AwayFromZero);
            return temp.ToString("#.##") + " KB";
        }
        
        // 1073741824 is 1024 cubed, so everything from that value upward prints in GB.
        if (fileSize < 1073741824)
        {
            var temp = System.Math.Round(fileSize / (1024.0 * 1024.0), 2, System.MidpointRounding.AwayFromZero);
            return temp.ToString("#.##") + " MB";
        }

        var tmp = System.Math.Round(fileSize / (1073741824.0), 2, System.MidpointRounding.AwayFromZero);
        return tmp.ToString("#.##") + " GB";
    }
}
