// Stand-in for the maker's shared string resources: the strings the plug-in reads, in plain English.
namespace CommonManagedRes
{
    public static class PluginResources
    {
        public const string ButtonTextCancel = "Cancel";
        public const string ButtonTextSelectFolder = "Select Folder";
        public const string ButtonTextSignOutNoAccel = "Sign Out";
        public const string DefaultEmptyFileName = "Untitled";
        public const string ErrorConnectingToServerTitle = "Error connecting to {0}";
        public const string ErrorFileExistsBodyText = "A file named \"{0}\" already exists in the selected folder.";
        public const string ErrorFileExistsTitle = "File Exists";
        public const string ErrorFolderNotFoundHeader = "Folder not found";
        public const string MenuTextAccount = "Account...";
        public const string MenuTextOptions = "Options...";
        public const string OkButtonTextNoAccel = "OK";
        public const string SharePoint_AccountWindowTitle = "SharePoint Account";
        public const string SharePoint_CloseButtonText = "Close";
        public const string SharePoint_ErrorFolderNotFoundBody = "The upload folder no longer exists. Select a new folder to continue.";
        public const string SharePoint_ErrorSharePointCommunication = "There was a problem communicating with SharePoint.";
        public const string SharePoint_ErrorWindowTitle = "SharePoint Error";
        public const string SharePoint_LoadingTempString = "Loading...";
        public const string SharePoint_OptionsWindowTitle = "SharePoint Options";
        public const string SharePoint_RecentlyUsedCategoryTitle = "Recently Used";
        public const string SharePoint_SharePointMenuTitle = "SharePoint";
        public const string SharePoint_UploadButtonText = "Upload";
        public const string UploadSuccessful = "Upload successful.";
    }
}
