using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.Resource;
using giftcardbal.ViewModel;
using lori.lib.mob.Control;
using lori.lib.mob.Controller;
using lori.lib.mob.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftCardQueryPage : ContentPage
    {
        public GiftCardQueryViewModel ViewModel => (GiftCardQueryViewModel) BindingContext;

        public bool IsQueryRestart { get; set; }

        public string GoToQueryPageAsync_Message { get; set; }

        GridLength oldHeight = 0;

        public GiftCardQueryPage(bool desktopMode = false)
        {
            InitializeComponent();

            // The web page calls back into the app under the name "localCallback".
            webViewer.AddLocalCallback("localCallback", CallBack);
            webViewer.DesktopMode = desktopMode;
            webViewer.OnNavigationCompleted += WebViewer_OnNavigationCompleted;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AdvertController.RenderAd(adMob, adMicrosoft,imgBanner);
            // A restarted query never counts toward or shows an interstitial.
            if (!AdvertController.IsAdFree() && !IsQueryRestart)
            {
                var rate = App.AdvertisementQueryRate;
                // Post-increment means the count before this visit is tested; with a rate of 3 the
                // advert shows on the visits where the old count is 1, 4, 7 and so on. A rate of
                // zero would throw on the modulo.
                if (App.AdvertisementQueryCount++ % rate == 1)
                {
                    var adResult = DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>(DependencyFetchTarget.GlobalInstance)
                        .ShowAd();
                    if (adResult)
                    {
                        App.AdvertisementCardCount = 0;

                        // When an interstitial was shown the rest of setup is skipped on every
                        // platform except UWP, leaving it for the next OnAppearing once the advert
                        // closes.
                        if (Device.RuntimePlatform != "UWP")
                            return;
                    }
                    else
                    {
                        // Undoing the increment keeps the counter on a showing slot, so the advert
                        // is tried again on the next visit.
                        App.AdvertisementQueryCount--;
                    }
                }
            }

            ViewModel.WebView = webViewer;
            var giftCard = ViewModel.GiftCard;

            // Everything below reads GiftCardType and QuerySetting, so setup stops here if either
            // is missing; the failure is reported inside the check.
            if (QuerySettingHasNull()) return;

            if (!App.MobileApp.WebJsAvailable())
            {
                btnFill.IsVisible = false;
            }

            GiftCardType giftCardType = giftCard.GiftCardType;
            // Query ids of 100 and above take the configured query path; below that only a
            // user-entered URL on card type 1 is handled.
            if (giftCardType.fk_GiftCardTypeQueryId >= 100)
            {
                var querySetting = ViewModel.GiftCardQuery.QuerySetting;

                //Account
                if (giftCardType.BalanceAccountLogin)
                    slAccount.IsVisible = true;

                //Password
                if (!string.IsNullOrWhiteSpace(querySetting.SettingPasswordLabel))
                    lbPassword.Text = querySetting.SettingPasswordLabel;

                //Field Label
                if (!string.IsNullOrWhiteSpace(giftCardType.BalanceFieldLabel))
                {
                    string actionJson = giftCardType.BalanceFieldLabel;
                    // BalanceFieldLabel holds a JSON list of field labels; the extra paste button
                    // is shown only when one of them has FieldKey1.
                    var fields = JsonConvert.DeserializeObject<List<GiftCardFieldLabel>>(actionJson);
                    if (fields.Exists(l => l.FieldKey == "FieldKey1"))
                        btnPasteField1.IsVisible = true;
                }

                // Desktop
                if (querySetting.SettingDesktopMode)
                {
                    webViewer.DesktopMode = true;
                }

                var url = "";
                // Inside this branch the id is at least 100, so this test never matches and
                // WebPageLoginUrl is always the one used.
                if (giftCardType.fk_GiftCardTypeQueryId == 3)
                {
                    url = giftCardType.BalanceOnlineUrlDisplay;
                }
                else
                {
                    url = querySetting.WebPageLoginUrl;
                }

                if (!string.IsNullOrWhiteSpace(url))
                {
                    webViewer.Source = url;
                    App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_FlowConnecting);
                }
                else
                {
                    App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_ErrorNoUrl);
                }


                if (querySetting.SettingDevelopMode)
                {
                    //Is Development Mode
                    btnDev.IsVisible = true;
                    if (string.IsNullOrWhiteSpace(querySetting.JsCardDetail))//None
                    {
                        btnDev.Source = FileController.ImagePath("iconquerydev.png");
                    }
                    else //Has customized js
                    {
                        btnDev.Source = FileController.ImagePath("iconquerydevyellow.png");
                    }
                }

                // The bar animates to 90% over five seconds as a loading cue; the navigation
                // handler is what ends it.
                await progress.ProgressTo(0.9, 5000, Easing.Linear);
            }
            else
            {
                if (giftCard.fk_GiftCardTypeId == 1)
                {
                    var url = giftCard.UserCardBalanceOnlineUrl;

                    if (HttpController.Browser_ValidateUrlFormat(url))
                    {
                        webViewer.Source = url;
                        lbBalanceUrl.Text = url;

                        App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_FlowConnecting);
                    }
                    else
                    {
                        App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_ErrorNoUrl);
                    }

                    progress.IsVisible = false;
                }
            }

            var isAskedHelp = await App.Database.AppSetting_Get(AppSettingKey.AskedHelp);
            // The help popup is shown once per install, never in demo mode or on macOS, and the
            // flag is saved only after the popup has been pushed.
            if (isAskedHelp.SettingValue != "true" && !App.IsDemoMode && Device.RuntimePlatform != Device.macOS)
            {
                var popup = new PopupHelpPage();
                popup.PopupHelpType = PopupHelpType.AppBalanceCheck;
                await PopupNavigation.Instance.PushAsync(popup);
                isAskedHelp.SettingValue = "true";
                await App.Database.AppSetting_Save(isAskedHelp);
            }
        }

        /// <summary>
        /// Returns true when the card type, the query or its setting is missing, after showing an
        /// alert and sending a crash report that records which of these was null.
        /// </summary>
        private bool QuerySettingHasNull()
        {
            var isNull = ViewModel.GiftCard.GiftCardType == null
                        || ViewModel.GiftCardQuery == null
                        || ViewModel.GiftCardQuery.QuerySetting == null;
            if (isNull)
            {
                App.MobileApp.LongAlert(AppResources.GiftCardQueryPage_SettingError);

                var gc = ViewModel.GiftCard;
                var gcQuery = ViewModel.GiftCardQuery;
                var pDic = new Dictionary<string, string>();

                pDic.Add("GiftCardTypeId", gc.fk_GiftCardTypeId.ToString());
                pDic.Add("GiftCardType", (gc.GiftCardType == null).ToString());
                pDic.Add("GoToQueryPageAsync_Message", GoToQueryPageAsync_Message);


                if (gc.GiftCardType!=null)
                {
                    pDic.Add("GiftCardType.fk_GiftCardTypeQueryId", gc.GiftCardType.fk_GiftCardTypeQueryId.ToString());
                }

                // QuerySetting is checked only when both parents are present, so the report never
                // dereferences a null query.
                if (gc.GiftCardType != null && gcQuery != null)
                {
                    pDic.Add("GiftCardQuery.QuerySetting", (gcQuery.QuerySetting == null).ToString());
                }

                ExceptionController.AzureCrash(new Exception( "Query Setting Error"), pDic);
            }

            return isNull;
        }

        bool editOn = false;
        void btnEdit_Clicked(object sender, EventArgs e)
        {

            if (!editOn)
            {
                ToggleEdit(true);
            }
            else
            {
                ToggleEdit(false);
            }

            editOn = !editOn;
        }

        /// <summary>
        /// Only one of the edit panel and the web view is visible at a time; the visible one takes
        /// the grid's current height and the hidden one drops to zero height.
        /// </summary>
        public void ToggleEdit(bool edit)
        {
            if (edit)
            {
                svEdit.IsVisible = true;
                svEdit.HeightRequest = gdQuery.Height;
                
                webViewer.IsVisible = false;
                webViewer.HeightRequest = 0;
            }
            else
            {
                svEdit.IsVisible = false;
                svEdit.HeightRequest = 0;
                
                webViewer.IsVisible = true;
                webViewer.HeightRequest = gdQuery.Height;
            }
        }

        async void btnScreenshot_Clicked(object sender, EventArgs e)
        {
            // Leaves edit mode first so the screenshot is of the web view and not of the edit
            // panel.
            ToggleEdit(false);

            var img = await webViewer.ScreenshotAsync("");
            var giftCardImage = new GiftCardImage();
            giftCardImage.ImageBlob = img;

            // The image is saved before the edit popup opens, so a screenshot is kept even if that
            // popup is dismissed.
            await GiftCardController.GiftCardImage_Save(giftCardImage);

            var imageView = new ImageEditViewModel
            {
                GiftCardImage = giftCardImage, Screenshot = true
            };

            App.ImageEditViewModel = imageView;
            var popup = new PopupImagePage(imageView, App.CurrentCard) {BindingContext = imageView};

            await PopupNavigation.Instance.PushAsync(popup);
        }

        async void btnBalanceUrl_Clicked(object sender, EventArgs e)
        {
            HttpController.Browser_OpenCardUrl(App.CurrentCard, "balanceonline");
        }

        async void btnRestart_Clicked(object sender, EventArgs e)
        {
            await NavController.GoToQueryPageAsync(Navigation,ViewModel.GiftCard, queryRestart: true);
        }

        async void btnReturn_Clicked(object sender, EventArgs e)
        {

            await NavController.Nav(Navigation,new GiftCardDetailPage());
        }

        void btnDev_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("", AppResources.GiftCardQueryPage_Dev, AppResources.AppYes, AppResources.AppNo))
                {
                    GiftCard giftCard = ViewModel.GiftCard;

                    var page = new SubmitCardPage()
                    {
                        BindingContext = giftCard
                    };

                    await NavController.NavWithoutCurrentPage(Navigation,page);
                }
            });

        }

        void btnHelp_Clicked(object sender, EventArgs e)
        {
            var popup = new PopupHelpPage();
            popup.PopupHelpType = PopupHelpType.AppBalanceCheck;
            PopupNavigation.Instance.PushAsync(popup);
        }

        void btnBug_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("", AppResources.GiftCardQueryPage_Bug, AppResources.AppYes, AppResources.AppNo))
                {
                    // The bug email carries the card type name and app information so that the
                    // failing query setup can be identified.
                    var content = $"EmailCode={EmailInfo.EmailBugCardQuery}\r\n" +
                                  $"CardType={ViewModel.GiftCard.GiftCardType.GiftCardTypeName}\r\n" +
                                  $"{AppController.Email_AppInfo()}\r\n";
                    App.MobileApp.SendEmail(AppController.app_email, AppController.app_name + " - " + EmailInfo.EmailBugCardQuery,
                        content, new List<EmailAttachment>());
                }
            });
        }

        async void ClipBoard(object sender, EventArgs e)
        {
            var imgBt = sender as ImageButton;
            // CommandParameter must be one of the field names PasteValueGet recognises; any other
            // name yields an empty string and nothing is copied.
            var value = PasteValueGet(ViewModel.GiftCard, imgBt.CommandParameter.ToString());
            if (!string.IsNullOrWhiteSpace(value))
            {
                await Clipboard.SetTextAsync(value);
                App.MobileApp.ShortAlert(string.Format(AppResources.CommonFunction_PasteStringType,
                    AppResources.Common_FieldCardPassword));
            }
        }

        async void btnFill_Clicked(object sender, EventArgs e)
        {
            //is element or JS exception
            try
            {
                var result = await ViewModel.GiftCardQuery.LoginPageFill(ViewModel);
                if (!result)
                {
                    App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_HintFill);
                }
            }
            catch (Exception ex)
            {
                DebugController.Log(ex);
            }
        }

        /// <summary>
        /// Maps a field name to the matching card value; an unknown name returns an empty string,
        /// while a known field that is unset may return null.
        /// </summary>
        public string PasteValueGet(GiftCard gc, string type)
        {
            var valueToPaste = "";
            switch (type)
            {
                case "CardNumber":
                    valueToPaste = gc.CardNumber;
                    break;
                case "CardPassword":
                    valueToPaste = gc.CardPassword;
                    break;
                case "CardField1":
                    valueToPaste = gc.CardField1;
                    break;
                case "CardField2":
                    valueToPaste = gc.CardField2;
                    break;
                case "CardField3":
                    valueToPaste = gc.CardField3;
                    break;
                case "CardField4":
                    valueToPaste = gc.CardField4;
                    break;
                case "CardField5":
                    valueToPaste = gc.CardField5;
                    break;
                case "AccountName":
                    valueToPaste = gc.AccountName;
                    break;
                case "AccountPassword":
                    valueToPaste = gc.AccountPassword;
                    break;
                case "AccountField1":
                    valueToPaste = gc.AccountField1;
                    break;
            }

            return valueToPaste;
        }

        /// <summary>
        /// Fills the web page's active input with the chosen card value and learns its selector.
        /// Returns true when the value was empty or a selector was saved, false when it fell back
        /// to a plain clipboard paste.
        /// </summary>
        async Task<bool> ManuallyPasteToTextBox(GiftCard gc, FieldItem field)
        {
            var valueToPaste = PasteValueGet(gc, field.FieldType);

            // Nothing to paste counts as done, so callers get true and no script runs.
            if (string.IsNullOrWhiteSpace(valueToPaste))
            {
                return true;
            }

            if (App.MobileApp.WebJsAvailable())
            {

                var js = FileController.ReadResourceFile("GiftCardQueryUserDetect.js");

                try
                {
                    // Serializing to JSON yields a quoted, escaped JavaScript string literal, so
                    // quotes or backslashes in a card value cannot break the injected script.
                    var jsValue = JsonConvert.SerializeObject(valueToPaste);
                    var selectJs = "";
                    // On every platform but iOS the target is whatever element has focus; on iOS
                    // inputCtr is left to be set by the detection script, so this line must not be
                    // added there.
                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        selectJs += @"
//alert(document.activeElement.tagName);
inputCtr = document.activeElement;
";
                    }

                    // Sets the value through the native HTMLInputElement setter and then
                    // dispatches a bubbling input event, so that pages which track field state in
                    // script see the change and not just a changed DOM value.
                    selectJs +=
                        $@"
if(inputCtr!=null)
{{
    inputCtr.value={jsValue};

    var nativeInputValueSetter = Object.getOwnPropertyDescriptor(window.HTMLInputElement.prototype, 'value').set;  
    nativeInputValueSetter.call(inputCtr, {jsValue});  
    var ev2 = new Event('input', {{ bubbles: true}});  
    inputCtr.dispatchEvent(ev2);
}}
";

                    // The resource script is appended after the fill step and must define
                    // LocateControl, whose result is read back as the selector stored on the card.
                    selectJs +=
                        $@"
{js}

var elDom = LocateControl();
elDom;
";


                    // The script's last expression, elDom, is what InjectJavascriptAsync returns;
                    // a result of "null" or blank means no control was located, so nothing is
                    // stored and the fallback paste below runs instead.
                    var cssVar = await webViewer.InjectJavascriptAsync(selectJs);
                    if (!string.IsNullOrWhiteSpace(cssVar) && cssVar != "null")
                    {
                        switch (field.FieldType)
                        {
                            case "CardNumber":
                                gc.CardNumberDom = cssVar;
                                break;
                            case "CardPassword":
                                gc.CardPasswordDom = cssVar;
                                break;
                            case "CardField1":
                                gc.CardField1Dom = cssVar;
                                break;
                            case "CardField2":
                                gc.CardField2Dom = cssVar;
                                break;
                            case "CardField3":
                                gc.CardField3Dom = cssVar;
                                break;
                            case "CardField4":
                                gc.CardField4Dom = cssVar;
                                break;
                            case "CardField5":
                                gc.CardField5Dom = cssVar;
                                break;
                            case "AccountName":
                                gc.AccountNameDom = cssVar;
                                break;
                            case "AccountPassword":
                                gc.AccountPasswordDom = cssVar;
                                break;
                            case "AccountField1":
                                gc.AccountField1Dom = cssVar;
                                break;
                        }

                        // The located selector is saved on the card so that a later automatic fill
                        // can reuse it; the clipboard is also set so the user can still paste by
                        // hand.
                        await GiftCardController.GiftCard_Save(gc, false);
                        await Clipboard.SetTextAsync(valueToPaste);

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    DebugController.Log(ex);
                }
            }

            // Fallback when script injection is unavailable, finds no control or throws: the value
            // goes to the clipboard and the platform paste is attempted, and false reports that no
            // selector was learned.
            await Clipboard.SetTextAsync(valueToPaste);
            App.MobileApp.ClipBoardPaste(valueToPaste);
            return false;
        }

        async void btnPasteNumber_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.GiftCard.CardNumber))
            {
                App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_PasteCardNumberValidate);
                return;
            }

            var field = new FieldItem("", "CardNumber", "");

            await ManuallyPasteToTextBox(ViewModel.GiftCard, field);
            var hint = AppResources.CommonFunction_PasteStringType + ". " + string.Format(
                AppResources.CommonFunction_PasteString,
                AppResources.Common_FieldCardNumber);
            App.MobileApp.ShortAlert(hint);
        }

        async void btnPastePin_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.GiftCard.CardPassword))
            {
                App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_PasteCardPinValidate);
                return;
            }

            var field = new FieldItem("", "CardPassword", "");
            await ManuallyPasteToTextBox(ViewModel.GiftCard, field);
            var hint = AppResources.CommonFunction_PasteStringType + ". " + string.Format(
                AppResources.CommonFunction_PasteString,
                AppResources.Common_FieldCardPassword);
            App.MobileApp.ShortAlert(hint);
        }

        async void btnPasteField1_Clicked(object sender, EventArgs e)
        {
            GiftCard card = ViewModel.GiftCard;

            List<FieldItem> fieldList = new List<FieldItem>();
            fieldList.Add(new FieldItem("", "CardNumber", card.CardNumber));
            fieldList.Add(new FieldItem("", "CardPassword", card.CardPassword));
            fieldList.Add(new FieldItem("", "CardField1", card.CardField1));
            fieldList.Add(new FieldItem("", "CardField2", card.CardField2));
            fieldList.Add(new FieldItem("", "CardField3", card.CardField3));
            fieldList.Add(new FieldItem("", "CardField4", card.CardField4));
            fieldList.Add(new FieldItem("", "CardField5", card.CardField5));
            fieldList.Add(new FieldItem("", "AccountName", card.AccountName));
            fieldList.Add(new FieldItem("", "AccountPassword", card.AccountPassword));
            fieldList.Add(new FieldItem("", "AccountField1", card.AccountField1));

            // Blank values are dropped before numbering, so the ids run 1..n over the remaining
            // fields only and match the number shown in the action sheet.
            fieldList.RemoveAll(i => string.IsNullOrWhiteSpace(i.Value));
            for (var i = 0; i < fieldList.Count; i++)
            {
                fieldList[i].Id = (i + 1).ToString();
                fieldList[i].Sequence = (i + 1).ToString() + ": ".ToString();
            }

            List<string> fieldListSelection = new List<string>();
            fieldListSelection.AddRange(fieldList.Select(i => i.Sequence + " " + i.Value));
            if (fieldListSelection.Count == 0)
            {
                App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_PasteValueValidate);
                return;
            }

            string selection =
                await Application.Current.MainPage.DisplayActionSheet("", AppResources.AppCancel, null,
                    fieldListSelection.ToArray());

            // A null selection comes from dismissing the sheet without choosing anything.
            if (selection == AppResources.AppCancel || selection == null)
            {
                return;
            }

            // The text before the first colon is the id given above, for example "3" from "3:
            // value", which picks the field back out of the list.
            var index = selection.Split(':')[0];

            var field = fieldList.FirstOrDefault(f => f.Id == index);
            await ManuallyPasteToTextBox(ViewModel.GiftCard, field);
            var hint = AppResources.CommonFunction_PasteStringType + " " +
                       string.Format(AppResources.CommonFunction_PasteString, "");
            App.MobileApp.ShortAlert(hint);
        }
    }
}
