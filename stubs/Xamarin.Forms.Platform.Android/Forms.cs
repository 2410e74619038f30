// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init sets up
// the platform services on one UI thread, and the activity loads the application onto a screen
// that is drawn as text (see Screen).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Makes the calling thread the UI thread and hands Xamarin.Forms the platform's services.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            UiThread.Install();
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity as Android.App.Activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The UI thread's queue. Work posted from anywhere runs on the thread that pumps it, with the
    /// screen brought up to date after each item.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Tuple<SendOrPostCallback, object, bool, bool>> queue = new BlockingCollection<Tuple<SendOrPostCallback, object, bool, bool>>();
        private Thread thread;

        public static UiThread Current { get; private set; }

        public static Action AfterWork { get; set; }

        public static void Install()
        {
            Current = new UiThread { thread = Thread.CurrentThread };
            SetSynchronizationContext(Current);
        }

        public bool IsUiThread
        {
            get { return Thread.CurrentThread == thread; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(Tuple.Create(d, state, false, true));
        }

        /// <summary>
        /// Work that comes with the clock, such as animation ticks or a web page's timers: it does
        /// not keep the phone from being quiet, and the screen is brought up to date after it only
        /// when refresh is set.
        /// </summary>
        public void PostTick(Action action, bool refresh = false)
        {
            queue.Add(Tuple.Create<SendOrPostCallback, object, bool, bool>(_ => action(), null, true, refresh));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        /// <summary>
        /// Runs queued work until the condition holds or the timeout passes; true when it held.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                RunOne(left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>
        /// Runs queued work until nothing but animation ticks has come for the quiet time.
        /// </summary>
        public void PumpQuiet(TimeSpan quiet, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            var lastWork = DateTime.UtcNow;
            while (DateTime.UtcNow - lastWork < quiet && DateTime.UtcNow < end)
            {
                if (RunOne(TimeSpan.FromMilliseconds(20)) == true)
                {
                    lastWork = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Runs one queued item: null when there was none, else whether it was real work. Clock work
        /// skips AfterWork unless it may change the pages (posted with refresh).
        /// </summary>
        private bool? RunOne(TimeSpan wait)
        {
            Tuple<SendOrPostCallback, object, bool, bool> item;
            if (!queue.TryTake(out item, wait))
            {
                return null;
            }
            var previous = SynchronizationContext.Current;
            SetSynchronizationContext(this);
            try
            {
                item.Item1(item.Item2);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
            if (item.Item4)
            {
                AfterWork?.Invoke();
            }
            return !item.Item3;
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired
        {
            get { return !UiThread.Current.IsUiThread; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // The theme is always Light in this stub, whereas Xamarin.Forms on Android reports
            // Dark when the system is in night mode.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            UiThread.Current.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public System.Reflection.Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return targetElementType == typeof(Label) || targetElementType == typeof(Button) ? 14 : 18;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The cancellation token is ignored here, so a cancelled request still runs to its
            // end; the Android platform passes the token on to the request.
            return http.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Every call throws in this stub, unlike Xamarin.Forms on Android, which gives the
            // app's isolated storage.
            throw new NotSupportedException("No isolated storage on this phone");
        }

        public void OpenUriAction(Uri uri)
        {
            // This stub only writes the address to the console, where Xamarin.Forms on Android
            // starts an activity to view it.
            Console.WriteLine("OPEN " + uri);
        }

        public void QuitApplication()
        {
            Console.WriteLine("APP: quit");
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No native view is measured. The width is 8 per character, at least 40 and at most
            // the width constraint (360 when that is unbounded), and the height is always 40, so a
            // 10-character label gives 80 by 40.
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, Math.Max(40, text.Length * 8));
            return new SizeRequest(new Size(width, 40));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => UiThread.Current.Post(s =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }
    }

    internal class AndroidTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => UiThread.Current.PostTick(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen size and scale are fixed here, while the platform reads them from the
        /// device's display metrics.
        /// </summary>
        public override Size PixelScreenSize
        {
            get { return new Size(1080, 1920); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 3; }
        }
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                // These styles carry no setters, whereas the platform fills them from the Android
                // theme's text appearances.
                resources[key] = new Style(typeof(Label));
            }
            return resources;
        }
    }

    internal class Deserializer : IDeserializer
    {
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // Application.Properties always start empty here and saves are dropped, whereas the
            // platform reads and writes them in a file.
            return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The activity that hosts a Xamarin.Forms application.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public Screen Screen { get; private set; }

        protected void LoadApplication(Application application)
        {
            Screen = new Screen(application);
            application.SendStart();
            Screen.Refresh();
        }

        /// <summary>
        /// AppCompat sends Disappearing when another window covers the activity, and Appearing
        /// when it comes back.
        /// </summary>
        protected override void OnPause()
        {
            Screen?.Pause();
        }

        protected override void OnResume()
        {
            Screen?.Resume();
        }
    }
}
