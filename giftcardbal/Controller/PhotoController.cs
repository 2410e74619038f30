/*
 * Gets an image for card submission from the camera or the photo library. PhotoOption shows an
 * action sheet and routes to TakePhoto or PickPhoto. Both check device support, call the Media
 * plugin with the same compression and size limits, and show an alert and return null when the
 * device lacks support or the plugin throws. A null from any of the three means no image, so
 * callers must check for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    public static class PhotoController
    {
        /// <summary>
        /// Folder names passed as the Directory for captured photos; they are plain static fields,
        /// so other code can reassign them.
        /// </summary>
        public static string FOLDER_SUBMIT = "Submit";
        public static string FOLDER_CARD = "Card";

        public static async Task<MediaFile> PhotoOption(Page page, string folder)
        {
            var menu = new List<string>
            {
                Resource.AppResources.SubmitCardPage_TakePhoto,
                Resource.AppResources.SubmitCardPage_PickPhoto,
            };
            var action = await page.DisplayActionSheet("", Resource.AppResources.AppCancel, null, menu.ToArray());
            // A null result, as when the sheet is closed without a choice, is handled the same as
            // Cancel.
            if (action == Resource.AppResources.AppCancel || action == null) return null;

            if (action == Resource.AppResources.SubmitCardPage_TakePhoto)
            {
                var file = await TakePhoto(page, FOLDER_SUBMIT);
                if (file != null) return file;
            }
            else
            {
                var file = await PickPhoto(page);
                if (file != null) return file;
            }
            return null;
        }

        public static async Task<MediaFile> TakePhoto(Page page, string folder)
        {
            try
            {
                if (!CrossMedia.Current.IsTakePhotoSupported)
                {
                    await page.DisplayAlert("", Resource.AppResources.SubmitCardPage_TakePhotoError, Resource.AppResources.AppOk);
                    return null;
                }
                // SaveToAlbum false keeps the captured photo out of the device gallery.
                return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = folder,
                    SaveToAlbum = false,
                    CompressionQuality = 75, ///overall compression quality 1-100, default 92.
                    CustomPhotoSize = 75, // allows this 1-100 percentage scale and quality to match the original photo.
                    PhotoSize = PhotoSize.MaxWidthHeight, // MaxWidthHeight and CustomPhotoSize
                    MaxWidthHeight = 1500, // limit to 1500px width and height measured on the long side of photo.
                    DefaultCamera = CameraDevice.Rear
                });
            }
            catch (Exception)
            {
                // Any exception is ended here after the alert, so the caller sees null rather than
                // an error.
                await page.DisplayAlert("", Resource.AppResources.SubmitCardPage_TakePhotoError, Resource.AppResources.AppOk);
            }
            return null;
        }

        public static async Task<MediaFile> PickPhoto(Page page)
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await page.DisplayAlert("", Resource.AppResources.SubmitCardPage_PickPhotoError, Resource.AppResources.AppOk);
                    return null;
                }
                // Uses the same size and compression as TakePhoto, so picked and captured images
                // reach the same limits.
                return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    CompressionQuality = 75, ///overall compression quality 1-100, default 92.
                    CustomPhotoSize = 75, // allows this 1-100 percentage scale and quality to match the original photo.
                    PhotoSize = PhotoSize.MaxWidthHeight, // MaxWidthHeight and CustomPhotoSize
                    MaxWidthHeight = 1500, // limit to 1500px width and height measured on the long side of photo.
                });
            }
            catch (Exception)
            {
                // Any exception is ended here after the alert, and the method falls through to
                // return null.
                await page.DisplayAlert("", Resource.AppResources.SubmitCardPage_PickPhotoError, Resource.AppResources.AppOk);
            }
            return null;
        }
    }
}
