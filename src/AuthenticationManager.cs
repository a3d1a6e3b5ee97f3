/*
 * Signs a user in through the Microsoft identity client and keeps the resulting access token for
 * building authenticated request helpers. The constructor builds one public client and binds its
 * user token cache to a helper given authFilePath. The client sits in a static property, so every
 * instance uses the one built most recently. SignInAsync tries the cache silently, falls back to
 * an interactive prompt, and stores the token. GetAuthenticatedRequestHelper attaches whatever
 * AccessToken holds, so it belongs after a successful sign-in, and SignOut removes the cached
 * account before clearing the helper's cache.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using PluginCommon.Utils;
using Routines.Utils;
using SharePoint.Utilities;
using TechSmith.ExtensibilityFramework.Plugins;
using CommonManagedRes;

namespace SharePoint
{
    internal sealed class AuthenticationManager
    {
        /// <summary>
        /// Static, so constructing a new AuthenticationManager replaces the client that all
        /// existing instances use.
        /// </summary>
        public static IPublicClientApplication PublicClientApp { get; private set; }
        /// <summary>
        /// Set only when sign-in returns a non-blank token; a later failed sign-in leaves the
        /// previous value in place.
        /// </summary>
        public SecureCredential AccessToken { get; private set; }
        private readonly IPluginContext _context;
        /// <summary>
        /// Passed to both the silent and the interactive token calls.
        /// </summary>
        private readonly string[] _scopes =
        {
            "user.read",
            "Sites.ReadWrite.All"
        };

        public string TokenInfoText;
        private readonly TokenCacheHelper _tokenCacheHelper;

        public AuthenticationManager(IPluginContext context, string authFilePath)
        {
            _context = context;

            // The parent window is given as a callback, so the host window handle is read when the
            // client needs it rather than at construction.
            PublicClientApp = PublicClientApplicationBuilder.Create("YOUR_CLIENT_ID")
                .WithAuthority(AzureCloudInstance.AzurePublic, AadAuthorityAudience.AzureAdMultipleOrgs, true)
                .WithWindowsDesktopFeatures(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
                .WithParentActivityOrWindow(() => _context.GetParentWindowHwnd())
                .WithRedirectUri(Constants.RedirectUrl)
                .Build();

            // Serialization is enabled right after Build, so the user token cache is bound to the
            // helper before any account lookup or token call.
            _tokenCacheHelper = new TokenCacheHelper(authFilePath);
            _tokenCacheHelper.EnableSerialization(PublicClientApp.UserTokenCache);
        }

        public async Task SignOut()
        {
            var accounts = await PublicClientApp.GetAccountsAsync();
            if (accounts.Any())
            {
                try
                {
                    // Only the first account is removed.
                    await PublicClientApp.RemoveAsync(accounts.FirstOrDefault());
                }
                catch (MsalException)
                {
                    // User probably used non-broker authentication if this is encountered, just clear the local cache
                }
            }

            // Runs whether or not an account was found or removed, so the helper's cache is
            // cleared in every case that reaches here.
            _tokenCacheHelper.ClearCache();
        }

        public async Task<bool> SignInAsync()
        {
            var app = PublicClientApp;
            TokenInfoText = string.Empty;

            System.Collections.Generic.IEnumerable<IAccount> accounts;
            IAccount firstAccount;
            try
            {
                accounts = await app.GetAccountsAsync();
                // First try to get a token silently from the token cache

                firstAccount = accounts.FirstOrDefault();
            }
            catch (Exception)
            {
                // If the account list cannot be read, sign-in ends with false before any token
                // call.
                return false;
            }

            AuthenticationResult authResult = null;
            try
            {
                // firstAccount is null when the cache holds no accounts; a UI-required rejection
                // sends control to the interactive path below.
                authResult = await app.AcquireTokenSilent(_scopes, firstAccount)
                    .ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // If it can't get a token silently from the token cache, then try interactively add an account to the cache
                try
                {
                    // The account picker is forced; if this call throws, authResult stays null and
                    // the method returns false below.
                    authResult = await app.AcquireTokenInteractive(_scopes)
                        .WithAccount(accounts.FirstOrDefault())
                        .WithParentActivityOrWindow(_context.GetParentWindowHwnd())
                        .WithPrompt(Prompt.SelectAccount)
                        .ExecuteAsync();
                }
                catch (MsalException)
                {
                    // If the user refuses to give sign in the application give up trying to sign in
                }
            }
            catch (Exception)
            {
                // Any other failure of the silent call returns false without trying interactively.
                return false;
            }

            if (authResult != null)
            {
                // A blank token counts as failure and leaves AccessToken unchanged; otherwise the
                // string is copied into a char array for SecureCredential.
                if (string.IsNullOrWhiteSpace(authResult.AccessToken))
                {
                    return false;
                }

                AccessToken = new SecureCredential(authResult.AccessToken.ToCharArray());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each call builds a new helper carrying the current AccessToken; the caller disposes it,
        /// as SharePointApi does.
        /// </summary>
        public RequestHelper GetAuthenticatedRequestHelper(IPluginContext pluginContext)
        {
            var requestHelper = new RequestHelper(pluginContext, string.Format(PluginResources.ErrorConnectingToServerTitle, Constants.PluginName));
            requestHelper.AuthenticateRequests(AccessToken);
            return requestHelper;
        }
    }
}
