/*
 * Adds a plugin with one output module that uploads an exported file to a folder in a SharePoint
 * document library. SharePointOutput keeps user preferences in an XML file and sign-in state in a
 * second file, both under SettingsDirectory. The options window, the account window and the upload
 * each call AuthenticateAsync first, which signs in and refreshes the stored email and root site.
 * An upload may show the settings dialog, adds the format's extension to the name, then hands the
 * work to Uploader. SelectFolder is passed as a callback to the settings view model and to
 * Uploader, and it writes the chosen folder to the shared preferences.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PluginCommon;
using PluginCommon.UI;
using PluginCommon.Utils;
using SharePoint.ViewModels;
using SharePoint.Windows;
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using CommonManagedRes;

namespace SharePoint
{
    public sealed class SharePointPlugin : TechSmithPlugin
    {
        public override string Id => "{E2C1FC77-AE27-4E50-A61E-636C478AF6DA}";

        public override string Name => Utilities.Constants.PluginName;

        public override Icon PluginIcon
        {
            get
            {
                // The resource name is the assembly's default namespace followed by the file name,
                // so renaming the icon file or the namespace changes this string. The stream is
                // disposed when the getter returns, and each read builds a new Icon.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SharePoint.SharePoint.ico"))                
                    return new Icon(stream);
            }
        }

        /// <summary>
        /// Each call returns a new array holding exactly one output module, built with this
        /// plugin's context and the moduleId the host passes in.
        /// </summary>
        protected override IEnumerable<IFeatureModule> CreateModules(string moduleId)
        {
            return new[]
            {
                new SharePointOutput(this, ContextProvider, moduleId),
            };
        }
    }

    internal sealed class SharePointOutput : TechSmithOutput
    {
        private const string XmlFileName = "SharePointSettings.xml";
        private const string AuthFileName = "Auth.bin";

        private readonly AuthenticationManager _authManager;
        private readonly PreferencesManager<Preferences> _prefManager;

        /// <summary>
        /// The base constructor runs before this body, so SettingsDirectory and PluginContext are
        /// already usable here.
        /// </summary>
        public SharePointOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
            : base(plugin, appContextProvider, moduleId)
        {
            var xmlPath = Path.Combine(SettingsDirectory, XmlFileName);
            _prefManager = new PreferencesManager<Preferences>(xmlPath);
            var authPath = Path.Combine(SettingsDirectory, AuthFileName);
            // The authentication manager is given the full path of Auth.bin in the same settings
            // directory as the XML preferences.
            _authManager = new AuthenticationManager(PluginContext, authPath);
        }

        #region Output Properties

        public override bool CanCancel => true;
        public override bool CanReportProgress => true;
        public override bool CanShowOptions => true;
        public override bool HasMenu => true;

        /// <summary>
        /// Only the last two entries have actions, calling ShowAccountWindow and ShowOptions. The
        /// first entry has no action and is marked OnExpanded.
        /// </summary>
        public override List<IOutputMenuItem> GetMenu()
        {
            return new List<IOutputMenuItem>
            {
                new ButtonOutputMenuItem(PluginResources.SharePoint_SharePointMenuTitle , null, MenuItemOutputTiming.OnExpanded),
                new SeparatorOutputMenuItem(),
                new ButtonOutputMenuItem(PluginResources.MenuTextAccount,  ShowAccountWindow),
                new ButtonOutputMenuItem(PluginResources.MenuTextOptions, ShowOptions),
            };
        }

        /// <summary>
        /// Shows a window to set upload options without needing an export result
        /// </summary>
        public override async void ShowOptions()
        {
            // check authentication
            if (!await AuthenticateAsync())
                return;

            // The options constructor shows no file-name prompt.
            var vm = new SharePointUploadSettingsVm(_prefManager, SelectFolder);
            // Cancelling only discards the prompt checkbox. A folder picked inside the dialog has
            // already been written by SelectFolder.
            var result = vm.ShowDialog(PluginContext.GetParentWindowHwnd());
            if (result)
            {
                _prefManager.Preferences.PromptForOptions = vm.PromptForSettings;
                _prefManager.Write();
            }
        }

        #endregion

        /// <summary>
        /// Returns CancelledResult if sign-in fails or the settings dialog is cancelled. Only the
        /// first file is uploaded, and an empty sequence makes First throw.
        /// </summary>
        protected override async Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
        {
            // check authentication
            if (!await AuthenticateAsync())
                return CancelledResult;

            // get the single file to be uploaded
            var file = files.First();

            // initialize a name for the file to be uploaded
            var uploadFileName = UtilityMethods.GetUploadFileName(file.FilePath);

            // prompt for upload settings, if enabled
            if (_prefManager.Preferences.PromptForOptions)
            {
                // This constructor shows the file-name prompt, seeded with the name derived from
                // the exported file's path.
                var vm = new SharePointUploadSettingsVm(uploadFileName, _prefManager, SelectFolder);
                var result = vm.ShowDialog(PluginContext.GetParentWindowHwnd());
                if (result)
                {
                    // save selection for prompt
                    _prefManager.Preferences.PromptForOptions = vm.PromptForSettings;

                    // write the users preferences to the xml settings file
                    _prefManager.Write();

                    // file name should have a default name if it was empty
                    uploadFileName = string.IsNullOrEmpty(vm.FileName) ? PluginResources.DefaultEmptyFileName : vm.FileName;
                }
                else
                {
                    // Cancelling the dialog stops the export before the SharePoint API is
                    // contacted.
                    return CancelledResult;
                }
            }

            // tack the expected file extension onto the filename
            uploadFileName += file.Format.GetExtensions().First();

            // attempt to upload the file to the selected destination
            using (var api = new SharePointApi(PluginContext, _authManager))
            {
                // Uploader gets the same preferences and SelectFolder, so it can ask for a new
                // folder if the saved one is gone. Because the await sits inside the using block,
                // the API object is disposed only after the upload finishes.
                var uploader = new Uploader(api, _prefManager, SelectFolder, PluginContext.GetParentWindowHwnd());
                return await uploader.UploadAsync(file, uploadFileName, listener, cancelToken);
            }
        }

        /// <summary>
        /// Shows the folder selection window
        /// </summary>
        private bool SelectFolder()
        {
            // Each call creates and disposes its own SharePointApi instead of sharing the one used
            // by OutputAsync.
            using (var api = new SharePointApi(PluginContext, _authManager))
            {
                var fileDialog = new FileSystemUI.FileSystemFileDialog(new APIHelper.DirectoryHelper(api), _prefManager.Preferences.Email, "ID")
                {
                    FileSelectionMode = System.Windows.Controls.SelectionMode.Single,
                    FileDialogMode = FileSystemUI.FileSystemFileDialog.DialogMode.Folders,
                };
                fileDialog.ShowDialog();

                // Preferences change only when the dialog ends with OK. Any other result returns
                // false and keeps the previous folder.
                if (fileDialog.Result == FileSystemUI.FileSystemFileDialog.FileDialogResult.OK)
                {
                    // The selection mode is Single, so the first selected item is the chosen
                    // folder. Its name, id and drive id are all stored, because Uploader needs
                    // both ids to check the folder and upload into it.
                    var folder = (APIHelper.SharePointDestination)fileDialog.ViewModel.SelectedItems.First();
                    _prefManager.Preferences.UploadFolderName = folder.Name;
                    _prefManager.Preferences.UploadFolderId = folder.Id;
                    _prefManager.Preferences.UploadFolderDriveId = folder.DriveId;
                    _prefManager.Write();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Show a modal window asking to log out or not
        /// </summary>
        private async void ShowAccountWindow()
        {
            // The loop repeats only after a sign-out, so the user signs in again and sees the
            // dialog for the new account. It ends when the dialog is closed without signing out or
            // sign-in fails.
            bool loginAgain;
            do
            {
                loginAgain = false;

                if (await AuthenticateAsync())
                {
                    // Display a window asking to logout of the currently authenticated account or not.
                    var result = PluginDialog.ShowPluginDialog(new AccountDialogContent(new AccountDialogViewModel()
                    {
                        Email = _prefManager.Preferences.Email,
                        RootSite = _prefManager.Preferences.RootSite
                    }), PluginContext.GetParentWindowHwnd());

                    // log out if requested, then reauthenticate
                    if (result == PluginDialogResult.OK)
                    {
                        // clears user cache as well
                        _prefManager.ResetPreferences();

                        // Preferences are reset before signing out. The next AuthenticateAsync
                        // then fills in the new account's email and root site.
                        await _authManager.SignOut();
                        loginAgain = true;
                    }
                }

            } while (loginAgain);
        }

        /// <summary>
        /// On success the email and root site are fetched one after the other, then written to the
        /// XML file. On failure the preferences are left untouched and false is returned.
        /// </summary>
        private async Task<bool> AuthenticateAsync()
        {
            var isAuthenticated = await _authManager.SignInAsync();
            if (isAuthenticated)
            {
                // get and store current user email address 
                using (var api = new SharePointApi(PluginContext, _authManager))
                {
                    _prefManager.Preferences.Email = await api.GetEmailAsync();
                    _prefManager.Preferences.RootSite = await api.GetRootSiteAddressAsync();
                }
                _prefManager.Write();

                return true;
            }

            return false;
        }
    }
}
