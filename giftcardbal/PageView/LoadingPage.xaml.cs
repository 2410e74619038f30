/*
 * Startup screen that runs the launch sequence and picks the first page. Each time the page
 * appears, it does the following in order: applies the language, runs the device upgrade, loads
 * the settings and the cached region and gift-card types, saves the updated device settings, and
 * then routes to the welcome page, the master page, or a passcode panel. Progress is recorded as
 * numeric step codes in a static list, which both the crash reports and the help email serialize.
 * The start image repeats the sequence as a retry, and the passcode button opens the master page
 * when the hash of the entered passcode matches the stored hash.
 */
using giftcardbal.Controller;
using giftcardbal.Upgrade;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace giftcardbal.PageView
{
    public partial class LoadingPage : ContentPage
    {
        /// <summary>
        /// Static and never cleared here, so codes from every attempt in the process pile up; for
        /// example, a normal run and then a start tap give 190,230,240,260,500,501,502,503,504.
        /// </summary>
        public static List<int> stepCode = new List<int>();

        public LoadingPage(bool isNew = false)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Init is async void, so OnAppearing does not wait for it, and the whole sequence runs
            // again on each appearance.
            Init();  
            // The current directory is compared with a fixed literal that is not expected to
            // match, so these calendar constructors are referenced in code without being run.
            if (Environment.CurrentDirectory is "_never_POSSIBLE_")
            {
                _ = new System.Globalization.ChineseLunisolarCalendar();
                _ = new System.Globalization.HebrewCalendar();
                _ = new System.Globalization.HijriCalendar();
                _ = new System.Globalization.JapaneseCalendar();
                _ = new System.Globalization.JapaneseLunisolarCalendar();
                _ = new System.Globalization.KoreanCalendar();
                _ = new System.Globalization.KoreanLunisolarCalendar();
                _ = new System.Globalization.PersianCalendar();
                _ = new System.Globalization.TaiwanCalendar();
                _ = new System.Globalization.TaiwanLunisolarCalendar();
                _ = new System.Globalization.ThaiBuddhistCalendar();
                _ = new System.Globalization.UmAlQuraCalendar();
            }
        }

        /// <summary>
        /// Set only by Init's failure path; the help email and the start-tap reports include it
        /// when it is not blank.
        /// </summary>
        public string errorMessage { get; set; }
        public async void Init()
        {
            try
            {
                if (AppController.app_edition == "cn")
                {
                    TranslateController.SetLanguage("zh", false);
                }

                // upgrade                
                await DeviceUpgradeLogicBase.Upgrade();

                // The culture is read after the upgrade and is assigned to AppResources before any
                // resource strings are used; the same culture is then passed to the platform
                // locale.
                var culture = await DependencyService.Get<velrelor.lib.mob.Controller.ILocalize>().GetCurrentCultureInfo();
                Resource.AppResources.Culture = culture;
                DependencyService.Get<velrelor.lib.mob.Controller.ILocalize>().SetLocale(culture);

                App.MobileApp.AdWarmup(); // preload ads

                // Here the settings load before the caches; imgStart_Tapped does these in the
                // reverse order.
                var setting = await AppController.AppSetting_Load();

                await GiftCardTypeController.RegionType_Cache(false);
                await GiftCardTypeController.GiftCardType_Cache(false);

                setting.AppVersion = App.MobileApp.GetVersion();
                setting.AppBuild = App.MobileApp.GetBuild().ToString();
                // Incremented on every pass through here, which includes each reappearance of the
                // page and each retry from the start image.
                setting.VoteReview_OpenCount += 1;
                await App.Database.DeviceSetting_Save(setting);

                // 190 marks that the settings were saved; the branch codes below show which route
                // was taken.
                stepCode.Add(190);
                AppController.DeviceSetting = setting;

                // test mode
                if ((await App.Database.AppSetting_Get(lori.lib.mob.Model.AppSettingKey.TestMode)).SettingValue == "true")
                {
                    // This only ever turns test mode on; any value other than exactly "true"
                    // leaves the flag as it was.
                    App.IsTestMode = true;
                }


                // A null Tutorial_AppWelcome counts as not seen, so the welcome page is shown.
                if (!(setting.Tutorial_AppWelcome ?? false))
                {
                    stepCode.Add(220);
                    App.Current.MainPage = new WelcomePage();
                }
                else
                {
                    stepCode.Add(230);
                    // A passcode is needed only when both encryption flags are true; if either is
                    // false, the user goes straight to the master page.
                    if (!(AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized))
                    {
                        stepCode.Add(240);
                        // In demo mode, the page stays on the loading screen after step 240.
                        if (!App.IsDemoMode)
                        {
                            App.Current.MainPage = new AppMasterPage();
                        }
                    } else
                    {
                        stepCode.Add(250);
                        // Replaces the loading panel with the passcode entry; btnPasscode_Clicked
                        // completes the routing from here.
                        slPasscode.IsVisible = true;
                        slLoading.IsVisible = false;
                        imgStart.IsVisible = false;
                    }
                }

                stepCode.Add(260);
            }
            catch (Exception e)
            {
                stepCode.Add(270);

                var dictionary = new Dictionary<string, string> { };

                // Aggregate without a seed throws on an empty sequence, which is why the count is
                // checked first; codes 190 and 230 become "190,230".
                if (stepCode.Count > 0)
                {
                    dictionary.Add("StepCode", stepCode.Select(s => s.ToString()).Aggregate((x, y) => x + "," + y));
                }
                // The value is "True" when the settings are missing, because it reports the null
                // test itself.
                dictionary.Add("DeviceSetting", (AppController.DeviceSetting == null).ToString());

                if (GiftCardTypeController.RegionTypeList != null)
                {
                    dictionary.Add("RegionType", GiftCardTypeController.RegionTypeList.Count.ToString());
                }
                if (GiftCardTypeController.GiftCardTypeList != null)
                {
                    dictionary.Add("GiftCardType", GiftCardTypeController.GiftCardTypeList.Count.ToString());
                }

                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(e, dictionary);

                // Concatenating a null InnerException adds nothing, so a plain failure reads as
                // "Error <message> ".
                errorMessage = "Error " + e.Message + " " + e.InnerException;
                await DisplayAlert("", errorMessage, Resource.AppResources.AppYes, Resource.AppResources.AppNo);
            }

            // Runs after both the success and the failure paths, so the start image is always
            // offered for a retry.
            slLoading.IsVisible = false;
            imgStart.IsVisible = true;
        }

        void imgHelp_Tapped(object sender, EventArgs e)
        {
            // The body is built on the main thread as Key=value lines separated by CRLF, with the
            // same diagnostics that the crash reports send.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("", Resource.AppResources.LoadingPage_HelpConfirm, Resource.AppResources.AppYes, Resource.AppResources.AppNo))
                {
                    var body = "EmailCode=" + lori.lib.mob.Model.EmailInfo.EmailBugLoadingPage + "\r\n";
                    body = body + AppController.Email_AppInfo() + "\r\n";
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        body = body + "Error=" + errorMessage + "\r\n";
                    }

                    if (stepCode.Count > 0)
                    {
                        body = body + "Code=" + stepCode.Select(s => s.ToString()).Aggregate((x, y) => x + "," + y) + "\r\n";
                    }
                    body = body + "DeviceSetting=" + (AppController.DeviceSetting == null).ToString() + "\r\n";

                    if (GiftCardTypeController.RegionTypeList != null)
                    {
                        body = body + "RegionType=" + GiftCardTypeController.RegionTypeList.Count.ToString() + "\r\n";
                    }
                    if (GiftCardTypeController.GiftCardTypeList != null)
                    {
                        body = body + "GiftCardType=" + GiftCardTypeController.GiftCardTypeList.Count.ToString() + "\r\n";
                    }
                    // The email is sent with an empty attachment list; the subject joins the app
                    // name and the email code.
                    App.MobileApp.SendEmail(AppController.app_email, AppController.app_name + " - " + lori.lib.mob.Model.EmailInfo.EmailBugLoadingPage, body, new List<lori.lib.mob.Model.EmailAttachment>());
                }
            });
        }

        /// <summary>
        /// Retry path: outside demo mode, it first reports a manual restart, then repeats Init's
        /// launch steps without the culture setup, loading the caches before the settings.
        /// </summary>
        async void imgStart_Tapped(object sender, EventArgs e)
        {
            if (!App.IsDemoMode)
            {
                stepCode.Add(500);

                var dictionary = new Dictionary<string, string> { };

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    dictionary.Add("Error", errorMessage);
                }

                if (stepCode.Count > 0)
                {
                    dictionary.Add("StepCode", stepCode.Select(s => s.ToString()).Aggregate((x, y) => x + "," + y));
                }
                dictionary.Add("DeviceSetting", (AppController.DeviceSetting == null).ToString());


                if (GiftCardTypeController.RegionTypeList != null)
                {
                    dictionary.Add("RegionType", GiftCardTypeController.RegionTypeList.Count.ToString());
                }
                if (GiftCardTypeController.GiftCardTypeList != null)
                {
                    dictionary.Add("GiftCardType", GiftCardTypeController.GiftCardTypeList.Count.ToString());
                }

                // Uses the same crash reporter as real failures, with a synthetic exception
                // marking the tap; 500 and 501 bracket the report.
                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(new Exception("manual restart"), dictionary);
                stepCode.Add(501);
            }

            try
            {
                stepCode.Add(502);
                // upgrade                
                await DeviceUpgradeLogicBase.Upgrade();

                await GiftCardTypeController.RegionType_Cache(false);
                await GiftCardTypeController.GiftCardType_Cache(false);

                var setting = await AppController.AppSetting_Load();

                setting.AppVersion = App.MobileApp.GetVersion();
                setting.AppBuild = App.MobileApp.GetBuild().ToString();
                setting.VoteReview_OpenCount += 1;
                await App.Database.DeviceSetting_Save(setting);

                AppController.DeviceSetting = setting;

                // Same rule as in Init: both flags must be true before the passcode panel is
                // shown.
                var encryptionRequired = AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized;


                stepCode.Add(503);

                // As in Init, the welcome page comes first until it has been seen.
                if (!(setting.Tutorial_AppWelcome ?? false))
                {
                    App.Current.MainPage = new WelcomePage();
                }
                else if (!encryptionRequired)
                {
                    App.Current.MainPage = new AppMasterPage();
                    stepCode.Add(504);
                } else
                {
                    // The start image is left in whatever state Init set it to.
                    slPasscode.IsVisible = true;
                    slLoading.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The start image is kept visible so the user can tap again; codes 505 and 506
                // bracket the failure report.
                imgStart.IsVisible = true;
                stepCode.Add(505);
                var dictionary = new Dictionary<string, string> { };

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    dictionary.Add("Error", errorMessage);
                }

                if (stepCode.Count > 0)
                {
                    dictionary.Add("StepCode", stepCode.Select(s => s.ToString()).Aggregate((x, y) => x + "," + y));
                }
                dictionary.Add("DeviceSetting", (AppController.DeviceSetting == null).ToString());

                if (GiftCardTypeController.RegionTypeList != null)
                {
                    dictionary.Add("RegionType", GiftCardTypeController.RegionTypeList.Count.ToString());
                }
                if (GiftCardTypeController.GiftCardTypeList != null)
                {
                    dictionary.Add("GiftCardType", GiftCardTypeController.GiftCardTypeList.Count.ToString());
                }

                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, dictionary);
                stepCode.Add(506);
            }
            
        }

        /// <summary>
        /// This is reached from the passcode panel, which is shown only when purchase encryption is
        /// both enabled and initialized.
        /// </summary>
        void btnPasscode_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(etPasscode.Text))
            {
                App.MobileApp.ShortAlert(Resource.AppResources.LoadingPage_EncryptionPasscodeRequired);
                return;
            }

            var input = etPasscode.Text;
            // Only hashes are compared: the entry is hashed with SHA-512 and checked against the
            // stored hash by ordinary string equality.
            var inputHash = velrelor.lib.mob.Controller.EncryptionController.HashSHA512(input);
            var passcodeHash = AppController.DeviceSetting.Purchase_Encryption_PasscodeHash;


            if (inputHash != passcodeHash)
            {
                App.MobileApp.ShortAlert(Resource.AppResources.LoadingPage_EncryptionPasscodeWrong);
                return;
            }
            // On a match, the plain passcode is stored in AppController before the master page
            // replaces this page.
            AppController.app_encryptionpasscode = input;

            App.Current.MainPage = new AppMasterPage();
        }
    }
}
