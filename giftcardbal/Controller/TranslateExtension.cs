/*
 * A XAML markup extension that turns the resource key in Text into its localized string from the
 * embedded AppResources. All instances share one lazily created ResourceManager. Each instance
 * takes its culture from ILocalize once, when it is constructed on iOS or Android.
 */
using giftcardbal.Resource;
using velrelor.lib.mob.Controller;
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.Controller
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "giftcardbal.Resource.AppResources";
        /// <summary>
        /// Stays null on other platforms, where GetString then falls back to the current UI
        /// culture.
        /// </summary>
        readonly System.Globalization.CultureInfo CultureInfo;

        public string Text { get; set; }

        /// <summary>
        /// Created on the first lookup and shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() =>
                                                                            new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                CultureInfo = DependencyService.Get<ILocalize>().CultureInfo;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Text yields an empty string instead of a lookup.
            if (Text == null)
                return string.Empty;

            var translation = ResMgr.Value.GetString(Text, this.CultureInfo);

            // A key with no resource entry is shown as the key text itself.
            if (translation == null)
                translation = Text;

            return translation;
        }
    }
}
