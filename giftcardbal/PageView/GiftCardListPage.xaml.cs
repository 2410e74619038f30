/*
 * Shows the user's gift cards and, each time the page appears, renders the ad, reloads the list
 * and then runs three follow-up steps in order: one-time stats logging, a rating prompt, and a
 * notification built from the card names. In demo mode the list is grouped by region; otherwise it
 * is sorted by type name. Two static fields keep notification state shared by every instance of
 * the page. The add button opens an action sheet of further actions, and tapping a card stores it
 * in App.CurrentCard before opening the detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

using giftcardbal.Util;
using giftcardbal.Model;
using giftcardbal.Controller;
using giftcardbal.Resource;
using lori.lib.mob.Model;

namespace giftcardbal.PageView
{
    public partial class GiftCardListPage : ContentPage, IAdPage
    {
        /// <summary>
        /// Starts false, so the first appearance posts a notification; it is set back to false on
        /// iOS by the counter below, which makes that appearance post again.
        /// </summary>
        private static bool NotificationUpdated;
        /// <summary>
        /// Compared before it is incremented, so it reads 0 and 1 on the first two iOS appearances
        /// and passes the "&gt; 1" test from the third appearance onward.
        /// </summary>
        private static int NotificationViewCounter;
        public int AppearingCount { get; set; }

        public GiftCardListPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AdvertController.RenderAd(this.adMob, this.adMicrosoft, this.imgBanner);
            // Passes this page's AppearingCount on to the ad control each time the page appears.
            this.adMob.AppearingCount = this.AppearingCount;

            // Refresh Listview
            var cards = await GiftCardController.GiftCard_GetList(true);
            if (App.IsDemoMode)
            {
                int userRegion = AppController.DeviceSetting.Setting_RegionPrimary;

                var giftcards = new List<GiftCard>();
                // Demo order is: region 101, then region 100, then the user's own region (type 1
                // left out), then type 1, then everything else.
                giftcards.AddRange(cards.FindAll(g => g.GiftCardType.fk_RegionTypeId == 101));
                giftcards.AddRange(cards.FindAll(g => g.GiftCardType.fk_RegionTypeId == 100));

                // Regions 100 and 101 are already listed, and region 1 gets no bucket of its own.
                // For example, a userRegion of 1 skips this bucket, and its cards fall into the
                // last bucket because of the "userRegion == 1" clause there.
                if (userRegion != 100 && userRegion != 101 && userRegion != 1)
                    giftcards.AddRange(cards.FindAll(g => g.fk_GiftCardTypeId != 1 && g.GiftCardType.fk_RegionTypeId == userRegion));
                
                giftcards.AddRange(cards.FindAll(g => g.fk_GiftCardTypeId == 1));

                giftcards.AddRange(cards.FindAll(g => g.fk_GiftCardTypeId != 1 &&
                                                 g.GiftCardType.fk_RegionTypeId != 101 &&
                                                 g.GiftCardType.fk_RegionTypeId != 100 &&
                                                 (g.GiftCardType.fk_RegionTypeId != userRegion || userRegion == 1)));
                
                listView.ItemsSource = new ObservableCollection<GiftCard>(giftcards);
            }
            else
                listView.ItemsSource = new ObservableCollection<GiftCard>(cards).OrderBy(r => r.GiftCardTypeName);

            // Update Stats
            if (!App.IsStatCollected)
            {
                StatisticController.LogStats();
                // Setting the flag after LogStats means stats are logged only once, until
                // App.IsStatCollected is reset.
                App.IsStatCollected = true;
            }

            // Log Rating 
            if (AppController.votereview_enabled && AppController.DeviceSetting.VoteReview_OpenCount > 10 && AppController.DeviceSetting.VoteReview_ProbeVoted == false)
            {
                // The flag is saved before Rate is called, so the condition above is false on
                // later appearances and the prompt is not shown again.
                AppController.DeviceSetting.VoteReview_ProbeVoted = true;
                AppController.DeviceSetting.VoteReview_ProbeDate = DateTime.UtcNow;
                await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                SocialController.Rate(this); 
            }

            // Update Notification
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (GiftCardListPage.NotificationViewCounter++ > 1)
                {
                    App.MobileApp.PermissionNotification();
                    GiftCardListPage.NotificationUpdated = false;
                }
            }

            // Update Notification
            if (GiftCardListPage.NotificationUpdated == false)
            {
                string title = "";
                // A type 1 card counts if it has a CardName. Any other card counts if its
                // Description is not the demo-card text.
                if (cards.Where(c => c.fk_GiftCardTypeId == 1 ? ( c.CardName != null) : (c.Description != AppResources.GiftCardListPage_DemoCard)).Count() > 0)
                {
                    // Aggregate throws on an empty sequence, hence the Count guard above. At most
                    // five names are joined and "&" is escaped. For example, "A" and "B & C" give
                    // "A, B &amp; C".
                    var cardNames = cards.Where(c => c.fk_GiftCardTypeId == 1 ? (c.CardName != null) : (c.Description != AppResources.GiftCardListPage_DemoCard)).Select(c => c.fk_GiftCardTypeId == 1 ? c.CardName : c.GiftCardType.GiftCardTypeName).Take(5).Select(c => c.Replace("&", "&amp;")).Aggregate((x, y) => x + ", " + y);
                    title = cardNames;
                }
                
                // Called even when no card qualifies, in which case the title is the empty string.
                NotificationController.Notification(title);
                GiftCardListPage.NotificationUpdated = true;
            }
        }

        async void OnAddItemClicked(object sender, EventArgs e)
        {
            // Show Action Sheet
            List<string> buttons = new List<string>();
            buttons.Add(AppResources.GiftCardListPage_Add);
            buttons.Add(AppResources.GiftCardListPage_Explore);
            buttons.Add(AppResources.GiftCardListPage_Feedback);
            buttons.Add(AppResources.GiftCardListPage_UserGuide);

            var option = await DisplayActionSheet("", AppResources.AppCancel, null, buttons.ToArray());

            // DisplayActionSheet returns null if the sheet is dismissed without a choice.
            if (option == AppResources.AppCancel || option == null)
                return;

            if (option == AppResources.GiftCardListPage_Add)
            {
                var page = new GiftCardSearchPage();
                await NavController.Nav(this.Navigation, page);
            }
            else if (option == AppResources.GiftCardListPage_Explore)
                Launcher.TryOpenAsync(new Uri(AppController.app_apiurl));
            else if (option == AppResources.GiftCardListPage_Feedback)
                Launcher.TryOpenAsync(new Uri("mailto:" + AppController.app_email));
            else if (option == AppResources.GiftCardListPage_UserGuide)
            {
                var page = new PopupHelpPage();
                page.PopupHelpType = PopupHelpType.AppHelp;
                PopupNavigation.Instance.PushAsync(page, true);
            }
        }

        async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The "as" cast leaves App.CurrentCard null if the tapped item is not a GiftCard.
            App.CurrentCard = e.Item as GiftCard;

            var page = new GiftCardDetailPage();
            await NavController.Nav(this.Navigation, page);
        }
    }
}
