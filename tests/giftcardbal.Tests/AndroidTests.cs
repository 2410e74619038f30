using System.Collections.Generic;
using System.IO;
using giftcardbal.PageView;
using lori.lib.mob.Model;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    /// <summary>
    /// The app's Android side as the shared app calls it.
    /// </summary>
    public class AndroidTests
    {
        [Fact]
        public void ToastVersionAndEmailWithPrivateFileCopiedToDownloads()
        {
            using (var phone = TestPhone.OnCardList())
            {
                App.MobileApp.LongAlert("hello");
                phone.WaitForOutput("TOAST: hello");
                Assert.Equal("1.3.0", App.MobileApp.GetVersion());
                Assert.Equal(130, App.MobileApp.GetBuild());

                // The attachment marked true is expected as a copy in storage/Download of the data
                // folder, and the intent streams that copy. The photo marked false is streamed
                // from its own path.
                var backup = Path.Combine(phone.DataFolder, "bk.dat");
                File.WriteAllText(backup, "backup");
                var photo = JobTests.MakePhoto(phone.DataFolder);
                App.MobileApp.SendEmail("me@example.com", "Subject", "Body", new List<EmailAttachment>
                {
                    new EmailAttachment(backup, "text/plain", true),
                    new EmailAttachment(photo, "image/jpeg", false)
                });
                phone.WaitForOutput("INTENT");
                var copy = Path.Combine(phone.DataFolder, "storage", "Download", "bk.dat");
                Assert.True(File.Exists(copy));
                Assert.Contains("android.intent.action.SEND_MULTIPLE type=message/rfc822 EMAIL=[me@example.com] SUBJECT=\"Subject\" TEXT=\"Body\" STREAM=[file://" + copy + ", file://" + photo + "]", phone.Output);
            }
        }

        [Fact]
        public void TextToSpeechSpeaksOnceItsEngineIsReady()
        {
            using (var phone = TestPhone.OnCardList())
            {
                var speech = new giftcardbal.Droid.Render.TextToSpeechDroid();
                speech.Speak("1 2 3");
                // Nothing is spoken straight away: the first text waits until the engine is ready,
                // and a later call is spoken too.
                Assert.DoesNotContain("SPEAK", phone.Output);
                phone.WaitForOutput("SPEAK: 1 2 3");
                speech.Speak("4 5 6");
                phone.WaitForOutput("SPEAK: 4 5 6");
            }
        }

        [Fact]
        public void ClipboardPasteTypesIntoFocusedField()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu Add card");
                phone.CloseHelp(AppSettingKey.AppHelpGiftCardSearchPageEverDisplayed);
                // The search entry is focused first because the paste goes to the focused field.
                phone.Run("tap etSearch");
                App.MobileApp.ClipBoardPaste("coffee", "CardNumber");
                phone.WaitFor(() => ((Entry)phone.Screen.Find("etSearch")).Text == "coffee", "the pasted text");
            }
        }
    }
}
