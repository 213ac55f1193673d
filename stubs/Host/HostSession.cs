// The headless host's session: it does the WPF head's part (MainWindow loads CrossplatformApp, lays the window out,
// forwards keys) on the headless platform, finds views by the field names the pages give them, acts on them as a
// user would, and prints what the screen shows. It stands in for the window and the user, not for program logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Headless;
using syrinex.platform;
using syrinex.ui.helper;
using Xamarin.Forms;

namespace Syrinex.Host
{
    public sealed class HostSession
    {
        public const double WindowWidth = 1280, WindowHeight = 800;

        private readonly UiDispatcher ui;
        private readonly HostPlatform platform;
        public CrossplatformApp App { get; private set; }

        public HostSession(UiDispatcher ui, HostPlatform platform = null)
        {
            this.ui = ui;
            this.platform = platform;
        }

        /// <summary>As MainWindow: LoadApplication(new CrossplatformApp(PlatformKind.WPF)), start, lay out.</summary>
        public void Launch()
        {
            ui.Invoke(() =>
            {
                App = new CrossplatformApp(PlatformKind.WPF);
                HeadlessForms.Attach(App);
                App.SendStart();
                Relayout();
            });
            Settle();
        }

        /// <summary>The view shown in the shell: the top of its page stack.</summary>
        public View CurrentView => ui.Invoke(() => TopPage());

        /// <summary>Runs one command line; returns an error text, or null.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string verb = parts[0], name = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : "";
            string error = null;
            try
            {
                error = Run(verb, name, rest);
            }
            catch (Exception e)
            {
                // What an unhandled exception in a WPF event handler would bring up; the host reports it and goes on.
                error = e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim();
            }
            Settle();
            return error;
        }

        private string Run(string verb, string name, string rest)
        {
            string error = null;
            switch (verb)
            {
                case "tap": error = Act(name + (rest.Length > 0 ? " " + rest : ""), Tap); break;
                case "type": error = Act(name, v => TypeInto(v, rest)); break;
                case "enter": error = Act(name, v => { if (v is Entry e) { e.SendCompleted(); return null; } return "not an entry"; }); break;
                case "row": error = Act(name, v => Grid(v, g => g.Tap(int.Parse(rest)))); break;
                case "open": error = Act(name, v => Grid(v, g => g.DoubleTap(int.Parse(rest)))); break;
                case "navigate": error = Act(name, v => Navigate(v, rest)); break;
                case "key":
                    if (!Enum.TryParse(name, true, out SyrinexKeyCode key)) return "unknown key " + name + " (" + string.Join(", ", Enum.GetNames(typeof(SyrinexKeyCode))) + ")";
                    ui.Invoke(() => CrossplatformApp.OnKeyPressed(key));
                    break;
                case "answer": HeadlessForms.AlertAnswer = name == "yes"; break;
                case "pick": platform?.DialogAnswers.Enqueue((name + " " + rest).Trim()); break;
                case "wait": System.Threading.Thread.Sleep(int.Parse(name ?? "500")); break;
                case "show": break;
                default: return "commands: tap <name|text>, type <name> <text>, enter <name>, row <grid> <n>, open <grid> <n>, navigate <webview> <url>, key <KEY>, answer yes|no, pick <path>, wait <ms>, show, quit";
            }
            return error;
        }

        /// <summary>Lets posted UI work and short background work finish, then lays the window out again.</summary>
        public void Settle()
        {
            for (int i = 0; i < 3; i++)
            {
                System.Threading.Thread.Sleep(100);
                ui.Invoke(Relayout);
            }
        }

        private string Act(string name, Func<Element, string> action)
        {
            return ui.Invoke(() =>
            {
                var target = Find(name);
                return target == null ? "no view named or showing \"" + name + "\"" : action(target);
            });
        }

        private static string Tap(Element v)
        {
            switch (v)
            {
                case Button b: ((IButtonController)b).SendClicked(); return null;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); return null;
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
            }
            for (var e = v; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null) { tap.SendTapped((View)e); return null; }
            }
            return "nothing to tap on " + v.GetType().Name;
        }

        private static string TypeInto(Element v, string text)
        {
            if (v is InputView input) { input.Text = text; return null; }
            return "not a text field: " + v.GetType().Name;
        }

        private static string Grid(Element v, Action<Syncfusion.SfDataGrid.XForms.SfDataGrid> action)
        {
            if (v is Syncfusion.SfDataGrid.XForms.SfDataGrid grid) { action(grid); return null; }
            return "not a grid: " + v.GetType().Name;
        }

        private static string Navigate(Element v, string url)
        {
            if (!(v is WebView web)) return "not a web view: " + v.GetType().Name;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            web.SendNavigating(navigating);
            if (!navigating.Cancel) web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            return null;
        }

        // ---- finding views ----

        private View TopPage()
        {
            var shell = Field(Application.Current?.MainPage, "layout");
            var pages = Field(shell, "_pages") as Stack<View>;
            return pages != null && pages.Count > 0 ? pages.Peek() : null;
        }

        private static object Field(object owner, string name) =>
            owner?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner);

        /// <summary>The views the shown page and the shell hold in fields (XamlG's x:Name fields and code-built ones),
        /// found through the project's own view classes they contain.</summary>
        private Dictionary<string, Element> NamedViews()
        {
            var named = new Dictionary<string, Element>();
            var seen = new HashSet<object>();
            void Collect(object owner, int depth)
            {
                if (owner == null || depth > 3 || !seen.Add(owner)) return;
                for (var type = owner.GetType(); type != null && IsProjectType(type); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(owner) is Element element)
                        {
                            if (!named.ContainsKey(field.Name)) named[field.Name] = element;
                            if (IsProjectType(element.GetType())) Collect(element, depth + 1);
                        }
                    }
                }
            }
            Collect(Field(Application.Current?.MainPage, "layout"), 0);
            Collect(TopPage(), 0);
            return named;
        }

        private static bool IsProjectType(Type t) => t.Assembly.GetName().Name == "crossplatform";

        private Element Find(string name)
        {
            if (NamedViews().TryGetValue(name, out var view)) return view;
            return Visible(TopPage()).Concat(Visible(Field(Application.Current?.MainPage, "layout") as Element))
                .FirstOrDefault(e => TextOf(e) == name);
        }

        private static IEnumerable<Element> Visible(Element root)
        {
            if (root == null || (root is VisualElement v && !v.IsVisible)) yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Visible(child)) yield return e;
        }

        private static string TextOf(Element e) => e switch
        {
            Button b => b.Text,
            Label l => l.Text ?? l.FormattedText?.ToString(),
            InputView i => i.Text,
            _ => null,
        };

        // ---- printing ----

        private void Relayout()
        {
            var page = Application.Current?.MainPage;
            if (page == null) return;
            HeadlessForms.EnablePlatform(page);
            page.Layout(new Rectangle(0, 0, WindowWidth, WindowHeight));
            ForceLayouts(page);
        }

        private static void ForceLayouts(Element e)
        {
            if (e is Layout layout) layout.ForceLayout();
            foreach (var child in ((IElementController)e).LogicalChildren) ForceLayouts(child);
        }

        /// <summary>What the screen shows: the page, its title, then its visible labels, fields, buttons and rows.</summary>
        public string Screen()
        {
            return ui.Invoke(() =>
            {
                var text = new StringBuilder();
                var top = TopPage();
                var shell = Field(Application.Current?.MainPage, "layout");
                text.AppendLine("== " + (top?.GetType().Name ?? "(no page)") + " == " + ((Field(shell, "title") as Label)?.Text ?? ""));
                var names = NamedViews().GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);
                foreach (var e in Visible(top))
                {
                    names.TryGetValue(e, out var name);
                    string label = name == null ? "" : " " + name;
                    switch (e)
                    {
                        case Button b: text.AppendLine("[button" + label + "] " + b.Text); break;
                        case Entry en: text.AppendLine("[entry" + label + "] " + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "****" : en.Text) + (string.IsNullOrEmpty(en.Text) ? "(" + en.Placeholder + ")" : "")); break;
                        case Editor ed: text.AppendLine("[editor" + label + "] " + ed.Text); break;
                        case Label l when !string.IsNullOrEmpty(TextOf(l)): text.AppendLine((name == null ? "" : "[" + name + "] ") + TextOf(l)); break;
                        case Switch s: text.AppendLine("[switch" + label + "] " + (s.IsToggled ? "on" : "off")); break;
                        case WebView w: text.AppendLine("[web" + label + "] " + (w.Source as UrlWebViewSource)?.Url); break;
                        case Syncfusion.SfDataGrid.XForms.SfDataGrid g:
                            text.AppendLine("[grid" + label + "] " + g.Rows.Count + " rows, selected " + g.SelectedIndex);
                            int row = 1;
                            foreach (var item in g.Rows) text.AppendLine("  " + row++ + ". " + Describe(item, g));
                            break;
                        default:
                            if (e.GetType().FullName == "EfficientControls.Switch")
                                text.AppendLine("[switch" + label + "] " + (Equals(e.GetType().GetProperty("Switched")?.GetValue(e), true) ? "on" : "off"));
                            break;
                    }
                }
                foreach (var alert in DrainAlerts()) text.AppendLine("[alert] " + alert);
                return text.ToString();
            });
        }

        private static string Describe(object item, Syncfusion.SfDataGrid.XForms.SfDataGrid grid)
        {
            var values = grid.Columns.Select(c => c.MappingName).Where(n => !string.IsNullOrEmpty(n))
                .Select(n => item.GetType().GetProperty(n)?.GetValue(item)).Where(v => v != null);
            var line = string.Join(" | ", values);
            return line.Length > 0 ? line : item.ToString();
        }

        private static IEnumerable<string> DrainAlerts()
        {
            while (HeadlessForms.Alerts.TryDequeue(out var a))
                yield return a.Title + ": " + a.Message + " -> " + (HeadlessForms.AlertAnswer ? a.Accept : a.Cancel);
        }
    }
}
