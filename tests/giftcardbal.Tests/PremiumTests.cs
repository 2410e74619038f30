/*
 * Exercises the paid features through TestPhone: each test starts a fresh phone on the card list,
 * drives the UI with text commands, and then checks device settings, raw database rows, backup
 * files, pages or printed toasts. Coins pay for each feature. GiveCoins writes the coin count into
 * the shared in-memory AppController.DeviceSetting and saves it to the database, so a test can
 * switch a feature on without going through the store. Because a phone keeps its data folder
 * across Restart, encrypted cards and backup files can be checked after the app starts again.
 */
using System.IO;
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.PageView;
using Plugin.InAppBilling;
using Xunit;

namespace giftcardbal.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// The test's own coins, as a purchase would have left them.
        /// </summary>
        private static void GiveCoins(TestPhone phone, int coins)
        {
            // Sets the static setting object the running app reads, so switching a feature right
            // after this sees the coins.
            AppController.DeviceSetting.Purchase_GCB_Coin = coins;
            // Saving as well keeps the stored row equal to the in-memory one, which Setting()
            // reads back through the database.
            phone.Await(phone.Db.DeviceSetting_Save(AppController.DeviceSetting));
        }

        [Fact]
        public void StoreGivesNothingUnpaid_CoinsRedeemFeature()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Tapping the store check before the billing plugin holds any purchase must leave
                // the balance at zero.
                phone.Run("menu Premium", "tap btnBuyCheck");
                Assert.Equal(0, phone.Setting().Purchase_GCB_Coin);

                // Records one purchased item in the billing plugin; the next check is expected to
                // credit 100 coins for it.
                InAppBillingImplementation.AddPurchase(new InAppBillingPurchase { Id = "1", ProductId = "", PurchaseToken = "token", State = PurchaseState.Purchased });
                phone.Run("tap btnBuyCheck");
                phone.WaitFor(() => phone.Setting().Purchase_GCB_Coin == 100, "the coins of the purchase");

                // Ad free takes all 100 coins, so the balance falls to 0 and the backup switch
                // below must fail with a toast and stay off.
                phone.Run("switch swAdFree on", "answer yes");
                phone.WaitFor(() => phone.Setting().Purchase_AdFree, "ad free");
                Assert.Equal(0, phone.Setting().Purchase_GCB_Coin);
                phone.Run("switch swBackup on", "answer yes");
                phone.WaitForOutput("TOAST: Not enough coins");
                Assert.False(phone.Setting().Purchase_Backup);
            }
        }

        [Fact]
        public void EncryptionStoresCardsEncrypted_PasscodeUnlocksNextStart()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 1, "Mine", "6280 1234");
                GiveCoins(phone, 100);
                // Tab 1 of the premium page holds the passcode fields that appear once encryption
                // is bought.
                phone.Run("menu Premium", "switch swEncryption on", "answer yes", "tab 1");
                phone.Run("type etPasscode 2468", "type etPasscodeConfirm 2468", "tap btnPasscodeSave", "answer yes");
                phone.WaitFor(() => phone.Setting().Purchase_Encryption_Initialized, "the encryption");
                // Reads the column directly, without the controller, so the stored value must
                // differ from the plain number while the controller's list still returns it
                // decrypted.
                var stored = phone.Await(phone.Db.database.QueryScalarsAsync<string>("select CardNumber from GiftCard")).Single();
                Assert.NotEqual("6280 1234", stored);
                Assert.Equal("6280 1234", phone.Await(GiftCardController.GiftCard_GetList(false)).Single().CardNumber);

                // After a restart the app waits for the passcode before the master page exists; an
                // empty entry and a wrong entry each get their own toast.
                phone.Restart();
                Assert.Null(phone.Page<AppMasterPage>());
                phone.Run("tap btnPasscode");
                phone.WaitForOutput("TOAST: Enter your passcode");
                phone.Run("type etPasscode 1111", "tap btnPasscode");
                phone.WaitForOutput("TOAST: Wrong passcode");
                phone.Run("type etPasscode 2468", "tap btnPasscode");
                phone.WaitFor(() => phone.Page<AppMasterPage>() != null, "the unlocked app");
                // The count check keeps Single from throwing, so a wrong number of cards fails as
                // a plain mismatch against null.
                Assert.Equal("6280 1234", phone.Cards().Count == 1 ? phone.Await(GiftCardController.GiftCard_GetList(false)).Single().CardNumber : null);
            }
        }

        [Fact]
        public void BackupThenRestoreAppendsOrReplaces()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 1, "Mine", "111");
                GiveCoins(phone, 100);
                phone.Run("menu Premium", "switch swBackup on", "answer yes", "tab 1", "tap btnBackup", "answer yes");
                // Exactly one file in the bk folder marks a finished backup; its text must not
                // contain the card number.
                phone.WaitFor(() => Directory.GetFiles(Path.Combine(phone.DataFolder, "bk")).Length == 1, "the backup file");
                Assert.DoesNotContain("111", File.ReadAllText(Directory.GetFiles(Path.Combine(phone.DataFolder, "bk"))[0]));

                phone.Run("tab 0", "tab 1", "pick pkRestore 0", "tap btnRestore", "answer yes");
                phone.WaitFor(() => phone.Cards().Count == 2, "the appended card");
                // Appending keeps the existing card and adds the restored copy, which carries "
                // [BK] " as its description.
                Assert.Contains(phone.Cards(), c => c.Description == " [BK] ");

                // With append off the restore replaces all cards, leaving one card without the
                // marker description.
                phone.Run("switch swRestoreAppend off", "tap btnRestore", "answer yes");
                phone.WaitFor(() => phone.Cards().Count == 1 && phone.Cards()[0].Description == null, "the replaced cards");

                // A backup file with unreadable content must end in an Error toast and leave the
                // single card untouched.
                File.WriteAllText(Path.Combine(phone.DataFolder, "bk", "gcb-card-damaged.dat"), "damaged");
                phone.Run("tab 0", "tab 1", "pick pkRestore gcb-card-damaged.dat", "tap btnRestore", "answer yes");
                phone.WaitForOutput("TOAST: Error");
                Assert.Single(phone.Cards());
            }
        }

        [Fact]
        public void RestoreOnAnotherPhone_KeepsEachPhotoOnItsSide()
        {
            // Kept outside the first using block so the second phone can copy the file in.
            string backup;
            using (var phone = TestPhone.OnCardList())
            {
                // Back is saved before front, the reverse of the card's front/back order, and the
                // one-byte blobs (1 back, 2 front) show after restore which image each key points
                // to.
                var back = new Model.GiftCardImage { ImageBlob = new byte[] { 1 } };
                phone.Await(GiftCardController.GiftCardImage_Save(back));
                var front = new Model.GiftCardImage { ImageBlob = new byte[] { 2 } };
                phone.Await(GiftCardController.GiftCardImage_Save(front));
                var card = new Model.GiftCard { fk_GiftCardTypeId = 1, fk_GiftCardImageId_PhotoFront = front.GiftCardImageId, fk_GiftCardImageId_PhotoBack = back.GiftCardImageId };
                phone.Await(GiftCardController.GiftCard_Save(card, true));
                GiveCoins(phone, 100);
                phone.Run("menu Premium", "switch swBackup on", "answer yes", "tab 1", "tap btnBackup", "answer yes");
                phone.WaitFor(() => Directory.GetFiles(Path.Combine(phone.DataFolder, "bk")).Length == 1, "the backup file");
                backup = Directory.GetFiles(Path.Combine(phone.DataFolder, "bk"))[0];
            }
            using (var phone = TestPhone.OnCardList())
            {
                // The second phone has its own empty data folder, so the bk folder is created and
                // the backup copied in before the picker lists it.
                Directory.CreateDirectory(Path.Combine(phone.DataFolder, "bk"));
                File.Copy(backup, Path.Combine(phone.DataFolder, "bk", Path.GetFileName(backup)));
                GiveCoins(phone, 100);
                phone.Run("menu Premium", "switch swBackup on", "answer yes", "tab 1", "pick pkRestore 0", "tap btnRestore", "answer yes");
                phone.WaitFor(() => phone.Cards().Count == 1, "the restored card");
                var card = phone.Cards().Single();
                Assert.Equal(new byte[] { 2 }, phone.Await(GiftCardController.GiftCardImage_Get(card.fk_GiftCardImageId_PhotoFront)).ImageBlob);
                Assert.Equal(new byte[] { 1 }, phone.Await(GiftCardController.GiftCardImage_Get(card.fk_GiftCardImageId_PhotoBack)).ImageBlob);
            }
        }

        [Fact]
        public void EncryptionFailure_RollsBackAndSays_RestoreWithoutBackupKeepsCards()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // The card points at image 99, which this test never saves; the encryption run is
                // expected to fail on this card.
                var card = new Model.GiftCard { fk_GiftCardTypeId = 1, CardNumber = "6280 1234", fk_GiftCardImageId_PhotoFront = 99 };
                phone.Await(GiftCardController.GiftCard_Save(card, true));
                GiveCoins(phone, 100);
                phone.Run("menu Premium", "switch swEncryption on", "answer yes", "tab 1");
                phone.Run("type etPasscode 2468", "type etPasscodeConfirm 2468", "tap btnPasscodeSave", "answer yes");
                phone.WaitForOutput("TOAST: Error");
                // After the failure the passcode hash stays unset and the raw column still holds
                // the plain number.
                Assert.Null(AppController.DeviceSetting.Purchase_Encryption_PasscodeHash);
                Assert.Equal("6280 1234", phone.Await(phone.Db.database.QueryScalarsAsync<string>("select CardNumber from GiftCard")).Single());

                // Restoring a database file name that this phone never wrote returns false and
                // keeps the existing card.
                Assert.False(phone.Await(FileController.DbFile_Restore("gcb-sqlite-none.db3")));
                Assert.Single(phone.Cards());
            }
        }
    }
}
