/*
 * Builds the gift card edit page's controls from its XAML markup at run time and stores each named
 * control in a field of the partial class. One method loads the markup for this page type, then
 * looks up each named element. These include the card, account and five numbered field entries
 * with their labels, three balance buttons, a banner image and two ad views. Other code in the
 * class can reach these controls through the fields only after this method has run.
 */
using giftcardbal.Controller;
using giftcardbal.PageView;
using giftcardbal.ViewModel;
using lori.lib.mob.Control;
using lori.lib.mob.Model;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView {
    public partial class GiftCardDetailEditPage : global::Xamarin.Forms.ContentPage, IAdPage {

        /// <summary>
        /// Each field gets the element whose x:Name in the markup matches the string passed here.
        /// Renaming an element in the XAML therefore means changing the string here as well, or the
        /// field will not get that control.
        /// </summary>
        private void __InitComponentRuntime() {
            // This must run first, because parsing the markup is what creates the elements and
            // registers their names in the page's name scope.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(GiftCardDetailEditPage));
            // The generic type in each lookup has to match the element type declared in the XAML.
            // Here the card name label is also looked up as an Entry.
            this.lbCardName = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "lbCardName");
            this.etCardName = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardName");
            this.imgSpeaker = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriImageButton>(this, "imgSpeaker");
            this.etCardNumber = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardNumber");
            this.lbPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbPassword");
            this.etCardPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardPassword");
            this.etDescription = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriEditor>(this, "etDescription");
            // The account group's StackLayout is fetched along with the labels and entries inside
            // it. This gives the class a handle on the whole row as well as on each control.
            this.slAccount = global::Xamarin.Forms.NameScopeExtensions.FindByName<StackLayout>(this, "slAccount");
            this.lbAccountName = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbAccountName");
            this.etAccountName = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etAccountName");
            this.lbAccountPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbAccountPassword");
            this.etAccountPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etAccountPassword");
            // Five numbered label and entry pairs follow, and each label pairs with the entry of
            // the same number.
            this.lbField1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbField1");
            this.etCardField1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardField1");
            this.lbField2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbField2");
            this.etCardField2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardField2");
            this.lbField3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbField3");
            this.etCardField3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardField3");
            this.lbField4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbField4");
            this.etCardField4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardField4");
            this.lbField5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriLabel>(this, "lbField5");
            this.etCardField5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardField5");
            this.btnBalanceOnline = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriImageButton>(this, "btnBalanceOnline");
            this.btnBalanceSms = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriImageButton>(this, "btnBalanceSms");
            this.btnBalancePhone = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriImageButton>(this, "btnBalancePhone");
            this.etBalance = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etBalance");
            this.etExpiryDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etExpiryDate");
            this.etCardLink = global::Xamarin.Forms.NameScopeExtensions.FindByName<Entry>(this, "etCardLink");
            this.imgBanner = global::Xamarin.Forms.NameScopeExtensions.FindByName<Image>(this, "imgBanner");
            // The class implements IAdPage, and these two fields hold its ad controls.
            this.adMicrosoft = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriAdMicrosoftView>(this, "adMicrosoft");
            this.adMob = global::Xamarin.Forms.NameScopeExtensions.FindByName<LoriAdMobView>(this, "adMob");
        }
    }
}
