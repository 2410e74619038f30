/*
 * Sends usage reports to the app's API: a summary of stored cards, a ping for a viewed card type,
 * and card searches that found nothing. Each method returns at once in test mode, runs its request
 * in Task.Run without waiting, and swallows every error, so reporting never affects the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using giftcardbal.Model;
using Newtonsoft.Json;

namespace giftcardbal.Controller
{
    public static class StatisticController
    {
        public static void LogStats()
        {
            if (App.IsTestMode) return;

            Task.Run(async () =>
            {
                try
                {
                    // The demo card is excluded by matching its localized description; three
                    // stored cards, one of them the demo, give card=2.
                    var cards = (await GiftCardController.GiftCard_GetList(false)).Where(c => c.Description != Resource.AppResources.GiftCardListPage_DemoCard).Count();
                    // Distinct query ids of the real cards' types, serialized as a JSON array; two
                    // cards of the same type add one id.
                    var cardlisting = (await GiftCardController.GiftCard_GetList(false)).Where(c => c.Description != Resource.AppResources.GiftCardListPage_DemoCard).Select(g => g.GiftCardType.fk_GiftCardTypeQueryId).Distinct().ToList();
                    var cardlist = JsonConvert.SerializeObject(cardlisting);
                    var deviceId = AppController.app_deviceid;
                    var version = AppController.app_version;
                    var build = AppController.app_build;
                    var edition = AppController.app_edition;
                    var store = AppController.app_store;
                    var data = $"id={deviceId}&card={cards}&cardlist={cardlist}&version={version}&build={build}&edition={edition}&store={store}";

                    await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/Statistics?" + data, true);
                }
                catch { }
            });
        }

        public static void LogStatsByCardType(GiftCard card)
        {
            if (App.IsTestMode) return;
            // The demo card is never reported.
            if (card.Description == Resource.AppResources.GiftCardListPage_DemoCard) return;

            Task.Run(async () =>
            {
                try
                {
                    var data = $"cardTypeId={card.fk_GiftCardTypeId}";

                    await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/StatisticsByCardType?" + data, true);
                }
                catch { }
            });
        }


        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always passes the two-second check.
        /// </summary>
        public static DateTime CardSearch_MissingTime { get; set; }

        public static void CardSearch_Missing(string cardname, string region)
        {
            if (App.IsTestMode)
                return;

            // Reports within 2 seconds of the last one are dropped. The time is set before the
            // task starts, so calls made before it runs are dropped too.
            if ((DateTime.Now - CardSearch_MissingTime).TotalMilliseconds < 2000) // 2 secs
                return;
            // Only set when a report goes out, so dropped calls do not extend the window: calls at
            // 0 s, 1.5 s and 2.1 s send the first and third.
            CardSearch_MissingTime = DateTime.Now;

            Task.Run(async () =>
            {
                try
                {
                    // Null values are sent as empty strings, and both values are URL-escaped.
                    var data = $"cardname=" + Uri.EscapeDataString(cardname ?? "") + "&region=" + Uri.EscapeDataString(region ?? "");
                    await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/CardSearchMissing?" + data, true);
                }
                catch { }
            });
        }

    }
}
