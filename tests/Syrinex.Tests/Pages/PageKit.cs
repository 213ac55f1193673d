using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Syrinex.Tests.Ui;
using Xamarin.Forms;
using Xunit;

namespace Syrinex.Tests.Pages
{
    /// <summary>What a user does on a page (tap, click, type) and a shell to show pages in; view work runs on the UI thread.</summary>
    internal static class PageKit
    {
        public static SyncStatePage NewShell()
        {
            var shell = new SyncStatePage(() => { });
            HeadlessUi.LayOut(shell, 1000, 700);
            shell.ShowView(new ContentView(), true);
            return shell;
        }

        /// <summary>The page on top of the shell's stack.</summary>
        public static View Top(SyncStatePage shell) => SyncStatePage.Current == shell ? TopOf(shell) : null;

        private static View TopOf(SyncStatePage shell)
        {
            var layout = (MainShellLayout)shell.Content;
            var pages = (System.Collections.Generic.Stack<View>)typeof(MainShellLayout).GetField("_pages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layout);
            return pages.Peek();
        }

        public static T Named<T>(Element page, string name) where T : Element => page.FindByName<T>(name);

        /// <summary>Every element of type T under the element, in order.</summary>
        public static System.Collections.Generic.IEnumerable<T> All<T>(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                if (child is T found) yield return found;
                foreach (T below in All<T>(child)) yield return below;
            }
        }

        public static void Click(Element page, string button) => Named<Button>(page, button).SendClicked();

        public static void Tap(View view)
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(tap, new object[] { view });
        }

        /// <summary>Runs a private step of a page (one the page reaches only through a store the tests can't have).</summary>
        public static object Call(object page, string method, params object[] args) =>
            page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);

        /// <summary>Waits, off the UI thread, until what the page shows (read on the UI thread) meets the condition.</summary>
        public static void WaitFor(Func<bool> shown)
        {
            var clock = Stopwatch.StartNew();
            while (!HeadlessUi.Run(shown))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the page did not show it in time");
                Thread.Sleep(20);
            }
        }
    }
}
