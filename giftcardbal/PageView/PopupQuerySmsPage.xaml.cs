/*
 * Shows a popup that builds and sends a balance-check SMS, or places a missed call, for the
 * current gift card. On appearing, it decrypts and parses the card type's SMS settings and picks
 * the entry whose label matches ActionType. It then splits that entry's template into fixed text
 * and placeholder rows for the list. Leaving an entry rebuilds the message from those rows. Every
 * action button and the rebuild store the phone number and text on App.CurrentCard and save the
 * card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using giftcardbal.Model;
using giftcardbal.Controller;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupQuerySmsPage : PopupPage
    {
        /// <summary>
        /// Must be set before the page appears, because BindList uses it to choose which SMS
        /// setting to show.
        /// </summary>
        public String ActionType { get; set; }

		public PopupQuerySmsPage()
		{
			InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP)
            {
                this.Content.WidthRequest = 500;
            }

		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BindList();
        }

        public GiftCardTypeSms SmsSetting { get; set; }
        /// <summary>
        /// Rebuilds SmsList from scratch on each appearance, so rows from an earlier display are
        /// discarded rather than duplicated.
        /// </summary>
        private void BindList()
        {
            SmsList = new List<SelectableData<SmsItem>>();

            var jsonSms = App.CurrentCard.GiftCardType.BalanceSmsJson;
            jsonSms = velrelor.lib.mob.Controller.EncryptionController.Decrypt(jsonSms, AppController.app_datakey);

            // Leaves the labels and list untouched when the decrypted settings are blank.
            if (string.IsNullOrWhiteSpace(jsonSms))
            {
                return;
            }

            var smsListSetting = JsonConvert.DeserializeObject<List<GiftCardTypeSms>>(jsonSms);
            SmsSetting = smsListSetting.FirstOrDefault(s => s.SmsLabel == this.ActionType);

            lbQueryType.Text = SmsSetting.SmsLabel;
            lbQueryTemplate.Text = SmsSetting.SmsTemplate;
            lbQuerySample.Text = SmsSetting.SmsExample;
            lbQueryDescription.Text = SmsSetting.SmsNote;
            lbSmsPhone.Text = SmsSetting.SmsNumber;

            // The capture group makes Regex.Split keep each {…} placeholder as its own piece, and
            // whitespace-only pieces are dropped. For example, "BAL {Card:0000} {PIN}" yields "BAL
            // ", "{Card:0000}" and "{PIN}".
            var smsTemplateFormat = Regex.Split(SmsSetting.SmsTemplate, "({.*?})").Where(f=>!string.IsNullOrWhiteSpace(f)).ToList();
            foreach (var f in smsTemplateFormat)
            {
                var smsTemplateDisplay = new SmsItem();

                //check is contain zero number format pattern '0000'
                if (f.IndexOf(":") >= 0)
                {
                    // The number of zeros sets the digit count shown. "{Card:0000}" becomes
                    // "{Card}(Last 4)", though every '0' in the piece is removed, not only those
                    // after the colon.
                    int zeroCount = f.Count(c => c == '0');
                    smsTemplateDisplay.Display = f.Replace("0", "").Replace(":", "") + "(Last " + zeroCount.ToString() + ")";
                }
                else
                {
                    smsTemplateDisplay.Display = f;
                }
                // check is variable or fixed string
                if (f.IndexOf("{") >= 0)
                {
                    // Only placeholder rows get IsVisible, which makes the user's Input replace
                    // Display when Entry_Unfocused rebuilds the text.
                    smsTemplateDisplay.IsVisible = true;
                }
                var templateSelect = new SelectableData<SmsItem>()
                {
                    Data = smsTemplateDisplay
                };
                SmsList.Add(templateSelect);
            }

            // A MissCall setting hides the SMS builder and send button and shows only the dial
            // button.
            if (SmsSetting.SmsType == "MissCall")
            {
                this.lbSmsText.Text = "MissCall";
                this.btnSendSMS.IsVisible = false;
                this.btnMissCall.IsVisible = true;
                this.slSmsBuilder.IsVisible = false;
            }
            else
            {
                this.btnSendSMS.IsVisible = true;
                this.btnMissCall.IsVisible = false;

                bool isSmsAvailable = smsTemplateFormat.Exists(f => f.IndexOf("{") >= 0);
                // Previously saved user text takes priority. Otherwise, a template with no
                // placeholders is shown as the ready-made message.
                if (!string.IsNullOrWhiteSpace(App.CurrentCard.UserQuerySmsText))
                {
                    this.lbSmsText.Text = App.CurrentCard.UserQuerySmsText;
                }
                else if (!isSmsAvailable)
                {
                    this.lbSmsText.Text = SmsSetting.SmsTemplate;
                }

                this.slSmsBuilder.IsVisible = isSmsAvailable;
            }
            this.listView.ItemsSource = this.SmsList;
            // Sizes the list at 50 units per template piece.
            this.listView.HeightRequest= smsTemplateFormat.Count * 50;
        }

        private void OnClose(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync(true);
            }
        }

		/// <summary>
		/// Saves the current phone and message on the card without sending anything.
		/// </summary>
		private async void btnSave_Click(object sender, EventArgs e)
		{
            App.CurrentCard.UserQuerySmsPhone = lbSmsPhone.Text;
            App.CurrentCard.UserQuerySmsText = lbSmsText.Text;

            await GiftCardController.GiftCard_Save(App.CurrentCard, false);
		}
		private async void btnSendSMS_Click(object sender, EventArgs e)
		{
            App.CurrentCard.UserQuerySmsPhone = lbSmsPhone.Text;
            App.CurrentCard.UserQuerySmsText = lbSmsText.Text;

            await GiftCardController.GiftCard_Save(App.CurrentCard, false);

            // The card is saved before the platform SMS composer opens with the shown text and
            // number.
            await Xamarin.Essentials.Sms.ComposeAsync(new SmsMessage(lbSmsText.Text, new[] { lbSmsPhone.Text }));
		}
		private async void btnMissCall_Click(object sender, EventArgs e)
		{
            App.CurrentCard.UserQuerySmsPhone = lbSmsPhone.Text;
            // Stores the fixed marker "MissCall" instead of the label text, matching what BindList
            // shows for this type.
            App.CurrentCard.UserQuerySmsText = "MissCall";

            await GiftCardController.GiftCard_Save(App.CurrentCard, false);
             
            try
            {
                // Dialer failures are swallowed so the already-saved card state stands.
                PhoneDialer.Open(lbSmsPhone.Text);
            }
            catch(Exception)
            {
                //do nothing
            }
        }
        private async void btnInfo_Click(object sender, EventArgs e)
        {
            this.gridInfo.IsVisible = !this.gridInfo.IsVisible;
        }

        private async void btnHelp_Click(object sender, EventArgs e)
        {
            PopupHelpPage popup = new PopupHelpPage();
            popup.PopupHelpType = PopupHelpType.AppBalanceCheckSms;
            await PopupNavigation.Instance.PushAsync(popup);
        }

        public List<SelectableData<SmsItem>> SmsList { get; set; }

        public class SmsItem
        {
            public String Display { get; set; }

            public String Input { get; set; }

            public Boolean IsVisible { get; set; }
        }

        public class SelectableData<T>
        {
            public T Data { get; set; }
        }
        private async void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // Joins the rows with single spaces, using trimmed Input for placeholders and Display
            // for fixed text, so "BAL " plus input "1234" gives "BAL 1234".
            var smsList = this.SmsList.ToList();

            // Aggregate without a seed needs at least one element, so an empty list clears the
            // text instead.
            if (smsList.Count > 0)
            {
                var smsText = smsList.Select(f => f.Data.IsVisible ? f.Data.Input : f.Data.Display)
                    .Select(f=>f==null ?"" : f.ToString().Trim())
                    .Aggregate((x, y) => x + " " + y);

                this.lbSmsText.Text = smsText;
                App.CurrentCard.UserQuerySmsPhone = lbSmsPhone.Text;
                App.CurrentCard.UserQuerySmsText = smsText;

                // Saves on every unfocus, so the built text survives even if no button is pressed.
                await GiftCardController.GiftCard_Save(App.CurrentCard, false);
            }
            else
            {
                this.lbSmsText.Text = "";
            }
        }
    }
}
