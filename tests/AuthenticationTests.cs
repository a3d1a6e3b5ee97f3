/*
 * Each test gets a fresh temp settings folder and an AuthenticationManager whose token-cache file
 * is Auth.bin inside it. SignInService.SignIn then writes a protected token cache to that same
 * path, and SignInAsync is expected to find it there. The first test checks that the manager's
 * AccessToken equals the token SignIn returned. The second checks that SignOut deletes the cache
 * file and leaves no account in the static PublicClientApp.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using StandIns;
using TechSmith.ExtensibilityFramework.Plugins;
using Xunit;

// AuthenticationManager keeps its MSAL app in a static property, so tests that build one run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePoint.Tests
{
    public class AuthenticationTests
    {
        private readonly string _authPath;
        private readonly AuthenticationManager _authManager;

        public AuthenticationTests()
        {
            // xUnit builds a new class instance for each test, so the GUID-named folder keeps each
            // test's cache file apart from the others'.
            var settings = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            _authPath = Path.Combine(settings, "Auth.bin");
            _authManager = new AuthenticationManager(new HostAppContext(settings, IntPtr.Zero), _authPath);
        }

        [Fact]
        public async Task SignInTakesTheIssuedTokenFromTheCache()
        {
            // SignIn has to run before SignInAsync, because the cache file at _authPath does not
            // exist until SignIn writes it.
            var issued = SignInService.SignIn(_authPath, "megan@example.com");

            Assert.True(await _authManager.SignInAsync());
            Assert.Equal(issued, _authManager.AccessToken.ToInsecureString());
        }

        [Fact]
        public async Task SignOutRemovesTheAccountAndTheCacheFile()
        {
            SignInService.SignIn(_authPath, "megan@example.com");
            Assert.True(await _authManager.SignInAsync());

            await _authManager.SignOut();

            Assert.False(File.Exists(_authPath));
            // PublicClientApp is static, so this reads the one app that every manager shares.
            // Empty means the account signed in above is gone from the app itself, not only from
            // the deleted file.
            Assert.Empty(await AuthenticationManager.PublicClientApp.GetAccountsAsync());
        }
    }
}
