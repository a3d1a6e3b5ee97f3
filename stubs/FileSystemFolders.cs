// Stand-in for the maker's file-system browser: the folder tree's nodes and the source that fills
// it. No WPF type is named here, so the nodes load where WPF does not.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using FileSystemUI.ViewModels;

namespace FileSystemUI.Interfaces
{
    public interface IImportManager
    {
        List<FileSystemFolderViewModel> GetFullDriveHierarchy();
    }
}

namespace FileSystemUI.ViewModels
{
    public class FileSystemFolderViewModel : INotifyPropertyChanged
    {
        public enum FileType
        {
            File,
            Folder,
            ParentFolder,
        }

        private bool _isSelected;
        private bool _isExpanded;

        /// <summary>
        /// The tree is held through Items, so the parent's id, the path and the parent node are
        /// not kept
        /// </summary>
        public FileSystemFolderViewModel(string name, string id, FileType type, string parentId, string path, FileSystemFolderViewModel parent)
        {
            Name = name;
            Id = id;
            Type = type;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler FolderSelected;
        public event EventHandler FolderExpanded;

        public string Name { get; }
        public string Id { get; }
        public FileType Type { get; set; }
        public bool IsFolderType => Type == FileType.Folder || Type == FileType.ParentFolder;
        public bool IsSelectable { get; set; } = true;
        public bool IsLoadingPlaceholder { get; set; }
        public ObservableCollection<FileSystemFolderViewModel> Items { get; } = new ObservableCollection<FileSystemFolderViewModel>();

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value, nameof(IsSelected), FolderSelected);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => Set(ref _isExpanded, value, nameof(IsExpanded), FolderExpanded);
        }

        private void Set(ref bool field, bool value, string propertyName, EventHandler turnedOn)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (value)
                turnedOn?.Invoke(this, EventArgs.Empty);
        }
    }
}
