// Stand-in for the maker's upload settings dialog: the file name (when asked for), the upload folder
// with a button to choose another, and whether to ask again on the next upload.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommonManagedRes;
using WPFCommonViewModel.Command;

namespace PluginCommon.UI
{
    public abstract class UploadSettingsVm : PluginDialogViewModel
    {
        private string _fileName;
        private string _folderName;
        private bool _promptForSettings;
        private bool _doneLoadingFolders;

        protected UploadSettingsVm(string okButtonText)
        {
            Buttons.Add(new PluginButtonViewModel(okButtonText, true, OkCommand));
            Buttons.Add(new PluginButtonViewModel(PluginResources.ButtonTextCancel, false, CancelCommand));
        }

        /// <summary>
        /// Characters that are dropped from a typed file name
        /// </summary>
        public char[] InvalidCharacters { get; set; }

        public bool ShowFileNamePrompt { get; set; }

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value == null || InvalidCharacters == null ? value : new string(value.Where(c => !InvalidCharacters.Contains(c)).ToArray()));
        }

        public string FolderName
        {
            get => _folderName;
            set => SetProperty(ref _folderName, value);
        }

        public bool PromptForSettings
        {
            get => _promptForSettings;
            set => SetProperty(ref _promptForSettings, value);
        }

        public bool DoneLoadingFolders
        {
            get => _doneLoadingFolders;
            set => SetProperty(ref _doneLoadingFolders, value);
        }

        protected virtual RelayCommand OkCommand => new RelayCommand(() => RequestCloseDialog(PluginDialogResult.OK));

        protected virtual RelayCommand CancelCommand => new RelayCommand(() => RequestCloseDialog(PluginDialogResult.Cancel));

        public abstract RelayCommand SelectFolderCommand { get; }
    }

    public sealed class UploadSettingsDialogContent : PluginDialogContent
    {
        public UploadSettingsDialogContent(UploadSettingsVm viewModel)
        {
            DataContext = viewModel;
            var panel = new StackPanel { MinWidth = 320 };

            if (viewModel.ShowFileNamePrompt)
            {
                panel.Children.Add(new TextBlock { Text = "File name:" });
                var name = new TextBox { Margin = new Thickness(0, 4, 0, 8) };
                name.SetBinding(TextBox.TextProperty, new Binding(nameof(UploadSettingsVm.FileName)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                panel.Children.Add(name);
            }

            panel.Children.Add(new TextBlock { Text = "Upload folder:" });
            var folderRow = new DockPanel { Margin = new Thickness(0, 4, 0, 8) };
            var select = new Button { Content = PluginResources.ButtonTextSelectFolder, Command = viewModel.SelectFolderCommand, Margin = new Thickness(8, 0, 0, 0) };
            select.SetBinding(IsEnabledProperty, new Binding(nameof(UploadSettingsVm.DoneLoadingFolders)));
            DockPanel.SetDock(select, Dock.Right);
            folderRow.Children.Add(select);
            var folder = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            folder.SetBinding(TextBlock.TextProperty, new Binding(nameof(UploadSettingsVm.FolderName)));
            folderRow.Children.Add(folder);
            panel.Children.Add(folderRow);

            var prompt = new CheckBox { Content = "Ask for these settings before each upload" };
            prompt.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(UploadSettingsVm.PromptForSettings)));
            panel.Children.Add(prompt);

            Content = panel;
        }
    }
}
