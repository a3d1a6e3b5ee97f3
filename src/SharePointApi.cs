/*
 * Wraps the web API calls the plugin makes to browse sites, drives and folders, check upload
 * destinations and upload files. Two request helpers are held: one carrying the access token from
 * AuthenticationManager, used for every endpoint, and one without a token, used only against the
 * upload-session URL. The listing methods share GetListDataFromEndpointAsync, which returns the
 * response's value array. UploadAsync opens an upload session, sends the file in ranged chunks
 * and, on completion, swaps the item's web URL for a read-only link when one can be made.
 * Disposing the instance releases both helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonManagedRes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginCommon.Utils;
using SharePoint.Utilities;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace SharePoint
{
    internal sealed class SharePointApi : IDisposable
    {
        /// <summary>
        /// 10485760 bytes is 10 MiB, the largest range sent in one PUT; the last chunk carries the
        /// remainder.
        /// </summary>
        private const int ChunkSize = 10485760;

        private readonly RequestHelper _authenticatedRequestHelper;
        private readonly RequestHelper _requestHelper;

        public SharePointApi(IPluginContext pluginContext, AuthenticationManager authManager)
        {
            // Built from the manager's AccessToken at this point, so sign-in has to succeed before
            // this constructor runs.
            _authenticatedRequestHelper = authManager.GetAuthenticatedRequestHelper(pluginContext);
            // No token is attached here; only the PUT and DELETE against the upload-session URL go
            // through this helper.
            _requestHelper = new RequestHelper(pluginContext, string.Format(PluginResources.ErrorConnectingToServerTitle, Constants.PluginName));
        }

        public void Dispose()
        {
            _authenticatedRequestHelper.Dispose();
            _requestHelper.Dispose();
        }

        public async Task<JToken> GetRootSiteAsync()
        {
            var responseData = await _authenticatedRequestHelper.SendGetRequestAsync(Endpoints.GetRootSiteEndpoint);
            // An empty response yields null instead of a parse error.
            return string.IsNullOrEmpty(responseData) ? null : JToken.Parse(responseData);
        }

        public async Task<string> GetRootSiteAddressAsync()
        {
            var rootSite = await GetRootSiteAsync();
            // Falls back to an empty string when the root site could not be fetched.
            return rootSite != null ? rootSite.Value<string>("webUrl") : string.Empty;
        }

        public async Task<List<JToken>> GetDrivesOfSiteAsync(string siteId)
        {
            return await GetListDataFromEndpointAsync(Endpoints.GetDrivesOfSiteEndpoint(siteId));
        }

        public async Task<List<JToken>> GetChildrenOfDriveAsync(string driveId)
        {
            return await GetListDataFromEndpointAsync(Endpoints.GetChildrenOfDriveEndpoint(driveId));
        }

        public async Task<List<JToken>> GetChildrenOfItemAsync(string itemId, string driveId)
        {
            return await GetListDataFromEndpointAsync(Endpoints.GetChildrenOfItemEndpoint(itemId, driveId));
        }

        public async Task<List<JToken>> GetTrendingSitesAsync()
        {
            return await GetListDataFromEndpointAsync(Endpoints.GetTrendingSitesEndpoint);
        }

        public async Task<List<JToken>> GetUsedSitesAsync()
        {
            return await GetListDataFromEndpointAsync(Endpoints.GetUsedSitesEndpoint);
        }

        private async Task<List<JToken>> GetListDataFromEndpointAsync(string endpoint)
        {
            var responseData = await _authenticatedRequestHelper.SendGetRequestAsync(endpoint);
            if (!string.IsNullOrEmpty(responseData))
            {
                // The items of the value array are returned; an empty response gives null rather
                // than an empty list, so callers must check for null.
                return JToken.Parse(responseData)["value"].ToList();
            }

            return null;
        }

        public async Task<string> GetEmailAsync()
        {
            var responseData = await _authenticatedRequestHelper.SendGetRequestAsync(Endpoints.GetCurrentUserEndpoint);
            if (!string.IsNullOrEmpty(responseData))
            {
                var data = JObject.Parse(responseData);
                // Returns null when the user object has no mail field, but an empty string when no
                // response came back.
                return data.Value<string>("mail");
            }

            return string.Empty;
        }

        public async Task<OutputResultInfo> UploadAsync(string filePath, string uploadFileName, string destinationId, string parentDriveId, IOutputListener listener, CancellationToken cancelToken)
        {
            var uploadUrl = string.Empty;

            // The file name is URL-escaped because it becomes part of the session endpoint; no
            // body is posted.
            var responseData = await _authenticatedRequestHelper.SendPostRequestAsync(Endpoints.GetCreateUploadSessionEndpoint(destinationId, parentDriveId, Uri.EscapeDataString(uploadFileName)), null);
            if (!string.IsNullOrEmpty(responseData))
            {
                var data = JObject.Parse(responseData);
                uploadUrl = data["uploadUrl"].Value<string>();

                // The whole file is read into memory before chunking, so memory use grows with
                // file size.
                var readBytes = File.ReadAllBytes(filePath);
                var numBytes = readBytes.Length;
                var totalReadBytes = 0;

                using (var stream = new MemoryStream(readBytes))
                {
                    // A 25 MiB file (26214400 bytes) gives ceil(2.5) = 3 chunks of 10, 10 and 5
                    // MiB; an empty file gives 0 chunks, so the loop is skipped and the error path
                    // below is taken.
                    var numChunks = (int)Math.Ceiling((double)stream.Length / ChunkSize);

                    for (var idx = 0; idx < numChunks; ++idx)
                    {
                        //  Determine the number of bytes to read from the source stream
                        var bytesToRead = (int)Math.Min(ChunkSize, (stream.Length - stream.Position));

                        //  If asked to cancel, stop sending further chunks.
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }

                        //  Read data from the source file
                        var bytes = new byte[bytesToRead];
                        // Ranges are inclusive: in the 25 MiB example the first PUT covers bytes 0
                        // to 10485759 of 26214400, and the next starts at 10485760.
                        var numBytesInCurrentChunk = stream.Read(bytes, 0, bytesToRead);

                        //  Send the data and get back the result
                        responseData = await _requestHelper.SendPutRequestAsync(uploadUrl, bytes, totalReadBytes, totalReadBytes + numBytesInCurrentChunk - 1, numBytes);
                        // An empty reply to any chunk stops the loop; the session is then deleted
                        // below and an error or cancellation is returned.
                        if (string.IsNullOrEmpty(responseData))
                        {
                            break;
                        }

                        totalReadBytes += numBytesInCurrentChunk;
                        // Progress is the percentage of bytes sent; the 25 MiB example reports 40,
                        // 80 and 100.
                        listener.ReportOutputProgress((int)((double)totalReadBytes / numBytes * 100), 0);

                        //  We are done with the upload once all the data from the file has been sent.
                        if (totalReadBytes == numBytes)
                        {
                            // Only the reply to the final chunk is parsed, since it describes the
                            // finished item with its web URL, drive id and item id.
                            data = JObject.Parse(responseData);
                            var url = data["webUrl"].Value<string>();
                            var driveId = data.SelectToken("parentReference.driveId")?.Value<string>();
                            var id = data["id"].Value<string>();

                            // The read-only link replaces the item's own URL when one can be
                            // created; otherwise the item URL is kept.
                            url = await CreateReadOnlyLinkAsync(driveId, id, _authenticatedRequestHelper) ?? url;
                            return new OutputResultInfo
                            {
                                Result = OutputResult.Success,
                                ClipboardData = url,
                                Message = PluginResources.UploadSuccessful,
                                OutputLocations = new List<string> { url },
                                OpenOutputDestinationAction = () => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })
                            };
                        }
                    }
                }
            }

            // Reached after cancellation, a failed chunk, an empty file or a failed session
            // request; any session that was opened is deleted.
            if (!string.IsNullOrEmpty(uploadUrl))
            {
                await _requestHelper.SendDeleteRequestAsync(uploadUrl);
            }

            // Cancellation is checked after cleanup, so a cancelled upload reports Canceled rather
            // than Error.
            if (cancelToken.IsCancellationRequested)
            {
                return new OutputResultInfo() { Result = OutputResult.Canceled };
            }

            return new OutputResultInfo
            {
                Result = OutputResult.Error,
                Message = PluginResources.SharePoint_ErrorSharePointCommunication
            };
        }

        public async Task<bool> VerifyUploadDestinationExistsAsync(string destinationId, string driveId)
        {
            // An empty driveId means destinationId names a drive itself rather than a folder
            // inside one.
            if (string.IsNullOrEmpty(driveId))
            {
                return await VerifyDriveExistsAsync(destinationId);
            }
            else
            {
                return await VerifyFolderExistsAsync(destinationId, driveId);
            }
        }

        private async Task<bool> VerifyDriveExistsAsync(string driveId)
        {
            var drive = await _authenticatedRequestHelper.SendGetRequestAsync(Endpoints.GetDriveEndpoint(driveId));
            if (!string.IsNullOrEmpty(drive))
            {
                var id = JToken.Parse(drive)["id"];
                if (id != null)
                {
                    // The drive counts as existing only if the returned id matches the one
                    // requested.
                    return id.ToString() == driveId;
                }
            }

            return false;
        }

        private async Task<bool> VerifyFolderExistsAsync(string folderId, string driveId)
        {
            var driveItem = await _authenticatedRequestHelper.SendGetRequestAsync(Endpoints.GetItemEndpoint(folderId, driveId));
            // The item must exist and carry a folder property, so an id that belongs to a file
            // returns false.
            return !string.IsNullOrEmpty(driveItem) && JToken.Parse(driveItem)["folder"] != null;
        }

        public async Task<bool> DoesFileExistAsync(string folderId, string parentDriveId, string fileName)
        {
            var file = await _authenticatedRequestHelper.SendGetRequestAsync(Endpoints.GetFileByNameEndpoint(folderId, parentDriveId, Uri.EscapeDataString(fileName)));
            // Any non-empty response counts as the file existing; the body is not inspected.
            return !string.IsNullOrEmpty(file);
        }

        internal static async Task<string> CreateReadOnlyLinkAsync(string driveId, string itemId, RequestHelper requestHelper)
        {
            string link = null;

            // Asks for a view-only link scoped to the organization.
            var content = new StringContent("{ \"type\": \"view\", \"scope\": \"organization\" }", Encoding.UTF8, "application/json");

            try
            {
                var url = Endpoints.GetItemEndpoint(itemId, driveId) + "/createLink";

                var result = await requestHelper.SendPostRequestAsync(url, content);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    var data = JObject.Parse(result);

                    // A reply without link.webUrl throws here, and the catch below leaves link
                    // null.
                    link = data["link"]["webUrl"].ToString();
                }
            }
            catch (Exception)
            {
                // fallback on the default link if anything goes wrong
            }

            // Null on any failure, which lets callers fall back with ??, as UploadAsync does.
            return link;
        }
    }
}
