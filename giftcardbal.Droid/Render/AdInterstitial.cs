using Android.Gms.Ads;
using giftcardbal.Controller;
using lori.lib.mob.Model;
using Xamarin.Forms;

[assembly: Dependency(typeof(giftcardbal.Droid.Render.AdInterstitial))]
namespace giftcardbal.Droid.Render
{
    /// <summary>
    /// The AdMob interstitial; it loads the next ad again after one is closed.
    /// </summary>
    public class AdInterstitial : IAdInterstitial
    {
        private readonly InterstitialAd interstitialAd;

        public AdInterstitial()
        {
            interstitialAd = new InterstitialAd(Android.App.Application.Context) { AdUnitId = AppController.app_adidinterstitial };
            interstitialAd.AdListener = new AdListenerInterstitial(this);
        }

        public void LoadAd()
        {
            interstitialAd.LoadAd(new AdRequest.Builder().Build());
        }

        public bool ShowAd()
        {
            if (!interstitialAd.IsLoaded)
            {
                LoadAd();
                return false;
            }
            interstitialAd.Show();
            return true;
        }
    }

    public static class AdManager
    {
        /// <summary>
        /// Loads the interstitial early so the first one can show at once.
        /// </summary>
        public static void PrepareWarmup()
        {
            DependencyService.Get<IAdInterstitial>().LoadAd();
        }
    }
}
