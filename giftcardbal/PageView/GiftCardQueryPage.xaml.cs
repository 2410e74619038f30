/*
 * Runs the balance-check screen for one gift card. It loads a merchant page into an embedded web
 * view, injects JavaScript to log in and read the balance, and writes the result back through the
 * bound view model. OnAppearing chooses between an interstitial ad and the web page, picks the
 * start URL from the card type and its query setting, and decides which helper buttons show. After
 * each finished navigation the page either drives the step-based query object (JsQuery_v90) or
 * injects polling scripts built from the setting's logic strings (JsQuery_v130). Those scripts
 * report back through CallBack, which applies the balance and expiry and saves the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.Resource;
using giftcardbal.ViewModel;
using lori.lib.mob.Control;
using lori.lib.mob.Controller;
using velrelor.lib.mob.Controller;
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
        /// <summary>
        /// ViewModel is a cast of BindingContext, so the page must be bound to a
        /// GiftCardQueryViewModel before it appears. OnAppearing, the navigation handler and
        /// CallBack all read through it.
        /// </summary>
        public GiftCardQueryViewModel ViewModel => (GiftCardQueryViewModel) BindingContext;

        /// <summary>
        /// When true, OnAppearing skips the whole interstitial-ad branch, so a restarted query goes
        /// straight to the web page.
        /// </summary>
        public bool IsQueryRestart { get; set; }

        /// <summary>
        /// Only QuerySettingHasNull reads this, and it attaches it to the crash report as context.
        /// </summary>
        public string GoToQueryPageAsync_Message { get; set; }

        GridLength oldHeight = 0;

        /// <summary>
        /// desktopMode sets the web view's starting mode; OnAppearing can still turn it on when the
        /// query setting asks for desktop mode. The constructor registers CallBack under
        /// "localCallback" so injected scripts can post results, and it hooks navigation
        /// completion, which drives every injection step.
        /// </summary>
        public GiftCardQueryPage(bool desktopMode = false)
        {
            InitializeComponent();

            webViewer.AddLocalCallback("localCallback", CallBack);
            webViewer.DesktopMode = desktopMode;
            webViewer.OnNavigationCompleted += WebViewer_OnNavigationCompleted;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AdvertController.RenderAd(adMob, adMicrosoft,imgBanner);
            if (!AdvertController.IsAdFree() && !IsQueryRestart)
            {
                var rate = App.AdvertisementQueryRate;
                // This is a post-increment, so the old count is tested and the count plus one is
                // stored. With a rate of 3, counts 1, 4 and 7 leave a remainder of 1 and try an
                // ad. Successful balance extractions in this page also increment this counter.
                if (App.AdvertisementQueryCount++ % rate == 1)
                {
                    var adResult = DependencyService.Get<lori.lib.mob.Model.IAdInterstitial>(DependencyFetchTarget.GlobalInstance)
                        .ShowAd();
                    if (adResult)
                    {
                        // A shown ad resets the separate card counter. On every platform except
                        // UWP the method then returns, so the web view and buttons are not set up
                        // on this appearance.
                        App.AdvertisementCardCount = 0;

                        if (Device.RuntimePlatform != Device.UWP)
                            return;
                    }
                    else
                    {
                        // When no ad was shown, the increment is undone so the next appearance
                        // tests the same count again.
                        App.AdvertisementQueryCount--;
                    }
                }
            }

            // The query helpers reach the browser through the view model, so this must be set
            // before any navigation can complete.
            ViewModel.WebView = webViewer;
            var giftCard = ViewModel.GiftCard;

            // Setup stops when the card type, the query or its setting is missing; the check has
            // already alerted the user and reported the crash.
            if (QuerySettingHasNull()) return;

            // Without script support the fill button has nothing to run, so it is hidden. The
            // paste buttons fall back to the native clipboard path.
            if (!App.MobileApp.WebJsAvailable())
            {
                btnFill.IsVisible = false;
            }

            GiftCardType giftCardType = giftCard.GiftCardType;
            // Query ids of 100 and above, and the flow id 3, take the configured query path; below
            // that only a user-entered URL on card type 1 is handled.
            if (giftCardType.fk_GiftCardTypeQueryId >= 100 || giftCardType.fk_GiftCardTypeQueryId == 3)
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
                    // BalanceFieldLabel holds a JSON array of field labels, and malformed JSON
                    // throws here. The extra-field paste button shows only when some entry has the
                    // key "FieldKey1".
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
                // The flow type (id 3) opens the card type's displayed balance URL, and all other
                // types open the setting's login page URL. An empty URL leaves the web view unset
                // and shows the no-URL alert.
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


                // In development mode the dev button's icon shows whether the setting carries its
                // own card-detail script: the plain icon when it has none, the yellow icon when it
                // has one.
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

                // The bar animates to 90% over five seconds as a loading hint. The navigation
                // handler hides it, which can happen before the animation ends.
                await progress.ProgressTo(0.9, 5000, Easing.Linear);
            }
            else
            {
                // For query ids below 100 other than 3, only card type 1 loads anything: the URL
                // the user stored on the card, if it passes format validation. Other types get an
                // empty web view. The progress bar is hidden at once because no scripted flow
                // follows.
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

            // The help popup shows at most once, because the setting is set to "true" and saved
            // after the first showing. Demo mode and macOS never show it.
            var isAskedHelp = await App.Database.AppSetting_Get(AppSettingKey.AskedHelp);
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
        /// Returns true when the card type, the query object or its setting is null, after showing
        /// a long alert and sending a crash report. In the report each flag reads "True" for the
        /// missing piece. The query id and the setting flag are added only when the objects they
        /// come from exist. ViewModel.GiftCard itself must not be null.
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
                var properties = new Dictionary<string, string>();

                properties.Add("GiftCardTypeId", gc.fk_GiftCardTypeId.ToString());
                properties.Add("GiftCardType", (gc.GiftCardType == null).ToString());
                properties.Add("GoToQueryPageAsync_Message", GoToQueryPageAsync_Message);


                if (gc.GiftCardType!=null)
                {
                    properties.Add("GiftCardType.fk_GiftCardTypeQueryId", gc.GiftCardType.fk_GiftCardTypeQueryId.ToString());
                }

                if (gc.GiftCardType != null && gcQuery != null)
                {
                    properties.Add("GiftCardQuery.QuerySetting", (gcQuery.QuerySetting == null).ToString());
                }

                ExceptionController.AzureCrash(new Exception( "Query Setting Error"), properties);
            }

            return isNull;
        }

        /// <summary>
        /// editOn tracks which view ToggleEdit last showed. Any handler that calls ToggleEdit
        /// directly must reset editOn too, as the screenshot handler does.
        /// </summary>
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
        /// Swaps the edit panel and the web view. The one shown takes the grid's current height,
        /// and the hidden one gets zero height so it gives up its space.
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
            // The web view is brought back into view first because the screenshot is taken of it,
            // and editOn is kept in step.
            ToggleEdit(false);
            editOn = false;

            // The captured image is saved as a new GiftCardImage before the editor popup opens.
            // The shared App.ImageEditViewModel points at the same object the popup binds to.
            var img = await webViewer.ScreenshotAsync("");
            var giftCardImage = new GiftCardImage();
            giftCardImage.ImageBlob = img;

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
            // Reopens the query page with isQueryRestart: true; OnAppearing skips the interstitial
            // when this page's IsQueryRestart is set.
            await NavController.GoToQueryPageAsync(Navigation,ViewModel.GiftCard, isQueryRestart: true);
        }

        async void btnReturn_Clicked(object sender, EventArgs e)
        {

            await NavController.Nav(Navigation,new GiftCardDetailPage());
        }

        void btnDev_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert is awaited inside a main-thread lambda. On confirm, the card becomes
            // SubmitCardPage's binding context and this page is dropped from the stack.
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
                    // The bug mail body carries the email code, the card type name (empty when the
                    // type is null) and app info, each on its own CRLF line, with no attachments.
                    var content = $"EmailCode={EmailInfo.EmailBugCardQuery}\r\n" +
                                  $"CardType={ViewModel.GiftCard.GiftCardType?.GiftCardTypeName}\r\n" +
                                  $"{AppController.Email_AppInfo()}\r\n";
                    App.MobileApp.SendEmail(AppController.app_email, AppController.app_name + " - " + EmailInfo.EmailBugCardQuery,
                        content, new List<EmailAttachment>());
                }
            });
        }

        async void ClipBoard(object sender, EventArgs e)
        {
            // The button's CommandParameter names the field. It selects the value through
            // PasteValueGet and also forms the resource key "Common_Field" plus that name for the
            // alert. An empty value copies nothing and shows nothing.
            var imgBt = sender as ImageButton;
            var value = PasteValueGet(ViewModel.GiftCard, imgBt.CommandParameter.ToString());
            if (!string.IsNullOrWhiteSpace(value))
            {
                await Clipboard.SetTextAsync(value);
                App.MobileApp.ShortAlert(string.Format(AppResources.CommonFunction_PasteStringType,
                    AppResources.ResourceManager.GetString("Common_Field" + imgBt.CommandParameter, AppResources.Culture)));
            }
        }

        async void btnFill_Clicked(object sender, EventArgs e)
        {
            //is element or JS exception
            try
            {
                // LoginPageFill returns false when it cannot fill. A false result and any
                // exception, such as a missing element or a script error, both end in the same
                // hint.
                var result = await ViewModel.GiftCardQuery.LoginPageFill(ViewModel);
                if (!result)
                {
                    App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_HintFill);
                }
            }
            catch (Exception ex)
            {
                DebugController.Log(ex);
                App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_HintFill);
            }
        }

        /// <summary>
        /// Maps a field name to the card's value. An unknown name yields "", which every caller
        /// treats as nothing to paste.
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
        /// Copies one card value into the page's focused input and tries to learn a locator for
        /// that input. Returns true when the value is empty (nothing is done) or when a locator
        /// came back and was saved on the card. Returns false after falling back to the native
        /// clipboard paste. An exception in the script path is logged and also falls through to
        /// that fallback.
        /// </summary>
        async Task<bool> ManuallyPasteToTextBox(GiftCard gc, FieldItem field)
        {
            var valueToPaste = PasteValueGet(gc, field.FieldType);

            if (string.IsNullOrWhiteSpace(valueToPaste))
            {
                return true;
            }

            if (App.MobileApp.WebJsAvailable())
            {

                var js = FileController.ReadResourceFile("GiftCardQueryUserDetect.js");

                try
                {
                    // Serializing the string gives a quoted, escaped JavaScript literal, so the
                    // value can be embedded directly without breaking the script.
                    var jsValue = JsonConvert.SerializeObject(valueToPaste);
                    var selectJs = "";
                    // Outside iOS the focused element is read at this moment. On iOS, inputCtr
                    // comes from the polling loop the navigation handler injects, which keeps the
                    // last focused element other than the body.
                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        selectJs += @"
//alert(document.activeElement.tagName);
inputCtr = document.activeElement;
";
                    }

                    // The value is set both directly and through the HTMLInputElement prototype
                    // setter. A bubbling input event is then fired so page scripts that listen for
                    // input events see the new text.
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

                    // The resource script is appended and LocateControl() is the last expression,
                    // so its result is what InjectJavascriptAsync returns.
                    selectJs +=
                        $@"
{js}

var elDom = LocateControl();
elDom;
";


                    var cssVar = await webViewer.InjectJavascriptAsync(selectJs);
                    // Any locator other than empty or "null" is stored in the matching Dom
                    // property and the card is saved, so later fills can reuse it. The value still
                    // goes to the clipboard.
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

            await Clipboard.SetTextAsync(valueToPaste);
            App.MobileApp.ClipBoardPaste(valueToPaste, field.FieldType);
            return false;
        }

        /// <summary>
        /// An empty card number is rejected with an alert before pasting. The success hint shows
        /// whichever path ManuallyPasteToTextBox took, because its result is ignored.
        /// </summary>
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

            // Same flow as the number button, for the card password.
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

            // Lists every card and account field, drops the blank ones, then numbers the rest from
            // 1. The numbers in the sheet therefore match positions in the filtered list.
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

            fieldList.RemoveAll(i => string.IsNullOrWhiteSpace(i.Value));
            for (var i = 0; i < fieldList.Count; i++)
            {
                fieldList[i].Id = (i + 1).ToString();
                fieldList[i].Sequence = (i + 1).ToString() + ": ";
            }

            List<string> fieldListSelection = new List<string>();
            // Entries read "1:  value". The text before the first colon is the Id used to find the
            // chosen field after the sheet closes.
            fieldListSelection.AddRange(fieldList.Select(i => i.Sequence + " " + i.Value));
            if (fieldListSelection.Count == 0)
            {
                App.MobileApp.ShortAlert(AppResources.GiftCardQueryPage_PasteValueValidate);
                return;
            }

            string selection =
                await Application.Current.MainPage.DisplayActionSheet("", AppResources.AppCancel, null,
                    fieldListSelection.ToArray());

            // A null selection comes from dismissing the sheet without choosing; both it and
            // Cancel end the handler.
            if (selection == AppResources.AppCancel || selection == null)
            {
                return;
            }

            var index = selection.Split(':')[0];

            var field = fieldList.FirstOrDefault(f => f.Id == index);
            await ManuallyPasteToTextBox(ViewModel.GiftCard, field);
            var hint = AppResources.CommonFunction_PasteStringType + " " +
                       string.Format(AppResources.CommonFunction_PasteString, "");
            App.MobileApp.ShortAlert(hint);
        }

        /// <summary>
        /// Runs after every page load in the web view. It hides the progress bar, records the URL,
        /// and stops when settings are missing or scripting is unavailable. Otherwise it picks one
        /// of three flows by the card type's query id and the setting's login logic.
        /// </summary>
        private async void WebViewer_OnNavigationCompleted(object sender, string url)
        {
            progress.IsVisible = false;
            ViewModel.UrlCompleted = url;
            DebugController.Log(url);

            if (QuerySettingHasNull())
            {
                return;
            }

            if (!App.MobileApp.WebJsAvailable())
            {
                return;
            }
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The typeof guard keeps one focus-polling interval per document; a new page load
                // gets a fresh document and a fresh loop. Failures are only logged, so the flows
                // below still run.
                try
                {
                    //抓游標位置
                    var cursorJs = @"
if (typeof inputCtr === 'undefined')
{
    var inputCtr;
    var focusLoop = setInterval(function() {
        if (
            document.hasFocus() &&
            document.activeElement !== null &&
            document.activeElement !== document.body &&
            document.activeElement !== document.documentElement &&
            inputCtr !== document.activeElement
        ) {
            inputCtr = document.activeElement;
        }
    }, 100);
}
";
                    await webViewer.InjectJavascriptAsync(cursorJs);
                }
                catch (Exception e)
                {
                    DebugController.Log(e);
                }
            }

            //基本設定
            var gc = ViewModel.GiftCard;
            // QuerySettingHasNull has just passed, so the type, query and setting read here are
            // non-null.
            var gcType = ViewModel.GiftCard.GiftCardType;
            var gcQuery = ViewModel.GiftCardQuery;
            var gcTypeQuery = ViewModel.GiftCardQuery.QuerySetting;

            // Flow type 3 only prompts the user to fill in the page. When both login logic strings
            // are empty the step-based v90 flow runs; when either is set the script-based v130
            // flow runs.
            if (gcType.fk_GiftCardTypeQueryId == 3)
            {
                //填流程卡
                App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowFillCard);
            }
            else if (string.IsNullOrEmpty(gcTypeQuery.AccountLoginLogic) && string.IsNullOrEmpty(gcTypeQuery.CardLoginLogic))
            {
                //非程式化登入
                JsQuery_v90(gc, gcQuery, gcTypeQuery);
            }
            else
            {
                //程式化登入
                JsQuery_v130(gc, gcTypeQuery);
            }
        }

        /// <summary>
        /// Step-based flow: each load is tested as a login page and then as a balance page, and
        /// both checks can pass on the same load. On a login page, a card-detail script means
        /// auto-login ran, and a captcha prompt follows when the setting flags one; without that
        /// script the user is asked to fill in. Balance extraction is skipped when the setting uses
        /// script extraction, because results then arrive through CallBack.
        /// </summary>
        private async void JsQuery_v90(GiftCard gc, GiftCardQuery gcQuery
            , GiftCardTypeQuery gcTypeQuery)
        {
            if (gcQuery.LoginPageCheck(ViewModel))
            {
                await gcQuery.LoginPagePrepare(ViewModel);

                if (!string.IsNullOrWhiteSpace(gcTypeQuery.JsCardDetail))
                {
                    //卡片資料自動登入成功
                    if (gcTypeQuery.SettingCaptcha)
                    {
                        App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowCaptchar);
                    }
                }
                else
                {
                    //需要使用者主動介入
                    App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowUserFill);
                }
            }

            if (!gcTypeQuery.SettingJsExtraction && gcQuery.BalancePageCheck(ViewModel))
            {
                await gcQuery.BalancePagePrepare(ViewModel);
                var success = await gcQuery.BalancePageExtract(ViewModel);

                if (success)
                {
                    // A successful extraction counts toward the interstitial counter that
                    // OnAppearing tests.
                    App.AdvertisementQueryCount++;
                    App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, gc.Balance));
                }
            }
        }

        /// <summary>
        /// JavaScriptStringEncode escapes quotes, backslashes and control characters but adds no
        /// surrounding quotes, so templates must put each placeholder inside a string literal. A
        /// null field becomes an empty string.
        /// </summary>
        private static string JsText(string value)
        {
            return value == null ? "" : HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// Builds up to three polling loops, for account login, card login and balance reading,
        /// each running every second. Each is guarded by typeof so a repeat injection into the same
        /// document starts no second copy. Account logic gets only account fields substituted, card
        /// logic only card fields, and balance logic none. The loops are appended after
        /// GiftCardQueryBalance.js and injected without awaiting, and scripts report back through
        /// the localCallback registered in the constructor.
        /// </summary>
        private void JsQuery_v130(GiftCard gc, GiftCardTypeQuery gcTypeQuery)
        {
            //查詢前 先抓 帳號即時登入的程式化頁面；帳號的程式化，只有帳號才會有
            string accountLogJs = "";
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.AccountLoginLogic))
            {
                var accountLogic = gcTypeQuery.AccountLoginLogic
                                .Replace("{item.GiftCard.AccountName}", JsText(gc.AccountName))
                                .Replace("{item.GiftCard.AccountPassword}", JsText(gc.AccountPassword))
                                .Replace("{item.GiftCard.AccountField1}", JsText(gc.AccountField1));

                accountLogJs = @"
if (typeof accountLoginLoop == 'undefined') {
    var accountLoginLoop = setInterval(function () {

        " + accountLogic + @"

        console.log('accountLoginLoop');
    }, 1000);
}
";
            }

            //抓卡片即時登入的程式化頁面
            string cardLoginJs = "";
            // CardLoginLogic takes precedence over JsCardDetail: only one of them becomes the card
            // login loop.
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.CardLoginLogic))
            {
                var cardLogic = gcTypeQuery.CardLoginLogic
                               .Replace("{item.GiftCard.CardNumber}", JsText(gc.CardNumber))
                               .Replace("{item.GiftCard.CardPassword}", JsText(gc.CardPassword))
                               .Replace("{item.GiftCard.CardField1}", JsText(gc.CardField1))
                               .Replace("{item.GiftCard.CardField2}", JsText(gc.CardField2))
                               .Replace("{item.GiftCard.CardField3}", JsText(gc.CardField3))
                               .Replace("{item.GiftCard.CardField4}", JsText(gc.CardField4))
                               .Replace("{item.GiftCard.CardField5}", JsText(gc.CardField5));

                cardLoginJs = @"
if (typeof cardLoginLoop == 'undefined') {
    var cardLoginLoop = setInterval(function () {

        " + cardLogic + @"

        console.log('cardLoginLoop');
    }, 1000);
                    }
                    ";
            }
            //抓卡片查詢
            else if (!string.IsNullOrWhiteSpace(gcTypeQuery.JsCardDetail))
            {
                // The fallback loop puts the setting's login-page script before the card-detail
                // script and clears cardBalanceLoop on each tick.
                var loginPageJs = gcTypeQuery.JsLoginPageFormat;
                var cardDetail = gcTypeQuery.JsCardDetail
                               .Replace("{item.GiftCard.CardNumber}", JsText(gc.CardNumber))
                               .Replace("{item.GiftCard.CardPassword}", JsText(gc.CardPassword))
                               .Replace("{item.GiftCard.CardField1}", JsText(gc.CardField1))
                               .Replace("{item.GiftCard.CardField2}", JsText(gc.CardField2))
                               .Replace("{item.GiftCard.CardField3}", JsText(gc.CardField3))
                               .Replace("{item.GiftCard.CardField4}", JsText(gc.CardField4))
                               .Replace("{item.GiftCard.CardField5}", JsText(gc.CardField5));

                cardLoginJs = @"
if (typeof cardLoginLoop == 'undefined') {
    var cardLoginLoop = setInterval(function () {

        clearInterval(cardBalanceLoop);
        " + loginPageJs + @"
        " + cardDetail + @"

        console.log('cardLoginLoop');
    }, 1000);
}
";
            }

            string cardBalanceJs = "";
            if (!string.IsNullOrWhiteSpace(gcTypeQuery.CardBalanceLogic))
            {
                var cardBalanceLogic = gcTypeQuery.CardBalanceLogic;
                cardBalanceJs = @"
if (typeof cardBalanceLoop == 'undefined') {
    var cardBalanceLoop = setInterval(function () {

        " + cardBalanceLogic + @"

        console.log('cardBalanceLoop');
    }, 1000);
}
";
            }

            // Blocks are joined with CRLF, so empty blocks just add blank lines.
            var queryJs = "\r\n"+ accountLogJs + "\r\n" + cardLoginJs + "\r\n" + cardBalanceJs + "\r\n";

            //由 GiftCardQueryBalance 帶出
            var extractJs = Controller.FileController.ReadResourceFile("GiftCardQueryBalance.js");
            extractJs += queryJs;

            DebugController.Log("GiftCardQueryBalance.js injected");

            webViewer.InjectJavascriptAsync(extractJs);
        }

        /// <summary>
        /// Receives messages posted by injected scripts. On UWP the payload is JSON whose data
        /// member holds Base64 UTF-8 text, which is decoded first. A payload of "1" runs balance
        /// extraction on the main thread, or in development mode only marks the callback as seen.
        /// Any other payload is parsed as a GiftCardQueryBalance, its balance and expiry are
        /// applied, and the card is saved.
        /// </summary>
        public async void CallBack(string jsonData, object obj)
        {
            string decodeData = jsonData;

            if (Device.RuntimePlatform == Device.UWP)
            {
                var uwpData = JsonConvert.DeserializeObject<UwpData>(jsonData);
                byte[] tmpByte = System.Convert.FromBase64String(uwpData.data);
                decodeData = Encoding.UTF8.GetString(tmpByte);
            }

            if (decodeData == "1")
            {
                //請使用者填寫，可能用網頁傳送資料前沒有填到的地方須填寫。
                Device.BeginInvokeOnMainThread(async () => {
                    // The web view is re-enabled before extraction; nothing in this page disables
                    // it.
                    webViewer.IsEnabled = true;

                    var gc = ViewModel.GiftCard;
                    var gcq = ViewModel.GiftCardQuery;

                    if (!gcq.QuerySetting.SettingDevelopMode)
                    {
                        //查詢金額
                        await gcq.BalancePagePrepare(ViewModel);
                        var success = await gcq.BalancePageExtract(ViewModel);

                        if (success)
                        {
                            App.AdvertisementQueryCount++;

                            App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, gc.Balance));
                        }
                    }
                    else
                    {
                        ViewModel.SettingDevelopModeCallBackShown = true;
                        App.MobileApp.ShortAlert(Resource.AppResources.GiftCardQueryPage_FlowEdit);
                    }
                });
            }
            else
            {
                //卡片資料自動登入成功，可以自動查詢金額等來自html的回應資料
                var queryBalance = JsonConvert.DeserializeObject<GiftCardQueryBalance>(decodeData);

                // A balance text with no number leaves the balance as it was.
                double balance;
                // The parsed number is stored back as text with double.ToString, so its format
                // follows the current culture.
                if (queryBalance.Balance != null && GiftCardQuery.BalanceParse(queryBalance.Balance, out balance))
                {
                    ViewModel.Balance = balance.ToString();
                }

                if (queryBalance.Expiry != null)
                {
                    // Strips literal backslash-n and backslash-t sequences, double quotes and the
                    // "Expiry:" label, then trims, so "\"Expiry: X\"" becomes "X".
                    ViewModel.ExpiryDate = queryBalance.Expiry
                        .Replace("\\n", "").Replace("\\t", "").Replace("\"", "").Replace("Expiry:", "").Trim();
                }

                // Saves the changes, counts the query toward the interstitial counter, and alerts
                // with the view model's balance, which is still the old one if parsing failed.
                ViewModel.CardSave();
              
                App.AdvertisementQueryCount++;

                App.MobileApp.ShortAlert(string.Format(Resource.AppResources.GiftCardQueryPage_FlowExtract, ViewModel.Balance));
            }
        }
    }
}
