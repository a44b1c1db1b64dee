using System;
using System.Diagnostics;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	static public class SyncUtils
	{
		/// <summary>
		/// Get Access to the Mutex Lock Object for this Common Library
		/// </summary>
		/// <param name="domainName"></param>
		/// <returns></returns>
		static public Mutex GetMutexLock(string domainName)
		{
			// The name depends only on the domain, so every process shares this lock for that
			// domain.
			string MutexName = string.Format("Global\\TzunamyMutexLock-{0}", domainName);

			Mutex myMutex = GetExistingMutex(MutexName);

			if (null == myMutex)
			{
				MutexAccessRule rule;
				MutexSecurity security;

				// Let World have Access on this Mutex
				security = new MutexSecurity();			
				rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
				security.AddAccessRule(rule);

				// Created without initial ownership; callers must acquire it with a wait.
				myMutex = new Mutex(false, MutexName);

				// Access is applied after creation, so there is a brief moment where the mutex
				// carries default security.
				myMutex.SetAccessControl(security);
			}

			return myMutex;
		}

		static public EventWaitHandle GetCacheWriteEventHandle(string domainName)
		{
			bool created;
			EventWaitHandleSecurity security;
			// Named per domain only, like the mutex, so every process shares the cache write event.
			string EventWaitName = string.Format("Global\\TzunamyCacheWait-{0}", domainName);

			EventWaitHandle CacheWrite = GetExistingEventWaitHandle(EventWaitName);

			if (null == CacheWrite)
			{
				EventWaitHandleAccessRule rule;

				// Let all users on the box accesss this event WaitHandle
				security = new EventWaitHandleSecurity();				
				// Users may wait on, set, reset and take ownership of the event, but not change
				// its permissions.
				rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify | EventWaitHandleRights.TakeOwnership, AccessControlType.Allow);
				security.AddAccessRule(rule);

				// Starts signalled and manual reset, so waiters pass until a writer resets it, and
				// all are released when it is set again.
				CacheWrite = new EventWaitHandle(true, EventResetMode.ManualReset, EventWaitName, out created, security);
				// Another caller may have created the event between the open attempt and this
				// call; the existing one is then used.
				if (created == false)
					Log.WriteLine(LogLevel.Debug, "Existing Event: {0}", EventWaitName);
			}
			return CacheWrite;
		}

		/// <summary>
		/// Open the existing Mutex, or null when it does not exist.
		/// </summary>
		/// <param name="lockName"></param>
		/// <returns></returns>
		static Mutex GetExistingMutex(string lockName)
		{
			// Only a missing handle yields null; other failures, such as denied access, still
			// throw.
			try
			{
				// https://msdn.microsoft.com/en-us/library/de9wsbff(v=vs.110).aspx for Mutex
				return Mutex.OpenExisting(lockName);
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				return null;
			}
		}

		static EventWaitHandle GetExistingEventWaitHandle(string lockName)
		{
			try
			{
				return EventWaitHandle.OpenExisting(lockName);
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				return null;
			}
		}

	}
}
