/*
 * Holds the saved upload folder, drive and name, tokens, root site, email, and whether to prompt
 * for options, which starts as true.
 */
using SharePoint.Utilities;

namespace SharePoint
{
    public class Preferences
    {
        public string UploadFolderId { get; set; }
        public string UploadFolderDriveId { get; set; }
        public string UploadFolderName { get; set; }
        public AuthTokens Tokens { get; set; }
        public string RootSite { get; set; }
        public string Email { get; set; }

        public bool PromptForOptions { get; set; } = true;
    }
}
