/*
 * Keeps the MSAL token cache in a file encrypted with Windows data protection for the current
 * user. EnableSerialization registers the two callbacks: before each cache access the file is
 * decrypted and loaded, and after an access that changed the cache it is encrypted and rewritten.
 * A shared lock serialises the reads and writes. A blank path turns every operation into a no-op.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace SharePoint
{
    /// <summary>
    /// Persists the authentication token cache in a file protected for the current user
    /// </summary>
    internal sealed class TokenCacheHelper
    {
        private string _cacheFilePath;
        private readonly object _fileLock = new object();

        public TokenCacheHelper(string cacheFilePath)
        {
            SetCachePath(cacheFilePath);
        }

        public void SetCachePath(string cachePath)
        {
            _cacheFilePath = cachePath;
        }

        /// <summary>
        /// Deletes the cache file, ignoring any failure
        /// </summary>
        public void ClearCache()
        {
            if (!VerifyCacheFilePath())
                return;

            try
            {
                File.Delete(_cacheFilePath);
            }
            catch (Exception)
            {
            }
        }

        public void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!VerifyCacheFilePath())
                return;

            lock (_fileLock)
            {
                try
                {
                    var data = File.Exists(_cacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(_cacheFilePath), null, DataProtectionScope.CurrentUser)
                        : null;
                    // A missing file passes null. False keeps any entries already held in memory.
                    // A file that cannot be decrypted, for example one written by another user, is
                    // skipped by the catch below.
                    args.TokenCache.DeserializeMsalV3(data, false);
                }
                catch (CryptographicException)
                {
                }
            }
        }

        public void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!VerifyCacheFilePath())
                return;

            // only write the cache back when it has changed
            if (args.HasStateChanged)
            {
                lock (_fileLock)
                {
                    File.WriteAllBytes(_cacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }

        private bool VerifyCacheFilePath()
        {
            return !string.IsNullOrWhiteSpace(_cacheFilePath);
        }

        /// <summary>
        /// Must be called on the token cache before it is used, or the file is never read or
        /// written.
        /// </summary>
        internal void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
