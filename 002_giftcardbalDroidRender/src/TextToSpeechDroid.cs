using Android.Speech.Tts;
using velrelor.lib.mob.Model;
using Xamarin.Forms;

[assembly: Dependency(typeof(giftcardbal.Droid.Render.TextToSpeechDroid))]
namespace giftcardbal.Droid.Render
{
    /// <summary>
    /// Android's text to speech.
    /// </summary>
    public class TextToSpeechDroid : ITextToSpeech
    {
        public void Speak(string text)
        {
            new TextToSpeech(Android.App.Application.Context, null).Speak(text, QueueMode.Flush, null, null);
        }
    }
}
