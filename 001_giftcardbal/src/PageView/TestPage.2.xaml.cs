using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using giftcardbal.Model;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{			
	public partial class TestPage : ContentPage
	{
		public async Task CreateCardAsync(int gcId, string userCardName, string gcNumber, string gcPassword, string photo = "", string receipt = "")
        {
            // 1 marks "no front photo"; the front image key is only set when the id differs from
            // 1.
            int photoid = 1;
            if (!string.IsNullOrWhiteSpace(photo))
            {
                var gci = new GiftCardImage();
                // Both blobs hold the same decoded bytes, so no separate thumbnail is made. Text
                // that is not valid base64 throws FormatException before anything is saved.
                gci.ThumbnailBlob = Convert.FromBase64String(photo);
                gci.ImageBlob = Convert.FromBase64String(photo);
                await GiftCardController.GiftCardImage_Save(gci, "");
                // The id is read from the image after the save, so the save must finish first.
                photoid = gci.GiftCardImageId;
            }
            int rid = 1;
            if (!string.IsNullOrWhiteSpace(receipt))
            {
                var gci = new GiftCardImage();
                gci.ThumbnailBlob = Convert.FromBase64String(receipt);
                gci.ImageBlob = Convert.FromBase64String(receipt);
                await GiftCardController.GiftCardImage_Save(gci, "");
                rid = gci.GiftCardImageId;
            }
            var type = GiftCardTypeController.GiftCardTypeList.FirstOrDefault(g => g.GiftCardTypeId == gcId);
            var gc = new GiftCard();
            gc.fk_GiftCardTypeId = type.GiftCardTypeId;
            gc.GiftCardType = type;
            gc.CardName = "";
            // Only card type 1 keeps the user's card name; other types save an empty name.
            if (gc.fk_GiftCardTypeId == 1)
            {
                gc.CardName = userCardName;
            }
            gc.CardNumber = gcNumber;
            gc.CardPassword = gcPassword;
            if (photoid != 1) { 
                gc.fk_GiftCardImageId_PhotoFront = photoid;
            }
            if (rid != 1)
            {
                gc.fk_GiftCardImageId_PhotoReceipt = rid;
            }

            await GiftCardController.GiftCard_Save(gc, true);
        }
	}
}
