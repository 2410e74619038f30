/*
 * Shows the app's privacy help page in a web view as a modal popup that tapping outside cannot
 * dismiss. The user can agree, which closes the popup, open the full privacy policy in the
 * browser, or exit the app.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupPrivacyPage : PopupPage
	{
		public PopupPrivacyPage()
		{
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The page reloads every time the popup appears, not only on first construction.
            LoadPrivacyPage();
        }

		void LoadPrivacyPage()
		{
			var url = AppController.app_apiurl + "/zh/help/appprivacy?type=app&mode=help";
			webView.ContentType= Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.Internet;
			webView.Source = url;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the backdrop is tapped, so a button must
            // be used.
            return false;
        }

        void BtnAgree_Clicked(System.Object sender, System.EventArgs e)
        {
            // The count check avoids popping an empty stack; the PopAsync task is not awaited.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
        }

        void BtnPrivacy_Clicked(System.Object sender, System.EventArgs e)
        {
            HttpController.OpenBrowser(AppController.app_apiurl + "/zh/privacy?type=app");
        }

        void BtnExit_Clicked(System.Object sender, System.EventArgs e)
        {
            // Ends the process at once, without normal shutdown callbacks.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
