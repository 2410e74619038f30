/*
 * Drives the card list and card pages through TestPhone commands and checks the outcome on the
 * drawn screen and in the saved cards, read back with phone.Cards() or phone.Db. SaveCard puts a
 * card in without the interface, and OpenCard reaches it through the menu and list, so a test can
 * start on a card page. The tests cover sorting, adding from the catalogue, a search with no
 * match, editing, copying, deleting and refreshing the catalogue from the server.
 */
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using lori.lib.mob.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace giftcardbal.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Saves through GiftCardController and blocks on the task with phone.Await. Fields left
        /// null stay null, so SaveCard(phone, 100) makes an unnamed card of that type.
        /// </summary>
        public static GiftCard SaveCard(TestPhone phone, int typeId, string name = null, string number = null, string pin = null)
        {
            var card = new GiftCard { fk_GiftCardTypeId = typeId, CardName = name, CardNumber = number, CardPassword = pin };
            phone.Await(GiftCardController.GiftCard_Save(card, true));
            return card;
        }

        /// <summary>
        /// Opens a card's detail page from the list.
        /// </summary>
        public static void OpenCard(TestPhone phone, int row)
        {
            phone.Run("menu 0");
            // The rows bind after the list page opens, so this waits until the list holds more
            // than row items; row 1 needs at least two.
            phone.WaitFor(() => ((ITemplatedItemsView<Cell>)phone.Screen.Find("listView")).TemplatedItems.Count > row, "the card row");
            phone.Run("row listView " + row);
            phone.WaitFor(() => phone.Page<GiftCardDetailCardPage>() != null, "the card page");
            // Type ids of 100 and up close the Has_VisitedAppGiftCard help and lower ones close
            // the customise help. Type 100, Coffee House, takes the first and type 1 the second.
            phone.CloseHelp(App.CurrentCard.fk_GiftCardTypeId >= 100 ? AppSettingKey.Has_VisitedAppGiftCard : AppSettingKey.Has_VisitedAppGiftCardCustomise);
        }

        [Fact]
        public void CardListSortsByName_TapOpensTheCard()
        {
            using (var phone = TestPhone.OnCardList())
            {
                SaveCard(phone, 1, "Zeta");
                SaveCard(phone, 100);
                phone.Run("menu 0");
                // The unnamed type 100 card shows as Coffee House and must be drawn before Zeta,
                // which makes Zeta row 1.
                phone.WaitFor(() => phone.Screen.Draw().Contains("Zeta"), "the card rows");
                var rows = phone.Screen.Draw();
                Assert.True(rows.IndexOf("Coffee House") >= 0 && rows.IndexOf("Coffee House") < rows.IndexOf("Zeta"), rows);
                OpenCard(phone, 1);
                Assert.Equal("Zeta", App.CurrentCard.CardName);
            }
        }

        [Fact]
        public void AddCardFromCatalogue()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu Add card");
                phone.CloseHelp(AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                phone.Run("pick pkRegion United States", "type etSearch coffee");
                // Choosing the first match and confirming adds the card and opens an interstitial
                // ad. Back closes the ad before the Card added toast comes.
                phone.Run("row listView 0", "answer yes");
                phone.WaitForOutput("AD: interstitial opened");
                phone.Run("back");
                phone.WaitForOutput("TOAST: Card added");
                Assert.NotNull(phone.Page<GiftCardDetailCardPage>());
                Assert.Equal(100, phone.Cards().Single().fk_GiftCardTypeId);

                phone.CloseHelp(AppSettingKey.Has_VisitedAppGiftCard);
                phone.Run("tap Options", "answer Delete", "answer yes");
                phone.WaitFor(() => phone.Page<GiftCardListPage>() != null && phone.Page<GiftCardDetailCardPage>() == null, "the card list");
                Assert.Empty(phone.Cards());
            }
        }

        [Fact]
        public void SearchWithoutMatchOffersOtherCard()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu Add card");
                phone.CloseHelp(AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                // With no match the list still shows a row offering Other card, and a Not found
                // toast follows.
                phone.Run("pick pkRegion Australia", "type etSearch zzz");
                Assert.Contains("row 0: ", phone.Screen.Draw());
                Assert.Contains("Other card", phone.Screen.Draw());
                phone.WaitForOutput("TOAST: Not found");
            }
        }

        [Fact]
        public void EditSaveCopyDelete()
        {
            using (var phone = TestPhone.OnCardList())
            {
                SaveCard(phone, 1, "Mine", "111");
                OpenCard(phone, 0);
                // Tab 1 holds the fields and the tick saves them; the balance typed as 12.5 is
                // stored as the number 12.5.
                phone.Run("tab 1", "type etCardNumber 222", "type etBalance 12.5", "tap icontick.png");
                phone.WaitFor(() => phone.Cards().Single().CardNumber == "222", "the saved number");
                Assert.Equal(12.5, phone.Cards().Single().Balance);
                phone.Run("tap imgSpeaker");
                // The speaker reads the number digit by digit, so 222 becomes 2 2 2.
                phone.WaitForOutput("SPEAK: 2 2 2");

                phone.Run("tap Options", "answer Copy", "answer yes");
                phone.WaitFor(() => phone.Cards().Count == 2, "the copy");

                OpenCard(phone, 0);
                phone.Run("tap Options", "answer Delete", "answer yes");
                phone.WaitFor(() => phone.Cards().Count == 1, "the deletion");
            }
        }

        [Fact]
        public void RefreshCatalogueFromServer()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                // Removing region 102 and type 103 from the local database means the refresh, run
                // against the server, must bring them back. The region picker then holds three
                // regions again.
                phone.Await(phone.Db.database.ExecuteAsync("delete from RegionType where RegionTypeId = 102"));
                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardType where GiftCardTypeId = 103"));
                phone.Run("menu Add card");
                phone.CloseHelp(AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                phone.Run("tap btnRefresh", "answer yes");
                phone.WaitForOutput("TOAST: Completed");
                Assert.NotNull(phone.Await(phone.Db.database.FindAsync<RegionType>(102)));
                Assert.Contains(GiftCardTypeController.GiftCardTypeList, t => t.GiftCardTypeId == 103);
                phone.WaitFor(() => ((Picker)phone.Screen.Find("pkRegion")).Items.Count == 3, "the rebound regions");
            }
        }
    }
}
