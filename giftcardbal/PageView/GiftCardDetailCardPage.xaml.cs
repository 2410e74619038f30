/*
 * Shows the gift card held in App.CurrentCard with ads, an optional promotion frame and help
 * popups that appear on the first visit. On iOS the constructor hides the card views, and
 * OnAppearing shows them again only at its end, after the awaited setting lookups, any help popup
 * and the stats logging. Card type ids of 100 or more use the AppGiftCard help and setting key.
 * Lower ids use the customise variants, both on appearing and from the help button.
 */
using FFImageLoading.Forms;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.Resource;
using lori.lib.mob.Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftCardDetailCardPage : ContentPage, IAdPage
    {
        /// <summary>
        /// Copied to the AdMob view each time the page appears.
        /// </summary>
        public int AppearingCount { get; set; }

        /// <summary>
        /// When true, OnAppearing shows the new-card notice instead of setting frRaise's
        /// visibility, so the frame keeps its current state.
        /// </summary>
        public bool isNewItem = false;

        public GiftCardDetailCardPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP)
            {
                lbGap.IsVisible = true;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                svCard.IsVisible = false;
                slCard.IsVisible = false;
            }
        }

        /// <summary>
        /// Reads App.CurrentCard without a null check, so it must be set before the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Ads
            AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);
            AdvertController.RenderInterstitialAd();
            adMob.AppearingCount = AppearingCount;

            GiftCard item = App.CurrentCard;

            if (isNewItem )
            {
                App.MobileApp.LongAlert(AppResources.GiftCardDetailCardPage_NewCardInfo);
            }
            else if (!AdvertController.IsAdFree() && item.GiftCardType.fk_RegionTypeId == 101)
            {
                frRaise.IsVisible = true;
            }
            else
            {
                frRaise.IsVisible = false;
            }

            if (item.fk_GiftCardTypeId >= 100)
            {
                AppSetting setting = await App.Database.AppSetting_Get(AppSettingKey.Has_VisitedAppGiftCard);
                // Demo mode and macOS suppress the popup without saving the flag, so it still
                // appears on a later visit outside those conditions.
                if (setting.SettingValue != "true" && App.IsDemoMode == false && Device.RuntimePlatform != Device.macOS)
                {
                    PopupHelpPage page = new PopupHelpPage();
                    page.PopupHelpType = PopupHelpType.AppGiftCard;
                    await PopupNavigation.Instance.PushAsync(page);

                    // The flag is saved only after PushAsync completes, so if the push fails the
                    // popup is offered again next time.
                    setting.SettingValue = "true";
                    await App.Database.AppSetting_Save(setting);
                }
            }
            else
            {
                AppSetting setting = await App.Database.AppSetting_Get(AppSettingKey.Has_VisitedAppGiftCardCustomise);
                if (setting.SettingValue != "true" && App.IsDemoMode == false && Device.RuntimePlatform != Device.macOS)
                {
                    PopupHelpPage page = new PopupHelpPage();
                    page.PopupHelpType = PopupHelpType.AppGiftCardCustomise;
                    await PopupNavigation.Instance.PushAsync(page);

                    setting.SettingValue = "true";
                    await App.Database.AppSetting_Save(setting);
                }
            }

            StatisticController.LogStatsByCardType(item);

            // Shows the views that the constructor hid on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                svCard.IsVisible = true;
                slCard.IsVisible = true;
            }
        }
        private void OnCancel(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before navigation finishes.
            Navigation.PopAsync();
        }

        private void OnRecognition(object sender, EventArgs e)
        {
            App.MobileApp.LongAlert(AppResources.GiftCardDetailCardPage_Recognition);
        }

        private void OnScreenshot(object sender, EventArgs e)
        {
            App.MobileApp.LongAlert(AppResources.GiftCardDetailCardPage_Screenshot);
        }


        private void btnHelp_Clicked(object sender, EventArgs e)
        {
            // Uses the same id split as OnAppearing but shows the popup on every tap, whatever the
            // setting, demo mode or platform.
            if (App.CurrentCard.fk_GiftCardTypeId >= 100)
            {
                PopupHelpPage page = new PopupHelpPage();
                page.PopupHelpType = PopupHelpType.AppGiftCard;
                PopupNavigation.Instance.PushAsync(page);
            }
            else
            {
                PopupHelpPage page = new PopupHelpPage();
                page.PopupHelpType = PopupHelpType.AppGiftCardCustomise;
                PopupNavigation.Instance.PushAsync(page);
            }
        }

        private void Raise_Tapped(object sender, EventArgs e)
        {
            // Opens a fixed external URL through HttpController.
            HttpController.OpenBrowser("https://click.linksynergy.com/fs-bin/click?id=YOUR_AFFILIATE_ID&offerid=700119.1408&type=3&subid=0");
        }
    }
}
