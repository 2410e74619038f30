/*
 * Covers the first start and the menu: a fresh phone shows the welcome tour, saves that it was
 * seen, and starts on the card list next time; menu picks swap the master page's detail.
 */
using System.Linq;
using giftcardbal.PageView;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshPhoneWalksWelcomeTour_NextStartGoesToCardList()
        {
            using (var phone = TestPhone.Start())
            {
                Assert.NotNull(phone.Page<WelcomePage>());
                phone.Run("tap btnNext", "tap btnNext", "tap btnStart");
                phone.WaitFor(() => phone.Page<GiftCardListPage>() != null, "the card list");
                // The tour flag is saved asynchronously, so the test waits for it before
                // restarting.
                phone.WaitFor(() => phone.Await(phone.Db.DeviceSetting_Get()).Tutorial_AppWelcome == true, "the saved tour");

                phone.Restart();
                Assert.Null(phone.Page<WelcomePage>());
                Assert.NotNull(phone.Page<GiftCardListPage>());
                // The open count rises once per start: one for the tour start and one for the
                // restart.
                Assert.Equal(2, phone.Await(phone.Db.DeviceSetting_Get()).VoteReview_OpenCount);
            }
        }

        [Fact]
        public void AppMasterPage_MenuChoiceReplacesDetail()
        {
            using (var phone = TestPhone.OnCardList())
            {
                // Menu entry 3 must put Settings in the detail and close the flyout.
                phone.Run("menu 3");
                var shell = phone.Page<AppMasterPage>();
                phone.WaitFor(() => ((NavigationPage)shell.Detail).CurrentPage is SettingPage, "the settings page");
                Assert.False(shell.IsPresented);
                phone.Run("menu Add card");
                phone.WaitFor(() => ((NavigationPage)shell.Detail).CurrentPage is GiftCardSearchPage, "the search page");
            }
        }
    }
}
