/*
 * Converts the sensitive string and byte-array fields of gift card models between plain and
 * encrypted form, changing each object of the given list in place and returning nothing. Card-type
 * and card-query fields use AppController.app_datakey, while cards and card images use
 * AppController.app_encryptionpasscode, so each Encrypt method has a Decrypt twin that must use
 * the same key and touch the same fields. GiftCardController runs the card and image methods on
 * one-item lists: it encrypts right before a database write, then decrypts after the write and
 * after each read, so objects in memory end up back in plain form.
 */
using System.Collections.Generic;

namespace giftcardbal.Controller
{
    /// <summary>
    /// Holds no state of its own; every method reads its key from AppController at call time, so an
    /// Encrypt call and its matching Decrypt call must both see the same key value for the round
    /// trip to restore the original text.
    /// </summary>
    public static class EncryptionModelController
    {
        /// <summary>
        /// Overwrites BalancePhoneNumber, BalanceOnlineUrl and BalanceSmsJson with their encrypted
        /// form. Each field is replaced by the encryption of whatever it currently holds, so
        /// running this twice on the same objects encrypts twice, and one DecryptGiftCardType call
        /// would then give back the once-encrypted value. An empty list does nothing; a null list
        /// throws when the loop starts.
        /// </summary>
        public static void EncryptGiftCardType(List<Model.GiftCardType> list)
        {
            foreach(Model.GiftCardType giftCardType in list)
            {
                giftCardType.BalancePhoneNumber =       velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.BalancePhoneNumber, AppController.app_datakey);
                giftCardType.BalanceOnlineUrl =         velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.BalanceOnlineUrl, AppController.app_datakey);
                giftCardType.BalanceSmsJson =           velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.BalanceSmsJson, AppController.app_datakey); 
            }
        }
        /// <summary>
        /// Reverses EncryptGiftCardType on the same three fields with the same app_datakey; it
        /// decrypts whatever each field currently holds, so it belongs only on objects whose fields
        /// were encrypted.
        /// </summary>
        public static void DecryptGiftCardType(List<Model.GiftCardType> list)
        {
            foreach (Model.GiftCardType giftCardType in list)
            {
                // Each assignment replaces the stored value with its decrypted text in the same
                // property, so nothing on the object records which form it holds; callers know
                // that only through the encryption settings.
                giftCardType.BalancePhoneNumber =       velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.BalancePhoneNumber, AppController.app_datakey);
                giftCardType.BalanceOnlineUrl =         velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.BalanceOnlineUrl, AppController.app_datakey);
                giftCardType.BalanceSmsJson =           velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.BalanceSmsJson, AppController.app_datakey);
            }
        }
      
        /// <summary>
        /// Encrypts sixteen fields of each GiftCardTypeQuery: the three page URLs, the script and
        /// selector strings, the test card number and password, and the three login or balance
        /// logic fields. Any field added here needs the matching line in DecryptGiftCardTypeQuery,
        /// or it comes back still encrypted after a round trip.
        /// </summary>
        public static void EncryptGiftCardTypeQuery(List<Model.GiftCardTypeQuery> list)
        {
            foreach (Model.GiftCardTypeQuery giftCardType in list)
            {
                giftCardType.WebPageLoginUrl =          velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.WebPageLoginUrl, AppController.app_datakey);
                giftCardType.WebPageLoginUrl2 =         velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.WebPageLoginUrl2, AppController.app_datakey);
                giftCardType.WebPageBalanceUrl =        velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.WebPageBalanceUrl, AppController.app_datakey);
                giftCardType.JsLoginPageFormat =        velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsLoginPageFormat, AppController.app_datakey);
                giftCardType.JsBalancePageFormat =      velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsBalancePageFormat, AppController.app_datakey);
                giftCardType.JsCardDetail =             velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsCardDetail, AppController.app_datakey);
                giftCardType.JsLoginButtonClick =       velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsLoginButtonClick, AppController.app_datakey);
                giftCardType.JsLoginButtonSelector =    velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsLoginButtonSelector, AppController.app_datakey);
                giftCardType.JsCardBalanceSelector =    velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsCardBalanceSelector, AppController.app_datakey);
                giftCardType.JsCardExpirySelector =     velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsCardExpirySelector, AppController.app_datakey);
                giftCardType.JsExtractionCallback =     velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.JsExtractionCallback, AppController.app_datakey);
                giftCardType.TestCardNumber =           velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.TestCardNumber, AppController.app_datakey);
                giftCardType.TestCardPassword =         velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.TestCardPassword, AppController.app_datakey);
                giftCardType.AccountLoginLogic =        velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.AccountLoginLogic, AppController.app_datakey);
                giftCardType.CardLoginLogic =           velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.CardLoginLogic, AppController.app_datakey);
                giftCardType.CardBalanceLogic =         velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCardType.CardBalanceLogic, AppController.app_datakey);
            }
        }

        /// <summary>
        /// Mirrors EncryptGiftCardTypeQuery field for field with the same app_datakey; the two
        /// field lists must stay identical for every value to be restored.
        /// </summary>
        public static void DecryptGiftCardTypeQuery(List<Model.GiftCardTypeQuery> list)
        {
            foreach (Model.GiftCardTypeQuery giftCardType in list)
            {
                giftCardType.WebPageLoginUrl = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.WebPageLoginUrl, AppController.app_datakey);
                giftCardType.WebPageLoginUrl2 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.WebPageLoginUrl2, AppController.app_datakey);
                giftCardType.WebPageBalanceUrl = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.WebPageBalanceUrl, AppController.app_datakey);
                giftCardType.JsLoginPageFormat = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsLoginPageFormat, AppController.app_datakey);
                giftCardType.JsBalancePageFormat = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsBalancePageFormat, AppController.app_datakey);
                giftCardType.JsCardDetail = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsCardDetail, AppController.app_datakey);
                giftCardType.JsLoginButtonClick = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsLoginButtonClick, AppController.app_datakey);
                giftCardType.JsLoginButtonSelector = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsLoginButtonSelector, AppController.app_datakey);
                giftCardType.JsCardBalanceSelector = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsCardBalanceSelector, AppController.app_datakey);
                giftCardType.JsCardExpirySelector = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsCardExpirySelector, AppController.app_datakey);
                giftCardType.JsExtractionCallback = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.JsExtractionCallback, AppController.app_datakey);
                giftCardType.TestCardNumber = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.TestCardNumber, AppController.app_datakey);
                giftCardType.TestCardPassword = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.TestCardPassword, AppController.app_datakey);
                giftCardType.AccountLoginLogic = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.AccountLoginLogic, AppController.app_datakey);
                giftCardType.CardLoginLogic = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.CardLoginLogic, AppController.app_datakey);
                giftCardType.CardBalanceLogic = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCardType.CardBalanceLogic, AppController.app_datakey);

            }
        }

        //GiftCard
        public static void EncryptGiftCard(List<Model.GiftCard> list)
        {
            // Encrypts the card number, the password, the five extra card fields and CardLink with
            // app_encryptionpasscode, which is read once per call here rather than once per field
            // as in the card-type methods. GiftCardController.GiftCard_Save runs this on a
            // one-item list just before the database write.
            string passcode = AppController.app_encryptionpasscode;
            foreach (Model.GiftCard giftCard in list)
            {
                giftCard.CardNumber = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardNumber, passcode);
                giftCard.CardPassword = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardPassword, passcode);
                giftCard.CardField1 = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardField1, passcode);
                giftCard.CardField2 = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardField2, passcode);
                giftCard.CardField3 = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardField3, passcode);
                giftCard.CardField4 = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardField4, passcode);
                giftCard.CardField5 = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardField5, passcode);
                giftCard.CardLink = velrelor.lib.mob.Controller.EncryptionController.Encrypt(giftCard.CardLink, passcode);
            }
        }

        /// <summary>
        /// Undoes EncryptGiftCard on the same eight fields; GiftCard_GetList and GiftCard_Save call
        /// it only when DeviceSetting has both Purchase_Encryption and
        /// Purchase_Encryption_Initialized set.
        /// </summary>
        public static void DecryptGiftCard(List<Model.GiftCard> list)
        {
            string passcode = AppController.app_encryptionpasscode;
            foreach (Model.GiftCard giftCard in list)
            {
                giftCard.CardNumber = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardNumber, passcode);
                giftCard.CardPassword = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardPassword, passcode);
                giftCard.CardField1 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardField1, passcode);
                giftCard.CardField2 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardField2, passcode);
                giftCard.CardField3 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardField3, passcode);
                giftCard.CardField4 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardField4, passcode);
                giftCard.CardField5 = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardField5, passcode);
                giftCard.CardLink = velrelor.lib.mob.Controller.EncryptionController.Decrypt(giftCard.CardLink, passcode);

            }
        }

        public static void EncryptGiftCardImage(List<Model.GiftCardImage> list)
        {
            string passcode = AppController.app_encryptionpasscode;
            foreach (Model.GiftCardImage giftCardImage in list)
            {
                // The encrypted thumbnail goes into its own field and the plain buffer is dropped
                // right after, and the same happens to the full image below, so once this returns
                // only the encrypted copies remain on the object.
                giftCardImage.ThumbnailBlobEncrypt = velrelor.lib.mob.Controller.EncryptionController.EncryptByteArray(giftCardImage.ThumbnailBlob, passcode);
                giftCardImage.ThumbnailBlob = null;
                giftCardImage.ImageBlobEncrypt = velrelor.lib.mob.Controller.EncryptionController.EncryptByteArray(giftCardImage.ImageBlob, passcode);
                giftCardImage.ImageBlob = null;
            }
        }
        /// <summary>
        /// Rebuilds ThumbnailBlob and ImageBlob from the encrypted fields but leaves
        /// ThumbnailBlobEncrypt and ImageBlobEncrypt set, so after GiftCardImage_Save's encrypt,
        /// save and decrypt sequence the object carries both the plain and the encrypted buffers.
        /// </summary>
        public static void DecryptGiftCardImage(List<Model.GiftCardImage> list)
        {
            string passcode = AppController.app_encryptionpasscode;
            foreach (Model.GiftCardImage giftCardImage in list)
            {
                giftCardImage.ThumbnailBlob =   velrelor.lib.mob.Controller.EncryptionController.DecryptByteArray(giftCardImage.ThumbnailBlobEncrypt, passcode);
                giftCardImage.ImageBlob =       velrelor.lib.mob.Controller.EncryptionController.DecryptByteArray(giftCardImage.ImageBlobEncrypt, passcode);
            }
        }
    }
}
