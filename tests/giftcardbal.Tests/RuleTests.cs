/*
 * Checks one app rule per test, each through the app's own controllers, pages and database rather
 * than through copies of their logic. Most tests start a phone on the card list, seed state
 * straight into the database or the static AppController.DeviceSetting, then drive the UI with
 * text commands and wait for a page, a drawn screen, a printed toast or a stored value. Several
 * tests restart the phone to show that a value was persisted rather than held in statics, which
 * Restart resets. Reminder tests read the scheduled ids from the notification plugin, which
 * Restart also clears.
 */
using System;
using System.IO;
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    /// <summary>
    /// The rules the jobs rest on, each through the app's own code.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void DeletingCardCancelsItsRemindersOnly()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Each card's reminders are expected at ids GiftCardId*10+5 through +8; for card 3
                // that is 35, 36, 37 and 38.
                var first = CardTests.SaveCard(phone, 1, "First");
                var second = CardTests.SaveCard(phone, 1, "Second");
                foreach (var card in new[] { first, second })
                {
                    // An active reminder with a date 30 days out and a weekly frequency, so
                    // CardReminder has something to schedule for both cards.
                    card.ReminderActive = true;
                    card.ReminderFixedDate = DateTime.Today.AddDays(30);
                    card.ReminderFrequencyWeek = 1;
                    NotificationController.CardReminder(card);
                }
                // Only the first card is deleted; its four ids must be gone while all four of the
                // second card's remain.
                phone.Await(GiftCardController.GiftCard_Delete(first));
                var ids = LocalNotificationsImplementation.Scheduled.Keys;
                Assert.DoesNotContain(ids, id => id >= first.GiftCardId * 10 + 5 && id <= first.GiftCardId * 10 + 8);
                Assert.All(Enumerable.Range(second.GiftCardId * 10 + 5, 4), id => Assert.Contains(id, ids));
            }
        }

        [Fact]
        public void Upgrade98SavesTheAdFreeEndDate()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var setting = phone.Setting();
                setting.Purchase_AdFree = true;
                phone.Await(phone.Db.DeviceSetting_Save(setting));
                // Deleting the upgrade record makes the next start run upgrade 98 again on a phone
                // already marked ad free, which must then store the far-future end date.
                phone.Await(phone.Db.database.ExecuteAsync("delete from DeviceUpgrade where DeviceUpgradeId = 98"));
                phone.Restart();
                Assert.Equal(new DateTime(2999, 1, 1), phone.Setting().Purchase_AdFree_EndDate);
            }
        }

        [Fact]
        public void Upgrade80ImportsOldCardList()
        {
            // beforeStart writes the old JSON card list before the app first starts, so the import
            // upgrade finds it on that start.
            using (var phone = TestPhone.Start(beforeStart: p =>
            {
                Directory.CreateDirectory(Path.Combine(p.DataFolder, "data"));
                File.WriteAllText(Path.Combine(p.DataFolder, "data", "giftcardlist.json"),
                    "[{\"GiftCardTypeId\":100,\"CardNumber\":\"6280111\"},{\"GiftCardTypeId\":1,\"CardName\":\"Old\"}]");
            }))
            {
                var cards = phone.Cards();
                Assert.Equal(2, cards.Count);
                // The imported card keeps its type id, and the old data folder is removed after
                // import.
                Assert.Equal(100, cards.Single(c => c.CardNumber == "6280111").fk_GiftCardTypeId);
                Assert.False(Directory.Exists(Path.Combine(phone.DataFolder, "data")));
            }
        }

        [Fact]
        public void SettingsShowSavedLanguage_CouponsTurnOnAdFreeAndTestMode()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // OpenSettings waits until the saved settings are loaded, since changes made
                // earlier do not show the save button.
                phone.OpenSettings();
                // The code typed into the editor is a coupon; saving must turn on ad free and
                // rebuild the shell in the picked language.
                phone.Run("pick pkLanguage German", "type Editor goodday", "tap icontick.png");
                phone.WaitFor(() => phone.Setting().Purchase_AdFree, "ad free");
                Assert.True(AdvertController.IsAdFree());
                phone.WaitFor(() => phone.Screen.Draw().Contains("[Mehr]"), "the rebuilt shell in German");

                // Menu entry 3 opens Settings again; the language picker must show the stored
                // culture, "de".
                phone.Run("menu 3");
                phone.WaitFor(() => ((Picker)phone.Screen.Find("pkLanguage")).SelectedItem != null, "the saved language");
                var language = (System.Globalization.CultureInfo)((Picker)phone.Screen.Find("pkLanguage")).SelectedItem;
                Assert.Equal("de", language.Name);
                // This coupon stores TestMode as "true"; Restart resets the static test flag to
                // false, so App.IsTestMode being true afterwards shows it was read back from the
                // stored setting.
                phone.Run("type Editor test", "tap icontick.png");
                phone.WaitFor(() => phone.Await(phone.Db.AppSetting_GetValue(lori.lib.mob.Model.AppSettingKey.TestMode)) == "true", "the test mode setting");
                phone.Restart();
                Assert.True(App.IsTestMode);
                phone.Run("menu Test");
                phone.WaitFor(() => phone.Page<TestPage>() != null, "the test page");
            }
        }

        [Fact]
        public void SignInWithNoServer_ShowsTheFailure()
        {
            // Without server: true, the phone's API address is a loopback port where nothing is
            // started, so sign-in cannot succeed.
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu", "tap imgLogin", "type etLoginEmail ann@example.com", "type etLoginPassword secret", "tap Login");
                var message = (Label)phone.Popup<PopupLoginPage>().FindByName("lbMessageLogin");
                // The wait also ends on the success toast, so a wrong success fails the assertions
                // instead of timing out.
                phone.WaitFor(() => message.Text != "" || phone.Output.Contains("TOAST: Completed"), "the login reply");
                Assert.Null(phone.Setting().Account_UserEmail);
                Assert.NotEqual("Completed", message.Text);

                phone.Run("tap Register", "type etRegEmail ann@example.com", "type etRegPassword secret", "type etRegPasswordCheck secret", "tap Register");
                phone.WaitFor(() => ((Label)phone.Popup<PopupLoginPage>().FindByName("lbMessageReg")).Text != "" || message.Text == "Completed", "the register reply");
                Assert.NotEqual("Completed", message.Text);
            }
        }

        [Fact]
        public void SearchRowPickedAgainAfterNo_AddedWithoutAdWhenAdFree()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Ad free is set only in memory, which is enough for the add flow's ad check.
                AppController.DeviceSetting.Purchase_AdFree = true;
                phone.Run("menu Add card");
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                // Answering no and picking the same row again must still offer the card, and yes
                // must open it without an interstitial ad.
                phone.Run("pick pkRegion United States", "type etSearch coffee", "row listView 0", "answer no", "row listView 0", "answer yes");
                phone.WaitFor(() => phone.Page<GiftCardDetailCardPage>() != null, "the new card");
                Assert.DoesNotContain("AD: interstitial", phone.Output);
            }
        }

        [Fact]
        public void AddLinkForAnotherRegion_FindsItsCard()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // The linked card type belongs to a region other than the primary one; the search
                // page must still list it with its own region's flag.
                AppController.DeviceSetting.Setting_RegionPrimary = 100;
                phone.Run("link https://cardlink.example/link/add?id=102");
                phone.WaitFor(() => phone.Page<GiftCardSearchPage>() != null, "the search page");
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                phone.WaitFor(() => phone.Screen.Draw().Contains("row 0: flag101.png | Grocery Mart"), "the linked card type");
                Assert.DoesNotContain("Not found", phone.Output);
            }
        }

        [Fact]
        public void PhotoRotationWraps_MovesStillApply()
        {
            using (var phone = TestPhone.Start())
            {
                var crop = new Control.ImageCropView { WidthRequest = 300, HeightRequest = 300 };
                // Four left turns wrap the rotation back, so one right turn afterwards lands at
                // 270.
                for (var i = 0; i < 4; i++)
                {
                    ImageController.btnRotateLeft_Clicked(crop);
                }
                // At zoom 2 one up step moves the vertical offset by 10.
                crop.ManualZoom = 2;
                ImageController.btnUp_Clicked(crop);
                Assert.Equal(10, crop.ManualOffsetY);
                ImageController.btnRotateRight_Clicked(crop);
                Assert.Equal(270, crop.Rotation);
            }
        }

        [Fact]
        public void TraditionalChinesePhoneGetsTraditionalHelp()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // A Traditional Chinese culture must pick the "zh-tw" help rather than a general
                // Chinese one.
                Resource.AppResources.Culture = new System.Globalization.CultureInfo("zh-TW");
                phone.Run("tap btnInfo");
                phone.WaitFor(() => phone.Popup<PopupHelpPage>() != null, "the help");
                Assert.Equal("zh-tw", ((Button)phone.Popup<PopupHelpPage>().FindByName("btnLocal")).Text);
            }
        }

        [Fact]
        public void SaveOnReopenedCardSurvivesOnlineIcon()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 100, null, "628");
                // Opening the same card twice reproduces a reopened detail page, whose save must
                // still write the balance before the online icon is used.
                CardTests.OpenCard(phone, 0);
                CardTests.OpenCard(phone, 0);
                phone.Run("tab 1", "type etBalance 42", "tap icontick.png");
                phone.WaitFor(() => phone.Cards().Single().Balance == 42, "the saved balance");
                phone.Run("tap btnBalanceOnline");
                phone.WaitFor(() => phone.Page<GiftCardQueryPage>() != null, "the query page");
                Assert.Equal(42, phone.Cards().Single().Balance);
            }
        }

        [Fact]
        public void BalanceTabRefreshShowsTheSyncedType()
        {
            // server: true starts a real server on its own store, so the sync reads the type name
            // from there and overwrites the locally renamed one.
            using (var phone = TestPhone.OnCardList(server: true))
            {
                CardTests.SaveCard(phone, 100, null, "628");
                phone.Await(phone.Db.database.ExecuteAsync("update GiftCardType set GiftCardTypeName = ? where GiftCardTypeId = 100", "Old name"));
                CardTests.OpenCard(phone, 0);
                Assert.Equal("Old name", ((Label)phone.Screen.Find("lbCardName")).Text);
                phone.Run("tab 2", "tap btnBalanceSync");
                phone.WaitFor(() => phone.Screen.Draw().Contains("Label #lbCardName \"Coffee House\""), "the synced type");
            }
        }

        [Fact]
        public void MissingQuerySettingShowsQueryError()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // With every query row removed, the online check must toast that it is unavailable
                // and push no query page.
                phone.Await(phone.Db.database.ExecuteAsync("delete from GiftCardTypeQuery"));
                CardTests.SaveCard(phone, 100, null, "628");
                CardTests.OpenCard(phone, 0);
                phone.Run("tap btnBalanceOnline");
                phone.WaitForOutput("TOAST: Balance check is not available");
                Assert.Null(phone.Page<GiftCardQueryPage>());
            }
        }

        [Fact]
        public void CardTenRemindersLeaveTheGeneralOnes()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Waits for the general reminders scheduled at start before any card reminder
                // runs.
                phone.WaitFor(() => LocalNotificationsImplementation.Scheduled.ContainsKey(120), "the general reminders");
                // Cards 10 and 12 have tenfold ids equal to general reminder ids 100 and 120;
                // handling these cards, which have no reminder set, must not cancel the general
                // ones.
                NotificationController.CardReminder(new GiftCard { GiftCardId = 10 });
                NotificationController.CardReminder(new GiftCard { GiftCardId = 12 });
                Assert.All(new[] { 100, 110, 120 }, id => Assert.Contains(id, LocalNotificationsImplementation.Scheduled.Keys));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SavePngWritesTheGivenPathWhole()
        {
            var folder = Directory.CreateTempSubdirectory("gcb-png").FullName;
            var png = Path.Combine(folder, "shot.png");
            Assert.True(await FileController.SavePNG(png, new byte[] { 1, 2, 3, 4 }));
            // A shorter second write must leave only its own bytes, with no tail from the first
            // file.
            Assert.True(await FileController.SavePNG(png, new byte[] { 5 }));
            Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(png));

            var jpeg = Path.Combine(folder, "shot.jpeg");
            // The stream overload writes to the path exactly as given, even with a .jpeg
            // extension.
            Assert.True(await FileController.SavePNG(jpeg, new MemoryStream(new byte[] { 6, 7 })));
            Assert.Equal(new byte[] { 6, 7 }, File.ReadAllBytes(jpeg));
        }
    }
}
