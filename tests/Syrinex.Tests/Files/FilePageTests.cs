using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Plugin.SimpleAudioPlayer;
using syrinex.platform;
using syrinex.ui;
using syrinex.ui.helper;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Files
{
    /// <summary>
    /// The file page over the rows its list holds. The rows stand for what the file index lists (LoadFolderItems):
    /// the index (AppServices.FileIndex) and the repository registry (AppServices.FolderLocator) can't be built here,
    /// their first statements being hidden SQL, so they stay null and the page's calls into them fail where noted.
    /// </summary>
    [Collection("Shell")]
    public class FilePageTests
    {
        private static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        private static FileExplorerObject File(string name, long size, long date, SyncStateEnum state = SyncStateEnum.InSync) =>
            new FileExplorerObject { Name = name, NameAndPath = new[] { name }, Size = size, DateModification = date, SyncState = state };

        private static FileExplorerObject Folder(string name, long date) =>
            new FileExplorerObject { Name = name, NameAndPath = new[] { name }, Size = -1, DateModification = date, IsFolder = true };

        private static (FilePage page, ResizableDataGrid grid) NewPage(params FileExplorerObject[] rows)
        {
            var page = new FilePage();
            HeadlessUi.LayOut(page, 1000, 700);
            var grid = Get<ResizableDataGrid>(page, "EmptyFolderView");
            ((ObservableFileExplorerCollection)grid.ItemsSource).ReplaceItems(rows);
            return (page, grid);
        }

        private static string Names(ResizableDataGrid grid) => string.Join(",", grid.Rows.Cast<FileExplorerObject>().Select(r => r.Name));

        private static int RowOf(ResizableDataGrid grid, string name) =>
            grid.Rows.Cast<FileExplorerObject>().ToList().FindIndex(r => r.Name == name) + 1;

        private static T Find<T>(Element e) where T : Element =>
            e as T ?? ((IElementController)e).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);

        private static void TapTab(FilePage page, int tab)
        {
            var frame = Get<ModeSelectorLayout>(page, "TabSelectorView").Children.OfType<Frame>().ElementAt(tab);
            ((TapGestureRecognizer)frame.GestureRecognizers[0]).SendTapped(frame);
        }

        [Fact]
        public void The_list_shows_its_rows_and_sorting_by_name_size_and_date_orders_them_and_keeps_the_selection()
        {
            HeadlessUi.Run(() =>
            {
                // As the index lists a folder: its files, then its folders.
                var (page, grid) = NewPage(File("b.txt", 300, 20), File("a.png", 100, 30), File("c.xyz", 200, 10), Folder("docs", 40));
                Assert.Equal("b.txt,a.png,c.xyz,docs", Names(grid));

                grid.Tap(2);
                Assert.Equal("a.png", ((FileExplorerObject)grid.SelectedItem).Name);
                Assert.Equal("a.png", Get<Label>(page, "lbFileName").Text);

                // A tap on a column header sorts by it, ascending, then descending.
                grid.Tap(0, 1);
                Assert.Equal("a.png,b.txt,c.xyz,docs", Names(grid));
                grid.Tap(0, 1);
                Assert.Equal("docs,c.xyz,b.txt,a.png", Names(grid));
                Assert.Equal(4, grid.SelectedIndex);
                grid.Tap(0, 2);
                Assert.Equal("docs,a.png,c.xyz,b.txt", Names(grid));
                grid.Tap(0, 3);
                Assert.Equal("c.xyz,b.txt,a.png,docs", Names(grid));
                Assert.Equal("a.png", ((FileExplorerObject)grid.SelectedItem).Name);
                Assert.Equal(3, grid.SelectedIndex);
            });
        }

        [Fact]
        public void A_tapped_file_shows_its_details_and_the_preview_of_its_type_or_the_missing_notice()
        {
            HeadlessUi.Run(() =>
            {
                var (page, grid) = NewPage(File("photo.png", 2048, 30), File("notes.xyz", 10, 20), File("README", 10, 20),
                    File("lost.jpg", 10, 20, SyncStateEnum.Missing), File("song.mp3", 10, 20), File("clip.mp4", 10, 20), Folder("docs", 40));
                var panel = Get<Frame>(page, "frmAuxContainer");

                // The first tab: the file's details through the list's converters.
                grid.Tap(1);
                var details = Assert.IsType<FileTabDetails>(panel.Content);
                var texts = details.Children.OfType<Label>().Select(l => l.Text).ToArray();
                Assert.Equal(new[] { "photo.png", "2 KB", new FileExplorerDateConverter().Convert(30L, null, null, null), "InSync" }, texts);
                Assert.True(Get<ScrollView>(page, "svAuxilaryPanel").IsVisible);

                // The third tab: the preview by the extension. Image, sound and video are read from the repository's
                // folder through the registry (AppServices.FolderLocator, not to be had here): each tab shows its notice.
                TapTab(page, 2);
                var image = Assert.IsType<FileTabPreviewImage>(panel.Content);
                Assert.True(Get<Label>(image, "lblImageNoLoaded").IsVisible);
                Assert.Equal(ScrollOrientation.Neither, Get<ScrollView>(page, "svAuxilaryPanel").Orientation);
                grid.Tap(5);
                Assert.True(Get<Label>(Assert.IsType<FileTabPreviewAudio>(panel.Content), "lblAudioNoLoaded").IsVisible);
                grid.Tap(6);
                Assert.Equal("error_video", Assert.IsType<FileTabPreviewVideo>(panel.Content).Children.Single().ClassId);

                // An unknown extension gets the default tab with that extension's icon; no extension, no icon.
                grid.Tap(2);
                var other = Assert.IsType<FileTabPreviewDefault>(panel.Content);
                Assert.NotNull(Get<Image>(other, "imgExtension").Source);
                grid.Tap(3);
                Assert.Same(other, panel.Content);
                Assert.Null(Get<Image>(other, "imgExtension").Source);

                grid.Tap(4);
                var missing = Assert.IsType<FileTabPreviewMissing>(panel.Content);
                Assert.Equal("File is missing.", Get<Label>(missing, "lblFileMissing").Text);
            });
        }

        [Fact]
        public void Keys_move_the_selection_open_the_selected_folder_and_go_back_up()
        {
            var player = CrossSimpleAudioPlayer.Current;
            global::AppServices.AppServices.SyncManager = new SyncWorker();
            global::AppServices.AppServices.TransferQueue = new TransferQueue();
            FilePage page = null;
            try
            {
                HeadlessUi.Run(() =>
                {
                    ResizableDataGrid grid;
                    (page, grid) = NewPage(File("a.txt", 1, 1), Folder("docs", 2));
                    // The page's appearance subscribes to the keys, then asks the registry for the repositories.
                    Assert.Throws<NullReferenceException>(() => page.OnPageAppearing());
                    Assert.Empty(FilePage.SelectedPaths);

                    grid.Tap(1);
                    CrossplatformApp.OnKeyPressed(SyrinexKeyCode.DOWN);
                    Assert.Equal("docs", ((FileExplorerObject)grid.SelectedItem).Name);
                    Assert.False(Get<ScrollView>(page, "svAuxilaryPanel").IsVisible);
                    CrossplatformApp.OnKeyPressed(SyrinexKeyCode.DOWN);
                    Assert.Equal(2, grid.SelectedIndex);

                    // ENTER opens the folder one level down, with the select sound, and lists it from the index: empty
                    // without one. Its label then needs the registry.
                    Assert.Throws<NullReferenceException>(() => CrossplatformApp.OnKeyPressed(SyrinexKeyCode.ENTER));
                    Assert.Equal(new[] { "docs" }, FilePage.SelectedPaths);
                    Assert.Empty(grid.Rows);
                    Assert.False(Get<Image>(page, "imgGoOneLevelUp").InputTransparent);
                    Assert.Equal(0.05, player.Duration, 3);

                    // Going up drops the last folder, also where an earlier one bears its name.
                    FilePage.SelectedPaths = new[] { "docs", "a", "docs" };
                    Assert.Throws<NullReferenceException>(() => CrossplatformApp.OnKeyPressed(SyrinexKeyCode.BACKSPACE));
                    Assert.Equal(new[] { "docs", "a" }, FilePage.SelectedPaths);
                    FilePage.SelectedPaths = new[] { "docs" };

                    Assert.Throws<NullReferenceException>(() => CrossplatformApp.OnKeyPressed(SyrinexKeyCode.BACKSPACE));
                    Assert.Empty(FilePage.SelectedPaths);
                    Assert.True(Get<Image>(page, "imgGoOneLevelUp").InputTransparent);
                    // At the root the back keys do nothing.
                    CrossplatformApp.OnKeyPressed(SyrinexKeyCode.ESC);
                });
            }
            finally
            {
                if (page != null) HeadlessUi.Run(() => page.OnBackButtonPressed());
                global::AppServices.AppServices.SyncManager = null;
                global::AppServices.AppServices.TransferQueue = null;
            }
        }

        [Fact]
        public void The_summary_counts_the_listed_files_by_sync_state()
        {
            global::AppServices.AppServices.SyncManager = new SyncWorker();
            try
            {
                SummaryInfo summary = null;
                HeadlessUi.Run(() =>
                {
                    var shell = new SyncStatePage(() => { });
                    HeadlessUi.LayOut(shell, 1000, 700);
                    var (page, _) = NewPage();
                    FilePage.SelectedPaths = new[] { "docs" };
                    var frame = Get<CustomFrame>(page, "SummaryFrame");
                    ((TapGestureRecognizer)frame.GestureRecognizers[0]).SendTapped(frame);
                    summary = Find<SummaryInfo>(shell);
                });
                // The counting runs on its own thread over the index's listing, here none.
                for (int i = 0; i < 100 && HeadlessUi.Run(() => Get<Label>(summary, "lbTotalSumCount").Text) == null; i++)
                    Thread.Sleep(50);
                HeadlessUi.Run(() =>
                {
                    Assert.Equal("docs", Get<Label>(summary, "lbFolderTitleText").Text);
                    Assert.Equal("0", Get<Label>(summary, "lbFileInSyncCount").Text);
                    Assert.Equal("0   0Kb/s   0Kb/s", Get<Label>(summary, "lbFileNeedDwCount").Text);
                    Assert.Equal("0", Get<Label>(summary, "lbTotalSumCount").Text);
                    Assert.False(Get<Grid>(summary, "slSummaryFolderInfo").IsVisible);
                    Assert.False(Get<StackLayout>(summary, "LoaderLayout").IsVisible);
                    ((IInitializable)summary).IsInitialized();
                });
            }
            finally
            {
                global::AppServices.AppServices.SyncManager = null;
            }
        }
    }
}
