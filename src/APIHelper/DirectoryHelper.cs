/*
 * Builds a lazily loaded tree of SharePoint folder nodes for an import picker.
 * GetSharePointHierarchyAsync gets the used sites from the API, wraps them as de-duplicated site
 * nodes under one non-selectable category, and loads the first folder level of each site. Every
 * load step adds a placeholder, awaits the API, clears the node's Items on the UI dispatcher, adds
 * folder children, then raises ChildrenLoaded. Nodes with children subscribe to select and expand
 * events, and the first such event loads the next level. SharePointDestination holds the node data
 * and compares nodes by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FileSystemUI.Interfaces;
using FileSystemUI.ViewModels;
using Newtonsoft.Json.Linq;

using CommonManagedRes;

// ReSharper disable CompareNonConstrainedGenericWithNull

namespace SharePoint.APIHelper
{
  internal sealed class DirectoryHelper : IImportManager
  {
    #region Declarations

    private readonly SharePointApi _api;

    #endregion

    #region Constructors & Destructors

    public DirectoryHelper(SharePointApi api)
    {
      _api = api;
    }

    #endregion

    public List<FileSystemFolderViewModel> GetFullDriveHierarchy()
    {
      // Blocks the caller until the whole asynchronous load, including each site's first folder
      // level, has finished.
      return GetSharePointHierarchyAsync().Result;
    }

    public async Task<List<FileSystemFolderViewModel>> GetSharePointHierarchyAsync()
    {
      var usedSites = await _api.GetUsedSitesAsync();
      var recentlyUsedCategory = await BuildCategoryFromSitesAsync(PluginResources.SharePoint_RecentlyUsedCategoryTitle, usedSites);

      var fileSystemFolderViewModels = new List<FileSystemFolderViewModel>{recentlyUsedCategory};

      return fileSystemFolderViewModels;
    }

    private async Task<SharePointDestination> BuildCategoryFromSitesAsync(string name, IReadOnlyCollection<JToken> sites)
    {
      var category = new SharePointDestination(name){IsSelectable = false};
      if (sites != null)
      {
        // Distinct uses the Id-based equality of SharePointDestination, so two used documents from
        // the same site produce a single site node.
        var siteObjects = sites.Select(SharePointDestination.FromDocumentToken).Distinct();
        foreach (var siteObject in siteObjects)
        {
          category.Items.Add(siteObject);
          // Sites load one after another, so the total time grows with the number of distinct
          // sites.
          await LoadSiteDriveAsync(siteObject);
        }
      }

      return category;
    }

    private async Task LoadSiteDriveAsync(SharePointDestination site)
    {
      site.IsLoadingChildren = true;

      AddLoadingPlaceholder(site);

      System.Windows.Application.Current.Dispatcher.Invoke(() => site.Items.Clear());

      // The site node is passed as the drive, so the Id extracted by FromDocumentToken is used as
      // the drive id.
      await LoadChildrenOfDriveAsync(site);

      // Handlers are attached only after the first level is loaded, so a select or expand can
      // fetch the level below it.
      site.FolderSelected += OnSelectedOrExpanded;
      site.FolderExpanded += OnSelectedOrExpanded;

      site.IsLoadingChildren = false;
      site.OnChildrenLoaded();
    }

    private async Task LoadDrivesOfSiteAsync(SharePointDestination site)
    {
      site.IsLoadingChildren = true;
      AddLoadingPlaceholder(site);

      var drivesOfSite = await _api.GetDrivesOfSiteAsync(site.Id);

      System.Windows.Application.Current.Dispatcher.Invoke(() => site.Items.Clear());
      if (drivesOfSite != null)
      {
        var driveObjects = drivesOfSite.Select(SharePointDestination.FromDriveToken);
        foreach (var driveObject in driveObjects)
        {
          System.Windows.Application.Current.Dispatcher.Invoke(() => site.Items.Add(driveObject));
          await LoadChildrenOfDriveAsync(driveObject);

          driveObject.FolderSelected += OnSelectedOrExpanded;
          driveObject.FolderExpanded += OnSelectedOrExpanded;
        }
      }

      site.IsLoadingChildren = false;
      site.OnChildrenLoaded();
    }

    private async Task LoadChildrenOfDriveAsync(SharePointDestination drive)
    {
      drive.IsLoadingChildren = true;
      AddLoadingPlaceholder(drive);

      var itemsOfDrive = await _api.GetChildrenOfDriveAsync(drive.Id);

      System.Windows.Application.Current.Dispatcher.Invoke(() => drive.Items.Clear());
      if (itemsOfDrive != null)
      {
        foreach (var childJson in itemsOfDrive)
        {
          AddChildItemToParent(childJson, drive);
        }
      }

      drive.IsLoadingChildren = false;
      drive.OnChildrenLoaded();
    }

    private async Task LoadChildrenOfItemAsync(SharePointDestination item)
    {
      item.IsLoadingChildren = true;
      AddLoadingPlaceholder(item);

      var childrenOfItem = await _api.GetChildrenOfItemAsync(item.Id, item.DriveId);

      System.Windows.Application.Current.Dispatcher.Invoke(() => item.Items.Clear());
      if (childrenOfItem != null)
      {
        foreach (var childJson in childrenOfItem)
        {
          AddChildItemToParent(childJson, item);
        }
      }

      item.IsLoadingChildren = false;
      item.OnChildrenLoaded();
    }

    private void AddChildItemToParent(JToken childJson, SharePointDestination parent)
    {
      // Children of a drive or site node have an empty DriveId, so the parent's own Id is used.
      // Deeper items pass on their parent's DriveId, so every descendant keeps the same drive.
      var driveId = string.IsNullOrEmpty(parent.DriveId) ? parent.Id : parent.DriveId;
      // Non-folder items return null and are skipped, so files never appear in the tree.
      var childObject = SharePointDestination.FromItemToken(childJson, driveId, out var hasChildren);
      if (childObject == null)
        return;

      System.Windows.Application.Current.Dispatcher.Invoke(() => parent.Items.Add(childObject));

      // Only folders with a childCount above zero subscribe, so empty folders never start a load.
      if (hasChildren)
      {
        childObject.FolderSelected += OnSelectedOrExpanded;
        childObject.FolderExpanded += OnSelectedOrExpanded;
      }
    }

    private async void OnSelectedOrExpanded(object sender, EventArgs e)
    {
      var destination = sender as SharePointDestination;
      if (destination == null)
        return;

      // Unsubscribing first means each node starts this look-ahead load once, even if both events
      // fire.
      destination.FolderSelected -= OnSelectedOrExpanded;
      destination.FolderExpanded -= OnSelectedOrExpanded;

      // While a load is running, Items still holds the placeholder. The work therefore waits for
      // ChildrenLoaded, so it runs against the real children.
      if (destination.IsLoadingChildren)
        destination.ChildrenLoaded += async (o, a) => await HandleSelectionAsync(destination);
      else
        await HandleSelectionAsync(destination);
    }


    private async Task HandleSelectionAsync(SharePointDestination destination)
    {
      // The list is snapshotted before awaiting. The folder children are then loaded one at a
      // time, which keeps the tree one level ahead of what the user has opened.
      var children = destination.Items.Where(x => x.IsFolderType).OfType<SharePointDestination>().ToList();
      foreach (var child in children)
      {
        await LoadChildrenOfItemAsync(child);
      }
    }

    private static void AddLoadingPlaceholder(FileSystemFolderViewModel item)
    {
      var loadingItem = new SharePointDestination(PluginResources.SharePoint_LoadingTempString){IsLoadingPlaceholder = true, Type = FileSystemFolderViewModel.FileType.Folder};

      // Items is changed through the dispatcher's synchronous Invoke, so the change runs on the UI
      // thread even when the load has moved off it.
      System.Windows.Application.Current.Dispatcher.Invoke(() => item.Items.Add(loadingItem));
    }
  }

  /// <summary>
  /// A tree node for a SharePoint site, drive or folder, extended with the drive it belongs to and
  /// with loading-state signalling.
  /// </summary>
  internal sealed class SharePointDestination : FileSystemFolderViewModel, IEquatable<SharePointDestination>
  {
    #region Properties

    public string DriveId { get; set; } = string.Empty;

    #endregion

    #region Constructors & Destructors

    /// <summary>
    /// Used for the category and the placeholder nodes, which all share the Id "0".
    /// </summary>
    public SharePointDestination(string name)
        : base(name, "0", FileType.ParentFolder, "-1", string.Empty, null)
    {
    }

    public SharePointDestination(string name, string id)
        : base(name, id, FileType.ParentFolder, "-1", string.Empty, null)
    {
    }

    private SharePointDestination(string name, string id, string driveId)
        : base(name, id, FileType.ParentFolder, "-1", string.Empty, null)
    {
      DriveId = driveId;
    }

    #endregion

    /// <summary>
    /// Nodes are equal when their Ids match, regardless of name or DriveId. GetHashCode matches
    /// this, which Distinct relies on.
    /// </summary>
    public bool Equals(SharePointDestination other)
    {
      return other.Id == Id;
    }

    public override bool Equals(object other)
    {
      return other is SharePointDestination sharePointObject && Equals(sharePointObject);
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    #region IsLoadingChildren Implementation

    /// <summary>
    /// Set by the loader methods while a fetch is in progress. OnSelectedOrExpanded reads it to
    /// decide whether to wait for ChildrenLoaded.
    /// </summary>
    public bool IsLoadingChildren { get; set; }

    public event EventHandler ChildrenLoaded;

    public void OnChildrenLoaded()
    {
      ChildrenLoaded?.Invoke(this, new EventArgs());
    }

    #endregion

    public static SharePointDestination FromDocumentToken(JToken siteJToken)
    {
      var driveResourceId = siteJToken["resourceReference"]["id"].ToString();
      var name = siteJToken["resourceVisualization"]["containerDisplayName"].ToString();
      // Keeps the text between the first and second slash of the resource id, for example "a/b/c"
      // becomes "b". With no second slash, the second Substring throws
      // ArgumentOutOfRangeException.
      driveResourceId = driveResourceId.Substring(driveResourceId.IndexOf("/", StringComparison.Ordinal) + 1);
      driveResourceId = driveResourceId.Substring(0, driveResourceId.IndexOf("/", StringComparison.Ordinal));

      return new SharePointDestination(name, driveResourceId);
    }

    public static SharePointDestination FromDriveToken(JToken driveJToken)
    {
      return new SharePointDestination(driveJToken.Value<string>("name"), driveJToken.Value<string>("id"));
    }

    public static SharePointDestination FromItemToken(JToken json, string driveId, out bool hasChildren)
    {
      var folder = json["folder"];
      var isFolder = folder != null;
      // hasChildren is true only for items with a folder facet whose childCount is positive.
      hasChildren = isFolder && folder["childCount"].Value<int>() > 0;

      if (!isFolder)
        return null;

      var name = json["name"].Value<string>();
      var id = json["id"].Value<string>();

      return new SharePointDestination(name, id, driveId);
    }
  }
}
