/*
 * Speaks text through one Android TextToSpeech engine, created on the first call. The engine's
 * init callback marks it ready and speaks the pending text.
 */
using Android.Speech.Tts;
using velrelor.lib.mob.Model;
using Xamarin.Forms;

[assembly: Dependency(typeof(giftcardbal.Droid.Render.TextToSpeechDroid))]
namespace giftcardbal.Droid.Render
{
    /// <summary>
    /// Android's text to speech: one engine, which speaks once it has reported that it is ready.
    /// </summary>
    public class TextToSpeechDroid : Java.Lang.Object, ITextToSpeech, TextToSpeech.IOnInitListener
    {
        private TextToSpeech speaker;
        private string toSpeak;
        private bool ready;

        public void Speak(string text)
        {
            // The text is kept so OnInit can speak it. A call made before the engine is ready only
            // replaces it, so the latest text is the one spoken.
            toSpeak = text;
            if (speaker == null)
            {
                speaker = new TextToSpeech(Android.App.Application.Context, this);
            }
            else if (ready)
            {
                // Flush drops anything still being spoken.
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        public void OnInit(OperationResult status)
        {
            if (status == OperationResult.Success)
            {
                ready = true;
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }
    }
}
