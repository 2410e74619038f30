using giftcardbal.Resource;
using giftcardbal.ViewModel;
using lori.lib.mob.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView {
    public partial class GiftCardDetailPage : TabbedPage, IAdPage {
        public bool isNewItem { get; set; }

        public int AppearingCount { get; set; }

        public GiftCardDetailPage() {
            InitializeComponent();
            Title = AppResources.GiftCardDetailPage_Title;
            if (Device.RuntimePlatform == Device.macOS) {
                NavigationPage.SetHasBackButton(this, false);
            }
        }

        /// <summary>
        /// The child tabs get their flags before the view model is set up, so each tab sees the
        /// current counts when it appears.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            cardPage.isNewItem = isNewItem;
            cardPage.AppearingCount = AppearingCount;
            editPage.AppearingCount = AppearingCount;
            balancePage.AppearingCount = AppearingCount;
            GiftCardEditViewModel viewModel = App.GiftCardEditViewModel;
            // The view model is reused only while it belongs to the current card object. Opening a
            // card again from the list, a different card, or having none yet, builds a new one and
            // stores it in App. This keeps edits from one card from showing on another.
            if (viewModel == null || viewModel.GiftCard != App.CurrentCard) {
                viewModel = new GiftCardEditViewModel(App.CurrentCard);
                App.GiftCardEditViewModel = viewModel;
            }
            BindingContext = viewModel;
        }
    }
}
