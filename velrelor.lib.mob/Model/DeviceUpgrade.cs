/*
 * Defines a SQLite row that records upgrade steps, a result type for reading a file, and a hook
 * for speaking text.
 */
using System;
using SQLite;

namespace velrelor.lib.mob.Model
{
    /// <summary>
    /// One row a one-time upgrade step, keyed by the step's number.
    /// </summary>
    public class DeviceUpgrade
    {
        /// <summary>
        /// As the primary key, a step number can occupy only one row, so each step is recorded
        /// once.
        /// </summary>
        [PrimaryKey]
        public int DeviceUpgradeId { get; set; }
        public bool UpgradeComplete { get; set; }
        public DateTime UpgradeStartTime { get; set; }
        public DateTime UpgradeEndTime { get; set; }
        /// <summary>
        /// The version and build from before and after the step sit beside its start and end times.
        /// </summary>
        public string UpgradeAppVersionOld { get; set; }
        public string UpgradeAppBuildOld { get; set; }
        public string UpgradeAppVersionNew { get; set; }
        public string UpgradeAppBuildNew { get; set; }
    }

    public class FileResult
    {
        public bool Success { get; set; }
        public bool FileExist { get; set; }
        public string FileText { get; set; }
    }

    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
