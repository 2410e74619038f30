/*
 * Shows a popup that lets the user either log in or register, swapping between two layouts on the
 * same page. Logging in checks the two fields and calls the user controller. On success it saves
 * the email in the device settings, then merges and restores user data in that order. It then
 * closes the popup and broadcasts "LoggedIn". Registering sends the email, password and device id,
 * then switches back to the login layout with the email filled in. A Message set before the page
 * appears is shown once, and a vote button opens the store review page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupLoginPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        // ##### parameter

        public String Message { get; set; }

        // ##### Method

        public PopupLoginPage()
        {
            InitializeComponent();
            // On UWP the content is given a fixed requested width of 500.
            if (Device.RuntimePlatform == Device.UWP)
            {
                this.Content.WidthRequest = 500;
            }
        }

        protected override void OnAppearing()
        {
            // The message is cleared after it is shown, so the same instance appearing again shows
            // an empty label instead of repeating it.
            if (!string.IsNullOrWhiteSpace(this.Message))
            {
                // メッセージ表示
                lbMessageLogin.Text = this.Message; this.Message = "";
            }

            base.OnAppearing();
        }

        private void OnVote(object sender, EventArgs e)
        {
            if (Plugin.StoreReview.CrossStoreReview.IsSupported)
            {
                String android_or_ios_id = giftcardbal.Controller.AppController.votereview_appid;

                Plugin.StoreReview.CrossStoreReview.Current.OpenStoreReviewPage(android_or_ios_id);
            }
            // The pop is guarded by the stack count, so it only runs while a popup is open. It is
            // not awaited.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// A tap outside closes every open popup. Returning false leaves the base class with
        /// nothing more to do for the tap.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            return false;
        }

        // ##### Method private

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Highlights and the message are reset on each press, so only the field failing
                // now turns yellow. Checks stop at the first blank field, so the email is checked
                // before the password.
                etLoginEmail.BackgroundColor = Color.White;
                etLoginPassword.BackgroundColor = Color.White;
                lbMessageLogin.Text = "";

                if (string.IsNullOrWhiteSpace(etLoginEmail.Text))
                {
                    etLoginEmail.BackgroundColor = Color.Yellow;
                    return;
                }
                if (string.IsNullOrWhiteSpace(etLoginPassword.Text))
                {
                    etLoginPassword.BackgroundColor = Color.Yellow;
                    return;
                }

                String email = etLoginEmail.Text;
                String password = etLoginPassword.Text;

                String message = await giftcardbal.Controller.AppUserController.UserLogin(email, password);
                // A blank result from UserLogin means success. Any other text is treated as an
                // error, shown on the label, and the rest of the flow is skipped.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    lbMessageLogin.Text = message;
                    return;
                }

                // The email is stored and the settings are saved before the merge and the restore,
                // which run one after the other.
                giftcardbal.Controller.AppController.DeviceSetting.Account_UserEmail = email;
                await App.Database.DeviceSetting_Save(giftcardbal.Controller.AppController.DeviceSetting);
                await giftcardbal.Controller.AppUserController.UserDataMerge();
                await giftcardbal.Controller.AppUserController.UserDataRestore();
                App.MobileApp.ShortAlert(giftcardbal.Resource.AppResources.AppCompleted);

                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }

                // This is sent after the popup closes, with this page as sender and an empty
                // string as the argument.
                MessagingCenter.Send<Page, string>(this, "LoggedIn", "");
            }
            catch (Exception ex)
            {
                // Any exception from the checks, controller calls or database is shown as a short
                // alert, rather than escaping this async void handler.
                App.MobileApp.ShortAlert(ex.Message);
            }
        }

        private void btnRegister_Clicked(object sender, EventArgs e)
        {
            slLogin.IsVisible = false;
            slRegister.IsVisible = true;
        }

        private async void btnReg_Clicked(object sender, EventArgs e)
        {
            try
            {
                etRegEmail.BackgroundColor = Color.White;
                etRegPassword.BackgroundColor = Color.White; etRegPasswordCheck.BackgroundColor = Color.White;
                lbMessageReg.Text = "";

                if (string.IsNullOrWhiteSpace(etRegEmail.Text))
                {
                    etRegEmail.BackgroundColor = Color.Yellow;
                    return;
                }
                // The password must be non-blank and exactly equal to the confirmation. Otherwise
                // both fields are highlighted.
                if (string.IsNullOrWhiteSpace(etRegPassword.Text) || etRegPassword.Text != etRegPasswordCheck.Text)
                {
                    etRegPassword.BackgroundColor = Color.Yellow;
                    etRegPasswordCheck.BackgroundColor = Color.Yellow;
                    return;
                }

                String email = etRegEmail.Text;
                String password = etRegPassword.Text;
                String deviceid = giftcardbal.Controller.AppController.app_deviceid;
                String message = await giftcardbal.Controller.AppUserController.UserRegister(email, password, deviceid);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    lbMessageReg.Text = message;
                    return;
                }
                // On success the login layout returns with the email filled in and a completion
                // note. The password is not copied across.
                lbMessageLogin.Text = giftcardbal.Resource.AppResources.AppCompleted;
                etLoginEmail.Text = email;
                slLogin.IsVisible = true;
                slRegister.IsVisible = false;
            }
            catch (Exception ex)
            {
                App.MobileApp.ShortAlert(ex.Message);
            }
        }
    }
}
