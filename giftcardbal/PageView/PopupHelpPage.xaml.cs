/*
 * Shows help for a chosen PopupHelpType inside a popup's embedded web view. When the popup
 * appears, it picks a help language from the device culture, then loads the online help page if
 * there is internet access, or a bundled HTML file if not. Two buttons switch between the bundled
 * and online versions, and each load disables the button for the version now showing. HelpUrl
 * keeps the last online address so the browser button can open it outside the app.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using giftcardbal.Controller;
using giftcardbal.Resource;
using Xam.Plugin.WebView.Abstractions.Delegates;
using System.Linq;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupHelpPage : PopupPage
    {
        public PopupHelpType PopupHelpType { get; set; }

        public string DeviceLanguage = "en";

        public string HelpLanguage = "en";

        /// <summary>
        /// The browser button uses this address until LoadWebsitePage replaces it with one for the
        /// current language and topic.
        /// </summary>
        public string HelpUrl = AppController.app_apiurl + "/" + "help";

        public PopupHelpPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GetLang();

            this.webView.OnNavigationStarted += WebView_OnNavigationStarted;
        }

        private void GetLang()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                // UWP reads the current UI culture, while other platforms read
                // AppResources.Culture; both are lowercased before prefix matching.
                DeviceLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
            }
            else
            {
                DeviceLanguage = AppResources.Culture.Name.ToLower();
            }

            // The first list entry that starts the culture name wins, so "fr-ca" takes "fr" if it
            // is listed; otherwise Chinese cultures fall back to "zh" and everything else to "en".
            var lang = TranslateController.WebsiteLanguageList.FirstOrDefault(l => DeviceLanguage.StartsWith(l));
            if (!string.IsNullOrWhiteSpace(lang))
            {
                HelpLanguage = lang;
            }
            else if (DeviceLanguage.StartsWith("zh"))
            {
                HelpLanguage = "zh";
            }
            else
            {
                HelpLanguage = "en";
            }

            this.btnLocal.Text = HelpLanguage;
            this.btnTranslate.Text = "other";

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                LoadWebsitePage();
            }
            else
            {
                LoadLocalPage();
            }
        }

        private async void LoadLocalPage()
        {
            // For example, AppGiftCard in "en" gives Help/help/AppGiftCard_en.html, and UWP adds
            // the Assets/ prefix.
            string local = $"Help/help/{this.PopupHelpType}_{HelpLanguage}.html";
            if (Device.RuntimePlatform == Device.UWP)
            {
                local = $"Assets/{local}";
            }

            webView.ContentType = Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.LocalFile;
            webView.Source = local;

            // The navigation handler is detached while a local file is shown and attached again by
            // LoadWebsitePage.
            this.webView.OnNavigationStarted -= WebView_OnNavigationStarted;

            this.btnLocal.IsEnabled = false;
            this.btnTranslate.IsEnabled = true;
        }

        private void LoadWebsitePage()
        {
            string PageName = this.PopupHelpType.ToString();
            string uri = AppController.app_apiurl;
            // The embedded view gets the "?mode=help" query, but the address saved for the
            // external browser leaves it out.
            string url = uri + $"/{HelpLanguage}/help/{PageName}?mode=help";
            this.HelpUrl = uri + $"/{HelpLanguage}/help/{PageName}";

            webView.ContentType = Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.Internet;
            webView.Source = url;

            this.webView.OnNavigationStarted += WebView_OnNavigationStarted;

            this.btnLocal.IsEnabled = true;
            this.btnTranslate.IsEnabled = false;
        }

        private async void WebView_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
        }

        protected override bool OnBackgroundClicked()
        {
            // The count check avoids popping an empty stack; returning false keeps the library
            // from closing the popup a second time.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
            return false;
        }

        private void OnClose(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
        }

        void OnBrowser(object sender, EventArgs e)
        {
            HttpController.OpenBrowser(HelpUrl);
        }

        void BtnLocal_Clicked(object sender, EventArgs e)
        {
            LoadLocalPage();
        }

        void BtnTranslate_Clicked(object sender, EventArgs e)
        {
            LoadWebsitePage();
        }
    }

    /// <summary>
    /// Member names become part of both the local file name and the web path, so renaming one
    /// changes which help page loads.
    /// </summary>
    public enum PopupHelpType
    {
        AppGiftCard,
        AppGiftCardEdit,
        AppGiftCardCustomise,
        AppGiftCardSearch,
        AppGiftCardPhoto,
        AppBalanceCheck,
        AppBalanceCheckSms,
        AppAbout,
        AppHelp,
        AppIntro,
    }
}
