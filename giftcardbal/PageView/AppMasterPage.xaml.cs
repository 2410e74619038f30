using System;
using giftcardbal.ViewModel;
using Xamarin.Forms;

namespace giftcardbal.PageView
{
    /// <summary>
    /// The app's shell: the menu as Master and the chosen page, in a NavigationPage, as Detail.
    /// </summary>
    public partial class AppMasterPage : MasterDetailPage
    {
        public AppMasterPage()
        {
            InitializeComponent();
            menuPage.listView.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Opens a new page of the chosen item's type and closes the menu.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
                menuPage.listView.SelectedItem = null;
                IsPresented = false;
            }
        }
    }
}
