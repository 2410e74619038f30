/*
 * Decides whether ads appear and renders them. IsAdFree accepts any one of three conditions: a
 * stored ad-free purchase, demo mode, or a current ad-free date window. RenderAd either hides the
 * banner's container or shows a random house banner that opens the premium page when tapped.
 * RenderInterstitialAd counts calls in App.AdvertisementCardCount and shows an interstitial once
 * that count reaches the rate in App.AdvertisementCardRate.
 */
using lori.lib.mob.Control;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    public static class AdvertController
    {
        public static List<string> GcbBannerList = new List<string>() { "banneradsfree.png", "bannerbackup.png", "bannerencryption.png" };

        public static bool IsAdFree()
        {
            // Both dates must be set; the window includes both ends and is compared with local
            // time.
            if (AppController.DeviceSetting.Purchase_AdFree || App.IsDemoMode
            || (AppController.DeviceSetting.Purchase_AdFree_StartDate != null
            && AppController.DeviceSetting.Purchase_AdFree_EndDate != null
            && AppController.DeviceSetting.Purchase_AdFree_StartDate <= DateTime.Now
            && DateTime.Now <= AppController.DeviceSetting.Purchase_AdFree_EndDate))
            {
                return true;
            }
            return false;
        }

        public static bool RenderAd(LoriAdMobView adMob, LoriAdMicrosoftView adMicrosoft, Image image)
        {
            if (IsAdFree())
            {
                (image.Parent as StackLayout).IsVisible = false;
                return false;
            }
            // Draws an index from 0 up to the list count to pick one banner file name.
            int adRandom = lib.Util.RandomHelper.GetRandomNumber(0, GcbBannerList.Count);
            string adFileName = GcbBannerList[adRandom];
            image.Source = FileController.ImagePath(adFileName);
            TapGestureRecognizer imageTapRecognizer = new TapGestureRecognizer();
            imageTapRecognizer.Tapped += async (s, e) =>
            {
                // Treats MainPage as a MasterDetailPage and pushes the premium page onto its
                // detail navigation.
                await NavController.Nav((Application.Current.MainPage as MasterDetailPage).Detail.Navigation, new PageView.PremiumPage());
            };
            image.GestureRecognizers.Add(imageTapRecognizer);
            return false;
        }

        public static void RenderInterstitialAd()
        {
            {
                if (IsAdFree() == false)
                {
                    // An ad is loaded on every call that is not ad-free, before the code decides
                    // whether to show one.
                    DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>().LoadAd();
                    int advertForEvery = App.AdvertisementCardRate;
                    // After a show resets the count to -1 with a rate of 5, the next five calls
                    // raise it from -1 to 4, and the sixth call meets the threshold of 4 and
                    // shows. If ShowAd returns false, the count stays where it is and the next
                    // call tries again.
                    if (App.AdvertisementCardCount >= (advertForEvery - 1))
                    {
                        bool shown = DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>().ShowAd();
                        if (shown)
                        {
                            App.AdvertisementCardCount = -1;
                        }
                    }
                    else
                    {
                        App.AdvertisementCardCount++;
                    }
                }
            }
        }
    }
}
