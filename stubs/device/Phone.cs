// The stand-in phone: it starts the app as Android does (MainActivity.OnCreate) and takes the user's
// commands one a line, printing what the phone showed and the screen after each.
// Run: dotnet run --project stubs/device   (commands on standard input, or < script.txt)
using System;
using System.Globalization;
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace giftcardbal.Phone
{
    public class Phone
    {
        public const string Commands = "screen, tap <name or text>, type <name> <text>, pick <name> <index or text>, switch <name> on|off, "
            + "date <name> <yyyy-MM-dd>, row <name> <index>, menu [index or title], tab <index or title>, back, answer <yes|no|button|text>, "
            + "link <uri>, webfocus <selector>, webtype <selector> <text>, webtap <selector>, wait <ms>, quit";

        private Phone(MainActivity activity)
        {
            Activity = activity;
        }

        public MainActivity Activity { get; }

        public Screen Screen
        {
            get { return Activity.Screen; }
        }

        /// <summary>
        /// Points the app at the server of GCB_API_URL, and the web view's sites under .example at
        /// GCB_SITES_URL (the same server when unset), and starts the app as Android does.
        /// </summary>
        public static Phone Start()
        {
            AppController.app_apiurl = Environment.GetEnvironmentVariable("GCB_API_URL") ?? "http://127.0.0.1:8888";
            WebViewRenderer.SitesUrl = Environment.GetEnvironmentVariable("GCB_SITES_URL") ?? AppController.app_apiurl;
            var activity = new MainActivity();
            activity.PerformCreate(null);
            var phone = new Phone(activity);
            phone.WaitFor(() => !phone.Screen.Elements().Any(e => e.StyleId == "slLoading"), 20000);
            phone.Settle();
            return phone;
        }

        /// <summary>
        /// Lets the app work until it has been idle for a moment.
        /// </summary>
        public void Settle()
        {
            UiThread.Current.PumpQuiet(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(30));
        }

        public bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            return UiThread.Current.PumpUntil(condition, TimeSpan.FromMilliseconds(timeoutMs));
        }

        /// <summary>
        /// Runs one command, then lets the app settle.
        /// </summary>
        public void Run(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(new[] { ' ' }, 2);
            var last = args.Length > 1 ? args[1] : "";
            switch (verb)
            {
                case "screen":
                    break;
                case "tap":
                    Screen.Tap(rest);
                    break;
                case "type":
                    Screen.Type(args[0], last);
                    break;
                case "pick":
                    Screen.Pick(args[0], last);
                    break;
                case "switch":
                    Screen.Find<Switch>(args[0]).IsToggled = last == "on";
                    break;
                case "date":
                    Screen.Find<DatePicker>(args[0]).Date = DateTime.ParseExact(last, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "row":
                    Screen.Row(args[0], int.Parse(last));
                    break;
                case "menu":
                    Menu(rest);
                    break;
                case "tab":
                    Tab(rest);
                    break;
                case "back":
                    // Back with nowhere to go back to would send the app to the background on
                    // Android; this stub only prints that line and leaves the app as it is, so the
                    // next command still reaches the same screen.
                    if (!Screen.Back())
                    {
                        Console.WriteLine("BACK: the app goes to the background");
                    }
                    break;
                case "answer":
                    Screen.Answer(rest);
                    break;
                case "link":
                    Application.Current.SendOnAppLinkRequestReceived(new Uri(rest));
                    break;
                case "webfocus":
                    Screen.WebPage().Focus(rest);
                    break;
                case "webtype":
                    Screen.WebPage().Type(args[0], last);
                    break;
                case "webtap":
                    Screen.WebPage().Tap(rest);
                    break;
                case "wait":
                    UiThread.Current.PumpUntil(() => false, TimeSpan.FromMilliseconds(int.Parse(rest)));
                    break;
                default:
                    throw new InvalidOperationException("Unknown command; the commands are: " + Commands);
            }
            Screen.Refresh();
            Settle();
        }

        private void Menu(string indexOrTitle)
        {
            var shell = Screen.Pages().OfType<MasterDetailPage>().FirstOrDefault() ?? throw new InvalidOperationException("No menu on this screen");
            shell.IsPresented = true;
            if (indexOrTitle.Length == 0)
            {
                return;
            }
            var list = Xamarin.Forms.Platform.Android.Screen.Descendants(shell.Master).OfType<ListView>().First();
            var items = list.ItemsSource.Cast<object>().ToList();
            int index;
            if (!int.TryParse(indexOrTitle, out index))
            {
                index = items.FindIndex(i => (string)i.GetType().GetProperty("Title")?.GetValue(i) == indexOrTitle);
            }
            if (index < 0 || index >= items.Count)
            {
                throw new InvalidOperationException("The menu has no item " + indexOrTitle);
            }
            list.NotifyRowTapped(index, null);
        }

        private void Tab(string indexOrTitle)
        {
            var tabs = Screen.Pages().OfType<TabbedPage>().LastOrDefault() ?? throw new InvalidOperationException("No tabs on this screen");
            int index;
            tabs.CurrentPage = int.TryParse(indexOrTitle, out index) ? tabs.Children[index] : tabs.Children.First(c => c.Title == indexOrTitle);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Phone: " + Phone.Commands);
            var phone = Phone.Start();
            Console.Write(phone.Screen.Draw());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    phone.Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: " + e.Message);
                    phone.Settle();
                }
                Console.Write(phone.Screen.Draw());
            }
            return 0;
        }
    }
}
