/*
 * Extends the gift card edit view model with a GiftCardQuery, a FormsWebView reference, a
 * UrlCompleted string and two boolean flags, all plain settable properties; the constructor only
 * passes the card to the base.
 */
using Xamarin.Forms;
using Xam.Plugin.WebView.Abstractions;

using giftcardbal.Control;
using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using giftcardbal.Resource;

namespace giftcardbal.ViewModel
{
    public class GiftCardQueryViewModel : GiftCardEditViewModel
    {
        public GiftCardQuery GiftCardQuery { get; set; }

        public FormsWebView WebView { get; set; }
        public string UrlCompleted { get; set; }
        public bool SettingLoginClicked { get; set; }
        public bool SettingDevelopModeCallBackShown { get; set; }

        public GiftCardQueryViewModel(GiftCard gc) : base(gc)
        {
        }
    }
}
