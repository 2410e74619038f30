/*
 * Holds app-wide static state that pages share (a lazily created database controller, mode flags,
 * the current card, edit view models and advertisement counters) and handles the app's lifecycle
 * and deep links. The constructor shows a loading page first. On start, analytics and crash
 * reporting begin with one of two keyed strings, depending on test mode. An incoming app link with
 * an "add" or "edit" action and a numeric id waits until the loading page has been replaced. It
 * then opens a prefilled search page or a card's detail page on top of a fresh card list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml.Diagnostics;

using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using giftcardbal.ViewModel;

using velrelor.lib.mob.Global;

namespace giftcardbal
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for Database; it stays null until the first read of that property.
        /// </summary>
        private static DbController database;
        public static IMobileApp MobileApp { get; set; }
        public static Boolean IsDemoMode { get; set; }
        /// <summary>
        /// Stored in VelrelorApp so the shared library sees the same flag.
        /// </summary>
        public static Boolean IsTestMode { get  { return VelrelorApp.IsTestMode; } set { VelrelorApp.IsTestMode = value; } } 
        public static Boolean IsStatCollected { get; set; }
        public static Boolean IsMessageLoaded { get; set; }
        public static Boolean IsHintUnicodeDisplayed { get; set; }
        public static GiftCard CurrentCard { get; set; }
        public static GiftCardEditViewModel GiftCardEditViewModel { get; set; }
        public static ImageEditViewModel ImageEditViewModel { get; set; }
        public static Int32 AdvertisementQueryCount { get; set; }
        /// <summary>
        /// Returns 2 on UWP and 3 on every other platform.
        /// </summary>
        public static Int32 AdvertisementQueryRate {
            get  { 
                return Device.RuntimePlatform == Device.UWP ? 2 : 3; 
            } 
        }
        public static Int32 AdvertisementCardCount { get; set; }
        public static Int32 AdvertisementCardRate {
            get  { 
                return 3; 
            } 
        } 
        public App()
        {
            this.InitializeComponent();
            this.MainPage = new LoadingPage(false);
        }
        /// <summary>
        /// The first read builds the controller from FileController.DbFile_Init(), and every later
        /// read returns that same instance.
        /// </summary>
        public static DbController Database
        {
            get
            {
                if (App.database == null)
                {
                    App.database = new DbController(FileController.DbFile_Init());
                }
                return App.database;
            }
        }
        /// <summary>
        /// Android and any platform not listed get the default top padding of 5; iOS gets 20 and
        /// UWP gets 10.
        /// </summary>
        private static Thickness GetPagePadding()
        {
            var thickness = new Thickness(0, 5, 0, 0);
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    thickness = new Thickness(0, 5, 0, 0);
                    break;
                case Device.iOS:
                    thickness = new Thickness(0, 20, 0, 0);
                    break;
                case Device.UWP:
                    thickness = new Thickness(0, 10, 0, 0);
                    break;
            }
            return thickness;
        }
        protected override void OnStart()
        {
            // No App Center start happens on macOS; elsewhere, IsTestMode picks which of the two
            // keyed strings is passed.
            if (Device.RuntimePlatform != Device.macOS)
            {
                if (IsTestMode == false)
                    AppCenter.Start("android=<ANDROID_APP_SECRET>;uwp=<UWP_APP_SECRET>;ios=<IOS_APP_SECRET>", typeof(Analytics), typeof(Crashes));
                else
                    AppCenter.Start("android=<ANDROID_TEST_APP_SECRET>;uwp=<UWP_TEST_APP_SECRET>;ios=<IOS_TEST_APP_SECRET>", typeof(Analytics), typeof(Crashes));
            }
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // The whole URI is lowercased before the prefix check, and the comparison itself is
            // ordinal.
            if (uri.ToString().ToLowerInvariant().StartsWith(AppController.app_applink, StringComparison.Ordinal))
            {
                // For example, the prefix followed by "edit?id=12&x=1" splits into "edit" and
                // "id=12&x=1", which later yields 12.
                string[] args = uri.ToString().Replace(AppController.app_applink, string.Empty).Trim().Split('?');
                // Actions other than "add" and "edit" open nothing, but the base handler is still
                // called below.
                switch (args[0].ToLower())
                {
                    case "add":
                        // Removing "id=" and any further parameters leaves only the number. With no
                        // query, or an id that is not a number, nothing opens.
                        var str = args.Length > 1 ? args[1].Replace("id=", string.Empty).Split('&')[0] : string.Empty;
                        if (Int32.TryParse(str, out int id))
                        {
                            OpenSearchPage(id);
                        }
                        break;
                    case "edit":
                        var str1 = args.Length > 1 ? args[1].Replace("id=", string.Empty).Split('&')[0] : string.Empty;
                        if (Int32.TryParse(str1, out int id1))
                        {
                            OpenDetailPage(id1);
                        }
                        break;
                }
                // The base handler runs only for URIs that carry the app-link prefix.
                base.OnAppLinkRequestReceived(uri);
            }
        }
        /// <summary>
        /// Polls once per second until the main page is no longer a LoadingPage, then looks the
        /// card up by id in the list from GiftCard_GetList(false). An unknown id opens nothing.
        /// </summary>
        public async void OpenDetailPage(int id)
        {
            while (Current.MainPage as LoadingPage != null)
            {
                await Task.Delay(1000);
            }
            var card = (await GiftCardController.GiftCard_GetList(false)).FirstOrDefault(g => g.GiftCardId == id);
            if (card != null)
            {
                // CurrentCard is set before the detail page is created and pushed.
                App.CurrentCard = card;
                var mdpage = Current.MainPage as MasterDetailPage;
                var gcdetailpage = new GiftCardDetailPage();
                // The detail area is replaced with a new navigation stack rooted at the card list,
                // so going back from the pushed page returns to the list.
                mdpage.Detail = new NavigationPage(new GiftCardListPage());
                await mdpage.Detail.Navigation.PushAsync(gcdetailpage);
            }
        }
        /// <summary>
        /// Waits for the loading page in the same way as OpenDetailPage, then finds the card type
        /// by id in the cached GiftCardTypeList.
        /// </summary>
        public async void OpenSearchPage(int id)
        {
            while (Current.MainPage as LoadingPage != null)
            {
                await Task.Delay(1000);
            }

            var type = GiftCardTypeController.GiftCardTypeList.FirstOrDefault(g => g.GiftCardTypeId == id);
            if (type != null)
            {
                var mdpage = Current.MainPage as MasterDetailPage;
                var seapage = new GiftCardSearchPage();
                // Both initial values are set before the push, so the search page opens already
                // filled with the type's name and region id.
                seapage.SearchTextInit = type.GiftCardTypeName;
                seapage.RegionTypeIdInit = type.fk_RegionTypeId;
                mdpage.Detail = new NavigationPage(new GiftCardListPage());
                await mdpage.Detail.Navigation.PushAsync(seapage);
            }
        }
    }
}
