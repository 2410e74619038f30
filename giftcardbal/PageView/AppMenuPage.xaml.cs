/*
 * Builds the app's side navigation menu and runs its footer actions. The constructor fills
 * MenuList with title, icon and target page type entries, filtered by platform and by test and
 * demo flags. It then adjusts XAML controls for the platform and the review prompt. OnAppearing
 * binds the list, fills the version and email labels, and keeps the login image in step through a
 * "LoggedIn" message. The tap handlers open help, about or login popups, pass sharing and rating
 * to SocialController, launch web or mail URIs, or rebuild the root page to leave demo mode.
 */
using Rg.Plugins.Popup.Services;
using giftcardbal.Controller;
using giftcardbal.Resource;
using giftcardbal.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppMenuPage : ContentPage
	{
        /// <summary>
        /// Filled only in the constructor and bound as ItemsSource on each appearance; a plain List
        /// raises no change notifications, so entries added after binding would not show.
        /// </summary>
        public List<MasterPageItem> MenuList = new List<MasterPageItem>();

        //*******************************************************************
        //*
        //*                          事件處理區
        //*
        //*******************************************************************
        #region "事件處理"

        public AppMenuPage ()
		{
            // menu of navigation
            MenuList.Add( new MasterPageItem() { Title = AppResources.MasterPage_MenuGiftCardList, IconSource = FileController.ImagePath("menubarcardlist.png"), TargetType = typeof(GiftCardListPage) } );
            MenuList.Add( new MasterPageItem() { Title = AppResources.MasterPage_MenuGiftCardAdd, IconSource = FileController.ImagePath("menubarcardadd.png"), TargetType = typeof(GiftCardSearchPage) } );

            // On macOS the submit entry is left out, so that menu has one item fewer.
            if (Device.RuntimePlatform != Device.macOS)
            {
                MenuList.Add( new MasterPageItem() { Title = AppResources.MasterPage_MenuGiftCardSubmit, IconSource = FileController.ImagePath("menubarsubmit.png"), TargetType = typeof(SubmitCardPage) } );
            }

            MenuList.Add( new MasterPageItem() { Title = AppResources.MasterPage_MenuSetting, IconSource = FileController.ImagePath("menubarsetting.png"), TargetType = typeof(SettingPage) } );
            // Premium is the only entry given IconHighlight.
            MenuList.Add( new MasterPageItem() { Title = AppResources.MasterPage_MenuPremium, IconSource = FileController.ImagePath("menubarpremium.png"), TargetType = typeof(PremiumPage), IconHighlight = "menubarhighlight.png" } );

            // The Test entry is added only when test mode is on and demo mode is off.
            if (App.IsTestMode && !App.IsDemoMode)
            {
                MenuList.Add(new MasterPageItem() { Title = "Test", IconSource = FileController.ImagePath("menubartest.png"), TargetType = typeof(TestPage) });
            }

            // Named XAML controls such as lbNotification, lbGCB and btnRate are only set after
            // this call, so the visibility and margin tweaks must follow it.
            InitializeComponent();

            // defalt value
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                // UWP
                lbNotification.IsVisible = true;
            }

            // the padding value on the menu is too small
            if (Device.RuntimePlatform == Device.iOS)
            {
                lbGCB.Margin= new Thickness(5, 25, 5, 5);
            }

            // vote review
            if (AppController.votereview_enabled && AppController.DeviceSetting.VoteReview_OpenCount >= 20)
            {
                // Both conditions must hold: with review voting enabled, a stored open count of 19
                // keeps the button hidden, and 20 shows it.
                btnRate.IsVisible = true;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // read setting
            listView.ItemsSource = MenuList;

            // version
            string strVersion;
            // For example, a store value "ios" and version "2.1" give the label "ios-2.1".
            string strStore= AppController.app_store;
            string strAppver= AppController.app_version;

            // Only store and app version are shown; the build number is not part of the label.
            strVersion = strStore + "-" + strAppver;

            lbVersion.Text = strVersion;
            lbEmail.Text = AppController.app_email;

            // user
            imgLogin.IsVisible = (string.IsNullOrWhiteSpace(AppController.DeviceSetting.Account_UserEmail) || App.IsTestMode);

            // login event, subscribed once however often the menu appears
            MessagingCenter.Unsubscribe<Page, string>(this, "LoggedIn");
            // The handler repeats the visibility test above, so after a login stores an email the
            // image hides, unless test mode keeps it shown.
            MessagingCenter.Subscribe<Page, string>(this, "LoggedIn", (sender, args) =>
            {
                imgLogin.IsVisible = (string.IsNullOrWhiteSpace(AppController.DeviceSetting.Account_UserEmail) || App.IsTestMode);
            });
        }

        // help page
        void btnInfo_Click(object sender, EventArgs e)
        {
            var page = new PopupHelpPage();
            // Help and about both use PopupHelpPage; only PopupHelpType decides which content it
            // shows.
            page.PopupHelpType = PopupHelpType.AppHelp;

            // Push page
            PopupNavigation.Instance.PushAsync(page, true);
        }

        // about page
        void btnAbout_Click(object sender, EventArgs e)
        {
            var page = new PopupHelpPage();
            page.PopupHelpType = PopupHelpType.AppAbout;

            // Push page
            PopupNavigation.Instance.PushAsync(page, true);
        }

        // share with social media
        void btnShare_Click(object sender, EventArgs e)
        {
            SocialController.ShareLink(this);
        }

        // rate
        async void btnRate_Click(object sender, EventArgs e)
        {
            SocialController.Rate(this);
        }

        // go this web
        void Web_Tapped(object sender, EventArgs e)
        {
            // new Uri throws UriFormatException if app_apiurl is not an absolute URI, before the
            // launcher is reached.
            Xamarin.Essentials.Launcher.TryOpenAsync(new Uri(AppController.app_apiurl));
        }

        // send email
        void Email_Tapped(object sender, EventArgs e)
        {
            string url;
            // Uses the same configured address that OnAppearing shows in lbEmail.
            url = "mailto:" + AppController.app_email;

            Xamarin.Essentials.Launcher.TryOpenAsync(new Uri(url));
        }

        void Privacy_Tapped(object sender, EventArgs e)
        {
            // "/privacy" is appended as is, so a base URL ending in a slash gives a double slash.
            Xamarin.Essentials.Launcher.TryOpenAsync(new Uri(AppController.app_apiurl + "/privacy"));
        }

        async void imgLogin_Tapped(object sender, EventArgs e)
        {
            // Same test as the login image's visibility: in test mode the login popup opens even
            // when an email is already stored.
            if (string.IsNullOrWhiteSpace(AppController.DeviceSetting.Account_UserEmail) || App.IsTestMode)
            {
                var page = new PopupLoginPage();
                await PopupNavigation.Instance.PushAsync(page, true);
            }
            else
            {
                // Otherwise a short alert shows the stored account email.
                App.MobileApp.ShortAlert(AppResources.AppUser + ": " + AppController.DeviceSetting.Account_UserEmail);
            }
        }

        private void lbDemo_Tapped(object sender, EventArgs e)
        {
            // Works only in test mode; replacing MainPage with a new AppMasterPage rebuilds the
            // menu, so the Test entry can now appear.
            if (App.IsTestMode)
            {
                App.IsDemoMode = false;

                Application.Current.MainPage = new AppMasterPage();
            }
        }

        #endregion

    }
}
