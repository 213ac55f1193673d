using System;
using System.Collections.Generic;
using System.Linq;
using syrinex.ui;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Pages
{
    [Collection("Shell")]
    public class StatusPageTests
    {
        [Fact]
        public void The_newest_message_of_each_kind_shows_and_a_dismissed_kind_stays_hidden()
        {
            var cache = new PageCacheManager();
            cache.Add((ChangeKind)1, "old notice", "stale");
            cache.Add((ChangeKind)2, "disk", "The disk is full.\r\nFree some space.");
            cache.Add((ChangeKind)1, "new notice", "Sync resumed.");
            AppServices.AppServices.PageCache = cache;
            try
            {
                HeadlessUi.Run(() =>
                {
                    var shell = PageKit.NewShell();
                    var page = new StatusPage();
                    shell.AddView(page);
                    var messages = PageKit.Named<StackLayout>(page, "slMessagesContent").Children.Cast<MessageFrame>().ToList();
                    Assert.Equal(new[] { "new notice", "disk" }, messages.Select(Header));
                    Assert.Equal(new[] { "The", "disk", "is", "full.", "Free", "some", "space." },
                        Words(messages[1]).Select(w => w.Text.TrimEnd('\u00A0')));
                    // The words of a line flow side by side, each as wide as its text.
                    HeadlessUi.LayOut(page, 1000, 700);
                    var (first, second) = (Words(messages[1]).ElementAt(0), Words(messages[1]).ElementAt(1));
                    Assert.True(first.Y == second.Y && first.Bounds.Right == second.X, first.Bounds + " " + second.Bounds);
                    Assert.Equal(first.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Width, first.Width);

                    // The close image hides the frame and marks its kind; the due date of the next notice goes to the
                    // preferences, which are not built here (hidden SQL): the page's own catch takes that.
                    PageKit.Tap(PageKit.All<Image>(messages[0]).Single(i => i.GestureRecognizers.Count > 0));
                    Assert.False(messages[0].IsVisible);
                    Assert.True(cache.IsDismissed((ChangeKind)1));

                    ((IInitializable)page).IsInitialized();
                    shell.AddView(new ContentView());
                    shell.Back();
                    Assert.Equal(new[] { "disk" }, PageKit.Named<StackLayout>(page, "slMessagesContent").Children.Cast<MessageFrame>().Select(Header));
                    // Leaving stopped the polling; coming back starts it again.
                    Assert.False(page.isStopRequested);
                    ((IInitializable)page).IsInitialized();
                });
            }
            finally
            {
                AppServices.AppServices.PageCache = null;
            }
        }

        [Fact]
        public void Transfers_go_to_their_sections_and_a_long_list_opens_the_whole_list()
        {
            AppServices.AppServices.PageCache = new PageCacheManager();
            try
            {
                HeadlessUi.Run(() =>
                {
                    var shell = PageKit.NewShell();
                    var page = new StatusPage();
                    shell.AddView(page);
                    long now = UnixTime.Now();
                    // What LoadStatus reads in one transaction of the file index (hidden SQL) and hands to the UI.
                    var transfers = new List<QueryFilter>
                    {
                        new QueryFilter { Limit = 0, SortDescending = true, SearchText = "done.txt", CreatedBefore = now },
                        new QueryFilter { Limit = 0, MaxSize = 250, MinSize = 1000, SearchText = "half.bin", CreatedBefore = now },
                        new QueryFilter { Limit = 0, SearchText = "later.doc" },
                        new QueryFilter { Limit = 1, IncludeDeleted = true, PageIndex = 7, SearchText = "held.pdf", CreatedBefore = now },
                        new QueryFilter { Limit = 1, MaxSize = 1, MinSize = 2, PageIndex = 8, SearchText = "lost.txt", CreatedBefore = now },
                    };
                    PageKit.Call(page, "ApplyStatusToUi", transfers, new Dictionary<int, string> { [7] = "/docs" });

                    Assert.Equal(new[] { "done.txt" }, RowTexts(page, "slComplDownload").Select(r => r[0]));
                    Assert.Equal(new[] { "half.bin", "25%" }, RowTexts(page, "slDownloadProg").Single().Take(2));
                    Assert.Equal("later.doc", ((Label)PageKit.Named<StackLayout>(page, "slFutureDownload").Children[1]).Text);
                    Assert.Equal(new[] { "held.pdf", "Folder: /docs" }, RowTexts(page, "slPausedUpload").Single().Take(2));
                    // An upload whose folder is not known shows without one.
                    Assert.Equal(new[] { "lost.txt", "50%", "Folder: " }, RowTexts(page, "slUploadProg").Single().Take(3));
                    Assert.False(PageKit.Named<Label>(page, "lbDownComplNone").IsVisible);
                    Assert.True(PageKit.Named<Label>(page, "lbUplComplNone").IsVisible);
                    Assert.False(PageKit.Named<Frame>(page, "frmShowMoreDwn").IsVisible);

                    var many = Enumerable.Range(1, 11).Select(i => new QueryFilter { SortDescending = true, SearchText = "f" + i, CreatedBefore = now }).ToList();
                    PageKit.Call(page, "ApplyStatusToUi", many, new Dictionary<int, string>());
                    Assert.Equal(11, RowTexts(page, "slComplDownload").Count);
                    Assert.True(PageKit.Named<Label>(page, "lbDownProgNone").IsVisible);
                    Assert.Single(PageKit.Named<StackLayout>(page, "slPausedUpload").Children);

                    var showMore = PageKit.Named<Frame>(page, "frmShowMoreDwn");
                    Assert.True(showMore.IsVisible);
                    PageKit.Tap(showMore);
                    var whole = Assert.IsType<ShowMoreFilesPage>(PageKit.Top(shell));
                    Assert.Equal(nameof(TypeOfStatusFile.completeDownload), whole.Children.OfType<Label>().First().Text);
                });
            }
            finally
            {
                AppServices.AppServices.PageCache = null;
            }
        }

        private static string Header(MessageFrame frame) =>
            PageKit.All<Label>(frame).First(l => l.ClassId == "lb_MessageHeader_0").Text;

        private static IEnumerable<Label> Words(MessageFrame frame) =>
            PageKit.All<Label>(frame).Where(l => l.ClassId == "lbCurrenLine");

        private static List<string[]> RowTexts(StatusPage page, string section) =>
            PageKit.Named<StackLayout>(page, section).Children.Skip(1).Cast<Grid>()
                .Select(row => row.Children.Cast<Label>().Select(l => l.Text).ToArray()).ToList();
    }
}
