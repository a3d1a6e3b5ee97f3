/*
 * Holds access and refresh tokens parsed from a token-endpoint JSON response, with an expiry time
 * set earlier than the server's value.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http;
using System.Timers;
using Newtonsoft.Json.Linq;
using Routines;

namespace SharePoint.Utilities
{
    /// <summary>
    /// Simple class to hold credentials for API calls
    /// </summary>
    [Serializable]
    public class AuthTokens
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expiration { get; set; }

        public AuthTokens()
        {

        }

        public AuthTokens(string tokenResponse)
        {
            var obj = JObject.Parse(tokenResponse);
            AccessToken = obj["access_token"].ToString();
            RefreshToken = obj["refresh_token"].ToString();
            var expiresIn = int.Parse(obj["expires_in"].ToString(), CultureInfo.InvariantCulture);
            // For example, expires_in of 3600 gives an expiry 3300 seconds (55 minutes) from now,
            // so renewal happens before the server rejects the token.
            Expiration = DateTime.Now + TimeSpan.FromSeconds(expiresIn - 300); // 5 minute padding
        }

        public bool IsExpired()
        {
            // Compares local times, matching how Expiration is set with DateTime.Now.
            return DateTime.Now > Expiration;
        }
    }
}
