/*
 * Backs the account dialog that shows the signed-in email and root site. Sign out closes the
 * dialog with OK and Close closes it with Cancel. ShowAccountWindow treats OK as a request to sign
 * out and sign in again.
 */
using PluginCommon.UI;
using System.Windows;
using WPFCommonViewModel.Command;

namespace SharePoint.ViewModels
{
    /// <summary>
    /// Dialog view model to log out of user account
    /// </summary>
    internal sealed class AccountDialogViewModel : PluginDialogViewModel
    {
        private string _email;
        private string _rootSite;

        /// <summary>
        /// View model initializer
        /// </summary>
        public AccountDialogViewModel()
        {
            WindowTitle = CommonManagedRes.PluginResources.SharePoint_AccountWindowTitle;

            // Both buttons only close the dialog. The action itself is taken by the caller, based
            // on which result comes back.
            Buttons.Add(new PluginButtonViewModel(CommonManagedRes.PluginResources.ButtonTextSignOutNoAccel, true,
                new RelayCommand(() => RequestCloseDialog(PluginDialogResult.OK))));
            Buttons.Add(new PluginButtonViewModel(CommonManagedRes.PluginResources.SharePoint_CloseButtonText, false,
                new RelayCommand(() => RequestCloseDialog(PluginDialogResult.Cancel))));
        }

        public override double ContentWidth => 350;
        public override Thickness ContentMargin { get; } = new Thickness(8,0,8,4);
        public override Thickness ButtonMargin { get; } = new Thickness(8, 16, 8, 16);

        /// <summary>
        /// Set by ShowAccountWindow from the stored preferences when the dialog is created.
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value);
            }
        }

        public string RootSite
        {
            get
            {
                return _rootSite;
            }
            set
            {
                SetProperty(ref _rootSite, value);
            }
        }
    }
}
