/*
 * Keeps an MSAL user token cache across runs in a file protected by machine-scoped DPAPI, with a
 * protected copy held in memory. RegisterCallbacks attaches two handlers. Before each access, the
 * cache loads from memory when a copy is present, otherwise from the file. After an access that
 * changed the cache, it is protected, kept in memory and written to disk. The static buffer and
 * lock are shared by every registered cache.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using Serilog;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    public class TokenCacheHelper
    {
        #region Data members

        /// <summary>
        /// Set only by a state-changing access; from then on loads come from here, and the file is
        /// not read again in this process.
        /// </summary>
        private static byte[] cacheData = null;
        private const string CacheFileName = ".msalcache.bin3";
        private static readonly object FileLock = new object();
        public static string CacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Deployer", CacheFileName);

        #endregion

        #region Static methods

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            if (cacheData != null)
            {
                // Let's use what is already stored in memory
                args.TokenCache.DeserializeMsalV3(ProtectedData.Unprotect(cacheData, null, DataProtectionScope.LocalMachine));
                return;
            }

            // File operations block. No other thread can perform operations on the file
            lock (FileLock)
            {
                // Reflect changes in the persistent store
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                    ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.LocalMachine)
                    : null);
            }
        }

        /// <summary>
        /// Unchanged accesses return at once, so only accesses that altered tokens pay for
        /// serializing, protecting and writing.
        /// </summary>
        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (!args.HasStateChanged)
            {
                return;
            }

            // Update memory cache 
            cacheData = ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.LocalMachine);

            if (cacheData == null)
            {
                return;
            }
            // File operations block. No other thread can perform operations on the file
            lock (FileLock)
            {
                // Update disk cache
                try
                {
                    // A failed write is only logged, which leaves memory current and the file
                    // stale until a later write succeeds; File.WriteAllBytes does not create a
                    // missing folder.
                    File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.LocalMachine));
                }
                catch (Exception ex)
                {
                    Log.Error("**** md_cb5c758b_DEKS : An exception occured while writing the TokenCache data in the file: {CacheFilePath}", ex);
                }
            }
        }

        /// <summary>
        /// Binds the token cache to the msal instance 
        /// </summary>
        /// <param name="tokenCache"></param>
        /// <remarks>
        /// To be called after each PublicClientApplication constructor:
        /// e.g. after this line pca = PublicClientApplicationBuilder.Create(App.ClientId).Build();
        ///      call pca.UserTokenCache.SetBeforeAccess(BeforeAccessNotification); etc.
        /// </remarks>
        internal static void RegisterCallbacks(ITokenCache tokenCache)
        {
            // Both hooks are needed: without the first nothing is loaded, and without the second
            // nothing is saved.
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
        #endregion
    }
}
