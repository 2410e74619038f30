using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using giftcardbal.ViewModel;
using Newtonsoft.Json;

namespace giftcardbal.Model
{
    /// <summary>
    /// Drives a card type's balance pages in the query page's web view: recognises the login and
    /// balance pages by their URL, fills the card in and reads the balance back.
    /// </summary>
    public class GiftCardQuery
    {
        public GiftCardTypeQuery QuerySetting { get; set; }

        public bool LoginPageCheck(GiftCardQueryViewModel vm)
        {
            return UrlMatches(vm.UrlCompleted, QuerySetting.WebPageLoginUrl)
                || UrlMatches(vm.UrlCompleted, QuerySetting.WebPageLoginUrl2);
        }

        /// <summary>
        /// Formats the login page, fills in the card's details and clicks the login button once.
        /// </summary>
        public async Task LoginPagePrepare(GiftCardQueryViewModel vm)
        {
            var js = QuerySetting.JsLoginPageFormat + "\r\n" + FillCard(QuerySetting.JsCardDetail, vm.GiftCard);
            if (!vm.SettingLoginClicked && !string.IsNullOrWhiteSpace(QuerySetting.JsLoginButtonClick))
            {
                js += "\r\n" + QuerySetting.JsLoginButtonClick;
                vm.SettingLoginClicked = true;
            }
            if (!string.IsNullOrWhiteSpace(js))
            {
                await vm.WebView.InjectJavascriptAsync(js);
            }
        }

        public bool BalancePageCheck(GiftCardQueryViewModel vm)
        {
            return UrlMatches(vm.UrlCompleted, QuerySetting.WebPageBalanceUrl);
        }

        public async Task BalancePagePrepare(GiftCardQueryViewModel vm)
        {
            if (!string.IsNullOrWhiteSpace(QuerySetting.JsBalancePageFormat))
            {
                await vm.WebView.InjectJavascriptAsync(QuerySetting.JsBalancePageFormat);
            }
        }

        /// <summary>
        /// Reads the balance and expiry shown on the page and saves them on the card; false when
        /// no balance could be read.
        /// </summary>
        public async Task<bool> BalancePageExtract(GiftCardQueryViewModel vm)
        {
            if (string.IsNullOrWhiteSpace(QuerySetting.JsCardBalanceSelector))
            {
                return false;
            }
            var balanceText = await vm.WebView.InjectJavascriptAsync(TextOf(QuerySetting.JsCardBalanceSelector));
            double balance;
            if (string.IsNullOrWhiteSpace(balanceText) || balanceText == "null"
                || !BalanceParse(balanceText, out balance))
            {
                return false;
            }
            vm.Balance = balance.ToString();
            if (!string.IsNullOrWhiteSpace(QuerySetting.JsCardExpirySelector))
            {
                var expiry = await vm.WebView.InjectJavascriptAsync(TextOf(QuerySetting.JsCardExpirySelector));
                if (!string.IsNullOrWhiteSpace(expiry) && expiry != "null")
                {
                    vm.ExpiryDate = expiry.Trim();
                }
            }
            vm.CardSave();
            return true;
        }

        /// <summary>
        /// Fills each field whose page selector was learned by a paste; false when none was.
        /// </summary>
        public async Task<bool> LoginPageFill(GiftCardQueryViewModel vm)
        {
            var gc = vm.GiftCard;
            var fields = new[]
            {
                Tuple.Create(gc.CardNumberDom, gc.CardNumber), Tuple.Create(gc.CardPasswordDom, gc.CardPassword),
                Tuple.Create(gc.CardField1Dom, gc.CardField1), Tuple.Create(gc.CardField2Dom, gc.CardField2),
                Tuple.Create(gc.CardField3Dom, gc.CardField3), Tuple.Create(gc.CardField4Dom, gc.CardField4),
                Tuple.Create(gc.CardField5Dom, gc.CardField5), Tuple.Create(gc.AccountNameDom, gc.AccountName),
                Tuple.Create(gc.AccountPasswordDom, gc.AccountPassword), Tuple.Create(gc.AccountField1Dom, gc.AccountField1)
            };
            var js = string.Concat(fields
                .Where(f => !string.IsNullOrWhiteSpace(f.Item1) && !string.IsNullOrWhiteSpace(f.Item2))
                .Select(f => "(function(){var el=document.querySelector(" + JsonConvert.SerializeObject(f.Item1) + ");"
                    + "if(el!=null){el.value=" + JsonConvert.SerializeObject(f.Item2) + ";el.dispatchEvent(new Event('input',{bubbles:true}));}})();\r\n"));
            if (js.Length == 0)
            {
                return false;
            }
            await vm.WebView.InjectJavascriptAsync(js);
            return true;
        }

        /// <summary>
        /// Reads a balance as a page shows it: everything but digits and dots is dropped, e.g.
        /// "NT$1,234.50" gives 1234.5, whatever the phone's decimal separator; false when no
        /// number is left, or more than one dot (e.g. "1.2.3").
        /// </summary>
        public static bool BalanceParse(string text, out double balance)
        {
            return double.TryParse(Regex.Replace(text, @"[^0-9.]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out balance);
        }

        private static bool UrlMatches(string url, string pageUrl)
        {
            return !string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(pageUrl)
                && url.StartsWith(pageUrl, StringComparison.OrdinalIgnoreCase);
        }

        private static string TextOf(string selector)
        {
            return "(function(){var el=document.querySelector(" + JsonConvert.SerializeObject(selector) + ");return el==null?null:el.textContent;})()";
        }

        private static string FillCard(string js, GiftCard gc)
        {
            if (string.IsNullOrWhiteSpace(js))
            {
                return "";
            }
            return js.Replace("{item.GiftCard.CardNumber}", HttpUtility.JavaScriptStringEncode(gc.CardNumber ?? ""))
                .Replace("{item.GiftCard.CardPassword}", HttpUtility.JavaScriptStringEncode(gc.CardPassword ?? ""))
                .Replace("{item.GiftCard.CardField1}", HttpUtility.JavaScriptStringEncode(gc.CardField1 ?? ""))
                .Replace("{item.GiftCard.CardField2}", HttpUtility.JavaScriptStringEncode(gc.CardField2 ?? ""))
                .Replace("{item.GiftCard.CardField3}", HttpUtility.JavaScriptStringEncode(gc.CardField3 ?? ""))
                .Replace("{item.GiftCard.CardField4}", HttpUtility.JavaScriptStringEncode(gc.CardField4 ?? ""))
                .Replace("{item.GiftCard.CardField5}", HttpUtility.JavaScriptStringEncode(gc.CardField5 ?? ""));
        }
    }
}
