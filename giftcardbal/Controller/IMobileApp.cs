/*
 * Declares the kinds of card photos and the contract for native iOS and Android services that
 * shared code calls: logging, email, clipboard, dialing, alerts, ad warmup, file and database
 * paths, local HTML and version and build numbers.
 */
using lori.lib.mob.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace giftcardbal.Controller
{
    public enum CardPhotoType
    {
        FrontCard,
        BackCard,
        Receipt,
    }

    /// <summary>
	/// the interface to platform of iOS and Android to implement by native
	/// </summary>
    public interface IMobileApp
    {
        bool WebJsAvailable();
        void DeviceLog(string message);
        void SendEmail(string emailTo, string title, string body, List<EmailAttachment> attachmentList);
        void ClipBoardPaste(string text, string field);
        void HideInput();
        void DialPhone(string number);
        void AdWarmup();
        string GetDbPath(string directory);
        string Pickfile();
        void PermissionNotification();
        /// <summary>
        /// LocalHtml_Load is the only asynchronous member, so it is the only one implementations
        /// can finish later.
        /// </summary>
        Task<string> LocalHtml_Load(string fileName);
        string LocalHtml_Path();
        void LongAlert(string message);
        void ShortAlert(string message);
        void LongPopupAlert(string message);
        void ShortPopupAlert(string message);
        string GetVersion();
        int GetBuild();
    }
}
