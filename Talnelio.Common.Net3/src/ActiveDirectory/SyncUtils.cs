/*
 * Opens or creates named synchronization objects keyed by a domain name: a mutex for account work
 * and a manual-reset event for cache writing. Each getter first tries to open an existing object
 * and creates one, with an access rule attached, only when none is found.
 */
using System.Threading;

namespace Talnelio.Common.ActiveDirectory
{
    /// <summary>
    /// Names include only the domain, so every process shares one handle per domain.
    /// </summary>
    public static class SyncUtils
    {
        public static Mutex GetMutexLock(string domainName)
        {
            // The Global\ prefix puts the name in the namespace shared by all sessions; for
            // example, domain "corp" gives a name ending in _AccountsMutex_corp.
            string mutexName = string.Format("Global\\Talnelio_ActiveDirectoryMapper_AccountsMutex_{0}", domainName);
            Mutex mutex;
            Mutex globalMutex = InternalOpenMutex(mutexName);

            if (globalMutex == null)
            {
                // The mutex is created unowned, so callers must still wait on it before entering
                // the guarded work. The rule then grants everyone full control, so other accounts
                // can open it.
                mutex = new Mutex(false, mutexName);
                var accessRule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                var securitySettings = new System.Security.AccessControl.MutexSecurity();
                securitySettings.AddAccessRule(accessRule);
                mutex.SetAccessControl(securitySettings);
            }
            else
            {
                mutex = globalMutex;
            }

            return mutex;
        }

        public static EventWaitHandle GetCacheWriteEventHandle(string domainName)
        {
            string eventHandleName = string.Format("Global\\Talnelio_ActiveDirectoryMapper_CacheWrite_{0}", domainName);
            EventWaitHandle eventHandle;
            EventWaitHandle globalEventHandle = InternalOpenEventWaitHandle(eventHandleName);
            if (globalEventHandle == null)
            {
                var accessRule = new System.Security.AccessControl.EventWaitHandleAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.EventWaitHandleRights.Modify | System.Security.AccessControl.EventWaitHandleRights.TakeOwnership | System.Security.AccessControl.EventWaitHandleRights.Synchronize, System.Security.AccessControl.AccessControlType.Allow);
                var securitySettings = new System.Security.AccessControl.EventWaitHandleSecurity();
                securitySettings.AddAccessRule(accessRule);

                bool aquiredCreationOwnerShip;
                // The event starts signaled and stays so until something resets it, so waiters
                // pass freely at first. The rule lets built-in Users modify, take ownership and
                // synchronize.
                eventHandle = new EventWaitHandle(true, EventResetMode.ManualReset, eventHandleName, out aquiredCreationOwnerShip, securitySettings);
                // False means another process created this name after the open attempt failed. The
                // handle then refers to that existing event, and only a debug line is logged.
                if (!aquiredCreationOwnerShip)
                    Log.WriteLine(LogLevel.Debug, "GetCacheWriteEventHandle-> Couldn't acquire creation ownership for the cache-write event: {0}", eventHandleName);
            }
            else
            {
                eventHandle = globalEventHandle;
            }

            return eventHandle;
        }

        private static EventWaitHandle InternalOpenEventWaitHandle(string eventHandleName)
        {
            try
            {
                return EventWaitHandle.OpenExisting(eventHandleName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Only a missing object maps to null; other errors, such as denied access,
                // propagate.
                return null;
            }
        }

        private static Mutex InternalOpenMutex(string mutexName)
        {
            try
            {
                return Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }
        }
    }
}
