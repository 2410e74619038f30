/*
 * Supplies the app's culture. It uses the language saved under the SwitchLanguage setting, or else
 * the phone's locale, and falls back to English when the name is unknown. SetLocale applies a
 * culture to the current thread and to threads created later.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using lori.lib.mob.Model;
using velrelor.lib.mob.Controller;
using Xamarin.Forms;

[assembly: Dependency(typeof(giftcardbal.Droid.Render.Localize))]
namespace giftcardbal.Droid.Render
{
    /// <summary>
    /// The phone's language, or the one the user chose in the app.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// This is the culture in use now, not the saved choice; GetCurrentCultureInfo reads that.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public async Task<CultureInfo> GetCurrentCultureInfo()
        {
            var chosen = await App.Database.AppSetting_GetValue(AppSettingKey.SwitchLanguage);
            // Java locales use underscores, so en_US becomes en-US, the form CultureInfo accepts.
            var name = string.IsNullOrWhiteSpace(chosen) ? Java.Util.Locale.Default.ToString().Replace("_", "-") : chosen;
            try
            {
                return new CultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo("en");
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            // The defaults give the same culture to threads that have not set their own.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }
}
