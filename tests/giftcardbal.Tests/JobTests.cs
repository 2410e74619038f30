/*
 * Drives whole user journeys through the app on a scripted test phone. Each test starts from the
 * card list and checks the result in the database, the drawn screen, the phone's output log or the
 * notification table. Tests build state with CardTests.SaveCard and OpenCard, send text commands
 * through Run, and then poll with WaitFor or WaitForOutput, because saves and page changes finish
 * asynchronously. MakePhoto is called before any tap that picks a photo.
 */
using System;
using System.IO;
using System.Linq;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using Plugin.LocalNotifications;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    public class JobTests
    {
        /// <summary>
        /// A picture for the phone's camera: white with a black square in the top left quarter.
        /// </summary>
        public static string MakePhoto(string folder, int width = 400, int height = 300, string text = null)
        {
            // The file name is fixed, so each call overwrites the previous photo in the same
            // folder.
            var path = Path.Combine(folder, "photo.jpg");
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                if (text == null)
                {
                    // DrawRect takes a width and height, not a corner, so with the default 400 by
                    // 300 the black block covers the 200 by 150 pixels at the top left.
                    canvas.DrawRect(0, 0, width / 2, height / 2, new SKPaint { Color = SKColors.Black });
                }
                else
                {
                    // With text, the characters are drawn in a monospaced family at 48 points,
                    // starting 20 pixels in, with the baseline at half the height.
                    var paint = new SKPaint { Color = SKColors.Black, TextSize = 48, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("DejaVu Sans Mono") };
                    canvas.DrawText(text, 20, height / 2, paint);
                }
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 95))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            // The path is also put in the GCB_PHOTO environment variable of the test process; the
            // picker taps that follow a call never pass the path themselves.
            Environment.SetEnvironmentVariable("GCB_PHOTO", path);
            return path;
        }

        /// <summary>
        /// Picks a photo for the front of a saved card and checks the stored thumbnail size. It
        /// then checks that moving the crop is held at zero until the picture is zoomed, and that
        /// the saved crop is narrower than the photo.
        /// </summary>
        [Fact]
        public void PickedPhotoSavedWithThumbnail_MovesClamped()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 1, "Mine");
                CardTests.OpenCard(phone, 0);
                MakePhoto(phone.DataFolder);
                phone.Run("tap imageFront");
                phone.CloseHelp();
                phone.Run("tap btnFolder");
                // The photo is saved in the background, so the test polls until the card points at
                // a stored image row.
                phone.WaitFor(() => phone.Cards().Single().fk_GiftCardImageId_PhotoFront > 0, "the front photo");
                var image = phone.Await(phone.Db.GiftCardImage_Get(phone.Cards().Single().fk_GiftCardImageId_PhotoFront));
                using (var thumbnail = SKBitmap.Decode(image.ThumbnailBlob))
                {
                    // From the 400 by 300 photo the thumbnail is 150 wide and keeps the aspect
                    // ratio: 300 × 150 / 400 = 112.5, stored as 112.
                    Assert.Equal(150, thumbnail.Width);
                    Assert.Equal(112, thumbnail.Height);
                }

                var crop = (Control.ImageCropView)phone.Screen.Find("imgCrop");
                // Unzoomed, the picture fills the crop, so moving up leaves the offset at 0.
                phone.Run("tap btnUp");
                Assert.Equal(0, crop.ManualOffsetY);
                // After one zoom step there is room to move, and two up taps give an offset of 20.
                phone.Run("tap btnZoomIn", "tap btnUp", "tap btnUp");
                Assert.Equal(20, crop.ManualOffsetY);
                phone.Run("tap icontick.png");
                phone.WaitForOutput("TOAST: Saved");
                image = phone.Await(phone.Db.GiftCardImage_Get(phone.Cards().Single().fk_GiftCardImageId_PhotoFront));
                using (var saved = SKBitmap.Decode(image.ImageBlob))
                {
                    // The saved image is the zoomed crop, 266 pixels wide against the photo's 400.
                    Assert.Equal(266, saved.Width);
                }
            }
        }

        /// <summary>
        /// Recognises a card number written in a photo and saves it with the spaces taken out.
        /// </summary>
        [Fact]
        public void TextRecognisedFromPhoto_NumberSaved()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 1, "Mine");
                CardTests.OpenCard(phone, 0);
                // A wide strip of 900 by 200 leaves room for the three groups of digits at 48
                // points.
                MakePhoto(phone.DataFolder, 900, 200, "6280 4455 1234");
                phone.Run("tap imageFront");
                phone.CloseHelp();
                phone.Run("tap btnFolder");
                phone.WaitFor(() => phone.Cards().Single().fk_GiftCardImageId_PhotoFront > 0, "the photo");
                phone.Run("tap btnRecognition", "tap iconplay.png");
                // The recognised text is listed in rows; once row 0 is drawn, recognition has
                // finished.
                phone.WaitFor(() => phone.Screen.Draw().Contains("row 0"), "the recognised text");
                // Switch[1] is turned on before saving; that is what brings the recognised row
                // into the card.
                phone.Run("switch Switch[1] on", "tap icontick.png");
                // The three groups typed as 6280 4455 1234 are stored joined, as 628044551234.
                phone.WaitFor(() => phone.Cards().Single().CardNumber == "628044551234", "the recognised number");
            }
        }

        /// <summary>
        /// For a card of type 100, the phone button dials the type's hotline. The SMS page fills
        /// the type's template with the two typed values, sends it, and keeps the text on the card.
        /// </summary>
        [Fact]
        public void SmsComposedFromTemplate_HotlineDialled()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 100, null, "6280001234565678");
                CardTests.OpenCard(phone, 0);
                phone.Run("tap btnBalancePhone");
                phone.WaitForOutput("DIAL 1-800-555-0100");

                // The answer command picks the Balance by SMS choice that the button raises.
                phone.Run("tap btnBalanceSms", "answer Balance by SMS");
                phone.WaitFor(() => phone.Popup<PopupQuerySmsPage>() != null, "the SMS page");
                // Entry[1] and Entry[2] get the two values, and the sent text shows them in that
                // order after the template's fixed word.
                phone.Run("type Entry[1] 5678", "type Entry[2] 9999", "tap btnSendSMS");
                phone.WaitForOutput("SMS to 555010: BAL 5678 9999");
                // The composed text is also saved on the card, so the test polls until that save
                // has finished.
                phone.WaitFor(() => phone.Cards().Single().UserQuerySmsText == "BAL 5678 9999", "the saved SMS text");
            }
        }

        /// <summary>
        /// On a card of type 1, the phone number and balance address typed into the card's own
        /// balance tab are what the phone and online buttons use.
        /// </summary>
        [Fact]
        public void OtherCardOwnBalancePageAndPhoneFromBalanceTab()
        {
            using (var phone = TestPhone.OnCardList())
            {
                CardTests.SaveCard(phone, 1, "Mine", "111");
                CardTests.OpenCard(phone, 0);
                // The values are typed on tab 2 and saved with the tick from tab 0.
                phone.Run("tab 2", "type etUserCardBalanceOnlineUrl http://127.0.0.1:9/mine", "type etUserCardBalancePhone 555 0199", "tab 0", "tap icontick.png");
                phone.Run("tap btnBalancePhone");
                // The dialled number is the typed one, with its space kept.
                phone.WaitForOutput("DIAL 555 0199");
                phone.Run("tap btnBalanceOnline");
                phone.WaitForOutput("WEB: Internet http://127.0.0.1:9/mine");
            }
        }

        /// <summary>
        /// Turning on the reminder on the card's edit tab schedules notifications under ids derived
        /// from the card id; turning it off cancels them.
        /// </summary>
        [Fact]
        public void CardReminderScheduledFromEditTab()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Id 100 belongs to the reminders the app schedules at start. Waiting for it first
                // lets that scheduling finish before the card's own ids are checked.
                phone.WaitFor(() => LocalNotificationsImplementation.Scheduled.ContainsKey(100), "the general reminders");
                var card = CardTests.SaveCard(phone, 1, "Mine");
                CardTests.OpenCard(phone, 0);
                phone.Run("tab 1", "switch Switch on", "date DatePicker 2030-01-01", "type Entry[6] 2", "tap icontick.png");
                // Card reminders use the card id times ten plus five and the three ids after it,
                // so card 1 gets 15 to 18; the test waits for the last one, id + 3.
                var id = card.GiftCardId * 10 + 5;
                phone.WaitFor(() => LocalNotificationsImplementation.Scheduled.ContainsKey(id + 3), "the reminders");
                // The first reminder falls on the chosen expiry date itself.
                Assert.Equal(new DateTime(2030, 1, 1), LocalNotificationsImplementation.Scheduled[id].NotifyTime);
                // After 2 is typed into Entry[6], the second reminder comes 14 days from today;
                // only the date part is compared.
                Assert.Equal(DateTime.Today.AddDays(14), LocalNotificationsImplementation.Scheduled[id + 1].NotifyTime.Date);

                // Only id, the first of the four, is checked for cancellation.
                phone.Run("switch Switch off", "tap icontick.png");
                phone.WaitFor(() => !LocalNotificationsImplementation.Scheduled.ContainsKey(id), "the cancelled reminder");
            }
        }

        /// <summary>
        /// App links open either the card editor for a card id or the search page for a card type.
        /// </summary>
        [Fact]
        public void AppLinksOpenAddAndEdit()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var card = CardTests.SaveCard(phone, 1, "Linked");
                // An add link whose id is not a number is run first; the test only checks that the
                // links after it still work.
                phone.Run("link https://cardlink.example/link/add?id=abc");
                // The edit link carries the card id, and the extra ref parameter does not stop the
                // card from being found.
                phone.Run("link https://cardlink.example/link/edit?id=" + card.GiftCardId + "&ref=share");
                phone.WaitFor(() => phone.Page<GiftCardDetailPage>() != null, "the linked card");
                Assert.Equal("Linked", App.CurrentCard.CardName);
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.Has_VisitedAppGiftCardCustomise);

                // A numeric add link names a card type, and the search page opens with that type's
                // name in the search box.
                phone.Run("link https://cardlink.example/link/add?id=102");
                phone.WaitFor(() => phone.Page<GiftCardSearchPage>() != null, "the search page");
                phone.CloseHelp(lori.lib.mob.Model.AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                phone.WaitFor(() => ((Entry)phone.Screen.Find("etSearch")).Text == "Grocery Mart", "the linked card type");
            }
        }

        /// <summary>
        /// Submitting a new card by email sends the message and both picked photos in one
        /// multiple-file share.
        /// </summary>
        [Fact]
        public void SubmitCardSendsBothPhotos()
        {
            using (var phone = TestPhone.OnCardList())
            {
                MakePhoto(phone.DataFolder);
                // Both image slots pick the same photo written by MakePhoto.
                phone.Run("menu Submit card", "tap imageFront", "answer Choose photo", "tap imageBack", "answer Choose photo");
                phone.Run("type etMessage New card", "tap btnEmail");
                phone.WaitForOutput("INTENT");
                var intent = phone.Output.Substring(phone.Output.IndexOf("INTENT"));
                Assert.Contains("SEND_MULTIPLE", intent);
                Assert.Contains("New card", intent);
                // Splitting on the file prefix gives one more part than there are matches, so a
                // length of 3 means two attached files.
                Assert.Equal(2, intent.Split("file://").Length - 1);
            }
        }

        /// <summary>
        /// The chosen language is applied at once to the shell and menu, and is still in force
        /// after a restart.
        /// </summary>
        [Fact]
        public void ChosenLanguageReachesTheScreen_AfterRestartToo()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.OpenSettings();
                phone.Run("pick pkLanguage German", "tap icontick.png");
                phone.WaitFor(() => phone.Screen.Draw().Contains("[Mehr]"), "the rebuilt shell in German");
                phone.Run("menu");
                phone.WaitFor(() => phone.Screen.Draw().Contains("row 0: menubarcardlist.png | Meine Karten"), "the German menu");
                // After Restart, seeing the German settings title shows the choice was stored, not
                // only held in memory.
                phone.Restart();
                phone.Run("menu 3");
                phone.WaitFor(() => phone.Screen.Draw().Contains("== SettingPage \"Einstellungen\""), "the German settings page");
            }
        }

        /// <summary>
        /// Help first loads the online page for the current language and then, on request, the
        /// bundled HTML file.
        /// </summary>
        [Fact]
        public void HelpLoadsOnlinePage_LocalPageOnRequest()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("tap btnInfo");
                phone.WaitForOutput("WEB: Internet http://127.0.0.1:9/en/help/AppHelp?mode=help");
                phone.Run("tap btnLocal");
                phone.WaitForOutput("WEB: LocalFile Help/help/AppHelp_en.html");
                // Loading the same bundled file directly confirms it can be read and holds the
                // guide text.
                Assert.Contains("User guide", phone.Await(App.MobileApp.LocalHtml_Load("Help/help/AppHelp_en.html")));
            }
        }

        /// <summary>
        /// Share, Rate and the two footer links each report their action on the output log.
        /// </summary>
        [Fact]
        public void ShareRateAndFooterLinks()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("tap btnShare");
                phone.WaitForOutput("SHARE Gift Card Balance");
                // Rate is called on the list page directly and opens a mail address.
                SocialController.Rate(phone.Page<GiftCardListPage>());
                phone.WaitForOutput("OPEN mailto:");
                phone.Run("tap https://giftcard-site.example", "tap lbPrivacy");
                // The newline makes this match only the bare site address, not the privacy address
                // that begins with the same text.
                phone.WaitForOutput("OPEN http://127.0.0.1:9\n");
                phone.WaitForOutput("OPEN http://127.0.0.1:9/privacy");
            }
        }

        /// <summary>
        /// The test page sets up two demo cards for a region; Setup Video then switches to demo
        /// mode and leaves the loading page showing.
        /// </summary>
        [Fact]
        public void TestPageSetsUpDemoCards_VideoStaysLoading()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // IsTestMode is turned on before the menu is opened and the Test entry is used.
                App.IsTestMode = true;
                phone.Run("menu", "tap Gift Card Balance");
                phone.Run("menu Test", "pick pkRegion United States", "tap Setup Demo");
                phone.WaitFor(() => phone.Cards().Count == 2, "the demo cards");
                Assert.All(phone.Cards(), c => Assert.Equal("Demo card", c.Description));
                phone.Run("tap Setup Video");
                phone.WaitFor(() => App.IsDemoMode && phone.Page<LoadingPage>() != null, "the loading page in demo mode");
                // Demo mode also counts as ad free.
                Assert.True(AdvertController.IsAdFree());
            }
        }

        /// <summary>
        /// The list shows a banner until ad free is bought, and every third card opening shows one
        /// interstitial.
        /// </summary>
        [Fact]
        public void BannerHiddenWhenAdFree_InterstitialEveryThirdCardView()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var banner = (Image)phone.Page<GiftCardListPage>().FindByName("imgBanner");
                // The banner's parent is the view that gets hidden, so visibility is read from it.
                Assert.True(((View)banner.Parent).IsVisible);
                Assert.NotNull(banner.Source);
                CardTests.SaveCard(phone, 1, "Mine");
                // Split gives one more part than there are matches, so comparing lengths counts
                // new interstitials without parsing the log.
                var before = phone.Output.Split("AD: interstitial opened").Length;
                for (var i = 0; i < 3; i++)
                {
                    CardTests.OpenCard(phone, 0);
                }
                // Three openings must raise the count by exactly one.
                phone.WaitFor(() => phone.Output.Split("AD: interstitial opened").Length == before + 1, "the interstitial");
                phone.Run("back");

                // The flag is set directly, and going back to the list through the menu is enough
                // for the page to hide its banner.
                AppController.DeviceSetting.Purchase_AdFree = true;
                phone.Run("menu 0");
                phone.WaitFor(() => !((View)((Image)phone.Page<GiftCardListPage>().FindByName("imgBanner")).Parent).IsVisible, "the hidden banner");
            }
        }
    }
}
