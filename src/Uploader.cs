using System;
using CommonManagedRes;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.Utils;
using System.Threading.Tasks;
using System.Windows;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using System.Threading;
using System.Windows.Interop;
using System.Globalization;

namespace SharePoint
{
    internal sealed class Uploader
    {
        private readonly SharePointApi _api;
        private readonly IPreferencesManager<Preferences> _prefsManager;
        private readonly Func<bool> _selectNewFolder;
        private readonly IntPtr _parentHwnd;

        public Uploader(SharePointApi api, IPreferencesManager<Preferences> prefsManager, Func<bool> selectNewFolder, IntPtr parentHwnd)
        {
            _api = api;
            _prefsManager = prefsManager;
            _selectNewFolder = selectNewFolder;
            _parentHwnd = parentHwnd;
        }

        public async Task<OutputResultInfo> UploadAsync(FileMetadata file, string uploadFileName, IOutputListener listener, CancellationToken token)
        {
            // Checks run in order and stop early: cancellation, then folder existence, which may
            // prompt for a new folder, then a name clash.
            if (token.IsCancellationRequested || !await VerifyDestinationExistsAsync() || !await EnsureUploadFileNameDoesNotExistAsync(uploadFileName))
            {
                return new OutputResultInfo { Result = OutputResult.Cancel };
            }

            // Upload the file!
            return await _api.UploadAsync(file.FilePath, uploadFileName, _prefsManager.Preferences.UploadFolderId, _prefsManager.Preferences.UploadFolderDriveId, listener, token);
        }

        /// <summary>
        /// Verifies the upload folder exists, if not, displays message asking to select a new one.
        /// </summary>
        /// <returns>false means a new folders needs to be selected</returns>
        private async Task<bool> VerifyDestinationExistsAsync()
        {
            // verify the upload folder still exists
            var folderExists = await _api.VerifyUploadDestinationExistsAsync(_prefsManager.Preferences.UploadFolderId, _prefsManager.Preferences.UploadFolderDriveId);

            // folder not found. prompt to select new folder
            if (!folderExists)
            {
                if (PluginMessageBoxWrapper.ShowModal(_parentHwnd, PluginResources.SharePoint_ErrorWindowTitle, PluginResources.ErrorFolderNotFoundHeader,
                       PluginResources.SharePoint_ErrorFolderNotFoundBody, MessageBoxImageType.Warning, PluginResources.ButtonTextSelectFolder, PluginResources.ButtonTextCancel) == PluginDialogResult.OK)
                {
                    // A newly selected folder counts as success and the upload continues to the
                    // new folder without asking again.
                    return _selectNewFolder();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies if the upload file name already exists at the upload destination
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>false if a file with that name already exists</returns>
        private async Task<bool> EnsureUploadFileNameDoesNotExistAsync(string fileName)
        {
            // Existing files are never overwritten; the user is told and the upload is cancelled.
            if (await _api.DoesFileExistAsync(_prefsManager.Preferences.UploadFolderId, _prefsManager.Preferences.UploadFolderDriveId, fileName))
            {
                // The message box is parentless and modal to this thread only, unlike the folder
                // warning, which uses the parent window.
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, PluginResources.ErrorFileExistsBodyText, fileName), PluginResources.ErrorFileExistsTitle, MessageBoxButton.OK);
                return false;
            }

            return true;
        }
    }
}
