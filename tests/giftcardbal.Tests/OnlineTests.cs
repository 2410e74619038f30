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
        [Fact]
        public void J10_QueryPageLoadsLoginUrl_PageCallbackSavesBalance()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                CardTests.SaveCard(phone, 100, null, "6280001234565678");
                CardTests.OpenCard(phone, 0);
                phone.Run("tap btnBalanceOnline");
                phone.WaitFor(() => phone.Page<GiftCardQueryPage>() != null, "the query page");
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AskedHelp);
                phone.WaitForOutput("WEB: Internet https://balance.example/coffee/login");

                phone.Run("js localCallback {\"Balance\":\"$12.34\",\"Expiry\":\"Expiry: 2027-01-31\"}");
                phone.WaitFor(() => phone.Cards().Single().Balance == 12.34, "the saved balance");
                Assert.Equal("2027-01-31", phone.Cards().Single().ExpiryDate);
                phone.WaitForOutput("TOAST: Balance: 12.34");
            }
        }

        [Fact]
        public void J13_MissingQuerySettingFetchedFromServer()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardTypeQuery"));
                CardTests.SaveCard(phone, 101, null, "977");
                CardTests.OpenCard(phone, 0);
                phone.Run("tab 2", "tap btnBalanceSync");
                phone.WaitFor(() => phone.Await(phone.Db.GiftCardTypeQuery_Get(101)) != null, "the query setting");
                Assert.Equal("https://balance.example/books/login", phone.Await(phone.Db.GiftCardTypeQuery_Get(101)).WebPageLoginUrl);

                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardTypeQuery"));
                var query = phone.Await(GiftCardTypeController.GiftCardTypeQuery_Get(101));
                Assert.True(query.QuerySetting.SettingDesktopMode);
            }
        }

        [Fact]
        public void J18_RegisterLoginRestore_WrongPasswordRefused()
        {
            using (var phone = TestPhone.OnCardList(server: true))
            {
                phone.Run("menu", "tap imgLogin", "tap Register");
                phone.Run("type etRegEmail ann@example.com", "type etRegPassword secret", "type etRegPasswordCheck secret", "tap Register");
                var message = (Xamarin.Forms.Label)phone.Popup<PopupLoginPage>().FindByName("lbMessageLogin");
                phone.WaitFor(() => message.Text == "Completed", "the registration");
                Assert.Equal("Completed", ((Xamarin.Forms.Label)phone.Screen.Find("lbMessageLogin")).Text);

                phone.Run("type etLoginPassword wrong", "tap Login");
                phone.WaitFor(() => message.Text != "", "the refusal");
                Assert.Equal("Invalid email or password", ((Xamarin.Forms.Label)phone.Screen.Find("lbMessageLogin")).Text);
                Assert.Null(phone.Setting().Account_UserEmail);

                AppController.DeviceSetting.Purchase_GCB_Coin = 30;
                phone.Run("type etLoginPassword secret", "tap Login");
                phone.WaitFor(() => phone.Setting().Account_UserEmail == "ann@example.com", "the login");
                Assert.Contains("ann@example.com", File.ReadAllText(Path.Combine(phone.ServerStore, "users.json")));

                AppController.DeviceSetting.Purchase_GCB_Coin = 0;
                Assert.True(phone.Await(AppUserController.UserDataRestore()));
                Assert.Equal(30, phone.Setting().Purchase_GCB_Coin);
            }
        }
    }
}
