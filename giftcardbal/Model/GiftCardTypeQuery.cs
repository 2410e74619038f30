/*
 * A SQLite row, keyed by GiftCardTypeQueryId, that describes how a card type's balance is checked
 * online. It holds the login and balance page URLs, the scripts injected into those pages, the
 * selectors read for balance and expiry, and boolean settings.
 */
using System;
using SQLite;

namespace giftcardbal.Model
{
    /// <summary>
    /// How a card's balance page is reached and read. The text fields are stored encrypted with
    /// the app's data key and decrypted on every read.
    /// </summary>
    public class GiftCardTypeQuery
    {
        [PrimaryKey]
        public int GiftCardTypeQueryId { get; set; }
        public DateTime SyncTime { get; set; }
        /// <summary>
        /// Matched as a case-insensitive prefix of the loaded URL, so extra path or query text
        /// after it still matches.
        /// </summary>
        public string WebPageLoginUrl { get; set; }
        public string WebPageLoginUrl2 { get; set; }
        public string WebPageBalanceUrl { get; set; }
        public string JsLoginPageFormat { get; set; }
        public string JsBalancePageFormat { get; set; }
        /// <summary>
        /// Placeholders such as {item.GiftCard.CardNumber} are replaced with the card's
        /// JavaScript-escaped values.
        /// </summary>
        public string JsCardDetail { get; set; }
        public string JsLoginButtonClick { get; set; }
        public string JsLoginButtonSelector { get; set; }
        /// <summary>
        /// A CSS selector; its element's text is parsed as the balance.
        /// </summary>
        public string JsCardBalanceSelector { get; set; }
        public string JsCardExpirySelector { get; set; }
        public string JsExtractionCallback { get; set; }
        public string TestCardNumber { get; set; }
        public string TestCardPassword { get; set; }
        public string AccountLoginLogic { get; set; }
        public string CardLoginLogic { get; set; }
        public string CardBalanceLogic { get; set; }
        public string SettingPasswordLabel { get; set; }
        public bool SettingDesktopMode { get; set; }
        public bool SettingDevelopMode { get; set; }
        public bool SettingCaptcha { get; set; }
        public bool SettingJsExtraction { get; set; }
    }
}
