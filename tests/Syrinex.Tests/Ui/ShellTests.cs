using System;
using System.Reflection;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Ui
{
    /// <summary>
    /// SyncStatePage.Current, its navigation lock and ThemeManager's theme are process-wide: the tests that touch
    /// them run one at a time, after the others.
    /// </summary>
    [CollectionDefinition("Shell", DisableParallelization = true)]
    public class ShellCollection { }

    [Collection("Shell")]
    public class ShellTests
    {
        private class Page : ContentView, IInitializable, IFlagListener
        {
            public bool Ready = true;
            public int Initialized;
            public bool? Fullscreen;
            bool IInitializable.IsInitialized() => Ready;
            void IInitializable.Initialize() => Initialized++;
            void IFlagListener.OnFlagChanged(bool value) => Fullscreen = value;
        }

        private static SyncStatePage NewShell(Action started = null)
        {
            var shell = new SyncStatePage(started ?? (() => { }));
            HeadlessUi.LayOut(shell, 1000, 700);
            return shell;
        }

        private static void Relayout(Element e)
        {
            Headless.HeadlessForms.EnablePlatform(e);
            Layouts(e);
            static void Layouts(Element e)
            {
                if (e is Layout layout) layout.ForceLayout();
                foreach (var child in ((IElementController)e).LogicalChildren) Layouts(child);
            }
        }

        [Fact]
        public void Shell_starts_after_its_first_layout_and_keeps_a_page_stack()
        {
            HeadlessUi.Run(() =>
            {
                int started = 0;
                var shell = NewShell(() => started++);
                Assert.Equal(1, started);
                HeadlessUi.LayOut(shell, 1200, 800);
                Assert.Equal(1, started);
                Assert.Same(shell, SyncStatePage.Current);

                Page first = new Page(), second = new Page(), third = new Page();
                shell.ShowView(first, true);
                shell.AddView(second);
                shell.AddView(third);
                Assert.Null(first.Parent);
                Assert.NotNull(third.Parent);

                shell.Back();
                Assert.NotNull(second.Parent);
                Assert.Null(third.Parent);
                Assert.Equal(2, second.Initialized);

                // A pinned page replaces the stack: there is nothing to go back to.
                shell.ShowView(third, true);
                Assert.Null(second.Parent);
                Assert.Throws<InvalidOperationException>(() => shell.Back());
            });
        }

        [Fact]
        public void A_page_that_is_not_initialized_can_not_be_left()
        {
            HeadlessUi.Run(() =>
            {
                var shell = NewShell();
                Page busy = new Page { Ready = false }, next = new Page();
                shell.ShowView(busy, true);
                shell.AddView(next);
                shell.ShowView(next, true);
                Assert.NotNull(busy.Parent);
                Assert.Null(next.Parent);

                busy.Ready = true;
                shell.AddView(next);
                next.Ready = false;
                shell.Back();
                Assert.NotNull(next.Parent);
                Assert.Null(busy.Parent);
            });
        }

        [Fact]
        public void Fullscreen_gives_the_page_the_whole_frame_and_tells_it()
        {
            HeadlessUi.Run(() =>
            {
                var shell = NewShell();
                var page = new Page();
                shell.ShowView(page, true);
                Relayout(shell);
                Assert.Equal(650, page.Height);
                Assert.False(page.Fullscreen);

                shell.ForceFullscreenOn();
                Relayout(shell);
                Assert.True(page.Fullscreen);
                Assert.Equal(700, page.Height);

                shell.ForceFullscreenOff();
                Relayout(shell);
                Assert.False(page.Fullscreen);
                Assert.Equal(650, page.Height);
            });
        }

        [Fact]
        public void A_view_shown_once_locks_navigation()
        {
            var lockCount = typeof(SyncStatePage).GetField("blockingViewCount", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                HeadlessUi.Run(() =>
                {
                    var shell = NewShell();
                    Page home = new Page(), error = new Page(), other = new Page();
                    shell.ShowView(home, true);
                    shell.ShowMessage("Files");

                    SyncStatePage.ShowViewOnce(error);
                    Assert.NotNull(error.Parent);
                    Assert.Null(home.Parent);

                    shell.AddView(other);
                    shell.ShowView(other, true);
                    shell.Back();
                    SyncStatePage.ShowViewOnce(other);
                    shell.ShowMessage("Other");
                    Assert.NotNull(error.Parent);
                    Assert.Null(other.Parent);
                    Assert.Contains("Files", Texts(shell));
                    Assert.DoesNotContain("Other", Texts(shell));
                });
            }
            finally
            {
                lockCount.SetValue(null, 0L);
            }
        }

        private static string Texts(Element e)
        {
            var text = (e as Label)?.Text + "|";
            foreach (var child in ((IElementController)e).LogicalChildren) text += Texts(child);
            return text;
        }
    }
}
