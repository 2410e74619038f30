using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using giftcardbal.Controller;
using giftcardbal.Phone;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace giftcardbal.Tests
{
    /// <summary>
    /// A fresh phone for one test: its own data folder, the app's static state as a new process
    /// has it, and what the phone printed kept in Output.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        private static List<Tuple<FieldInfo, object>> freshStatics;
        private readonly StringBuilder output = new StringBuilder();
        private readonly TextWriter console = Console.Out;
        private WebApplication server;

        public Phone.Phone Phone { get; private set; }
        public string DataFolder { get; private set; }
        public string ServerStore { get; private set; }

        /// <summary>
        /// Starts the app; with server true the stand-in server runs on a free loopback port.
        /// </summary>
        public static TestPhone Start(bool server = false, Action<TestPhone> beforeStart = null)
        {
            var phone = new TestPhone();
            phone.DataFolder = Directory.CreateTempSubdirectory("gcb-phone").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", phone.DataFolder);
            Environment.SetEnvironmentVariable("GCB_API_URL", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("GCB_SITES_URL", null);
            Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
            if (server)
            {
                phone.ServerStore = Directory.CreateTempSubdirectory("gcb-server").FullName;
                phone.server = giftcardbal.Server.Program.Build(new[] { "--urls", "http://127.0.0.1:0" }, phone.ServerStore);
                System.Threading.Tasks.Task.Run(() => phone.server.StartAsync()).Wait();
                Environment.SetEnvironmentVariable("GCB_API_URL", phone.server.Urls.First());
            }
            ResetStatics();
            Console.SetOut(new Tee(phone.output, phone.console));
            beforeStart?.Invoke(phone);
            phone.Phone = giftcardbal.Phone.Phone.Start();
            return phone;
        }

        /// <summary>
        /// Starts the app again on the same phone, as after the user closed it.
        /// </summary>
        public void Restart()
        {
            ResetStatics();
            Phone = giftcardbal.Phone.Phone.Start();
        }

        private static void ResetStatics()
        {
            var types = typeof(App).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
            if (freshStatics == null)
            {
                types.ForEach(t => RuntimeHelpers.RunClassConstructor(t.TypeHandle));
                freshStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly)
                    .Select(f => Tuple.Create(f, f.GetValue(null))).ToList();
            }
            foreach (var field in freshStatics)
            {
                field.Item1.SetValue(null, field.Item2);
            }
            velrelor.lib.mob.Global.VelrelorApp.IsTestMode = false;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = null;
            Plugin.LocalNotifications.LocalNotificationsImplementation.Scheduled.Clear();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack[0]);
            }
        }

        public Xamarin.Forms.Platform.Android.Screen Screen
        {
            get { return Phone.Screen; }
        }

        public lori.lib.mob.Model.DeviceSetting Setting()
        {
            return Await(Db.DeviceSetting_Get());
        }

        public DbController Db
        {
            get { return App.Database; }
        }

        /// <summary>
        /// Everything the phone printed so far.
        /// </summary>
        public string Output
        {
            get { return output.ToString(); }
        }

        public TestPhone Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Phone.Run(command);
            }
            return this;
        }

        /// <summary>
        /// Waits for the app's own async work, letting the UI thread run meanwhile.
        /// </summary>
        public T Await<T>(System.Threading.Tasks.Task<T> task)
        {
            WaitFor(() => task.IsCompleted, "the task");
            return task.Result;
        }

        public void Await(System.Threading.Tasks.Task task)
        {
            WaitFor(() => task.IsCompleted, "the task");
            task.Wait();
        }

        public System.Collections.Generic.List<Model.GiftCard> Cards()
        {
            return Await(Db.GiftCard_GetList());
        }

        public T Page<T>() where T : Page
        {
            return Screen.Pages().OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// Closes the help that a page shows on its first visit; given the flag the page sets once
        /// it has pushed the help, it waits for that first.
        /// </summary>
        public void CloseHelp(lori.lib.mob.Model.AppSettingKey? shownFlag = null)
        {
            if (shownFlag != null)
            {
                WaitFor(() => Await(Db.AppSetting_GetValue(shownFlag.Value)) == "true", "the first-visit help");
            }
            if (Popup<PageView.PopupHelpPage>() != null)
            {
                Run("tap iconreturn.png");
            }
        }

        /// <summary>
        /// Opens Settings from the menu and waits until the page has read the saved settings; only
        /// then do its changes show the save button.
        /// </summary>
        public void OpenSettings()
        {
            Run("menu Settings");
            WaitFor(() => (Page<PageView.SettingPage>()?.BindingContext as ViewModel.SettingEditViewModel)?.SaveMode == true, "the loaded settings");
        }

        public T Popup<T>() where T : Page
        {
            return PopupNavigation.Instance.PopupStack.OfType<T>().LastOrDefault();
        }

        public void WaitFor(Func<bool> condition, string what)
        {
            if (!Phone.WaitFor(condition))
            {
                throw new TimeoutException("Waited in vain for " + what + "\n" + Screen.Draw() + "\n" + Output);
            }
        }

        /// <summary>
        /// Waits until the phone has printed the text.
        /// </summary>
        public void WaitForOutput(string text)
        {
            WaitFor(() => Output.Contains(text), "\"" + text + "\"");
        }

        /// <summary>
        /// A fresh phone past the welcome tour, on the card list.
        /// </summary>
        public static TestPhone OnCardList(bool server = false)
        {
            var phone = Start(server);
            phone.Run("tap btnNext", "tap btnNext", "tap btnStart");
            phone.WaitFor(() => phone.Page<PageView.GiftCardListPage>() != null, "the card list");
            return phone;
        }

        public void Dispose()
        {
            Console.SetOut(console);
            if (server != null)
            {
                System.Threading.Tasks.Task.Run(() => server.StopAsync()).Wait();
            }
        }

        private class Tee : TextWriter
        {
            private readonly StringBuilder copy;
            private readonly TextWriter console;

            public Tee(StringBuilder copy, TextWriter console)
            {
                this.copy = copy;
                this.console = console;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (copy)
                {
                    copy.Append(value);
                }
            }

            public override void Write(string value)
            {
                lock (copy)
                {
                    copy.Append(value);
                }
            }

            public override void WriteLine(string value)
            {
                Write(value + "\n");
            }
        }
    }
}
