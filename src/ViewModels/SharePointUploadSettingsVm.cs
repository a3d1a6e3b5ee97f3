using System;
using PluginCommon.UI;
using PluginCommon.Utils;
using WPFCommonViewModel.Command;
using CommonManagedRes;

namespace SharePoint.ViewModels
{
    /// <summary>
    /// This class defines the view model for the Upload Settings dialog.
    /// </summary>
    internal sealed class SharePointUploadSettingsVm : UploadSettingsVm
    {
        private readonly IPreferencesManager<Preferences> _prefsManager;
        private readonly Func<bool> _selectFolder;

        /// <summary>
        /// Options window constructor
        /// </summary>
        /// <param name="prefsManager"></param>
        /// <param name="selectFolder"></param>
        public SharePointUploadSettingsVm(IPreferencesManager<Preferences> prefsManager, Func<bool> selectFolder)
            : base(PluginResources.OkButtonTextNoAccel)
        {
            _prefsManager = prefsManager;
            _selectFolder = selectFolder;
            // No file-name prompt in options mode, so no invalid-character list is set.
            ShowFileNamePrompt = false;
            WindowTitle = PluginResources.SharePoint_OptionsWindowTitle;
            PromptForSettings = prefsManager.Preferences.PromptForOptions;
            FolderName = _prefsManager.Preferences.UploadFolderName;
            // Folders are chosen through a separate dialog, so nothing loads asynchronously and
            // the view is ready at once.
            DoneLoadingFolders = true;
        }

        /// <summary>
        /// Output options constructor. Includes a file name prompt
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="prefsManager"></param>
        /// <param name="selectFolder"></param>
        public SharePointUploadSettingsVm(string fileName, IPreferencesManager<Preferences> prefsManager, Func<bool> selectFolder)
            : base(PluginResources.SharePoint_UploadButtonText)
        {
            _prefsManager = prefsManager;
            _selectFolder = selectFolder;

            FileName = fileName;
            WindowTitle = PluginResources.SharePoint_SharePointMenuTitle;
            ShowFileNamePrompt = true;
            PromptForSettings = prefsManager.Preferences.PromptForOptions;
            // These characters are rejected in file names typed into the prompt.
            InvalidCharacters = new char[]
            {
                '*',
                ':',
                '<',
                '>',
                '?',
                '\\',
                '/',
                '|',
            };
            FolderName = _prefsManager.Preferences.UploadFolderName;
            DoneLoadingFolders = true;
        }

        /// <summary>
        /// Dialog window wrapper
        /// </summary>
        /// <param name="parent"></param>
        /// <returns>true if the dialog was confirmed</returns>
        public bool ShowDialog(IntPtr parent)
        {
            return PluginDialog.ShowPluginDialog(new UploadSettingsDialogContent(this), parent) == PluginDialogResult.OK;
        }

        #region Commands

        /// <summary>
        /// Defines the action of the OkCommand. Only enable command when a valid folder is chosen.
        /// </summary>
        protected override RelayCommand OkCommand => new RelayCommand(() => RequestCloseDialog(PluginDialogResult.OK),
                                                                        () => !string.IsNullOrEmpty(FolderName));

        /// <summary>
        /// Defines the action of the Cancel Command.
        /// </summary>
        protected override RelayCommand CancelCommand => new RelayCommand(() => RequestCloseDialog(PluginDialogResult.Cancel));

        /// <summary>
        /// This command is executed when the user clicks to select a folder.
        /// </summary>
        public override RelayCommand SelectFolderCommand => new RelayCommand(() =>
        {
            // Only a confirmed selection updates the shown name; cancelling leaves the previous
            // folder.
            if (_selectFolder())
            {
                FolderName = _prefsManager.Preferences.UploadFolderName;
            }
        });
        #endregion

    }
}
