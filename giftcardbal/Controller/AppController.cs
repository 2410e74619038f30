/*
 * Holds the app's configuration as static fields and keeps the current DeviceSetting, which other
 * controllers read and write. AppSetting_Load reads the single device-settings row, creating and
 * saving it on first run. SyncSetting asks the user, then refreshes region and card-type data from
 * the API in a fixed order and records the sync time on DeviceSetting. That makes DeviceSetting a
 * precondition for a successful SyncSetting. SyncCardSetting refreshes the type of a single card.
 * Email_AppInfo builds plain-text diagnostic lines for support mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using giftcardbal.Model;
using giftcardbal.Resource;
using lori.lib.mob.Model;

namespace giftcardbal.Controller
{
    public class AppController
    {
        public const string RESOURCENAMESPACE = "giftcardbal.Resource.";

        /// <summary>
        /// Read from App.MobileApp on each access, so that object must already exist.
        /// </summary>
        public static string app_version { get { return App.MobileApp.GetVersion(); } }
        public static string app_build { get { return App.MobileApp.GetBuild().ToString(); } }

        public static string app_name = "Gift Card Balance";
        public static string app_apiurl = "http://192.168.0.80:8888";
        public static string app_applink = "https://cardlink.example/link/";
        public static string app_email = "";
        
        public static string app_locale = "";
        
        public static bool votereview_enabled = false;
        public static string votereview_appid = "";

        public static string app_edition = "";
        public static string app_store = "";

        public static string app_adtype = "";
        public static string app_adid = "";
        public static string app_adidbanner = "";
        public static string app_adidinterstitial = "";

        public static bool purchase_enabled = false;
        public static string purchase_storename = "";
        public static string purchase_gcb_100_coin = "";
        
        /// <summary>
        /// Shared mutable settings used directly by AdvertController and AppUserController; it is
        /// null until assigned.
        /// </summary>
        public static DeviceSetting DeviceSetting { get; set; }
        

        public static string app_encryptionpasscode = "";
        public static string app_datakey = "YOUR_DATA_KEY";
        /// <summary>
        /// Fetched from the device-info plugin on each access.
        /// </summary>
        public static string app_deviceid { get { return Plugin.DeviceInfo.CrossDeviceInfo.Current.Id; } }
        
        public static async Task<DeviceSetting> AppSetting_Load()
        {
            var setting = await App.Database.DeviceSetting_Get();
            if (setting == null)
            {
                // First run: the new row always gets id 1, matching the single-row rule in
                // DbController.DeviceSetting_Save.
                setting = new DeviceSetting();
                setting.DeviceSettingId = 1;
                // Set two days before now, so the stored last-sync time starts in the past.
                setting.DateTimeSettingSync = DateTime.Now.AddDays(-2);
                setting.Account_DeviceId = app_deviceid;
                // Only the exact value "paid" unlocks all three purchases, and only on a newly
                // created row; existing rows keep their flags.
                if (app_edition == "paid")
                {
                    setting.Purchase_AdFree = true;
                    setting.Purchase_Backup = true;
                    setting.Purchase_Encryption = true;
                }
                await App.Database.DeviceSetting_Save(setting);
            }

            // Fills in the device id for a saved row that lacks one and saves it again.
            if (string.IsNullOrWhiteSpace(setting.Account_DeviceId))
            {
                setting.Account_DeviceId = app_deviceid;
                await App.Database.DeviceSetting_Save(setting);
            }
            return setting;
        }

        public static async Task<bool> SyncSetting(Xamarin.Forms.Page page)
        {
            // Answering No returns false without any network call.
            if (await page.DisplayAlert("", AppResources.HelpPage_UpdateAlert, AppResources.AppYes, AppResources.AppNo))
            {
                App.MobileApp.ShortAlert(AppResources.AppProgress);
                try
                {
                    App.MobileApp.ShortAlert(AppResources.HelpPage_UpdateProcessCard);
                    // Order matters here. The region and full card-type lists come first, then the
                    // queries for only those types used by saved cards (ids from
                    // GiftCardType_GetUpdate), and last the caches are rebuilt from the fresh
                    // rows.
                    await GiftCardTypeController.RegionType_FetchFromApi();
                    await GiftCardTypeController.GiftCardType_FetchFromApi("Full", DateTime.UtcNow);
                    App.MobileApp.ShortAlert(AppResources.HelpPage_UpdateProcessQuery);
                    await GiftCardTypeController.GiftCardTypeQuery_FetchFromApi((await App.Database.GiftCardType_GetUpdate()).Select(q => q.Id).ToList());
                    await GiftCardTypeController.RegionType_Cache(true);
                    await GiftCardTypeController.GiftCardType_Cache(true);
                    //save to last sync date
                    DeviceSetting.DateTimeSettingSync = DateTime.UtcNow;
                    await App.Database.DeviceSetting_Save(DeviceSetting);
                }
                catch (Exception ex)
                {
                    // Any failure is reported and returns false. The sync date then stays
                    // unchanged, but steps that already finished remain applied.
                    velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, new Dictionary<string, string>());
                    return false;
                }
                App.MobileApp.ShortAlert(AppResources.AppCompleted);
                return true;
            }
            return false;
        }

        public static async Task<bool> SyncCardSetting(Xamarin.Forms.Page page, GiftCard card)
        {
                App.MobileApp.ShortAlert(AppResources.AppProgress);
                try
                {
                    // A card without a loaded GiftCardType throws here; the catch below turns that
                    // into false.
                    var cardId = card.GiftCardType.GiftCardTypeId;
                    await GiftCardTypeController.GiftCardType_GiftCardTypeSetting(new List<int>() { cardId });
                    await GiftCardTypeController.GiftCardType_CacheUpdate(cardId);
                    // Replaces the card's type with the refreshed cached copy, so the caller's
                    // card object sees the new settings.
                    card.GiftCardType = GiftCardTypeController.GiftCardType_Get(cardId);
                }
                catch (Exception ex)
                {
                    velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, new Dictionary<string, string>());
                    return false;
                }
                App.MobileApp.ShortAlert(AppResources.AppCompleted);
                return true;
        }

        public static string Email_AppInfo()
        {
            // Example: store "ios", version "1.2" and build 34 give
            // "Platform=ios\r\nVersion=1.2.34\r\n".
            var body = $"Platform={app_store}\r\n" +
                            $"Version={app_version}.{app_build}\r\n";
            // The region line is added only once settings are loaded.
            if (DeviceSetting != null)
            {
                body += $"Region={DeviceSetting.Setting_RegionPrimary}\r\n";
            }
            return body;
        }
    }
}
