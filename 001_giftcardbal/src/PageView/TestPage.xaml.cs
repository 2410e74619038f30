using giftcardbal.Controller;
using System;
using System.Linq;
using Xamarin.Forms;

namespace giftcardbal.PageView
{
    [lori.lib.mob.Control.Preserve(AllMembers = true)]
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilt on every appearance, listing only active regions sorted by name.
            pkRegion.ItemsSource = GiftCardTypeController.RegionTypeList.FindAll(r => r.IsActive == true)
                                                        .OrderBy(r => r.RegionTypeName)
                                                        .ToList();

        }

        /// <summary>
        /// Deletes every stored gift card at once.
        /// </summary>
        async void OnTestResetCard(object sender, EventArgs e)
        {

            await App.Database.database.DeleteAllAsync<Model.GiftCard>();
        }

        /// <summary>
        /// Each flag is inverted rather than cleared, so a second press restores the previous
        /// state, and flags that already differ stay different.
        /// </summary>
        async void OnPurchseResetADFree(object sender, EventArgs e)
        {
            AppController.DeviceSetting.Purchase_AdFree = !AppController.DeviceSetting.Purchase_AdFree;
            AppController.DeviceSetting.Purchase_Backup = !AppController.DeviceSetting.Purchase_Backup;
            AppController.DeviceSetting.Purchase_Encryption = !AppController.DeviceSetting.Purchase_Encryption;

            await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
        }

        async void OnPurchseConsumeADFree(object sender, EventArgs e)
        {
            await OrderController.AdFreeConsumeAsync();
        }

        async void OnPurchseExpireADFree(object sender, EventArgs e)
        {
            // Both dates are in the past: the window ran from ten to six months ago, so it ended
            // six months ago.
            AppController.DeviceSetting.Purchase_AdFree_StartDate = DateTime.Now.AddMonths(-10);
            AppController.DeviceSetting.Purchase_AdFree_EndDate = DateTime.Now.AddMonths(-6);

            await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
        }

        void btnWelcome_Clicked(object sender, System.EventArgs e)
        {
            Application.Current.MainPage = new WelcomePage();
        }

        async void btnSync_Clicked(object sender, System.EventArgs e)
        {
            await AppController.SyncSetting(this);
        }

        async void btnVideo_Clicked(object sender, System.EventArgs e)
        {
            // Set before LoadingPage is created so that page sees demo mode.
            App.IsDemoMode = true;

            Application.Current.MainPage = new LoadingPage(false);
        }


    }
}
