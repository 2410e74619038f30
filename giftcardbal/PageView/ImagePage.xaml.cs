/*
 * Shows a gift card's image for cropping: the constructor hands the page's crop control and the
 * current card to the supplied view model, then starts its photo load. On appearing, ads are
 * rendered, and an interstitial is loaded unless the app is ad-free.
 */
using Xamarin.Essentials;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lori.lib.mob.Model;

using giftcardbal.Util;
using giftcardbal.ViewModel;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{
    public partial class ImagePage : ContentPage
    {
        public ImagePage (ImageEditViewModel imageEditViewModel)
		{
			InitializeComponent ();

            // bind the crop control
            imageEditViewModel.imgCrop = imgCrop;
            // Both assignments must come before LoadDataAsync, which is not awaited and may finish
            // after the constructor returns.
            imageEditViewModel.GiftCard = App.CurrentCard;

            // Load Photo data
            imageEditViewModel.LoadDataAsync();

            // turn on the crop again, to force refresh on windows
            if(Device.RuntimePlatform == Device.UWP)
            {
                // A near-zero rotation changes the property without a visible tilt.
                imgCrop.RotationX = 0.00000001;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);

            if (!AdvertController.IsAdFree())
            {
                DependencyService.Get<IAdInterstitial>().LoadAd();
            }
        }

        // helper to fix windows UPW bug
        private void EtCardNumber_Focused(object sender, FocusEventArgs e)
        {
            // Outside UWP the action layout is hidden while the entry has focus, and the unfocused
            // handler shows it again.
            if (Device.RuntimePlatform != Device.UWP)
            {
                xlAction.IsVisible = false;
            }
        }
        private void EtCardNumber_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                xlAction.IsVisible = true;
            }
        }
    }
}
