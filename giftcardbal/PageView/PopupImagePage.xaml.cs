/*
 * Shows a popup that gives its crop control and a gift card to an image-edit view model and starts
 * loading, then closes on a background tap or a close event.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using giftcardbal.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupImagePage : PopupPage
    {
        public PopupImagePage(ViewModel.ImageEditViewModel bc, GiftCard gc)
        {
			InitializeComponent();
            if (Device.RuntimePlatform == Device.UWP)
            {
                Content.WidthRequest = 500;
            }

            bc.imgCrop = imgCrop;
            bc.GiftCard = gc;
            // The crop control and gift card are set first, so loading can use them.
            bc.LoadDataAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackgroundClicked()
        {
            //take action if needed
            PopupNavigation.Instance.PopAllAsync();
            // A background tap pops every popup on the stack, not just this one.
            return false;
        }

        void OnClose(Object sender, EventArgs e)
        {
            // Popping is skipped when the popup stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
