/*
 * Plain data shapes for a user account: coin balances with last-used dates, three feature flags
 * each paired with an expiry date, a purchase record, and a portal entry carrying a Jwt string.
 */
using System;

namespace lib.User
{
    public class UserInfo
    {
        public int UserInfoId { get; set; }
        public Guid fk_AspNetUsersId { get; set; }
        public int UserCoin { get; set; }
        /// <summary>
        /// These DateTime fields are non-nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime UserCoinLastUsedDate { get; set; }
        public int DailyCoin { get; set; }
        public DateTime DailyCoinLastUsedDate { get; set; }
        public bool MemberEnabled { get; set; }
        public DateTime MemberExpiryDate { get; set; }
        public bool AdsFreeEnabled { get; set; }
        public DateTime AdsFreeExpiryDate { get; set; }
        public bool SocialShareEnabled { get; set; }
        public DateTime SocialShareExpiryDate { get; set; }
    }

    public class UserInfoPurchase
    {
        public string PurchaseType { get; set; }
        public double PurchaseAmount { get; set; }
        public DateTime PurchaseExpiryDate { get; set; }
    }

    public class UserPortal
    {
        public string PortalType { get; set; }
        public string PortalItem { get; set; }
        public string Jwt { get; set; }
    }
}
