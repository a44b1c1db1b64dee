/*
 * Runs code under another Windows account by logging on with its credentials, duplicating the
 * token and impersonating it on the current thread. Callers build a credential with
 * CreateCredential, pass it to ImpersonateUser, and dispose the object to revert. Each new logon
 * and Dispose release the shared state: two native handles and the impersonation context. Because
 * the logon type is new-credentials, the local identity stays the same and the given account is
 * used only for outbound network access.
 */
using System;
using System.Security.Principal;
using System.Net;
using System.Security.Permissions;
using System.Runtime.InteropServices;


namespace Talnelio.LinkResolver.Common
{
    public class UserImpersonation : IDisposable
    {
        /// <summary>
        /// Values mirror the native LogonUser logon type constants and are passed straight through;
        /// only LOGON32_LOGON_NEW_CREDENTIALS is used here.
        /// </summary>
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK = 3,
            LOGON32_LOGON_BATCH = 4,
            LOGON32_LOGON_SERVICE = 5,
            LOGON32_LOGON_UNLOCK = 7,
            LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
            LOGON32_LOGON_NEW_CREDENTIALS = 9
        }

        /// <summary>
        /// Values mirror the native logon provider constants; only LOGON32_PROVIDER_WINNT50 is
        /// passed here.
        /// </summary>
        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0,
            LOGON32_PROVIDER_WINNT35 = 1,
            LOGON32_PROVIDER_WINNT40 = 2,
            LOGON32_PROVIDER_WINNT50 = 3
        }

        private bool _disposed = false;
        /// <summary>
        /// Set only while impersonating; UndoImpersonateUser treats null as nothing to revert.
        /// </summary>
        private WindowsImpersonationContext _impersonatedUser;
        /// <summary>
        /// Token from LogonUser and its duplicate; zero means no open handle, and each is closed
        /// and zeroed before a new logon and on disposal.
        /// </summary>
        private IntPtr _tokenHandle;
        private IntPtr _dupeTokenHandle;
        
        //use advapi32.dll to logon user.
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(String lpszUsername,
            String lpszDomain, String lpszPassword,
            LogonType dwLogonType, LogonProvider dwLogonProvider,
            ref IntPtr phToken);
        
        //Closes an open object handle.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        //Creates a new access token that duplicates one already in existence.
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DuplicateToken(
            IntPtr existingTokenHandle, int securityImpersonationLevel,
            ref IntPtr duplicateTokenHandle);
                
        /// <summary>
        /// Default constructor
        /// </summary>
        public UserImpersonation()
        {
            _tokenHandle = new IntPtr(0);
            _dupeTokenHandle = new IntPtr(0);
        }

        /// <summary>
        /// Implement Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"> disposing</param>
        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose reverts the impersonation, because the finalizer passes
            // false; handles are closed in both paths and zeroed, so a second call closes nothing.
            if (!this._disposed)
            {
                if (disposing)
                    UndoImpersonateUser();

                if (_tokenHandle != IntPtr.Zero)
                    CloseHandle(_tokenHandle);
                _tokenHandle = IntPtr.Zero;

                if (_dupeTokenHandle != IntPtr.Zero)
                    CloseHandle(_dupeTokenHandle);
                _dupeTokenHandle = IntPtr.Zero;
            }
            _disposed = true;
            GC.Collect();
        }

        ~UserImpersonation()
        {
            Dispose(false);
        }

        /// <summary>
        /// Revert back to original user.
        /// 
        /// This can be called by the consumer, if they want to
        /// change back to the original user before this object
        /// gets disposed (out of scope, end of using statement, etc).
        /// </summary>
        public void UndoImpersonateUser()
        {
            // Clearing the context after Undo makes repeated calls do nothing.
            if (_impersonatedUser != null)
            {
                _impersonatedUser.Undo();
                _impersonatedUser = null;
            }
        }

        /// <summary>
        /// Impersonates the user using a network logon.
        /// 
        /// </summary>
        /// <param name="credentials">Must be of type System.Net.NetworkCredential.</param>
        /// <returns>Success of the logon.</returns>
        public bool ImpersonateUser(ICredentials credentials)
        {
            // A credential of another ICredentials type makes the cast throw InvalidCastException;
            // null passes through and is treated as no impersonation.
            return ImpersonateUser((NetworkCredential)credentials);
        }

        public bool ImpersonateUser(NetworkCredential credentials)
        {
            // A null credential or an empty user name returns true without logging on, so the
            // caller keeps running as the current identity.
            if (credentials == null)
                return true;

            if (credentials.UserName.Length <= 0)
                return true;

            return (ImpersonateUser(credentials.Domain, credentials.UserName, credentials.Password));
        }

        /// <summary>
        /// Impersonates the user using a network logon.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns>Success of the logon.</returns>
        [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
        public bool ImpersonateUser(string domain, string user, string password)
        {
            // Releases any earlier logon first, so one instance can be reused for several
            // accounts; errors here are ignored so the new logon still runs.
            try
            {
                if (_tokenHandle != IntPtr.Zero)
                    CloseHandle(_tokenHandle);
                _tokenHandle = IntPtr.Zero;

                if (_dupeTokenHandle != IntPtr.Zero)
                    CloseHandle(_dupeTokenHandle);
                _dupeTokenHandle = IntPtr.Zero;

                UndoImpersonateUser();
            }
            catch { }
            try
            {
                // Initialize the token handle.
                bool success = LogonUser(
                    user, domain, password,
                    LogonType.LOGON32_LOGON_NEW_CREDENTIALS, LogonProvider.LOGON32_PROVIDER_WINNT50,
                    ref _tokenHandle);

                if (!success)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // Create a new token that can be used by the user.
                if (!DuplicateToken(_tokenHandle, 2, ref _dupeTokenHandle))
                {
                    CloseHandle(_tokenHandle);
                    throw new System.ApplicationException("Error in trying to duplicate token.");
                }

                // Create a Windows Identity for the user.
                System.Security.Principal.WindowsIdentity id = new WindowsIdentity(_dupeTokenHandle);

                // Do an "unchecked" impersonation of the user.
                _impersonatedUser = id.Impersonate();
            }
            catch (Exception ex)
            {
                // Any failure, whether the Win32 logon error or the duplicate error, is logged and
                // turned into false rather than thrown.
                Common.Logging.Log.LogError(ex, "Impersonation failed for user: {0}\\{1}.", domain, user, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create Network Credentials object
        /// </summary>
        /// <param name="userLoginName">
        /// User login name domain\user or user@domain,user. Could 
        /// also be in IIS format 'DOMAIN\accname'; the split uses
        /// '\' and '@' as separator characters.
        /// </param>
        /// <param name="password">password could be empty string</param>
        /// <returns></returns>
        public static NetworkCredential CreateCredential(string userLoginName, string password)
        {
            // Starts from the process default credentials, which are returned for a null or empty
            // name and also when parsing throws.
            NetworkCredential credential = (NetworkCredential)CredentialCache.DefaultCredentials;
            try
            {
                if (string.IsNullOrEmpty(userLoginName))
                    return (NetworkCredential)CredentialCache.DefaultCredentials;

                string[] userInfo = userLoginName.Split("\\@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (userInfo.Length == 1)
                    credential = new NetworkCredential(userLoginName, password ?? "");
                else
                {
                    string userName, domain;
                    if (userLoginName.Contains("\\"))
                    {
                        domain = userInfo[0];
                        userName = userInfo[1];
                    }
                    else
                    {
                        domain = userInfo[1];
                        userName = userInfo[0];
                    }
                    credential = new NetworkCredential(userName, password ?? "", domain);
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.LogError(ex, "User impersonation CreateCredential FAILED");
            }

            return credential;
        }
    }
}
