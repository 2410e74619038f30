/*
 * Tests model and control code directly. It checks GiftCardQuery's page checks and balance
 * extraction, the decrypted display members and Clone of the card models, and the pixel output of
 * ImageCropView for rotation and zoom. SamplePage plays the web view's renderer, answering each
 * script by the selector it contains.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using giftcardbal.Control;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.ViewModel;
using SkiaSharp;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A page that answers the scripts reading an element's text.
        /// </summary>
        private class SamplePage : IFormsWebViewRenderer
        {
            public Task<string> InjectJavascriptAsync(string js)
            {
                // Scripts for #balance get a price with a currency prefix and thousands separator,
                // scripts for #expiry get a date padded with spaces, and anything else gets null.
                return Task.FromResult(js.Contains("#balance") ? "NT$1,234.50" : js.Contains("#expiry") ? " 2027-01 " : null);
            }

            public Task<byte[]> ScreenshotAsync(string arg)
            {
                return Task.FromResult<byte[]>(null);
            }
        }

        /// <summary>
        /// A completed URL that is the login address with extra query text still counts as the
        /// login page. Extraction fails until a renderer answers and the balance page is showing.
        /// </summary>
        [Fact]
        public void GiftCardQuery_RecognisesPages_ExtractsBalance()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var card = CardTests.SaveCard(phone, 100, null, "628");
                card.GiftCardType = GiftCardTypeController.GiftCardTypeList.First(t => t.GiftCardTypeId == 100);
                // The query setting is built in memory with just the two addresses and two
                // selectors these checks read.
                var query = new GiftCardQuery { QuerySetting = new GiftCardTypeQuery { WebPageLoginUrl = "https://b.example/login", WebPageBalanceUrl = "https://b.example/balance", JsCardBalanceSelector = "#balance", JsCardExpirySelector = "#expiry" } };
                var vm = new GiftCardQueryViewModel(card) { WebView = new FormsWebView(), UrlCompleted = "https://b.example/login?step=1" };
                Assert.True(query.LoginPageCheck(vm));
                Assert.False(query.BalancePageCheck(vm));
                // Without a renderer nothing can be read, so extraction reports false.
                Assert.False(phone.Await(query.BalancePageExtract(vm)));

                vm.WebView.Renderer = new SamplePage();
                vm.UrlCompleted = "https://b.example/balance";
                Assert.True(query.BalancePageCheck(vm));
                Assert.True(phone.Await(query.BalancePageExtract(vm)));
                // NT$1,234.50 is parsed to 1234.5 and saved to the card, so the test polls the
                // database.
                phone.WaitFor(() => phone.Cards().Single().Balance == 1234.5, "the saved balance");
                // The expiry is stored with its padding trimmed.
                Assert.Equal("2027-01", phone.Cards().Single().ExpiryDate);
                Assert.False(phone.Await(query.LoginPageFill(vm)));
            }
        }

        /// <summary>
        /// Display members decrypt with the app data key. Clone gives a separate card whose fields
        /// match, but whose id can be changed without touching the original.
        /// </summary>
        [Fact]
        public void DisplayMembersDecrypt_CloneCopiesCard()
        {
            var type = new GiftCardType { BalancePhoneNumber = velrelor.lib.mob.Controller.EncryptionController.Encrypt("1-800", AppController.app_datakey) };
            Assert.Equal("1-800", type.BalancePhoneNumberDisplay);
            var card = new GiftCard { GiftCardId = 4, CardNumber = "62801234", fk_GiftCardImageId_PhotoFront = 7 };
            var copy = (GiftCard)card.Clone();
            copy.GiftCardId = 0;
            Assert.Equal(4, card.GiftCardId);
            Assert.Equal("62801234", copy.CardNumber);
            Assert.Equal(7, copy.fk_GiftCardImageId_PhotoFront);
            // The display number groups the digits: 62801234 shows as 6280 1234.
            Assert.Equal("6280 1234", card.CardNumberDisplay);
        }

        /// <summary>
        /// The photo is 400 by 200 with its left half black, and a 90 degree turn makes it 200 by
        /// 400. The test passes only if the black half ends up on top, which is where a clockwise
        /// turn puts it.
        /// </summary>
        [Fact]
        public void ImageCropView_RotatesAndZoomsTheCrop()
        {
            using (var phone = TestPhone.Start())
            {
                byte[] jpeg;
                using (var bitmap = new SKBitmap(400, 200))
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);
                    canvas.DrawRect(0, 0, 200, 200, new SKPaint { Color = SKColors.Black });
                    jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 100).ToArray();
                }
                var crop = new ImageCropView { WidthRequest = 300, HeightRequest = 300, Source = ImageSource.FromStream(() => new MemoryStream(jpeg)) };
                crop.ImageRotation = 90;
                using (var whole = SKBitmap.Decode(phone.Await(crop.GetImageAsJpegAsync(90))))
                {
                    Assert.Equal(200, whole.Width);
                    Assert.Equal(400, whole.Height);
                    // The thresholds allow for JPEG noise while still telling black from white.
                    Assert.True(whole.GetPixel(100, 50).Red < 40);
                    Assert.True(whole.GetPixel(100, 350).Red > 215);
                }
                // At zoom 2 the output is half the turned height, 200 by 200; with the offset at
                // its furthest, the window sits over the white half.
                crop.ManualZoom = 2;
                crop.ManualOffsetY = crop.MoveMaxLengthY;
                using (var zoomed = SKBitmap.Decode(phone.Await(crop.GetImageAsJpegAsync(90))))
                {
                    Assert.Equal(200, zoomed.Width);
                    Assert.Equal(200, zoomed.Height);
                    Assert.True(zoomed.GetPixel(100, 100).Red > 215);
                }
            }
        }
    }
}
