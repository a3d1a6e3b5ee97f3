// Plain stand-in for Microsoft's sign-in service, which can't be reached here: it leaves in a
// module's token-cache file what a finished sign-in leaves there (MSAL's token cache in its v3 JSON
// form, protected for the current user), so that the plug-in signs in silently. It keeps the access
// tokens it issued, for the Graph stand-in to accept those alone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class SignInService
    {
        // The app registration, the authority's host and the scopes that the plug-in signs in with
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string Environment = "login.microsoftonline.com";
        private const string Scopes = "user.read Sites.ReadWrite.All";

        private static readonly HashSet<string> IssuedTokens = new HashSet<string>();

        /// <summary>
        /// Signs the user in and returns the new access token
        /// </summary>
        public static string SignIn(string tokenCacheFile, string userName)
        {
            var objectId = Guid.NewGuid().ToString();
            var tenantId = Guid.NewGuid().ToString();
            var homeAccountId = objectId + "." + tenantId;
            var accessToken = NewSecret();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            JObject Credential(string type, JObject more)
            {
                more.Add("home_account_id", homeAccountId);
                more.Add("environment", Environment);
                more.Add("client_id", ClientId);
                more.Add("credential_type", type);
                return more;
            }

            var cache = new JObject
            {
                ["Account"] = new JObject
                {
                    [homeAccountId + "-" + Environment + "-" + tenantId] = new JObject
                    {
                        ["home_account_id"] = homeAccountId,
                        ["environment"] = Environment,
                        ["realm"] = tenantId,
                        ["local_account_id"] = objectId,
                        ["username"] = userName,
                        ["authority_type"] = "MSSTS",
                    },
                },
                ["RefreshToken"] = new JObject
                {
                    [homeAccountId + "-" + Environment + "-refreshtoken-" + ClientId + "--"] = Credential("RefreshToken", new JObject { ["secret"] = NewSecret() }),
                },
                ["AccessToken"] = new JObject
                {
                    [homeAccountId + "-" + Environment + "-accesstoken-" + ClientId + "-" + tenantId + "-" + Scopes.ToLowerInvariant()] = Credential("AccessToken", new JObject
                    {
                        ["secret"] = accessToken,
                        ["realm"] = tenantId,
                        ["target"] = Scopes,
                        ["cached_at"] = now.ToString(),
                        ["expires_on"] = (now + 3600).ToString(),
                        ["extended_expires_on"] = (now + 3600).ToString(),
                    }),
                },
            };

            File.WriteAllBytes(tokenCacheFile, ProtectedData.Protect(Encoding.UTF8.GetBytes(cache.ToString()), null, DataProtectionScope.CurrentUser));
            lock (IssuedTokens)
                IssuedTokens.Add(accessToken);
            return accessToken;
        }

        public static bool HasIssued(string accessToken)
        {
            lock (IssuedTokens)
                return IssuedTokens.Contains(accessToken);
        }

        private static string NewSecret() => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
    }
}
