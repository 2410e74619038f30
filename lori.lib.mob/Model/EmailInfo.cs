namespace lori.lib.mob.Model
{
    /// <summary>
    /// The codes an e-mail carries in its subject and body, one a kind of mail.
    /// </summary>
    public static class EmailInfo
    {
        public const string EmailBugLoadingPage = "BugLoading";
        public const string EmailBugCardQuery = "BugCardQuery";
        public const string EmailAppCardSubmit = "CardSubmit";
        public const string EmailAppBackup = "Backup";
    }

    public class EmailAttachment
    {
        public EmailAttachment(string filePath, string mimeType, bool isPrivateFile)
        {
            FilePath = filePath;
            MimeType = mimeType;
            IsPrivateFile = isPrivateFile;
        }

        public string FilePath { get; }
        public string MimeType { get; }

        /// <summary>
        /// True for a file in the app's private folder, which a mail app cannot read.
        /// </summary>
        public bool IsPrivateFile { get; }
    }
}
