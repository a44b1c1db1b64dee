/*
 * Exposes service operations, run under optional impersonation, that read Active Directory, local
 * Windows accounts, SharePoint webs, farm feature definitions and page properties, and return them
 * as serializable results. Most operations log a failure and rethrow it as a FaultException
 * carrying an ExceptionDetail, so callers see one fault type. Active Directory reading is
 * stateful: GetActiveDirectoryMemberFromRemote creates the adReadManager and domainEntryCounts
 * fields and starts reading, and GetNextChunk must only be called after it. SharePoint webs opened
 * here are disposed in finally blocks through SharePointUtils.DisposeWebAndSite.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using System.ServiceModel;
using System.Collections;
using System.Xml;
using System.Threading;
using System.Globalization;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Methods
        #region GetRemoteFile

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public byte[] GetRemoteFile(string remoteFileName)
        {
            try
            {
                // Only files inside the Resources folder of the web server extensions location are
                // sent, where the client's resource reader lists the *.resx files it asks for.
                var folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(GetWebServerExtensionLocation(), "Resources")) + System.IO.Path.DirectorySeparatorChar;
                // The requested name is combined with the folder and resolved to a full path, so a
                // name holding ".." segments is resolved before the prefix test; the folder ends
                // with a separator so that a sibling such as "ResourcesX" does not match the
                // prefix.
                var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, remoteFileName));
                if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("Requested file is outside the Resources folder.");
                // The file is returned compressed, not raw, so the caller has to decompress it.
                return CompressorHelper.CompressFile(path);
            }
            catch (Exception ex)
            {
                // A null file name is logged as Strings._null, since the format arguments would
                // otherwise hold a null.
                LogHelper.LogInfo(Strings._Fetch_OpearationFailed__0___for_file__1_, new object[] { remoteFileName ?? Strings._null, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion GetRemoteFile

        #region IsAdReachable

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool IsAdReachable(string username, string password, string srcDomain)
        {
            try
            {
                using (var impersonateUser= new UserImpersonation())
                {
                    // Impersonation happens only when both username and password are non-empty;
                    // otherwise the LDAP check runs under the service's current identity.
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        impersonateUser.ImpersonateUser(srcDomain,username, password);
                    }

                    // When no domain is given, the local computer's domain name is used. If that
                    // lookup throws, the exception reaches the outer catch and becomes a fault
                    // rather than a false result.
                    if (string.IsNullOrEmpty(srcDomain))
                    {
                        // if domain name not specified find default domain controller
                        var domain = this.GetDomainControllerInfoOfLocalComputer();

                        if (domain == null)
                            return false;

                        srcDomain = domain.DomainName;
                    }

                    try
                    {
                        // Any exception from building the LDAP entry or from the permission check
                        // is turned into false, so only failures before this point reach the outer
                        // catch.
                        return ADServices.CheckPermissionsThread(new System.DirectoryServices.DirectoryEntry(string.Format("LDAP://{0}", srcDomain)));
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("IsAdReachable command failed for domain: {0}. Error: {1}. ", new object[] { srcDomain, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion IsAdReachable

        #region GetCachedDomainsList
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string[] GetCachedDomainsList(string[] domainList)
        {
            // Unlike the other operations, this call is passed straight through with no logging or
            // fault wrapping.
            return ADServices.GetCachedDomainsList(domainList);
        }
        #endregion GetCachedDomainsList

        #region GetDomainControllerInfoOfLocalComputer
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public DomainControllerInfo GetDomainControllerInfoOfLocalComputer()
        {
            try
            {
                LogHelper.LogInfo("GetDomainName command called on service side", new object[0]);
                string DefaultDC = null;
                DomainControllerInfo DomainController = null;
                try
                {
                    // The first attempt passes a null name, leaving ADReadManager to pick the
                    // domain controller itself.
                    DomainController = ADReadManager.GetDomainControllerInfo(DefaultDC);
                }

                catch (Exception ex)
                {
                    LogHelper.LogInfo("GetDomainName failed for domain: '{0}' on server: '{1}'. error - {2}. ", new object[] { DefaultDC, System.Environment.MachineName, ex });

                    // If the first lookup throws, the local machine name is tried as the domain
                    // controller name; an exception from this second lookup goes to the outer
                    // catch.
                    DefaultDC = System.Environment.MachineName;

                    if (string.IsNullOrEmpty(DefaultDC))
                        throw new DeploymentException("Failed to set domain controller name");

                    DomainController = ADReadManager.GetDomainControllerInfo(DefaultDC);
                }

                // When the first lookup returns null without throwing, DefaultDC is still null and
                // the message shows no domain name.
                if (DomainController == null)
                    throw new DeploymentException("Failed to get\\locate domain controller for '{0}' domain", new object[] { DefaultDC });

                LogHelper.LogInfo("GetDomainName for domain '{0}' returned '{1}'", new object[] { DefaultDC, DomainController.DomainName ?? "[null]" });

                return DomainController;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetDomainName command failed. Error: '{0}'. ", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion GetDomainControllerInfoOfLocalComputer


        #region GetActiveDirectory
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public GetADEntitiesResponse GetActiveDirectoryMemberFromRemote(GetADEntitiesRequest request)
        {
            // Each call replaces the shared reader, so a later call discards any reading still
            // pending from an earlier request.
            adReadManager = new ADReadManager(request);

            adReadManager.StartReading();
            // The per-domain running totals are reset for the new request; GetNextChunk adds to
            // them for each chunk it returns.
            this.domainEntryCounts = new Dictionary<string, long>(request.DomainsToRead.Count);
            // The first response is taken five seconds after reading starts, so it holds whatever
            // chunk is available at that point, which may be none.
            Thread.Sleep(5000);

            return GetNextChunk();
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public GetADEntitiesResponse GetNextChunk()
        {
            // The response always carries the status messages; ADEntities is set only when a chunk
            // has entities, and FetchCompleted only when the reader reports a ReadStatus of 0.
            GetADEntitiesResponse response = new GetADEntitiesResponse();

            IADChunk chunk = adReadManager.GetNextAvailableChunk();
            if (chunk != null)
            {
                if (chunk.HasEntity)
                {
                    response.ADEntities = new List<ADEntity>();
                    response.ADEntities.AddRange(chunk.GetEntities());

                    string domainName = chunk.DomainName;

                    if (!domainEntryCounts.ContainsKey(domainName))
                    {
                        domainEntryCounts.Add(domainName, response.ADEntities.Count);
                    }
                    else
                    {
                        // Totals accumulate across chunks: chunks of 100 and then 50 entities from
                        // the same domain give 100 and then 150, and the status message reports
                        // the running total.
                        domainEntryCounts[domainName] += response.ADEntities.Count;
                    }
                    adReadManager.AddStatusMessage(ADStatusMessageType.Info, string.Format("Read {0} entities from domain {1}.", domainEntryCounts[domainName], domainName));
                }

                else
                {
                    // An empty chunk ends the fetch only when ReadStatus is 0; otherwise the
                    // caller receives an empty response and keeps polling.
                    if (adReadManager.ReadStatus == 0)
                    {
                        response.FetchCompleted = true;
                    }
                }

                // The chunk is cleared after its entities have been copied into the response list.
                chunk.Clear();
            }
            else if (adReadManager.ReadStatus == 0)
            {
                response.FetchCompleted = true;
            }

            response.ADStatusMessages = adReadManager.GetStatusMessages();
            return response;
        }
        #endregion 

        #region GetUsersAndGroupsOfLocalComputer
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public List<ADEntity> GetUsersAndGroupsOfLocalComputer()
        {
            bool isGroup = false;

            object entityName = null;
            List<ADEntity> lstEntities = new List<ADEntity>(0);

            try
            {
                string serverName = Environment.MachineName;
                LogHelper.LogInfo("Enter GetUsersAndGroupsOfLocalComputer, server name is {0}", new object[] { serverName });
                // The WinNT provider lists the machine's local accounts; the schema filter limits
                // the children to users and groups.
                using (DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + serverName))
                {
                    directoryEntry.Children.SchemaFilter.Add("User");
                    directoryEntry.Children.SchemaFilter.Add("Group");
                    IEnumerator enumerator = directoryEntry.Children.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        #region Collecting relevant data about user/group
                        DirectoryEntry currentDe = (DirectoryEntry)enumerator.Current;
                        // The schema class name is compared case-insensitively with the invariant
                        // culture, so "group" and "Group" both mark a group.
                        isGroup = string.Compare(currentDe.SchemaClassName, "Group", true, CultureInfo.InvariantCulture) == 0;

                        entityName = currentDe.Properties["FullName"].Value;

                        // FullName can be missing, and then the account's short name is used as
                        // the display name.
                        entityName = (entityName == null)
                                        ? currentDe.Name
                                        : entityName as string;

                        string type = currentDe.Properties["AdsPath"].Value as string;

                        // objectSid is cast straight to a byte array, so an entry without it
                        // throws, which ends the whole listing with a fault.
                        string sid = ADServices.ConvertSidToStringSid((byte[])currentDe.Properties["objectSid"].Value);

                        string domain = directoryEntry.Name;
                        // Well-known SIDs get no machine prefix, so the principal name for a local
                        // account on server SRV1 reads "SRV1 Administrator", while a well-known
                        // account reads " Everyone" with a leading space.
                        if (ADServices.IsWellKnownSid(sid))
                            domain = string.Empty;

                        string userPrincipalName = string.Format("{0} {1}", domain, currentDe.Name);

                        ADEntity entity = new ADEntity(sid, string.Empty, userPrincipalName, entityName as string, type, isGroup);
                        lstEntities.Add(entity);
                        #endregion Collecting relevant data about user/group
                    }
                }
                LogHelper.LogInfo("Leave GetUsersAndGroupsOfLocalComputer, have {0} entities", new object[] { lstEntities.Count });
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("GetUsersAndGroupsOfLocalComputer command failed. Error: '{0}'. ", new object[] { exception });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            return lstEntities;
        }
        #endregion GetUsersAndGroupsOfLocalComputer

        #region GetWeb
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public GetWebResponse GetWeb(GetWebRequest request)
        {
            SPWeb web = null;

            try
            {
                // A missing URL is rejected before any web is opened; the exception is turned into
                // a fault by the catch below.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("getWeb for null web url");

                web = SharePointUtils.OpenWebByUrl(request.Url);

                GetWebResponse response = new GetWebResponse { Web = UserConverter.ToRSWeb(web) };

                // Role data is filled only for webs without external security and with at least
                // one role; otherwise the response holds just the converted web.
                if (!HasExternalSecurity(web))
                {
                    if (web.Roles != null && web.Roles.Count > 0)
                    {
                        SPRoleCollection spRoleCollection = web.Roles;
                        SPRole spRole;

                        response.RolesXml = spRoleCollection.Xml;

                        // Both lists line up by index with the roles collection, so entry i of
                        // each belongs to role i of RolesXml.
                        response.RolesGroupsXmlCollection = new List<string>(spRoleCollection.Count);
                        response.RolesUsersXmlCollection = new List<string>(spRoleCollection.Count);

                        for (int i = 0; i < spRoleCollection.Count; i++)
                        {
                            spRole = spRoleCollection[i];
                            response.RolesUsersXmlCollection.Add(spRole.Users.Xml);
                            response.RolesGroupsXmlCollection.Add(spRole.Groups.Xml);
                        }
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetWeb command failed. Web url '{0}'. Error:{1}.", new object[] { request != null ? (request.Url ?? "[null]") : "[null]", ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web is disposed whether the call returned or failed, including when it was
                // never opened and is still null.
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        #endregion GetWeb

        #region GetFeatureListTemplates

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public List<RSFeature> GetFeatures(uint lcid)
        {
            List<RSFeature> res = new List<RSFeature>();
            // The dictionary tracks feature IDs already added, so a definition ID seen twice
            // produces only one RSFeature.
            Dictionary<Guid, RSFeature> guids = new Dictionary<Guid, RSFeature>();
            try
            {
                SPFeatureDefinitionCollection features = SPFarm.Local.FeatureDefinitions;
                // The lcid picks the culture for titles, descriptions and element definitions; an
                // lcid that does not name a culture makes GetCultureInfo throw, which becomes a
                // fault.
                CultureInfo culture = CultureInfo.GetCultureInfo((int)lcid);
                IUtilities utils = DataUtils.GetIOC<IUtilities>();

                foreach (SPFeatureDefinition item in features)
                {
                    // A failure on one feature is logged and that feature is skipped, so the list
                    // can be partial without any fault being raised.
                    try
                    {
                        if (utils.FeatureIsCompatible(item))
                        {
                            if (guids.ContainsKey(item.Id))
                                continue;

                            RSFeature f = new RSFeature
                            {
                                FeatureId = item.Id,
                                Title = item.GetTitle(culture),
                                Scope = item.Scope.ToString(),
                                Description = item.GetDescription(culture),
                                IsHidden = item.Hidden,
                                Version = item.Version.ToString(),
                                SolutionId = item.SolutionId,
                                ActivateOnDefault = item.ActivateOnDefault,
                                AutoActivateInCentralAdmin = item.AutoActivateInCentralAdmin,
                                ReceiverAssembly = item.ReceiverAssembly,
                                ReceiverClass = item.ReceiverClass,
                                RootDirectory = item.RootDirectory
                            };

                            // Only the feature IDs of activation dependencies are kept, in the
                            // order the definition lists them.
                            List<Guid> guids2 = new List<Guid>(item.ActivationDependencies.Count);

                            foreach (SPFeatureDependency activationDependency in item.ActivationDependencies)
                                guids2.Add(activationDependency.FeatureId);

                            f.Dependencies = guids2.ToArray();

                            SPElementDefinitionCollection elementDefinitions = item.GetElementDefinitions(culture);
                            List<string> xmls = new List<string>(elementDefinitions.Count);

                            // Each element definition is sent as its outer XML string, localized
                            // for the requested culture.
                            foreach (SPElementDefinition definition in elementDefinitions)
                                xmls.Add(definition.XmlDefinition.OuterXml);

                            f.ElementDefinitions = xmls.ToArray();

                            res.Add(f);
                            guids.Add(f.FeatureId, f);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(Strings.GetFeatureListTemplates_object_restoreActiveDirectoryEntities, new object[] { item.Id, lcid, ex });
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.GetFeatureListTemplates_XmlDocument_restoreActiveDirectoryEntities, new object[] { lcid, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Clearing the locals here does not change the result, since the list reference to
                // return has already been evaluated before the finally block runs.
                guids = null;
                res = null;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public RSListTemplate GetFeatureListTemplate(Guid featureId, string listTemplateName, int serverTemplate, uint lcid)
        {
            try
            {
                // The feature is looked up in the local farm's definitions by ID.
                SPFeatureDefinition featureDef = SPFarm.Local.FeatureDefinitions[featureId];

                int serverTemplateFromFeature = 0;
                XmlNode xmlDefinitionNode = null;

                foreach (SPElementDefinition elementDefinition in featureDef.GetElementDefinitions(CultureInfo.GetCultureInfo((int)lcid)))
                {
                    // Only ListTemplate elements are considered, matched by type and Name without
                    // regard to case.
                    if (string.Compare(elementDefinition.ElementType, "ListTemplate", true) != 0)
                        continue;

                    if (string.Compare(XmlUtils.GetNodeAttrStr(elementDefinition.XmlDefinition, "Name"), listTemplateName, true) != 0)
                        continue;

                    // A missing ServerTemplate attribute reads as -1, which skips that element
                    // unless the caller also asked for -1.
                    serverTemplateFromFeature = XmlUtils.GetNodeAttrInt(elementDefinition.XmlDefinition, "ServerTemplate", -1);

                    if (serverTemplateFromFeature != serverTemplate)
                        continue;

                    // The first element matching type, name and server template wins; if none
                    // matches, the node stays null and is still passed to ParseListTemplate.
                    xmlDefinitionNode = elementDefinition.XmlDefinition;
                    break;
                }


                // The schema XML is retrieved through the utilities service by feature, name and
                // lcid, regardless of whether a matching element was found above.
                XmlDocument doc = DataUtils.GetIOC<IUtilities>().RetrieveFeatureListTemplateSchemaXml(featureId, listTemplateName, lcid);

                return ParseListTemplate(featureId, xmlDefinitionNode, doc.DocumentElement, lcid);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetFeatureListTemplate failed. list template name: '{0}'. server template: '{1}'. featureId: '{2}'. Error: '{3}'",
                            new object[] { listTemplateName, serverTemplate, featureId, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        #endregion GetFeatureListTemplates

        #region GetZoneInfo

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
        {
            // Slot 0 holds the page's PageZoneDefinitionID and slot 1 its PageLayoutDefinitionID;
            // a missing property leaves that slot null.
            string[] res = new string[2];
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPFile file = web.GetFile(pageUrl);
                if (file.Properties["PageZoneDefinitionID"] != null)
                    res[0] = file.Properties["PageZoneDefinitionID"].ToString();
                if (file.Properties["PageLayoutDefinitionID"] != null)
                    res[1] = file.Properties["PageLayoutDefinitionID"].ToString();

                return res;
            }
            catch (Exception)
            {
                return res;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        #endregion GetZoneInfo

        #endregion Methods
    }
}
