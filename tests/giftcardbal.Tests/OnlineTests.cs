/*
 * End-to-end tests of online balance checks, card type query settings and user accounts, run with
 * the server the TestPhone starts when given server: true. Each balance test goes through
 * CheckOnline, which saves and opens a card and reaches the query page. It then waits on toasts,
 * on the saved card or on the web page's DOM. Card types 100, 101 and 102 each reach a different
 * balance site: one that gives the figures on its page, one whose script reports them, and one the
 * user fills in by hand.
 */
using System.IO;
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using Xunit;

namespace giftcardbal.Tests
{
    /// <summary>
    /// Jobs that talk to the app's backend, here the stand-in server started in-process.
    /// </summary>
    public class OnlineTests
    {
        /// <summary>
        /// Opens a card of the type with its number and PIN, and its balance site in the query page.
        /// </summary>
        private static void CheckOnline(TestPhone phone, int typeId, string number, string pin)
        {
            // OpenCard takes index 0, so each test works on the one card saved here.
            CardTests.SaveCard(phone, typeId, null, number, pin);
            CardTests.OpenCard(phone, 0);
            phone.Run("tap btnBalanceOnline");
            phone.WaitFor(() => phone.Page<GiftCardQueryPage>() != null, "the query page");
        }

        private static string WebField(TestPhone phone, string selector)
        {
            // Reads the current value of the matched input, which changes as the page is typed
            // into or filled.
            return ((AngleSharp.Html.Dom.IHtmlInputElement)phone.Screen.WebPage().Document.QuerySelector(selector)).Value;
        }

        /// <summary>
        /// A right PIN saves balance and expiry and shows them in the list; a wrong PIN brings the
        /// site's error page and changes nothing on the card.
        /// </summary>
        [Fact]
        public void CoffeeHouseSiteGivesBalanceAndExpiry_WrongPinSavesNothing()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                CheckOnline(phone, 100, "6280 0012 3456 5678", "4321");
                phone.WaitForOutput("TOAST: Balance: 25.5");
                phone.WaitFor(() => phone.Cards().Single().Balance == 25.5, "the saved balance");
                Assert.Equal("2027-06-30", phone.Cards().Single().ExpiryDate);
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AskedHelp);
                phone.Run("menu 0");
                // The list shows the balance with two decimals, so 25.5 appears as 25.50.
                phone.WaitFor(() => phone.Screen.Draw().Contains("25.50 | iconclock.png | 2027-06-30"), "the balance in the list");

                // The PIN is changed straight in the database so that the next check sends a wrong
                // one.
                phone.Await(phone.Db.database.ExecuteAsync("update GiftCard set CardPassword = '1111'"));
                CardTests.OpenCard(phone, 0);
                phone.Run("tap btnBalanceOnline");
                phone.WaitFor(() => phone.Screen.Draw().Contains("No card matches this number and PIN."), "the site's error page");
                Assert.Equal(25.5, phone.Cards().Single().Balance);
                // Skipping the text before the first match leaves one part per toast, so exactly
                // one balance toast was ever shown.
                Assert.Single(phone.Output.Split("TOAST: Balance:").Skip(1));
            }
        }

        /// <summary>
        /// On a phone that writes decimals with a comma, and with a page text holding no number.
        /// </summary>
        [Fact]
        public void BookStoreScriptedSiteReportsThroughQueryScript()
        {
            // The current culture is saved so that finally can restore it for other tests.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            using (var phone = TestPhone.OnCardList(server: true))
            {
                try
                {
                    // German writes decimals with a comma, and the balance must still come out as
                    // 40.
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    CheckOnline(phone, 101, "9771234567", "8080");
                    phone.WaitFor(() => phone.Cards().Single().ExpiryDate == "2028-01-31", "the balance the page's script shows");
                    Assert.Equal(40, phone.Cards().Single().Balance);
                    phone.WaitForOutput("TOAST: Balance: 40");

                    // A callback whose balance is not a number must leave the saved 40 untouched.
                    phone.Page<GiftCardQueryPage>().CallBack("{\"Balance\":\"n/a\"}", null);
                    phone.Run("screen");
                    Assert.Equal(40, phone.Cards().Single().Balance);
                }
                finally
                {
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                }
            }
        }

        /// <summary>
        /// The user fills in the card field by hand. Pasting into the focused field teaches the
        /// card its selector, and after an interstitial the Fill button reuses that selector.
        /// </summary>
        [Fact]
        public void FlowCardFilledByHand_PasteLearnsField_FillUsesItAfterAd()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                CheckOnline(phone, 102, "5010998877", "2468");
                phone.WaitForOutput("TOAST: Fill in the card details on the page");
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AskedHelp);
                // Focusing #card first makes it the field that the paste goes into and that the
                // card learns.
                phone.Run("webfocus #card", "tap btnEdit", "tap btnPasteNumber", "tap btnEdit");
                // The learned selector is stored on the card as an id attribute selector.
                phone.WaitFor(() => phone.Cards().Single().CardNumberDom == "input[id=\"card\"]", "the learned field");
                Assert.Equal("5010998877", WebField(phone, "#card"));
                phone.Run("webtype #pin 2468", "webtap #check");
                phone.WaitFor(() => phone.Screen.Draw().Contains("Balance A$18.20"), "the balance page");

                // Opening the query again after returning shows an interstitial ad.
                phone.Run("tap btnReturn", "tap btnBalanceOnline");
                phone.WaitForOutput("AD: interstitial opened");
                // While the ad is open the web view has no source yet.
                Assert.Null(((Xam.Plugin.WebView.Abstractions.FormsWebView)phone.Page<GiftCardQueryPage>().FindByName("webViewer")).Source);
                phone.Run("back");
                // Closing the ad with back loads the balance site.
                phone.WaitFor(() => phone.Screen.WebPage().Document?.Url == "https://balance.example/grocery", "the page after the ad");
                phone.Run("tap btnEdit", "tap btnFill");
                // Fill puts the number into the learned field.
                phone.WaitFor(() => WebField(phone, "#card") == "5010998877", "the filled field");
            }
        }

        /// <summary>
        /// With the local query settings deleted, the sync button on the balance tab fetches type
        /// 101's setting from the server. The controller still returns a setting for that type
        /// after the table is emptied again.
        /// </summary>
        [Fact]
        public void MissingQuerySettingFetchedFromServer()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardTypeQuery"));
                CardTests.SaveCard(phone, 101, null, "977");
                CardTests.OpenCard(phone, 0);
                phone.Run("tab 2", "tap btnBalanceSync");
                // The fetched setting is written in the background, so the test polls the
                // database.
                phone.WaitFor(() => phone.Await(phone.Db.GiftCardTypeQuery_Get(101)) != null, "the query setting");
                Assert.Equal("https://balance.example/books/login", phone.Await(phone.Db.GiftCardTypeQuery_Get(101)).WebPageLoginUrl);

                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardTypeQuery"));
                var query = phone.Await(GiftCardTypeController.GiftCardTypeQuery_Get(101));
                Assert.True(query.QuerySetting.SettingDesktopMode);
            }
        }

        /// <summary>
        /// Registering creates the account and a wrong password is refused without storing the
        /// email. The right password logs in and stores settings on the server that UserDataRestore
        /// brings back.
        /// </summary>
        [Fact]
        public void RegisterLoginRestore_WrongPasswordRefused()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                phone.Run("menu", "tap imgLogin", "tap Register");
                phone.Run("type etRegEmail ann@example.com", "type etRegPassword secret", "type etRegPasswordCheck secret", "tap Register");
                // The label is taken once from the login popup and then watched for each message.
                var message = (Xamarin.Forms.Label)phone.Popup<PopupLoginPage>().FindByName("lbMessageLogin");
                phone.WaitFor(() => message.Text == "Completed", "the registration");
                Assert.Equal("Completed", ((Xamarin.Forms.Label)phone.Screen.Find("lbMessageLogin")).Text);

                phone.Run("type etLoginPassword wrong", "tap Login");
                phone.WaitFor(() => message.Text != "", "the refusal");
                Assert.Equal("Invalid email or password", ((Xamarin.Forms.Label)phone.Screen.Find("lbMessageLogin")).Text);
                // A refused login leaves no email in the settings.
                Assert.Null(phone.Setting().Account_UserEmail);

                AppController.DeviceSetting.Purchase_GCB_Coin = 30;
                phone.Run("type etLoginPassword secret", "tap Login");
                phone.WaitForOutput("TOAST: Completed");
                Assert.Equal("ann@example.com", phone.Setting().Account_UserEmail);
                // The server keeps its users in users.json in its store folder.
                Assert.Contains("ann@example.com", File.ReadAllText(Path.Combine(phone.ServerStore, "users.json")));

                AppController.DeviceSetting.Purchase_GCB_Coin = 0;
                // With the coins zeroed locally, restoring brings back the 30 set before the
                // login, so the login stored the settings on the server.
                Assert.True(phone.Await(AppUserController.UserDataRestore()));
                Assert.Equal(30, phone.Setting().Purchase_GCB_Coin);
            }
        }
    }
}
