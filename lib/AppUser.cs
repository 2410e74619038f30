using System;

namespace lib
{
    /// <summary>
    /// The user's purchases as the app and its server exchange them. UserMessage holds the JSON of a
    /// list of AppUserMessage.
    /// </summary>
    public class AppUser
    {
        public string UserEmail { get; set; }
        public string DeviceIdentifier { get; set; }
        public int Purchase_GCB_Coin { get; set; }
        public bool Purchase_AdFree { get; set; }
        public DateTime? Purchase_AdFree_StartDate { get; set; }
        public DateTime? Purchase_AdFree_EndDate { get; set; }
        public bool Purchase_Encryption { get; set; }
        public string Purchase_Encryption_Passcode { get; set; }
        public string Purchase_Encryption_PasscodeHash { get; set; }
        public bool Purchase_Backup { get; set; }
        public string UserMessage { get; set; }
    }

    public class AppUserMessage
    {
        public string Message { get; set; }
    }
}
