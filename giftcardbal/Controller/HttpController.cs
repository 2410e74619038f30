/*
 * Sends every GET and POST through one shared HttpClient with a gzip handler and a 30-second
 * timeout. Each response or exception becomes an HttpResult rather than reaching the caller. The
 * WithLogin variants run the plain call and push a login popup when the status is 401. The browser
 * helpers open links through the Xamarin.Essentials launcher. Card links go through the API's
 * connect route for card types numbered 100 and above, and through the card's own stored URLs
 * otherwise.
 */
using giftcardbal.PageView;
using lib.Http;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lori.lib.mob.Controller;
using velrelor.lib.mob.Controller;
using giftcardbal.ViewModel;

namespace giftcardbal.Controller
{
    public static class HttpController
    {
        /// <summary>
        /// One client is reused for every request rather than one per call; the true passed with
        /// the handler makes the client dispose the handler along with itself.
        /// </summary>
        private static readonly HttpClient client;
        private static readonly HttpGZipClientHandler gzipHandler;

        static HttpController()
        {
            gzipHandler = new HttpGZipClientHandler();
            // The timeout applies per request. A request that exceeds it arrives in the catch
            // blocks below as an exception, not as a status code.
            client = new HttpClient(gzipHandler, true) { Timeout = TimeSpan.FromSeconds(30) };
        }
        public static async Task<HttpResult> HttpGetWithLogin(string url, bool bearer = true)
        {
            var result = await HttpGet(url, true);
            // The login popup opens on 401, as in the POST variant. The result is returned either
            // way, so callers still have to handle the failure themselves.
            if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                PopupLoginPage popup = new PopupLoginPage();
                await PopupNavigation.Instance.PushAsync(popup,true);
                
            }
            return result;
        }
        public static async Task<HttpResult> HttpGet(string url, bool bearer = true)
        {
            DebugController.Log("Get Url:" + url);
            HttpResult result = new HttpResult();
            try
            {
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    HttpResponseMessage response = await client.SendAsync(requestMessage);
                    // A non-success status is not an exception: RequestSuccess is false and the
                    // body is still read into Payload. StatusCode and ReasonPhrase are filled only
                    // in this case, so after a success they keep their defaults.
                    result.RequestSuccess = response.IsSuccessStatusCode;
                    result.Payload = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode == false)
                    {
                        result.StatusCode = response.StatusCode;
                        result.ReasonPhrase = response.ReasonPhrase;
                    }
                    DebugController.Log(result.Payload);
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and malformed URLs end here. HttpSuccess and Exception
                // carry the failure, and this block does not set RequestSuccess or StatusCode.
                result.HttpSuccess = false;
                result.Exception = ex.Message;
                DebugController.Log(ex.ToString() + "\r\nGet Url Error:" + url);
            }
            return result;
        }
        public static async Task<HttpResult> HttpPostWithLogin(string url, HttpContent content, bool bearer = true)
        {
            var result = await HttpPost(url, content, true);
            // StatusCode is set only for failed responses, so this check can match only a real
            // 401, never a success or a thrown exception.
            if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                PopupLoginPage popup = new PopupLoginPage();
                await PopupNavigation.Instance.PushAsync(popup, true);

            }
            return result;
        }

        public static async Task<HttpResult> HttpPost(string url, HttpContent content, bool bearer = true)
        {
            DebugController.Log("Post Url:" + url);
            HttpResult result = new HttpResult();
            try
            {
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    // The request takes the caller's content. Disposing the request at the end of
                    // the using block also disposes that content, so one HttpContent serves a
                    // single call.
                    requestMessage.Content = content;

                    HttpResponseMessage response = await client.SendAsync(requestMessage);
                    result.RequestSuccess = response.IsSuccessStatusCode;
                    result.Payload = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode == false)
                    {
                        result.StatusCode = response.StatusCode;
                        result.ReasonPhrase = response.ReasonPhrase;
                    }
                    DebugController.Log(result.Payload);
                }
            }
            catch (Exception ex)
            {
                result.HttpSuccess = false;
                result.Exception = ex.Message;
                DebugController.Log(ex.ToString() + "\r\nPost Url Error:" + url);
            }

            return result;
        }

        public static WebProxy GetCSharpWebProxy()
        {
            return new WebProxy(new Uri(string.Format("http://{0}:{1}", "192.168.1.80", 8888)));
        }

        public static void Browser_OpenUrl(string url, string msg = "")
        {
            // Blank or null input returns quietly, with no alert and no report.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                // The Uri constructor throws for malformed text, and the catch shows that to the
                // user and reports it with url and msg.
                Launcher.TryOpenAsync(new System.Uri(url));
            }
            catch (Exception ex)
            {
                App.MobileApp.ShortAlert(ex.Message);
                Dictionary<string, string> dics = new Dictionary<string, string>();
                dics.Add("Url", url);
                dics.Add("Msg", msg);
                ExceptionController.AzureCrash(ex, dics);
            }
        }

        public static void Browser_OpenCardUrl(Model.GiftCard card, string type)
        {
            string url = "";

            // Types numbered 100 and above open through the connect route with the type id; for
            // example, id 150 with type "Website" adds id=150&type=website. The "card" type, or
            // any unlisted type, leaves the type parameter off.
            if (card.fk_GiftCardTypeId >= 100)
            {
                url = AppController.app_apiurl + "/Card/Connect?id=" + card.fk_GiftCardTypeId.ToString();
                switch (type.ToLower())
                {
                    case "website":
                        url += "&type=website";
                        break;
                    case "websitegiftcard":
                        url += "&type=websitegiftcard";
                        break;
                    case "balanceonline":
                        url += "&type=balanceonline";
                        break;
                    case "balancereference":
                        url += "&type=balancereference";
                        break;
                    case "card":
                        break;
                }
                Browser_OpenUrl(url, "gcid=" + card.fk_GiftCardTypeId.ToString());
            }
            else
            {
                // Below 100 the card's own stored URLs are used, and only website and
                // balanceonline are mapped. Any other type leaves url empty, which Browser_OpenUrl
                // ignores.
                switch (type.ToLower())
                {
                    case "website":
                        url = card.UserCardWebsiteUrl;
                        break;
                    case "balanceonline":
                        url = card.UserCardBalanceOnlineUrl;
                        break;
                }
                Browser_OpenUrl(url, "gcid=" + card.fk_GiftCardTypeId.ToString());
            }
        }

        public static bool Browser_ValidateUrlFormat(string url)
        {
            // Only an absolute URI can be opened or loaded, so relative text is refused.
            if (Uri.TryCreate(url, UriKind.Absolute, out _))
            {
                return true;
            }
            return false;
        }
        public static bool Browser_OpenInBrowser(string urlCheck)
        {
            // Comparing the lowercased text lets case differences still match. Only the help path
            // prefix and the bare site root, with or without a trailing slash, return true.
            // urlCheck must not be null.
            string urlCheckLower = urlCheck.ToLower();
            if (urlCheckLower.StartsWith("https://app-site.example/help") ||
                urlCheckLower == "https://app-site.example" ||
               urlCheckLower == "https://app-site.example/")
            {
                return true;
            }
            return false;
        }
        public static void OpenBrowser(string url) {
            // Unlike Browser_OpenUrl this has no blank check and no catch, so a malformed url
            // throws to the caller.
            Launcher.TryOpenAsync(new System.Uri(url));
        }
    }
}
