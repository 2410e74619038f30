using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;

using lori.lib.mob.Controller;
using Plugin.LocalNotifications;
using giftcardbal.ViewModel;
using giftcardbal.Model;

namespace giftcardbal.PageView
{
    public partial class GiftCardQueryPage : ContentPage
    {
        private async void WebViewer_OnNavigationCompleted(object sender, string url)
        {
            progress.IsVisible = false;
            ViewModel.UrlCompleted = url;
            DebugController.Log(url);

            // Without complete query settings, nothing is injected into the page.
            if (QuerySettingHasNull())
            {
                return;
            }

            if (!App.MobileApp.WebJsAvailable())
            {
                return;
            }
            
            // iOS only. Every 100 ms, the focused element is recorded in inputCtr. The typeof
            // guard prevents a second timer on reload of the same document.
            if (Device.RuntimePlatform == Device.iOS)
            {
                try
                {
                    //抓游標位置
                    var cursorJs = @"
if (typeof inputCtr === 'undefined')
{
    var inputCtr;
    var focusLoop = setInterval(function() {
        if (
            document.hasFocus() &&
            document.activeElement !== null &&
            document.activeElement !== document.body &&
            document.activeElement !== document.documentElement &&
            inputCtr !== document.activeElement
        ) {
            inputCtr = document.activeElement;
        }
    }, 100);
}
";
                    await webViewer.InjectJavascriptAsync(cursorJs);
                }
                catch (Exception e)
                {
                    DebugController.Log(e);
                }
            }

            //基本設定
            var gc = ViewModel.GiftCard;
            var gcType = ViewModel.GiftCard.GiftCardType;
            var gcQuery = ViewModel.GiftCardQuery;
            var gcTypeQuery = ViewModel.GiftCardQuery.QuerySetting;

            // Query type 3 only shows the flow notice. No script is injected for it.
            if (gcType.fk_GiftCardTypeQueryId == 3)
            {
                //填流程卡
                App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowFillCard);
            }
            else if (string.IsNullOrEmpty(gcTypeQuery.AccountLoginLogic) && string.IsNullOrEmpty(gcTypeQuery.CardLoginLogic))
            {
                //非程式化登入
                JsQuery_v90(gc, gcQuery, gcTypeQuery);
            }
            else
            {
                //程式化登入
                JsQuery_v130(gc, gcTypeQuery);
            }
        }

        private async void JsQuery_v90(GiftCard gc, GiftCardQuery gcQuery
            , GiftCardTypeQuery gcTypeQuery)
        {
            if (gcQuery.LoginPageCheck(ViewModel))
            {
                await gcQuery.LoginPagePrepare(ViewModel);

                if (!string.IsNullOrWhiteSpace(gcTypeQuery.JsCardDetail))
                {
                    //卡片資料自動登入成功
                    if (gcTypeQuery.SettingCaptcha)
                    {
                        App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowCaptchar);
                    }
                }
                else
                {
                    //需要使用者主動介入
                    App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowUserFill);
                }
            }

            // When SettingJsExtraction is on, the balance arrives through CallBack instead.
            if (!gcTypeQuery.SettingJsExtraction && gcQuery.BalancePageCheck(ViewModel))
            {
                await gcQuery.BalancePagePrepare(ViewModel);
                var success = await gcQuery.BalancePageExtract(ViewModel);

                if (success)
                {
                    // The counter only grows after a successful extraction.
                    App.AdvertisementQueryCount++;
                    App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, gc.Balance));
                }
            }
        }

        private static string JsText(string value)
        {
            // Escapes each value for use inside a JavaScript string literal, so quotes,
            // backslashes or line breaks in saved card data cannot end the literal early. Null
            // becomes "" so the Replace chains below never receive null.
            return value == null ? "" : HttpUtility.JavaScriptStringEncode(value);
        }

        private void JsQuery_v130(GiftCard gc, GiftCardTypeQuery gcTypeQuery)
        {
            //查詢前 先抓 帳號即時登入的程式化頁面；帳號的程式化，只有帳號才會有
            string accountLogJs = "";
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.AccountLoginLogic))
            {
                var accountLogic = gcTypeQuery.AccountLoginLogic
                                .Replace("{item.GiftCard.AccountName}", JsText(gc.AccountName))
                                .Replace("{item.GiftCard.AccountPassword}", JsText(gc.AccountPassword))
                                .Replace("{item.GiftCard.AccountField1}", JsText(gc.AccountField1));

                // Navigation-completed fires on every page load. The typeof guard stops a second
                // timer being stacked if this script runs again in the same document. The loop
                // runs every 1000 ms until the injected logic clears it.
                accountLogJs = @"
if (typeof accountLoginLoop == 'undefined') {
    var accountLoginLoop = setInterval(function () {

        " + accountLogic + @"

        console.log('accountLoginLoop');
    }, 1000);
}
";
            }

            //抓卡片即時登入的程式化頁面
            string cardLoginJs = "";
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.CardLoginLogic))
            {
                var cardLogic = gcTypeQuery.CardLoginLogic
                               .Replace("{item.GiftCard.CardNumber}", JsText(gc.CardNumber))
                               .Replace("{item.GiftCard.CardPassword}", JsText(gc.CardPassword))
                               .Replace("{item.GiftCard.CardField1}", JsText(gc.CardField1))
                               .Replace("{item.GiftCard.CardField2}", JsText(gc.CardField2))
                               .Replace("{item.GiftCard.CardField3}", JsText(gc.CardField3))
                               .Replace("{item.GiftCard.CardField4}", JsText(gc.CardField4))
                               .Replace("{item.GiftCard.CardField5}", JsText(gc.CardField5));

                // Same one-timer guard as the account loop. A card login loop is only built from
                // one source: CardLoginLogic takes precedence over JsCardDetail.
                cardLoginJs = @"
if (typeof cardLoginLoop == 'undefined') {
    var cardLoginLoop = setInterval(function () {

        " + cardLogic + @"

        console.log('cardLoginLoop');
    }, 1000);
                    }
                    ";
            }
            //抓卡片查詢
            else if (!string.IsNullOrWhiteSpace(gcTypeQuery.JsCardDetail))
            {
                var loginPageJs = gcTypeQuery.JsLoginPageFormat;
                var cardDetail = gcTypeQuery.JsCardDetail
                               .Replace("{item.GiftCard.CardNumber}", JsText(gc.CardNumber))
                               .Replace("{item.GiftCard.CardPassword}", JsText(gc.CardPassword))
                               .Replace("{item.GiftCard.CardField1}", JsText(gc.CardField1))
                               .Replace("{item.GiftCard.CardField2}", JsText(gc.CardField2))
                               .Replace("{item.GiftCard.CardField3}", JsText(gc.CardField3))
                               .Replace("{item.GiftCard.CardField4}", JsText(gc.CardField4))
                               .Replace("{item.GiftCard.CardField5}", JsText(gc.CardField5));

                cardLoginJs = @"
if (typeof cardLoginLoop == 'undefined') {
    var cardLoginLoop = setInterval(function () {

        clearInterval(cardBalanceLoop);
        " + loginPageJs + @"
        " + cardDetail + @"

        console.log('cardLoginLoop');
    }, 1000);
}
";
            }

            string cardBalanceJs = "";
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.CardBalanceLogic))
            {
                var cardBalanceLogic = gcTypeQuery.CardBalanceLogic;
                // This timer repeats every 1000 ms until it is cleared, either by its own logic or
                // by cardLoginLoop.
                cardBalanceJs = @"
if (typeof cardBalanceLoop == 'undefined') {
    var cardBalanceLoop = setInterval(function () {

        " + cardBalanceLogic + @"

        console.log('cardBalanceLoop');
    }, 1000);
}
";
            }

            // The order is account login, then card login, then balance. A setting that is blank
            // contributes only an empty string.
            var queryJs = "\r\n"+ accountLogJs + "\r\n" + cardLoginJs + "\r\n" + cardBalanceJs + "\r\n";

            //由 GiftCardQueryBalance 帶出
            var extractJs = Controller.FileController.ReadResourceFile("GiftCardQueryBalance.js");
            // The loops are appended after the resource script, so both are injected in one call.
            extractJs += queryJs;

            DebugController.Log("GiftCardQueryBalance.js injected");

            webViewer.InjectJavascriptAsync(extractJs);
        }

        public async void CallBack(string jsonData, object obj)
        {
            string decodeData = jsonData;

            // On UWP the bridge delivers the payload as JSON whose data field holds base64-encoded
            // UTF-8 text.
            if (Device.RuntimePlatform == Device.UWP)
            {
                var uwpData = JsonConvert.DeserializeObject<lori.lib.mob.Mobel.UwpData>(jsonData);
                byte[] tmpByte = System.Convert.FromBase64String(uwpData.data);
                decodeData = Encoding.UTF8.GetString(tmpByte);
            }

            // "1" is the page's signal that the user must fill something in. Any other payload is
            // parsed as GiftCardQueryBalance JSON.
            if (decodeData == "1")
            {
                //請使用者填寫，可能用網頁傳送資料前沒有填到的地方須填寫。
                Device.BeginInvokeOnMainThread(async () => {
                    webViewer.IsEnabled = true;

                    var gc = ViewModel.GiftCard;
                    var gcq = ViewModel.GiftCardQuery;

                    // In develop mode, extraction is skipped and only the flag is set, so the user
                    // can edit the page.
                    if (!gcq.QuerySetting.SettingDevelopMode)
                    {
                        //查詢金額
                        await gcq.BalancePagePrepare(ViewModel);
                        var success = await gcq.BalancePageExtract(ViewModel);

                        if (success)
                        {
                            App.AdvertisementQueryCount++;

                            App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, gc.Balance));
                        }
                    }
                    else
                    {
                        ViewModel.SettingDevelopModeCallBackShown = true;
                        App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowEdit);
                    }
                });
            }
            else
            {
                //卡片資料自動登入成功，可以自動查詢金額等來自html的回應資料
                var uData = JsonConvert.DeserializeObject<GiftCardQueryBalance>(decodeData);

                if (uData.Balance != null)
                {
                    // Drops everything except digits and dots before parsing, e.g. "NT$1,234.50"
                    // becomes "1234.50" and then "1234.5". If nothing is left, or more than one
                    // dot remains (e.g. "1.2.3"), double.Parse throws.
                    ViewModel.Balance = double.Parse(Regex.Replace(uData.Balance, @"[^0-9.]", "")).ToString();
                }

                if (uData.Expiry != null)
                {
                    // "\\n" and "\\t" are the two-character texts backslash-n and backslash-t as
                    // they appear in JSON-escaped page text, not real line breaks or tabs.
                    ViewModel.ExpiryDate = uData.Expiry
                        .Replace("\\n", "").Replace("\\t", "").Replace("\"", "").Replace("Expiry:", "").Trim();
                }

                ViewModel.CardSave();
              
                App.AdvertisementQueryCount++;

                App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, ViewModel.Balance));
            }
        }
    }
}
