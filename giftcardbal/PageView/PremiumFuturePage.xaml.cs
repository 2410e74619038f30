/*
 * Xamarin.Forms page showing only its compiled XAML layout, adding no behavior of its own.
 */
using lori.lib.mob.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
    [Preserve(AllMembers = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PremiumFuturePage : ContentPage
	{
        public PremiumFuturePage ()
		{
			// Loads the controls declared in XAML; named elements stay null until it runs.
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
	}
}
