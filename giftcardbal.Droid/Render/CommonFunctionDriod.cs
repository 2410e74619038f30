/*
 * Implements the app's device-feature interface on Android: storage paths, version info, toasts
 * and dialogs, email with attachments, keyboard hiding, simulated typing, phone dialing, asset
 * HTML and ad warmup. Dialogs, email launching and asset reading go through MainActivity.Instance,
 * so they need that activity to exist; toasts use the application context instead. The methods
 * keep no shared state and can be called in any order. Errors from toasts and email are reported
 * to ExceptionController.AzureCrash instead of being thrown.
 */
using System.IO;
using Android.Content;
using Android.OS;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Net;
using Java.IO;
using giftcardbal.Resource;
using Plugin.Messaging;
using Android.Util;
using PCLStorage;
using System.Threading;
using Android.Widget;
using Android.App;
using Android.Views.InputMethods;
using giftcardbal.Controller;
using giftcardbal.Model;
using lori.lib.mob.Controller;
using lori.lib.mob.Model;
using velrelor.lib.mob.Controller;
namespace giftcardbal.Droid.Render
{
    /// <summary>
    /// Android side of IMobileApp for device features.
    /// </summary>
    public class CommonFunctionDriod : IMobileApp
    {
        public string GetDbPath(string directory)
        {
            // Puts the given directory under the local application data folder, for example "db"
            // becomes "<local app data>/db".
            return Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), directory);
        }
        public bool WebJsAvailable()
        {
            // True on Android KitKat (API 19) or newer.
            return global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
        }

        public void DeviceLog(string log)
        {

            Log.WriteLine(LogPriority.Info, "giftcardbal", log);
        }

        public void LongAlert(string message)
        {
            try
            {
                Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Long).Show();
            }
            catch (System.Exception e)
            {
                // The failed toast's text is attached under the "Toast" key so the crash report
                // shows what was being displayed.
                var properties = new System.Collections.Generic.Dictionary<string, string>();
                properties.Add("Toast", message);
                ExceptionController.AzureCrash(e, properties);
            }
        }

        public void ShortAlert(string message)
        {
            try
            {
                Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Short).Show();
            }
            catch (System.Exception e)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>();
                properties.Add("Toast", message);
                ExceptionController.AzureCrash(e, properties);
            }
        }

        public void LongPopupAlert(string message)
        {
            // The OK handler does nothing, so the button only dismisses the dialog.
            new AlertDialog.Builder(MainActivity.Instance).SetMessage(message).SetPositiveButton(AppResources.AppOk, (sender, e) => { }).Show();
        }

        public void ShortPopupAlert(string message)
        {
            new AlertDialog.Builder(MainActivity.Instance).SetMessage(message).SetPositiveButton(AppResources.AppOk, (sender, e) => { }).Show();
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            // Reads the package info of this app's own package with no extra flags and returns its
            // version name.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public int GetBuild()
        {
            var context = Android.App.Application.Context;
            // Same lookup as GetVersion, but returns the integer version code.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
        }

        public async  void SendEmail(string emailTo, string title, string body, List<EmailAttachment> attachmentList)
        {
            var pathList = new List<IParcelable>();
            foreach (var attachment in attachmentList)
            {
                var filepath = attachment.FilePath;

                // Private files are copied to the public Downloads folder so the mail app can read
                // them, for example a private "receipt.pdf" is sent as "<Downloads>/receipt.pdf".
                if(attachment.IsPrivateFile)
                {
                    var android_dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);

                    var file = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(attachment.FilePath);
                    IFolder folder = await  PCLStorage.FileSystem.Current.GetFolderFromPathAsync(android_dir.Path);
                    await FileController.CopyFileTo(file, folder, file.Name, CancellationToken.None);

                    filepath = folder.Path+"/"+file.Name;
                }
                var receiptFile = new Java.IO.File(filepath);
                Android.Net.Uri androidUri = Android.Net.Uri.FromFile(receiptFile);

                // Makes the file readable by every app, not only its owner, so the receiving app
                // can open it.
                receiptFile.SetReadable(true, false);
                    pathList.Add(androidUri);
            }

            var email = new Intent(Android.Content.Intent.ActionSendMultiple);
            // With no recipient the extra is left out and the user fills in the address in the
            // mail app.
            if (!string.IsNullOrEmpty(emailTo))
            {
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { emailTo });
            }
            email.PutExtra(Android.Content.Intent.ExtraSubject, title);
            email.PutExtra(Android.Content.Intent.ExtraText, body);
            if(pathList.Count > 0)
            {
                // The stream extra is added only when there is at least one attachment.
                email.PutParcelableArrayListExtra(Intent.ExtraStream, pathList);
            }
            // The message/rfc822 type limits the chooser to email-capable apps.
            email.SetType("message/rfc822");

            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            try
            {
                MainActivity.Instance.StartActivity(email);
            }
            catch (System.Exception e)
            {
                ExceptionController.AzureCrash(e, "CommonFunctionDriod", "SendEmail");
                // The user sees a short toast with the error text, and the exception does not
                // propagate.
                App.MobileApp.ShortAlert(AppResources.AppError + ":" + e.Message);
            }
        }

        public void HideInput()
        {
            var inputManager = InputMethodManager.FromContext(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext);
            // Hides the keyboard of the current activity's window; the NotAlways flag does not
            // close a keyboard that the user explicitly forced open.
            inputManager.HideSoftInputFromWindow(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }

        public void ClipBoardPaste(string text, string field)
        {
            // Typing is sent from a worker task because Instrumentation.SendStringSync blocks
            // until the key events are handled and may not run on the main thread.
            Task.Factory.StartNew(
                    () =>
                    {
                        Run(text);
                    });
        }

        public bool Run(string text)
        {
            var inst = new Instrumentation();
            // Injects the text as key events into the focused view, as if it were typed.
            inst.SendStringSync(text);
            return true;
        }

        public void DialPhone(string number)
        {
            IPhoneCallTask phoneDialer = CrossMessaging.Current.PhoneDialer;
            // Dials only when the device can place calls and the number is not blank; otherwise
            // nothing happens and no error is shown.
            if (phoneDialer.CanMakePhoneCall)
            {
                if(!string.IsNullOrWhiteSpace(number))
                    phoneDialer.MakePhoneCall(number);
            }

        }

        public void PermissionNotification()
        {
        }

        public string Pickfile() { return ""; }

        public async Task<string> LocalHtml_Load(string fileName)
        {
            // Opens the named file from the APK assets and returns all of its text.
            using (var streamReader = new StreamReader(MainActivity.Instance.Assets.Open(fileName)))
            {
                return streamReader.ReadToEnd();
            }
        }
        public string LocalHtml_Path()
        {
            // Base URL for assets bundled in the APK, so paths resolve against the same files that
            // LocalHtml_Load reads.
            return "file:///android_asset/";
        }

        public void AdWarmup()
        {
            // Delegates to AdManager so ads are prepared before they are requested.
            AdManager.PrepareWarmup();
        }

    }
}
