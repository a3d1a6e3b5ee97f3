// Stand-in for the maker's file-system browser window: the hierarchy as a tree, OK for a selectable
// folder.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FileSystemUI.Interfaces;
using FileSystemUI.ViewModels;

namespace FileSystemUI
{
    public partial class FileSystemFileDialog : Window
    {
        public enum DialogMode
        {
            Files,
            Folders,
        }

        public enum FileDialogResult
        {
            Cancel,
            OK,
        }

        public sealed class DialogViewModel
        {
            public List<FileSystemFolderViewModel> SelectedItems { get; } = new List<FileSystemFolderViewModel>();
        }

        private readonly IImportManager _importManager;

        public FileSystemFileDialog(IImportManager importManager, string accountName, string dialogId)
        {
            _importManager = importManager;
            InitializeComponent();
            Title = accountName;
            Uid = dialogId;
        }

        /// <summary>
        /// The tree selects one item at a time, so Single is the mode it honours
        /// </summary>
        public SelectionMode FileSelectionMode { get; set; } = SelectionMode.Single;
        public DialogMode FileDialogMode { get; set; } = DialogMode.Files;
        public FileDialogResult Result { get; private set; } = FileDialogResult.Cancel;
        public DialogViewModel ViewModel { get; } = new DialogViewModel();

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hierarchy is built by work that posts back to this thread, so it is awaited off it.
            Tree.ItemsSource = await Task.Run(() => _importManager.GetFullDriveHierarchy());
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            OkButton.IsEnabled = e.NewValue is FileSystemFolderViewModel item && item.IsSelectable && !item.IsLoadingPlaceholder
                && (FileDialogMode != DialogMode.Folders || item.IsFolderType);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedItems.Clear();
            ViewModel.SelectedItems.Add((FileSystemFolderViewModel)Tree.SelectedItem);
            Result = FileDialogResult.OK;
            Close();
        }
    }
}
