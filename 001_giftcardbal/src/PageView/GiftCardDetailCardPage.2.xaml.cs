using giftcardbal.Controller;
using giftcardbal.Views;
using lori.lib.mob.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftCardDetailCardPage : ContentPage, IAdPage
    {
        public GiftCardDetailCardPage()
        {
            // Builds the XAML tree; named fields like etBalance and adMob stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
