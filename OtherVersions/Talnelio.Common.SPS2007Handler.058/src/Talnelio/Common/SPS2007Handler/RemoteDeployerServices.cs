/*
 * Exposes WCF service operations that read data from the local server and return it to a remote
 * client: resource files, Active Directory reachability, domain and account data, and SharePoint
 * webs, features and list templates. Most operations log a failure and rethrow it as a
 * FaultException<ExceptionDetail> so the client receives the error detail. Active Directory
 * entities are streamed in chunks through two instance fields, adReadManager and
 * domainEntryCounts. GetActiveDirectoryMemberFromRemote sets both fields up, so it must run before
 * any GetNextChunk call on the same instance. Each opened SPWeb is handed to
 * DeployerHelpers.DisposeWeb in a finally block.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using HtmlAgilityPack;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnelio.Common;
using Talnelio.Common.NET;
using Talnelio.Common.SPO;
using Talnelio.Common.SPO.SPOMigration;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Methods

        /// <summary>
        /// Returns the requested resource file in compressed form, after resolving the path and
        /// rejecting any path that would leave the Resources folder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetRemoteFile(string remoteFileName)
        {
            try
            {
                // Only files inside the Resources folder of the web server extensions location are
                // sent, where the client's resource reader lists the *.resx files it asks for.
                string folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(GetWebServerExtensionLocation(), "Resources")) + System.IO.Path.DirectorySeparatorChar;
                // GetFullPath collapses relative segments before the prefix check, so a name such
                // as "..\web.config" resolves to the parent folder and fails the check. The
                // trailing separator on folder stops a sibling folder such as "ResourcesX" from
                // passing as a prefix match.
                string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, remoteFileName));
                if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("Requested file is outside the Resources folder.");
                return CompressorHelper.CompressFile(path);
            }
            catch (Exception ex)
            {
                // The outside-folder rejection is caught here as well, so the client receives it
                // as a fault like any other I/O error.
                LogHelper.LogInfo("Error in GetRemoteFile {0}", remoteFileName ?? "NULL FILENAME", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Reports whether an LDAP bind to the domain succeeds, optionally under supplied
        /// credentials. Connection failures yield false instead of a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsAdReachable(string username, string password, string srcDomain)
        {
            try
            {
                using (UserImpersonation userImpersonation = new UserImpersonation())
                {
                    // Impersonation happens only when both username and password are given;
                    // otherwise the call runs as the current service identity. The using block
                    // ends the impersonation on every exit path.
                    if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    {
                        userImpersonation.ImpersonateUser(srcDomain, username, password);
                    }
                    // An empty domain is replaced by the local computer's domain. If that lookup
                    // returns null, the result is false.
                    if (String.IsNullOrEmpty(srcDomain))
                    {
                        var dcInfo = GetDomainControllerInfoOfLocalComputer();
                        if (dcInfo == null) 
                        {
                            return false;
                        }
                        srcDomain = dcInfo.DomainName;
                    }
                    try
                    {
                        return ADServices.CheckPermissionsThread(new DirectoryEntry(String.Format("LDAP://{0}", srcDomain)));
                    }
                    catch
                    {
                        // Any failure while building or checking the LDAP entry counts as
                        // unreachable. Only errors outside this inner block, such as an
                        // impersonation failure, become faults.
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetRemoteFile {0}", srcDomain, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetCachedDomainsList(string[] domainList)
        {
            return ADServices.GetCachedDomainsList(domainList);
        }

        /// <summary>
        /// Looks up domain controller information, first by a fixed identifier string and then, if
        /// that lookup throws, by the real machine name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DomainControllerInfo GetDomainControllerInfoOfLocalComputer()
        {
            try
            {
                LogHelper.LogInfo("Client is requesting DomainControllerInfo object.");

                string machineName = "{55765F5D-0B31-4B38-BAC1-BE2705188140}";
                DomainControllerInfo domainInfo;
                try
                {
                    domainInfo = ADReadManager.GetDomainControllerInfo(machineName);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("RemoteDeployerServices.GetDomainControllerInfoOfLocalComputer: Error occured while resolving local computer machine name (not using 'localhost'). Machine name = {0}.\r\nException: {1}", machineName, Environment.MachineName, ex);
                    // On the fallback path an empty Environment.MachineName ends the call with a
                    // formatted error instead of a second lookup.
                    machineName = Environment.MachineName;
                    if (String.IsNullOrEmpty(machineName))
                        throw new FormattedException(Resources.Resources.MachineNameResolveErrorMessage);
                    domainInfo = ADReadManager.GetDomainControllerInfo(machineName);
                }

                // A null result from either lookup is treated as an error, so callers that return
                // normally always receive a non-null object.
                if (domainInfo == null)
                    throw new FormattedException(Resources.Resources.DCInfoEmptyError, new object[] { machineName });

                LogHelper.LogInfo("Resultant DomainControllerInfo object successfuly readed for domain of request machine '{0}'. Name for the domain received is '{1}'.", machineName, domainInfo.DomainName ?? "NULL");
                return domainInfo;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerServices: Exception before sending answer to redirector about DomainControllerInfo: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier reading session with a new ADReadManager for this request and
        /// resets the per-domain counters. It then returns the first chunk.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetADEntitiesResponse GetActiveDirectoryMemberFromRemote(GetADEntitiesRequest request)
        {

            adReadManager = new ADReadManager(request);
            adReadManager.StartReading();
            // Starts empty, with capacity sized to the number of requested domains. GetNextChunk
            // adds to it as chunks are returned.
            domainEntryCounts = new Dictionary<string, long>(request.DomainsToRead.Count);
            // The first chunk is taken only after a fixed 5000 ms pause following StartReading.
            System.Threading.Thread.Sleep(5000);
            return GetNextChunk();
        }

        /// <summary>
        /// Returns the next available chunk of entities together with the accumulated status
        /// messages. It depends on the fields set by GetActiveDirectoryMemberFromRemote. The client
        /// keeps calling until FetchCompleted is true.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetADEntitiesResponse GetNextChunk()
        {
            var adChunk = adReadManager.GetNextAvailableChunk();

            GetADEntitiesResponse gadResponse = new GetADEntitiesResponse();
            if (adChunk != null)
            {
                // A chunk that carries entities never sets FetchCompleted. Completion is reported
                // only on a call that returns no entities while the reader status is Stopped.
                if (adChunk.HasEntity)
                {
                    gadResponse.ADEntities = new List<ADEntity>();

                    gadResponse.ADEntities.AddRange(adChunk.GetEntities());

                    var domain = adChunk.DomainName;

                    // Keeps a running total per domain for the status message. Example: chunks of
                    // 100 and then 50 entities for "corp" produce the messages "Returning 100…"
                    // and then "Returning 150 entities for domain corp".
                    if (!domainEntryCounts.ContainsKey(domain))
                        domainEntryCounts.Add(domain, gadResponse.ADEntities.Count);
                    else
                        domainEntryCounts[domain] += gadResponse.ADEntities.Count;

                    adReadManager.AddStatusMessage(ADStatusMessageType.Info, String.Format("Returning {0} entities for domain {1}", domainEntryCounts[domain], domain));
                }
                else if (adReadManager.ReadStatus == ADReadManagerStatus.Stopped)
                {
                    gadResponse.FetchCompleted = true;
                }

                // The entities have already been copied into the response list above, so clearing
                // the chunk does not empty what is sent.
                adChunk.Clear();
            }
            else if (adReadManager.ReadStatus == ADReadManagerStatus.Stopped)
            {
                gadResponse.FetchCompleted = true;
            }

            // Status messages are attached to every response, including empty ones, so the client
            // sees progress while it polls.
            gadResponse.ADStatusMessages = adReadManager.GetStatusMessages();

            return gadResponse;
        }

        /// <summary>
        /// Lists the local users and groups through the WinNT provider and maps each to an ADEntity
        /// with its string SID and a "domain\name" identifier.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetUsersAndGroupsOfLocalComputer()
        {
            List<ADEntity> ret = new List<ADEntity>(0);
            try
            {
                string machineName = Environment.MachineName;
                LogHelper.LogInfo("GetUsersAndGroupsOfLocalComputer (exe side) is using machine name = {0}", machineName);
                
                using (var root = new DirectoryEntry(String.Format("WinNT://{0},Computer", machineName)))
                {
                    // The schema filter limits the enumeration to user and group objects.
                    root.Children.SchemaFilter.AddRange(new[] { ADObjTypesAndNames.S_TYPE_USER, ADObjTypesAndNames.S_TYPE_GROUP });

                    foreach (DirectoryEntry userOrGroup in root.Children)
                    {
                        object objSid = userOrGroup.Properties["objectSID"].Value;
                        bool isGroup = (String.Compare(userOrGroup.SchemaClassName, ADObjTypesAndNames.S_TYPE_GROUP, true, CultureInfo.InvariantCulture) == 0);
                        // When the objectSID value is not a string, the account name falls back to
                        // the entry's name. The Description value goes into the email slot of
                        // ADEntity.
                        string accountName = (objSid as string) ?? userOrGroup.Name;
                        string emailAddress = userOrGroup.Properties["Description"].Value as string;

                        string strSid = ADServices.ConvertSidToStringSid((byte[])userOrGroup.Properties["objectSID"].Value);
                        string domainForGUIDOrSID = root.Name;

                        // Well-known SIDs are keyed under the built-in domain name instead of the
                        // computer name.
                        if (ADServices.IsWellKnownSid(strSid))
                        {
                            domainForGUIDOrSID = ADObjTypesAndNames.S_BUILTIN_DOMAIN_NAME;
                        }

                        // Example: user "Admin" on computer "SRV01" gives "SRV01\Admin". A
                        // well-known group uses the built-in domain name as its prefix instead.
                        string sourceXmlGuid = String.Format("{0}\\{1}", domainForGUIDOrSID, userOrGroup.Name);
                        ADEntity adEntity = new ADEntity(strSid, "", sourceXmlGuid, accountName, emailAddress, isGroup);
                        ret.Add(adEntity);
                    }
                }
                LogHelper.LogInfo("Retrieved the following number of members from local-computer: {0}", ret.Count);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error while trying to retrieve data about local computer users and groups. Exception: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            return ret;
        }


        /// <summary>
        /// Opens the web by URL, converts it for transport and adds role XML unless the web reports
        /// external security.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetWebResponse GetWeb(GetWebRequest request)
        {
            SPWeb web = null;
            try
            {
                // An empty or null URL is rejected with ArgumentOutOfRangeException, which the
                // catch below turns into a fault.
                if (!String.IsNullOrEmpty(request.Url))
                {
                    web = DeployerHelpers.OpenWebByUrl(request.Url);
                }
                else
                    throw new ArgumentOutOfRangeException(Resources.Resources.InvalidUrlRequest);

                GetWebResponse response = new GetWebResponse();

                response.Web = WebConverter.ConvertWeb(web);

                if (!HasExternalSecurity(web))
                {
                    if (web.Roles != null && web.Roles.Count > 0)
                    {
                        SPRoleCollection roles = web.Roles;
                        // The user and group lists are filled in role enumeration order, so entry
                        // i of each list belongs to the same role in RolesXml.
                        response.RolesGroupsXmlCollection = new List<string>(roles.Count);
                        response.RolesUsersXmlCollection = new List<string>(roles.Count);
                        response.RolesXml = roles.Xml;
                        foreach (SPRole role in roles)
                        {
                            response.RolesUsersXmlCollection.Add(role.Users.Xml);
                            response.RolesGroupsXmlCollection.Add(role.Groups.Xml);
                        }
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetWeb {0}", (request != null) ? (request.Url ?? "NULL") : "NULL URL!", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure, including when no web was opened.
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Collects every compatible farm feature definition, with titles, dependencies and element
        /// XML localized to the given LCID.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RSFeature> GetFeatures(uint lcid)
        {
            var ret = new List<RSFeature>();
            Dictionary<Guid, RSFeature> customFeatures = new Dictionary<Guid, RSFeature>();
            try
            {
                var featureDefinitions = SPFarm.Local.FeatureDefinitions;
                // An LCID that maps to no culture throws here, outside the per-feature try, so the
                // whole call faults.
                CultureInfo workingCulture = CultureInfo.GetCultureInfo((int)lcid);
                var utilities = DataUtils.GetIOC<IUtilities>();
                foreach (SPFeatureDefinition featureDef in featureDefinitions)
                {
                    // Each feature is read inside its own try block, so one unreadable definition
                    // is logged and skipped instead of ending the enumeration.
                    try
                    {
                        if (!utilities.FeatureIsCompatible(featureDef))
                            continue;
                        // The dictionary exists only to skip a feature Id that was already added.
                        // The first definition seen wins.
                        if (customFeatures.ContainsKey(featureDef.Id)) //no doubles
                            continue;
                        var featureData = new RSFeature
                                             {
                                                 FeatureId = featureDef.Id,
                                                 Title = featureDef.GetTitle(workingCulture),
                                                 Scope = featureDef.Scope.ToString(),
                                                 Description = featureDef.GetDescription(workingCulture),
                                                 IsHidden = featureDef.Hidden,
                                                 Version = featureDef.Version.ToString(),
                                                 SolutionId = featureDef.SolutionId,
                                                 ActivateOnDefault = featureDef.ActivateOnDefault,
                                                 AutoActivateInCentralAdmin = featureDef.AutoActivateInCentralAdmin,
                                                 ReceiverAssembly = featureDef.ReceiverAssembly,
                                                 ReceiverClass = featureDef.ReceiverClass,
                                                 RootDirectory = featureDef.RootDirectory
                                             };
                        // Only dependency feature Ids are kept; other dependency properties are
                        // not sent.
                        var dependencies = new List<Guid>(featureDef.ActivationDependencies.Count);
                        foreach (SPFeatureDependency dependency in featureDef.ActivationDependencies)
                            dependencies.Add(dependency.FeatureId);
                        featureData.Dependencies = dependencies.ToArray();

                        //elements definition
                        SPElementDefinitionCollection elementDefinitions = featureDef.GetElementDefinitions(workingCulture);
                        List<String> elements = new List<string>(elementDefinitions.Count);
                        foreach (SPElementDefinition spElementDefinition in elementDefinitions)
                        {
                            elements.Add(spElementDefinition.XmlDefinition.OuterXml);
                        }
                        featureData.ElementDefinitions = elements.ToArray();

                        ret.Add(featureData);
                        customFeatures.Add(featureData.FeatureId, featureData);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Error while reading feature data. Skipping to the next feature. Error: {0}, feature id: {1}, lcid = {2}", featureDef.Id, lcid, ex);
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error while reading feature data, for lcid = {0}. Error: {1}", lcid, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                customFeatures = null;
                ret = null;
            }
        }

        /// <summary>
        /// Finds the feature's ListInstance element whose Type and ServerTemplate match the
        /// request, then parses it together with the list schema XML.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RSListTemplate GetFeatureListTemplate(Guid featureId, string listTemplateName, int serverTemplate,
                                                            uint lcid)
        {
            var goodListTemplateName = String.Empty;
            var goodServerTemplate = 0;
            XmlNode goodElementDef = null;

            try
            {
                var feature = SPFarm.Local.FeatureDefinitions[featureId];
                var myEnum = feature.GetElementDefinitions(CultureInfo.GetCultureInfo((int)lcid)).GetEnumerator();
                while (myEnum.MoveNext())
                {
                    var elementDef = (SPElementDefinition)myEnum.Current;
                    if (string.Compare(elementDef.ElementType, ListConsts.sListInstanceNodeName, true) != 0)
                        continue;
                    // A missing ServerTemplate attribute reads as -1, so such an element matches
                    // only a request that passes -1.
                    goodServerTemplate = XmlUtils.GetNodeAttrInt(elementDef.XmlDefinition, ListConsts.sServerTemplateAttributeName, -1);
                    goodListTemplateName = XmlUtils.GetNodeAttrStr(elementDef.XmlDefinition, ListConsts.sTypeAttributeName);
                    // The Type comparison ignores case. The loop stops at the first element that
                    // matches both Type and ServerTemplate.
                    if (String.Compare(goodListTemplateName, listTemplateName, true) != 0)
                        continue;
                    if (goodServerTemplate != serverTemplate)
                        continue;
                    goodElementDef = elementDef.XmlDefinition;
                    break;
                }

                // The schema is fetched whether or not a matching element was found. With no
                // match, goodElementDef stays null when it is passed to ParseListTemplate.
                var schema = DataUtils.GetIOC<IUtilities>().RetrieveFeatureListTemplateSchemaXml(featureId, listTemplateName, lcid);

                return ParseListTemplate(featureId, goodElementDef, schema.DocumentElement, lcid);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error while reading feature list template data. listTemplateName = {0}\tserverTemplate = {1}\tfeatureId = {2}\r\nError: {3}",
                    listTemplateName, serverTemplate, featureId, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns the web part zone Id in slot 0 and the web part order in slot 1 from the page
        /// file's properties. Either slot stays null when the property is absent.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
        {
            var ret = new string[2];
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                var file = web.GetFile(pageUrl);
                if (file.Properties[SPBuiltInFieldId.WebPartZoneID.ToString()] != null)
                    ret[0] = file.Properties[SPBuiltInFieldId.WebPartZoneID.ToString()].ToString();
                if (file.Properties[SPBuiltInFieldId.WebPartOrder.ToString()] != null)
                    ret[1] = file.Properties[SPBuiltInFieldId.WebPartOrder.ToString()].ToString();
            }
            catch (Exception)
            {
                // Failures do not raise a fault. The array is returned with whatever slots were
                // filled before the error, and the finally block still disposes the web.
                return ret;
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return ret;
        }

        #endregion
    }
}
