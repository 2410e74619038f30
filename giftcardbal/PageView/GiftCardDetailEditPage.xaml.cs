using giftcardbal.Controller;
using giftcardbal.Model;
using lori.lib.mob.Model;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    public partial class GiftCardDetailEditPage : ContentPage, IAdPage
    {
        /// <summary>
        /// Set from outside this page and never changed here; each time the page appears its value
        /// is copied onto the adMob view.
        /// </summary>
        public int AppearingCount { get; set; }

        public GiftCardDetailEditPage()
        {
            InitializeComponent();

            // The speaker image stays visible on every other platform.
            if (Device.RuntimePlatform == Device.macOS)
            {
                imgSpeaker.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance rather than once in the constructor, so the ad is rendered
            // again whenever the user returns to this page.
            AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);
            adMob.AppearingCount = AppearingCount;

            // Statistics are keyed to App.CurrentCard, not to this page's BindingContext.
            StatisticController.LogStatsByCardType(App.CurrentCard);
        }

        private void btnHelp_Clicked(object sender, EventArgs e)
        {
            var card = (GiftCard)this.BindingContext;
            var popup = new PopupHelpPage();
            // The help type is set before the push, so the popup has it when it is shown.
            popup.PopupHelpType = PopupHelpType.AppGiftCardEdit;
            PopupNavigation.Instance.PushAsync(popup);

        }
    }
}
