/*
 * Hosts the account dialog's XAML, with its view model set as DataContext before
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using PluginCommon.UI;
using SharePoint.ViewModels;

namespace SharePoint.Windows
{
    /// <summary>
    /// Interaction logic for AccountDialogContent.xaml
    /// </summary>
    internal sealed partial class AccountDialogContent : PluginDialogContent
    {
        public AccountDialogContent(AccountDialogViewModel model)
        {
            DataContext = model;

            InitializeComponent();
        }
    }
}
