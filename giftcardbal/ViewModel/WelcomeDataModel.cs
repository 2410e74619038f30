/*
 * Holds the three welcome slides in one static shared list, each flagging which page it shows and
 * whether it offers a next or a last action.
 */
namespace giftcardbal.ViewModel
{
	[lori.lib.mob.Control.Preserve(AllMembers = true)]
	public class WelcomeDataModel
	{
		public static System.Collections.Generic.IList<WelcomeDataModel> All
		{get;set;}

		static WelcomeDataModel()
		{
			// The third slide is the only one with LastSlide true and NextSlide false; the first
			// two both have NextSlide set.
			All = new System.Collections.ObjectModel.ObservableCollection<WelcomeDataModel>() {
				new WelcomeDataModel() { NextSlide = true,  LastSlide = false, Page1 = true },
				new WelcomeDataModel() { NextSlide = true,  LastSlide = false, Page2 = true },
				new WelcomeDataModel() { NextSlide = false, LastSlide = true,  Page3 = true },
			};
		}
		#region Constructors
		public WelcomeDataModel() { }
		#endregion

		#region Methods
		#endregion

		#region Properties
		public bool NextSlide
		{ get; set; } = false;

		public bool LastSlide
		{ get; set; } = false;

		public bool Page1
		{ get; set; } = false;

		public bool Page2
		{ get; set; } = false;

		public bool Page3
		{ get; set; } = false;
		#endregion
	}
}
