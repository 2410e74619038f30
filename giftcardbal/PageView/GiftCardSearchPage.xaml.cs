using giftcardbal.Control;
using giftcardbal.Resource;
using giftcardbal.Util;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace giftcardbal.PageView
{
    public partial class GiftCardSearchPage : ContentPage
    {
        #region Fields

        // Region Type Id to be initial view.
        public int RegionTypeIdInit { get; set; }

        // Search text to display at initial view.
        public string SearchTextInit { get; set; }

        #endregion

        #region Constructors

        public GiftCardSearchPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// This runs on every appearance, including returns from popups, so regions are rebound and
        /// the search is redone each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Display advertisement based on platform and banner Ad.
            Controller.AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);

            // Load interstitial Ad.
            if (!Controller.AdvertController.IsAdFree())
            {
                DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>().LoadAd();
            }

            // Initial search text.
            if (!string.IsNullOrWhiteSpace(SearchTextInit)) { etSearch.Text = SearchTextInit; }

            // Region / Country Picker
            BindRegionList();

            // USER GUIDE : Display only once.
            var appSetting = await App.Database.AppSetting_Get(lori.lib.mob.Model.AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
            // The help is skipped in demo mode and on macOS. The flag is saved only when the help
            // was actually shown, so a skipped guide appears later outside those cases.
            if (appSetting.SettingValue != "true" && !App.IsDemoMode && Device.RuntimePlatform != Device.macOS)
            {
                var pUserGuide = new PopupHelpPage();
                pUserGuide.PopupHelpType = PopupHelpType.AppGiftCardSearch;
                await PopupNavigation.Instance.PushAsync(pUserGuide);

                appSetting.SettingValue = "true";
                await App.Database.AppSetting_Save(appSetting);
            }

            // Search
            BindListViewSearch();
        }

        public override string ToString()
        {
            return "";
        }

        #endregion

        #region Other Methods

        // Bind Region list
        private void BindRegionList()
        {
            pkRegion.ItemsSource = Controller.GiftCardTypeController.RegionTypeList.FindAll(r => r.IsActive == true).OrderBy(r => r.RegionTypeName).ToList();

            // Display the region in setting into first item in Region list, unless one is passed in.
            if (Controller.AppController.DeviceSetting.Setting_RegionPrimary > 1 && RegionTypeIdInit == 0)
            {
                // A value of 1 or less leaves the picker unselected. Setting SelectedItem raises
                // SelectedIndexChanged, which runs a search and saves the region again.
                pkRegion.SelectedItem = Controller.GiftCardTypeController.RegionTypeList.Find(r => r.RegionTypeId == Controller.AppController.DeviceSetting.Setting_RegionPrimary);
            }

            // Driven from gift card detail.
            if (RegionTypeIdInit != 0)
            {
                // A region passed in takes the saved region's place. Through the picker handler,
                // it also becomes the saved primary region.
                pkRegion.SelectedItem = Controller.GiftCardTypeController.RegionTypeList.Find(r => r.RegionTypeId == RegionTypeIdInit);
            }
        }

        // Bind List View by gift card search
        private void BindListViewSearch()
        {
            // Get Search text in lower case.
            var search = (etSearch.Text == null ? "" : etSearch.Text.ToLower());

            // Get regionTypeId from Region Type Picker Number.
            var regionName = "";
            var regionType = 1;
            if (pkRegion.SelectedItem != null)
            {
                regionType = (pkRegion.SelectedItem as Model.RegionType).RegionTypeId;
                regionName = (pkRegion.SelectedItem as Model.RegionType).RegionTypeAbbr;
            }
            else
            {
                App.MobileApp.LongAlert(AppResources.GiftCardSearchPage_HintSearch);
                slLegend.IsVisible = true;
                listView.IsVisible = false;
                return;
            }

            // Regions to search in: all active regions or the selected one.
            var regionList = new List<Model.RegionType>();
            if (swRegionAll.IsToggled)
            {
                regionList.AddRange(Controller.GiftCardTypeController.RegionTypeList.FindAll(r => r.IsActive == true));
            }
            else
            {
                regionList.Add(Controller.GiftCardTypeController.RegionTypeList.First(r => r.RegionTypeId == regionType));
            }

            // Bind search result - query all suggestion list.
            //     Suggested cards ordered by match score, 'Any' card at the bottom.
            var suggestList = Controller.GiftCardTypeController.GiftCardTypeList
                .FindAll(g => g.GiftCardTypeId == 1 || (regionList.Exists(r => r.RegionTypeId == g.fk_RegionTypeId) && g.IsActive == true && MatchScore(search, g.GiftCardTypeName) > 0))
                .OrderBy(g => g.GiftCardTypeId == 1)
                .ThenByDescending(g => MatchScore(search, g.GiftCardTypeName))
                .ThenBy(g => g.GiftCardTypeName).ToList();
            listView.ItemsSource = suggestList;
            
            // Log if no exact matched card found.
            if (suggestList.Count == 1)
            {
                // Display help message.
                App.MobileApp.ShortAlert(AppResources.GiftCardSearchPage_HintOtherCard);

                // Log Search Query to database.
                Controller.StatisticController.CardSearch_Missing(search, regionName);
            }
        }

        public string LetterOnly(string val)
        {
            return val.ToLower().Replace(".", "")
                                    .Replace("'", "")
                                    .Replace("-", "")
                                    .Replace("_", "")
                                    .Replace("&", " and ")
                                    .Replace(" ", "");
        }

        public List<string> KeywordList(string val)
        {
            var tmpList = val.ToLower().Replace(".", "")
                                    .Replace("'", "")
                                    .Replace("-", "")
                                    .Replace("_", "")
                                    .Replace("&", " and ")
                                    .Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            // Generic words would make almost every card look similar. List.Remove drops only the
            // first occurrence, which is enough because Intersect counts each keyword once.
            tmpList.Remove("gift");
            tmpList.Remove("egift");
            tmpList.Remove("card");
            return tmpList;
        }

        public int MatchScore(string search, string cardName)
        {
            // Spaces, dots, apostrophes, dashes and underscores are dropped on both sides, so
            // "Best-Buy" finds "Best Buy Gift Card" ("bestbuy" inside "bestbuygiftcard") and
            // scores 999. An empty search becomes "", and IndexOf("") returns 0, so every card
            // scores 999.
            if (LetterOnly(cardName.ToLower()).IndexOf(LetterOnly(search.ToLower())) >= 0)
            {
                return 999;
            }
            // With 'Similar Name' on, the score is the number of distinct shared keywords: "home
            // depot" against "The Home Store" shares only "home", giving 1. This stays far below
            // 999, so exact matches sort first.
            if (swSimilar.IsToggled)
            {
                return KeywordList(search).Intersect(KeywordList(cardName)).Count();
            }
            return 0;
        }

        #endregion

        #region User Events

        // Refresh gift card list from cloud - entirely different table, which can be anytime.
        private async void btnRefresh_Clicked(object sender, System.EventArgs e)
        {
            // This blocks repeated taps while the sync runs. Regions are rebound afterwards
            // because the sync may change the region list.
            btnRefresh.InputTransparent = true;
            await Controller.AppController.SyncSetting(this);
            BindRegionList();
            btnRefresh.InputTransparent = false;
        }

        // User typing - search text
        private void etSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The legend is replaced by the results as soon as the user interacts.
            slLegend.IsVisible = false;
            listView.IsVisible = true;
            BindListViewSearch();
        }

        // User toggle 'Similar Card' option.
        private void SwSimilar_Toggled(object sender, EventArgs e)
        {
            slLegend.IsVisible = false;
            listView.IsVisible = true;
            BindListViewSearch();
        }

        // User select region / country
        private async void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            slLegend.IsVisible = false;
            listView.IsVisible = true;
            BindListViewSearch();

            if (pkRegion.SelectedItem != null)
            {
                var region = pkRegion.SelectedItem as Model.RegionType;

                // Some regions use unicode characters in card names.
                if (region.IsUnicode && !App.IsHintUnicodeDisplayed)
                {
                    App.MobileApp.ShortAlert(AppResources.GiftCardSearchPage_HintUnicode);
                    App.IsHintUnicodeDisplayed = true;
                }

                // Remember setting.
                Controller.AppController.DeviceSetting.Setting_RegionPrimary = region.RegionTypeId;
                await App.Database.DeviceSetting_Save(Controller.AppController.DeviceSetting);
            }
        }

        // User select a gift card.
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is cleared, so the same row can be picked again.
            if (e.SelectedItem == null)
            {
                return;
            }
            listView.SelectedItem = null;
            // The confirmation dialog is awaited on the main thread. Nothing is saved unless the
            // user answers yes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("", AppResources.GiftCardSearchPage_CardAdd, AppResources.AppYes, AppResources.AppNo) == true)
                {
                    // Save Gift Card
                    var cardType = e.SelectedItem as Model.GiftCardType;
                    var newCard = new Model.GiftCard();
                    newCard.fk_GiftCardTypeId = cardType.GiftCardTypeId;
                    newCard.GiftCardType = cardType;
                    // Only the type-1 card takes its name from the typed search text. Other cards
                    // get their name from their type.
                    if (newCard.fk_GiftCardTypeId == 1)
                    {
                        newCard.CardName = (etSearch.Text == "" ? "" : etSearch.Text);
                    }
                    // The card is saved before AppLink_Save and before it becomes App.CurrentCard,
                    // so the detail page opens a stored card.
                    await Controller.GiftCardController.GiftCard_Save(newCard, isNewItem: true);

                    // Save website link of card in setting.
                    Controller.GiftCardController.AppLink_Save(newCard);

                    // Load the card just created.
                    App.CurrentCard = newCard;
                    var pageCardDetail = new GiftCardDetailPage();
                    pageCardDetail.isNewItem = true;

                    // Display advertisement when gift card detail view.
                    if (!Controller.AdvertController.IsAdFree())
                    {
                        DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>().ShowAd();
                    }

                    // Only display one more time when desktop. App will be closed once user navigate back from card detail page.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        // Desktop gets one more count than other platforms.
                        App.AdvertisementCardCount = -2;
                    }
                    else
                    {
                        App.AdvertisementCardCount = -1;
                    }

                    // Open card detail in place of this page.
                    await Controller.NavController.NavWithoutCurrentPage(this.Navigation, pageCardDetail);
                }
            });
        }

        // User press return button on top.
        private async void OnReturnClicked(object sender, System.EventArgs e)
        {
            await Controller.NavController.Nav(this.Navigation, new GiftCardListPage());
        }

        // User press help button.
        private void btnHelp_Clicked(object sender, System.EventArgs e)
        {
            var pHelp = new PopupHelpPage();
            pHelp.PopupHelpType = PopupHelpType.AppGiftCardSearch;
            PopupNavigation.Instance.PushAsync(pHelp);
        }

        #endregion
    }
}
