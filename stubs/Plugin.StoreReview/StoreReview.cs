// Stand-in for Plugin.StoreReview: this phone has no app store, so reviews are not supported.
using System;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);
    }

    public static class CrossStoreReview
    {
        public static bool IsSupported
        {
            get { return false; }
        }

        public static IStoreReview Current { get; } = new StoreReviewImplementation();
    }

    internal class StoreReviewImplementation : IStoreReview
    {
        public void OpenStoreReviewPage(string appId)
        {
            Console.WriteLine("STORE: review page of " + appId);
        }
    }
}
