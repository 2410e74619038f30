/*
 * Listens for an interstitial ad's events: when the ad is closed it asks the wrapped interstitial
 * to load the next one, and it logs when loading finishes.
 */
namespace giftcardbal.Droid.Render
{
    using System;
    using Android.Gms.Ads;
    using giftcardbal.Controller;
    using lori.lib.mob.Controller;
    public class AdListenerInterstitial : AdListener
    {
        /// <summary>
        /// The ad this listener reloads; it is set once by the constructor.
        /// </summary>
        AdInterstitial interstitial { get; set; }
        public AdListenerInterstitial(AdInterstitial ad)
        {
            interstitial = ad;
        }

        public override void OnAdClosed()
        {
            base.OnAdClosed();
            // A failed reload is only logged, so an exception never leaves the Android callback.
            try
            {
                interstitial.LoadAd();
            }
            catch (Exception e)
            {
                DebugController.Log("Admob OnAdClosed:" + e.Message);
            }
        }

        public override void OnAdLoaded()
        {
            DebugController.Log("InterstitialAd finished loading!");
            base.OnAdLoaded();
        }
    }
}
