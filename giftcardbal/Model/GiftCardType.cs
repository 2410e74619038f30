using System;
using giftcardbal.Controller;
using Newtonsoft.Json;
using SQLite;
using velrelor.lib.mob.Controller;

namespace giftcardbal.Model
{
    /// <summary>
    /// A card in the catalogue. Type 1 is the user's own card; ids of 100 and above have balance
    /// checks. The phone number, URL and SMS templates arrive encrypted with the app's data key.
    /// </summary>
    public class GiftCardType
    {
        [PrimaryKey]
        public int GiftCardTypeId { get; set; }
        public string GiftCardTypeName { get; set; }
        public int fk_RegionTypeId { get; set; }
        public int fk_GiftCardTypeQueryId { get; set; }
        public bool IsActive { get; set; }
        public bool BalanceAccountLogin { get; set; }
        public string BalanceFieldLabel { get; set; }
        public bool BalanceOnlineExist { get; set; }
        public bool BalanceSmsExist { get; set; }
        public bool BalancePhoneExist { get; set; }
        public string BalancePhoneNumber { get; set; }
        public string BalanceOnlineUrl { get; set; }
        public string BalanceSmsJson { get; set; }
        public DateTime SyncTime { get; set; }

        [Ignore, JsonIgnore]
        public string BalancePhoneNumberDisplay
        {
            get { return EncryptionController.Decrypt(BalancePhoneNumber, AppController.app_datakey); }
        }

        [Ignore, JsonIgnore]
        public string BalanceOnlineUrlDisplay
        {
            get { return EncryptionController.Decrypt(BalanceOnlineUrl, AppController.app_datakey); }
        }

        [Ignore, JsonIgnore]
        public string FlagPath
        {
            get { return FileController.ImagePath("flag" + fk_RegionTypeId + ".png"); }
        }

        /// <summary>
        /// The icon of the type's first balance check, as the search page's legend pairs them.
        /// </summary>
        [Ignore, JsonIgnore]
        public string QueryIcon
        {
            get
            {
                var icon = BalanceOnlineExist ? "iconqueryonline.png"
                    : BalanceSmsExist ? "iconquerysms.png"
                    : BalancePhoneExist ? "iconqueryphone.png"
                    : GiftCardTypeId >= 100 ? "iconquerystore.png" : "iconqueryinfo.png";
                return FileController.ImagePath(icon);
            }
        }

        [Ignore, JsonIgnore]
        public string GiftCardTypeDisplay
        {
            get { return GiftCardTypeName; }
        }
    }
}
