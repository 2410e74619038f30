/*
 * Loads account values from AppController.DeviceSetting and a sorted list of fourteen cultures,
 * preselecting the one stored under AppSettingKey.SwitchLanguage, so the user can edit email,
 * language and a coupon. CmdSettingSave applies recognized coupon codes, sets the language, writes
 * the email back and drops the app's cached GiftCardEditViewModel and ImageEditViewModel.
 * CmdSettingCancel replaces the detail page with a new SettingPage. Setters notify through
 * OnPropertyChanged, which sets ShowSave once SaveMode is turned on at the end of loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using lori.lib.mob.Model;
using Xamarin.Forms;

using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;

namespace giftcardbal.ViewModel
{
    /// <summary>
    /// 設定 ( 2020/7/20 )
    /// </summary>
    public class SettingEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 化式更新当地的云端
        /// </summary>
        public ICommand CmdSettingSave { get; protected set; }
        public ICommand CmdSettingCancel { get; protected set; }

        public SettingEditViewModel()
        {
            // LoadDataAsync is not awaited: the account fields and LanguageList are set before its
            // first await, while Language and SaveMode arrive after the database read, so edits
            // made before then do not set ShowSave.
            LoadDataAsync();
            CreateCommand();
        }

        /// <summary>
        /// 加载资料
        /// </summary>
        private async Task LoadDataAsync()
        {
            // Account values are shown from AppController.DeviceSetting; only UserEmail is written
            // back on save.
            this.UserEmail = AppController.DeviceSetting.Account_UserEmail;
            this.UserId = AppController.DeviceSetting.Account_UserId;
            this.DeviceId = AppController.DeviceSetting.Account_DeviceId;

            // 语言
            List<CultureInfo> cultureList = new List<CultureInfo>();
            // A culture is preselected only when its Name equals the stored SwitchLanguage value
            // exactly, for example "zh-Hans".
            cultureList.Add(new CultureInfo("en"));    /// 英文
            cultureList.Add(new CultureInfo("de"));    /// 德国
            cultureList.Add(new CultureInfo("fr"));    /// 法国
            cultureList.Add(new CultureInfo("hi"));    /// 印度
            cultureList.Add(new CultureInfo("pt"));    /// 葡萄牙
            cultureList.Add(new CultureInfo("da"));    /// 丹麦
            cultureList.Add(new CultureInfo("es"));    // スペイン
            cultureList.Add(new CultureInfo("it"));    // イタリア
            cultureList.Add(new CultureInfo("nl"));    // オランダ
            cultureList.Add(new CultureInfo("no"));    // Norwegen
            cultureList.Add(new CultureInfo("pl"));    // ポーランド
            cultureList.Add(new CultureInfo("sv"));    // スウェーデン
            cultureList.Add(new CultureInfo("zh-Hans")); // 簡体字中国語
            cultureList.Add(new CultureInfo("zh-Hant")); // 繁体字中国語

            // 排序
            LanguageList = cultureList.OrderBy(c => c.EnglishName).ToList();

            // 选定档
            var appSetting = await App.Database.AppSetting_Get(AppSettingKey.SwitchLanguage);
            // A blank stored value leaves Language unset; otherwise the culture whose Name matches
            // is chosen, or null when none does. These are the same instances as in LanguageList,
            // so a picker can find the selection.
            if (!string.IsNullOrWhiteSpace(appSetting.SettingValue))
            {
                this.Language = cultureList.FirstOrDefault(c => c.Name == appSetting.SettingValue);
            }

            // Set last so loading does not turn ShowSave on.
            SaveMode = true;
        }

        /// <summary>
        ///　设置按键环境
        /// </summary>
        public void CreateCommand()
        {
            /// 档案保存
            CmdSettingSave = new Command<string>(async (key) =>
            {
                // Coupon text is compared in lower case, so "GoodDay" matches, and a null Coupon
                // skips both checks through the null-conditional operator. A match stores the
                // ad-free flag with a start two days in the past and a far-future end, saves the
                // device setting, and clears the coupon.
                if (Coupon?.ToLower() == "goodday")
                {
                    AppController.DeviceSetting.Purchase_AdFree = true;
                    AppController.DeviceSetting.Purchase_AdFree_StartDate = DateTime.UtcNow.AddDays(-2);
                    AppController.DeviceSetting.Purchase_AdFree_EndDate = new DateTime(2999, 1, 1);
                    await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                    Coupon = "";
                }

                if (Coupon?.ToLower() == "test")
                {
                    // The test code saves the string "true" under AppSettingKey.TestMode.
                    var appSetting = await App.Database.AppSetting_Get(AppSettingKey.TestMode);
                    appSetting.SettingValue = "true";
                    await App.Database.AppSetting_Save(appSetting);
                    Coupon = "";
                }

                // 语言更新
                if (Language != null)
                {
                    // Applied only when a language is selected; otherwise the current language is
                    // left alone.
                    TranslateController.SetLanguage(Language.Name, true);
                }

                // 保存 Device Setting
                AppController.DeviceSetting.Account_UserEmail = UserEmail;
                // Saves the device setting again even if a coupon already saved it, this time with
                // the edited email.
                await App.Database.DeviceSetting_Save(AppController.DeviceSetting);

                App.GiftCardEditViewModel = null;
                App.ImageEditViewModel = null;
                // Cleared last because clearing Coupon above can turn ShowSave back on through
                // OnPropertyChanged.
                ShowSave = false;
            });

            /// 档案取消
            CmdSettingCancel = new Command<string>(async (key) =>
            {
                (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new SettingPage()) ;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Any notified change other than ShowSave itself sets ShowSave once SaveMode is true;
            // the exclusion lets ShowSave be set back to false.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (propertyName != "ShowSave" && SaveMode) ShowSave = true;
        }

        /// <summary>
        /// 设置此栏位是否化式写入的栏位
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

        public string _UserEmail { get; set; }
        public string UserEmail
        {
            get { return _UserEmail; }
            set
            {
                if (_UserEmail != value)
                {
                    _UserEmail = value;
                    OnPropertyChanged("UserEmail");
                }
            }
        }

        public string _UserId { get; set; }
        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                    OnPropertyChanged("UserId");
                }
            }
        }

        public string _DeviceId { get; set; }
        public string DeviceId
        {
            get { return _DeviceId; }
            set
            {
                if (_DeviceId != value)
                {
                    _DeviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }

        /// <summary>
        /// 语言
        /// </summary>
        public CultureInfo _Language { get; set; }
        /// <summary>
        /// CultureInfo has no == overload, so the change check compares references; a new
        /// CultureInfo("en") counts as different from the list's instance.
        /// </summary>
        public CultureInfo Language
        {
            get { return _Language; }
            set
            {
                if (_Language != value)
                {
                    _Language = value;
                    OnPropertyChanged("Language");
                }
            }
        }

        public List<CultureInfo> _LanguageList { get; set; }
        public List<CultureInfo> LanguageList
        {
            get { return _LanguageList; }
            set
            {
                if (_LanguageList != value)
                {
                    _LanguageList = value;
                    OnPropertyChanged("LanguageList");
                }
            }
        }

        public string _Coupon { get; set; }
        /// <summary>
        /// Free text checked only by CmdSettingSave, and cleared after a recognized code.
        /// </summary>
        public string Coupon
        {
            get { return _Coupon; }
            set
            {
                if (_Coupon != value)
                {
                    _Coupon = value;
                    OnPropertyChanged("Coupon");
                }
            }
        }
    }
}
