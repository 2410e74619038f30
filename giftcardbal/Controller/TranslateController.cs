/*
 * Switches the app's display language. SetLanguage reads the stored language setting and, when it
 * differs or the app is in demo mode, saves the new value. It then points resource lookups and the
 * native locale at the new culture. By default it also replaces the main page with a new
 * AppMasterPage, so screens are rebuilt with the new strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using giftcardbal.PageView;
using velrelor.lib.mob.Controller;
using lori.lib.mob.Model;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    public class TranslateController
    {
        public static List<string> WebsiteLanguageList = new List<string> { "en", "zh-tw", "zh", "de", "fr", "pt", "hi", "da", "es", "it", "nl", "no", "pl", "sv" };

        public static async void SetLanguage(string language, bool restart = true)
        {
            var db = await App.Database.AppSetting_Get(AppSettingKey.SwitchLanguage);

            // In demo mode the language is reapplied even when it matches the stored one.
            if (db.SettingValue != language || App.IsDemoMode)
            {
                db.SettingValue = language;
                await App.Database.AppSetting_Save(db);

                // An unrecognized name makes the CultureInfo constructor throw; as the method is
                // async void, that error does not return to the caller.
                var ci = new CultureInfo(language);
                Resource.AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);

                if (restart)
                    Xamarin.Forms.Application.Current.MainPage = new AppMasterPage();
            }
        }
    }
}
