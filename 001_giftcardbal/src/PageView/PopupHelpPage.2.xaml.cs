using System.Net.Http;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    /// <summary>
    /// Selects which help topic the help popup shows.
    /// </summary>
    public enum PopupHelpType
    {
        AppGiftCard,
        AppGiftCardEdit,
        AppGiftCardCustomise,
        AppGiftCardSearch,
        AppGiftCardPhoto,
        AppBalanceCheck,
        AppBalanceCheckSms,
        AppAbout,
        AppHelp,
        AppIntro,
    }
}
