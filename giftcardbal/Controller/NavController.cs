/*
 * Opens the gift-card query page for a card once its query setting is present, and provides the
 * two push helpers used for that. GoToQueryPageAsync tries the stored setting first, then a full
 * card-setting sync and a second read. It stops with an alert only when both leave QuerySetting
 * null. The page is then either stacked on the current page or swapped in for it.
 */
using giftcardbal.Model;
using giftcardbal.PageView;
using giftcardbal.Resource;
using velrelor.lib.mob.Controller;
using lori.lib.mob.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using giftcardbal.ViewModel;

namespace giftcardbal.Controller
{
    public static class NavController
    {
        /// <summary>
        /// 跳转卡片查询页面
        /// </summary>
        /// <param name="nav"></param>
        /// <param name="gc"></param>
        /// <returns></returns>
        public static async Task<bool> GoToQueryPageAsync(INavigation nav, GiftCard gc, bool navTree = true, bool isQueryRestart = false)
        {
            // This alert is only a progress hint; GiftCardTypeQuery_Get below makes its own age
            // check and refetches only past 48 hours.
            if (await GiftCardTypeController.GiftCardTypeQuery_NeedSync(gc.GiftCardType.fk_GiftCardTypeQueryId))
            {
                App.MobileApp.ShortAlert(AppResources.AppProgress);
            }
            var giftCardQuery = await GiftCardTypeController.GiftCardTypeQuery_Get(gc.GiftCardType.fk_GiftCardTypeQueryId);
            if (giftCardQuery == null || giftCardQuery.QuerySetting == null)
            {
                //比较异常，直接后台fetchFromApi，再重新读取
                App.MobileApp.ShortAlert(AppResources.AppUpdating);
                // This sync is broader than the query fetch inside GiftCardTypeQuery_Get. The case
                // is reported even when the second read succeeds.
                await AppController.SyncCardSetting(null, gc);
                giftCardQuery = await GiftCardTypeController.GiftCardTypeQuery_Get(gc.GiftCardType.fk_GiftCardTypeQueryId);
                ExceptionController.AzureCrash("GoToQueryPageAsync", "GiftCardTypeId", gc.fk_GiftCardTypeId.ToString());
            }
            if (giftCardQuery == null || giftCardQuery.QuerySetting == null)
            {
                App.MobileApp.ShortAlert(AppResources.GiftCardDetailEditPage_QueryError);
                return false;
            }
            GiftCardQueryViewModel vm = new GiftCardQueryViewModel(gc);
            vm.GiftCardQuery = giftCardQuery;

            // The page constructor reads the desktop-mode flag from the setting, which the null
            // check above guarantees is present.
            GiftCardQueryPage navPage = new GiftCardQueryPage(vm.GiftCardQuery.QuerySetting.SettingDesktopMode);
            navPage.BindingContext = vm;
            navPage.IsQueryRestart = isQueryRestart;
            navPage.GoToQueryPageAsync_Message = "gcQuery=" + (giftCardQuery == null).ToString() ;
            if (navTree)
            {
                await Nav(nav, navPage);
            }
            else
            {
                await NavWithoutCurrentPage(nav, navPage);
            }
            return true;
        }

        /// <summary>
        /// 进入登陆页面的设置，去除当前页面
        /// </summary>
        /// <param name="nav"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static async Task NavWithoutCurrentPage(INavigation nav, Page page)
        {
            Page lastpage = null;
            // With an empty stack nothing is removed. Otherwise the top page is captured before
            // the push and removed after it, so the new page takes its place and back navigation
            // skips the old one.
            if (nav.NavigationStack.Count >= 1)
            {
                lastpage = nav.NavigationStack.Last();
            }
            await nav.PushAsync(page);
            if (lastpage != null)
            {
                nav.RemovePage(lastpage);
            }
        }

        public static async Task Nav(INavigation nav, Page page)
        {
            // The outgoing page's AppearingCount is raised before the push only when it implements
            // IAdPage; other pages are pushed unchanged.
            Page lastpage = nav.NavigationStack.LastOrDefault();
            if (lastpage is IAdPage adPage)
            {
                adPage.AppearingCount++;
            }
            await nav.PushAsync(page);
        }
    }
}
