// Stand-in for the Xamarin.Forms platform backend (the WPF renderer package, Xamarin.Forms.Platform.WPF), which
// can't run here: a single UI thread, IPlatformServices, an empty system resources provider, device info, and
// layout switched on for elements that have no renderer. It draws nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    /// <summary>One dedicated "main" thread that runs posted work in FIFO order.</summary>
    public sealed class UiDispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback cb, object state)> _queue = new();
        public Thread Thread { get; }
        public Action<Exception> UnhandledException = e => Console.Error.WriteLine("UI thread: " + e);

        public UiDispatcher()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "xf-main" };
            Thread.Start();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (cb, state) in _queue.GetConsumingEnumerable())
            {
                try { cb(state); } catch (Exception e) { UnhandledException(e); }
            }
        }

        public bool IsCurrent => Thread.CurrentThread == Thread;
        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs f on the main thread and waits for its result (rethrows its exception).</summary>
        public T Invoke<T>(Func<T> f) { T r = default; Send(_ => r = f(), null); return r; }
        public void Invoke(Action a) => Send(_ => a(), null);
        /// <summary>Waits until everything posted so far has run.</summary>
        public void Drain() => Send(_ => { }, null);
    }

    public sealed class HeadlessTicker : Ticker
    {
        private readonly UiDispatcher _ui;
        private Timer _timer;
        public HeadlessTicker(UiDispatcher ui) { _ui = ui; }
        protected override void EnableTimer() =>
            _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }

    public sealed class HeadlessPlatformServices : IPlatformServices
    {
        private readonly UiDispatcher _ui;
        public HeadlessPlatformServices(UiDispatcher ui) { _ui = ui; }
        public string RuntimePlatform { get; set; } = Device.WPF;
        public bool IsInvokeRequired => !_ui.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new HeadlessTicker(_ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) =>
            Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 14, NamedSize.Large => 18,
            NamedSize.Body => 14, NamedSize.Caption => 12, NamedSize.Subtitle => 16, NamedSize.Title => 24,
            NamedSize.Header => 32, _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromException<Stream>(new NotSupportedException("headless: no network streams"));
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("headless");
        public void OpenUriAction(Uri uri) => OpenedUris.Enqueue(uri);
        public readonly ConcurrentQueue<Uri> OpenedUris = new();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            int running = 0;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref running, 1) == 1) return; // previous tick still queued
                _ui.Post(__ =>
                {
                    bool again = false;
                    try { again = callback(); }
                    finally { if (again) Volatile.Write(ref running, 0); else timer.Dispose(); }
                }, null);
            }, null, interval, interval);
        }

        public void QuitApplication() { }

        // Views without renderers are measured here: a crude text-ish size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            double w = Math.Min(widthConstraint, Math.Max(40, text.Length * 8)), h = Math.Min(heightConstraint, 20);
            return new SizeRequest(new Size(w, h));
        }
    }

    public sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties / SavePropertiesAsync storage (in memory).</summary>
    public sealed class InMemoryDeserializer : IDeserializer
    {
        public Task<System.Collections.Generic.IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<System.Collections.Generic.IDictionary<string, object>>(new System.Collections.Generic.Dictionary<string, object>());
        public Task SerializePropertiesAsync(System.Collections.Generic.IDictionary<string, object> properties) => Task.CompletedTask;
    }

    public sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1280, 800);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    public static class HeadlessForms
    {
        /// <summary>Call once before any Xamarin.Forms use (and before `new Application`).</summary>
        public static UiDispatcher Init(string runtimePlatform = Device.WPF)
        {
            var ui = new UiDispatcher();
            // Load Xamarin.Forms.Xaml before DependencyService scans assemblies for [assembly: Dependency].
            _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
            Device.PlatformServices = new HeadlessPlatformServices(ui) { RuntimePlatform = runtimePlatform };
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Desktop);
            Device.SetFlags(Array.Empty<string>());
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, InMemoryDeserializer>();
            return ui;
        }

        /// <summary>What DisplayAlert returns; every alert is recorded in Alerts.</summary>
        public static bool AlertAnswer = true;
        public static readonly ConcurrentQueue<AlertArguments> Alerts = new();

        /// <summary>Marks every VisualElement under app as "rendered" (IsPlatformEnabled) so that
        /// Measure/Layout/LayoutChildren/OnSizeAllocated run, now and for elements added later;
        /// answers DisplayAlert.</summary>
        public static void Attach(Application app)
        {
            EnablePlatform(app);
            app.DescendantAdded += (s, e) => EnablePlatform(e.Element);
            app.ModalPushed += (s, e) => EnablePlatform(e.Modal);
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) EnablePlatform(app.MainPage); };
            MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (p, a) => { Alerts.Enqueue(a); a.SetResult(AlertAnswer); });
        }

        public static void EnablePlatform(Element e)
        {
            if (e is VisualElement v) v.IsPlatformEnabled = true;
            foreach (var c in ((IElementController)e).LogicalChildren) EnablePlatform(c);
        }
    }
}
