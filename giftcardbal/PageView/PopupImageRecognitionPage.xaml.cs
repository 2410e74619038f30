/*
 * Crops a card image, sends it as a JPEG to a text-recognition service, and lets the user choose
 * which recognized lines make up a gift card's number and pin before saving them. OnContinue fills
 * TextList with one string per recognized line, and BindList turns that into numbered
 * SelectableData rows shown in listView. The toggle handlers read the rows' flags to build the
 * number and pin labels, and the up/down buttons swap a row's Order with its neighbour and
 * re-sort. OnSave copies changed label values into App.CurrentCard and the edit view model and
 * persists the card. imgCrop must be set before OnContinue runs, and BindList must have run before
 * the toggle and move handlers touch FeedbackList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

using Microsoft.ProjectOxford.Vision;
using Microsoft.ProjectOxford.Vision.Contract;

using giftcardbal.Control;
using giftcardbal.Controller;
using giftcardbal.Resource;
using lori.lib.mob.Model;
using velrelor.lib.mob.Controller;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupImageRecognitionPage : PopupPage
    {
        public PopupImageRecognitionPage()
        {
            this.InitializeComponent();

            // UWP gets a fixed content width of 500.
            if (Device.RuntimePlatform == Device.UWP) Content.WidthRequest = 500;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #region "Action Method"

        public List<string> TextList { get; set; }
        public ImageCropView imgCrop { get; set; }

        async void OnContinue(object sender, EventArgs e)
        {
            // When not ad-free, App.AdvertisementCardCount drops by one if an ad shows (only while
            // it is zero or more, so it can reach -1) and rises by one if none shows.
            if (!AdvertController.IsAdFree())
            {
                // check the advertisement
				var ad = Xamarin.Forms.DependencyService.Get<IAdInterstitial>();
                if (ad.ShowAd())
                {
                    if (App.AdvertisementCardCount >= 0) --App.AdvertisementCardCount;
                }
                else
                {
                    ++App.AdvertisementCardCount;
                }
            }
            lbProcessing.IsVisible = true;
            try
            {
                // The crop is encoded as JPEG and copied into a byte array so it can be handed to
                // the client as a stream.
                var imgSource = await imgCrop.GetImageAsJpegAsync(90, 0, 0, 0);
                var imgArray = FileController.GetByteArray(imgSource);
                using (var imgStream = new MemoryStream(imgArray))
                {
                    var client = new Microsoft.ProjectOxford.Vision.VisionServiceClient("YOUR_VISION_API_KEY");
                    var result = await client.RecognizeTextAsync(imgStream);

                    // Lines from all regions are flattened in returned order, and each line's
                    // words are joined with no separator, so "1234 5678" becomes "12345678".
                    // Aggregate without a seed throws on a line with no words, which lands in the
                    // catch below.
                    TextList = result.Regions.SelectMany(region => region.Lines)
                        .Select(line => line.Words.Select(w => w.Text).Aggregate((x, y) => x + y)).ToList();

                    // The panels switch only on success; after an exception the processing label
                    // stays visible and only the alert is shown.
                    slLoading.IsVisible = false;
                    slAction.IsVisible = true;

                    BindList();
                }
            }
            catch (Exception ex)
            {
                App.MobileApp.ShortAlert(AppResources.AppError + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds FeedbackList from TextList on every call, so earlier toggles and reordering are
        /// lost. With the all-text switch off, each line keeps only its digits and digit-free lines
        /// are dropped, e.g. "No. 12-34" becomes "1234" and "PIN" disappears.
        /// </summary>
        void BindList()
        {
            FeedbackList = new List<SelectableData<FeedbackItem>>();
            List<string> lines = new List<string>();

            if (swOptionAllText.IsToggled)
                lines.AddRange(TextList);
            else
            {
                foreach (var str in TextList)
                {
                    var s = Regex.Replace(str, "[^0-9]", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        lines.Add(s);
                }
            }

            // create list
            foreach (var str in lines)
            {
				// Per-platform widths replace the 40/25 defaults; other platforms keep the
				// defaults.
				var fb = new SelectableData<FeedbackItem>() { Data = new FeedbackItem() { Text = str } };

				if (Device.RuntimePlatform == Device.UWP)
				{
					fb.ToggleWidth = 50;
					fb.ArrowWidth = 50;
				}
				else if (Device.RuntimePlatform == Device.iOS)
				{
					fb.ToggleWidth = 50;
					fb.ArrowWidth = 30;
				}
				else if (Device.RuntimePlatform == Device.Android)
				{
					fb.ToggleWidth = 45;
					fb.ArrowWidth = 30;
				}
				
				FeedbackList.Add(fb);
            }

            // Order runs 1, 2, 3 in list order; the move buttons depend on these values staying
            // consecutive.
            int order = 1;
            FeedbackList.ForEach(f => f.Order = order++);
                
            // sort items
            listView.ItemsSource = FeedbackList.OrderBy(f => f.Order);
        }

        void OnClose(object sender, EventArgs e)
        {
            // Popping only with a non-empty stack avoids popping when no popup is shown.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
        }

        public List<SelectableData<FeedbackItem>> FeedbackList { get; set; }

        async void CardNumber_Toggled(object sender, ToggledEventArgs e)
        {
            // Selected number rows are joined by Order, not list position: "1234" at Order 2 and
            // "5678" at Order 1 give "56781234". No selection clears the label.
            var numberList = FeedbackList.Where(f => f.IsCardNumber).OrderBy(f => f.Order).ToList();
            if (numberList.Count > 0)
            {
                string str = numberList.Select(f => f.Data.Text).Aggregate((x, y) => x + y);
                lbNumber.Text = str;
            }
            else
                lbNumber.Text = "";
        }
        async void CardPin_Toggled(object sender, ToggledEventArgs e)
        {
            // Only the first selected pin row in FeedbackList's list order is used, which
            // reordering does not change; any other selected pins are ignored.
            var numberList = FeedbackList.Where(f => f.IsCardPin).ToList();
            if (numberList.Count > 0)
            {
                string str = numberList.First(r => r.IsCardPin).Data.Text;
                lbPin.Text = str;
            }
            else
                lbPin.Text = "";
        }
        async void OnSave(object sender, EventArgs e)
        {
            // Values come from the labels, so saving works from whatever the toggles last
            // produced.
            string number = lbNumber.Text;
            string pin = lbPin.Text;

            bool isSaved = false;

            // A field is written only if non-blank and different from the stored value, so a blank
            // label never clears it; the save runs only when at least one field changed.
            if (!string.IsNullOrWhiteSpace(number) && App.CurrentCard.CardNumber != number)
            {
                App.CurrentCard.CardNumber = number;
                App.ImageEditViewModel.CardNumber = number;
                isSaved = true;
            }
            if (!string.IsNullOrWhiteSpace(pin) && App.CurrentCard.CardPassword != pin)
            {
                App.CurrentCard.CardPassword = pin;
                App.ImageEditViewModel.CardPassword = pin;
                isSaved = true;
            }

            if (isSaved)
            {
                await GiftCardController.GiftCard_Save(App.CurrentCard, false);
                App.GiftCardEditViewModel = null;
                App.MobileApp.ShortAlert(AppResources.AppSaved);
            }
        }

        /// <summary>
        /// Swaps Order with the row one above; a row at Order 1 finds no match and the list is just
        /// re-sorted. Failures are reported with the list count and the item's Order.
        /// </summary>
        void btnUp_Clicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            var item = btn.CommandParameter as SelectableData<FeedbackItem>;
            try
            {
                var selectedItem = FeedbackList.FirstOrDefault(f => f.Order == item.Order - 1);
                if (selectedItem != null)
                {
                    int order = item.Order;
                    item.Order = selectedItem.Order;
                    selectedItem.Order = order;
                }

                // sort items
                listView.ItemsSource = FeedbackList.OrderBy(f => f.Order);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("FeedbackList", FeedbackList == null ? "null" : FeedbackList.Count.ToString());
                paras.Add("item", item == null ? "null" : item.Order.ToString());
                ExceptionController.AzureCrash(ex, paras);
            }
        }

        /// <summary>
        /// Mirror of btnUp_Clicked: swaps with the row whose Order is one higher, and the last row
        /// stays put.
        /// </summary>
        void btnDown_Clicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            var item = btn.CommandParameter as SelectableData<FeedbackItem>;
            try
            {
                var selectedItem = FeedbackList.FirstOrDefault(f => f.Order == item.Order + 1);
                if (selectedItem != null)
                {
                    int order = item.Order;
                    item.Order = selectedItem.Order;
                    selectedItem.Order = order;
                }

                // sort items
                listView.ItemsSource = FeedbackList.OrderBy(f => f.Order);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("FeedbackList", FeedbackList == null ? "null" : FeedbackList.Count.ToString());
                paras.Add("item", item == null ? "null" : item.Order.ToString());
                ExceptionController.AzureCrash(ex, paras);
            }
        }
        /// <summary>
        /// Switching between all text and digits only rebuilds the rows from TextList.
        /// </summary>
        void SwOptionAllText_Toggled(object sender, ToggledEventArgs e)
        {
            BindList();
        }

        #endregion

        public class FeedbackItem
        {
            public string Text { get; set; }
        }

        /// <summary>
        /// Wraps one recognized line with its number/pin flags, display Order and per-row widths;
        /// Me returns the instance itself.
        /// </summary>
        public class SelectableData<T>
        {
            public int ToggleWidth { get; set; } = 40;
            public int ArrowWidth { get; set; } = 25;
            

            public T Data { get; set; }
            public bool IsCardPin { get; set; }
            public bool IsCardNumber { get; set; }

            public int Order { get; set; }

            public SelectableData<T> Me
            {
                get { return this; }
            }
        }
    }
}
