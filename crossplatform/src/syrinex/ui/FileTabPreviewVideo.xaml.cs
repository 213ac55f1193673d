/*
 * Shows a video preview for the file picked in a repository file list, building a new player each
 * time a different file is selected. LoadPreview returns early when the joined path matches the
 * one already shown; otherwise it clears the preview grid, resolves the file inside the repository
 * folder and starts playback. On Android the player sits in a wrapper grid whose center cell
 * AdjustSizeCustom sizes to the video's aspect ratio whenever the video opens, the wrapper resizes
 * or fullscreen changes. Any exception during loading replaces the preview with an error label.
 */
using syrinex.ui.helper;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Xamarin.Forms;

namespace syrinex.ui
{
    public partial class FileTabPreviewVideo : Grid, global::IItemSelectionListener
    {
        /// <summary>
        /// Path parts joined with "/". It is set before the player is built, so selecting the same
        /// file after a failed load still returns early.
        /// </summary>
        private string _currentFileName;
        private Octane.Xamarin.Forms.VideoPlayer.VideoPlayer _currentVideoPlayer;
        /// <summary>
        /// Android wrapper grid. It stays null on other platforms, which makes AdjustSizeCustom
        /// return without doing anything.
        /// </summary>
        private Grid gdAspect;
        /// <summary>
        /// Fullscreen state flipped by the Android double tap and reset to false on every new load.
        /// </summary>
        private bool _tapToFullscreen = false;

        internal FileTabPreviewVideo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection callback that hands straight to LoadPreview.
        /// </summary>
        void global::IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem)
        {
            LoadPreview(repoId, currentItem);
        }

        public void LoadPreview(long repoId, FileExplorerObject currentItem)
        {
            try
            {
                if (_currentFileName != null)
                {
                    // An equal path keeps the running player untouched, so reselecting a file does
                    // not restart it.
                    if (_currentFileName.Equals(string.Join("/", currentItem.NameAndPath),
                        System.StringComparison.InvariantCulture))
                    {
                        // same video! not need to start again!!
                        return;
                    }
                }

                _tapToFullscreen = false;
                mainGridPreview.Children.Clear();

                Grid gdRoot = new Grid();

                int volumePercent = 0;

                // On Android the player goes in the middle cell of a 3x3 star grid. The outer
                // cells take up the leftover space, so sizing the center cell letterboxes the
                // video. Volume is 50 here and stays 0 on other platforms.
                if (syrinex.platform.PlatformSupport.CurrentPlatformKind == platform.PlatformKind.ANDROID)
                {
                    // Grid für die Größenanpassung

                    Grid gdSizeAspect = new Grid();

                    gdSizeAspect.VerticalOptions = LayoutOptions.FillAndExpand;
                    gdSizeAspect.HorizontalOptions = LayoutOptions.FillAndExpand;
                    gdSizeAspect.BackgroundColor = Color.Black;
                    gdSizeAspect.SizeChanged += GdAspect_SizeChanged;

                    gdSizeAspect.RowSpacing = 0;
                    gdSizeAspect.ColumnSpacing = 0;

                    // Tap
                    TapGestureRecognizer gr = new TapGestureRecognizer();
                    // Only a double tap on the wrapper toggles fullscreen.
                    gr.NumberOfTapsRequired = 2;
                    gr.Tapped += TapGestureRecognizer_Tapped;
                    gdSizeAspect.GestureRecognizers.Add(gr);
                    // 0    0   0
                    // 0    1   0
                    // 0    0   0
                    gdSizeAspect.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    gdSizeAspect.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    gdSizeAspect.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    gdSizeAspect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gdSizeAspect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gdSizeAspect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    gdSizeAspect.Children.Add(gdRoot);
                    Grid.SetRow(gdRoot, 1);
                    Grid.SetColumn(gdRoot, 1);

                    gdAspect = gdSizeAspect;

                    mainGridPreview.Children.Add(gdSizeAspect);
                    volumePercent = 50;
                }
                else
                {
                    mainGridPreview.Children.Add(gdRoot);
                }

                this._currentFileName = string.Join("/", currentItem.NameAndPath);

                global::ChunkBuffer vfs = 
                    global::AppServices.AppServices.FolderLocator;
                
                gdRoot.Children.Clear();

                Octane.Xamarin.Forms.VideoPlayer.VideoPlayer videoPlayerSnippet 
                    = new Octane.Xamarin.Forms.VideoPlayer.VideoPlayer();

                string fileNameSnippet = null;

                syrinex.vfs.VfsFolder folder =
                    vfs.GetRepositoryFolder(repoId);

                // Turns the item's path parts into a full file name under the repository folder.
                // The player's RootPath is set to that same folder.
                fileNameSnippet = folder.GetRelativeFile(currentItem.NameAndPath).FullName;

                videoPlayerSnippet.RootPath = folder.FullName;
                videoPlayerSnippet.Source = Octane.Xamarin.Forms.VideoPlayer.VideoSource.FromFile(fileNameSnippet);

                _currentVideoPlayer = videoPlayerSnippet;
                gdRoot.Children.Add(videoPlayerSnippet);
                
                videoPlayerSnippet.Volume = volumePercent;
                // Fullscreen changes reported by the player go through the same path as the tap
                // toggle.
                videoPlayerSnippet.OnChangeFullScreen += ChangeFullScreen;
                
                videoPlayerSnippet.AutoPlay = true;
                videoPlayerSnippet.FillMode = FillMode.ResizeAspect;
                // Once the video opens its dimensions are known, so the center cell can be sized.
                videoPlayerSnippet.OnOpened += OnVideoOpend;
                videoPlayerSnippet.Play();
            }
            catch (System.Exception)
            {
                // Any failure above, from path resolution to player setup, ends here and shows a
                // fixed message instead of the preview.
                mainGridPreview.Children.Clear();
                Label message = new Label();
                message.ClassId = "error_video";
                message.Text = "Ups ... something goes wrong! (Unsupported video format)";
                message.HorizontalOptions = LayoutOptions.Center;
                message.VerticalOptions = LayoutOptions.Center;
                message.Padding = 5;
                message.FontSize = 15;
                mainGridPreview.Children.Add(message);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Each double tap flips the state; the new value is passed on.
            _tapToFullscreen = !_tapToFullscreen;
            ChangeFullScreen(_tapToFullscreen);
        }

        private void OnVideoOpend()
        {
            AdjustSizeCustom();
        }

        /// <summary>
        /// Switches the page's fullscreen mode, then refits the video to the changed space.
        /// </summary>
        private void ChangeFullScreen(bool enableFullscreen)
        {
            if (enableFullscreen)
            {
                global::SyncStatePage.Current.ForceFullscreenOn();
            }
            else
            {
                global::SyncStatePage.Current.ForceFullscreenOff();
            }

            AdjustSizeCustom();
        }

        /// <summary>
        /// Fits the video into the wrapper while keeping its aspect ratio. Example: a 800x600
        /// wrapper and a 1920x1080 video give an aspect of about 1.778; 800/1.778 = 450 fits within
        /// 600, so the center is 800x450. A 800x300 wrapper needs 450 &gt; 300, so the center
        /// becomes about 533x300.
        /// </summary>
        private void AdjustSizeCustom()
        {
            if (syrinex.platform.PlatformSupport.CurrentPlatformKind == platform.PlatformKind.WPF)
                return;

            if (_currentVideoPlayer == null)
                return;

            if (gdAspect == null)
                return;

            double videoWidth = _currentVideoPlayer.VideoWidth;
            double videoHeight = _currentVideoPlayer.VideoHeight;
            double mainWidth = this.gdAspect.Width;
            double mainHeight = gdAspect.Height;

            // Returns until both the layout and the video size are positive, for example before
            // the video has opened.
            if (mainWidth <= 0 || mainHeight <= 0 || videoWidth <= 0 || videoHeight <= 0)
                return;

            double videoAspect = videoWidth / videoHeight;

            double calcWidth;
            double calcHeight;

            if (mainHeight >= mainWidth / videoAspect)
            {
                calcWidth = mainWidth;
                calcHeight = mainWidth / videoAspect;
            }
            else
            {
                calcWidth = mainHeight * videoAspect;
                calcHeight = mainHeight;
            }

            gdAspect.RowDefinitions[1].Height = new GridLength(calcHeight);
            gdAspect.ColumnDefinitions[1].Width = new GridLength(calcWidth);
        }

        private void GdAspect_SizeChanged(object sender, System.EventArgs e)
        {
            // Skips widths of 100 or less, which includes the -1 that Xamarin.Forms reports before
            // layout.
            if (this.gdAspect.Width <= 100)
                return;

            AdjustSizeCustom();
        }
    }
}
