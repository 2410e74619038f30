// Stand-in for Plugin.InAppBilling: the store connects but no purchase goes through and nothing is
// stored as bought. Only a test's own call to AddPurchase puts a purchase in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
        Pending
    }

    public enum ConsumptionState
    {
        NoYetConsumed,
        Consumed
    }

    public enum PurchaseError
    {
        GeneralError,
        UserCancelled,
        BillingUnavailable
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null);
        Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        private static readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        /// <summary>
        /// For tests only: a purchase the store holds for the user.
        /// </summary>
        public static void AddPurchase(InAppBillingPurchase purchase)
        {
            purchases.Add(purchase);
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            // The item type is ignored, so every added purchase is listed for both in-app items
            // and subscriptions. The store lists each type separately.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
        {
            Console.WriteLine("STORE: purchase of " + productId + " not completed");
            return Task.FromResult<InAppBillingPurchase>(null);
        }

        public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
        {
            var purchase = purchases.FirstOrDefault(p => p.ProductId == productId && p.PurchaseToken == transactionIdentifier);
            if (purchase == null)
            {
                return Task.FromResult(false);
            }
            purchases.Remove(purchase);
            return Task.FromResult(true);
        }
    }
}
