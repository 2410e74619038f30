/*
 * Shares the app and asks for a store rating. ShareLink opens the system share sheet with a
 * localized title and description and a fixed link. Rate, where store review is supported,
 * confirms with a yes/no dialog and then opens the store review page for the configured app id;
 * otherwise it opens a mail message to the app's email address. Both are async void, so callers
 * cannot await them or catch their errors.
 */
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    public static class SocialController
    {
        public static async void ShareLink(Page page)
        {
            var url = "https://share.example/app";
            await Share.RequestAsync(new ShareTextRequest { Title = Resource.AppResources.Social_ShareTitle, Subject = Resource.AppResources.Social_ShareTitle, Text = Resource.AppResources.Social_ShareDescription, Uri = url });
        }

        public static async void Rate(Page page)
        {
            if (Plugin.StoreReview.CrossStoreReview.IsSupported)
            {
                bool answer = await page.DisplayAlert(Resource.AppResources.PopupVotePage_VoteProbeTitle, Resource.AppResources.PopupVotePage_StoreVoteTitle, Resource.AppResources.AppYes, Resource.AppResources.AppNo);
                // Choosing No ends here without opening the store.
                if (!answer) return;

                string appid = AppController.votereview_appid;
                Plugin.StoreReview.CrossStoreReview.Current.OpenStoreReviewPage(appid);
                return;
            }
            else
            {
                // Without store review support the user is sent to email instead.
                Launcher.TryOpenAsync(new Uri("mailto:" + AppController.app_email));
            }
        }
    }
}
