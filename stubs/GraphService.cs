// Small working replacement for the Microsoft Graph calls that SharePointApi makes, which can't
// reach Microsoft here: an HTTP server on loopback, in memory, seeded by its caller. It answers 401
// unless the Bearer token is one that SignInService issued, and 404 for what it does not hold.
// Point RequestHelper at it with the setting GRAPH_ADDRESS = BaseAddress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class GraphService : IDisposable
    {
        private sealed class Item
        {
            public string Id, Name, DriveId, ParentId;
            public bool IsFolder;
            public byte[] Content;
        }

        private sealed class UploadSession
        {
            public string DriveId, ParentId, Name;
            public readonly MemoryStream Data = new MemoryStream();
        }

        private static readonly Regex ContentRange = new Regex(@"^bytes (\d+)-(\d+)/(\d+)$");
        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _mail;
        private readonly string _rootSiteUrl;
        private readonly Dictionary<string, string> _driveNames = new Dictionary<string, string>();
        private readonly List<Item> _items = new List<Item>();
        private readonly List<string> _usedResourceIds = new List<string>();
        private readonly Dictionary<string, UploadSession> _sessions = new Dictionary<string, UploadSession>();

        public GraphService(string mail, string rootSiteUrl)
        {
            _mail = mail;
            _rootSiteUrl = rootSiteUrl;
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string BaseAddress { get; }

        public int OpenUploadSessions
        {
            get { lock (_lock) return _sessions.Count; }
        }

        public void AddDrive(string driveId, string name)
        {
            lock (_lock) _driveNames[driveId] = name;
        }

        /// <summary>
        /// Adds a folder or a file under a folder, or under the drive's root when parentId is null
        /// </summary>
        public string AddItem(string driveId, string parentId, string name, bool isFolder)
        {
            lock (_lock) return Add(driveId, parentId, name, isFolder, new byte[0]).Id;
        }

        /// <summary>
        /// Records that the user used an item of a drive lately
        /// </summary>
        public void AddUsed(string driveId, string itemId)
        {
            lock (_lock) _usedResourceIds.Add("drives/" + driveId + "/items/" + itemId);
        }

        /// <summary>
        /// The content of the named file in a folder, or in the drive's root when parentId is null
        /// </summary>
        public byte[] ContentOf(string driveId, string parentId, string name)
        {
            lock (_lock) return Child(driveId, parentId, name)?.Content;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    int status;
                    JObject body;
                    lock (_lock)
                        status = Answer(context.Request, out body);
                    response.StatusCode = status;
                    // A reused connection now and then reads as an invalid response under Mono, so each closes.
                    response.KeepAlive = false;
                    if (body != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(body.ToString());
                        response.ContentType = "application/json";
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        private int Answer(HttpListenerRequest request, out JObject body)
        {
            body = null;
            // The path as sent, up to its query or fragment (the Mono client sends a fragment on), as
            // request.Url under Mono has it unescaped once already.
            var path = Uri.UnescapeDataString(request.RawUrl.Split('?', '#')[0]).TrimStart('/');
            var method = request.HttpMethod;
            Match match;

            if ((match = Regex.Match(path, "^upload/([^/]+)$")).Success)
            {
                if (!_sessions.TryGetValue(match.Groups[1].Value, out var session))
                    return 404;
                if (method == "DELETE")
                {
                    _sessions.Remove(match.Groups[1].Value);
                    return 204;
                }
                return method == "PUT" ? ReceiveChunk(request, match.Groups[1].Value, session, out body) : 405;
            }

            var authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ") || !SignInService.HasIssued(authorization.Substring("Bearer ".Length)))
                return 401;

            if (method == "GET" && path == "v1.0/me")
                body = new JObject { ["mail"] = _mail };
            else if (method == "GET" && path == "v1.0/sites/root")
                body = new JObject { ["webUrl"] = _rootSiteUrl };
            else if (method == "GET" && path == "v1.0/me/insights/used")
                body = new JObject { ["value"] = new JArray(_usedResourceIds.Select(id => new JObject
                {
                    ["resourceReference"] = new JObject { ["id"] = id },
                    ["resourceVisualization"] = new JObject { ["containerDisplayName"] = _driveNames[id.Split('/')[1]] },
                })) };
            else if (method == "GET" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)$")).Success)
                body = _driveNames.TryGetValue(match.Groups[1].Value, out var name) ? new JObject { ["id"] = match.Groups[1].Value, ["name"] = name } : null;
            else if (method == "GET" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)/(?:root|items/([^/:]+))/children$")).Success)
                body = Folder(match) ? new JObject { ["value"] = new JArray(Children(match.Groups[1].Value, ParentId(match)).Select(ToJson)) } : null;
            else if (method == "GET" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)/items/([^/:]+)$")).Success)
                body = ToJson(Find(match.Groups[1].Value, match.Groups[2].Value));
            else if (method == "GET" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)/(?:root|items/([^/:]+)):/([^/:]+)$")).Success)
                body = ToJson(Child(match.Groups[1].Value, ParentId(match), match.Groups[3].Value));
            else if (method == "POST" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)/(?:root|items/([^/:]+)):/([^/:]+):/createUploadSession$")).Success)
                body = Folder(match) ? OpenSession(match.Groups[1].Value, ParentId(match), match.Groups[3].Value) : null;
            else if (method == "POST" && (match = Regex.Match(path, "^v1.0/drives/([^/:]+)/items/([^/:]+)/createLink$")).Success)
                body = CreateLink(Find(match.Groups[1].Value, match.Groups[2].Value), request);
            else
                return 404;

            return body == null ? 404 : 200;
        }

        private static string ParentId(Match match) => match.Groups[2].Success ? match.Groups[2].Value : null;

        /// <summary>
        /// Whether the matched drive, and the matched folder in it, exist
        /// </summary>
        private bool Folder(Match match)
        {
            var parentId = ParentId(match);
            return _driveNames.ContainsKey(match.Groups[1].Value) && (parentId == null || Find(match.Groups[1].Value, parentId)?.IsFolder == true);
        }

        private Item Find(string driveId, string itemId) => _items.FirstOrDefault(i => i.DriveId == driveId && i.Id == itemId);

        private IEnumerable<Item> Children(string driveId, string parentId) => _items.Where(i => i.DriveId == driveId && i.ParentId == parentId);

        private Item Child(string driveId, string parentId, string name) => Children(driveId, parentId).FirstOrDefault(i => i.Name == name);

        private JObject ToJson(Item item)
        {
            if (item == null)
                return null;
            var json = new JObject
            {
                ["id"] = item.Id,
                ["name"] = item.Name,
                ["webUrl"] = _rootSiteUrl + "/" + item.DriveId + "/" + item.Id,
                ["parentReference"] = new JObject { ["driveId"] = item.DriveId },
            };
            if (item.IsFolder)
                json["folder"] = new JObject { ["childCount"] = Children(item.DriveId, item.Id).Count() };
            return json;
        }

        private JObject OpenSession(string driveId, string parentId, string name)
        {
            var sessionId = Guid.NewGuid().ToString("N");
            _sessions[sessionId] = new UploadSession { DriveId = driveId, ParentId = parentId, Name = name };
            return new JObject { ["uploadUrl"] = BaseAddress + "upload/" + sessionId };
        }

        private int ReceiveChunk(HttpListenerRequest request, string sessionId, UploadSession session, out JObject body)
        {
            body = null;
            var range = ContentRange.Match(request.Headers["Content-Range"] ?? string.Empty);
            if (!range.Success || long.Parse(range.Groups[1].Value) != session.Data.Length)
                return 416;

            request.InputStream.CopyTo(session.Data);
            var total = long.Parse(range.Groups[3].Value);
            if (session.Data.Length != long.Parse(range.Groups[2].Value) + 1 || session.Data.Length > total)
                return 400;

            if (session.Data.Length < total)
            {
                body = new JObject { ["nextExpectedRanges"] = new JArray(session.Data.Length + "-") };
                return 202;
            }

            _sessions.Remove(sessionId);
            body = ToJson(Add(session.DriveId, session.ParentId, session.Name, false, session.Data.ToArray()));
            return 201;
        }

        private Item Add(string driveId, string parentId, string name, bool isFolder, byte[] content)
        {
            var item = new Item { Id = Guid.NewGuid().ToString("N"), Name = name, DriveId = driveId, ParentId = parentId, IsFolder = isFolder, Content = content };
            _items.Add(item);
            return item;
        }

        private JObject CreateLink(Item item, HttpListenerRequest request)
        {
            if (item == null)
                return null;
            JObject asked;
            using (var reader = new StreamReader(request.InputStream))
                asked = JObject.Parse(reader.ReadToEnd());
            var type = asked.Value<string>("type");
            var scope = asked.Value<string>("scope");
            return new JObject { ["link"] = new JObject { ["type"] = type, ["scope"] = scope, ["webUrl"] = _rootSiteUrl + "/" + type + "/" + scope + "/" + item.Id } };
        }
    }
}
