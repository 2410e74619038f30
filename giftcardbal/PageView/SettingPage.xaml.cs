/*
 * Settings page bound to a new SettingEditViewModel, which sets a UWP-only picker colour and
 * renders banner ads whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using giftcardbal.ViewModel;
using System.Net.Http;
using lori.lib.mob.Control;
using giftcardbal.Util;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{
    /// <summary>
    /// 设置页面
    /// </summary>
    [PreserveAttribute(AllMembers = true)]
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            InitializeComponent();

            this.BindingContext = new SettingEditViewModel();
            // pkLanguage exists only after InitializeComponent, so this must follow it.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.UWP)
                this.pkLanguage.BackgroundColor = Color.White;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so ad rendering repeats each time the page is shown.
            AdvertController.RenderAd(this.adMob, this.adMicrosoft, imgBanner);
        }
    }
}
