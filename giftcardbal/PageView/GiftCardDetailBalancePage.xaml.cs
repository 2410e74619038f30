/*
 * Code-behind for a Xamarin.Forms page that renders ads into its banner controls each time it
 * appears and pops itself off the navigation stack when the cancel handler fires.
 */
using giftcardbal.Controller;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftCardDetailBalancePage : ContentPage, lori.lib.mob.Model.IAdPage
    {
        public int AppearingCount { get; set; }

        public GiftCardDetailBalancePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            //広告表示
            AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);
            // Hands the page's appearing count to the adMob control, after rendering.
            this.adMob.AppearingCount = this.AppearingCount;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // The pop is not awaited.
            Navigation.PopAsync();
        }
    }
}
