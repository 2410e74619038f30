/*
 * A tabbed page whose content is declared in its XAML and loaded by the constructor; appearing
 * adds nothing beyond the base behaviour.
 */
using Xamarin.Forms;

using giftcardbal.Util;

namespace giftcardbal.PageView
{
	[lori.lib.mob.Control.PreserveAttribute (AllMembers = true)]
	public partial class PremiumPage : TabbedPage
	{
		public PremiumPage ()
		{
			InitializeComponent ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

		}


	}
}
