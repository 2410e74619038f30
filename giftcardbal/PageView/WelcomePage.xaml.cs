/*
 * Shows a swipeable welcome carousel filled from WelcomeDataModel.All, which the Next button or an
 * image tap advances and the Start button finishes. Finishing sets the welcome-tutorial flag in
 * the shared AppController.DeviceSetting, saves it to the database and then replaces the app's
 * main page. On the "huawei" store, a privacy popup is pushed each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using giftcardbal.Controller;
using giftcardbal.ViewModel;
using Rg.Plugins.Popup.Services;

namespace giftcardbal.PageView
{
    [lori.lib.mob.Control.PreserveAttribute(AllMembers = true)]
    public partial class WelcomePage : CarouselPage
    {
        public WelcomePage()
        {
            InitializeComponent();

            ItemsSource = WelcomeDataModel.All;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (AppController.app_store == "huawei")
            {
                var page = new PopupPrivacyPage();
                PopupNavigation.Instance.PushAsync(page);
            }
        }

        void btnNext_Clicked(object sender, EventArgs e)
        {
            NextSlide();
        }

        void NextSlide()
        {
            var index = Children.IndexOf(CurrentPage);
            // Only the first three slides are reached: index 1 moves to slide 2, while index 2
            // makes no move and finishes instead.
            if (index + 1 < 3)
                CurrentPage = Children[index + 1];
            if (index == 2)
                FinishSlide();
        }

        async void FinishSlide()
        {
            AppController.DeviceSetting.Tutorial_AppWelcome = true;
            // The save is awaited before the main page is replaced.
            await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
            Application.Current.MainPage = new AppMasterPage();
        }
        void btnStart_Clicked(object sender, EventArgs e)
        {
            FinishSlide();
        }
        void img_Tapped(object sender, EventArgs e)
        {
            NextSlide();
        }
        void Web_Tapped(object sender, EventArgs e)
        {
            Launcher.TryOpenAsync(new Uri(AppController.app_apiurl));
        }
    }
}
