/*
 * A card the user saved, stored as a SQLite row and written to JSON. Properties marked Ignore and
 * JsonIgnore exist only for display. Photos link to GiftCardImage rows by id, and the *Dom fields
 * keep a page selector for each field so the balance page can be filled again.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace giftcardbal.Model
{
    /// <summary>
    /// One of the user's cards. Photos are GiftCardImage rows; an id of zero or below means none.
    /// </summary>
    public class GiftCard
    {
        /// <summary>
        /// This is zero until SQLite assigns the id on first insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int GiftCardId { get; set; }
        /// <summary>
        /// A catalogue type id; 1 means the user's own card, which is named by CardName.
        /// </summary>
        public int fk_GiftCardTypeId { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public string CardPassword { get; set; }
        public string CardField1 { get; set; }
        public string CardField2 { get; set; }
        public string CardField3 { get; set; }
        public string CardField4 { get; set; }
        public string CardField5 { get; set; }
        public string CardLink { get; set; }
        public string AccountName { get; set; }
        public string AccountPassword { get; set; }
        public string AccountField1 { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Null when no balance is known; BalanceDisplay then shows an empty string.
        /// </summary>
        public double? Balance { get; set; }
        public string ExpiryDate { get; set; }
        public int fk_GiftCardImageId_PhotoFront { get; set; }
        public int fk_GiftCardImageId_PhotoBack { get; set; }
        public int fk_GiftCardImageId_PhotoReceipt { get; set; }
        public string PhotoPathFront { get; set; }
        public string PhotoPathBack { get; set; }
        public string PhotoPathReceipt { get; set; }
        public string UserCardBalancePhone { get; set; }
        public string UserCardWebsiteUrl { get; set; }
        public string UserCardBalanceOnlineUrl { get; set; }
        public string UserQuerySmsText { get; set; }
        public string UserQuerySmsPhone { get; set; }
        public bool ReminderActive { get; set; }
        public int ReminderFrequencyWeek { get; set; }
        /// <summary>
        /// Defaults to midnight of the day the object is created.
        /// </summary>
        public DateTime ReminderFixedDate { get; set; } = DateTime.Today;
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// The page selectors learned for each field, used to fill the balance page again.
        /// </summary>
        public string CardNumberDom { get; set; }
        public string CardPasswordDom { get; set; }
        public string CardField1Dom { get; set; }
        public string CardField2Dom { get; set; }
        public string CardField3Dom { get; set; }
        public string CardField4Dom { get; set; }
        public string CardField5Dom { get; set; }
        public string AccountNameDom { get; set; }
        public string AccountPasswordDom { get; set; }
        public string AccountField1Dom { get; set; }

        /// <summary>
        /// This is not a column, so it may be null, and GiftCardTypeName allows for that.
        /// </summary>
        [Ignore]
        public GiftCardType GiftCardType { get; set; }

        /// <summary>
        /// The type id under its name in the old giftcardlist.json.
        /// </summary>
        [Ignore]
        public int GiftCardTypeId { get; set; }

        [Ignore, JsonIgnore]
        public ImageSource PhotoFrontImageSource { get; set; }

        /// <summary>
        /// The user's own name for type 1, else the catalogue's name.
        /// </summary>
        [Ignore, JsonIgnore]
        public string GiftCardTypeName
        {
            // A type-1 card returns its CardName. Any other type returns the catalogue name, or
            // null when GiftCardType is not set.
            get { return fk_GiftCardTypeId == 1 ? CardName : GiftCardType?.GiftCardTypeName; }
        }

        /// <summary>
        /// The number in groups of four.
        /// </summary>
        [Ignore, JsonIgnore]
        public string CardNumberDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CardNumber))
                {
                    return "";
                }
                // Spaces are removed first, so a number typed with other spacing is grouped the
                // same way.
                var digits = CardNumber.Replace(" ", "");
                // Makes ceiling(length/4) groups with a shorter last group: "1234567890" gives
                // (10+3)/4 = 3 groups, "1234 5678 90".
                return string.Join(" ", Enumerable.Range(0, (digits.Length + 3) / 4)
                    .Select(i => digits.Substring(i * 4, Math.Min(4, digits.Length - i * 4))));
            }
        }

        [Ignore, JsonIgnore]
        public string BalanceDisplay
        {
            // Shows two decimals in the current culture, so 12.5 becomes 12.50.
            get { return Balance.HasValue ? Balance.Value.ToString("0.00") : ""; }
        }

        [Ignore, JsonIgnore]
        public bool ExpiryDateExist
        {
            get { return !string.IsNullOrWhiteSpace(ExpiryDate); }
        }

        [Ignore, JsonIgnore]
        public bool DescriptionExist
        {
            get { return !string.IsNullOrWhiteSpace(Description); }
        }

        public object Clone()
        {
            // A shallow copy: reference members such as GiftCardType and PhotoFrontImageSource are
            // shared with the original.
            return MemberwiseClone();
        }
    }
}
