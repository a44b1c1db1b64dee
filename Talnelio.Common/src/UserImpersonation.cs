/*
 * Impersonates a Windows account on the current thread: ImpersonateUser logs the account on with a
 * new-credentials logon, duplicates the token, builds a WindowsIdentity from the duplicate and
 * starts impersonating it, keeping the context and both token handles in fields. The impersonation
 * lasts until UndoImpersonateUser, Dispose or the next ImpersonateUser call, which first releases
 * the previous handles and context. Dispose undoes the impersonation and closes the handles, while
 * the finalizer closes only the handles. CreateCredential separately turns a login name and
 * password into a NetworkCredential that can be passed back to ImpersonateUser.
 */
using System;
using System.Net;
using System.Management;
using System.ComponentModel;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common
{
    public class UserImpersonation : IDisposable
    {
        bool disposed;

        WindowsIdentity _tempWindowsIdentity;
        WindowsImpersonationContext _impersonationContext;

        IntPtr userHandle;
        IntPtr dupeTokenHandle;

        public UserImpersonation()
        {
            userHandle = new IntPtr(0);
            dupeTokenHandle = new IntPtr(0);
            return;
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, as when called from the finalizer, the managed context and
        /// identity are left alone and only the native token handles are closed; the disposed flag
        /// makes later calls skip this cleanup.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    UndoImpersonateUser();
                    if (_tempWindowsIdentity != null)
                        _tempWindowsIdentity.Dispose();
                }
                if (userHandle != IntPtr.Zero)
                    Kernel32Dll.CloseHandle(userHandle);
                userHandle = IntPtr.Zero;
                if (dupeTokenHandle != IntPtr.Zero)
                    Kernel32Dll.CloseHandle(dupeTokenHandle);
                dupeTokenHandle = IntPtr.Zero;
            }
            this.disposed = true;
            GC.Collect();
        }

        ~UserImpersonation()
        {
            Dispose(false);
        }
        #endregion


        public void UndoImpersonateUser()
        {
            // Clearing the field makes repeated calls, including the one from Dispose, do nothing.
            if (_impersonationContext != null)
            {
                _impersonationContext.Undo();
                _impersonationContext.Dispose();
                _impersonationContext = null;
            }
        }

        public bool ImpersonateUser(ICredentials credentials)
        {
            // A non-null ICredentials that is not a NetworkCredential makes this cast throw
            // InvalidCastException.
            return (ImpersonateUser((NetworkCredential)credentials));
        }

        public bool ImpersonateUser(NetworkCredential credentials)
        {
            // A missing credential or an empty user name counts as success without impersonating,
            // so the caller keeps running as its own identity.
            if (credentials == null
                || credentials.UserName.Length <= 0)
                return (true);

            return (ImpersonateUser(credentials.Domain, credentials.UserName, credentials.Password));
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public bool ImpersonateUser(string domain, string user, string password)
        {
            // Earlier handles and any active impersonation are released first so that a second
            // call does not leak or stack them, and errors here are ignored.
            try
            {
                if (userHandle != IntPtr.Zero)
                    Kernel32Dll.CloseHandle(userHandle);
                userHandle = IntPtr.Zero;
                if (dupeTokenHandle != IntPtr.Zero)
                    Kernel32Dll.CloseHandle(dupeTokenHandle);
                dupeTokenHandle = IntPtr.Zero;

                UndoImpersonateUser();
            }
            catch {}

            // Outside Windows there is no Windows logon (advapi32): the caller goes on as its own
            // identity, with the credentials the user gave.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return (true);

            try
            {
                // ----- Call LogonUser to obtain a handle to an access token.
                bool returnValue = AdvApi32Dll.LogonUser(user, domain, password,
                LogonType.LOGON32_LOGON_NEW_CREDENTIALS, LogonProvider.LOGON32_PROVIDER_WINNT50,
                ref userHandle);

                if (returnValue == false)
                {
                    // The Win32 error is thrown only to reach the catch below, which logs it and
                    // returns false.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }


                bool res = AdvApi32Dll.DuplicateToken(this.userHandle, 2, ref dupeTokenHandle);
                if (res == false)
                {
                    Kernel32Dll.CloseHandle(userHandle);
                    throw new ApplicationException("could not duplicate token.");
                }

                // The identity is built from the duplicated token, not the logon handle, and
                // Impersonate switches the current thread to that identity.
                _tempWindowsIdentity = new WindowsIdentity(dupeTokenHandle);
                _impersonationContext = _tempWindowsIdentity.Impersonate();
                return (true);

            }
            catch (Exception ex)
            {
				// Failure is reported by returning false rather than by throwing, so callers must
				// check the result.
				Log.WriteLine("problem impersonating credentials of user {0}\\{1}", "probably not a windows user...?", domain, user, ex);
                return (false);
            }
        }

        public static NetworkCredential CreateCredential(string userLoginName, string password)
        {
            // The default credential is the fallback for a null or empty login name and for any
            // error while parsing the login.
            NetworkCredential netCred = (NetworkCredential)CredentialCache.DefaultCredentials;

            try
            {
                NetworkCredential cred;

                if (userLoginName == null)
                {
                    cred = (NetworkCredential)CredentialCache.DefaultCredentials;
                }
                else if (userLoginName.Length <= 0)
                {
                    cred = (NetworkCredential)CredentialCache.DefaultCredentials;
                }
                else
                {

                    // With "@" the first part is used as name and the second as domain; otherwise
                    // the order is reversed, e.g. "dom\\bob" gives domain "dom", name "bob" when
                    // split on a backslash.
                    string[] parts = userLoginName.Split(StringSplits.UsernameParts, StringSplitOptions.RemoveEmptyEntries);
                    // When the login splits into one part, the whole login, separators included,
                    // becomes the user name with no domain; a null password becomes an empty
                    // string.
                    if (parts.Length == 1)
                        netCred = new NetworkCredential(userLoginName, password == null ? "" : password);
                    else
                    {
                        string domain, name;
                        if (userLoginName.Contains(@"@"))
                        {
                            domain = parts[1];
                            name = parts[0];
                        }
                        else
                        {
                            domain = parts[0];
                            name = parts[1];
                        }

                        netCred = new NetworkCredential(name, password == null ? "" : password, domain);
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log.WriteLine("UserImpersonation", " while creating credentials``{0}", ex);
            }

            return netCred;
        }


    }
}
