namespace lori.lib.mob.Model
{
    public interface IAdInterstitial
    {
        void LoadAd();

        /// <summary>
        /// True only when an ad was shown.
        /// </summary>
        bool ShowAd();
    }

    public interface IAdPage
    {
        int AppearingCount { get; set; }
    }
}
