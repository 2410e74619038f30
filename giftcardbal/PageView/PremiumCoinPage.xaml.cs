/*
 * Shows the user's coin balance and lets them spend 100 coins each to unlock three features:
 * ad-free, encryption and backup. Coins are bought through the platform in-app billing store, with
 * 100 coins credited per completed purchase, or through a PayPal checkout opened in the browser.
 * All balances and unlock flags live in the shared AppController.DeviceSetting. Each change to
 * them first restores the user data, then edits the setting, saves it to the local database and
 * uploads it with UserDataSave. The feature switches are set from code with their Toggled handlers
 * detached, so that redrawing them never starts a redeem flow.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using lori.lib.mob.Control;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using giftcardbal.Resource;
using giftcardbal.Controller;
using velrelor.lib.mob.Controller;
using PCLStorage;

namespace giftcardbal.PageView
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PremiumCoinPage : ContentPage
	{
        /// <summary>
        /// Decides once, at construction, which buying options are shown. The paid edition hides
        /// the whole buy section. A disabled purchase setting hides the store button and the
        /// coin-buy label. The google, apple and amazon store builds and demo mode hide the PayPal
        /// option.
        /// </summary>
        public PremiumCoinPage ()
		{
			InitializeComponent ();
            if (AppController.app_edition == "paid") { slBuy.IsVisible = false; }
            if (!AppController.purchase_enabled) { btnBuyStore.IsVisible = false; lbBuyCoin.IsVisible = false; }
            if (AppController.purchase_storename == "google" || AppController.purchase_storename == "apple" || AppController.purchase_storename == "amazon")
            {
                this.lbBuyCoin.IsVisible = false;
                this.btnBuyPaypal.IsVisible = false;
            }
            if (App.IsDemoMode)
            {
                this.lbBuyCoin.IsVisible = false;
                this.btnBuyPaypal.IsVisible = false;
            }
        }
        /// <summary>
        /// Restores user data before redrawing, so the balance and switches reflect the restored
        /// values rather than whatever was in memory. The sign-in label is shown only while no
        /// account email is stored.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lbSignIn.IsVisible = string.IsNullOrWhiteSpace(AppController.DeviceSetting.Account_UserEmail);
            await AppUserController.UserDataRestore();
            this.RefreshSettingDisplay();
            // The purchase check button is hidden on iOS; its recovery flow relies on a
            // consumption state that the iOS branch of the store purchase never uses.
            if(Device.RuntimePlatform == Device.iOS) { this.btnBuyCheck.IsVisible = false; }
        }

        /// <summary>
        /// Each Toggle call sets its switch without firing the redeem handlers, so this is safe to
        /// call after any redeem or purchase.
        /// </summary>
        public void RefreshSettingDisplay()
        {
            ToggleNoAdvertisement(AppController.DeviceSetting.Purchase_AdFree);
            ToggleEncryption(AppController.DeviceSetting.Purchase_Encryption);
            ToggleBackup(AppController.DeviceSetting.Purchase_Backup);
            lbCoin.Text = AppController.DeviceSetting.Purchase_GCB_Coin.ToString();
        }

        /// <summary>
        /// Opens the login popup when no one is signed in, or always in test mode; otherwise it
        /// only shows the signed-in email.
        /// </summary>
        private async void lbLogin_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(AppController.DeviceSetting.Account_UserEmail) || App.IsTestMode)
            {
                PopupLoginPage pageLogin = new PopupLoginPage();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageLogin, true);
            } else
            {
                App.MobileApp.ShortAlert(AppResources.AppUser + ": " + AppController.DeviceSetting.Account_UserEmail);
            }
        }

        /// <summary>
        /// Buys one coin pack through the store after the user confirms. The connection is always
        /// closed in finally, including on the early returns. The purchase is sent to the server
        /// before its state is checked. Coins are credited only through PurchaseCoin_Update, which
        /// each platform branch reaches under its own conditions.
        /// </summary>
        private async void btnBuyStore_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("", AppResources.PremiumCoinPage_CoinConfirm, AppResources.AppYes, AppResources.AppNo))
            {
                var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
                try
                {
                    string productId = AppController.purchase_gcb_100_coin;
                    if (!await billing.ConnectAsync(true)) { App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_PurchaseErrorConnect); return; }
                    Plugin.InAppBilling.InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, Plugin.InAppBilling.ItemType.InAppPurchase, null, null, null);
                    if (purchase == null) { App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_PurchaseErrorComplete); return; }
                    OrderController.SendPurchaseToServer(purchase);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (purchase.State != Plugin.InAppBilling.PurchaseState.Purchased)
                        {
                            App.MobileApp.ShortAlert(string.Format(AppResources.PremiumCoinPage_PurchaseErrorStatus, purchase.State));
                            return;
                        }
                        await PurchaseCoin_Update();
                    }
                    else if (Device.RuntimePlatform == "UWP")
                    {
                        // On UWP a non-Purchased state returns silently. The purchase is consumed
                        // so it can be bought again, and coins are credited whatever the consume
                        // call returns.
                        if (purchase.State != Plugin.InAppBilling.PurchaseState.Purchased) { return; }
                        await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                        await PurchaseCoin_Update();
                    }
                    else
                    if (purchase.State == Plugin.InAppBilling.PurchaseState.Purchased && 
                        purchase.ConsumptionState == Plugin.InAppBilling.ConsumptionState.NoYetConsumed)
                    {
                        if (!await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken)) { return; }

                        await PurchaseCoin_Update();
                    }
                    else
                    {
                        App.MobileApp.ShortAlert(string.Format(AppResources.PremiumCoinPage_PurchaseErrorStatus, purchase.State));
                    }
                }
                catch (Plugin.InAppBilling.InAppBillingPurchaseException purchaseEx)
                {
                    App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_CoinError + " " + purchaseEx.PurchaseError.ToString());
                    ExceptionController.AzureCrash(purchaseEx, "Error", purchaseEx.PurchaseError.ToString());
                }
                catch (Exception er)
                {
                    App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_CoinError + " " + er.Message);
                    ExceptionController.AzureCrash(er, new Dictionary<string, string>());
                }
                finally
                {
                    await billing.DisconnectAsync();
                }
            }
        }

        /// <summary>
        /// PayPal checkout needs an account email because the email is passed to the checkout page
        /// as a query parameter. Without one, the login popup is shown with a hint instead. Test
        /// mode switches the checkout to a local server.
        /// </summary>
        private async void btnBuyPaypal_Clicked(object sender, EventArgs e)
        {
            string email = AppController.DeviceSetting.Account_UserEmail;
            if (string.IsNullOrWhiteSpace(email))
            {
                PopupLoginPage pageLogin = new PopupLoginPage();
                pageLogin.Message = AppResources.PremiumCoinPage_CoinBuyPaypalHint;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageLogin, true);
            } else
            {
                string url = AppController.app_apiurl + "/Order/Checkout?email=" + email;
                if (App.IsTestMode) { url = "http://localhost:8012/Order/Checkout?email=" + email; }
                HttpController.Browser_OpenUrl(url, "");
            }
        }

        /// <summary>
        /// Recovers purchases that were paid for but never consumed. Each purchased, unconsumed
        /// item with a token is consumed and credits 100 coins, so two such items add 200. User
        /// data is restored and the display refreshed after the connection closes, even when an
        /// error was shown.
        /// </summary>
        private async void btnBuyCheck_Clicked(object sender, EventArgs e)
        {
            var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
            try
            {
                string productId = AppController.purchase_gcb_100_coin;
                if (!await billing.ConnectAsync(true)) { App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_PurchaseErrorConnect); return; }
                var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);
                foreach (var purchase in purchases)
                {
                    if (purchase.State == Plugin.InAppBilling.PurchaseState.Purchased && 
                        purchase.ConsumptionState == Plugin.InAppBilling.ConsumptionState.NoYetConsumed &&
                        !string.IsNullOrWhiteSpace(purchase.PurchaseToken))
                    {
                        if (await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken))
                        {
                            await PurchaseCoin_Update();
                        }
                    }
                }
            }
            catch (Exception er)
            {
                App.MobileApp.ShortAlert(AppResources.AppError + " " + er.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            //<!-- Restore the data -->
            await AppUserController.UserDataRestore();
            this.RefreshSettingDisplay();
        }

        /// <summary>
        /// Restores first so the 100 coins are added to the latest balance, for example a restored
        /// 40 becomes 140. The result is then saved locally and uploaded. Only the coin label is
        /// updated here; the switches are not redrawn.
        /// </summary>
        public async Task PurchaseCoin_Update()
        {
            await AppUserController.UserDataRestore();
            AppController.DeviceSetting.Purchase_GCB_Coin += 100;
            await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
            await AppUserController.UserDataSave();
            App.MobileApp.LongAlert(string.Format(AppResources.PremiumCoinPage_CoinComplete, AppController.DeviceSetting.Purchase_GCB_Coin));
            lbCoin.Text = AppController.DeviceSetting.Purchase_GCB_Coin.ToString();
        }

        private async void swNoAdvertisement_Toggled(object sender, ToggledEventArgs e)
        {
            await RedeemNoAdvertisement();
        }

        /// <summary>
        /// Runs when the user flips the ad-free switch. If the feature is already owned, the switch
        /// is forced back on. If the user declines, it is forced back off. The switch must still be
        /// on after the dialog. The balance is checked only after a fresh restore.
        /// </summary>
        private async Task RedeemNoAdvertisement()
        {
            if(AppController.DeviceSetting.Purchase_AdFree)
            {
                ToggleNoAdvertisement(true);
                return;
            }

            if (!await DisplayAlert("", AppResources.PremiumCoinPage_RedeemConfirm + " [" + AppResources.PremiumCoinPage_AdFreeLabel + "] ?", AppResources.AppYes, AppResources.AppNo))
            {
                ToggleNoAdvertisement(false); return;
            }
            if(!swAdFree.IsToggled) { return; }
            await AppUserController.UserDataRestore();
            // Costs 100 coins: a balance of 250 becomes 150, while 99 is refused. After a refusal,
            // RefreshSettingDisplay sets the switch back to the stored false value.
            if (AppController.DeviceSetting.Purchase_GCB_Coin >= 100)
            {
                AppController.DeviceSetting.Purchase_GCB_Coin = AppController.DeviceSetting.Purchase_GCB_Coin - 100;
                AppController.DeviceSetting.Purchase_AdFree = true;
                // The start date is set two days before now and the end date far in the future, so
                // the ad-free period covers the present with no expiry in practice.
                AppController.DeviceSetting.Purchase_AdFree_StartDate = DateTime.UtcNow.AddDays(-2);
                AppController.DeviceSetting.Purchase_AdFree_EndDate = new DateTime(2999, 1, 1);
                await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                await AppUserController.UserDataSave();
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemComplete);
            }
            else
            {
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemCoinNotEnough);
            }
            RefreshSettingDisplay();
        }

        /// <summary>
        /// Detaching the handler while setting IsToggled keeps this programmatic change from
        /// re-entering RedeemNoAdvertisement. Once the switch is on, InputTransparent stops the
        /// user from turning an owned feature off.
        /// </summary>
        private void ToggleNoAdvertisement(bool val)
        {
            swAdFree.Toggled -= swNoAdvertisement_Toggled;
            swAdFree.IsToggled = val;
            swAdFree.Toggled += swNoAdvertisement_Toggled;
            swAdFree.InputTransparent = val;
        }

        private async void swEncryption_Toggled(object sender, ToggledEventArgs e)
        {
            await RedeemEncryption();
        }
        /// <summary>
        /// Same flow as RedeemNoAdvertisement, for encryption: already owned keeps the switch on, a
        /// decline turns it off, and otherwise 100 coins are spent after a fresh restore. Unlike
        /// ad-free, no dates are recorded.
        /// </summary>
        private async Task RedeemEncryption()
        {
            if (AppController.DeviceSetting.Purchase_Encryption)
            {
                ToggleEncryption(true);
                return;
            }
            if (!await DisplayAlert("", AppResources.PremiumCoinPage_RedeemConfirm + " [" + AppResources.PremiumCoinPage_EncryptionLabel + "] ?", AppResources.AppYes, AppResources.AppNo))
            {
                ToggleEncryption(false); return;
            }
            if(!swEncryption.IsToggled) { return; }
            await AppUserController.UserDataRestore();
            if (AppController.DeviceSetting.Purchase_GCB_Coin >= 100)
            {
                AppController.DeviceSetting.Purchase_GCB_Coin = AppController.DeviceSetting.Purchase_GCB_Coin - 100;
                AppController.DeviceSetting.Purchase_Encryption = true;
                await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                await AppUserController.UserDataSave();
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemComplete);
            }
            else
            {
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemCoinNotEnough);
            }
            RefreshSettingDisplay();
        }

        /// <summary>
        /// Detaching the handler while setting IsToggled keeps this programmatic change from
        /// re-entering RedeemEncryption. InputTransparent locks the switch once the feature is on.
        /// </summary>
        private void ToggleEncryption(bool val)
        {
            swEncryption.Toggled -= swEncryption_Toggled;
            swEncryption.IsToggled = val;
            swEncryption.Toggled += swEncryption_Toggled;
            swEncryption.InputTransparent = val;
            val = AppController.DeviceSetting.Purchase_Encryption;
        }

        private async void swBackup_Toggled(object sender, ToggledEventArgs e)
        {
            await RedeemBackup();
        }
        /// <summary>
        /// Same flow as the other redeem methods, for backup: already owned keeps the switch on, a
        /// decline turns it off, and otherwise it costs 100 coins from the restored balance. With
        /// too few coins, the refresh turns the switch back off.
        /// </summary>
        private async Task RedeemBackup()
        {
            if (AppController.DeviceSetting.Purchase_Backup)
            {
                ToggleBackup(true);
                return;
            }

            if (!await DisplayAlert("", AppResources.PremiumCoinPage_RedeemConfirm + " [" + AppResources.PremiumCoinPage_BackupLabel + "] ?", AppResources.AppYes, AppResources.AppNo))
            {
                ToggleBackup(false); return;
            }
            if (!swBackup.IsToggled) { return; }
            await AppUserController.UserDataRestore();
            if (AppController.DeviceSetting.Purchase_GCB_Coin >= 100)
            {
                AppController.DeviceSetting.Purchase_GCB_Coin = AppController.DeviceSetting.Purchase_GCB_Coin - 100;
                AppController.DeviceSetting.Purchase_Backup = true;
                await App.Database.DeviceSetting_Save(AppController.DeviceSetting);
                await AppUserController.UserDataSave();
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemComplete);
            }
            else
            {
                App.MobileApp.ShortAlert(AppResources.PremiumCoinPage_RedeemCoinNotEnough);
            }
            RefreshSettingDisplay();
        }

        /// <summary>
        /// Detaching the handler while setting IsToggled keeps this programmatic change from
        /// re-entering RedeemBackup. InputTransparent locks the switch once the feature is on.
        /// </summary>
        private void ToggleBackup(bool val)
        {
            swBackup.Toggled -= swBackup_Toggled;
            swBackup.IsToggled = val;
            swBackup.Toggled += swBackup_Toggled;
            swBackup.InputTransparent = val;
            val = AppController.DeviceSetting.Purchase_Backup;
        }
    }
}
