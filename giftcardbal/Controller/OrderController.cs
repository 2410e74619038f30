/*
 * Reports in-app purchases to the app's server and consumes a store purchase. SendPurchaseToServer
 * takes fields from a store purchase plus the saved account email and passes them to
 * PurchaseOrder. PurchaseOrder adds device and build details from AppController and sends one GET
 * request in the background. AdFreeConsumeAsync connects to the billing service, consumes the
 * first listed purchase under a fixed product id, and disconnects whether or not that worked.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.InAppBilling;
namespace giftcardbal.Controller
{
    public static class OrderController
    {
        public static void SendPurchaseToServer(InAppBillingPurchase purchase)
        {
            string email = AppController.DeviceSetting.Account_UserEmail;
            string orderid = purchase.Id;
            string productid = purchase.ProductId;
            string purchaseToken = purchase.PurchaseToken;
            // The state enum is sent by its member name through ToString.
            string state = purchase.State.ToString();

            PurchaseOrder(email, orderid, productid, purchaseToken, state);
        }

        public static void PurchaseOrder(string email, string orderid, string productid, string purchaseToken, string state)
        {
            string deviceId = AppController.app_deviceid;
            string version = AppController.app_version;
            string build = AppController.app_build;
            string edition = AppController.app_edition;
            string store = AppController.app_store;
            // The query string is built in a fixed key order: email, deviceId, orderid, productid,
            // purchaseToken, state, version, build, edition, store.
            string data = "email=" + email + "&deviceId=" + deviceId + "&orderid=" + orderid + "&productid=" + productid + "&purchaseToken=" + purchaseToken + "&state=" + state + "&version=" + version + "&build=" + build + "&edition=" + edition + "&store=" + store;

            // The caller returns at once; the request's result and any exception are not observed
            // here.
            Task.Run(async () =>
            {
                await HttpController.HttpGet(AppController.app_apiurl + "/MobileOrder/PurchaseOrder?" + data, true);
            });
        }

        public static async Task AdFreeConsumeAsync()
        {
            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                string productId = AppController.purchase_gcb_100_coin;

                await billing.ConnectAsync(true);
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                if (purchases.Count() > 0)
                {
                    // Only one purchase is consumed per call, whichever the store lists first,
                    // even when several are returned.
                    var lastPurchase = purchases.First();

                    var result = await billing.ConsumePurchaseAsync(productId, lastPurchase.PurchaseToken);
                }
            }
            catch (Exception ex)
            {
                // something failed!
                var message = ex.Message;
            }
            finally
            {
                // Runs after success or failure, including when ConnectAsync itself threw.
                await billing.DisconnectAsync();
            }
        }
    }
}
