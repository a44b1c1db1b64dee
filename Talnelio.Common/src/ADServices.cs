/*
 * Resolves Active Directory users, groups, domain controllers, NetBIOS names and trust
 * relationships, and keeps a per-domain XML cache of enumerated users and groups. Several
 * credential-taking methods hand a private worker and the NetworkCredential to ThreadHelper; all
 * of those except GetUsersOfDomainsAsync then wait, call ThrowException and cast Output.
 * Domain-wide enumeration runs through GetSpecificDomainLocalUsers. It derives a domain label via
 * GetNETBIOSDomainNameLDAP, which is built on LookupDomainController and DsGetDcName, then tries
 * GetFromCache under that label, and on a miss searches the directory and stores the result with
 * WriteToCache. The static constructor fills the shared well-known SID dictionary read by
 * IsWellKnownSid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common.Collection;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.Security;
using Talnelio.Common.Threading;

namespace Talnelio.Common
{
    public static class ADServices
    {
        /// <summary>
        /// Maps the string form of each well-known SID that can be built without a domain SID to
        /// its WellKnownSidType. The static constructor fills it; IsWellKnownSid reads this field
        /// directly, while the public property rebuilds it if it is null.
        /// </summary>
        private static Dictionary<string, WellKnownSidType> _wellKnownSidCollection;
        /// <summary>
        /// Log flow names: most messages go to LogFlowName, a few summary lines to
        /// ADServicesLogFlowName, and per-domain enumeration counts to
        /// ADServicesDomainUsersLogFlowName, which the static constructor gives its own log file.
        /// </summary>
        private const string LogFlowName = "SPS2003Handler-SafeLog";
        private const string ADServicesLogFlowName = "ADServices";
        private const string ADServicesDomainUsersLogFlowName = "ADServices-DomainUsers";

        /// <summary>
        /// 0x80000000
        /// </summary>
        private const long USER_ACCOUNT_ENABLED = 0x80000000;

        /// <summary>
        /// 0x00000001
        /// </summary>
        private const long SCRIPT = 0x00000001;

        /// <summary>
        /// 0x00000002
        /// </summary>
        private const long ACCOUNTDISABLE = 0x00000002;

        /// <summary>
        /// 0x00000008
        /// </summary>
        private const long HOMEDIR_REQUIRED = 0x00000008;

        /// <summary>
        /// 0x00000010
        /// </summary>
        private const long LOCKOUT = 0x00000010;

        /// <summary>
        /// 0x00000020
        /// </summary>
        private const long PASSWD_NOTREQD = 0x00000020;

        /// <summary>
        /// 0x00000040
        /// </summary>
        private const long PASSWD_CANT_CHANGE = 0x00000040;

        /// <summary>
        /// 0x00000080
        /// </summary>
        private const long ENCRYPTED_TEXT_PWD_ALLOWED = 0x00000080;

        /// <summary>
        /// 0x00000100
        /// </summary>
        private const long TEMP_DUPLICATE_ACCOUNT = 0x00000100;

        /// <summary>
        /// 0x00000200
        /// </summary>
        private const long NORMAL_ACCOUNT = 0x00000200;


        /// <summary>
        /// Runs once, before the first member of the class is used, so the SID dictionary is
        /// already filled when IsWellKnownSid reads the field without a null check of its own.
        /// </summary>
        static ADServices()
        {
            Log.SetSeparateLogFile(ADServicesDomainUsersLogFlowName, ADServicesDomainUsersLogFlowName);
            InitializeWellKnownSidDictionary();
        }

        /// <summary>
        /// Fills the dictionary of well known sids keyed by their string form.
        /// </summary>
        private static void InitializeWellKnownSidDictionary()
        {
            _wellKnownSidCollection = new Dictionary<string, WellKnownSidType>();
            // Every enum value is tried in turn; a value whose SecurityIdentifier cannot be
            // constructed with a null domain SID is dropped silently by the empty catch, so a
            // failure for one type does not stop the others.
            foreach (WellKnownSidType sidType in Enum.GetValues(typeof(WellKnownSidType)))
            {
                try
                {
                    // account sids can't be built without a domain sid
                    if (sidType >= WellKnownSidType.AccountAdministratorSid && sidType <= WellKnownSidType.AccountRasAndIasServersSid)
                    {
                        continue;
                    }

                    // LogonIdsSid is left out in the same way as the account range above, so it
                    // never appears as a key.
                    if (sidType == WellKnownSidType.LogonIdsSid)
                    {
                        continue;
                    }

                    SecurityIdentifier identifier = new SecurityIdentifier(sidType, null);
                    // If two enum values yield the same SID string, the first one in enum order is
                    // kept and Add never meets a duplicate key.
                    if (!_wellKnownSidCollection.ContainsKey(identifier.Value))
                    {
                        _wellKnownSidCollection.Add(identifier.Value, sidType);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets the well known sids keyed by their string form.
        /// </summary>
        public static Dictionary<string, WellKnownSidType> WellKnownSidCollection
        {
            get
            {
                // Returns the same shared instance the class uses internally, so changes a caller
                // makes to the returned dictionary are also seen by IsWellKnownSid.
                if (_wellKnownSidCollection == null)
                {
                    InitializeWellKnownSidDictionary();
                }
                return _wellKnownSidCollection;
           }
        }
        /// <summary>
        /// Converts the specified SID to a string.
        /// </summary>
        /// <param name="sid">The sid.</param>
        /// <returns></returns>
        public static string ConvertSidToStringSid(byte[] sid)
        {
            // Null or empty input returns null without touching native code.
            if (sid == null || sid.Length == 0)
            {
                return null;
            }

            IntPtr sidPtr = IntPtr.Zero;
            try
            {
                // The native conversion takes a pointer, so the managed bytes are first copied
                // into an unmanaged block of exactly sid.Length bytes.
                sidPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(sid.Length);
                System.Runtime.InteropServices.Marshal.Copy(sid, 0, sidPtr, sid.Length);

                string temp = "";
                // A false return is turned into an exception from the last Win32 error, converted
                // to an HRESULT; the catch below logs it and rethrows it unchanged.
                if (!AdvApi32Dll.ConvertSidToStringSid(sidPtr, ref temp))
                {
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error());
                }
                return temp;
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, ADServicesLogFlowName, exc);
                throw;
            }
            finally
            {
                // Runs on success and on failure; FreeHGlobal does nothing for IntPtr.Zero, so
                // this also works when AllocHGlobal itself threw.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(sidPtr);
            }
        }

        /// <summary>
        /// Tries the lookup first under the current identity, then with creds impersonated. The
        /// second attempt happens only when the first throws: a null result from the first attempt,
        /// meaning no account matched, is returned at once. If the second attempt also throws, null
        /// is returned, so lookup exceptions do not leave this method.
        /// </summary>
        public static ADUser ResolveUser(string loginName, NetworkCredential creds)
        {
            ADUser user;

            try
            {
                user = ResolveUserImpl(loginName, creds, forseToDirect: false);
            }
            catch
            {
                try
                {
                    user = ResolveUserImpl(loginName, creds, forseToDirect: true);
                }
                catch
                {
                    user = null;
                }
            }

            return user;
        }

        /// <summary>
        /// Gets the user sid.
        /// </summary>
        /// <param name="user">The user name (domain\\user).</param>
        /// <param name="creds">The credentials for impersonation.</param>
        /// <param name="forseToDirect">if set to <c>true</c> the credentials are impersonated.</param>
        /// <returns></returns>
        private static ADUser ResolveUserImpl(string user, NetworkCredential creds, bool forseToDirect)
        {
            try
            {
                string domain;
                string computerDomain;
                // Of the two out values, the one written to domain selects the domain to bind to,
                // and the one written to computerDomain is passed on as the account name to search
                // for.
                Utils.ParseDomainAndUsername(user, out computerDomain, out domain);

                // The impersonation object wraps the whole lookup and is disposed whether the
                // lookup returns or throws; creds are impersonated only on the second attempt made
                // by ResolveUser.
                using (UserImpersonation impersonation = new UserImpersonation())
                {
                    if (forseToDirect)
                    {
                        impersonation.ImpersonateUser(creds);
                    }

                    // With no domain part the block is skipped and control reaches the throw at
                    // the end of the method.
                    if (!string.IsNullOrEmpty(domain))
                    {
                        try
                        {
                            // Domain.GetDomain resolves the domain from its name, and the entry
                            // for the domain object is disposed once TryGetADUserFromDomain
                            // returns or throws.
                            using (System.DirectoryServices.DirectoryEntry domainEntry = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domain)).GetDirectoryEntry())
                            {
                                return TryGetADUserFromDomain(domainEntry, computerDomain);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure of the domain lookup, including the exception for a
                            // disabled account, falls back to a search that treats the domain
                            // string as a computer name and runs under creds on a ThreadHelper.
                            // That path returns null rather than throwing when nothing is found. A
                            // null creds makes the call throw, and the outer catch turns that into
                            // the final exception.
                            return TryGetLocalADUserFromDomain(domain, computerDomain, creds);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Every exception inside the try is swallowed, so all thrown failures end in this one
            // exception. ResolveUser needs an exception here, not a null, to start its second
            // attempt.
            throw new Exception("Invalid user: " + user);
        }


        /// <summary>
        /// Converts the string SID to sid.
        /// </summary>
        /// <param name="sid">The string SID.</param>
        /// <returns></returns>
        public static byte[] ConvertStringSidToSid(string sid)
        {
            // Null or empty input returns null without calling native code.
            if (string.IsNullOrEmpty(sid))
            {
                return null;
            }

            IntPtr sidPtr = IntPtr.Zero;
            try
            {
                // On success the native call allocates the binary SID and stores its address in
                // sidPtr; on failure the last Win32 error is raised as an exception via its
                // HRESULT.
                if (!AdvApi32Dll.ConvertStringSidToSid(sid, ref sidPtr))
                {
                    int error = System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error();
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(error);
                }
                // GetLengthSid reports the size of the SID structure, so the managed array is
                // exactly that many bytes long.
                int len = (int)AdvApi32Dll.GetLengthSid(sidPtr);
                byte[] sidBytes = new byte[len];
                System.Runtime.InteropServices.Marshal.Copy(sidPtr, sidBytes, 0, len);
                return sidBytes;
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, "Error convert string sid '{0}': {1}", sid, exc);
                throw;
            }
            finally
            {
                // Releases the buffer allocated by the native conversion on both the success path
                // and the failure path.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(sidPtr);
            }
        }

        /// <summary>
        /// Makes the domain string an ldap string.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <returns></returns>
        private static string MakeDomainStringAnLdapString(string domainName)
        {
            // Input that already contains a backslash is returned unchanged. Otherwise the
            // dot-separated parts are joined with commas behind a leading backslash: "a.b.c"
            // becomes "\a,b,c", and a name without dots such as "a" becomes "\a".
            int lastIdx = domainName.IndexOf(@"\", System.StringComparison.InvariantCultureIgnoreCase);

            if (lastIdx >= 0)
            {
                return domainName;
            }

            string[] s = domainName.Split(StringSplits.Period);

            if (s.Length > 0)
            {
                return @"\" + string.Join(",", s);
            }

            return @"\" + domainName;
        }

        /// <summary>
        /// Looks up the domain controller in domainName
        /// </summary>
        /// <param name="computerName">Remote server address (if null - asks the local server).</param>
        /// <param name="domainName">The domain name.</param>
        /// <returns></returns>
        private static DOMAIN_CONTROLLER_INFO LookupDomainController(string computerName, string domainName)
        {
            Log.WriteLine(LogLevel.Debug, LogFlowName, "Looking up for domain name in AD at '{0}' at '{1}'...", computerName ?? "null", domainName ?? "null");

            // At least one of the two names must be given; when both are null or empty the method
            // throws before any native call.
            if (string.IsNullOrEmpty(computerName) && string.IsNullOrEmpty(domainName))
            {
                throw new NullReferenceException("Either computerName or domainName must be specified");
            }

            IntPtr ptrDcInfo = IntPtr.Zero;
            DOMAIN_CONTROLLER_INFO dcInfo;
            
            try
            {
                // No domain GUID, site name or flags are passed. A non-zero return is a Win32
                // error code and is wrapped in Win32Exception; the finally still frees the buffer
                // if one was returned.
                int result = NetApi32Dll.DsGetDcName(computerName, domainName, null, null, 0, ref ptrDcInfo);

                if (result != 0)
                {
                    throw new System.ComponentModel.Win32Exception(result);
                }

                // Convert Pointer to Structure
                dcInfo = (DOMAIN_CONTROLLER_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrDcInfo, typeof(DOMAIN_CONTROLLER_INFO));
               
                Log.WriteLine(LogLevel.Debug, LogFlowName, "ADServices.LookupDomainController : domain is [{0}]", dcInfo.DomainName);
            }
            finally
            {
                // Free the buffer
                if (ptrDcInfo != IntPtr.Zero)
                {
                    // The native call allocates the structure and its strings, so the managed copy
                    // made above must exist before NetApiBufferFree releases the buffer here.
                    NetApi32Dll.NetApiBufferFree(ptrDcInfo);
                }
            }

            return dcInfo;

        }

        /// <summary>
        /// Gets the domain controller info.
        /// </summary>
        /// <param name="computerName">Name of the computer.</param>
        /// <returns>Returns domain of computer by machine name.</returns>
        public static DOMAIN_CONTROLLER_INFO GetDomainControllerInfoOfComputer(string computerName)
        {
            // Finds the domain of a computer in up to three stages. First DsGetDcName is asked on
            // the computer itself. If that throws, GetCorporateDomainOfComputer reads the domain
            // from the computer's LDAP rootDSE, and DsGetDcName is asked for that domain. If that
            // also fails after a name was found, the domain is derived from DNS names and returned
            // with an empty controller address. The result of the stage that succeeded is
            // returned.
            string hostName = null;
            IPHostEntry hostEntry = null;
            int NBNameIdx = 0;
            string[] compNameAlliases = null;
            int currentAllieasIdx = 0;
            DOMAIN_CONTROLLER_INFO result = default(DOMAIN_CONTROLLER_INFO);
            string domainName = null;
            Exception lastException = null;

            Log.WriteLine(LogLevel.High, LogFlowName, "GetDomainControllerInfoOfComputer('{0}')...", computerName);
            try
            {
                // A returned structure with a null DomainName still counts as success here;
                // domainName stays null, and the check at the end then throws with no inner
                // exception.
                result = LookupDomainController(computerName, null);
                domainName = result.DomainName;
            }
            catch (Exception queryException)
            {
                Log.WriteLine(LogFlowName, "GetDomainControllerInfoOfComputer : quick lookup got failed for '{0}' wiht : {1}", computerName, queryException);

                Log.WriteLine(LogLevel.High, LogFlowName, "GetDomainControllerInfoOfComputer : looking up to computer name for other possible results...");

                string nameToLookup = null;
                
                try
                {
                    // nameToLookup is assigned before the second DsGetDcName call, so the DNS
                    // stage below still runs when only that call fails. When
                    // GetCorporateDomainOfComputer itself throws, nameToLookup stays null, the DNS
                    // stage is skipped, and the method ends in the exception at the end.
                    nameToLookup = GetCorporateDomainOfComputer(computerName);
                    result = LookupDomainController(null, nameToLookup);
                    // An empty DomainName from the lookup is treated the same as a failed call.
                    if (string.IsNullOrEmpty(result.DomainName))
                    {
                        throw new ADServicesException("Unable to determine domain");
                    }
                    domainName = result.DomainName;
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogFlowName, "GetDomainControllerInfoOfComputer : slow look for '{0}' failed with: {1}", computerName, exc);
                    lastException = exc;
                    if (nameToLookup != null)
                    {
                        Log.WriteLine(LogLevel.High, LogFlowName, "GetDomainControllerInfoOfComputer : '{0}' is not seems to be in any domain, using Nth substring algo...", computerName);

                        hostName = string.Empty;

                        // This DNS call is outside any try, so a resolution failure here leaves
                        // the method with that exception instead of the combined message built at
                        // the end.
                        hostEntry = Dns.GetHostEntry(computerName);
                            
                        // if not found, seems to be the Netbios name.
                        NBNameIdx = hostEntry.HostName.IndexOf("." + nameToLookup, StringComparison.InvariantCultureIgnoreCase);

                        // The index is of "." + nameToLookup inside the host name. With
                        // nameToLookup "corp" and host name "pc1.corp.local" the index is 3, so
                        // hostName is the full name and domainName later becomes Substring(4),
                        // "corp.local". An index of 0 or -1 counts as no match, and the aliases
                        // are tried next.
                        if (NBNameIdx <= 0)
                        {
                            compNameAlliases = hostEntry.Aliases;

                            currentAllieasIdx = 0;

                            // Aliases are scanned in order, and the first one containing the
                            // suffix after its first character wins; hostName stays empty if none
                            // does.
                            while (currentAllieasIdx < compNameAlliases.Length)
                            {
                                NBNameIdx = compNameAlliases[currentAllieasIdx].IndexOf("." + nameToLookup, StringComparison.InvariantCultureIgnoreCase);

                                if (NBNameIdx > 0)
                                {
                                    hostName = compNameAlliases[currentAllieasIdx];
                                    break;
                                }

                                currentAllieasIdx++;
                            }
                        }
                        else
                        {
                            hostName = hostEntry.HostName;
                        }

                        // As a last resort the supplied computerName is searched for the same
                        // suffix.
                        if (NBNameIdx <= 0)
                        {
                            hostName = computerName;

                            NBNameIdx = computerName.IndexOf("." + nameToLookup, StringComparison.InvariantCultureIgnoreCase);
                        }

                        // With no match anywhere, the domain name is nameToLookup itself.
                        if (NBNameIdx > 0)
                        {
                            domainName = hostName.Substring(NBNameIdx + 1);
                        }
                        else
                        {
                            domainName = nameToLookup;
                        }

                        // The synthesized result carries only a domain name and an empty
                        // controller address. Every other field, including DomainGuid, keeps its
                        // default value, which GetUsersOfDomainsAsyncImpl reads as an empty GUID.
                        result = new DOMAIN_CONTROLLER_INFO
                        {
                            DomainName = domainName, 
                            DomainControllerAddress = string.Empty
                        };
                    }
                }
            }

            // domainName is null when both lookups failed before the DNS stage could run, or when
            // the first lookup returned no domain name; in the latter case lastException is null
            // and the message gets an empty reason.
            if (domainName == null)
            {
                string exceptionMessage = "Unable to get DC from computer name. Qualified: '{0}' with '{1}'";

                throw TalnelioException.CreateAndLog(LogFlowName, lastException, exceptionMessage, computerName, lastException == null ? string.Empty : lastException.Message);
            }

            Log.WriteLine(LogLevel.High, LogFlowName, "Located DC: '{0}'", domainName);
        
            return result;
        }

        /// <summary>
        /// Gets the domain controller info impersonated.
        /// </summary>
        /// <param name="computerName">Name of the computer.</param>
        /// <param name="cred">The cred for impersonation.</param>
        /// <returns></returns>
        public static DOMAIN_CONTROLLER_INFO GetDomainControllerInfoOfComputer(string computerName, NetworkCredential cred)
        {
            // Runs the single-argument overload on a ThreadHelper given cred, waits for it, lets
            // ThrowException raise any failure from the worker, and casts the worker's Output. The
            // other waiting credential-taking methods below follow the same four steps.
            var tHelper = new ThreadHelper(new Func<string, DOMAIN_CONTROLLER_INFO>(GetDomainControllerInfoOfComputer), cred, computerName);
            tHelper.Start();
            tHelper.WaitForThread();
            tHelper.ThrowException();
            return (DOMAIN_CONTROLLER_INFO)tHelper.Output;
        }

        /// <summary>
        /// Get DN of corporate domain of computer.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        /// <returns>Domain name.</returns>
        private static string GetCorporateDomainOfComputer(string hostName)
        {
            // Binds to the LDAP rootDSE of the host name and takes the name of its parent entry as
            // the domain. The host's addresses are resolved first so that, if the bind by name
            // fails, each address can be tried the same way.
            Log.WriteLine(LogLevel.High, LogFlowName, @"ADServices.GetCorporateDomainOfComputer('{0}') : looking up from their computer to root to get corporate domain AD record...", hostName);
            IPAddress[] ips = null;
            string domain = null;

            try
            {
                ips = Dns.GetHostEntry(hostName).AddressList;
                using (DirectoryEntry domainEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/rootDSE", hostName)))
                {
                    // A parent with a null name or an empty path is treated as not being in a
                    // domain and raised as an exception, so it takes the per-address path.
                    if (domainEntry.Parent.Name == null || domainEntry.Parent.Path.Length <= 0)
                    {
                        throw new ADServicesException("Having no domain controller", domainEntry.Path);
                    }
                    domain = domainEntry.Parent.Name;
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, @"ADServices.GetCorporateDomainOfComputer('{0}') : '{0}' is not windows domain member: {1}", hostName, exc);

                // If DNS resolution itself failed there are no addresses to try, and the original
                // exception propagates.
                if (ips == null)
                {
                    throw;
                }

                // Addresses are tried in the order DNS returned them; the first one that yields a
                // non-empty parent name stops the loop, and failures of single addresses are only
                // logged.
                foreach (IPAddress ip in ips)
                {
                    try
                    {
                        Log.WriteLine(LogFlowName, @"ADServices.GetCorporateDomainOfComputer : trying IP='{0}'", ip.ToString());
                        using (DirectoryEntry domainEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/rootDSE", ip)))
                        {
                            if (domainEntry.Parent.Name == null || domainEntry.Parent.Path.Length <= 0)
                            {
                                throw new ADServicesException("Having no domain controller", domainEntry.Path);
                            }
                            domain = domainEntry.Parent.Name;
                        }
                        if (domain.Length > 0)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogFlowName, @"ADServices.GetCorporateDomainOfComputer : Failed to get any windows domain by IP=[{0}]: '{1}'"
                            , ip.ToString()
                            , e);
                    }

                }

                // When no address gave a domain, the exception caught by the outer handler is
                // rethrown, not the last per-address one.
                if (string.IsNullOrEmpty(domain))
                {
                    throw;
                }
            }

            Log.WriteLine(LogLevel.High, LogFlowName, "ADServices.GetCorporateDomainOfComputer : got '{0}' corporate AD domain", domain);
            return domain;
        }

      
        /// <summary>
        /// Queries the DNS domain of a host, first by WMI and then by the DSQUERY program.
        /// </summary>
        /// <param name="hostName">The host name or address.</param>
        /// <param name="username">The user name for the WMI connection.</param>
        /// <param name="password">The password for the WMI connection.</param>
        /// <returns></returns>
        private static string DoDSQueryProgram(string hostName, string username, string password)
        {

            // First stage: asks WMI on the remote host for its network adapter configurations.
            // Username and password are applied only when both are non-empty; otherwise the
            // connection uses the current identity.
            try
            {
                string output = null;
                ConnectionOptions options = new ConnectionOptions();
                if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                {
                    options.Username = username;
                    options.Password = password;
                }
                
                ManagementClass mc = new ManagementClass(new ManagementScope(new ManagementPath(string.Format(@"\\{0}\root\cimv2", hostName)), options), new ManagementPath("Win32_NetworkAdapterConfiguration"), null);
                try
                {
                    // Only the first adapter is read. If it has no DNSDomain value, ToString
                    // throws and the method moves on to the second stage instead of trying the
                    // next adapter. With no adapters at all, null is returned at once and the
                    // second stage is not reached.
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        try
                        {
                            output = mo[@"DNSDomain"].ToString();
                            break;
                        }
                        finally
                        {
                            // Each management object and the class are disposed in finally blocks,
                            // including when the read throws.
                            mo.Dispose();
                        }
                    }
                }
                finally
                {
                    mc.Dispose();
                }
                return output;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogFlowName, "Function to query DNS domain name via query of Network Management interface failed with {0}", ex);
            }



            try
            {
                StreamReader output = null;
                // Second stage: runs the directory query tool with the host string as the name
                // filter. A null host becomes empty, and double quotes are removed from the host
                // so the argument stays a single quoted value.
                ProcessStartInfo pInfo = new ProcessStartInfo(@"dsquery.exe", @"user -o dn -name """ + (hostName ?? string.Empty).Replace("\"", string.Empty) + @"""");
                pInfo.RedirectStandardInput = true;
                pInfo.UseShellExecute = false;
                Process p = new Process();

                try
                {
                    pInfo.RedirectStandardOutput = true;
                    pInfo.RedirectStandardError = true;
                    pInfo.CreateNoWindow = true;
                    p.StartInfo = pInfo;
                    p.Start();
                    p.WaitForExit();
                    output = p.StandardOutput;
                }
                finally
                {
                    p.Dispose();
                }


                string result = output.ReadToEnd();
                output.Close();

                MatchCollection collection = System.Text.RegularExpressions.Regex.Matches(result, @"(?((DC=)(?<2>[^,]*)))");

                foreach (Match match in collection)
                {
                    string host = match.Groups[1].Value;
                    string tag = match.Groups[2].Value;
                    string subvalue = match.Groups[3].Value;

                    if (!string.IsNullOrEmpty(host) && string.Equals(tag, @"DC", StringComparison.InvariantCultureIgnoreCase) && string.Equals(subvalue, @"User", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return host.Trim();
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, "Function to query DNS domain name via DSQUERY.EXE failed with: {0} ", exc);
            }

            // Reached when the second stage throws or finds no match, so callers then receive
            // null.
            return null;
        }


        /// <summary>
        /// Get users from specific domain
        /// </summary>
        /// <param name="computerName">the computername (the computer must be in the LAN of the server)</param>
        /// <returns></returns>
        private static ADUser[] GetComputerUsersFromSpecificDomain(string computerName)
        {
            // Passes empty credentials, so the WMI stage of DoDSQueryProgram connects as the
            // current identity.
            return GetComputerUsersFromSpecificDomain(computerName, string.Empty, string.Empty);
        }


        /// <summary>
        /// Get users from specific domain
        /// </summary>
        /// <param name="computerName">the computername (the computer must be in the LAN of the server) or ip address</param>
        /// <param name="username">the username</param>
        /// <param name="password">the password</param>
        /// <returns></returns>
        private static ADUser[] GetComputerUsersFromSpecificDomain(string computerName, string username, string password)
        {
            List<ADUser> users = new List<ADUser>();
            try
            {
                IPAddress ip;
                // An address is first turned into a name with DoDSQueryProgram. That method
                // returns null rather than throwing on failure, so computerName can become null,
                // and the LDAP path below is then built with an empty server part.
                if (IPAddress.TryParse(computerName, out ip))
                {
                    // we want to lookup for hostname using IP

                    try
                    {
                        computerName = DoDSQueryProgram(computerName, username, password);

                        Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain : got hostname '{0}' by IP='{1}'", computerName, ip.ToString());
                    }
                    catch (Exception queryException)
                    {
                        Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain(computerName='{0}') : failed trying to ip address in attempt to get host name: {1}", computerName, queryException);
                    }
                }

                // Only direct children of the server's rootDSE are enumerated, and only those
                // whose schema class is exactly "user"; each becomes an ADUser named server\child.
                using (DirectoryEntry rootDirEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/rootDSE", computerName)))
                {
                    foreach (DirectoryEntry childDirEntry in rootDirEntry.Children)
                    {
                        if (childDirEntry.SchemaClassName != @"user")
                        {
                            continue;
                        }

                        var name = string.Format(@"{0}\{1}", rootDirEntry.Name, childDirEntry.Name);
                        // A missing distinguishedName, name or objectSid value throws here. The
                        // outer catch then ends the loop, so the method returns the users
                        // collected up to that point and does not throw.
                        var displayName = childDirEntry.Properties[@"distinguishedName"].Value.ToString();
                        var accountName = childDirEntry.Properties[@"name"].Value.ToString();
                        var sid = ConvertSidToStringSid((byte[])childDirEntry.Properties[@"objectSid"].Value);

                        users.Add(new ADUser(displayName, name, accountName, sid));
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain('{0}') : got exception '{1}'", computerName, exc);
            }
            return users.ToArray();
        }


        /// <summary>
        /// Get user from specific domain with the given credentials
        /// </summary>
        /// <param name="computerName">the computername (the computer must be in the LAN of the server)</param>
        /// <param name="username">name of the user to look for</param>
        /// <param name="credential">credentials for impersonation</param>
        /// <returns></returns>
        private static ADUser TryGetLocalADUserFromDomain(string computerName, string username, NetworkCredential credential)
        {
            // credential is dereferenced for its user name and password on the calling thread, so
            // a null credential throws here before any thread starts. The same credential is given
            // to ThreadHelper and also passed on as the WMI user and password.
            ThreadHelper tHelper = new ThreadHelper(new Func<string, string, string, string, ADUser>(TryGetADUserFromSpecificDomain), credential, computerName, username, credential.UserName, credential.Password);
            tHelper.Start();
            tHelper.WaitForThread();
            tHelper.ThrowException();
            return (ADUser)tHelper.Output;

        }

        /// <summary>
        /// Looks up one user beneath a server's rootDSE, first turning an address into a name
        /// exactly as GetComputerUsersFromSpecificDomain does. Every failure, including
        /// Children.Find not finding the user, is logged and returns null, so this method does not
        /// throw.
        /// </summary>
        private static ADUser TryGetADUserFromSpecificDomain(string computerName, string username, string UserName, string password)
        {
            try
            {
                IPAddress ip;
                if (IPAddress.TryParse(computerName, out ip))
                {
                    // we want to lookup for hostname using IP

                    try
                    {
                        computerName = DoDSQueryProgram(computerName, UserName, password);

                        Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain : got hostname '{0}' by IP='{1}'", computerName, ip.ToString());
                    }
                    catch (Exception queryException)
                    {
                        Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain(computerName='{0}') : failed trying to ip address in attempt to get host name: {1}", computerName, queryException);
                    }
                }

                using (DirectoryEntry rootDirEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/rootDSE", computerName)))
                using (DirectoryEntry childDirEntry = rootDirEntry.Children.Find(username, @"user"))
                {
                    // The found child is returned only if its class is user; the ADUser is built
                    // without an account name or mail.
                    if (childDirEntry.SchemaClassName == @"user")
                    {
                        var name = string.Format(@"{0}\{1}", rootDirEntry.Name, childDirEntry.Name);
                        var displayName = childDirEntry.Properties[@"distinguishedName"].Value.ToString();
                        var sid = ConvertSidToStringSid((byte[])childDirEntry.Properties[@"objectSid"].Value);

                        return new ADUser(displayName, name, sid);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, @"ADServices.GetComputerUsersFromSpecificDomain('{0}') : got exception '{1}'", computerName, exc);
                return null;
            }

            // Reached when the found entry's class is not user.
            return null;

        }

    

        /// <summary>
        /// Get users from specific domain with the given credentials
        /// </summary>
        /// <param name="computerName">the computername (the computer must be in the LAN of the server)</param>
        /// <param name="credential"> credential </param>
        /// <returns></returns>
        public static ADUser[] GetComputerUsers(string computerName, NetworkCredential credential)
        {
            // GetComputerUsersFromSpecificDomain catches its own failures, so a failed enumeration
            // normally shows up here as an empty or partial array rather than as an exception.
            ThreadHelper tHelper = new ThreadHelper(new Func<string, ADUser[]>(GetComputerUsersFromSpecificDomain), credential, computerName);
            tHelper.Start();
            tHelper.WaitForThread();
            tHelper.ThrowException();
            return (ADUser[])tHelper.Output;
        }

        /// <summary>
        /// Gets the first value of a property of a search result as string.
        /// </summary>
        /// <param name="entry">The search result.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value, or an empty string.</returns>
        public static string GetDirectoryEntryProperty(SearchResult entry, string propertyName)
        {
            // Returns the first value of the property as text. A missing property, an empty value
            // list or a null first value all give an empty string, so callers get no null from
            // here; entry itself must not be null.
            ResultPropertyValueCollection values = entry.Properties[propertyName];
            object value = null;

            if (values != null && values.Count > 0)
            {
                value = values[0];
            }

            if (value != null)
            {
                return value.ToString();
            }

            return string.Empty;
        }


        /// <summary>
        /// Retrieve NetBIOS domain name from LDAP query.
        /// </summary>
        /// <param name="domainName">name of the domain</param>
        /// <returns>Retrieved NetBIOS domain name.</returns>
        public static string GetNETBIOSDomainNameLDAP(string domainName)
        {
            const string DEFAULTNAMINGCONTEXT = "defaultNamingContext";
            const string CONFIGURATIONNAMINGCONTEXT = "configurationNamingContext";
            const string QUERY_NETBIOS = "(&(objectClass=crossRef)(nCName={0}))";
            const string NTNAME = "cn";
            string NCName = null;
            string netbiosName = null;

            // Finds the NetBIOS name in four steps. It reads defaultNamingContext from the RootDSE
            // of domainName and asks LookupDomainController with that value for a controller
            // address. It then reads configurationNamingContext from that controller and searches
            // that partition for a crossRef entry whose cn is returned. Every exception, including
            // the ones raised deliberately below, is logged at Debug level and turned into null,
            // which callers read as no NetBIOS name.
            try
            {
                using (DirectoryEntry domainEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/RootDSE", domainName)))
                {
                    domainEntry.AuthenticationType = AuthenticationTypes.Secure;

                    // RefreshCache loads only defaultNamingContext, which is read next; a missing
                    // value throws and the method ends in null.
                    domainEntry.RefreshCache(new string[] { DEFAULTNAMINGCONTEXT });

                    NCName = domainEntry.Properties[DEFAULTNAMINGCONTEXT].Value.ToString();
                }

                // The naming context is trimmed of '/' at both ends before it is passed as the
                // domain name; an empty DomainName in the reply is treated as failure.
                var lookupNetBiosDnsNameOnLookup = LookupDomainController(null, NCName.Trim(StringSplits.Slash));

                if (string.IsNullOrEmpty(lookupNetBiosDnsNameOnLookup.DomainName))
                {
                    throw new ADServicesException("Unable to determine domain");
                }

                // Leading backslashes are removed from the controller address so it can serve as
                // the server part of an LDAP path.
                var dcAddress = lookupNetBiosDnsNameOnLookup.DomainControllerAddress.TrimStart(StringSplits.BackSlash);

                if (string.IsNullOrEmpty(domainName))
                {
                    throw new ADServicesException("Could not determine Domain PDCe");
                }

                var ncName = MakeDomainStringAnLdapString(domainName);


                string partitions;
                using (DirectoryEntry domainEntry1 = new DirectoryEntry(string.Format(@"LDAP://{0}/RootDSE", dcAddress)))
                {
                    domainEntry1.AuthenticationType = AuthenticationTypes.Secure;
                    partitions = domainEntry1.Properties[CONFIGURATIONNAMINGCONTEXT].Value.ToString();
                }

                Log.WriteLine(LogLevel.Debug, LogFlowName, "ADServices.GetNETBIOSDomainNameLDAP(domainName='{0}') : called WS for LDAP server directory to determine a magic value for 'netbios' domain name...", domainName);                

                var query = string.Format(@"LDAP://{0}/{1}", dcAddress, partitions);

                System.DirectoryServices.SearchResult directorySearcherResult;
                using (System.DirectoryServices.DirectoryEntry domainEntry = new System.DirectoryServices.DirectoryEntry(query))
                {
                    domainEntry.AuthenticationType = AuthenticationTypes.Secure;

                    var netbiosFilter = string.Format(QUERY_NETBIOS, ncName);

                    // Using basic LDAP query and DirectorySearcher, perform a simple search to determine the NetBIOS domain name.
                    using (DirectorySearcher directorySearcher = new DirectorySearcher(domainEntry, netbiosFilter))
                    {
                        // Only cn is loaded, and FindOne returns at most the first match.
                        directorySearcher.PropertiesToLoad.Add(NTNAME);
                        directorySearcherResult = directorySearcher.FindOne();
                    }
                }

                // No result, or a result without a cn value, is raised as an exception and
                // therefore returns null. A cn that is not a non-empty string also yields null,
                // but without an exception.
                if (directorySearcherResult != null && directorySearcherResult.Properties.Count > 0
                    && directorySearcherResult.Properties[NTNAME] != null
                    && directorySearcherResult.Properties[NTNAME].Count > 0)
                {
                    netbiosName = directorySearcherResult.Properties[NTNAME][0] as string;
                    if (string.IsNullOrEmpty(netbiosName))
                    {
                        netbiosName = null;
                    }
                }
                else
                {
                    throw new ADServicesException("No users found");
                }

                Log.WriteLine(LogLevel.Debug, LogFlowName, "ADServices.GetNETBIOSDomainNameLDAP(domainName='{0}') : succeeded :'{0}' ->'{1}'", domainName, netbiosName);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Debug, LogFlowName, "ADServices.GetNETBIOSDomainNameLDAP(domainName='{0}') : failed with : {1}", domainName, exc);
                return null;
            }

            return netbiosName;
        }



        /// <summary>
        /// Check credential's permission to login to specific domain
        /// </summary>
        /// <param name="domainName">domain name</param>
        /// <param name="credential">login credentials</param>
        /// <returns></returns>
        public static bool CheckPermissions(string domainName, NetworkCredential credential)
        {
            // The RootDSE entry is created on the calling thread, used by CheckPermissionsThread
            // under credential on the worker, and disposed after the worker finishes. A null
            // Output is reported as false, and exceptions from the worker surface through
            // ThrowException.
            using (System.DirectoryServices.DirectoryEntry domain = new System.DirectoryServices.DirectoryEntry(string.Format(@"LDAP://{0}/RootDSE", domainName)))
            {
                var th = new ThreadHelper(new Func<DirectoryEntry, bool>(CheckPermissionsThread), credential, domain);

                th.Start();
                th.WaitForThread();
                th.ThrowException();
                return (th.Output != null) ? (bool)th.Output : false;
            }
        }


        /// <summary>
        /// Thread to check credential's permission to login to specific domain
        /// </summary>
        /// <param name="domain">Domain</param>
        /// <returns></returns>
        public static bool CheckPermissionsThread(DirectoryEntry domain)
        {
            // A null entry is rejected before any logging or binding.
            if (domain == null)
            {
                throw new ArgumentNullException("domain");
            }
            Log.WriteLine(LogFlowName, "ADServices.CheckPermissions() : attempting to AuthenticationTypes.Secure...");

            try
            {
                // Secure authentication is set before the first property read, since the entry
                // binds at that first read.
                domain.AuthenticationType = AuthenticationTypes.Secure;

                PropertyValueCollection namingContext = domain.Properties[@"defaultNamingContext"];

                // Without a defaultNamingContext value the method falls through and returns false
                // instead of throwing.
                if (namingContext != null && namingContext.Value != null)
                {
                    string distinguishedName = namingContext.Value.ToString();

                    string domainName = domain.Properties[@"distinguishedName"].Value.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                    // The label worked out here, from the NetBIOS name, else ldapServiceName, else
                    // the upper-cased distinguishedName, is used only in the log line below and
                    // does not affect the result.
                    string dnsName = GetNETBIOSDomainNameLDAP(distinguishedName);

                    if (dnsName != null)
                    {
                        domainName = dnsName;
                    }
                    else
                    {
                        Log.WriteLine(LogFlowName, "ADServices.CheckPermissions() : netbios name is null");

                        try
                        {
                            if (domain.Properties[@"ldapServiceName"] != null && domain.Properties[@"ldapServiceName"].Value != null)
                            {
                                domainName = domain.Properties[@"ldapServiceName"].Value.ToString();
                            }

                            Log.WriteLine(LogFlowName, "ADServices.CheckPermissions() : net bois name is {0}", domainName);
                        }
                        catch (Exception exc)
                        {
                            Log.WriteLine(LogLevel.Debug, LogFlowName, "Cannot get property from RootDSE on: {0}, {1}", domain.Path, exc);
                        }
                    }

                    // The check itself is a paged subtree search for every user object, 1000 per
                    // page. If the search runs without throwing the method returns true; any
                    // exception in this method is logged and rethrown.
                    using (DirectorySearcher search = new DirectorySearcher(domain, @"(objectClass=user)", new string[] { @"distinguishedName" }, SearchScope.Subtree))
                    {
                        search.PageSize = 1000;
                        using (SearchResultCollection sc = search.FindAll())
                        {
                            Log.WriteLine(LogLevel.Debug, LogFlowName, "{0} users found for Domain {1}", sc.Count, domainName);
                        }
                    }
                    return true;
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, "ADServices.CheckPermissions() : Enumerating computer {0} failed with: {1}", domain.Path, exc);
                Log.WriteLine(ADServicesLogFlowName, "ADServices.CheckPermissions() : Unable to retrieve RootDSE / defaultNamingContext");
                throw;
            }

            return false;
        }

        /// <summary>
        /// Lookup for users and groups of the domain with the given name
        /// </summary>
        /// <param name="domainName">the domain name</param>
        /// <returns></returns>
        private static IADSecurityEntity[] GetSpecificDomainLocalUsers(string domainName)
        {
            // The RootDSE entry is built from the domain name and disposed after enumeration;
            // results come from the cache when a non-empty one exists.
            using (DirectoryEntry domainEntry = new DirectoryEntry(string.Format(@"LDAP://{0}/RootDSE", domainName)))
            {
                return GetSpecificDomainLocalUsers(domainEntry);
            }
        }

        /// <summary>
        /// Lookup for users and groups of specific domain, using the cache
        /// </summary>
        /// <param name="domainEntry">the domain entry</param>
        /// <returns></returns>
        private static IADSecurityEntity[] GetSpecificDomainLocalUsers(DirectoryEntry domainEntry)
        {
            // Passes useCache true, so cached records are returned when present and a fresh
            // enumeration is written back to the cache.
            return GetSpecificDomainLocalUsers(domainEntry, true);
        }

        /// <summary>
        /// Replaces each character that has a meaning in an LDAP filter value with a backslash and
        /// its two hex digits: "a*b(c)" becomes "a\2ab\28c\29". Null or empty input is returned as
        /// is, and all other characters, including non-ASCII ones, are copied unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Searches a domain entry for one account by sAMAccountName and builds an ADUser labelled
        /// with the domain's NetBIOS name, else its ldapServiceName, else its upper-cased
        /// distinguishedName. No match returns null; a disabled account, a missing required
        /// property or any directory error is logged and rethrown.
        /// </summary>
        private static ADUser TryGetADUserFromDomain(DirectoryEntry domainEntry, string userName)
        {
            try
            {
                domainEntry.AuthenticationType = AuthenticationTypes.Secure;

                string defaultNamingContext = domainEntry.Properties[@"defaultNamingContext"].Value.ToString();
                string domainName = domainEntry.Properties[@"distinguishedName"].Value.ToString().ToUpper();

                string netbiosName = GetNETBIOSDomainNameLDAP(defaultNamingContext);

                if (netbiosName != null)
                {
                    domainName = netbiosName;
                }
                else
                {
                    try
                    {
                        if (domainEntry.Properties[@"ldapServiceName"] != null && domainEntry.Properties[@"ldapServiceName"].Value != null)
                        {
                            domainName = domainEntry.Properties[@"ldapServiceName"].Value.ToString();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(LogLevel.Debug, LogFlowName, "Cannot get property from RootDSE on: {0}, {1}", domainEntry.Path, exc);
                    }
                }

                Log.WriteLine(LogLevel.Debug, LogFlowName, @"GetSpecificDomainLocalUsers for domain {0}", domainName);

                SearchResult directorySearchResult;
                // The account name is escaped before it goes into the filter, so a character such
                // as '*' matches literally instead of acting as a wildcard. Only the listed
                // properties are loaded, and FindOne takes the first match.
                using (var directorySearcher = new DirectorySearcher(domainEntry,
                                       @"(sAMAccountName=" + EscapeLdapFilterValue(userName) + @")",
                                        new[] { @"distinguishedName", @"sAMAccountName", @"name", @"mail", @"objectSid", @"userAccountControl" }))
                {
                    directorySearchResult = directorySearcher.FindOne();
                }

                if (directorySearchResult == null)
                {
                    return null;
                }

                var dispName = GetDirectoryEntryProperty(directorySearchResult, @"distinguishedName");
                var name = GetDirectoryEntryProperty(directorySearchResult, @"sAMAccountName");
                var mail = GetDirectoryEntryProperty(directorySearchResult, @"mail");
                var userAccountControl = GetDirectoryEntryProperty(directorySearchResult, @"userAccountControl");

                // disabled starts as true, so a missing or unparsable userAccountControl also
                // counts as disabled. A value of 512 (0x200) passes; 514 (0x202) has the
                // ACCOUNTDISABLE bit 0x2 set and throws; an empty string throws too.
                bool disabled = true;
                long uac;
                if (long.TryParse(userAccountControl, out uac))
                {
                    disabled = (uac & ACCOUNTDISABLE) == ACCOUNTDISABLE;
                }

                if (disabled)
                {
                    throw new Exception(@"User " + name + @" is Disabled");
                }

                // The first objectSid value is read by index, which throws if the result has no
                // objectSid; that exception is logged and rethrown like the others.
                var objectSidObj = directorySearchResult.Properties[@"objectSid"][0];
                var objectSidStr = objectSidObj == null ? string.Empty : ConvertSidToStringSid((byte[])objectSidObj);

                var directoryAndUser = string.Format(@"{0}\{1}", domainName, name);

                // This ADUser constructor takes the mail address as its fourth argument, after the
                // SID.
                return new ADUser(dispName, directoryAndUser, objectSidStr, mail);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, "ADServices.TryGetADUserFromDomain(dn='{0}') : Querying for root directory entry failed for reason: {1}", domainEntry.Path, exc);
                Log.WriteLine(ADServicesLogFlowName, "ADServices.TryGetADUserFromDomain : throwing ");
                throw;
            }
        }

        /// <summary>
        /// Collects the groups and SID-bearing objects of a domain. It first works out the domain
        /// label: the NetBIOS name, else ldapServiceName, else the upper-cased distinguishedName.
        /// With useCache it returns cached records under that label when the cache is non-empty.
        /// Otherwise it searches the directory and, with useCache, writes the fresh list back.
        /// Per-record failures are logged and skipped; failures before or around the searches are
        /// logged and rethrown.
        /// </summary>
        private static IADSecurityEntity[] GetSpecificDomainLocalUsers(DirectoryEntry domainEntry, bool useCache)
        {
            List<IADSecurityEntity> allRecords = new List<IADSecurityEntity>(0);

            try
            {
                domainEntry.AuthenticationType = AuthenticationTypes.Secure;

                // Both defaultNamingContext and distinguishedName must be present on the entry; a
                // missing one throws, and the method rethrows after logging.
                string defaultNamingContext = domainEntry.Properties[@"defaultNamingContext"].Value.ToString();

                string rootSearchForEachGroupLookup = domainEntry.Properties[@"distinguishedName"].Value.ToString().ToUpper();

                string dns = GetNETBIOSDomainNameLDAP(defaultNamingContext);

                if (dns != null)
                {
                    rootSearchForEachGroupLookup = dns;
                }
                else
                {
                    try
                    {
                        if (domainEntry.Properties[@"ldapServiceName"] != null && domainEntry.Properties[@"ldapServiceName"].Value != null)
                        {
                            rootSearchForEachGroupLookup = domainEntry.Properties[@"ldapServiceName"].Value.ToString();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(LogLevel.Debug, LogFlowName, "Cannot get property from RootDSE on: {0}, {1}", domainEntry.Path, exc);
                    }
                }

                if (useCache)
                {
                    // The cache is looked up under the same domain label that WriteToCache further
                    // down stores under: the NetBIOS name, else ldapServiceName, else the
                    // upper-cased distinguishedName.
                    allRecords = GetFromCache(rootSearchForEachGroupLookup);

                    // An empty cached list counts as a miss, so a domain whose last enumeration
                    // found nothing is searched again. A null from GetFromCache, which signals a
                    // read failure, is replaced by an empty list so the search below can add to
                    // it.
                    if (allRecords != null && allRecords.Count > 0)
                    {
                        return allRecords.ToArray();
                    }

                    if (allRecords == null)
                    {
                        allRecords = new List<IADSecurityEntity>(0);
                    }
                }

                Log.WriteLine(LogLevel.Debug, LogFlowName, @"GetSpecificDomainLocalUsers for domain {0}", rootSearchForEachGroupLookup);

                // For every object matched as a user anywhere below the entry, two one-level
                // searches run beneath that object: one for groups and one for any object with an
                // objectSid. Each search is paged at 1000 entries per page.
                using (DirectorySearcher search = new DirectorySearcher(domainEntry, @"(objectClass=user)", new string[] { @"distinguishedName" }, SearchScope.Subtree))
                {
                    search.PageSize = 1000;

                    using (SearchResultCollection usersSearchResults = search.FindAll())
                    {
                        foreach (SearchResult usersDesc in usersSearchResults)
                        {
                            using (DirectoryEntry usersSearchDomain = usersDesc.GetDirectoryEntry())
                            {
                                using (DirectorySearcher groupSearch = new DirectorySearcher(usersSearchDomain, @"(objectClass=Group)", new string[] { @"distinguishedName", @"sAMAccountName", @"name", @"mail", @"objectSid", @"groupType", @"userAccountControl" }, SearchScope.OneLevel))
                                {
                                    groupSearch.PageSize = 1000;
                                    using (SearchResultCollection groupsSearchResults = groupSearch.FindAll())
                                    {
                                        Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : {0} records found in context {1}", groupsSearchResults.Count, usersDesc.Path);
                                        foreach (SearchResult groupsSearchDesc in groupsSearchResults)
                                        {
                                            string dname = string.Empty;
                                            string uid = string.Empty;
                                            string groupType = string.Empty;

                                            try
                                            {
                                                dname = GetDirectoryEntryProperty(groupsSearchDesc, @"distinguishedName");
                                                uid = GetDirectoryEntryProperty(groupsSearchDesc, @"sAMAccountName");
                                                var accountName = GetDirectoryEntryProperty(groupsSearchDesc, @"name");
                                                var mail = GetDirectoryEntryProperty(groupsSearchDesc, @"mail");
                                                groupType = GetDirectoryEntryProperty(groupsSearchDesc, @"groupType");

                                                long groupTypeValue;
                                                // A groupType that is not a whole number skips the
                                                // record with a Debug log; this includes the empty
                                                // string returned when the attribute is missing.
                                                if (!long.TryParse(groupType, out groupTypeValue))
                                                {
                                                    Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : skipping '{0}' '{1}' '{2}', group type is '{3}'", usersDesc.Path, dname, uid, groupType);
                                                    continue;
                                                }

                                                // Only groups with bit 0x80000000 set in groupType
                                                // are kept. The test is done on long, so a negative
                                                // 32-bit value still matches: -2147483646 is
                                                // 0xFFFFFFFF80000002, and masking leaves 0x80000000,
                                                // so the group is kept; groupType 2 masks to 0 and
                                                // the group is dropped.
                                                if ((groupTypeValue & USER_ACCOUNT_ENABLED) == USER_ACCOUNT_ENABLED)
                                                {
                                                    // Exceptions from a single record, such as a missing
                                                    // objectSid, are caught per record, so one bad entry
                                                    // does not stop the enumeration.
                                                    var objectSidObj = groupsSearchDesc.Properties[@"objectSid"][0];
                                                    var objectSidStr = objectSidObj == null ? string.Empty : ConvertSidToStringSid((byte[])objectSidObj);

                                                    // Groups are named label\sAMAccountName, using the
                                                    // same label that serves as the cache key.
                                                    var name = string.Format(@"{0}\{1}", rootSearchForEachGroupLookup, uid);

                                                    var group = new ADGroup(dname, name, accountName, objectSidStr, mail);

                                                    if (allRecords == null)
                                                    {
                                                        allRecords = new List<IADSecurityEntity>();
                                                    }

                                                    // No duplicate check is made, so an object returned
                                                    // beneath more than one matched user is added once
                                                    // for each.
                                                    allRecords.Add(group);
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : enumerating recursive on '{0}' '{1}' '{2}' '{3}' failed with : {4}", usersDesc.Path, dname, uid, groupType, exc);
                                            }
                                        }
                                    }
                                }

                                // Second pass under the same object: every entry with a SID is
                                // stored as an ADUser, whatever its class.
                                using (DirectorySearcher specialGroupsSearch = new DirectorySearcher(usersSearchDomain, @"(objectSid=*)", new string[] { @"distinguishedName", @"sAMAccountName", @"name", @"mail", @"objectSid", @"userAccountControl" }, SearchScope.OneLevel))
                                {
                                    specialGroupsSearch.PageSize = 1000;
                                    using (SearchResultCollection specialSearchResults = specialGroupsSearch.FindAll())
                                    {
                                        Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : {0} special type records found in context {1}", specialSearchResults.Count, usersDesc.Path);
                                        foreach (SearchResult groupsSearchDesc in specialSearchResults)
                                        {
                                            string dname = string.Empty;
                                            string uid = string.Empty;
                                            try
                                            {
                                                dname = GetDirectoryEntryProperty(groupsSearchDesc, @"distinguishedName");
                                                uid = GetDirectoryEntryProperty(groupsSearchDesc, @"sAMAccountName");
                                                var mail = GetDirectoryEntryProperty(groupsSearchDesc, @"mail");
                                                var userAccountControl = GetDirectoryEntryProperty(groupsSearchDesc, @"userAccountControl");

                                                bool disabled = true;
                                                long uac;
                                                if (long.TryParse(userAccountControl, out uac))
                                                {
                                                    disabled = (uac & ACCOUNTDISABLE) == ACCOUNTDISABLE;
                                                }

                                                // Disabled entries are dropped only when
                                                // Options.OptionDisregardDisabledUsers is set.
                                                // Because disabled defaults to true, entries with no
                                                // parsable userAccountControl are also dropped under
                                                // that option.
                                                if (disabled && Options.OptionDisregardDisabledUsers)
                                                {
                                                    continue;
                                                }

                                                var objectSidObj = groupsSearchDesc.Properties[@"objectSid"][0];
                                                var objectSidStr = objectSidObj == null ? string.Empty : ConvertSidToStringSid((byte[])objectSidObj);

                                                string name = string.Format(@"{0}\{1}", rootSearchForEachGroupLookup, uid);

                                                ADUser adUser = new ADUser(dname, name, objectSidStr, mail);

                                                allRecords.Add(adUser);
                                            }
                                            catch (Exception exc)
                                            {
                                                Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : enumerating name '{0}' '{1}' '{2}' failed with : {3} ", usersDesc.Path, dname, uid, exc);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                Log.WriteLine(LogLevel.Debug, ADServicesDomainUsersLogFlowName, @"GetSpecificDomainLocalUsers : {0} records found in domain {1}", allRecords.Count, rootSearchForEachGroupLookup);

                if (useCache)
                {
                    // The list is written even when it is empty, replacing any earlier file for
                    // the same label.
                    WriteToCache(rootSearchForEachGroupLookup, allRecords);
                }

                if (allRecords == null)
                {
                    throw new NullReferenceException(@"allRecords are null, should not be");
                }

                return allRecords.ToArray();
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, "ADServices.TryGetADUserFromDomain(dn='{0}') : Querying for root directory entry failed for reason: {1}", domainEntry.Path, exc);
                Log.WriteLine(ADServicesLogFlowName, "ADServices.TryGetADUserFromDomain : throwing ");
                throw;
            }

        }

        /// <summary>
        /// Marks the domains that already have a cache.
        /// </summary>
        /// <param name="trustedDomains">The trusted domains with their trust types.</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetCacheDomainList(Dictionary<string, string> trustedDomains)
        {
            // Copies each trusted domain and its trust type into a new dictionary and appends "
            // (cached)" to the key when a cache file exists for it. The file is looked up under
            // the name as given first. The NetBIOS name, which needs a directory query, is fetched
            // only when that file is missing. A key corp with a file ADUserscorp becomes "corp
            // (cached)".
            Dictionary<string, string> cacheDomainList = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> trustedDomain in trustedDomains)
            {
                string domainName = trustedDomain.Key;

                if (File.Exists(Path.Combine(Utils.GetADCachePath(), @"ADUsers" + domainName)))
                {
                    cacheDomainList.Add(trustedDomain.Key + @" (cached)", trustedDomain.Value);
                    continue;
                }

                // A null NetBIOS name, which GetNETBIOSDomainNameLDAP returns on any failure,
                // leaves the key unmarked.
                string netbiosName = GetNETBIOSDomainNameLDAP(domainName);

                if (netbiosName == null)
                {
                    cacheDomainList.Add(trustedDomain.Key, trustedDomain.Value);
                    continue;
                }

                if (File.Exists(Path.Combine(Utils.GetADCachePath(), @"ADUsers" + netbiosName)))
                {
                    cacheDomainList.Add(trustedDomain.Key + @" (cached)", trustedDomain.Value);
                }
                else
                {
                    cacheDomainList.Add(trustedDomain.Key, trustedDomain.Value);
                }
            }

            return cacheDomainList;
        }

        /// <summary>
        /// Removes the cache of the domain.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        public static void RemoveDomainCache(string domainName)
        {
            // Deletes the cache file of a domain. The NetBIOS name is preferred, and the input is
            // used when none is found. The name is cut at its first period and upper-cased, so
            // corp.local with no NetBIOS name maps to the file ADUsersCORP. A missing file is
            // ignored, and a failed delete is swallowed.
            string cacheDomainName = GetNETBIOSDomainNameLDAP(domainName);

            if (cacheDomainName == null)
            {
                cacheDomainName = domainName;
            }

            string shortName;
            if (cacheDomainName.IndexOf('.') != -1)
            {
                shortName = cacheDomainName.Substring(0, cacheDomainName.IndexOf('.'));
            }
            else
            {
                shortName = cacheDomainName;
            }

            string file = Path.Combine(Utils.GetADCachePath(), @"ADUsers" + shortName.ToUpper());

            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the cached users and groups of the domain.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <returns>The cached entities, an empty list if there is no cache, null on failure.</returns>
        public static List<IADSecurityEntity> GetFromCache(string domainName)
        {
            // Has three outcomes: an empty list when no cache file exists, the entities read on
            // success, and null when reading or parsing fails. The layout is the one WriteToCache
            // produces: an ADSecurityEntities root, one Entity element per record with its type in
            // the first attribute, and one child element per writable property.
            List<IADSecurityEntity> cachedEntities = new List<IADSecurityEntity>();
            string file = Path.Combine(Utils.GetADCachePath(), @"ADUsers" + domainName);

            if (!File.Exists(file))
            {
                return cachedEntities;
            }

            using (XmlTextReader reader = new XmlTextReader(file))
            {
                // With no resolver, references in the file to external resources are not fetched.
                reader.XmlResolver = null;
                try
                {
                    PropertyDescriptorCollection properties = new PropertyDescriptorCollection(EmptyArray<PropertyDescriptor>.Instance);
                    IADSecurityEntity entity = null;
                    Type entityType = null;

                    // Skips everything before the root element; the next Read steps past the
                    // root's start tag to its first child.
                    while (!reader.EOF && reader.Name != @"ADSecurityEntities")
                    {
                        reader.Read();
                    }
                    reader.Read();

                    while (!reader.EOF)
                    {
                        if (reader.IsStartElement() && reader.Name == @"Entity")
                        {
                            // Reads the first attribute by position; WriteToCache writes Type as
                            // the only attribute of Entity.
                            string typeName = reader.GetAttribute(0);

                            if (entityType == null || entityType.FullName != typeName)
                            {
                                // Keeps the first two comma-separated parts of the
                                // assembly-qualified name, the type name and the assembly name, so
                                // "N.ADUser, Asm, Version=..., Culture=..., PublicKeyToken=..."
                                // becomes "N.ADUser, Asm", dropping the version, culture and key
                                // token parts.
                                string[] typeNameParts = typeName.Split(StringSplits.Comma);
                                string shortTypeName;

                                if (typeNameParts.Length > 1)
                                {
                                    shortTypeName = typeNameParts[0] + "," + typeNameParts[1];
                                }
                                else if (typeNameParts.Length == 1)
                                {
                                    shortTypeName = typeNameParts[0];
                                }
                                else
                                {
                                    shortTypeName = typeName;
                                }

                                // If the type cannot be found, GetType returns null and reading
                                // its properties throws, so the whole read ends in null.
                                entityType = Type.GetType(shortTypeName);
                                properties = TypeDescriptor.GetProperties(entityType);
                            }

                            entity = Activator.CreateInstance(entityType) as IADSecurityEntity;
                            reader.Read();
                        }

                        // The end tag of Entity adds the finished entity and clears the variable,
                        // so a property element found outside an entity has no target.
                        if (!reader.IsStartElement() && reader.Name == @"Entity")
                        {
                            if (entity != null)
                            {
                                cachedEntities.Add(entity);
                                entity = null;
                            }
                            reader.Read();
                            continue;
                        }

                        if (reader.IsStartElement())
                        {
                            string propertyName = reader.Name;
                            // ReadInnerXml moves the reader past the property element, which is
                            // why this branch continues without another Read.
                            string value = reader.ReadInnerXml();
                            PropertyDescriptor property = properties[propertyName];

                            // Properties the type does not have, or that are read-only, are
                            // skipped after their content has been consumed.
                            if (property == null || property.IsReadOnly)
                            {
                                continue;
                            }

                            // An empty value for an int property becomes 0, matching the empty
                            // element WriteToCache writes for a null value; other values are
                            // decoded and then converted to the property type.
                            if (property.PropertyType == typeof(int) && string.IsNullOrEmpty(value))
                            {
                                value = "0";
                            }
                            else
                            {
                                value = XmlUtils.GetXmlDecodedString(value);
                            }

                            property.SetValue(entity, Utils.Convert(value, property.PropertyType));
                            continue;
                        }

                        reader.Read();
                    }

                    return cachedEntities;
                }
                catch (Exception exc)
                {
                    // Any failure is logged and the method falls through to return null, which
                    // GetSpecificDomainLocalUsers replaces with an empty list before searching the
                    // directory.
                    Log.WriteLine(LogFlowName, "GetFromCache : reading cache for domain '{0}' failed: {1}", domainName, exc);
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the users and groups of the domain to the cache.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="usersAndGroups">The users and groups.</param>
        public static void WriteToCache(string domainName, IEnumerable<IADSecurityEntity> usersAndGroups)
        {
            // Replaces the cache file of a domain with a fresh XML document of the given entities.
            // The file is named ADUsers followed by domainName in the cache folder, the same name
            // GetFromCache reads.
            Log.WriteLine(LogFlowName, "WriteToCache : writing cache for domain '{0}'...", domainName);
            string file = Path.Combine(Utils.GetADCachePath(), @"ADUsers" + domainName);

            // An existing file is deleted first. If deletion fails, a garbage collection is forced
            // and the delete retried once; if that fails too, the method returns without writing
            // and the old file stays in place.
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    Log.WriteLine(LogFlowName, "WriteToCache : old cache of '{0}' removed: '{1}'", domainName, file);
                }
                catch
                {
                    GC.Collect();
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        GC.Collect();
                        return;
                    }
                }
            }

            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                IndentChars = "\t"
            };

            using (XmlWriter writer = XmlWriter.Create(file, settings))
            {
                try
                {
                    writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                    writer.WriteStartElement(@"ADSecurityEntities");
                    writer.WriteAttributeString(@"Domain", domainName);

                    foreach (IADSecurityEntity entity in usersAndGroups)
                    {
                        Type entityType = entity.GetType();
                        writer.WriteStartElement(@"Entity");
                        // The assembly-qualified type name is the first and only attribute;
                        // GetFromCache reads it by position and trims it to type and assembly.
                        writer.WriteAttributeString(@"Type", entityType.AssemblyQualifiedName);

                        foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(entityType))
                        {
                            // Read-only properties are left out, since GetFromCache skips them on
                            // the way back in.
                            if (property.IsReadOnly)
                            {
                                continue;
                            }

                            writer.WriteStartElement(property.Name);
                            object value = property.GetValue(entity);
                            // A null value produces an empty element; other values are written
                            // through ToString and XML-encoded.
                            if (value != null)
                            {
                                writer.WriteString(XmlUtils.GetXmlEncodedString(value.ToString()));
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.Flush();
                    Log.WriteLine(LogFlowName, "WriteToCache : cache for domain '{0}' written", domainName);
                }
                catch (Exception exc)
                {
                    // Write errors are logged and swallowed, so callers receive no exception from
                    // a failed write.
                    Log.WriteLine(LogFlowName, "WriteToCache : writing cache for domain '{0}' failed: {1}", domainName, exc);
                }
            }
        }

        /// <summary>
        /// Determines whether [is cache exists] [the specified domain name].
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <returns>
        ///   <c>true</c> if [is cache exists] [the specified domain name]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean IsCacheExists(string domainName)
        {
            // Checks the cache folder and, separately, the executable's folder; a file in either
            // makes this true, while GetFromCache and WriteToCache use only the cache folder.
            string file = Path.Combine(Utils.GetADCachePath(), @"ADUsers" + domainName);
            string exeFile = Path.Combine(Utils.GetExeFilePath(), @"ADUsers" + domainName);
            return File.Exists(file) || File.Exists(exeFile);
        }

        public static string[] GetCachedDomainsList(string[] domainList)
        {
            int counter;
            string currentDomain;
            var cachedDomainList = new List<string>();
            // A null list returns null; otherwise the domains that have a cache are returned in
            // input order, and duplicates in the input stay duplicated.
            if(domainList == null)
            {
                return null;
            }

            for (counter = 0; counter < domainList.Length; counter++)
            {
                currentDomain = domainList[counter];
                if (IsCacheExists(currentDomain))
                {
                    cachedDomainList.Add(currentDomain);
                }
            }
            return cachedDomainList.ToArray();
        }

        /// <summary>
        /// Returns the name that Domain.GetDomain reports for inDomainName, impersonating username
        /// and password in that domain only when both are non-empty. Any failure, including a
        /// failed impersonation, yields an empty string instead of an exception.
        /// </summary>
        public static string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            try
            {
                using (UserImpersonation impersonation = new UserImpersonation())
                {
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        impersonation.ImpersonateUser(inDomainName, username, password);
                    }
                    return Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, inDomainName)).Name;
                }

            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns directory entries for the requested domains that appear in the trust map of
        /// sourceDomain, skipping the source domain itself. The entries are not disposed here, so
        /// the caller owns them. Domains that cannot be opened are logged and reported through
        /// errorReportList, which must not be null; failures recorded by GetDomainListWithTrustType
        /// go to a local dictionary that is not returned.
        /// </summary>
        public static List<DirectoryEntry> GetDomainsWithOutboundTrust(Domain sourceDomain, string[] domainNames, ref List<string> errorReportList)
        {
            List<DirectoryEntry> list = new List<DirectoryEntry>();
            Dictionary<string, string> failedDomainList = new Dictionary<string, string>();
            Dictionary<string, string> trustedDomains = GetDomainListWithTrustType(sourceDomain, failedDomainList);

            for (int i = 0; i < domainNames.Length; i++)
            {
                string domainName = domainNames[i];
                // The source domain is skipped with a case-insensitive comparison, but the map
                // lookup below uses the dictionary's default case-sensitive key comparison, so a
                // requested name must match the trust target's case.
                if (domainName.Equals(sourceDomain.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!trustedDomains.ContainsKey(domainName))
                {
                    continue;
                }

                // The NetBIOS name is preferred for the domain context; the requested name is used
                // when none is found.
                string netbiosDomainName = GetNETBIOSDomainNameLDAP(domainName);
                DirectoryContext domainContext = new DirectoryContext(DirectoryContextType.Domain, netbiosDomainName ?? domainName);
                try
                {
                    DirectoryEntry entry = Domain.GetDomain(domainContext).GetDirectoryEntry();
                    if (!list.Contains(entry))
                    {
                        list.Add(entry);
                    }
                }
                catch (Exception exc)
                {
                    string mess = string.Format("Skipping '{0}' under '{1}' context due to trust isn't established", domainName, sourceDomain.Name);
                    Log.WriteLine(LogFlowName, mess, exc);
                    errorReportList.Add(mess + ". Logged.");
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a map from domain name to a trust description, starting with the source domain
        /// itself. It reads the trusts of the source forest and, for each, the forest and domain
        /// trusts of the target. It then reads the source domain's own trusts and, for non-external
        /// ones, the forest and domain trusts of each target. The first stage to add a name decides
        /// its value. Failures are recorded in failedDomainList under the domain concerned, a later
        /// failure replacing an earlier one, and the walk continues with the next stage.
        /// </summary>
        public static Dictionary<string, string> GetDomainListWithTrustType(Domain sourceDomain, Dictionary<string, string> failedDomainList)
        {
            Dictionary<string, string> domainDictionaryList = new Dictionary<string, string>()
            {
                {
                    sourceDomain.Name, "Source Domain"
                }
            };

            try
            {
                try
                {
                    foreach (TrustRelationshipInformation forestTrusts in sourceDomain.Forest.GetAllTrustRelationships())
                    {
                        if (domainDictionaryList.ContainsKey(forestTrusts.TargetName))
                        {
                            continue;
                        }

                        // Only outbound or bidirectional forest trusts are added, with the trust
                        // type as the value, but the target is opened and expanded below whatever
                        // the direction.
                        if (forestTrusts.TrustDirection == TrustDirection.Outbound || forestTrusts.TrustDirection == TrustDirection.Bidirectional)
                        {
                            domainDictionaryList.Add(forestTrusts.TargetName, forestTrusts.TrustType.ToString());

                            Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", forestTrusts.TargetName, forestTrusts.TrustType.ToString(), forestTrusts.SourceName);
                        }

                        DirectoryContext targetDomainContext = new DirectoryContext(DirectoryContextType.Domain, forestTrusts.TargetName);
                        try
                        {
                            Domain targetDomain = Domain.GetDomain(targetDomainContext);

                            try
                            {
                                // Trusts of the target's forest are added without any direction or
                                // type filter, valued as type/source, for example Forest/a.local.
                                foreach (TrustRelationshipInformation trusts in targetDomain.Forest.GetAllTrustRelationships())
                                {
                                    if (!domainDictionaryList.ContainsKey(trusts.TargetName))
                                    {
                                        domainDictionaryList.Add(trusts.TargetName, trusts.TrustType + "/" + trusts.SourceName);
                                        Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", trusts.TargetName, trusts.TrustType, trusts.SourceName);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                failedDomainList[targetDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, targetDomain.Name);
                                Log.WriteLine(LogFlowName, @"GetAllTrustRelationships for Targeted domain '{0}' failed: {1}", targetDomain.Name, exc);
                            }

                            // attempt to get the trusts of the target domain itself
                            try
                            {
                                // The target domain's own trusts are added only when they are not
                                // external and point outbound or both ways.
                                foreach (TrustRelationshipInformation rootDomainTrusts in targetDomain.GetAllTrustRelationships())
                                {
                                    if (rootDomainTrusts.TrustType == TrustType.External)
                                    {
                                        continue;
                                    }

                                    if ((rootDomainTrusts.TrustDirection != TrustDirection.Outbound) && (rootDomainTrusts.TrustDirection != TrustDirection.Bidirectional))
                                    {
                                        continue;
                                    }

                                    if (domainDictionaryList.ContainsKey(rootDomainTrusts.TargetName))
                                    {
                                        continue;
                                    }

                                    domainDictionaryList.Add(rootDomainTrusts.TargetName, rootDomainTrusts.TrustType + "/" + rootDomainTrusts.SourceName);
                                    
                                    Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", rootDomainTrusts.TargetName, rootDomainTrusts.TrustType, rootDomainTrusts.SourceName);
                                }
                            }
                            catch (Exception exc)
                            {
                                failedDomainList[targetDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, targetDomain.Name);
                                Log.WriteLine(LogFlowName, @"GetAllTrustRelationships for Targeted domain '{0}' failed: {1}", targetDomain.Name, exc);
                            }
                        }
                        catch (Exception exc)
                        {
                            failedDomainList[forestTrusts.TargetName] = GetContextSyncFailedMessage(sourceDomain.Name, forestTrusts.TargetName);
                            Log.WriteLine(LogFlowName, @"Targeted domain: '{0}', source forest '{1}' error: '{2}'", forestTrusts.TargetName, sourceDomain.Name, exc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    failedDomainList[sourceDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, sourceDomain.Name);
                    Log.WriteLine(LogFlowName, @"source domain '{0}' forest search failed for Api call '{1}'", sourceDomain.Name, exc);
                }

                // now, here we going to look to source domain for any services type records
                try
                {
                    // Second stage, on the source domain's own trusts: names already present keep
                    // their value, outbound or bidirectional ones are added with the trust type,
                    // and each non-external target is then expanded like the forest targets above.
                    foreach (TrustRelationshipInformation sourceDomainTrusts in sourceDomain.GetAllTrustRelationships())
                    {
                        Log.WriteLine(LogFlowName, @"Domain trust found: '{0}', trust type is '{1}' with source name '{2}'", sourceDomainTrusts.TargetName, sourceDomainTrusts.TrustType, sourceDomainTrusts.SourceName);

                        if (domainDictionaryList.ContainsKey(sourceDomainTrusts.TargetName))
                        {
                            continue;
                        }

                        if (sourceDomainTrusts.TrustDirection == TrustDirection.Outbound || sourceDomainTrusts.TrustDirection == TrustDirection.Bidirectional)
                        { 
                            domainDictionaryList.Add(sourceDomainTrusts.TargetName, sourceDomainTrusts.TrustType.ToString());

                            Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", sourceDomainTrusts.TargetName, sourceDomainTrusts.TrustType, sourceDomainTrusts.SourceName);
                        }

                        DirectoryContext targetDomainContext = new DirectoryContext(DirectoryContextType.Domain, sourceDomainTrusts.TargetName);

                        try
                        {
                            // External trusts are not expanded; continue here moves on to the next
                            // trust of the source domain, after the trust itself may already have
                            // been added above.
                            if (sourceDomainTrusts.TrustType == TrustType.External)
                            {
                                continue;
                            }

                            Domain currentDomain = Domain.GetDomain(targetDomainContext);

                            try
                            {
                                foreach (TrustRelationshipInformation forestTrusts in currentDomain.Forest.GetAllTrustRelationships())
                                {
                                    if (!domainDictionaryList.ContainsKey(forestTrusts.TargetName))
                                    {
                                        domainDictionaryList.Add(forestTrusts.TargetName, forestTrusts.TrustType + "/" + forestTrusts.SourceName);
                                        Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", forestTrusts.TargetName, forestTrusts.TrustType, forestTrusts.SourceName);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                failedDomainList[currentDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, currentDomain.Name);
                                Log.WriteLine(LogFlowName, @"GetAllTrustRelationships for Targeted domain '{0}' failed: {1}", currentDomain.Name, exc);
                            }

                            try
                            {
                                foreach (TrustRelationshipInformation childDomainTrusts in currentDomain.GetAllTrustRelationships())
                                {
                                    if (childDomainTrusts.TrustType == TrustType.External)
                                    {
                                        continue;
                                    }

                                    if ((childDomainTrusts.TrustDirection != TrustDirection.Outbound) && (childDomainTrusts.TrustDirection != TrustDirection.Bidirectional))
                                    {
                                        continue;
                                    }

                                    if (!domainDictionaryList.ContainsKey(childDomainTrusts.TargetName))
                                    {
                                        // Entries from the target domain's own trusts in this
                                        // stage use an arrow, type->source, where the other
                                        // expansions use a slash.
                                        domainDictionaryList.Add(childDomainTrusts.TargetName, childDomainTrusts.TrustType + "->" + childDomainTrusts.SourceName);
                                        Log.WriteLine(LogFlowName, @"Trusted domain found: '{0}', trust type is '{1}' with source name '{2}'", childDomainTrusts.TargetName, childDomainTrusts.TrustType, childDomainTrusts.SourceName);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                failedDomainList[currentDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, currentDomain.Name);
                                Log.WriteLine(LogFlowName, @"GetAllTrustRelationships for Targeted domain '{0}' failed: {1}", currentDomain.Name, exc);
                            }
                        }
                        catch (Exception exc)
                        {
                            failedDomainList[sourceDomainTrusts.TargetName] = GetContextSyncFailedMessage(sourceDomain.Name, sourceDomainTrusts.TargetName);
                            Log.WriteLine(LogFlowName, @"Targeted domain: '{0}', source forest '{1}' error: '{2}'", sourceDomainTrusts.TargetName, sourceDomain.Name, exc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    failedDomainList[sourceDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, sourceDomain.Name);
                    Log.WriteLine(LogFlowName, @"source domain '{0}' local search failed for Api call '{1}'", sourceDomain.Name, exc);
                }
            }
            catch (Exception exc)
            {
                failedDomainList[sourceDomain.Name] = GetContextSyncFailedMessage(sourceDomain.Name, sourceDomain.Name);
                Log.WriteLine(LogFlowName, @"Name resoluton function failed for Forest '{0}' with error: {1}", sourceDomain.Name, exc);
            }

            return domainDictionaryList;
        }

         
        /// <summary>
        /// Lists the direct trusts of sourceDomain that point outbound or both ways, without
        /// expanding forests; a failure is logged, and the names gathered so far are returned.
        /// </summary>
        public static List<string> GetDomainsNamesWithOutboundTrust(Domain sourceDomain)
        {
            List<string> list = new List<string>();
            try
            {
                foreach (TrustRelationshipInformation forestTrusts in sourceDomain.GetAllTrustRelationships())
                {
                    if (forestTrusts.TrustDirection == TrustDirection.Outbound ||
                        forestTrusts.TrustDirection == TrustDirection.Bidirectional)
                    {
                        list.Add(forestTrusts.TargetName);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogFlowName, @"Name resoluton function failed for Forest '{0}' with error: {1}", sourceDomain.Name, exc);
            }
            return list;
        }

        /// <summary>
        /// Builds the text stored in failedDomainList for a domain whose trusts could not be read.
        /// </summary>
        private static string GetContextSyncFailedMessage(string sourceForestName, string targetForestName)
        {
            return string.Format("Synchronization with '{0}' from {1} pertmitted by domain controller", targetForestName, sourceForestName);
        }

        /// <summary>
        /// Merges the users found directly on the computer with the users and groups of each
        /// requested domain; when domainsToRead is null, the computer's own domain is used. Every
        /// exception is logged and the method returns what it gathered, so it does not throw; with
        /// no entities at all the result is an empty array.
        /// </summary>
        private static IADSecurityEntity[] GetUsersOfDomainsImpl(string computerName, string[] domainsToRead, string username, string password)
        {
            Dictionary<string, bool> localEntities = new Dictionary<string, bool>(0);
            List<IADSecurityEntity> globalUsers = new List<IADSecurityEntity>();
            try
            {
                if (domainsToRead == null)
                {
                    domainsToRead = new string[1];
                    domainsToRead[0] = GetDomainControllerInfoOfComputer(computerName).DomainName;
                }

                try
                {
                    // The upper-cased computer name is used for the local lookup; that lookup
                    // catches its own errors and can return an empty array.
                    ADUser[] users = GetComputerUsersFromSpecificDomain(computerName.ToUpper(), username, password);

                    Log.WriteLine(LogLevel.High, ADServicesDomainUsersLogFlowName, "GetUsersOfDomainsImpl : {0} local users found for '{1}'", users.Length, computerName.ToUpper());

                    if (users.Length != 0)
                    {
                        Log.WriteLine(LogLevel.High, ADServicesLogFlowName, "GetUsersOfDomainsImpl : local users were resolved");
                    }

                    globalUsers.Capacity = users.Length;
                    // localEntities is keyed by Uid. A repeated Uid makes Add throw, which ends
                    // the local step with the users added so far still in globalUsers.
                    localEntities = new Dictionary<string, bool>(users.Length);

                    foreach (ADUser user in users)
                    {
                        localEntities.Add(user.Uid, true);
                        globalUsers.Add(user);
                    }
                }
                catch (Exception pcException)
                {
                    Log.WriteLine(LogFlowName, "GetUsersOfDomainsImpl(computerName='{0}') : getting local users failed with '{1}'", computerName, pcException);
                    Log.WriteLine(ADServicesLogFlowName, "GetUsersOfDomainsImpl : continuing with domain users");
                }

                var domainEntries = new List<DirectoryEntry>(domainsToRead.Length);

                for (int i = 0; i < domainsToRead.Length; i++)
                {
                    string dName = domainsToRead[i];
                    try
                    {
                        // Each domain name is resolved to its domain object; names that cannot be
                        // resolved are skipped with a log entry.
                        Domain domainEx = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, dName));
                        domainEntries.Add(domainEx.GetDirectoryEntry());
                    }
                    catch (Exception exc1)
                    {
                        Log.WriteLine(LogLevel.Normal, ADServicesDomainUsersLogFlowName, "Function GetUsersOfDomains() : skipping domain '{0}' due to error '{1}'", dName, exc1);
                    }
                }

                var domainEntriesArr = domainEntries.ToArray();

                foreach (var domainEntry in domainEntriesArr)
                {
                    string domainPath = string.Empty;
                    try
                    {
                        domainPath = domainEntry.Properties[@"name"].Value.ToString();

                        Log.WriteLine(LogLevel.High, LogFlowName, "GetUsersOfDomainsImpl : querying domain '{0}'", domainEntry.Name);

                        // Enumeration is done by name through the RootDSE overload, so cached
                        // records for the domain are returned when present.
                        var users = GetSpecificDomainLocalUsers(domainPath);

                        Log.WriteLine(LogLevel.High, ADServicesDomainUsersLogFlowName, "GetUsersOfDomainsImpl : {0} users found for '{1}'", users.Length, domainEntry.Name);

                        foreach (var entity in users)
                        {
                            // When an entity's Sid is one of the keys collected from the local
                            // users, RemoveEntityBySid drops the matching entry first, so the
                            // domain entity takes its place.
                            if (!localEntities.ContainsKey(entity.Sid))
                            {
                                globalUsers.Add(entity);
                            }
                            else
                            {
                                Log.WriteLine(LogLevel.High, ADServicesDomainUsersLogFlowName, "GetUsersOfDomainsImpl : replacing local entity '{0}' ({1}) with the domain entity", entity.Sid, entity.Name);
                                RemoveEntityBySid(globalUsers, entity.Sid);
                                globalUsers.Add(entity);
                            }
                        }

                        domainEntry.Close();
                    }
                    catch (Exception exc1)
                    {
                        Log.WriteLine(LogFlowName, "GetUsersOfDomainsImpl : getting users failed for domain '{0}' with error : {1}", domainPath, exc1);
                    }
                }

                if (globalUsers.Count == 0)
                {
                    // This exception is caught by the handler just below, so an empty result is
                    // logged and returned as an empty array rather than raised.
                    throw new ADServicesException("There are 0 known users have been found, such scenario is not permitted.");
                }
            }
            catch (Exception exc)
            {
                string arrayOfDomains = string.Empty;

                if (domainsToRead != null)
                {
                    arrayOfDomains = string.Join(@"*", domainsToRead);

                }
                Log.WriteLine(LogFlowName, "ADServices.GetUsersOfDomains(computerName={0}, domainsToRead[]='{1}') : '{2}'", computerName, arrayOfDomains, exc);
            }

            return globalUsers.ToArray();
        }


        /// <summary>
        /// Get users from specific domains and resolve SIDS
        /// </summary>
        /// <param name="computerName">the computername (the computer must be in the LAN of the server)</param>
        /// <param name="domainsToRead">the names of domains, where users included. If null - the domain of the computer is used</param>
        /// <param name="credential">login credentials</param>
        /// <returns></returns>
        public static IADSecurityEntity[] GetUsersOfDomains(string computerName, string[] domainsToRead, NetworkCredential credential)
        {
            // The worker receives the credential's domain and user name joined by a backslash as
            // the WMI user name. A null credential throws on the calling thread before the worker
            // starts.
            ThreadHelper tHelper = new ThreadHelper(new Func<string, string[], string, string, IADSecurityEntity[]>(GetUsersOfDomainsImpl), credential, computerName, domainsToRead, credential.Domain + @"\" + credential.UserName, credential.Password);

            tHelper.Start();
            tHelper.WaitForThread();
            tHelper.ThrowException();
            return (IADSecurityEntity[])tHelper.Output;
        }


        /// <summary>
        /// Fills globalUsers with the users and groups of the requested domains. It calls Start
        /// first and SetActiveDirectory in the finally, so SetActiveDirectory runs on every exit
        /// path, including the early return. Unlike the synchronous version, no local users are
        /// read, and failures are logged rather than thrown.
        /// </summary>
        private static void GetUsersOfDomainsAsyncImpl(string computerName, string[] domainsToRead, ADSecurityEntityCollectionSync globalUsers)
        {
            try
            {
                globalUsers.Start();

                var forestOrCurrent = false;

                if (domainsToRead == null)
                {
                    domainsToRead = new string[1];

                    var domainInfo = GetDomainControllerInfoOfComputer(computerName);
                    
                    var forestName = domainInfo.DomainName;

                    // An empty DomainGuid, as in the result GetDomainControllerInfoOfComputer
                    // synthesizes from DNS names, makes the method return without reading any
                    // domain. This check applies only when domainsToRead was null.
                    forestOrCurrent = domainInfo.DomainGuid == Guid.Empty;
                    
                    domainsToRead[0] = forestName;
                }


                if (forestOrCurrent)
                {
                    Log.WriteLine(LogFlowName, "GetUsersOfDomainsAsyncImpl(computerName='{0}', worker) : current machine", computerName);

                    return;
                }
                    
                var domainEntries = new List<DirectoryEntry>(domainsToRead.Length);

                for (int i = 0; i < domainsToRead.Length; i++)
                {
                    string dName = domainsToRead[i];
                    try
                    {
                        var domainEx = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, dName));
                        domainEntries.Add(domainEx.GetDirectoryEntry());
                    }
                    catch (Exception exc1)
                    {
                        Log.WriteLine(LogLevel.Normal, ADServicesDomainUsersLogFlowName, "Function GetUsersOfDomains() : skipping domain '{0}' due to error '{1}'", dName, exc1);
                    }
                }

                var domainEntriesArr = domainEntries.ToArray();

                // When no requested domain could be opened, computerName itself is used as the
                // name for the domain enumeration.
                if (domainEntriesArr.Length != 0)
                {
                    foreach (var domainEntry in domainEntriesArr)
                    {
                        string domainPath = string.Empty;
                        try
                        {
                            domainPath = domainEntry.Properties[@"name"].Value.ToString();

                            Log.WriteLine(LogLevel.High, LogFlowName, "GetUsersOfDomainsAsyncImpl : querying domain '{0}'", domainEntry.Name);

                            var domainUsers = GetSpecificDomainLocalUsers(domainPath);

                            Log.WriteLine(LogLevel.High, ADServicesDomainUsersLogFlowName, "GetUsersOfDomainsAsyncImpl : {0} users found for '{1}'", domainUsers.Length, domainEntry.Name);

                            // Records are handed to the shared collection domain by domain as each
                            // enumeration finishes.
                            globalUsers.AddRange(domainUsers, true);
                        }
                        catch (Exception exc2)
                        {
                            Log.WriteLine(LogFlowName, "GetUsersOfDomainsAsyncImpl : function failed for '{0}', error : {1}", domainPath, exc2);
                        }
                        finally
                        {
                            // Each domain entry is closed whether its enumeration succeeded or
                            // failed.
                            domainEntry.Close();
                        }
                    }
                }
                else
                {
                    try
                    {
                        Log.WriteLine(LogLevel.High, LogFlowName, "GetUsersOfDomainsAsyncImpl(computerName='{0}') : querying domain", computerName);

                        var domainUsers = GetSpecificDomainLocalUsers(computerName);

                        Log.WriteLine(LogLevel.High, ADServicesDomainUsersLogFlowName, "GetUsersOfDomainsAsyncImpl : {0} users found for '{1}'", domainUsers.Length, computerName);

                        globalUsers.AddRange(domainUsers, true);
                    }
                    catch (Exception exc2)
                    {
                        Log.WriteLine(LogFlowName, "GetUsersOfDomainsAsyncImpl(computerName='{0}') : function failed, error : {1}", computerName, exc2);
                    }
                }

                if (globalUsers.Count == 0)
                {
                    // Thrown only to be logged by the catch below; the caller sees no exception.
                    throw new ADServicesException("There are 0 known users have been found, such scenario is not permitted.");
                }
            }
            catch (Exception exc)
            {
                string domains = string.Empty;
                if (domainsToRead != null)
                {
                    domains = string.Join(@"*", domainsToRead);
                }
                Log.WriteLine(LogFlowName, "ADServices.GetUsersOfDomains(computerName={0}, domainsToRead[]='{1}') : '{2}'", computerName, domains, exc);
                return;
            }
            finally
            {
                globalUsers.SetActiveDirectory();
            }

        }

        public static void GetUsersOfDomainsAsync(string computerName, string[] domainsToRead, NetworkCredential credential, ADSecurityEntityCollectionSync globalUsers)
        {
            // Starts the worker and returns at once, without waiting or calling ThrowException;
            // results arrive through globalUsers.
            ThreadHelper tHelper = new ThreadHelper(new Action<string, string[], ADSecurityEntityCollectionSync>(GetUsersOfDomainsAsyncImpl), credential, computerName, domainsToRead, globalUsers);
            tHelper.Start();
        }

        public static IADSecurityEntity GetADUserFromDE(string domain, DirectoryEntry user)
        {
            // Turns a directory entry into an ADUser for class user or an ADGroup for class group,
            // with the class compared ignoring case and the name built as domain\entry name; any
            // other class gives null. A missing distinguishedName, name or objectSid value throws.
            if (string.Compare(user.SchemaClassName, @"user", true) == 0)
            {
                string name = string.Format(@"{0}\{1}", domain, user.Name);
                string displayName = user.Properties[@"distinguishedName"].Value.ToString();
                string sid = ConvertSidToStringSid((byte[])user.Properties[@"objectSid"].Value);
                return new ADUser(displayName, name, sid);
            }

            if (string.Compare(user.SchemaClassName, @"group", true) == 0)
            {
                string name = string.Format(@"{0}\{1}", domain, user.Name);
                string lastLogonTimeStamp_DisplayName = user.Properties[@"distinguishedName"].Value.ToString();
                string accountName = user.Properties[@"name"].Value.ToString();
                string sidBiny = ConvertSidToStringSid((byte[])user.Properties[@"objectSid"].Value);

                return new ADGroup(lastLogonTimeStamp_DisplayName, name, accountName, sidBiny);
            }
            return null;
        }

        /// <summary>
        /// Gets the special groups.
        /// </summary>
        /// <returns>
        /// IADSecurityEntity collection
        /// </returns>
        public static IEnumerable<IADSecurityEntity> GetSpecialGroups()
        {
            // Yields six fixed groups, each using the same text as display name and name, with an
            // empty account name and a fixed SID string. The sequence is produced lazily, and each
            // enumeration creates new objects.
            yield return new ADGroup("Everyone", "Everyone", string.Empty, @"S-1-1-0");
            yield return new ADGroup("Пользователи", "Пользователи", string.Empty, @"S-1-5-32-545");
            yield return new ADGroup(@"Аутентифицированные пользователи", @"Аутентифицированные пользователи", string.Empty, @"S-1-5-11");
            yield return new ADGroup("Administrators", "Administrators", string.Empty, @"S-1-5-32-544");
            yield return new ADGroup("Power Users", "Power Users", string.Empty, @"S-1-5-32-547");
            yield return new ADGroup("Service", "Service", string.Empty, @"S-1-5-6");
        }

        /// <summary>
        /// Determines whether [is well known sid] [the specified sid].
        /// </summary>
        /// <param name="sid">The sid.</param>
        /// <returns>
        ///   <c>true</c> if [is well known sid] [the specified sid]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWellKnownSid(string sid)
        {
            // Reads the field filled by the static constructor, then accepts one more SID string
            // compared ignoring case; the dictionary lookup itself is case-sensitive. A null sid
            // makes ContainsKey throw.
            return _wellKnownSidCollection.ContainsKey(sid) || sid.Equals(@"S-1-5-1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes the entity with the given sid from the list.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="sid">The sid.</param>
        private static void RemoveEntityBySid(List<IADSecurityEntity> entities, string sid)
        {
            // Scans the whole list and keeps the last entity whose Sid matches ignoring case, then
            // removes only that one, so other entries with the same SID stay. The removal happens
            // after the loop because a List cannot be changed while it is being enumerated.
            IADSecurityEntity found = null;

            foreach (IADSecurityEntity entity in entities)
            {
                if (string.Compare(entity.Sid, sid, true) == 0)
                {
                    found = entity;
                }
            }

            if (found != null)
            {
                entities.Remove(found);
            }
        }
    }
}
