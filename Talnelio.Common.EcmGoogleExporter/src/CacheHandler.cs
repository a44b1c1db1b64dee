/*
 * Empties the local WinINet URL cache through platform invoke. ClearCache first removes every
 * cache group it can enumerate, then walks the cache entries and deletes each one by its source
 * URL. Both passes drive a native find handle. After each call they read the Win32 last-error
 * value, which the imports keep because SetLastError is set, to decide whether to move on, retry
 * or stop. The entry pass owns an unmanaged buffer that holds the current entry record; it grows
 * the buffer when an entry does not fit and frees it when the walk ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Talnelio.Common.EcmGoogleExporter
{
    public static class CacheHandler
    {
        #region DLL Import

        /// <summary>
        /// Filter passed to FindFirstUrlCacheGroup so that groups of every kind are enumerated.
        /// </summary>
        private const int CACHEGROUP_SEARCH_ALL = 0x0;
        /// <summary>
        /// Flag for DeleteUrlCacheGroup asking that the URLs in the group be flushed along with the
        /// group itself.
        /// </summary>
        private const int CACHEGROUP_FLAG_FLUSHURL_ONDELETE = 0x2;
        /// <summary>
        /// Win32 error code that the group loop reads as "this group is already gone", which is its
        /// cue to fetch the next group.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 0x2;
        /// <summary>
        /// Win32 error code meaning an enumeration is exhausted; both passes stop on it.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;

        #region Structs
        /// <summary>
        /// Managed view of the ANSI cache entry record. The offsets are spelled out to follow a
        /// native layout with 4-byte pointers and 8-byte FILETIME fields, 80 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            [FieldOffset(0)]
            public uint dwStructSize;

            [FieldOffset(4)]
            public System.IntPtr lpszSourceUrlName;

            [FieldOffset(8)]
            public System.IntPtr lpszLocalFileName;

            [FieldOffset(12)]
            public uint CacheEntryType;

            [FieldOffset(16)]
            public uint dwUseCount;

            [FieldOffset(20)]
            public uint dwHitRate;

            [FieldOffset(24)]
            public uint dwSizeLow;

            [FieldOffset(28)]
            public uint dwSizeHigh;

            [FieldOffset(32)]
            public FILETIME LastModifiedTime;

            [FieldOffset(40)]
            public FILETIME ExpireTime;

            [FieldOffset(48)]
            public FILETIME LastAccessTime;

            [FieldOffset(56)]
            public FILETIME LastSyncTime;

            [FieldOffset(64)]
            public System.IntPtr lpHeaderInfo;

            [FieldOffset(68)]
            public uint dwHeaderInfoSize;

            [FieldOffset(72)]
            public System.IntPtr lpszFileExtension;

            /// <summary>
            /// dwReserved and dwExemptDelta share offset 76, matching the union in the native
            /// record, so writing one overwrites the other.
            /// </summary>
            [FieldOffset(76)]
            public uint dwReserved;

            [FieldOffset(76)]
            public uint dwExemptDelta;
        }
        #endregion

        /// <summary>
        /// Opens an enumeration over cache groups and writes the first group id into lpGroupId. A
        /// zero handle means failure, and the reason is in the last Win32 error.
        /// </summary>
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = CharSet.Auto,
            EntryPoint = "FindFirstUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr FindFirstUrlCacheGroup(
            int dwFlags,
            int dwFilter,
            System.IntPtr lpSearchCondition,
            int dwSearchCondition,
            ref long lpGroupId,
            System.IntPtr lpReserved);

        //
        // BOOL
        // FindNextUrlCacheGroup(
        //     IN HANDLE hFind,
        //     OUT LPGROUPID lpGroupId,
        //     IN LPVOID lpReserved);
        //
        [DllImport(@"wininet", 
            SetLastError = true,
            CharSet = CharSet.Auto, 
            EntryPoint = "FindNextUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheGroup(
            System.IntPtr hFind,
            ref long lpGroupId,
            System.IntPtr lpReserved);

        //
        // BOOL
        // DeleteUrlCacheGroup(
        //     IN GROUPID GroupId,
        //     IN DWORD dwFlags,
        //     IN LPVOID lpReserved);
        //
        [DllImport(@"wininet", 
            SetLastError = true,
            CharSet = CharSet.Auto, 
            EntryPoint = "DeleteUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheGroup(
            long GroupId,
            int dwFlags,
            System.IntPtr lpReserved);

        //
        // HANDLE
        // FindFirstUrlCacheEntry(
        //     IN LPCTSTR lpszUrlSearchPattern,
        //     OUT LPINTERNET_CACHE_ENTRY_INFO lpFirstCacheEntryInfo,
        //     IN OUT LPDWORD lpdwFirstCacheEntryInfoBufferSize);
        //
        [DllImport(@"wininet", 
            SetLastError = true,
            CharSet = CharSet.Auto, 
            EntryPoint = "FindFirstUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr FindFirstUrlCacheEntry(
            [MarshalAs(UnmanagedType.LPTStr)] 
            string lpszUrlSearchPattern, 
            System.IntPtr lpFirstCacheEntryInfo, 
            ref int lpdwFirstCacheEntryInfoBufferSize);

        //
        // BOOL
        // FindNextUrlCacheEntry(
        //     IN HANDLE hFind,
        //     OUT LPINTERNET_CACHE_ENTRY_INFO lpNextCacheEntryInfo,
        //     IN OUT LPDWORD lpdwNextCacheEntryInfoBufferSize);
        //
        [DllImport(@"wininet", 
            SetLastError = true,
            CharSet = CharSet.Auto, 
            EntryPoint = "FindNextUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheEntry(
            System.IntPtr hFind,
            System.IntPtr lpNextCacheEntryInfo,
            ref int lpdwNextCacheEntryInfoBufferSize);

        //
        // BOOL
        // DeleteUrlCacheEntry(
        //     IN LPCTSTR lpszUrlName);
        //
        [DllImport(@"wininet", 
            SetLastError = true,
            CharSet = CharSet.Auto, 
            EntryPoint = "DeleteUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheEntry(
                System.IntPtr lpszUrlName);

        #region WinInet API calls

        /// <summary>
        /// The two InternetSetOption imports differ only in how the option buffer is passed: this
        /// one takes a raw pointer and a byte length, the one below a marshaled string.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        /// <summary>
        /// lpdwSize is passed by reference: it carries the StringBuilder capacity in and the length
        /// written, or needed, back out.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookie(
            string lpszUrlName,
            string lpszCookieName,
            StringBuilder lpszCookieData,
            [MarshalAs(UnmanagedType.U4)] ref int lpdwSize);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetSetCookie(
            string lpszUrlName,
            string lpszCookieName,
            string lpszCookieData);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetSetOption(int hInternet, int dwOption,
         string lpBuffer, int dwBufferLength);
        #endregion

        #endregion

        /// <summary>
        /// Runs the group pass and then the entry pass. If either enumeration reports no items on
        /// its very first call, the method returns at that point and skips everything after it.
        /// </summary>
        public static void ClearCache()
        {
            // Temporary IntPtr
            IntPtr pEntry;

            // Receives each group id from the find calls. The same id is deleted repeatedly until
            // deletion reports that the group is gone.
            System.Int64 GroupId = 0;

            // Byte size of the allocated entry buffer. It is kept apart from
            // cacheEntryInfoBufferSize, which each native call overwrites with the size it wrote
            // or needs.
            int cacheEntryInfoBufferSizeInitial = 0;
            int cacheEntryInfoBufferSize = 0;

            IntPtr hCacheDir = IntPtr.Zero;

            bool fFound = false;

            /////////////////
            // delete cache groups
            hCacheDir = FindFirstUrlCacheGroup(0, CACHEGROUP_SEARCH_ALL, IntPtr.Zero, 0, ref GroupId, IntPtr.Zero);
            // No handle together with ERROR_NO_MORE_ITEMS means there are no groups. The method
            // returns here, so the entry pass below is never reached either.
            if (hCacheDir == IntPtr.Zero
                && System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
            {
                return;
            }

            // One pass deletes a group; the next pass retries the same id, gets
            // ERROR_FILE_NOT_FOUND, and only then fetches the next group. Example: with groups 7
            // and 9, the passes go: delete 7; fail on 7 and fetch 9; delete 9; fail on 9 and
            // fetch, which fails with ERROR_NO_MORE_ITEMS and ends the loop.
            do
            {
                // delete each group in turn
                fFound = DeleteUrlCacheGroup(GroupId, CACHEGROUP_FLAG_FLUSHURL_ONDELETE, IntPtr.Zero);

                // Only a failed delete whose error is ERROR_FILE_NOT_FOUND moves on to the next
                // group; any other failure leaves the id unchanged to be tried again. In the loop
                // condition && binds tighter than ||, so the loop continues while the last call
                // succeeded or its error is neither that code nor ERROR_NO_MORE_ITEMS.
                if (!fFound
                && System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_FILE_NOT_FOUND)
                {
                    fFound = FindNextUrlCacheGroup(hCacheDir, ref GroupId, IntPtr.Zero);
                }
            } while (fFound
                || System.Runtime.InteropServices.Marshal.GetLastWin32Error() != ERROR_NO_MORE_ITEMS
                && System.Runtime.InteropServices.Marshal.GetLastWin32Error() != ERROR_FILE_NOT_FOUND);


            //////////////
            // delete url cache entries
            hCacheDir = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntryInfoBufferSize);

            // The call just above passes no buffer, only so that the required size is written into
            // cacheEntryInfoBufferSize. A zero handle with ERROR_NO_MORE_ITEMS means the cache
            // holds no entries.
            if (hCacheDir == IntPtr.Zero
            && System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
            {
                return;
            }

            cacheEntryInfoBufferSizeInitial = cacheEntryInfoBufferSize;

            // The buffer is sized from that report and belongs to this method until FreeHGlobal at
            // the end. The second call fills it with the first entry and opens the handle the loop
            // uses.
            pEntry = System.Runtime.InteropServices.Marshal.AllocHGlobal(cacheEntryInfoBufferSizeInitial);

            hCacheDir = FindFirstUrlCacheEntry(null, pEntry, ref cacheEntryInfoBufferSize);

            while (true)
            {
                INTERNET_CACHE_ENTRY_INFOA internetCacheEntry = (INTERNET_CACHE_ENTRY_INFOA)System.Runtime.InteropServices.Marshal.PtrToStructure(
                    pEntry, typeof(INTERNET_CACHE_ENTRY_INFOA));

                // Reset to the allocated size before each native call, because the previous call
                // may have replaced it with the size it wrote or required.
                cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;

                // The entry is deleted by its source URL name, read at the pointer-sized offset
                // that follows dwStructSize in the native layout.
                fFound = DeleteUrlCacheEntry(System.Runtime.InteropServices.Marshal.ReadIntPtr(pEntry, IntPtr.Size));

                // As with groups, a successful delete is followed by a pass that re-reads the same
                // record, fails to delete it, and only then fetches the next entry into pEntry.
                if (!fFound)
                {
                    fFound = FindNextUrlCacheEntry(hCacheDir, pEntry, ref cacheEntryInfoBufferSize);
                }

                // This break is the loop's only exit, taken once the enumeration reports no more
                // entries.
                if (!fFound && ERROR_NO_MORE_ITEMS == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    break;
                }

                if (!fFound)
                {
                    // A fetch that failed because the record did not fit leaves the needed size in
                    // cacheEntryInfoBufferSize. Example: the buffer is 600 bytes and the next
                    // entry needs 900, so the buffer is reallocated to 900 and the fetch retried.
                    // pEntry is reassigned because reallocation may move the block.
                    if (cacheEntryInfoBufferSize > cacheEntryInfoBufferSizeInitial)
                    {
                        cacheEntryInfoBufferSizeInitial = cacheEntryInfoBufferSize;
                        pEntry = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(pEntry, (IntPtr)cacheEntryInfoBufferSizeInitial);
                        fFound = FindNextUrlCacheEntry(hCacheDir, pEntry, ref cacheEntryInfoBufferSize);
                    }
                }
            };

            // Releases the entry buffer, including any block produced by reallocation.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pEntry);
        }

    }
}
