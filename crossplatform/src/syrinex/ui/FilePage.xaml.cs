/*
 * Code-behind for a grid page that browses the folders of the repositories reported by the app's
 * folder locator, with a repository picker, a current-folder label and a Syncfusion data grid of
 * entries. The current location is the pair LastSelectedIndex (a repository id) and SelectedPaths
 * (folder names below that repository's root). Choosing a repository, opening a folder or the page
 * appearing rewrites that pair and then calls ReloadFolder(true). OnPageAppearing attaches
 * handlers for key presses, catalog changes, transfer changes and grid loading, and
 * OnBackButtonPressed detaches the same four, so the two calls are meant to alternate. Taps on
 * grid rows either go down into a folder or refresh the preview.
 */
namespace syrinex.ui
{
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using PlatformKind = syrinex.platform.PlatformKind;
    using PlatformSupport = syrinex.platform.PlatformSupport;
    using ResourceString = syrinex.ui.resources.lang.strings;

    public partial class FilePage : Grid, IInitializable, IFlagListener
    {
        /// <summary>
        /// Static, so every subscriber hears folder opens from any FilePage instance, with the page
        /// passed as sender; handlers stay referenced by the type until they unsubscribe.
        /// </summary>
        internal static event global::System.EventHandler<global::System.EventArgs> FolderOpened;

        public FilePage()
        {
            this.InitializeComponent();

            InitializeStyles();

            // Only iOS and Android lose the browse icon, label and frame; every other platform
            // keeps them visible.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.IOS
            || PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
            {
                imgBrowse.IsVisible = false; lblBrowse.IsVisible = false; BrowseFrame.IsVisible = false;
            }

            EmptyFolderView.ItemsSource = new global::ObservableFileExplorerCollection();

            // This is a static switch, so the single-line date format applies wherever
            // FileExplorerDateConverter is used, not just on this page.
            syrinex.ui.helper.FileExplorerDateConverter.TwoLines = false;
            TabSelectorView.SelectionChanged += OnSelectedTabChanged;
            // The tab selector starts in the disconnected state until something else applies a new
            // one.
            TabSelectorView.ApplyState(ConnectionState.Disconnected);
        }

        /// <summary>
        /// The theme styles the page's named views (labels, frames, borders) by their type and ClassId.
        /// </summary>
        private void InitializeStyles()
        {
            ThemeManager.Instance.ApplyToFields(this);
        }

        /// <summary>
        /// The explicit interface members forward to the page's public methods; Initialize runs the
        /// appearing logic and the flag listener drives immersive mode.
        /// </summary>
        bool IInitializable.IsInitialized() => OnBackButtonPressed();

        void IInitializable.Initialize() => OnPageAppearing();

        void IFlagListener.OnFlagChanged(bool value) => SetImmersive(value);

        public void OnPageAppearing()
        {
            var background = new BackgroundImageHolder();
            background.Data = ColorUtil.CreateSolidImage(
                syrinex.ui.helper.UIConstants.APP_BACKGROUND_R,
                syrinex.ui.helper.UIConstants.APP_BACKGROUND_G,
                syrinex.ui.helper.UIConstants.APP_BACKGROUND_B
            );
            // FromStream takes a factory, so passing CreateStream lets the image ask for a fresh
            // stream each time it loads rather than reusing a consumed one.
            imgAuxilaryBackground.Source = ImageSource.FromStream(background.CreateStream);
            imgAuxilaryBackground.Aspect = Aspect.Fill;

            // Appearing always starts at the repository root, discarding any folder path from an
            // earlier visit.
            SelectedPaths = new string[0];

            // Each call adds these subscriptions again, because C# events accept duplicates;
            // without a matching OnBackButtonPressed in between, handlers would fire twice.
            PlatformSupport.KeyPressed += KeyPressed_Handler;

            global::AppServices.AppServices.SyncManager.NetworkCatalogChanged
                += SyncManager_NetworkCatalogChanged;

            global::AppServices.AppServices.TransferQueue
                .TransferStateChanged += SetProgressText;

            EmptyFolderView.GridLoaded += DgFolderContent_GridLoaded;

            var repoIds = global::AppServices.AppServices.FolderLocator.GetRepoIds();

            // A remembered repository that is no longer listed is replaced: with none at all the
            // picker is shown and the method returns before reloading; otherwise the highest id
            // wins, e.g. ids {2, 5, 3} with a stale 7 select 5.
            if (!repoIds.Contains(LastSelectedIndex))
            {
                switch (repoIds.Length)
                {
                    case 0:
                        ShowRepoSelection();
                        return;
                    default:
                        LastSelectedIndex = repoIds.OrderByDescending(
                            index => index
                        ).First();
                        break;
                }
            }

            ReloadFolder(true);

            AnnounceRepoName();

            // The picker is rebuilt only while it is on screen, so its buttons match the current
            // repository list.
            if (slSelectRepo.IsVisible) RebuildRepoSelector();
        }

        void AnnounceRepoName()
        {
            var repoName = global::AppServices.AppServices.FolderLocator.
                GetDisplayName(LastSelectedIndex);

            SyncStatePage.Current.ShowMessage(repoName);
        }

        void RebuildRepoSelector()
        {
            // Old buttons are unhooked before the children are cleared so the removed buttons no
            // longer hold a reference to this page's handler.
            foreach (var child in slSelectRepo.Children)
            {
                var button = child as RepoButton;
                if(button != null) button.Clicked -= SelectRepo_Clicked;
            }

            var events = global::AppServices.AppServices.FolderLocator;
            var repoIds = events.GetRepoIds();

            slSelectRepo.Children.Clear();

            var label = new Label
            {
                Text = ResourceString.SELECT_SECTION_LABEL_TEXT_,
                ClassId = ClassIds.SelectRepoLabel,
                FontSize = 24,
                Margin = new Thickness(30, 10, 10, 10)
            };

            slSelectRepo.Children.Add(label);

            ThemeManager.Instance.
                ApplyToElement(label);

            // Each button carries its repository id, which SelectRepo_Clicked reads back to switch
            // repositories.
            foreach (var repoId in repoIds)
            {
                var button = new RepoButton(repoId);
                button.Text = events.GetDisplayName(repoId);
                button.ClassId = ClassIds.RepoButton;
                button.HorizontalOptions = LayoutOptions.Start;
                button.Padding = 10;
                button.TextTransform = TextTransform.None;
                button.Margin = new Thickness(30, 10, 10, 10);
                button.Clicked += SelectRepo_Clicked;
                slSelectRepo.Children.Add(button);
                ThemeManager.Instance.
                    ApplyToElement(button);
            }

            // With no repositories the header is followed by a note instead of an empty list.
            if (repoIds.Length == 0)
            {
                slSelectRepo.Children.Add(
                     new Label
                     {
                         Text = ResourceString.SELECT_SECTION_NO_REMOTE,
                         ClassId = ClassIds.NoRepoLabel,
                         FontSize  = syrinex.ui.style.FontSizes.ScaledSize24,
                         Margin = new Thickness(30, 10, 10, 10)
                     }
                 );
            }
        }

        public bool OnBackButtonPressed()
        {
            PlatformSupport.KeyPressed -= KeyPressed_Handler;
            global::AppServices.AppServices.SyncManager.NetworkCatalogChanged -= SyncManager_NetworkCatalogChanged;
            global::AppServices.AppServices.TransferQueue.TransferStateChanged -= SetProgressText;
            EmptyFolderView.GridLoaded -= DgFolderContent_GridLoaded;
            return true;
        }

        /// <summary>
        /// Immersive mode hides the file name, split bar and tab selectors and collapses the file
        /// list; passing false restores them all.
        /// </summary>
        public void SetImmersive(bool immersive)
        {
            var showControls = !immersive;

            lbFileName.IsVisible = showControls;
            frmSplitBar.IsVisible = showControls;
            absTabSelectorsWrapper.IsVisible = showControls;

            FileList.SetCollapsed(immersive);
        }

        private void SelectRepo_Clicked(object sender, EventArgs e)
        {
            PlaySelectSound();
            // The sender is cast directly, so this handler relies on being attached only to
            // RepoButton instances, as RebuildRepoSelector does.
            LastSelectedIndex = ((RepoButton)sender).RepoId;
            // Switching repositories resets the path to that repository's root before reloading.
            SelectedPaths = new string[0];
            slSelectRepo.IsVisible = false;
            ReloadFolder(true);
            AnnounceRepoName();
        }

        private void OnSelectedTabChanged(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Both outputs stay empty whenever the folder cannot be resolved, has no browsing path, or
        /// lies outside the repository root.
        /// </summary>
        void GetCurrentFolderText(out string currentPath, out string displayedPath)
        {
            currentPath = "";
            displayedPath = "";

            var events = global::AppServices.AppServices.FolderLocator;
            var fLog = events.GetRepositoryFolder(LastSelectedIndex);

            if (fLog == null || !fLog.TryGetPathForBrowsing(out string topFullPath)) return;

            string dirPath;

            // With no selected folders the repository root itself is used; otherwise the relative
            // directory built from SelectedPaths.
            if (!(
                SelectedPaths.Length != 0 ? fLog.GetRelativeDir(
                    SelectedPaths
                ) : fLog
            ).TryGetPathForBrowsing(
                out dirPath
            ))
            {
                return;
            }

            // The ordinal prefix check guarantees the Substring below cuts exactly the root part
            // off the full path.
            if (!dirPath.StartsWith(topFullPath, StringComparison.Ordinal)) return;

            currentPath = dirPath;
            var topDisplayPath = events.GetDisplayName(LastSelectedIndex);
            var dirDisplayPath = dirPath.Substring(topFullPath.Length);
            // For example a root of /data/repo, a folder of /data/repo/docs/img and a display name
            // Main give Main/docs/img, while the tooltip keeps the full path.
            displayedPath = topDisplayPath + dirDisplayPath;
        }

        private void UpdateFolderLabel()
        {
            GetCurrentFolderText(out string currentPath, out string displayedPath);
            lbCurrentFolder.Text = displayedPath;
            // Effects are cleared first so repeated updates replace the tooltip instead of
            // stacking several.
            lbCurrentFolder.Effects.Clear();
            lbCurrentFolder.Effects.Add(
                new syrinex.ui.helper.TooltipEffect
                {
                    Tooltip = currentPath
                }
            );
        }

        private void DataGrid_GridDoubleTapped(object sender, Syncfusion.SfDataGrid.XForms.GridDoubleTappedEventsArgs e)
        {
            // The row is cast directly, so a null row returns early but any non-null row must be a
            // FileExplorerObject.
            var rowData = (syrinex.ui.helper.FileExplorerObject)e.RowData;
            if (rowData == null) return;

            if (rowData.IsFolder)
            {
                OpenFolderEvent(rowData);
            }
            else
            {
                UpdatePreview();
            }
        }

        private void DataGrid_GridTapped(object sender, Syncfusion.SfDataGrid.XForms.GridTappedEventsArgs e)
        {
            var rowData = (syrinex.ui.helper.FileExplorerObject)e.RowData;
            if (rowData == null) return;

            if (rowData.IsFolder)
            {
                // A single tap opens a folder only when the user preference allows it; otherwise
                // it just refreshes the action buttons and leaves double tap to open.
                if (global::AppServices.AppServices.Preferences.SingleTapOpensFolders)
                {
                    OpenFolderEvent(rowData);
                }
                else
                {
                    UpdateActionButtons(false);
                }
            }
            else
            {
                UpdatePreview();
            }
        }

        internal void PlaySelectSound()
        {
            DiagnosticsState.verbose = true;

            CreateAudioPlayer().Play();
        }

        public void OpenFolderEvent(syrinex.ui.helper.FileExplorerObject rowData)
        {
            // Listeners are notified before the path changes and the folder reloads.
            FolderOpened?.Invoke(this, EventArgs.Empty);

            PlaySelectSound();

            SetGoUpEnabled(true);

            var path = new global::System.Collections.Generic.List<string>();

            // Both branches give the old path plus the tapped name, e.g. ["docs"] and img become
            // ["docs", "img"], and an empty path with docs becomes ["docs"].
            if (SelectedPaths.Length == 0)
            {
                path.Add(rowData.Name);
            }
            else
            {
                path.AddRange(SelectedPaths);
                path.Add(rowData.Name);
            }

            // A new array replaces the old one rather than altering it, so GetCurrentFolderText
            // reads the updated path on the next reload.
            SelectedPaths = path.ToArray();

            ReloadFolder(true);
        }
    }
}
