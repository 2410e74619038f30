/*
 * Backs a gift-card edit screen by copying a card's fields into bindable properties, tracking
 * edits, and writing them back on save. The constructor runs LoadData, which fills the properties,
 * the field labels, the balance icons and the images, then builds the commands, and only
 * afterwards turns on SaveMode. OnPropertyChanged is the shared hub: every notifying setter goes
 * through it, and while SaveMode is on, any change other than ShowSave or an image shows the save
 * button. CardSave, CardDelete and CardCopy write through GiftCardController and then navigate
 * through the MasterDetailPage's Detail. Several commands act on App.CurrentCard rather than on
 * this view model's GiftCard.
 */
using velrelor.lib.mob.Controller;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using giftcardbal.Resource;
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.IO;
using System.Windows.Input;

namespace giftcardbal.ViewModel
{
    public class GiftCardEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The card being edited. Properties below are copies of its fields, and they flow back
        /// into it only in CardSave. The cancel command replaces it with App.CurrentCard.
        /// </summary>
        public giftcardbal.Model.GiftCard GiftCard { get; set; }

        /// <summary>
        /// SaveMode is switched on only after LoadData and CreateCommand. While it is false, the
        /// property changes made by the initial load do not show the save button.
        /// </summary>
        public GiftCardEditViewModel(giftcardbal.Model.GiftCard gc)
        {
            GiftCard = gc;

            LoadData();
            CreateCommand();

            SaveMode = true;
        }

        /// <summary>
        /// Copies every editable field from GiftCard into the bound properties, resolves the type's
        /// custom field labels and refreshes icons and images. The cancel command also calls it to
        /// discard edits, so it must set every field the user can change.
        /// </summary>
        void LoadData()
        {
            // Type id 1 marks a user-defined card. Its displayed type name comes from the card's
            // own name rather than from the type record.
            IsCustomized = GiftCard.fk_GiftCardTypeId == 1;
            IsAccountLogin = GiftCard.GiftCardType.BalanceAccountLogin;
            if (GiftCard.fk_GiftCardTypeId == 1)
            {
                GiftCardTypeName = GiftCard.CardName;
            }
            else
            {
                GiftCardTypeName = GiftCard.GiftCardType?.GiftCardTypeName;
            }
            CardName = GiftCard.CardName;
            CardNumber = GiftCard.CardNumber;
            CardPassword = GiftCard.CardPassword;
            Description = GiftCard.Description;
            // A card with no stored balance shows an empty box rather than 0. CardSave turns an
            // empty box back into 0.
            Balance = (GiftCard.Balance.HasValue ? GiftCard.Balance.Value.ToString() : "");
            ExpiryDate = GiftCard.ExpiryDate;
            CardLink = GiftCard.CardLink;
            AccountName = GiftCard.AccountName;
            AccountPassword = GiftCard.AccountPassword;
            AccountField1 = GiftCard.AccountField1;
            CardField1 = GiftCard.CardField1;
            CardField2 = GiftCard.CardField2;
            CardField3 = GiftCard.CardField3;
            CardField4 = GiftCard.CardField4;
            CardField5 = GiftCard.CardField5;
            UserCardBalancePhone = GiftCard.UserCardBalancePhone;
            UserCardWebsiteUrl = GiftCard.UserCardWebsiteUrl;
            UserCardBalanceOnlineUrl = GiftCard.UserCardBalanceOnlineUrl;
            ReminderActive = GiftCard.ReminderActive;
            ReminderFrequencyWeek = GiftCard.ReminderFrequencyWeek;
            ReminderFixedDate = GiftCard.ReminderFixedDate;

            // BalanceFieldLabel holds a JSON list of key and name pairs. A name is taken only for
            // the six keys checked below, and a key that is absent leaves its label as it was.
            if (!string.IsNullOrWhiteSpace(GiftCard.GiftCardType.BalanceFieldLabel))
            {
                List<GiftCardFieldLabel> fieldList = JsonConvert.DeserializeObject<List<giftcardbal.Model.GiftCardFieldLabel>>(GiftCard.GiftCardType.BalanceFieldLabel);
                if (fieldList.Exists(l => l.FieldKey == "FieldKeyPassword"))
                {
                    FieldKeyPassword = fieldList.First(l => l.FieldKey == "FieldKeyPassword").FieldName;
                }
                if (fieldList.Exists(l => l.FieldKey == "FieldKey1"))
                {
                    FieldKey1 = fieldList.First(l => l.FieldKey == "FieldKey1").FieldName;
                }
                if (fieldList.Exists(l => l.FieldKey == "FieldKey2"))
                {
                    FieldKey2 = fieldList.First(l => l.FieldKey == "FieldKey2").FieldName;
                }
                if (fieldList.Exists(l => l.FieldKey == "FieldKey3"))
                {
                    FieldKey3 = fieldList.First(l => l.FieldKey == "FieldKey3").FieldName;
                }
                if (fieldList.Exists(l => l.FieldKey == "FieldKey4"))
                {
                    FieldKey4 = fieldList.First(l => l.FieldKey == "FieldKey4").FieldName;
                }
                if (fieldList.Exists(l => l.FieldKey == "FieldKey5"))
                {
                    FieldKey5 = fieldList.First(l => l.FieldKey == "FieldKey5").FieldName;
                }
            }
            // Only the password label has a fallback. FieldKey1 to FieldKey5 can stay null when
            // the type gives no JSON or omits a key.
            if (string.IsNullOrWhiteSpace(FieldKeyPassword))
            {
                FieldKeyPassword = AppResources.Common_FieldCardPassword;
            }

            // LoadImagesAsync is started without being awaited, so the images may arrive after
            // LoadData and the constructor have returned.
            LoadBalanceIcons();
            LoadImagesAsync();
        }

        /// <summary>
        /// Decides which balance-check options to show. Type ids 100 and up use the type's flags.
        /// Id 1 shows online and phone only when the user has entered a URL or phone number. Any
        /// other id shows none. For example, id 1 with a phone number but no online URL gives
        /// BalancePhone true, BalanceOnline false and BalanceSms false, so BalanceSummary is false.
        /// </summary>
        public void LoadBalanceIcons()
        {
            if ((GiftCard.fk_GiftCardTypeId >= 100 && GiftCard.GiftCardType.BalanceOnlineExist) || (GiftCard.fk_GiftCardTypeId == 1 && !string.IsNullOrWhiteSpace(GiftCard.UserCardBalanceOnlineUrl)))
            {
                BalanceOnline = true;
            }
            else
            {
                BalanceOnline = false;
            }
            if (GiftCard.fk_GiftCardTypeId >= 100 && GiftCard.GiftCardType.BalanceSmsExist) { BalanceSms = true; } else { BalanceSms = false; }
            // BalanceSummary covers online and SMS only, not phone. It is a plain property and
            // raises no change event of its own.
            BalanceSummary = (BalanceOnline || BalanceSms);
            if ((GiftCard.fk_GiftCardTypeId >= 100 && GiftCard.GiftCardType.BalancePhoneExist) || (GiftCard.fk_GiftCardTypeId == 1 && !string.IsNullOrWhiteSpace(GiftCard.UserCardBalancePhone)))
            {
                BalancePhone = true;
            }
            else { BalancePhone = false; }
        }


        /// <summary>
        /// For each of the front, back and receipt photos, a positive image id loads the stored
        /// image and prefers its thumbnail over the full blob. An id of 0 or less falls back to a
        /// bundled placeholder picture.
        /// </summary>
        protected async Task LoadImagesAsync()
        {
            giftcardbal.Model.GiftCard gc = GiftCard;

            if (gc.fk_GiftCardImageId_PhotoFront > 0)
            {
                GiftCardImage image = await GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoFront);
                if (image.ThumbnailBlob != null)
                {
                    // The stream factory makes a new MemoryStream each time the image source is
                    // read, so the same byte array can be decoded more than once.
                    ImageFront = ImageSource.FromStream(() => { return new MemoryStream(image.ThumbnailBlob); });
                }
                else
                {
                    ImageFront = ImageSource.FromStream(() => { return new MemoryStream(image.ImageBlob); });
                }
            }
            else
            {
                ImageFront = FileController.ImagePath("imgcardfront.png");
            }

            if (gc.fk_GiftCardImageId_PhotoBack > 0)
            {
                GiftCardImage image = await GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoBack);
                if (image.ThumbnailBlob != null)
                {
                    ImageBack = ImageSource.FromStream(() => { return new MemoryStream(image.ThumbnailBlob); });
                }
                else
                {
                    ImageBack = ImageSource.FromStream(() => { return new MemoryStream(image.ImageBlob); });
                }
            }
            else
            {
                ImageBack = FileController.ImagePath("imgcardback.png");
            }

            if (gc.fk_GiftCardImageId_PhotoReceipt > 0)
            {
                GiftCardImage image = await GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoReceipt);
                if (image.ThumbnailBlob != null)
                {
                    ImageReceipt = ImageSource.FromStream(() => { return new MemoryStream(image.ThumbnailBlob); });
                }
                else
                {
                    ImageReceipt = ImageSource.FromStream(() => { return new MemoryStream(image.ImageBlob); });
                }
            }
            else
            {
                ImageReceipt = FileController.ImagePath("imgcardreceipt.png");
            }

        }

        /// <summary>
        /// GiftCardTypeName, IsCustomized, IsAccountLogin, BalanceSummary and the FieldKey labels
        /// do not notify on their own. The cancel command refreshes them with a change event that
        /// has no property name.
        /// </summary>
        public  string GiftCardTypeName { get; set; }
        public bool IsCustomized { get; set; }
        public bool IsAccountLogin { get; set; }

        /// <summary>
        /// Each public underscore property is the backing store of the notifying property after it.
        /// Setting it directly skips the change event and the save-button logic.
        /// </summary>
        public bool _BalanceOnline { get; set; }
        public bool BalanceOnline
        {
            get { return _BalanceOnline; }
            set
            {
                if (_BalanceOnline != value)
                {
                    _BalanceOnline = value;
                    OnPropertyChanged("BalanceOnline");
                }
            }
        }
        public bool _BalancePhone { get; set; }
        public bool BalancePhone
        {
            get { return _BalancePhone; }
            set
            {
                if (_BalancePhone != value)
                {
                    _BalancePhone = value;
                    OnPropertyChanged("BalancePhone");
                }
            }
        }
        public bool _BalanceSms { get; set; }
        public bool BalanceSms
        {
            get { return _BalanceSms; }
            set
            {
                if (_BalanceSms != value)
                {
                    _BalanceSms = value;
                    OnPropertyChanged("BalanceSms");
                }
            }
        }
        public bool BalanceSummary { get; set; }

        /// <summary>
        /// Display labels for the password and the five extra card fields, read from the card
        /// type's JSON in LoadData.
        /// </summary>
        public string FieldKeyPassword { get; set; }
        public string FieldKey1 { get; set; }
        public string FieldKey2 { get; set; }
        public string FieldKey3 { get; set; }
        public string FieldKey4 { get; set; }
        public string FieldKey5 { get; set; }

        /// <summary>
        /// Read-only pass-through to the current card's type, so it follows GiftCard when the
        /// cancel command swaps the card.
        /// </summary>
        public GiftCardType GiftCardType
        {
            get { return GiftCard.GiftCardType; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event and then, in SaveMode, shows the save button. ShowSave is excluded
        /// because its own setter calls here: otherwise setting it to false would switch it
        /// straight back to true. Images are excluded because loading them is not an edit by the
        /// user.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (propertyName != "ShowSave" && propertyName != "ImageFront" && propertyName != "ImageBack" && propertyName != "ImageReceipt")
            {
                if (SaveMode) { ShowSave = true; }
            }
        }

        /// <summary>
        /// While false, field changes do not show the save button. It is set only in the
        /// constructor.
        /// </summary>
        public bool SaveMode { get; set; }

        public bool _ShowSave { get; set; }
        public bool ShowSave
        {
            get { return _ShowSave; }
            set
            {
                if (_ShowSave != value)
                {
                    _ShowSave = value;
                    OnPropertyChanged("ShowSave");
                }
            }
        }
        public string _CardName { get; set; }
        public string CardName
        {
            get { return _CardName; }
            set { if (_CardName != value) { _CardName = value; OnPropertyChanged("CardName"); } }
        }
        public string _CardNumber { get; set; }
        public string CardNumber
        {
            get { return _CardNumber; }
            set { if (_CardNumber != value) { _CardNumber = value; OnPropertyChanged("CardNumber"); } }
        }
        public string _CardPassword { get; set; }
        public string CardPassword
        {
            get { return _CardPassword; }
            set { if (_CardPassword != value) { _CardPassword = value; OnPropertyChanged("CardPassword"); } }
        }
        public string _Description { get; set; }
        public string Description
        {
            get { return _Description; }
            set { if (_Description != value) { _Description = value; OnPropertyChanged("Description"); } }
        }
        /// <summary>
        /// Kept as text so the entry can hold partial or empty input. It is parsed into a double
        /// only in CardSave.
        /// </summary>
        public string _Balance { get; set; }
        public string Balance
        {
            get { return _Balance; }
            set { if (_Balance != value) { _Balance = value; OnPropertyChanged("Balance"); } }
        }
        /// <summary>
        /// Expiry date is held and saved as a string, with no parsing or format check in this
        /// class.
        /// </summary>
        public string _ExpiryDate { get; set; }
        public string ExpiryDate
        {
            get { return _ExpiryDate; }
            set { if (_ExpiryDate != value) { _ExpiryDate = value; OnPropertyChanged("ExpiryDate"); } }
        }
        public string _CardLink { get; set; }
        public string CardLink
        {
            get { return _CardLink; }
            set { if (_CardLink != value) { _CardLink = value; OnPropertyChanged("CardLink"); } }
        }
        public string _AccountName { get; set; }
        public string AccountName
        {
            get { return _AccountName; }
            set { if (_AccountName != value) { _AccountName = value; OnPropertyChanged("AccountName"); } }
        }
        public string _AccountPassword { get; set; }
        public string AccountPassword
        {
            get { return _AccountPassword; }
            set { if (_AccountPassword != value) { _AccountPassword = value; OnPropertyChanged("AccountPassword"); } }
        }
        public string _AccountField1 { get; set; }
        public string AccountField1
        {
            get { return _AccountField1; }
            set { if (_AccountField1 != value) { _AccountField1 = value; OnPropertyChanged("AccountField1"); } }
        }
        public string _CardField1 { get; set; }
        public string CardField1
        {
            get { return _CardField1; }
            set { if (_CardField1 != value) { _CardField1 = value; OnPropertyChanged("CardField1"); } }
        }
        public string _CardField2 { get; set; }
        public string CardField2
        {
            get { return _CardField2; }
            set { if (_CardField2 != value) { _CardField2 = value; OnPropertyChanged("CardField2"); } }
        }
        public string _CardField3 { get; set; }
        public string CardField3
        {
            get { return _CardField3; }
            set { if (_CardField3 != value) { _CardField3 = value; OnPropertyChanged("CardField3"); } }
        }
        public string _CardField4 { get; set; }
        public string CardField4
        {
            get { return _CardField4; }
            set { if (_CardField4 != value) { _CardField4 = value; OnPropertyChanged("CardField4"); } }
        }
        public string _CardField5 { get; set; }
        public string CardField5
        {
            get { return _CardField5; }
            set { if (_CardField5 != value) { _CardField5 = value; OnPropertyChanged("CardField5"); } }
        }
        public string _UserCardBalancePhone { get; set; }
        public string UserCardBalancePhone
        {
            get { return _UserCardBalancePhone; }
            set { if (_UserCardBalancePhone != value) { _UserCardBalancePhone = value; OnPropertyChanged("UserCardBalancePhone"); } }
        }
        public string _UserCardWebsiteUrl { get; set; }
        public string UserCardWebsiteUrl
        {
            get { return _UserCardWebsiteUrl; }
            set { if (_UserCardWebsiteUrl != value) { _UserCardWebsiteUrl = value; OnPropertyChanged("UserCardWebsiteUrl"); } }
        }

        public string _UserCardBalanceOnlineUrl { get; set; }
        public string UserCardBalanceOnlineUrl
        {
            get { return _UserCardBalanceOnlineUrl; }
            set { if (_UserCardBalanceOnlineUrl != value) { _UserCardBalanceOnlineUrl = value; OnPropertyChanged("UserCardBalanceOnlineUrl"); } }
        }

        public bool _ReminderActive { get; set; }
        public bool ReminderActive
        {
            get { return _ReminderActive; }
            set { if (_ReminderActive != value) { _ReminderActive = value; OnPropertyChanged("ReminderActive"); } }
        }
        /// <summary>
        /// Copied to and from the card unchanged. This class does not check the range.
        /// </summary>
        public int _ReminderFrequencyWeek { get; set; }
        public int ReminderFrequencyWeek
        {
            get { return _ReminderFrequencyWeek; }
            set { if (_ReminderFrequencyWeek != value) { _ReminderFrequencyWeek = value; OnPropertyChanged("ReminderFrequencyWeek"); } }
        }
        public DateTime _ReminderFixedDate { get; set; }
        public DateTime ReminderFixedDate
        {
            get { return _ReminderFixedDate; }
            // Only the calendar day is compared. Setting the same date with another time of day
            // keeps the old value and raises no event, so the save button stays hidden.
            set { if (_ReminderFixedDate.Date != value.Date) { _ReminderFixedDate = value; OnPropertyChanged("ReminderFixedDate"); } }
        }

        public ImageSource _ImageFront { get; set; }
        public ImageSource ImageFront
        {
            get
            {
                return _ImageFront;
            }
            set
            {
                if (_ImageFront != value)
                {
                    _ImageFront = value;
                    OnPropertyChanged("ImageFront");
                }
            }
        }
        public ImageSource _ImageBack { get; set; }
        public ImageSource ImageBack
        {
            get
            {
                return _ImageBack;
            }
            set
            {
                if (_ImageBack != value)
                {
                    _ImageBack = value;
                    OnPropertyChanged("ImageBack");
                }
            }
        }
        public ImageSource _ImageReceipt { get; set; }
        public ImageSource ImageReceipt
        {
            get
            {
                return _ImageReceipt;
            }
            set
            {
                if (_ImageReceipt != value)
                {
                    _ImageReceipt = value;
                    OnPropertyChanged("ImageReceipt");
                }
            }
        }

        /// <summary>
        /// All commands are Command&lt;string&gt;. The string parameter is used only by
        /// CmdImageOpen and CmdWebOpen.
        /// </summary>
        public ICommand CmdCardSave { get; protected set; }
        public ICommand CmdCardCancel { get; protected set; }
        public ICommand CmdCardOption { get; protected set; }
        public ICommand CmdCardLink { get; protected set; }

        public ICommand CmdBalanceOnline { get; protected set; }
        public ICommand CmdBalancePhone { get; protected set; }
        public ICommand CmdBalanceSms { get; protected set; }
        public ICommand CmdBalanceSmsFast { get; protected set; }
        public ICommand CmdBalanceSync { get; protected set; }

        public ICommand CmdSpeak { get; protected set; }
        public ICommand CmdImageOpen { get; protected set; }
        public ICommand CmdWebOpen { get; protected set; }
        public ICommand CmdTipScreenshot { get; protected set; }
        public ICommand CmdTipRecognition { get; protected set; }

        /// <summary>
        /// async void, so callers cannot await it or catch its errors. The order matters: the
        /// fields are copied first, then the card is saved, then the reminder, icons and save
        /// button are updated.
        /// </summary>
        public async void CardSave()
        {
            GiftCard.CardName = CardName;
            GiftCard.CardNumber = CardNumber;
            GiftCard.CardPassword = CardPassword;
            GiftCard.Description = Description;
            // A balance that does not parse, for example "12,5" in a locale that expects a dot,
            // leaves the card's existing balance unchanged. An empty or whitespace entry stores 0.
            if (!string.IsNullOrWhiteSpace(Balance))
            {
                double b = 0;
                if (double.TryParse(Balance, out b)) { GiftCard.Balance = b; }
            }
            else { GiftCard.Balance = 0; }
            GiftCard.ExpiryDate = ExpiryDate;
            GiftCard.CardLink = CardLink;
            GiftCard.AccountName = AccountName;
            GiftCard.AccountPassword = AccountPassword;
            GiftCard.AccountField1 = AccountField1;
            GiftCard.CardField1 = CardField1;
            GiftCard.CardField2 = CardField2;
            GiftCard.CardField3 = CardField3;
            GiftCard.CardField4 = CardField4;
            GiftCard.CardField5 = CardField5;
            GiftCard.UserCardBalancePhone = UserCardBalancePhone;
            GiftCard.UserCardWebsiteUrl = UserCardWebsiteUrl;
            GiftCard.UserCardBalanceOnlineUrl = UserCardBalanceOnlineUrl;
            GiftCard.ReminderActive = ReminderActive;
            GiftCard.ReminderFrequencyWeek = ReminderFrequencyWeek;
            GiftCard.ReminderFixedDate = ReminderFixedDate;
            // Awaited, so the reminder and the hidden save button follow a finished save only.
            await GiftCardController.GiftCard_Save(GiftCard);

            try
            {
                // Errors from scheduling the reminder are reported through ExceptionController and
                // otherwise ignored, so a failed reminder does not stop the save from finishing.
                NotificationController.CardReminder(GiftCard);
            }
            catch (Exception ex)
            {
                ExceptionController.AzureCrash(ex);
            }

            // Recomputed because the user may have changed the balance phone or online URL, which
            // drive the icons of a type 1 card.
            LoadBalanceIcons();

            App.GiftCardEditViewModel = null;
            // Comes last because the notifying setters called earlier, such as the balance flags
            // in LoadBalanceIcons, can show the save button again through OnPropertyChanged.
            ShowSave = false;
        }

        /// <summary>
        /// Builds every command once, from the constructor. Most handlers read App.CurrentCard, so
        /// they act on whichever card the app currently holds, not necessarily this GiftCard.
        /// </summary>
        public void CreateCommand()
        {
            CmdCardSave = new Command<string>((key) =>
            {
                CardSave();
            });


            CmdCardCancel = new Command<string>(async (key) =>
            {
                // Discards edits by reloading from App.CurrentCard. The event with a null name
                // then refreshes every binding, including the non-notifying labels and flags.
                GiftCard = App.CurrentCard;
                LoadData();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));

                // LoadData runs with SaveMode on and so shows the save button. This final step
                // hides it again.
                ShowSave = false;
            });

            // The action sheet returns the chosen text, so the choice is matched against the same
            // resource strings that built the list. A dismissed sheet can return null, which is
            // treated as cancel.
            CmdCardOption = new Command<string>(async (key) =>
            {
                var actionSheetOptions = new List<string>();
                actionSheetOptions.Add(AppResources.AppSave);
                actionSheetOptions.Add(AppResources.AppDelete);
                actionSheetOptions.Add(AppResources.AppCopy);
                var result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("", AppResources.AppCancel, null, actionSheetOptions.ToArray());
                if (result == AppResources.AppCancel || result == null)
                {
                    return;
                }

                if (result == AppResources.AppSave)
                {
                    CardSave();
                }
                else if (result == AppResources.AppDelete)
                {
                    CardDelete();
                }
                else if (result == AppResources.AppCopy)
                {
                    CardCopy();
                }

            });

            // Reads the card number aloud in groups of three characters, joined by ". " so the
            // speech engine pauses between groups. Errors, including a missing speech service, are
            // reported and ignored.
            CmdSpeak = new Command<string>(async (key) =>
            {
                try
                {
                    // 1234567891234567
                    // 1 2 3, 4 5 6, 7 8 9, 1 2 3, 4 5 6, 7
                    string numberString = GiftCard.CardNumber;
                    // The empty check matters: Aggregate throws on an empty list, which an empty
                    // number would produce.
                    if (!string.IsNullOrWhiteSpace(numberString))
                    {
                        List<char> numbers = numberString.ToCharArray().ToList();
                        List<string> list = new List<string> { };
                        // The two j++ inside the body plus the loop's own j++ step through three
                        // characters per pass. For "1234567" the groups are "1 2 3 ", "4 5 6 " and
                        // "7 ".
                        for (int j = 0; j < numbers.Count; j++)
                        {
                            string digitGroup = "";
                            if (j < numbers.Count) { digitGroup = digitGroup + numberString[j] + " "; }
                            j++;
                            if (j < numbers.Count) { digitGroup = digitGroup + numberString[j] + " "; }
                            j++;
                            if (j < numbers.Count) { digitGroup = digitGroup + numberString[j] + " "; }
                            list.Add(digitGroup);
                        }
                        string speakString = list.Aggregate((x, y) => x + ". " + y);
                        Xamarin.Forms.DependencyService.Get<velrelor.lib.mob.Model.ITextToSpeech>().Speak(speakString);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionController.AzureCrash(ex);
                }
            });

            CmdImageOpen = new Command<string>(async (key) =>
            {
                // The key must be the exact name of a CardPhotoType member, or Enum.Parse throws.
                CardPhotoType photoType = (CardPhotoType)Enum.Parse(typeof(CardPhotoType), key);
                ImageEditViewModel imageVM = new ImageEditViewModel();
                imageVM.ImageType = photoType;
                // The image page's view model is also stored on App, where other code can reach
                // it.
                App.ImageEditViewModel = imageVM;
                ImagePage imagePage = new ImagePage(imageVM);
                imagePage.BindingContext = imageVM;
                // Requires the main page to be a MasterDetailPage whose Detail hosts the navigation
                // stack. The same cast is used by every navigating command here.
                await NavController.Nav((Application.Current.MainPage as MasterDetailPage).Detail.Navigation, imagePage);
            });

            CmdWebOpen = new Command<string>(async (key) =>
            {
                // The key is passed through to choose which of the current card's URLs to open.
                HttpController.Browser_OpenCardUrl(App.CurrentCard, key);
            });

            CmdCardLink = new Command<string>(async (key) =>
            {
                //user input link
                if (!string.IsNullOrWhiteSpace(GiftCard.CardLink) && HttpController.Browser_ValidateUrlFormat(GiftCard.CardLink))
                {
                    HttpController.Browser_OpenUrl(GiftCard.CardLink, "");
                }
            });

            // Validation shows a short alert when the card number is missing but does not return,
            // so the card is still saved and the query page still opens.
            CmdBalanceOnline = new Command<string>(async (key) =>
            {
                giftcardbal.Model.GiftCard card = App.CurrentCard;
                if (string.IsNullOrWhiteSpace(card.CardNumber)) { App.MobileApp.ShortAlert(AppResources.GiftCardDetailCardPage_BalanceOnlineValidate); }
                await GiftCardController.GiftCard_Save(card);

                await NavController.GoToQueryPageAsync((Application.Current.MainPage as MasterDetailPage).Detail.Navigation, card, true, false);
            });


            // Saves the current card before checking for SMS text. The message is prefilled
            // through the platform composer and is not sent automatically.
            CmdBalanceSmsFast = new Command<string>(async (key) =>
            {
                giftcardbal.Model.GiftCard card = App.CurrentCard;
                await GiftCardController.GiftCard_Save(card);
                if (string.IsNullOrWhiteSpace(card.UserQuerySmsText)) { App.MobileApp.ShortAlert(AppResources.GiftCardDetailCardPage_BalanceSmsValidate); return; }

                // The text "MissCall" means calling the number instead of sending a message.
                // Dialer errors are shown to the user.
                if (card.UserQuerySmsText == "MissCall")
                {
                    try
                    {
                        PhoneDialer.Open(card.UserQuerySmsPhone);
                    }
                    catch (Exception ex)
                    {
                        App.MobileApp.ShortAlert(ex.Message);
                    }
                }
                else
                {
                    await Sms.ComposeAsync(new SmsMessage(card.UserQuerySmsText, new string[] { card.UserQuerySmsPhone }));
                }

            });
            CmdBalanceSms = new Command<string>(async (key) =>
            {
                // The type's SMS options are stored encrypted. An empty decrypt result ends the
                // command without showing anything.
                string jsonString = App.CurrentCard.GiftCardType.BalanceSmsJson;
                jsonString = EncryptionController.Decrypt(jsonString, AppController.app_datakey);
                if (string.IsNullOrWhiteSpace(jsonString)) { return; }

                List<GiftCardTypeSms> smsList = JsonConvert.DeserializeObject<List<giftcardbal.Model.GiftCardTypeSms>>(jsonString);
                // Each option's label is both the action-sheet text and, once chosen, the
                // ActionType given to the popup.
                var queryActions = smsList.Select(s => s.SmsLabel).ToArray();
                string actionSelected = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("", AppResources.AppCancel, null, queryActions);
                if (actionSelected == AppResources.AppCancel || actionSelected == null)
                {
                    return;
                }

                // Saves this view model's GiftCard, not App.CurrentCard, before the popup opens.
                // Fields edited but not yet saved through CardSave are not part of it.
                await GiftCardController.GiftCard_Save(GiftCard);
                PopupQuerySmsPage popupQuerySmsPage = new PopupQuerySmsPage();
                popupQuerySmsPage.ActionType = actionSelected;
                await PopupNavigation.Instance.PushAsync(popupQuerySmsPage);
            });

            CmdBalancePhone = new Command<string>(async (key) =>
            {
                giftcardbal.Model.GiftCard card = App.CurrentCard;
                string phoneNumber = "";
                // Type ids 100 and up use the type's published number. Lower ids use the number
                // the user entered. An empty result opens nothing.
                if (card.fk_GiftCardTypeId >= 100) { phoneNumber = card.GiftCardType.BalancePhoneNumberDisplay; } else { phoneNumber = card.UserCardBalancePhone; }
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                {
                    try
                    {
                        PhoneDialer.Open(phoneNumber);
                    }
                    catch (Exception ex)
                    {
                        App.MobileApp.ShortAlert(ex.Message);
                    }
                }
            });
            CmdBalanceSync = new Command<string>(async (key) =>
            {
                giftcardbal.Model.GiftCard card = App.CurrentCard;
                // On success, the cached edit view model is cleared and the current page is
                // replaced by a new detail page. The current page is left in place when the sync
                // is not done.
                var done = await AppController.SyncCardSetting(Application.Current.MainPage, card);
                if (done)
                {
                    App.GiftCardEditViewModel = null;
                    GiftCardDetailPage cardDetailPage = new GiftCardDetailPage();
                    await NavController.NavWithoutCurrentPage((Application.Current.MainPage as MasterDetailPage).Detail.Navigation, cardDetailPage);


                }
            });

            // Both tips only show a long alert with a resource text.
            CmdTipRecognition = new Command<string>((key) =>
            {
                App.MobileApp.LongAlert(AppResources.GiftCardDetailCardPage_Recognition);
            });

            CmdTipScreenshot = new Command<string>((key) =>
            {
                App.MobileApp.LongAlert(AppResources.GiftCardDetailCardPage_Screenshot);
            });

        }

        /// <summary>
        /// Asks for confirmation, then deletes App.CurrentCard and its app link.
        /// </summary>
        public async void CardDelete()
        {
            bool result = await Application.Current.MainPage.DisplayAlert("", AppResources.AppDelete + "?", AppResources.AppYes, AppResources.AppNo);
            if (!result)
            {
                return;
            }

            giftcardbal.Model.GiftCard card = App.CurrentCard;
            // A card with type id 0 is given type 1 from the loaded type list before deletion.
            if (card.fk_GiftCardTypeId == 0)
            {
                var cardType = GiftCardTypeController.GiftCardTypeList.Find(t => t.GiftCardTypeId == 1);
                card.fk_GiftCardTypeId = cardType.GiftCardTypeId;
                card.GiftCardType = cardType;
            }

            await GiftCardController.GiftCard_Delete(card);
            GiftCardController.AppLink_Delete(card);

            INavigation nav = (Application.Current.MainPage as MasterDetailPage).Detail.Navigation;
            // After deletion the app pops back if there is a page under this one. Otherwise it
            // replaces the detail with the card list.
            if (nav.NavigationStack.Count > 1)
            {
                await nav.PopAsync();
            }
            else
            {
                (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new GiftCardListPage());
            }

        }

        /// <summary>
        /// Creates a new card from App.CurrentCard after confirmation. Each attached image is
        /// duplicated, so the copy does not share image records with the original.
        /// </summary>
        public async void CardCopy()
        {
            bool result = await Application.Current.MainPage.DisplayAlert("", AppResources.AppCopy + "?", AppResources.AppYes, AppResources.AppNo);
            if (!result)
            {
                return;
            }

            giftcardbal.Model.GiftCard oldcard = App.CurrentCard;
            giftcardbal.Model.GiftCard newCard = (giftcardbal.Model.GiftCard)oldcard.Clone();
            // An id of 0 marks the clone as a new record for the save below.
            newCard.GiftCardId = 0;

            GiftCardImage gci;
            if (newCard.fk_GiftCardImageId_PhotoFront > 0)
            {
                gci = await GiftCardController.GiftCardImage_Get(newCard.fk_GiftCardImageId_PhotoFront);
                // The image id is reset so that saving it creates a new image record. The id then
                // left on the object is taken as the copy's new image reference.
                gci.GiftCardImageId = 0;
                await GiftCardController.GiftCardImage_Save(gci, "");
                newCard.fk_GiftCardImageId_PhotoFront = gci.GiftCardImageId;
            }

            if (newCard.fk_GiftCardImageId_PhotoBack > 0)
            {
                gci = await GiftCardController.GiftCardImage_Get(newCard.fk_GiftCardImageId_PhotoBack);
                gci.GiftCardImageId = 0;
                await GiftCardController.GiftCardImage_Save(gci, "");
                newCard.fk_GiftCardImageId_PhotoBack = gci.GiftCardImageId;
            }

            if (newCard.fk_GiftCardImageId_PhotoReceipt > 0)
            {
                gci = await GiftCardController.GiftCardImage_Get(newCard.fk_GiftCardImageId_PhotoReceipt);
                gci.GiftCardImageId = 0;
                await GiftCardController.GiftCardImage_Save(gci, "");
                newCard.fk_GiftCardImageId_PhotoReceipt = gci.GiftCardImageId;
            }

            // After saving, the detail is reset to the card list instead of popping, so the list
            // is rebuilt and includes the new copy.
            await GiftCardController.GiftCard_Save(newCard, isNewItem: false);
            (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new GiftCardListPage());

        }
    }
}
