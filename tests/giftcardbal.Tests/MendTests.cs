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
    /// The slips mended in place, each through the app's own code.
    /// </summary>
    public class MendTests
    {
        [Fact]
        public void DeletingCardCancelsItsRemindersOnly()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var first = CardTests.SaveCard(phone, 1, "First");
                var second = CardTests.SaveCard(phone, 1, "Second");
                foreach (var card in new[] { first, second })
                {
                    card.ReminderActive = true;
                    card.ReminderFixedDate = DateTime.Today.AddDays(30);
                    card.ReminderFrequencyWeek = 1;
                    NotificationController.CardReminder(card);
                }
                phone.Await(GiftCardController.GiftCard_Delete(first));
                var ids = LocalNotificationsImplementation.Scheduled.Keys;
                Assert.DoesNotContain(ids, id => id >= first.GiftCardId * 10 && id <= first.GiftCardId * 10 + 3);
                Assert.All(Enumerable.Range(second.GiftCardId * 10, 4), id => Assert.Contains(id, ids));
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
                phone.Await(phone.Db.database.ExecuteAsync("delete from DeviceUpgrade where DeviceUpgradeId = 98"));
                phone.Restart();
                Assert.Equal(new DateTime(2999, 1, 1), phone.Setting().Purchase_AdFree_EndDate);
            }
        }

        [Fact]
        public void Upgrade80ImportsOldCardList()
        {
            using (var phone = TestPhone.Start(beforeStart: p =>
            {
                Directory.CreateDirectory(Path.Combine(p.DataFolder, "data"));
                File.WriteAllText(Path.Combine(p.DataFolder, "data", "giftcardlist.json"),
                    "[{\"GiftCardTypeId\":100,\"CardNumber\":\"6280111\"},{\"GiftCardTypeId\":1,\"CardName\":\"Old\"}]");
            }))
            {
                var cards = phone.Cards();
                Assert.Equal(2, cards.Count);
                Assert.Equal(100, cards.Single(c => c.CardNumber == "6280111").fk_GiftCardTypeId);
                Assert.False(Directory.Exists(Path.Combine(phone.DataFolder, "data")));
            }
        }

        [Fact]
        public void J17_SettingsShowSavedLanguage_CouponsTurnOnAdFreeAndTestMode()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu Settings", "pick pkLanguage German", "type Editor goodday", "tap icontick.png");
                phone.WaitFor(() => phone.Setting().Purchase_AdFree, "ad free");
                Assert.True(AdvertController.IsAdFree());

                phone.Run("menu Settings");
                var language = (System.Globalization.CultureInfo)((Picker)phone.Screen.Find("pkLanguage")).SelectedItem;
                Assert.Equal("de", language.Name);
                phone.Run("type Editor test", "tap icontick.png");
                phone.Restart();
                Assert.True(App.IsTestMode);
                phone.Run("menu Test");
                Assert.NotNull(phone.Page<TestPage>());
            }
        }
    }
}
