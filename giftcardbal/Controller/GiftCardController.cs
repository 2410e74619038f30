/*
 * Loads, saves and deletes the user's gift cards and their images through App.Database, applying
 * EncryptionModelController when DeviceSetting has both Purchase_Encryption and
 * Purchase_Encryption_Initialized set. Writes encrypt the object, save it, then decrypt it again,
 * so callers keep working with plain values; reads decrypt after loading. Card lists can also get
 * a front-photo image source built from each card's stored image, and AppLink_Get builds a
 * deep-link entry for one card.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    public class GiftCardController
    {

        public static async Task<List<Model.GiftCard>> GiftCard_GetList(bool loadImage = false)
        {
            List<Model.GiftCard> giftCardList = null;
            try
            {

                giftCardList = await App.Database.GiftCard_GetList();


                if (loadImage)
                {
                    // Only cards with a positive fk_GiftCardImageId_PhotoFront get an image; each
                    // one is fetched, and decrypted when needed, by GiftCardImage_Get, one at a
                    // time.
                    foreach (Model.GiftCard gc in giftCardList.FindAll(g => g.fk_GiftCardImageId_PhotoFront > 0))
                    {
                        Model.GiftCardImage gci = await GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoFront);
                        if (gci != null)
                        {
                            // The thumbnail is preferred and the full image is the fallback. The
                            // lambda makes a fresh MemoryStream over the same bytes each time the
                            // image source is opened.
                            if (gci.ThumbnailBlob != null)
                                gc.PhotoFrontImageSource = ImageSource.FromStream(() => new MemoryStream(gci.ThumbnailBlob));
                            else
                                gc.PhotoFrontImageSource = ImageSource.FromStream(() => new MemoryStream(gci.ImageBlob));
                        }
                    }

                }


                // Cards are decrypted after the image step; this check tolerates a null
                // DeviceSetting and then returns the cards as loaded.
                if(AppController.DeviceSetting !=null && AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
                {
                    Controller.EncryptionModelController.DecryptGiftCard(giftCardList);
                }


                return giftCardList;


            }
            catch (System.Exception ex)
            {
                // The extras record which of the three objects was null at the failure, then the
                // exception is rethrown unchanged to the caller.
                System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();
                extras.Add("App.Database", (App.Database == null).ToString());
                extras.Add("giftCardList", (giftCardList == null).ToString());
                extras.Add("AppController.DeviceSetting", (AppController.DeviceSetting == null).ToString());
                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, extras);
                throw;
            }
        }

        /// <summary>
        /// Requires AppController.DeviceSetting to be set. UpdateTime is stamped with local time on
        /// every save.
        /// </summary>
        public static async Task<bool> GiftCard_Save(Model.GiftCard giftCard, bool isNewItem = false)
        {
            if(AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
            {
                Controller.EncryptionModelController.EncryptGiftCard(new List<Model.GiftCard>() {giftCard });
            }

            giftCard.UpdateTime = System.DateTime.Now;

            // If the database save throws, the decrypt below is not reached and the caller's
            // object keeps its encrypted values.
            await App.Database.GiftCard_Save(giftCard);


            if (AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
            {
                // Decrypting afterwards returns the caller's object to plain text, so it can still
                // be shown or edited after saving.
                Controller.EncryptionModelController.DecryptGiftCard(new List<Model.GiftCard>() { giftCard });
            }

            return true;
        }


        public static async Task<bool> GiftCard_Delete(Model.GiftCard item)
        {
            // The database row goes first; a failure while cancelling notifications is reported
            // and swallowed, so the method still returns true.
            await App.Database.GiftCard_Delete(item);

            try
            {

                // Each card owns the four reminder ids CardReminder gives it (GiftCardId*10+5 to
                // GiftCardId*10+8).
                int reminderId = item.GiftCardId * 10 + 5;
                // For GiftCardId 12 these four calls cancel ids 125, 126, 127 and 128.
                Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(reminderId);
                Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(reminderId+1);
                Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(reminderId+2);
                Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(reminderId+3);
            }
            catch(System.Exception ex)
            {
                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex,new System.Collections.Generic.Dictionary<string, string>());
            }

            return true;
        }



        public static async Task<Model.GiftCardImage> GiftCardImage_Get(int imageId)
        {
            
            // When encryption is on, the image comes back with ThumbnailBlob and ImageBlob
            // restored from their encrypted fields; otherwise it is returned as stored.
            Model.GiftCardImage giftCardImage = await App.Database.GiftCardImage_Get(imageId);

            if (AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
            {
                EncryptionModelController.DecryptGiftCardImage(new List<Model.GiftCardImage>() { giftCardImage });
            }

            return giftCardImage;
        }

        public static async Task<bool> GiftCardImage_Save(Model.GiftCardImage gcImage, string diskPath = "")
        {
            // A disk path replaces ImageBlob with the file re-encoded as JPEG at quality 80; if
            // loading fails the error is reported and any ImageBlob already on the object is kept.
            if (!string.IsNullOrWhiteSpace(diskPath))
            {
                try
                {
                    // Get the jpeg image as a stream.
                    var stream = await FFImageLoading.ImageService.Instance.LoadFile(diskPath).AsJPGStreamAsync(80);
                    byte[] bytes = FileController.GetByteArray(stream);
                    gcImage.ImagePath = diskPath;
                    gcImage.ImageBlob = bytes;
                }
                catch (System.Exception ex)
                {
                    velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, "diskPath", diskPath);
                }
            }


            if (gcImage.ImageBlob != null )
            {
                try
                {
                    // The thumbnail is the full image downsampled to 150 by 150 and re-encoded as
                    // JPEG at quality 80; a failure here is reported with the blob length, and the
                    // save goes on with ThumbnailBlob unchanged.
                    Stream downsampled = await FFImageLoading.ImageService.Instance.LoadStream(cancel =>  Task.FromResult((Stream)new MemoryStream(gcImage.ImageBlob))).
                        WithCache(CacheType.Disk).DownSample(150, 150).AsJPGStreamAsync(80);
                    gcImage.ThumbnailBlob = FileController.GetByteArray(downsampled);
                }
                catch (System.Exception ex)
                {
                    velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, 
                        "ImageBlob", (gcImage.ImageBlob == null)?"null":gcImage.ImageBlob.Length.ToString());
                }

            }


            if (AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
            {
                // Encryption moves both buffers into the Encrypt fields and nulls the plain ones;
                // the decrypt after the save restores them on the caller's object.
                Controller.EncryptionModelController.EncryptGiftCardImage(new List<Model.GiftCardImage>() { gcImage });
            }

            await App.Database.GiftCardImage_Save(gcImage);


            if (AppController.DeviceSetting.Purchase_Encryption && AppController.DeviceSetting.Purchase_Encryption_Initialized)
            {
                Controller.EncryptionModelController.DecryptGiftCardImage(new List<Model.GiftCardImage>() { gcImage });
            }

            return true;
        }

        public static void AppLink_Save(Model.GiftCard card)
        {
            
        }

        public static void AppLink_Delete(Model.GiftCard item)
        {
   
        }

        public static AppLinkEntry AppLink_Get(Model.GiftCard item)
        {
            // item.GiftCardType must be non-null. The link is app_applink followed by edit?id= and
            // the card id, so card 12 gives app_applink plus "edit?id=12"; RelativeOrAbsolute
            // accepts app_applink in either form.
            AppLinkEntry entry = new AppLinkEntry
            {
                Title = item.GiftCardType.GiftCardTypeName + " Balance",
                Description = "card " + item.CardNumberDisplay,
                AppLinkUri = new System.Uri(string.Format(AppController.app_applink + "edit?id={0}", item.GiftCardId.ToString()), System.UriKind.RelativeOrAbsolute),
                IsLinkActive = true,
                Thumbnail = ImageSource.FromFile("icon.png"),
                KeyValues =
                {
                    {"contentType", "GiftCardDetailPage"},
                    {"appName", AppController.app_name},
                    {"companyName", "GCB"}
                }
            };

            return entry;
        }
    }


}
