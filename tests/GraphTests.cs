using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharePoint.APIHelper;
using StandIns;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;

namespace SharePoint.Tests
{
    /// <summary>
    /// One Graph stand-in for the run, seeded with two drives, and a module signed in to it
    /// </summary>
    public sealed class GraphFixture : IDisposable
    {
        public const string RootSite = "https://contoso.example/sites/root";

        public GraphFixture()
        {
            Graph = new GraphService("megan@example.com", RootSite);
            // GRAPH_ADDRESS is a process-wide environment variable that RequestHelper reads on
            // every request. It has to be set before the first API call, and it applies to the
            // rest of the test run.
            Environment.SetEnvironmentVariable("GRAPH_ADDRESS", Graph.BaseAddress);
            Graph.AddDrive("d1", "Documents");
            Graph.AddDrive("d2", "Shared");
            // AddItem takes the drive, the parent id (null for the drive root), the name and
            // whether the item is a folder, and it returns the new item's id. After seeding, d1's
            // root holds Clips, Empty and notes#2.txt, and Clips holds 2026 and intro.mp4.
            ClipsId = Graph.AddItem("d1", null, "Clips", true);
            Graph.AddItem("d1", null, "Empty", true);
            Graph.AddItem("d1", null, "notes#2.txt", false);
            Graph.AddItem("d1", ClipsId, "2026", true);
            IntroId = Graph.AddItem("d1", ClipsId, "intro.mp4", false);
            // The used list gets intro.mp4 and Clips from d1 and plan.docx from d2. That is three
            // entries over two drives, which FolderBrowsing expects to collapse to d1 and d2.
            Graph.AddUsed("d1", IntroId);
            Graph.AddUsed("d2", Graph.AddItem("d2", null, "plan.docx", false));
            Graph.AddUsed("d1", ClipsId);

            Settings = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            Context = new HostAppContext(Settings, IntPtr.Zero);
            var authPath = Path.Combine(Settings, "Auth.bin");
            AuthManager = new AuthenticationManager(Context, authPath);
            // The cache file must be written before SignInAsync, which is expected to take the
            // token from it. .Result blocks because a constructor cannot await.
            SignInService.SignIn(authPath, "megan@example.com");
            Assert.True(AuthManager.SignInAsync().Result);
        }

        public GraphService Graph { get; }
        public string ClipsId { get; }
        public string IntroId { get; }
        /// <summary>
        /// Settings is also where NewFile writes test files and where the signed-out test points
        /// its separate cache file.
        /// </summary>
        public string Settings { get; }
        public IPluginContext Context { get; }
        internal AuthenticationManager AuthManager { get; }

        public void Dispose()
        {
            Graph.Dispose();
        }
    }

    public class GraphTests : IClassFixture<GraphFixture>
    {
        private sealed class ProgressListener : IOutputListener
        {
            /// <summary>
            /// Every progress report is kept in arrival order, so a test can assert the whole
            /// sequence of percents.
            /// </summary>
            public readonly List<int> Percents = new List<int>();

            public void ReportOutputProgress(int percent, int fileIndex) => Percents.Add(percent);
        }

        private readonly GraphFixture _fixture;

        public GraphTests(GraphFixture fixture)
        {
            _fixture = fixture;
        }

        private SharePointApi NewApi() => new SharePointApi(_fixture.Context, _fixture.AuthManager);

        /// <summary>
        /// The file gets a GUID name in the shared Settings folder so tests don't overwrite each
        /// other's files.
        /// </summary>
        private string NewFile(int length)
        {
            var path = Path.Combine(_fixture.Settings, Guid.NewGuid().ToString("N") + ".mp4");
            var bytes = new byte[length];
            // Seeding Random with the length makes the content repeatable for a given size.
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public async Task UploadOfMoreThanOneChunkLandsWholeInAFolderWithAnOrganizationLink()
        {
            // 10485760 is 10 MiB, so the file is 10 MiB plus 1000 bytes. The test expects exactly
            // two progress reports, 99 and then 100, and the stored content to match the file byte
            // for byte.
            var path = NewFile(10485760 + 1000);
            var listener = new ProgressListener();

            OutputResultInfo result;
            using (var api = NewApi())
                result = await api.UploadAsync(path, "big clip.mp4", _fixture.ClipsId, "d1", listener, CancellationToken.None);

            Assert.Equal(OutputResult.Success, result.Result);
            Assert.Equal(File.ReadAllBytes(path), _fixture.Graph.ContentOf("d1", _fixture.ClipsId, "big clip.mp4"));
            Assert.Equal(new[] { 99, 100 }, listener.Percents);
            Assert.StartsWith(GraphFixture.RootSite + "/view/organization/", result.ClipboardData);
            Assert.Equal(new[] { result.ClipboardData }, result.OutputLocations);
        }

        [Fact]
        public async Task UploadToADrivesRoot()
        {
            var path = NewFile(1000);

            // With an empty drive id the first argument is the drive itself, so the file lands in
            // d2's root. UtilitiesTests checks the same convention for the upload-session address.
            using (var api = NewApi())
                Assert.Equal(OutputResult.Success, (await api.UploadAsync(path, "root.mp4", "d2", "", new ProgressListener(), CancellationToken.None)).Result);
            Assert.Equal(File.ReadAllBytes(path), _fixture.Graph.ContentOf("d2", null, "root.mp4"));
        }

        /// <summary>
        /// There are two cases. An empty file with a live token is expected to end in Error, and a
        /// 1000-byte file with a token that is already canceled (new CancellationToken(true)) is
        /// expected to end in Canceled.
        /// </summary>
        [Theory]
        [InlineData(0, false, OutputResult.Error)]
        [InlineData(1000, true, OutputResult.Canceled)]
        public async Task UnfinishedUploadDeletesItsSession(int length, bool cancel, OutputResult expected)
        {
            var path = NewFile(length);

            OutputResultInfo result;
            using (var api = NewApi())
                result = await api.UploadAsync(path, "unfinished.mp4", _fixture.ClipsId, "d1", new ProgressListener(), new CancellationToken(cancel));

            Assert.Equal(expected, result.Result);
            Assert.Equal(0, _fixture.Graph.OpenUploadSessions);
            Assert.Null(_fixture.Graph.ContentOf("d1", _fixture.ClipsId, "unfinished.mp4"));
        }

        [Fact]
        public async Task DestinationChecks()
        {
            using (var api = NewApi())
            {
                // "d1" with an empty drive id is a check on the drive itself, and "d9" was never
                // seeded. When a drive id is given, the first argument is an item, which passes
                // only if it is a folder: Clips passes, while the file intro.mp4 and the unknown
                // id fail.
                Assert.True(await api.VerifyUploadDestinationExistsAsync("d1", ""));
                Assert.False(await api.VerifyUploadDestinationExistsAsync("d9", ""));
                Assert.True(await api.VerifyUploadDestinationExistsAsync(_fixture.ClipsId, "d1"));
                Assert.False(await api.VerifyUploadDestinationExistsAsync(_fixture.IntroId, "d1"));
                Assert.False(await api.VerifyUploadDestinationExistsAsync("missing", "d1"));

                Assert.True(await api.DoesFileExistAsync(_fixture.ClipsId, "d1", "intro.mp4"));
                Assert.False(await api.DoesFileExistAsync(_fixture.ClipsId, "d1", "outro.mp4"));
                // The name contains '#', which starts a fragment in a URL unless escaped. This
                // checks a lookup of such a name at a drive root.
                Assert.True(await api.DoesFileExistAsync("d1", "", "notes#2.txt"));
            }
        }

        [Fact]
        public async Task FolderBrowsing()
        {
            using (var api = NewApi())
            {
                // The three used entries are expected to reduce, after Distinct, to one
                // destination per drive, with d1 first and d2 second.
                var sites = (await api.GetUsedSitesAsync()).Select(SharePointDestination.FromDocumentToken).Distinct().ToList();
                Assert.Equal(new[] { "d1", "d2" }, sites.Select(s => s.Id));
                Assert.Equal(new[] { "Documents", "Shared" }, sites.Select(s => s.Name));

                // FromItemToken gives null for items that are not folders, so notes#2.txt drops
                // out. hasChildren is expected to be true for Clips, which holds two items, and
                // false for Empty.
                var rootFolders = (await api.GetChildrenOfDriveAsync("d1"))
                    .Select(json => (Folder: SharePointDestination.FromItemToken(json, "d1", out var hasChildren), HasChildren: hasChildren))
                    .Where(child => child.Folder != null).ToList();
                Assert.Equal(new[] { "Clips", "Empty" }, rootFolders.Select(child => child.Folder.Name));
                Assert.Equal(new[] { true, false }, rootFolders.Select(child => child.HasChildren));

                var inClips = (await api.GetChildrenOfItemAsync(_fixture.ClipsId, "d1"))
                    .Select(json => SharePointDestination.FromItemToken(json, "d1", out _)).Where(folder => folder != null).ToList();
                Assert.Equal("2026", Assert.Single(inClips).Name);
                Assert.Equal("d1", inClips[0].DriveId);
            }
        }

        [Fact]
        public async Task AccountDetailsNeedASignedInToken()
        {
            using (var api = NewApi())
            {
                Assert.Equal("megan@example.com", await api.GetEmailAsync());
                Assert.Equal(GraphFixture.RootSite, await api.GetRootSiteAddressAsync());
            }

            // This manager's cache file Other.bin is never written and it never signs in. Its API
            // calls are expected to return empty strings rather than throw.
            var signedOut = new AuthenticationManager(_fixture.Context, Path.Combine(_fixture.Settings, "Other.bin"));
            using (var api = new SharePointApi(_fixture.Context, signedOut))
            {
                Assert.Equal(string.Empty, await api.GetEmailAsync());
                Assert.Equal(string.Empty, await api.GetRootSiteAddressAsync());
            }
        }
    }
}
