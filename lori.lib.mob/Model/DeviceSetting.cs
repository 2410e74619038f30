/*
 * Holds the device's settings as one SQLite row, with a property for each setting and no logic of
 * its own. The nullable dates and the nullable tutorial flag can be left unset.
 */
using System;
using SQLite;

namespace lori.lib.mob.Model
{
    /// <summary>
    /// The device's one settings row (DeviceSettingId 1): account, purchases, reviews and tutorial.
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// As the primary key, no two rows in the table can share this id.
        /// </summary>
        [PrimaryKey]
        public int DeviceSettingId { get; set; }
        public DateTime DateTimeSettingSync { get; set; }
        public string AppVersion { get; set; }
        public string AppBuild { get; set; }
        public string Account_DeviceId { get; set; }
        public string Account_UserEmail { get; set; }
        public string Account_UserId { get; set; }
        public string Account_UserMessage { get; set; }
        public int Setting_RegionPrimary { get; set; }
        public bool Purchase_AdFree { get; set; }
        public DateTime? Purchase_AdFree_StartDate { get; set; }
        public DateTime? Purchase_AdFree_EndDate { get; set; }
        public bool Purchase_Backup { get; set; }
        public bool Purchase_Encryption { get; set; }
        public bool Purchase_Encryption_Initialized { get; set; }
        public string Purchase_Encryption_Passcode { get; set; }
        public string Purchase_Encryption_PasscodeHash { get; set; }
        public int Purchase_GCB_Coin { get; set; }
        public int VoteReview_OpenCount { get; set; }
        public bool VoteReview_ProbeVoted { get; set; }
        public DateTime? VoteReview_ProbeDate { get; set; }
        /// <summary>
        /// Nullable, so null is a third value besides true and false.
        /// </summary>
        public bool? Tutorial_AppWelcome { get; set; }
    }
}
