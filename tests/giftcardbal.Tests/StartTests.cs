using System.Linq;
using giftcardbal.PageView;
using Xamarin.Forms;
using Xunit;

namespace giftcardbal.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_J2_FreshPhoneWalksWelcomeTour_NextStartGoesToCardList()
        {
            using (var phone = TestPhone.Start())
            {
                Assert.NotNull(phone.Page<WelcomePage>());
                phone.Run("tap btnNext", "tap btnNext", "tap btnStart");
                Assert.NotNull(phone.Page<AppMasterPage>());
                Assert.NotNull(phone.Page<GiftCardListPage>());
                Assert.True(phone.Await(phone.Db.DeviceSetting_Get()).Tutorial_AppWelcome);

                phone.Restart();
                Assert.Null(phone.Page<WelcomePage>());
                Assert.NotNull(phone.Page<GiftCardListPage>());
                Assert.Equal(2, phone.Await(phone.Db.DeviceSetting_Get()).VoteReview_OpenCount);
            }
        }

        [Fact]
        public void AppMasterPage_MenuChoiceReplacesDetail()
        {
            using (var phone = TestPhone.OnCardList())
            {
                phone.Run("menu 3");
                var shell = phone.Page<AppMasterPage>();
                Assert.IsType<SettingPage>(((NavigationPage)shell.Detail).CurrentPage);
                Assert.False(shell.IsPresented);
                phone.Run("menu Add card");
                Assert.IsType<GiftCardSearchPage>(((NavigationPage)shell.Detail).CurrentPage);
            }
        }
    }
}
