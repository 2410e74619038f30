using Xamarin.Forms;
using lori.lib.mob.Model;

namespace giftcardbal.PageView
{
    public partial class GiftCardDetailEditPage : ContentPage, IAdPage
    {
        /// <summary>
        /// Does not set BindingContext; the bound commands and fields come from elsewhere.
        /// </summary>
        public GiftCardDetailEditPage()
		{
            // Must run first: builds the named controls from the XAML.
            InitializeComponent();
        }

    }
}
