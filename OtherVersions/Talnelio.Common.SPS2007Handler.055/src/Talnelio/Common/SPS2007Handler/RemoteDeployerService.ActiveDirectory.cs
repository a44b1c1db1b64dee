/*
 * Implements the remote deployer's WCF operations that run on the SharePoint server. They check
 * for and fetch compressed resource files, test Active Directory reachability, find the local
 * domain controller, read AD entities in chunks, list local users and groups, read a web's roles
 * and list the farm's feature definitions. Most operations log a failure and rethrow it as
 * FaultException<ExceptionDetail>, so the client gets the original message. AD reading keeps state
 * between calls: GetActiveDirectoryMemberFromRemote creates adReadManager and domainEntityCounts,
 * and the client then calls GetNextChunk repeatedly until FetchCompleted is true.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.ActiveDirectory;
using Talnelio.Common.Redirection;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// Checks the path on the server's own file system, so a relative name resolves against the
        /// service process's current directory.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetRemoteFileExists(string remoteFileName)
        {
            try
            {
                // A null or empty name becomes an ArgumentNullException, which the catch below
                // turns into a fault like any other error.
                if (string.IsNullOrEmpty(remoteFileName))
                    throw new ArgumentNullException("remoteFileName");

                return File.Exists(remoteFileName);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to check if {0} exists.\nDetails: {1}", new object[] { remoteFileName ?? "<NULL>", ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetRemoteFile(string remoteFileName)
        {
            try
            {
                // Only files inside the Resources folder of the web server extensions location are
                // sent, where the client's resource reader lists the *.resx files it asks for.
                string folder = Path.GetFullPath(Path.Combine(GetWebServerExtensionLocation(), "Resources")) + Path.DirectorySeparatorChar;
                // Path.Combine returns remoteFileName unchanged when it is rooted, and GetFullPath
                // collapses "..", so both an absolute path and "..\\web.config" end up outside
                // folder.
                string path = Path.GetFullPath(Path.Combine(folder, remoteFileName));
                // The prefix check runs on the resolved path, and folder ends with a separator, so
                // a sibling such as "ResourcesOld\\a.resx" does not match "Resources\\".
                if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("Requested file is outside the Resources folder.");
                // The client receives the compressed bytes, not the raw file.
                return CompressorHelper.CompressFile(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to get remote file {0}. Details: {1}", new object[] { remoteFileName ?? "<NULL>", ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool IsAdReachable(string username, string password, string srcDomain)
		{
			try
			{
			    // Impersonation happens only when both username and password are given; otherwise
			    // the lookup runs under the service's own identity.
			    using (UserImpersonation impersonationUser = new UserImpersonation())
			    {
			        if (!string.IsNullOrEmpty(username) &&
			            !string.IsNullOrEmpty(password))
			            impersonationUser.ImpersonateUser(srcDomain, username, password);

			        // With no domain given, the local computer's domain is used. That lookup
			        // throws a fault when it fails, and the outer catch then logs and rethrows it.
			        if (string.IsNullOrEmpty(srcDomain))
			        {
			            //try to detect domain
			            DomainControllerInfo userDcInfo = GetDomainControllerInfoOfLocalComputer();
			            if (userDcInfo == null)
			                return false;

			            srcDomain = userDcInfo.DomainName;
			        }

			        // Any failure to bind rootDSE or check permissions counts as "not reachable"
			        // and returns false instead of a fault.
			        try
			        {
			            return ADServices.CheckPermissionsThread(new DirectoryEntry(String.Format(@"LDAP://{0}/rootDSE", srcDomain)));
			        }
			        catch
			        {
			            return false;
			        }
			    }
			}
			catch (Exception ex)
			{
				// srcDomain here may be the detected domain, not the value the caller sent.
				LogHelper.WriteInfoLog("Extra information: domain={0}.\nDetails: {1}", new object[] { srcDomain, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetCachedDomainsList(string[] domainList)
        {
            // No logging or fault wrapping, so exceptions from ADServices reach WCF unchanged.
            return ADServices.GetCachedDomainsList(domainList);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DomainControllerInfo GetDomainControllerInfoOfLocalComputer()
        {
            try
            {
                LogHelper.WriteInfoLog("GetDomainControllerInfoOfLocalComputer", new object[0]);
                // The first lookup passes an empty name. If it throws, the catch retries with the
                // machine name.
                string trusteeNameOrDomain = String.Empty;

                DomainControllerInfo result;
                try
                {
                    result = ActiveDirectory.ADReadManager.GetDomainControllerInfo(trusteeNameOrDomain);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Could not read target trustee from command line: {0}", new object[] { trusteeNameOrDomain, Environment.MachineName, ex });

                    trusteeNameOrDomain = Environment.MachineName;
                    if (string.IsNullOrEmpty(trusteeNameOrDomain))
                        throw new FormattedException("Please specify target trustee's domain name.");

                    result = ActiveDirectory.ADReadManager.GetDomainControllerInfo(trusteeNameOrDomain);
                }

                // A null result becomes a FormattedException, which the outer catch wraps into a
                // fault.
                if (result == null)
                    throw new FormattedException("Cannot find target domain '{0}'", new object[] { trusteeNameOrDomain });

                LogHelper.WriteInfoLog("Found the domain '{0}' (domain controller = {1})", new object[] { trusteeNameOrDomain, result.DomainName ?? "<NULL>" });

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to retrieve domain controller's info of local computer. Details: {0}", new object[] { ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetADEntitiesResponse GetActiveDirectoryMemberFromRemote(GetADEntitiesRequest request)
		{
            // Each call replaces any earlier reader, so only one AD read per service instance can
            // be in progress; GetNextChunk works on whichever reader was created last.
            adReadManager = new ADReadManager(request);

            adReadManager.StartReading();

		    // Per-domain totals restart at zero for each new read, with capacity set to the number
		    // of requested domains.
		    domainEntityCounts = new Dictionary<string, long>(request.DomainsToRead.Count);

            // Pauses five seconds so the reading started above has time to fill a chunk before the
            // first one is taken.
            System.Threading.Thread.Sleep(5000);

		    return GetNextChunk();
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetADEntitiesResponse GetNextChunk()
		{
		    // Needs the shared state set by GetActiveDirectoryMemberFromRemote. It has no
		    // try/catch, so errors are not converted to faults.
		    string domainName;

		    GetADEntitiesResponse result = new GetADEntitiesResponse();
		    
            //get chunk
            IADChunk chunk = adReadManager.GetNextAvailableChunk();

            // When no chunk is ready, FetchCompleted stays false unless reading has finished with
            // Success. The client keeps polling while status messages report progress.
            if (chunk == null)
            {
                if (adReadManager.ReadStatus == GlobalReadStatus.Success)
                    result.FetchCompleted = true;
            }
            else
            {
                if (chunk.HasEntity)
                {
                    result.ADEntities = new List<ADEntity>();

                    //add chunk to result output
                    result.ADEntities.AddRange(chunk.GetEntities());

                    domainName = chunk.DomainName;

                    // Keeps a running total for each domain. For example, chunks of 500 and then
                    // 200 entities from domain "A" produce the message "Found 700 entitits in
                    // domain 'A'".
                    if (!domainEntityCounts.ContainsKey(domainName))
                        domainEntityCounts.Add(domainName, result.ADEntities.Count);
                    else
                        domainEntityCounts[domainName] += result.ADEntities.Count;

                    adReadManager.AddStatusMessage(ADStatusMessageType.Information, String.Format("Found {0} entitits in domain '{1}'", domainEntityCounts[domainName], domainName));
                }
                else
                {
                    // An empty chunk ends the fetch the same way a missing chunk does: only when
                    // the global status is Success.
                    if (adReadManager.ReadStatus == GlobalReadStatus.Success)
                        result.FetchCompleted = true;
                }

                //clear chunk
                chunk.Clear();
            }

            // Status messages are attached to every response, including those that carry no
            // entities.
            result.ADStatusMessages = adReadManager.GetStatusMessages();

		    return result;
		}

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetUsersAndGroupsOfLocalComputer()
        {
            // Despite its name, isLocal ends up true for users and false for groups.
            bool isLocal = false;

            object oSecDescriptor = null;

            List<ADEntity> aeList = new List<ADEntity>(0);

            try
            {
                string domainOfComputer = System.Environment.MachineName;

                LogHelper.WriteInfoLog("Reading local groups information of host \"{0}\"", new object[] { domainOfComputer });

                // The WinNT provider reads the machine's local account database, not the domain
                // directory.
                using (DirectoryEntry deRoot = new DirectoryEntry(String.Format(@"WinNT://{0}", domainOfComputer)))
                {
                    // Without this filter, Children would also return other objects such as
                    // services.
                    deRoot.Children.SchemaFilter.AddRange(new string[] { "Group", "User" });

                    foreach (DirectoryEntry de in deRoot.Children)
                    {
                        isLocal = string.Compare(de.SchemaClassName, "User", true, System.Globalization.CultureInfo.InvariantCulture) == 0;

                        oSecDescriptor = de.Properties["objectSid"].Value;

                        // With a SID the name is translated to the "DOMAIN\\name" form; without
                        // one, the bare entry name is used.
                        string sAccountName = oSecDescriptor == null ? de.Name : new SecurityIdentifier((byte[])oSecDescriptor, 0).Translate(typeof(NTAccount)).Value;

                        // The "as" cast yields null whenever the property value is not a string.
                        string objectGuid = de.Properties["objectGuid"].Value as string;

                        string sSid = ADServices.ConvertSidToStringSid((byte[])de.Properties["objectSid"].Value);

                        string domainName = deRoot.Name;

                        // Well-known SIDs are reported under "NT AUTHORITY" rather than the
                        // machine name.
                        if (ADServices.IsWellKnownSid(sSid))
                            domainName = "NT AUTHORITY";

                        string distinguishedName = string.Format(@"LDAP://{0}/CN={1},{0}", domainName, de.Name);

                        ADEntity ae = new ADEntity(sSid, string.Empty, distinguishedName, sAccountName, objectGuid, isLocal);

                        aeList.Add(ae);
                    }
                }

                LogHelper.WriteInfoLog("Found {0} entities.", new object[] { aeList.Count });
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to get users and groups of local computer. Details: {0}", new object[] { ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

            return aeList;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetWebResponse GetWeb(GetWebRequest request)
        {
            SPWeb oSpWeb = null;

            try
            {
                // An empty URL is rejected before opening the web. A null request fails on this
                // line with a NullReferenceException, which is still logged and turned into a
                // fault.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("request.Url");

                oSpWeb = SharePointUtils.OpenWeb(request.Url);

                GetWebResponse response = new GetWebResponse();

                response.Web = WebMapper.ConvertWeb(oSpWeb);

                // Role data is filled in only when the web does not use external security.
                // Otherwise the response carries just the mapped web.
                if (!HasExternalSecurity(oSpWeb))
                {
                    if (oSpWeb.Roles != null && oSpWeb.Roles.Count > 0)
                    {
                        SPRoleCollection rc = oSpWeb.Roles;

                        // The users and groups lists run parallel to the roles: entry i of each
                        // belongs to the i-th role in rc.
                        response.RolesGroupsXmlCollection = new List<string>(rc.Count);

                        response.RolesXml = rc.Xml;

                        response.RolesUsersXmlCollection = new List<string>(rc.Count);

                        foreach (SPRole role1 in rc)
                        {
                            response.RolesUsersXmlCollection.Add(role1.Users.Xml);
                            response.RolesGroupsXmlCollection.Add(role1.Groups.Xml);
                        }
                    }
                }

              

                return response;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to get web with url {0}. Details: {1}", new object[] { request != null ? request.Url ?? "<NULL>" : "<Request is Null>", ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web is disposed on both success and failure. oSpWeb is still null if OpenWeb
                // was never reached or threw.
                SharePointUtils.DisposeWeb(oSpWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSFeature> GetFeatures(uint lcid)
        {
            List<RSFeature> rsFeatureList = new List<RSFeature>();

            Dictionary<Guid, RSFeature> dicFeatures = new Dictionary<Guid, RSFeature>();

            try
            {
                SPFeatureDefinitionCollection fDefinitions = SPFarm.Local.FeatureDefinitions;

                // An lcid that matches no culture throws here, and the outer catch turns it into a
                // fault.
                CultureInfo ci = CultureInfo.GetCultureInfo((int)lcid);

                IUtilities utils = DataUtils.GetIOC<IUtilities>();

                foreach (SPFeatureDefinition fd in fDefinitions)
                {
                    // A failure on one feature is logged and that feature is left out, so the list
                    // may be partial with no error reported to the caller.
                    try
                    {
                        // The dictionary tracks ids already added, so a repeated definition id is
                        // returned only once.
                        if (!utils.FeatureIsCompatible(fd) || dicFeatures.ContainsKey(fd.Id))
                            continue;                    

                        // Title and description are localized to the requested culture.
                        RSFeature rsFeature = new RSFeature()
                        {
                            FeatureId = fd.Id,
                            Title = fd.GetTitle(ci),
                            Scope = fd.Scope.ToString(),
                            Description = fd.GetDescription(ci),
                            IsHidden = fd.Hidden,
                            Version = fd.Version.ToString(),
                            SolutionId = fd.SolutionId,
                            ActivateOnDefault = fd.ActivateOnDefault,
                            AutoActivateInCentralAdmin = fd.AutoActivateInCentralAdmin,
                            ReceiverAssembly = fd.ReceiverAssembly,
                            ReceiverClass = fd.ReceiverClass,
                            RootDirectory = fd.RootDirectory,
                        };

                        List<Guid> dependencyList = new List<Guid>(fd.ActivationDependencies.Count);

                        foreach (SPFeatureDependency fDependency in fd.ActivationDependencies)
                        {
                            dependencyList.Add(fDependency.FeatureId);
                        }

                        rsFeature.Dependencies = dependencyList.ToArray();

                        // Element definitions are also read for the requested culture and sent as
                        // raw XML strings.
                        SPElementDefinitionCollection elDefCollection = fd.GetElementDefinitions(ci);

                        List<string> elemDefinitionList = new List<string>(elDefCollection.Count);

                        foreach (SPElementDefinition elDef in elDefCollection)
                        {
                            elemDefinitionList.Add(elDef.XmlDefinition.OuterXml);
                        }

                        rsFeature.ElementDefinitions = elemDefinitionList.ToArray();

                        rsFeatureList.Add(rsFeature);

                        dicFeatures.Add(rsFeature.FeatureId, rsFeature);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("Failed to retrieve definition of feature '{0}' with lcid = {1}. Details: {2}", new object[] { fd.Id, lcid, ex });
                    }
                }                
                
                return rsFeatureList;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to retrieve feature definitions with lcid = {0}. Details: {1}", new object[] { lcid, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The return value has already been evaluated, so setting these locals to null
                // does not affect the list the caller receives.
                dicFeatures = null;

                rsFeatureList = null;
            }
        }

        #endregion

    }
}
