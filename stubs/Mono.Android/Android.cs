// Stand-in for the Android platform (Mono.Android) as the app's Android side calls it: what the
// phone would show or open is printed, the package's version comes from AndroidManifest.xml and its
// assets from the Assets folder next to the app, public folders lie under the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // SdkInt is fixed at Tiramisu (33) here, whatever the machine, while Android
                // reports the running device's API level.
                get { return BuildVersionCodes.Tiramisu; }
            }
        }
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Bundle
    {
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// The phone's shared storage: a folder under the app's data folder.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // The folder is created here on the first call, while Android only returns the path,
            // which may not exist yet.
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "storage", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public static class StrictMode
    {
        /// <summary>
        /// SetVmPolicy does nothing here, while Android installs the policy for the whole process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public class VmPolicy
        {
            public class Builder
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        /// <summary>
        /// No permission changes here, and the result only says whether the path exists, while Java
        /// sets the read permission and returns whether that worked.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }
    }
}

namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        private readonly string uri;

        private Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.Path);
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return uri;
        }
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6
    }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            Console.Error.WriteLine("LOGCAT " + priority + " " + tag + ": " + msg);
            // Always 0 here, while Android returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        /// <summary>
        /// The version from the AndroidManifest.xml installed with the app, read once.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // packageName and flags are ignored, so any name gives this app's version, while
            // Android throws NameNotFoundException for a package that is not installed.
            return new PackageInfo
            {
                VersionName = (string)manifest.Value.Attribute(android + "versionName"),
                VersionCode = (int)manifest.Value.Attribute(android + "versionCode")
            };
        }

        public static string ManifestPackage
        {
            get { return (string)manifest.Value.Attribute("package"); }
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return System.IO.File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public string PackageName
        {
            get { return Android.Content.PM.PackageManager.ManifestPackage; }
        }

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public virtual Context ApplicationContext
        {
            get { return Android.App.Application.Context; }
        }

        /// <summary>
        /// The phone shows what the intent would open.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("INTENT " + intent);
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public string Type { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<Android.OS.IParcelable> value)
        {
            Extras[name] = value.ToList();
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public override string ToString()
        {
            // This lists every extra with its value, while Android's Intent.toString gives a
            // summary in braces that does not print extra values.
            return Action + " type=" + Type + string.Concat(Extras.Select(e => " " + e.Key.Split('.').Last() + "="
                + (e.Value is System.Collections.IEnumerable && !(e.Value is string)
                    ? "[" + string.Join(", ", ((System.Collections.IEnumerable)e.Value).Cast<object>()) + "]"
                    : "\"" + e.Value + "\"")));
        }
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public override Android.Content.Context ApplicationContext
        {
            get { return Application.Context; }
        }

        /// <summary>
        /// The activity in front, which another window, such as an ad, can cover.
        /// </summary>
        public static Activity Current { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// What Android does when it starts the activity.
        /// </summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            Current = this;
            Android.Gms.Ads.InterstitialAd.Shown = null;
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// What Android does when another window covers the activity, and when it leaves.
        /// </summary>
        public void PerformPause()
        {
            OnPause();
        }

        public void PerformResume()
        {
            OnResume();
        }
    }

    /// <summary>
    /// A dialog with a message and one button; the phone prints it and the user dismisses it.
    /// </summary>
    public class AlertDialog
    {
        public class Builder
        {
            private string message;

            public Builder(Android.Content.Context context)
            {
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            /// <summary>
            /// The button text and handler are dropped, so the handler is never called, while on
            /// Android it runs when the user taps the button.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
            {
                return this;
            }

            public void Show()
            {
                Console.WriteLine("POPUP: " + message);
            }
        }
    }

    /// <summary>
    /// Key events into the focused view; the phone's screen decides which view that is.
    /// </summary>
    public class Instrumentation
    {
        public static Action<string> TextInput { get; set; }

        public void SendStringSync(string text)
        {
            if (TextInput == null)
            {
                throw new InvalidOperationException("No window has the focus");
            }
            TextInput(text);
        }
    }
}

namespace Android.Views
{
    public class View
    {
        public Android.OS.IBinder WindowToken { get; } = new WindowBinder();

        private class WindowBinder : Android.OS.IBinder
        {
        }
    }

    public class Window
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager
    {
        public static InputMethodManager FromContext(Android.Content.Context context)
        {
            return new InputMethodManager();
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return true;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored, while Android keeps the toast up for a short or long time.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("TOAST: " + text);
        }
    }
}

namespace Android.Speech.Tts
{
    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public enum OperationResult
    {
        Error = -1,
        Success = 0
    }

    public class TextToSpeech
    {
        private bool initialised;

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        /// <summary>
        /// Starts the engine, which, as Android's, reports to the listener on the main thread once
        /// it is ready.
        /// </summary>
        public TextToSpeech(Android.Content.Context context, IOnInitListener listener)
        {
            // With no synchronization context on the calling thread, the plain context posts to
            // the thread pool, so the listener then runs off the main thread. The status is always
            // Success.
            var mainThread = System.Threading.SynchronizationContext.Current ?? new System.Threading.SynchronizationContext();
            System.Threading.Tasks.Task.Delay(50).ContinueWith(_ => mainThread.Post(state =>
            {
                initialised = true;
                listener?.OnInit(OperationResult.Success);
            }, null));
        }

        /// <summary>
        /// Speaks by printing; what is asked before the engine is ready is dropped.
        /// </summary>
        public OperationResult Speak(string text, QueueMode queueMode, Android.OS.Bundle parameters, string utteranceId)
        {
            if (!initialised)
            {
                return OperationResult.Error;
            }
            // queueMode, parameters and utteranceId are ignored, and each call prints at once,
            // while Android flushes or queues by queueMode.
            Console.WriteLine("SPEAK: " + text);
            return OperationResult.Success;
        }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// The base of classes that Java calls back, such as listeners.
    /// </summary>
    public class Object
    {
    }
}

namespace Java.Util
{
    public class Locale
    {
        private readonly string name;

        private Locale(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The phone's language, from LANG (en_US when unset).
        /// </summary>
        public static Locale Default
        {
            get
            {
                var lang = System.Environment.GetEnvironmentVariable("LANG");
                return new Locale(string.IsNullOrEmpty(lang) || lang == "C" || lang.StartsWith("C.") ? "en_US" : lang.Split('.')[0]);
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdListener
    {
        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdLoaded()
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>
    /// An interstitial that loads at once; showing it covers the app until the user closes it with
    /// the back key.
    /// </summary>
    public class InterstitialAd
    {
        /// <summary>
        /// The interstitial on the screen, if one is.
        /// </summary>
        public static InterstitialAd Shown { get; internal set; }

        public InterstitialAd(Android.Content.Context context)
        {
        }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Loading succeeds at once here with no AdUnitId check or network request, while the
        /// Google Mobile Ads SDK loads in the background and needs the ad unit ID set first.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }

        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            Shown = this;
            Console.WriteLine("AD: interstitial opened");
            Android.App.Activity.Current?.PerformPause();
        }

        /// <summary>
        /// The back key on the interstitial on the screen: it closes and the app comes back; false
        /// when none is shown.
        /// </summary>
        public static bool CloseShown()
        {
            var ad = Shown;
            if (ad == null)
            {
                return false;
            }
            Shown = null;
            Console.WriteLine("AD: interstitial closed");
            Android.App.Activity.Current?.PerformResume();
            ad.AdListener?.OnAdClosed();
            return true;
        }
    }
}
