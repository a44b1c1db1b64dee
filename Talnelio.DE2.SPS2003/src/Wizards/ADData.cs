/*
 * Looks up Active Directory domains and wraps each one as an ADData holding its LDAP path, a
 * dotted name and a string copy of the directory entry's non-null properties. Most lookups go
 * through GetADDataUsingCredential or EnumerateDomains, which hand the work to a ThreadHelper
 * along with the static NetCredentials and read its Output once it is done. The static credential
 * is shared by all instances. When its UserName is empty, directory contexts and entries are
 * opened without explicit credentials; otherwise they use UserLogonName and the password. Children
 * lazily resolves and caches the sub-domains of the domain named by the entry's "dc" property.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ADData
    {
        /// <summary>
        /// Cache filled on the first read of Children; an empty list means it has not been filled
        /// yet or nothing was found.
        /// </summary>
        private readonly List<ADData> _children = new List<ADData>();
        /// <summary>
        /// Delegate shapes passed to ThreadHelper so the forest walk and the per-object conversion
        /// run through it.
        /// </summary>
        private delegate List<ADData> EnumerateDomainsUsingCredentialsDelegate(string mainDomain);
        private delegate ADData GetADDataDelegate(object o);
        /// <summary>
        /// Static, so one credential is shared by every lookup in the process; read it through
        /// NetCredentials, not directly.
        /// </summary>
        private static global::System.Net.NetworkCredential _netCredentials;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();
        public static global::Talnelio.DE2.SPS2003.Wizards.ADData GetADData(string name)
        {
            try
            {
                global::System.DirectoryServices.ActiveDirectory.Domain domain = null;

                try
                {
                    if (string.IsNullOrEmpty(ADData.NetCredentials.UserName))
                    {
                        domain = global::System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, name));
                    }
                    else
                    {
                        domain = global::System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, name, ADData.UserLogonName, ADData.NetCredentials.Password));
                    }
                }
                catch { }

                // A failed domain bind is swallowed above and leaves domain null, which selects
                // the LDAP fallback instead of failing the whole lookup.
                if (domain != null)
                {
                    global::Talnelio.DE2.SPS2003.Wizards.ADData adData = ADData.GetADDataUsingCredential(domain);

                    adData.Custom = true;

                    return adData;
                }
                else
                {
                    global::System.DirectoryServices.DirectoryEntry dirEntry;

                    if (string.IsNullOrEmpty(ADData.NetCredentials.UserName))
                    {
                        dirEntry = new global::System.DirectoryServices.DirectoryEntry("LDAP://" + name);
                    }
                    else
                    {
                        dirEntry = new global::System.DirectoryServices.DirectoryEntry("LDAP://" + name, ADData.UserLogonName, ADData.NetCredentials.Password);
                    }

                    global::Talnelio.DE2.SPS2003.Wizards.ADData adData = ADData.GetADDataUsingCredential(dirEntry);

                    adData.Custom = true;

                    return adData;
                }

            }
            catch (global::System.Exception e)
            {
                global::Talnelio.Common.Log.WriteLine("ADData", "An Error Occurred", new object[]
                {
                    e
                });
            }
            return null;
        }

        /// <summary>
        /// Builds the data on whatever thread calls it. o may be a Domain or a DirectoryEntry; for
        /// any other type the result is an empty ADData with null Name and Path.
        /// </summary>
        public static ADData GetADData(object o)
        {
            var adData = new ADData();

            var dirEntry = o as DirectoryEntry;

            if (o is Domain)
            {
                var domain = o as Domain;

                adData.Name = domain.Name;

                try
                {
                    // If this throws, the error is logged and the result keeps only the domain's
                    // Name, with no Path or properties.
                    dirEntry = domain.GetDirectoryEntry();
                }
                catch (Exception e)
                {
                    Log.WriteLine("ADData", "Problem getting directory entry for domain {0}", adData.Name, e);
                }
            }

            if (dirEntry != null)
            {
                adData.Path = dirEntry.Path.Remove(0, 7);

                foreach (PropertyValueCollection pvc in dirEntry.Properties)
                {
                    // Properties whose Value is null are not copied, so the indexer returns null
                    // for them just as it does for absent names.
                    if (pvc.Value != null)
                    {
                        adData.Properties.Add(pvc.PropertyName, pvc.Value.ToString());
                    }
                }

                // This dotted name replaces any Name taken from the Domain:
                // "DC=corp,DC=example,DC=com" becomes "corp.example.com".
                adData.Name = adData["distinguishedName"].Replace("DC=", string.Empty).Replace(",", ".");
            }

            return adData;
        }

        /// <summary>
        /// Runs GetADData(object) through ThreadHelper with the shared NetCredentials. Start,
        /// WaitForThread and ThrowException must stay in this order so Output is read only after
        /// the helper has finished.
        /// </summary>
        public static ADData GetADDataUsingCredential(Object o)
        {
            ThreadHelper helper = new ThreadHelper(new GetADDataDelegate(GetADData), ADData.NetCredentials, new object[] { o });
            helper.Start();

            //Wait for the thread to end
            helper.WaitForThread();

            //Throw the exception if one occurred
            helper.ThrowException();

            return helper.Output as ADData;
        }

        /// <summary>
        /// Same pattern as GetADDataUsingCredential, but for the forest walk; the cast expects
        /// Output to be the list returned by EnumerateDomainsUsingCredentials.
        /// </summary>
        public static List<ADData> EnumerateDomains(string mainDomain)
        {
            ThreadHelper helper = new ThreadHelper(new EnumerateDomainsUsingCredentialsDelegate(EnumerateDomainsUsingCredentials), NetCredentials, new object[] { mainDomain });
            helper.Start();

            //Wait for the thread to end
            helper.WaitForThread();

            //Throw the exception if one occurred
            helper.ThrowException();

            return (List<ADData>)helper.Output;
        }

        private static List<ADData> EnumerateDomainsUsingCredentials(string mainDomain)
        {
            List<ADData> domains = new List<ADData>();

            try
            {
                // The main domain is bound without explicit credentials; only the trust targets
                // below use NetCredentials.
                using (Domain domain = Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, mainDomain)))
                {
                    using (Forest forest = domain.Forest)
                    {
                        foreach (Domain d in forest.Domains)
                        {
                            try
                            {
                                // Only forest root domains are kept here; child domains are left
                                // to Children.
                                if (d.Parent == null)
                                {
                                    // Trusts are followed only for a root whose name begins with
                                    // mainDomain, ignoring case; mainDomain "corp" matches both
                                    // "corp.example.com" and "CORP2.example.com".
                                    if (d.Name.StartsWith(mainDomain, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        TrustRelationshipInformationCollection trustCollection = d.GetAllTrustRelationships();

                                        foreach (TrustRelationshipInformation trust in trustCollection)
                                        {
                                            // A trust target that cannot be bound is skipped
                                            // silently, and the loop moves on to the next trust.
                                            try
                                            {
                                                Domain sideDomain;

                                                if (string.IsNullOrEmpty(ADData.NetCredentials.UserName))
                                                {
                                                    sideDomain = Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, trust.TargetName));
                                                }
                                                else
                                                {
                                                    sideDomain = Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, trust.TargetName, ADData.UserLogonName, ADData.NetCredentials.Password));
                                                }

                                                // A trusted domain is added only if it is itself a
                                                // root and is not d, with names compared
                                                // case-sensitively. Trusted roots are added before
                                                // d, so they come before it in the list.
                                                if (sideDomain.Parent == null && d.Name != sideDomain.Name)
                                                {
                                                    domains.Add(ADData.GetADDataUsingCredential(sideDomain));
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // Every root domain is added, whether or not its name matched
                                    // mainDomain, after any trusted roots found for it.
                                    domains.Add(ADData.GetADDataUsingCredential(d));
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one domain is logged and the walk continues with
                                // the next domain.
                                Log.WriteLine("ADData", "Problem getting directory entry for domain {0}", d.Name, e);
                            }
                        }
                    }
                }
                return domains;
            }
            catch (ActiveDirectoryObjectNotFoundException e)
            {
                // Only a missing main domain reaches the caller; any other failure is logged
                // below, and the domains gathered so far are returned.
                Log.WriteLine("ADData", "Problem getting Active Directory information for computer.", e);
                throw;
            }
            catch (Exception e)
            {
                Log.WriteLine("ADData", "Problem getting Active Directory information for computer.", e);
                return domains;
            }
        }
        /// <summary>
        /// Returns null for a name that was not copied instead of throwing; a null propName makes
        /// TryGetValue throw.
        /// </summary>
        public string this[string propName]
        {
            get
            {
                string val;

                if (_properties.TryGetValue(propName, out val))
                {
                    return val;
                }
                return null;
            }
        }

        /// <summary>
        /// Resolved on first read and cached in _children. The domain named by this["dc"] is bound,
        /// and each child domain is converted through GetADDataUsingCredential. If the bind fails,
        /// the list stays empty and the next read tries again. An exception while filling returns
        /// null, and children added before it stay cached.
        /// </summary>
        public List<ADData> Children
        {
            get
            {
                try
                {
                    if (_children.Count == 0)
                    {
                        global::System.DirectoryServices.ActiveDirectory.Domain dom = null;

                        try
                        {
                            if (string.IsNullOrEmpty(ADData.NetCredentials.UserName))
                            {
                                dom = global::System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, this["dc"]));
                            }
                            else
                            {
                                dom = global::System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new global::System.DirectoryServices.ActiveDirectory.DirectoryContext(global::System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, this["dc"], ADData.UserLogonName, ADData.NetCredentials.Password));
                            }

                        }
                        catch { }

                        if (dom != null)
                        {
                            foreach (global::System.DirectoryServices.ActiveDirectory.Domain item in dom.Children)
                            {
                                _children.Add(ADData.GetADDataUsingCredential(item));
                            }
                        }
                    }
                    return _children;
                }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// Set to true only by GetADData(string), for entries resolved from a name the user typed.
        /// </summary>
        public bool Custom
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The setter replaces the whole dictionary that the indexer reads.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// Setting null reverts to the process's default credentials, and the UserName those report
        /// decides which bind branch every lookup takes.
        /// </summary>
        public static NetworkCredential NetCredentials
        {
            get
            {
                if (_netCredentials != null)
                {
                    return _netCredentials;
                }
                
                return CredentialCache.DefaultCredentials as NetworkCredential;
            }
            set
            {
                _netCredentials = value;
            }
        }

        private static string UserLogonName
        {
            get
            {
                if (string.IsNullOrEmpty(NetCredentials.UserName)) return string.Empty;
                string result = string.Empty;
                if (!string.IsNullOrEmpty(NetCredentials.Domain))
                    result = NetCredentials.Domain + "\\";
                result += NetCredentials.UserName;
                return result;
            }
        }
    }
}
