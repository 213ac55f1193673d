/*
 * Browsing logic for the file page: it keeps a data grid of one folder's items in step with a path
 * of folder names, and shows a side panel for the selected file. ReloadFolder replaces the grid's
 * items and either selects the first row or restores the earlier selection, then calls
 * UpdatePreview. UpdatePreview picks a tab type from the tab selector's state or the file
 * extension, and ShowPreviewTab places that tab in the auxiliary container. Grid rows are
 * addressed from 1 to Count, so every selection index here is offset by one from list positions.
 * Keyboard, buttons and sync-catalog events all lead back into ReloadFolder or UpdatePreview.
 */
using syrinex.logger;
using syrinex.platform;
using syrinex.vfs;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using syrinex.ui.helper;

namespace syrinex.ui
{
    public partial class FilePage : Grid, IFlagListener, IInitializable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePreview()
        {
            // Only files get a side panel. With no selection or with a folder selected, the panel
            // and tab selector are hidden and nothing else changes.
            FileExplorerObject fileExplorerObject = (FileExplorerObject) EmptyFolderView.SelectedItem;
            if (fileExplorerObject == null || fileExplorerObject.IsFolder)
            {
                SetAuxilaryPanelVisible(false);
                return;
            }

            // The name is also set as a tooltip so that a truncated label can still be read in
            // full. The effects are cleared first so that tooltips do not pile up across
            // selections.
            lbFileName.Text = fileExplorerObject.Name;
            lbFileName.Effects.Clear();
            TooltipEffect tooltipEffect = new TooltipEffect();
            tooltipEffect.Tooltip = fileExplorerObject.Name;
            lbFileName.Effects.Add(tooltipEffect);

            // The Disconnected and Connecting states stand for the details and share tabs. Any
            // other state, including null, chooses a preview from the file extension.
            ConnectionState? selectedTab = TabSelectorView.GetState();
            Type previewTab = typeof(FileTabPreviewDefault);
            bool scroll = true;
            if (selectedTab == ConnectionState.Disconnected)
            {
                previewTab = typeof(FileTabDetails);
            }
            else if (selectedTab == ConnectionState.Connecting)
            {
                previewTab = typeof(FileTabShare);
            }
            else
            {
                bool missing = fileExplorerObject.SyncState == SyncStateEnum.Missing;

                string name = fileExplorerObject.Name;
                int pos = name.LastIndexOf('.');
                // The text after the last dot, in lower case. For example, "photo.JPG" gives
                // "jpg", while "archive." and "README" give "". An empty or unlisted extension
                // keeps the default preview with vertical scrolling.
                string extension = pos != -1 && pos + 1 < name.Length ? name.Substring(pos + 1).ToLowerInvariant() : "";
                switch (extension)
                {
                    case "ogg":
                        // On WPF, Mac and iOS the break leaves the default preview, so no audio
                        // player is offered for ogg there.
                        if (PlatformSupport.CurrentPlatformKind == PlatformKind.WPF ||
                            PlatformSupport.CurrentPlatformKind == PlatformKind.MAC || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                                break;

                        previewTab = missing ? typeof(FileTabPreviewMissing) : typeof(FileTabPreviewAudio);
                        break;
                    case "aiff":
                        // aiff gets the audio preview on every platform except UWP and Android,
                        // which fall back to the default preview.
                        if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP ||
                            PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
                                break;

                        previewTab = missing ? typeof(FileTabPreviewMissing) : typeof(FileTabPreviewAudio);
                        break;
                    case "mp3":
                    case "aac":
                    case "m4a":
                    case "wav":
                    case "flac":
                        previewTab = missing ? typeof(FileTabPreviewMissing) : typeof(FileTabPreviewAudio);
                        break;
                    case "jpg":
                    case "jpeg":
                    case "png":
                        // Images and videos turn scrolling off so the ScrollView does not scroll
                        // their content. A file whose sync state is Missing gets the missing-file
                        // tab in place of the real preview.
                        if (missing)
                            previewTab = typeof(FileTabPreviewMissing);
                        else
                            previewTab = typeof(FileTabPreviewImage);
                        scroll = false;
                        break;
                    case "asf":
                    case "avi":
                    case "mkv":
                    case "mp4":
                    case "mov":
                    case "wmv":
                        previewTab = missing ? typeof(FileTabPreviewMissing) : typeof(FileTabPreviewVideo);
                        // Any audio still playing from an earlier audio preview is stopped before
                        // the video preview is shown.
                        StopAudioPlayback();
                        scroll = false;
                        break;
                    case "heic":
                        // heic has an image preview only on iOS and Mac. On other platforms the
                        // default preview stays and scrolling stays on.
                        if (PlatformSupport.CurrentPlatformKind == PlatformKind.IOS || PlatformSupport.CurrentPlatformKind == PlatformKind.MAC)
                        {
                            previewTab = missing ? typeof(FileTabPreviewMissing) : typeof(FileTabPreviewImage);
                            scroll = false;
                        }
                            
                        break;
                }
            }
            
            // ShowPreviewTab must run before the notification below, because it is what puts the
            // chosen tab into frmAuxContainer.Content.
            ShowPreviewTab(previewTab, scroll);

            ((IItemSelectionListener)frmAuxContainer.Content).NotifyItemSelected(LastSelectedIndex, fileExplorerObject);
            SetAuxilaryPanelVisible(true);
        }

        /// <summary>
        /// Once the grid has loaded, the preview is brought in line with whatever row is selected
        /// at that point.
        /// </summary>
        private void DgFolderContent_GridLoaded(object sender, GridLoadedEventArgs e)
        {
            UpdatePreview();
        }

        private void SetAuxilaryPanelVisible(bool v)
        {
            svAuxilaryPanel.IsVisible = v;
            TabSelectorView.IsVisible = v;
        }

        /// <summary>
        /// The tab buttons act on a selected file (details, share, preview): they and their panel are shown only while
        /// a file is selected.
        /// </summary>
        private void UpdateActionButtons(bool fileSelected)
        {
            SetAuxilaryPanelVisible(fileSelected);
        }

        private void ShowPreviewTab(Type tabType, bool scroll)
        {
            // Orientation is only assigned when it differs, so a repeated selection of the same
            // kind of file leaves the ScrollView untouched.
            ScrollOrientation scrollOrientation = scroll ? ScrollOrientation.Vertical : ScrollOrientation.Neither;
            if (svAuxilaryPanel.Orientation != scrollOrientation)
                svAuxilaryPanel.Orientation = scrollOrientation;

            View? lastView = frmAuxContainer.Content;
            (frmAuxContainer.Content as IInitializable)?.IsInitialized();

            // An existing tab of the same type is reused, so moving between two audio files keeps
            // the same view instance. The `true` argument lets Activator use a non-public
            // constructor.
            if (lastView == null || lastView.GetType() != tabType)
            {
                frmAuxContainer.Content = (View) Activator.CreateInstance(tabType, true);
            }

            (frmAuxContainer.Content as IInitializable)?.Initialize();
        }

        /// <summary>
        /// Loads the items for the current repository and path, then reloads from the database,
        /// which selects the first row.
        /// </summary>
        private void ReloadFolder(bool reloadFromDB)
        {
            List<FileExplorerObject> data = ObservableFileExplorerCollection.LoadFolderItems(LastSelectedIndex, SelectedPaths);
            ReloadFolder(data, reloadFromDB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReloadFolder(List<FileExplorerObject> data, bool reloadFromDB)
        {
            // The selection name and index are captured before ReplaceItems, so the earlier choice
            // can still be looked up once the items have changed.
            FolderOpened?.Invoke(this, EventArgs.Empty);

            ObservableFileExplorerCollection folderContent = (ObservableFileExplorerCollection)EmptyFolderView.ItemsSource;
            FileExplorerObject? selectedItem = (FileExplorerObject)EmptyFolderView.SelectedItem;
            string? selectedMemory = selectedItem != null ? selectedItem.Name : null;
            int selectedMemoryIndex = EmptyFolderView.SelectedIndex;

            folderContent.ReplaceItems(data);

            // A fresh load, such as after navigation, selects row 1, the first item, or clears the
            // selection when the folder is empty.
            if (reloadFromDB)
            {
                if (folderContent.Count >= 1)
                    EmptyFolderView.SelectedIndex = 1;
                else EmptyFolderView.ClearSelection();
            }
            else
            if (!reloadFromDB)
            {
                if (selectedMemory == null || folderContent.Count == 0)
                    EmptyFolderView.ClearSelection();
                else
                {
                    // Only the first sort column is considered. Sorting a copy with the matching
                    // comparer makes positions in newData match the order the grid shows. With no
                    // sort or an unlisted column, the copy keeps collection order.
                    SortColumnDescription? previousSortColumnDescription = EmptyFolderView.SortColumnDescriptions.FirstOrDefault();
                    List<FileExplorerObject> newData = new List<FileExplorerObject>();
                    newData.AddRange(folderContent);
                    switch (previousSortColumnDescription?.ColumnName)
                    {
                        case "col_name":
                            newData.Sort(new FileExplorerNameComparer(previousSortColumnDescription.SortDirection));
                            break;
                        case "col_extension":
                            newData.Sort(new FileExplorerDateComparer(previousSortColumnDescription.SortDirection));
                            break;
                        case "col_size":
                            newData.Sort(new FileExplorerSizeComparer(previousSortColumnDescription.SortDirection));
                            break;
                        case "col_modified":
                            newData.Sort(new FileExplorerSyncStateComparer(previousSortColumnDescription.SortDirection));
                            break;
                    }

                    int indexOldSelection = -1;
                    for (int i = 0; i < newData.Count; i++)
                        if (selectedMemory.Equals(newData[i].Name, StringComparison.Ordinal))
                        {
                            // Row indices start at 1, so list position i is grid row i + 1.
                            indexOldSelection = i + 1;
                            break;
                        }

                    // If the name is gone, the old row index is kept while it is still in range.
                    // Otherwise it is clamped. For example, old index 7 in a folder that now has 5
                    // items selects row 5, and an old index of -1 selects row 1.
                    if (indexOldSelection != -1)
                        EmptyFolderView.SelectedIndex = indexOldSelection;
                    else if (selectedMemoryIndex >= 1 && selectedMemoryIndex <= folderContent.Count)
                        EmptyFolderView.SelectedIndex = selectedMemoryIndex;
                    else EmptyFolderView.SelectedIndex = selectedMemoryIndex <= 0 ? 1 : folderContent.Count;
                }
            }

            UpdatePreview();
            UpdateFolderLabel();

            // A non-empty folder shows the grid and split bar. The auxiliary panel is re-shown
            // here only for a selected file, matching the rule in UpdatePreview.
            if (data.Count != 0)
            {
                slEmpty.IsVisible = false;
                EmptyFolderView.IsVisible = true;
                imgAuxilaryBackground.IsVisible = true;
                frmSplitBar.IsVisible = true;

                FileExplorerObject? selectedItem2 = (FileExplorerObject)EmptyFolderView.SelectedItem;
                if (selectedItem2 != null && !selectedItem2.IsFolder)
                    SetAuxilaryPanelVisible(true);
            }
            else
            {
                // The extra empty-folder tips appear only at the repository root and only on
                // platforms other than iOS and Android.
                bool showEmptyFolderTips = SelectedPaths.Length == 0 && PlatformSupport.CurrentPlatformKind != PlatformKind.IOS && PlatformSupport.CurrentPlatformKind != PlatformKind.ANDROID;
                lbEmptyFolder2.IsVisible = showEmptyFolderTips;
                imgEmptyFolder3.IsVisible = showEmptyFolderTips;
                lbEmptyFolder4.IsVisible = showEmptyFolderTips;
                slEmpty.BackgroundColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B);
                slEmpty.IsVisible = true;

                EmptyFolderView.IsVisible = false;
                imgAuxilaryBackground.IsVisible = false;
                frmSplitBar.IsVisible = false;
                SetAuxilaryPanelVisible(false);
            }
        }

        private void GoOneLevelUp_Clicked(object? sender, EventArgs e)
        {
            PlaySelectSound();
            PopFolderPath();
        }

        /// <summary>
        /// At the root, SelectedPaths is already empty and stays empty. Reaching the root disables
        /// the go-up control.
        /// </summary>
        private void PopFolderPath()
        {
            List<string> lFolderArray = new List<string>();
            if (SelectedPaths.Length > 0)
            {
                lFolderArray.AddRange(SelectedPaths);
                // The final segment is removed by position, so an earlier segment with the same
                // name stays in the path.
                lFolderArray.RemoveAt(lFolderArray.Count - 1);
            }
            SelectedPaths = lFolderArray.ToArray();
            if (SelectedPaths.Length == 0)
                SetGoUpEnabled(false);

            // A reload from the database selects the first row of the parent folder, not the
            // folder that was just left.
            ReloadFolder(true);
        }

        private void SyncManager_NetworkCatalogChanged(object? sender, EventArgs e)
        {
            // Items are loaded on the thread that raised the event. Only the grid update is moved
            // to the main thread, with reloadFromDB false so the user's selection survives the
            // catalog change.
            List<FileExplorerObject> items = ObservableFileExplorerCollection.LoadFolderItems(LastSelectedIndex, SelectedPaths);
            Device.BeginInvokeOnMainThread(() => ReloadFolder(items, false));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressText(long repoId, bool isBusy, bool isConnecting, bool isWaiting, long sentBytes, long totalBytes)
        {
            ProgressTextState state = new ProgressTextState();
            state.Index = repoId;
            // While busy, the text shows a connecting marker, a paused marker, or is left empty.
            // Otherwise it shows a rounded percentage. For example, 512 of 2048 bytes gives 25.0,
            // which is shown as "25" followed by the percent sign.
            if (isBusy)
            {
                if (isConnecting)
                    state.Path = UIConstants.DOTDOTDOT;
                else if (isWaiting)
                    state.Path = UIConstants.PAUSED_SHORT;
                else
                    state.Path = "";
            }
            else
            {
                double percentage = (((double) sentBytes) / ((double) totalBytes)) * 100;
                state.Path = Math.Round(percentage, 0).ToString() + UIConstants.PERCENT;
            }

            // The state carries the collection it updates, and Invoke2 runs on the main thread
            // because it touches grid data.
            state.Handler = (ObservableFileExplorerCollection)EmptyFolderView.ItemsSource;
            Device.BeginInvokeOnMainThread(new Action(state.Invoke2));
        }

        private void GoHome_Clicked(object? sender, EventArgs e)
        {
            PlaySelectSound();
            ShowRepoSelection();
        }

        /// <summary>
        /// Shows the repository selection overlay, rebuilds its entries, and gives it the app
        /// background colour.
        /// </summary>
        private void ShowRepoSelection()
        {
            slSelectRepo.IsVisible = true;
            RebuildRepoSelector();
            slSelectRepo.BackgroundColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Browse_Clicked(object? sender, EventArgs e)
        {
            string lc = Logger.GetLogPrefix();

            // The browsed path is resolved under the current repository's root folder. If there is
            // no such folder for LastSelectedIndex, the click does nothing.
            VfsFolder fsChroot = AppServices.AppServices.FolderLocator.GetRepositoryFolder(LastSelectedIndex);
            if (fsChroot == null)
                return;
            VfsFolder otherSelectedItem;
            if (SelectedPaths.Length == 0)
                otherSelectedItem = fsChroot;
            else
                otherSelectedItem = fsChroot.GetRelativeDir(SelectedPaths);

            string? localPath;
            // Nothing opens when the folder cannot supply a browsable local path. If the platform
            // fails to open it, the failure is only logged.
            if (otherSelectedItem.TryGetPathForBrowsing(out localPath))
            {
                try
                {
                    PlatformSupport.OpenFolder(localPath);
                }
                catch (Exception ex)
                {
                    Logger.error(lc, "could not open folder " + localPath, ex);
                }
            }
        }

        private void Summary_Clicked(object? sender, EventArgs e)
        {
            SummaryInfo summaryInfo = new SummaryInfo();
            SyncStatePage.Current.AddView(summaryInfo);
        }

        /// <summary>
        /// InputTransparent stops taps from reaching the go-up image. The theme is then applied to
        /// the element again after the state change.
        /// </summary>
        private void SetGoUpEnabled(bool v)
        {
            imgGoOneLevelUp.InputTransparent = !v;
            ThemeManager.Instance.ApplyToElement(imgGoOneLevelUp);
        }

        private void KeyPressed_Handler(object? sender, SyrinexKeyEventArgs e)
        {
            // Every key is marked as handled, including keys that none of the branches below act
            // on.
            e.Handled = true;
            if (e.KeyCode == SyrinexKeyCode.UP |
                e.KeyCode == SyrinexKeyCode.DOWN)
            {
                int index = EmptyFolderView.SelectedIndex;
                if (e.KeyCode == SyrinexKeyCode.UP)
                    index -= 1;
                else index += 1;
                
                ObservableFileExplorerCollection folderContent = (ObservableFileExplorerCollection) EmptyFolderView.ItemsSource;
                // Moving past either end does nothing. UP on row 1 would give 0, which fails the
                // range check, so the selection stays put. A successful move also scrolls the row
                // into view and refreshes the preview, because setting SelectedIndex here does not
                // call UpdatePreview itself.
                if (index >= 1 && index <= folderContent.Count)
                {
                    EmptyFolderView.SelectedIndex = index;
                    EmptyFolderView.ScrollToRowIndex(index, false, ScrollToPosition.MakeVisible);
                    UpdatePreview();
                }
            }

            if (e.KeyCode == SyrinexKeyCode.ENTER ||
                e.KeyCode == SyrinexKeyCode.CMD_DOWN)
            {
                // ENTER and CMD_DOWN only act on a selected folder. With a file selected they do
                // nothing.
                FileExplorerObject? fileExplorerObject = (FileExplorerObject)EmptyFolderView.SelectedItem;
                if (fileExplorerObject != null && fileExplorerObject.IsFolder)
                {
                    OpenFolderEvent(fileExplorerObject);
                }
            }

            if (e.KeyCode == SyrinexKeyCode.BACKSPACE || 
                e.KeyCode == SyrinexKeyCode.CMD_UP || 
                e.KeyCode == SyrinexKeyCode.ESC)
            {
                // The back keys are ignored at the repository root, so no select sound plays
                // there.
                if (SelectedPaths.Length != 0)
                {
                    PlaySelectSound();
                    PopFolderPath();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ISimpleAudioPlayer CreateAudioPlayer()
        {
            // The embedded beep resource is loaded into the shared cross-platform player. Whatever
            // that player was playing is stopped first, and remote control is turned off before it
            // is reused.
            System.IO.Stream stream = EmbeddedResources.GetEmbeddedResourceAssembly().GetManifestResourceStream("syrinex_cs_scr_airbeep_wav");
            ISimpleAudioPlayer sap = CrossSimpleAudioPlayer.Current;
            if (sap.IsPlaying)
            {
                PlatformSupport.AudioController().DisableRemoteControl();
                sap.Stop();
            }
            sap.Load(stream);
            // Volume is 0.1 on iOS and 0.5 on every other platform, since both remaining branches
            // of the ternary give 0.5.
            sap.Volume = PlatformSupport.CurrentPlatformKind == PlatformKind.IOS ? 0.1 : PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID ? 0.5 : 0.5;
            return sap;
        }

        private static void StopAudioPlayback()
        {
            // Stops the shared player, which is the one CreateAudioPlayer loads into, only while
            // it is playing.
            ISimpleAudioPlayer sap = CrossSimpleAudioPlayer.Current;
            if (sap != null && sap.IsPlaying)
                sap.Stop();
        }
    }
}
