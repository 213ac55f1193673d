/*
 * Counts the files in the folder selected on the file page by sync state, counts everything under
 * its subfolders separately, and shows both sets of counts in labels. ShowLoader hides the
 * content, spins a loader image, starts a background thread and subscribes to network catalog
 * changes. On each pass the thread reads the selection and loads the folder's items. Direct files
 * are tallied into locals, and subfolders go to CountSubFolderFiles, which tallies into static
 * fields. The results are posted to the main thread, and the thread then blocks on an
 * AutoResetEvent until a catalog change or folder change signals it. StopLoading sets the flag
 * that the loop and the recursion check.
 */
using syrinex.ui.helper;
using syrinex.util.common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryInfo : StackLayout, IInitializable
    {
        /// <summary>
        /// Copied from FilePage.LastSelectedIndex at the start of each pass; CountSubFolderFiles
        /// also reads it, so it must be set before the recursion runs.
        /// </summary>
        private long lastSelectedIndex;

        /// <summary>
        /// Never null after the first assignment: an empty array stands for no selection, and the
        /// title is then taken from the folder resolver instead.
        /// </summary>
        private string[] folderNameAndPath;

        /// <summary>
        /// Static, so shared by every instance of the class; reset at the start of each pass and
        /// read later inside the main-thread callback.
        /// </summary>
        private static int folderInSyncCount;
        private static int folderNeedDwCount;
        private static int folderInDwNowCount;
        private static int folderNeedUplCount;
        private static int folderNotUplCount;

        /// <summary>
        /// Volatile so the background loop sees the value written by StopLoading or ShowLoader on
        /// another thread.
        /// </summary>
        private volatile bool _isThreadTerminated = false;

        /// <summary>
        /// Set true by ShowLoader and cleared on the main thread once the first results are shown,
        /// so only the first pass hides the loader.
        /// </summary>
        private static bool isFirstDisplay;
        
        /// <summary>
        /// Each Set releases one WaitOne; several signals arriving during a pass collapse into a
        /// single further pass.
        /// </summary>
        AutoResetEvent threadSyncEvent = new AutoResetEvent(false);

        public SummaryInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only sets the flag: a thread blocked in WaitOne keeps waiting until the next signal,
        /// then sees the flag and leaves the loop. Always returns true.
        /// </summary>
        public bool StopLoading()
        {
            _isThreadTerminated = true;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLoader()
        {
            // Cleared before the thread starts, or a prior StopLoading would make the new loop
            // exit immediately.
            _isThreadTerminated = false;

            svTheScrollView.IsVisible = false;
            slSummaryContent.IsVisible = false;
            slSummaryContent.BackgroundColor = Color.FromRgb(syrinex.ui.helper.UIConstants.APP_BACKGROUND_R, syrinex.ui.helper.UIConstants.APP_BACKGROUND_G, syrinex.ui.helper.UIConstants.APP_BACKGROUND_B);
            LoaderLayout.IsVisible = true;
            LoaderLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            LoaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Rotate the loader image 30 times over one minute
            LoaderImage.RelRotateTo(360.0 * 30, 1000 * 60 * 1);


            isFirstDisplay = true;

            // The loop posts its first results without waiting, so the loader disappears after one
            // full count even with no signal.
            ThreadUtils.StartBackgroundThread(nameof(SummaryInfo) + ".1", Thread_Summary_Action);
            
            // Network Catalog Changed
            AppServices.AppServices.SyncManager.NetworkCatalogChanged += new EventHandler<EventArgs>(this.SyncManager_NetworkCatalogChanged);
        }

        /// <summary>
        /// Querying this stops the background loop as a side effect, and the answer is always true.
        /// </summary>
        bool IInitializable.IsInitialized()
        {
            return StopLoading();
        }

        void IInitializable.Initialize()
        {
            ShowLoader();
        }

        /// <summary>
        /// Both handlers only wake the thread; the recount reads the current selection itself, so
        /// no data passes through the event.
        /// </summary>
        private void FilePage_FolderChanged(object sender, EventArgs e)
        {
            threadSyncEvent.Set();
        }

        private void SyncManager_NetworkCatalogChanged(object sender, EventArgs e)
        {
            threadSyncEvent.Set();
        }

        private void Thread_Summary_Action()
        {
            while (_isThreadTerminated == false)
            {
                // A null selection becomes an empty array so the later Count and Last calls are
                // safe.
                folderNameAndPath = (FilePage.SelectedPaths == null) ? new string[] { } : FilePage.SelectedPaths;
                lastSelectedIndex = FilePage.LastSelectedIndex;

                ChunkBuffer folderNameResolver = AppServices.AppServices.FolderLocator;

                // returns a list of files
                List<FileExplorerObject> tempFileListForDisplay = ObservableFileExplorerCollection.LoadFolderItems(lastSelectedIndex, folderNameAndPath);

                // Locals for files directly in the folder; the lambda captures them, so they keep
                // this pass's values.
                int fileInSyncCount = 0;
                int syncNeededCount = 0;
                int missingCount = 0;
                int needUploadCount = 0;
                int needUploadNewCount = 0;

                // Reset before any recursion so the subfolder totals cover only this pass.
                folderInSyncCount = 0;
                folderNeedDwCount = 0;
                folderInDwNowCount = 0;
                folderNeedUplCount = 0;
                folderNotUplCount = 0;

                bool hasSubFolders = false;

                foreach (FileExplorerObject fileExplorerObject in tempFileListForDisplay)
                {

                    // States outside these five cases are not counted in any total.
                    if (!fileExplorerObject.IsFolder)
                    {
                        switch (fileExplorerObject.SyncState)
                        {
                            case SyncStateEnum.InSync:
                                fileInSyncCount++;
                                break;
                            case SyncStateEnum.Missing:
                                missingCount++;
                                break;
                            case SyncStateEnum.SyncNeeded:
                                syncNeededCount++;
                                break;
                            
                            case SyncStateEnum.NeedUpload:
                                needUploadCount++;
                                break;
                            case SyncStateEnum.NeedUploadNew:
                                needUploadNewCount++;
                                break;
                        }
                    }
                    else
                    {
                        // Set even when the subfolder is empty, so the subfolder section then
                        // shows zeros rather than hiding.
                        hasSubFolders = true;

                        List<FileExplorerObject> subTempFileListForDisplay =
                            ObservableFileExplorerCollection.LoadFolderItems(lastSelectedIndex, fileExplorerObject.NameAndPath);

                        CountSubFolderFiles(subTempFileListForDisplay);
                    }
                }


                // Label updates must run on the UI thread. The static folder counters are read
                // when the lambda runs, not when it is queued.
                Device.BeginInvokeOnMainThread(() =>
                {
                                        
                    // update folder name
                    this.lbFolderTitleText.Text = (folderNameAndPath.Count() > 0) ? folderNameAndPath.Last() : folderNameResolver.GetDisplayName(lastSelectedIndex);
                    
                    this.lbFileInSyncCount.Text = fileInSyncCount.ToString();

                    // Total first, then the two parts; e.g. 3 SyncNeeded and 2 Missing give "5
                    // 3Kb/s   2Kb/s".
                    string fileNeedDwCountString = string.Format("{0}   {1}Kb/s   {2}Kb/s", syncNeededCount + missingCount, syncNeededCount, missingCount);
                    this.lbFileNeedDwCount.Text = fileNeedDwCountString;


                    string fileNeedUplCountString = string.Format("{0}   {1}Kb/s   {2}Kb/s", needUploadCount + needUploadNewCount, needUploadCount, needUploadNewCount);
                    this.lbFileNeedUplCount.Text = fileNeedUplCountString;

                    this.lbTotalSumCount.Text = (fileInSyncCount + syncNeededCount + missingCount + needUploadCount + needUploadNewCount).ToString();

                    if (hasSubFolders)
                    {
                        this.slSummaryFolderInfo.IsVisible = true;
                        this.slFolderSubTitle.IsVisible = true;

                        this.lbFolderSubTitleText.Text = (folderNameAndPath.Count() > 0) ? folderNameAndPath.Last() : folderNameResolver.GetDisplayName(lastSelectedIndex);

                        this.lbFolderInSyncCount.Text = folderInSyncCount.ToString();

                        // Missing files fill folderInDwNowCount and SyncNeeded fill
                        // folderNeedDwCount, so 4 and 1 show "5   4Kb/s   1Kb/s".
                        string folderNeedDwCountString = string.Format("{0}   {1}Kb/s   {2}Kb/s", folderNeedDwCount + folderInDwNowCount, folderNeedDwCount, folderInDwNowCount);
                        this.lbFolderNeedDwCount.Text = folderNeedDwCountString;


                        string folderNeedUplCountString = string.Format("{0}   {1}Kb/s   {2}Kb/s", folderNeedUplCount + folderNotUplCount, folderNeedUplCount, folderNotUplCount);
                        this.lbFolderNeedUplCount.Text = folderNeedUplCountString;

                        this.lbTotalSumCountSub.Text = (folderInSyncCount + folderNeedDwCount + folderInDwNowCount + folderNeedUplCount + folderNotUplCount).ToString();
                    }
                    else
                    {
                        this.slFolderSubTitle.IsVisible = false;
                        this.slSummaryFolderInfo.IsVisible = false;
                    }


                    // Later passes skip this block and only refresh the labels.
                    if (isFirstDisplay)
                    {
                        LoaderImage.CancelAnimations();
                        LoaderLayout.IsVisible = false;

                        slSummaryContent.IsVisible = true;

                        svTheScrollView.IsVisible = true;
                        isFirstDisplay = false;
                    }
                });

                // Thread waits here
                threadSyncEvent.WaitOne();
            }
            
        }

        /// <summary>
        /// Depth-first walk adding every file below a subfolder into the static counters. The stop
        /// flag is checked only on entry, so a list already being walked finishes, but no deeper
        /// folder is loaded after a stop.
        /// </summary>
        private void CountSubFolderFiles(List<FileExplorerObject> fileList)
        {
            if (_isThreadTerminated)
            {
                return;
            }

            foreach (FileExplorerObject subFileExplorerObject in fileList)
            {
                if (!subFileExplorerObject.IsFolder)
                {
                    switch (subFileExplorerObject.SyncState)
                    {
                        case SyncStateEnum.InSync:
                            folderInSyncCount++;
                            break;
                        case SyncStateEnum.Missing:
                            folderInDwNowCount++;
                            break;
                        case SyncStateEnum.SyncNeeded:
                            folderNeedDwCount++;
                            break;

                        case SyncStateEnum.NeedUpload:
                            folderNeedUplCount++;
                            break;
                        case SyncStateEnum.NeedUploadNew:
                            folderNotUplCount++;
                            break;
                    }
                }
                else
                {
                    // Nested folders are loaded with the same lastSelectedIndex as the top folder.
                    List<FileExplorerObject> subTempFileListForDisplay =
                        ObservableFileExplorerCollection.LoadFolderItems(lastSelectedIndex, subFileExplorerObject.NameAndPath);

                    CountSubFolderFiles(subTempFileListForDisplay);
                }
            }
        }

    }
}
