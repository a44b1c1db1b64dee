/*
 * Creates or opens named, machine-wide synchronization objects keyed by a domain name, so that
 * separate processes working on the same domain can coordinate. It provides a mutex for exclusive
 * access and a manual-reset event for cache writes. Each getter first tries to open an existing
 * object and creates one, with an access rule attached, only when none is found.
 */
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public static class SyncUtils
    {
        public static Mutex GetMutexLock(string domainName)
        {
            // The key depends only on the domain name, so every process shares the lock for that
            // domain; "Global\" places the name in the machine-wide namespace.
            string mutexKey = $"Global\\Mutex_{domainName}";

            Mutex m = OpenExisting(mutexKey);
            if (m == null)
            {
                // The mutex is created unowned, so callers must wait on it before they hold the
                // lock. The rule then grants everyone full control, so that processes running
                // under other accounts can open and wait on it.
                m = new Mutex(false, mutexKey);

                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                            MutexRights.FullControl,
                                                            AccessControlType.Allow);
                MutexSecurity mSec = new MutexSecurity();

                mSec.AddAccessRule(rule);
                m.SetAccessControl(mSec);
            }

            return m;
        }

        /// <summary>
        /// Opens event
        /// </summary>
        public static EventWaitHandle GetCacheWriteEventHandle(string domainName)
        {
            // Uses the key format of GetMutexLock with a prefix, so the event and the mutex for one
            // domain have distinct names.
            string eventKey = $"Global\\Event_{domainName}";
            EventWaitHandle ewh = OpenExistingEvent(eventKey);
            if (ewh == null)
            {
                EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
                EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                                                                EventWaitHandleRights.Modify | EventWaitHandleRights.TakeOwnership | EventWaitHandleRights.Synchronize,
                                                                                AccessControlType.Allow);
                securitySettings.AddAccessRule(rule);

                // The event starts signaled and, being manual-reset, stays signaled until Reset is
                // called. The access rule lets built-in users modify it and wait on it.
                ewh = new EventWaitHandle(true, EventResetMode.ManualReset, eventKey, out bool eventCreated, securitySettings);
                // A false result means another process created the name between the open attempt
                // and this call. In that case the existing event was opened instead, and these
                // security settings were not applied.
                if (!eventCreated)
                    Log.WriteLine(LogLevel.Debug, "Event {0} wasnt created.", eventKey);
            }

            return ewh;
        }

        private static EventWaitHandle OpenExistingEvent(string eventKey)
        {
            EventWaitHandle eventWaitHandle;
            try
            {
                // Only the not-found exception is turned into null. Any other exception, such as a
                // denied access, propagates to the caller, and the same holds for the mutex helper
                // below.
                eventWaitHandle = EventWaitHandle.OpenExisting(eventKey);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }

            return eventWaitHandle;
        }

        private static Mutex OpenExisting(string eventKey)
        {
            try
            {
                return Mutex.OpenExisting(eventKey);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }
        }
    }
}
