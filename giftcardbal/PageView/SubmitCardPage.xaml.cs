/*
 * Lets the user email a gift card's details, along with optional photos of its front and back.
 * When the page appears, it shows ads. If the binding context is a GiftCard, it fills lbCard with
 * the card type, number, password and app info. Tapping either image opens the photo option,
 * previews the chosen photo and stores its path. The email button builds the body from lbCard,
 * adds the optional message, and attaches whichever photos were picked.
 */
using giftcardbal.Util;
using giftcardbal.Control;
using giftcardbal.Controller;
using lori.lib.mob.Model;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitCardPage : ContentPage
    {

        /// <summary>
        /// Paths of the picked photos. They stay null until a photo is chosen, and btnEmail_Clicked
        /// reads them to build the attachments.
        /// </summary>
        string fileFront { get; set; }
        string fileBack { get; set; }

        public SubmitCardPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AdvertController.RenderAd(adMob, adMicrosoft, imgBanner);

            // Only a GiftCard context fills lbCard. With any other context, the label keeps its
            // XAML text, which may be empty.
            if (BindingContext is giftcardbal.Model.GiftCard card)
            {
                string txt = Resource.AppResources.Common_FieldCardType + "=" + card.GiftCardTypeName
                            + "\r\n" + Resource.AppResources.Common_FieldCardNumber + "=" + card.CardNumber
                            + "\r\n" + Resource.AppResources.Common_FieldCardPassword + "=" + card.CardPassword
                            + "\r\n" + AppController.Email_AppInfo() + "\r\n";
                lbCard.Text = txt;
            }
        }

        private async void imageFront_Tapped(object sender, EventArgs e)
        {
            var file = await PhotoAction();
            if (file != null)
            {
                fileFront = file.Path;
                // The stream factory disposes the MediaFile after opening its stream. fileFront
                // keeps the path for the email attachment.
                imageFront.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();
                    file.Dispose();
                    return stream;
                });
            }
        }

        private async void imageBack_Tapped(object sender, EventArgs e)
        {
            var file = await PhotoAction();
            if (file != null)
            {
                fileBack = file.Path;
                imageBack.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();
                    file.Dispose();
                    return stream;
                });
            }
        }

        /// <summary>
        /// For select photo action .
        /// </summary>
        public async Task<MediaFile> PhotoAction()
        {
            return await PhotoController.PhotoOption(this, PhotoController.FOLDER_SUBMIT);
        }
        private async void btnEmail_Clicked(object sender, EventArgs e)
        {
            // Both photos are required only when lbCard has no text. With card text present, the
            // email can go without any photos.
            if (string.IsNullOrEmpty(lbCard.Text))
            {
                if (string.IsNullOrEmpty(fileFront) || string.IsNullOrEmpty(fileBack))
                {
                    await DisplayAlert("", Resource.AppResources.SubmitCardPage_EmailPhotoCheck, Resource.AppResources.AppOk);
                    return;
                }
            }
            List<EmailAttachment> lsFile = new List<EmailAttachment>();
            // Each photo is checked on its own, so picking one photo gives a single attachment.
            if (fileFront != null)
            {
                lsFile.Add(new EmailAttachment(fileFront, "image/jpeg", false));
            }
            if (fileBack != null)
            {
                lsFile.Add(new EmailAttachment(fileBack, "image/jpeg", false));
            }

            // The same EmailAppCardSubmit code starts the body and is used in the subject line.
            string body = "EmailCode=" + EmailInfo.EmailAppCardSubmit + "\r\n";
            body += lbCard.Text + "\r\n\r\n";
            if (!String.IsNullOrWhiteSpace(etMessage.Text))
            {
                body += etMessage.Text + "\r\n\r\n";
            }
            App.MobileApp.SendEmail(AppController.app_email, AppController.app_name + " - " + EmailInfo.EmailAppCardSubmit, body, lsFile);
        }


    }
}
