// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsMaterial, FormsAppCompatActivity): Forms runs on a main loop of this machine, and what a renderer would show is kept for the host's text screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>
        /// The context and bundle are ignored here, while Xamarin.Forms reads the activity's
        /// display metrics and resources; the services set below come from this machine instead.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized) return;
            IsInitialized = true;
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
            HostScreen.Attach();
        }
    }

    public static class FormsMaterial
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms, whose FormsMaterial.Init registers the
        /// renderers of the Material visual.
        /// </summary>
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
        Application application;
        bool started;

        /// <summary>
        /// A null application is stored without complaint here, whereas Xamarin.Forms throws
        /// ArgumentNullException; no renderers are created, so no page is drawn natively.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init() before LoadApplication()");
            this.application = application;
            Application.SetCurrentApplication(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (application == null) return;
            if (started) application.SendResume();
            else application.SendStart();
            started = true;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        // Back goes to the top modal page first, then to the main page; what neither handles finishes the activity.
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                    return;
                }
                if (main.SendBackButtonPressed()) return;
            }
            base.OnBackPressed();
        }
    }

    // The app's main (UI) thread: one queue of work, run in order, with a synchronization context so awaits come back to it.
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        public static event Action Idle;
        public static bool IsMainThread => Thread.CurrentThread == thread;
        public static bool IsRunning => thread != null;
        public static int Pending => queue.Count;

        public static void Post(Action action) => queue.Add(action);

        public static Thread Start()
        {
            var ready = new ManualResetEventSlim();
            var t = new Thread(() => Run(ready.Set)) { IsBackground = true, Name = "main" };
            t.Start();
            ready.Wait();
            return t;
        }

        public static void Run(Action started = null)
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new Context());
            started?.Invoke();
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    if (queue.Count == 0) Idle?.Invoke();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    if (!AndroidEnvironment.RaiseUnhandled(ex)) throw;
                }
            }
        }

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else InvokeAsync(() => d(state)).GetAwaiter().GetResult();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    // What the renderers would put on the screen: the visible pages (sent Appearing/Disappearing as they come and go), open dialogs and opened links.
    public static class HostScreen
    {
        public static List<object> Dialogs { get; } = new List<object>();
        public static List<Uri> OpenedUris { get; } = new List<Uri>();
        static List<Page> visible = new List<Page>();

        internal static void Attach()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (p, a) => Hold(a, a.Result.Task));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (p, a) => Hold(a, a.Result.Task));
            MessagingCenter.Subscribe<Page, PromptArguments>(Dialogs, Page.PromptSignalName, (p, a) => Hold(a, a.Result.Task));
            MainLoop.Idle += Refresh;
        }

        static void Hold(object dialog, Task answered)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            answered.ContinueWith(t => { lock (Dialogs) Dialogs.Remove(dialog); });
        }

        // Completes the oldest open dialog with the button or text a user chose; false when no dialog is open.
        public static bool Answer(string answer)
        {
            object dialog;
            lock (Dialogs) dialog = Dialogs.FirstOrDefault();
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(string.Equals(answer, alert.Accept, StringComparison.OrdinalIgnoreCase));
                    return true;
                case ActionSheetArguments sheet:
                    sheet.SetResult(answer);
                    return true;
                case PromptArguments prompt:
                    prompt.SetResult(string.Equals(answer, prompt.Cancel, StringComparison.OrdinalIgnoreCase) ? null : answer);
                    return true;
            }
            return false;
        }

        public static IReadOnlyList<Page> VisiblePages => visible;

        // The pages a user sees now: the top modal page, else the main page, with the current pages of their containers.
        public static List<Page> CurrentPages()
        {
            var list = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null) return list;
            Add(main.Navigation.ModalStack.LastOrDefault() ?? main, list);
            return list;
        }

        static void Add(Page page, List<Page> list)
        {
            if (page == null) return;
            list.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    Add(flyout.Flyout, list);
                    Add(flyout.Detail, list);
                    break;
                case NavigationPage navigation:
                    Add(navigation.CurrentPage, list);
                    break;
                case TabbedPage tabbed:
                    Add(tabbed.CurrentPage, list);
                    break;
            }
        }

        public static void Refresh()
        {
            var now = CurrentPages();
            foreach (var gone in visible.Where(p => !now.Contains(p)).Reverse().ToList()) gone.SendDisappearing();
            var before = visible;
            visible = now;
            foreach (var page in now.Where(p => !before.Contains(p))) page.SendAppearing();
        }
    }

    class HostPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms on Android follows the device's night-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Work goes to this host's MainLoop queue rather than to Android's main looper as in
        /// Xamarin.Forms.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here, while Xamarin.Forms on Android returns isolated storage for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this host");
        /// <summary>
        /// The link is only recorded, while Xamarin.Forms on Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => HostScreen.OpenedUris.Add(uri);
        public void QuitApplication() => global::Android.App.ActivityThread.Current?.Finish();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        // A text cell of the host screen: one line of about seven points a character.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var width = Math.Min(widthConstraint, Math.Max(40, text.Length * 7));
            return new SizeRequest(new Size(width, 20));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes here, while Xamarin.Forms reads the metrics of the real display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, whereas Xamarin.Forms on Android supplies the Device.Styles
        /// entries such as BodyStyle and TitleStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
