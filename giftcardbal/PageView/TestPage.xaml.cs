/*
 * Screen of buttons that change stored app state directly: they delete all saved gift cards, flip
 * or backdate the purchase flags in the device settings, consume the ad-free purchase, sync
 * settings, and swap the main page. A region picker is filled with active regions each time the
 * page appears, and the demo button adds one card per active card type of the picked region
 * through CreateCardAsync.
 */
using giftcardbal.Controller;
using System;
using System.Linq;
using System.Threading.Tasks;
using giftcardbal.Model;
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

            // Rebuilt on every appearance, so regions that become active or inactive show up the
            // next time the page is opened; sorted by name.
            pkRegion.ItemsSource = GiftCardTypeController.RegionTypeList.FindAll(r => r.IsActive == true)
                                                        .OrderBy(r => r.RegionTypeName)
                                                        .ToList();

        }

        async void OnTestResetCard(object sender, EventArgs e)
        {

            await App.Database.database.DeleteAllAsync<Model.GiftCard>();
        }

        async void OnPurchseResetADFree(object sender, EventArgs e)
        {
            // Each flag is inverted on its own, so flags that differ stay different: AdFree true
            // with Backup false becomes AdFree false with Backup true.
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
            // Start ten months ago and end six months ago puts the whole ad-free window in the
            // past.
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

        /// <summary>
        /// Adds a demo card of each active card type of the region picked.
        /// </summary>
        async void btnDemo_Clicked(object sender, System.EventArgs e)
        {
            var region = pkRegion.SelectedItem as RegionType;
            // Nothing happens until a region is picked.
            if (region == null) return;

            foreach (var type in GiftCardTypeController.GiftCardTypeList.FindAll(t => t.fk_RegionTypeId == region.RegionTypeId && t.IsActive))
            {
                // Cards are saved one after another, each awaited, and all use the same number and
                // password.
                await CreateCardAsync(type.GiftCardTypeId, "", "6280001234567890", "1234");
            }
        }

        async void btnVideo_Clicked(object sender, System.EventArgs e)
        {
            // The demo flag is set before the LoadingPage is built, so the new page can read it.
            App.IsDemoMode = true;

            Application.Current.MainPage = new LoadingPage(false);
        }

        public async Task CreateCardAsync(int gcId, string userCardName, string gcNumber, string gcPassword, string photo = "", string receipt = "")
        {
            // 1 marks that no image was saved; the foreign key is only set below when the value
            // has changed.
            int photoId = 1;
            if (!string.IsNullOrWhiteSpace(photo))
            {
                var gci = new GiftCardImage();
                // The same decoded bytes serve as both thumbnail and full image; a string that is
                // not valid Base64 throws FormatException.
                gci.ThumbnailBlob = Convert.FromBase64String(photo);
                gci.ImageBlob = Convert.FromBase64String(photo);
                await GiftCardController.GiftCardImage_Save(gci, "");
                // The id is read from the image object after the save call has run.
                photoId = gci.GiftCardImageId;
            }
            int receiptId = 1;
            if (!string.IsNullOrWhiteSpace(receipt))
            {
                var gci = new GiftCardImage();
                gci.ThumbnailBlob = Convert.FromBase64String(receipt);
                gci.ImageBlob = Convert.FromBase64String(receipt);
                await GiftCardController.GiftCardImage_Save(gci, "");
                receiptId = gci.GiftCardImageId;
            }
            var type = GiftCardTypeController.GiftCardTypeList.FirstOrDefault(g => g.GiftCardTypeId == gcId);
            var gc = new GiftCard();
            gc.fk_GiftCardTypeId = type.GiftCardTypeId;
            gc.GiftCardType = type;
            gc.CardName = "";
            // A user-given card name is kept only for type id 1; every other type gets an empty
            // name.
            if (gc.fk_GiftCardTypeId == 1)
            {
                gc.CardName = userCardName;
            }
            gc.CardNumber = gcNumber;
            gc.CardPassword = gcPassword;
            gc.Description = Resource.AppResources.GiftCardListPage_DemoCard;
            if (photoId != 1) { 
                gc.fk_GiftCardImageId_PhotoFront = photoId;
            }
            if (receiptId != 1)
            {
                gc.fk_GiftCardImageId_PhotoReceipt = receiptId;
            }

            await GiftCardController.GiftCard_Save(gc, true);
        }
    }
}
