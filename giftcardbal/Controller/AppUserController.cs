/*
 * Calls the API's MobileUser endpoints under AppController.app_apiurl. UserLogin and UserRegister
 * post form-encoded credentials and return either the server payload or its error text as a plain
 * string. UserDataMerge and UserDataSave post the purchase state from AppController.DeviceSetting
 * as JSON. UserDataRestore pulls that state back, saves it locally and may show a server message.
 * DeviceAward reports a referral install. The three data methods return false at once when no user
 * email is stored, and they require DeviceSetting to be assigned; login, register and DeviceAward
 * do not read it.
 */
using lib;
using lib.Http;
using lib.Util;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace giftcardbal.Controller
{
    public static class AppUserController
    {
        public static async Task<string> UserLogin(string email, string psw)
        {
            // A null email or password becomes an empty field; both values are percent-encoded, so
            // characters such as '&' or '=' cannot split the form.
            var postContent = $"email={Uri.EscapeDataString(email ?? "")}&password={Uri.EscapeDataString(psw ?? "")}";

            // Sent as a form body, so the password stays out of the URL and the logs that keep it.
            HttpResult http = await HttpController.HttpPost(AppController.app_apiurl + "/MobileUser/UserLogin", new StringContent(postContent, Encoding.UTF8, "application/x-www-form-urlencoded"), false);
            // A null result becomes the literal "Error"; otherwise the caller gets the payload on
            // success or the error message, both as strings, and must tell them apart by content.
            if (http == null)
            {
                return "Error";
            }
            return http.Success ? http.Payload : http.ErrorMessage;
        }

        public static async Task<string> UserRegister(string email, string psw, string deviceId)
        {
            // Same form layout as UserLogin, with the device id added as a third field.
            var postContent = $"email={Uri.EscapeDataString(email ?? "")}&password={Uri.EscapeDataString(psw ?? "")}&deviceId={deviceId}";

            HttpResult http = await HttpController.HttpPost(AppController.app_apiurl + "/MobileUser/UserRegister", new StringContent(postContent, Encoding.UTF8, "application/x-www-form-urlencoded"), false);
            if (http == null)
            {
                return "Error";
            }
            return http.Success ? http.Payload : http.ErrorMessage;
        }

        public static async Task<bool> UserDataMerge()
        {
            var userEmail = AppController.DeviceSetting.Account_UserEmail;
            if (string.IsNullOrWhiteSpace(userEmail))
            {
                return false;
            }
            // Merge and Save send the same snapshot of purchase state, including the encryption
            // passcode and its hash; only the endpoint differs.
            HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new AppUser() {
                UserEmail = userEmail,
                DeviceIdentifier = AppController.DeviceSetting.Account_DeviceId,
                Purchase_GCB_Coin = AppController.DeviceSetting.Purchase_GCB_Coin,
                Purchase_AdFree = AppController.DeviceSetting.Purchase_AdFree,
                Purchase_AdFree_StartDate = AppController.DeviceSetting.Purchase_AdFree_StartDate,
                Purchase_AdFree_EndDate = AppController.DeviceSetting.Purchase_AdFree_EndDate,
                Purchase_Encryption = AppController.DeviceSetting.Purchase_Encryption,
                Purchase_Encryption_Passcode = AppController.DeviceSetting.Purchase_Encryption_Passcode,
                Purchase_Encryption_PasscodeHash = AppController.DeviceSetting.Purchase_Encryption_PasscodeHash,
                Purchase_Backup = AppController.DeviceSetting.Purchase_Backup
            }), Encoding.UTF8, "application/json");
            // The HTTP result is ignored, so true means the request completed rather than that the
            // server merged anything; exceptions are not caught here and reach the caller.
            await HttpController.HttpPost(AppController.app_apiurl + "/MobileUser/UserDataMerge", httpContent, false);
            return true;
        }

        public static async Task<bool> UserDataSave()
        {
            try
            {
                var userEmail = AppController.DeviceSetting.Account_UserEmail;
                if (string.IsNullOrWhiteSpace(userEmail))
                {
                    return false;
                }
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new AppUser()
                {
                    UserEmail = userEmail,
                    DeviceIdentifier = AppController.DeviceSetting.Account_DeviceId,
                    Purchase_GCB_Coin = AppController.DeviceSetting.Purchase_GCB_Coin,
                    Purchase_AdFree = AppController.DeviceSetting.Purchase_AdFree,
                    Purchase_AdFree_StartDate = AppController.DeviceSetting.Purchase_AdFree_StartDate,
                    Purchase_AdFree_EndDate = AppController.DeviceSetting.Purchase_AdFree_EndDate,
                    Purchase_Encryption = AppController.DeviceSetting.Purchase_Encryption,
                    Purchase_Encryption_Passcode = AppController.DeviceSetting.Purchase_Encryption_Passcode,
                    Purchase_Encryption_PasscodeHash = AppController.DeviceSetting.Purchase_Encryption_PasscodeHash,
                    Purchase_Backup = AppController.DeviceSetting.Purchase_Backup
                }), Encoding.UTF8, "application/json");
                // The result is ignored here as well; only an exception yields false, after it is
                // logged.
                await HttpController.HttpPost(AppController.app_apiurl + "/MobileUser/UserDataSave", httpContent, false);
            }
            catch (Exception ex)
            {
                lori.lib.mob.Controller.DebugController.Log(ex);
                return false;
            }
            return true;
        }

        public static async Task<bool> UserDataRestore()
        {
            try
            {
                var userEmail = AppController.DeviceSetting.Account_UserEmail;
                var deviceId = AppController.DeviceSetting.Account_DeviceId;
                if (string.IsNullOrWhiteSpace(userEmail))
                {
                    return false;
                }
                // Sent as a GET query string; the email is escaped and the device id is appended
                // as stored.
                var postContent = $"email={Uri.EscapeDataString(userEmail)}&deviceId={deviceId}";

                HttpResult http = await HttpController.HttpGet(AppController.app_apiurl + "/MobileUser/UserDataRestore?" + postContent, false);
                // A null result or an empty payload falls through to false and leaves the local
                // settings untouched.
                if (http != null && !string.IsNullOrWhiteSpace(http.Payload))
                {
                    // The stored message is compared with the remote one before it is overwritten,
                    // so showMsg is true only when the server message changed.
                    var remoteUser = JsonConvert.DeserializeObject<AppUser>(http.Payload);
                    //check message first
                    var showMsg = AppController.DeviceSetting.Account_UserMessage != remoteUser.UserMessage;
                    //save
                    AppController.DeviceSetting.Purchase_GCB_Coin = remoteUser.Purchase_GCB_Coin;
                    // Remote flags and dates overwrite the local ones and are saved at once; the
                    // passcode and hash that Save and Merge send are not taken back here.
                    AppController.DeviceSetting.Purchase_AdFree = remoteUser.Purchase_AdFree;
                    AppController.DeviceSetting.Purchase_AdFree_StartDate = remoteUser.Purchase_AdFree_StartDate;
                    AppController.DeviceSetting.Purchase_AdFree_EndDate = remoteUser.Purchase_AdFree_EndDate;
                    AppController.DeviceSetting.Purchase_Encryption = remoteUser.Purchase_Encryption;
                    AppController.DeviceSetting.Purchase_Backup = remoteUser.Purchase_Backup;
                    AppController.DeviceSetting.Account_UserMessage = remoteUser.UserMessage;
                    await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                    //notify
                    if (showMsg && !string.IsNullOrWhiteSpace(remoteUser.UserMessage))
                    {
                        // UserMessage holds a JSON array of messages, and only the first message's
                        // text is shown. An empty array throws at First(); the catch then returns
                        // false even though the settings were already saved.
                        var messages=JsonConvert.DeserializeObject<List<AppUserMessage>>(remoteUser.UserMessage);
                        App.MobileApp.LongAlert(messages.First().Message);

                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                lori.lib.mob.Controller.DebugController.Log(ex);
            }
            return false;
        }

        public static async Task<bool> DeviceAward(string referDeviceId, string installDeviceId)
        {
            try
            {
                // Without a referring device id, nothing is sent.
                if (string.IsNullOrWhiteSpace(referDeviceId))
                {
                    return false;
                }
                var postContent = $"deviceId={referDeviceId}&deviceInstall={installDeviceId}&awardType=SocialShareInstall";
                HttpResult http = await HttpController.HttpGet(AppController.app_apiurl + "/MobileUser/DeviceAward?" + postContent, false);
                // A null result throws here, and the catch turns that into false.
                return http.Success;
            }
            catch (Exception ex)
            {
                lori.lib.mob.Controller.DebugController.Log(ex);
            }
            return false;
        }

    }
}
