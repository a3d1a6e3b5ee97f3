namespace SharePoint.Utilities
{
    internal static class Endpoints
    {
        private const string AuthenticationEndpoint = "https://login.microsoftonline.com/common/oauth2";
        /// <summary>
        /// Endpoint for authorization.
        /// </summary>
        public static readonly string LoginUrl = AuthenticationEndpoint + "/authorize" + "?client_id=YOUR_CLIENT_ID&response_type=code&redirect_uri=http://localhost&response_mode=query&prompt=consent";
        /// <summary>
        /// Endpoint for exchanging the auth code for access & refresh tokens.
        /// </summary>
        public const string AccessTokenEndpoint = AuthenticationEndpoint + "/token";
        /// <summary>
        /// Endpoint of api root part
        /// </summary>
        public const string GraphEndpoint = "https://graph.microsoft.com/";
        /// <summary>
        /// Endpoint of api version part
        /// </summary>
        private const string GraphApiEndpoint = GraphEndpoint + "v1.0";
        /// <summary>
        /// Endpoint of web root
        /// </summary>
        public static readonly string GetRootSiteEndpoint = GraphApiEndpoint + "/sites/root";
        /// <summary>
        /// Endpoint of current user
        /// </summary>
        public static readonly string GetCurrentUserEndpoint = GraphApiEndpoint + "/me";
        /// <summary>
        /// Endpoint of trending sites
        /// </summary>
        public static readonly string GetTrendingSitesEndpoint = GraphApiEndpoint + "/me/insights/trending?$filter=ResourceVisualization/Type eq 'spsite'";
        /// <summary>
        /// Endpoint of used sites
        /// </summary>
        public static readonly string GetUsedSitesEndpoint = GraphApiEndpoint + "/me/insights/used?$top=20&$filter=(ResourceVisualization/ContainerType eq 'Site')&$orderby=LastUsed/LastAccessedDateTime desc";
        /// <summary>
        /// Endpoint of drives of a given site
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public static string GetDrivesOfSiteEndpoint(string siteId)
        {
            return GraphApiEndpoint + "/sites/" + siteId + "/drives";
        }
        /// <summary>
        /// Endpoint of drive root folder
        /// </summary>
        /// <param name="driveId"></param>
        /// <returns></returns>
        public static string GetDriveEndpoint(string driveId)
        {
            return GraphApiEndpoint + "/drives/" + driveId;
        }
        /// <summary>
        /// Endpoint of drive root folder children
        /// </summary>
        /// <param name="driveId"></param>
        /// <returns></returns>
        public static string GetChildrenOfDriveEndpoint(string driveId)
        {
            return GetDriveEndpoint(driveId) + "/root/children";
        }
        /// <summary>
        /// Endpoint of item
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="driveId"></param>
        /// <returns></returns>
        public static string GetItemEndpoint(string itemId, string driveId)
        {
            return GraphApiEndpoint + "/drives/" + driveId + "/items/" + itemId;
        }

        /// <summary>
        /// Endpoint of item children
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="driveId"></param>
        /// <returns></returns>
        public static string GetChildrenOfItemEndpoint(string itemId, string driveId)
        {
            return GetItemEndpoint(itemId, driveId) + "/children";
        }

        public static string GetFileByNameEndpoint(string containerId, string parentDriveId, string fileName)
        {
            // If the parentDriveId is null then we are requesting all folders & files within the root directory of the containerId.
            // Otherwise we are requesting all folders & files within the containerId folder
            var baseFolderId = (string.IsNullOrEmpty(parentDriveId) ? containerId : parentDriveId);
            // Otherwise containerId is a folder item id and parentDriveId is its drive, giving
            // drives/{drive}/items/{folder}:/{name}.
            var suffix = "items/" + containerId + ":";

            // If the parentDriveId is null then we are requesting the root directory
            if (string.IsNullOrEmpty(parentDriveId))
            {
                suffix = "root:";
                baseFolderId = containerId;
            }
            // The colon form addresses a child by path, for example drives/d1/root:/clip.mp4.
            return GetDriveEndpoint(baseFolderId) + "/" + suffix + "/" + fileName;
        }

        public static string GetCreateUploadSessionEndpoint(string containerId, string parentDriveId, string fileName)
        {
            // The trailing colon ends the path segment before the action name.
            return GetFileByNameEndpoint(containerId, parentDriveId, fileName) + ":/createUploadSession";
        }
    }
}
