/*
 * Exposes service operations that read a resource file, Active Directory reachability and domain
 * data, local accounts, and SharePoint web, role and feature details for a remote caller; many of
 * them log a failure and rethrow it as FaultException<ExceptionDetail>. Reading directory members
 * takes several calls. GetActiveDirectoryMemberFromRemote starts an ADReadManager and returns the
 * first chunk, and the caller then calls GetNextChunk until FetchCompleted is set. Both methods
 * share the adReadManager and domainEntityCounts fields, so GetNextChunk needs a start call first
 * on the same instance. IsAdReachable falls back on GetDomainControllerInfoOfLocalComputer when no
 * domain is given.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Talnelio.Common.SPS2007Handler
{
 public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
 {
 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public byte[] GetRemoteFile (string remoteFileName)
 {
 try
 {
 // Only files inside the Resources folder of the web server extensions location are sent,
 // where the client's resource reader lists the *.resx files it asks for.
 var folder = Path.GetFullPath (Path.Combine (GetWebServerExtensionLocation (), "Resources")) + Path.DirectorySeparatorChar;
 // GetFullPath collapses ".." segments, so the prefix test compares the real target. For example,
 // "..\\web.config" resolves outside the folder and is rejected. The trailing separator on folder
 // keeps a sibling such as "ResourcesX" from passing the test.
 var path = Path.GetFullPath (Path.Combine (folder, remoteFileName));
 if (!path.StartsWith (folder, StringComparison.OrdinalIgnoreCase))
 throw new UnauthorizedAccessException ("Requested file is outside the Resources folder.");
 // The rejection above is caught below like any other error, so the client receives it as a fault.
 return CompressorHelper.CompressFile (path);
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService Method GetRemoteFile Error", remoteFileName ?? "null", e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public bool IsAdReachable (string username, string password, string srcDomain)
 {
 try
 {
 using (var impersonation = new UserImpersonation ())
 {
 // Impersonation happens only when both username and password are given; otherwise the lookup runs
 // under the current identity.
 if (!string.IsNullOrEmpty (username) && !string.IsNullOrEmpty (password))
 {
 var imp = impersonation.ImpersonateUser (srcDomain, username, password);
 }

 // With no domain given, the local computer's domain is used. If no domain controller info is
 // found, the method reports the directory as unreachable.
 if (string.IsNullOrEmpty (srcDomain))
 {
 var doi = GetDomainControllerInfoOfLocalComputer ();
 if (doi == null)
 {
 return false;
 }
 srcDomain = doi.DomainName;
 }

 try
 {
 // Binding to the domain's RootDSE is the reachability test. Any exception here yields false,
 // while failures in the earlier steps reach the outer catch and become faults.
 return ADServices.CheckPermissionsThread (new DirectoryEntry (string.Format ("LDAP://{0}/RootDSE", srcDomain)));
 }
 catch
 {
 return false;
 }
 }
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method IsAdReachable error", srcDomain, e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public string[] GetCachedDomainsList (string[] domainList)
 {
 // Passes the list straight through, with no logging or fault wrapping.
 return ADServices.GetCachedDomainsList (domainList);
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public DomainControllerInfo GetDomainControllerInfoOfLocalComputer ()
 {
 try
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetDomainControllerInfoOfLocalComputer");

 // The lookup is tried first with "localhost", then with the machine name, but only if the first
 // attempt throws. A null result from the first attempt goes straight to the exception below.
 string computerName = "localhost";
 DomainControllerInfo doi;

 try
 {
 doi = ADReadManager.GetDomainControllerInfo (computerName);
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("can't GetDomainControllerInfoOfLocalComputer on '{0}' or '{1}'. Exception {2}",
 computerName, Environment.MachineName, e);

 computerName = Environment.MachineName;
 if (string.IsNullOrEmpty (computerName))
 {
 throw new DeployerException ("Environment.MachineName is null");
 }

 doi = ADReadManager.GetDomainControllerInfo (computerName);
 }

 if (doi == null)
 {
 throw new DeployerException ("can't GetDomainControllerInfoOfLocalComputer on '{0}'", computerName);
 }

 LogHelper.LogInfo ("GetDomainControllerInfoOfLocalComputer {0} finished with {1}", computerName,
 doi.DomainName ?? "null");

 return doi;
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetDomainControllerInfoOfLocalComputer error", e);
 throw new FaultException <ExceptionDetail> (new ExceptionDetail (e), e.Message);
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public GetADEntitiesResponse GetActiveDirectoryMemberFromRemote (GetADEntitiesRequest request)
 {
 // Replaces any earlier reader and per-domain counts, so each new request restarts the progress
 // totals.
 adReadManager = new ADReadManager (request);

 adReadManager.StartReading ();

 domainEntityCounts = new Dictionary <string, long > (request.DomainsToRead.Count);

 // Waits five seconds before taking the first chunk. The first response can still carry no
 // entities, and the caller keeps polling GetNextChunk.
 Thread.Sleep (5000);

 return GetNextChunk ();
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public GetADEntitiesResponse GetNextChunk ()
 {
 var response = new GetADEntitiesResponse ();

 // A null chunk means nothing is ready yet. The response then has no entities, and FetchCompleted
 // is set only if reading has finished.
 var chunk = adReadManager.GetNextAvailableChunk ();

 if (chunk != null)
 {
 if (chunk.HasEntity)
 {
 response.ADEntities = new List <ADEntity > ();

 response.ADEntities.AddRange (chunk.GetEntities ());

 string domainName = chunk.DomainName;

 // Keeps a running total per domain across calls. For example, chunks of 500 and then 300 from
 // "corp" produce the status message "800 objects have been read from domain 'corp'".
 if (domainEntityCounts.ContainsKey (domainName))
 {
 domainEntityCounts [domainName] += response.ADEntities.Count;
 }
 else
 {
 domainEntityCounts.Add (domainName, response.ADEntities.Count);
 }

 adReadManager.AddStatusMessage (ADStatusMessageType.Ok,
 string.Format ("{0} objects have been read from domain '{1}'",
 domainEntityCounts [domainName], domainName));
 }
 else if (adReadManager.ReadStatus == ADReadStatus.Completed)
 {
 // An empty chunk after reading has completed ends the fetch; an empty chunk while reading
 // continues gives an empty, unfinished response.
 response.FetchCompleted = true;
 }

 // The chunk is cleared only after its entities have been copied into the response list.
 chunk.Clear ();
 }
 else if (adReadManager.ReadStatus == ADReadStatus.Completed)
 {
 response.FetchCompleted = true;
 }

 // Status messages are attached to every response, including those without entities.
 response.ADStatusMessages = adReadManager.GetStatusMessages ();

 return response;
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public List <ADEntity > GetUsersAndGroupsOfLocalComputer ()
 {
 var users = new List<ADEntity>(0);

 try
 {
 var computerName = Environment.MachineName;
 LogHelper.LogInfo ("machine Environment.MachineName computerName {0}", computerName);

 var directoryEntry = new DirectoryEntry (string.Format ("WinNT://{0}", computerName));

 try
 {
 // The schema filter limits enumeration of the local WinNT container to users and groups.
 directoryEntry.Children.SchemaFilter.AddRange (new [] {"User", "Group"});

 foreach (DirectoryEntry child in directoryEntry.Children)
 {
 bool isADGroup = string.Compare (child.SchemaClassName, "Group", true, CultureInfo.InvariantCulture) == 0;

 object name = child.Properties ["name"].Value;

 // Falls back to the child's Name when the "name" property has no value.
 string pn = name == null? child.Name : name as string;
 string fullName = child.Properties ["FullName"].Value as string;
 // The binary objectsid value is turned into its string SID form.
 string sid = ADServices.ConvertSidToStringSid ((byte [])child.Properties ["objectsid"].Value);

 string domainOrComputerName = directoryEntry.Name;

 // A child whose SID ADServices reports as well known gets "WinNT" as its prefix instead of the
 // computer name. For example, a user "User1" on computer "SRV1" gives "SRV1/User1", while a
 // well-known group gives "WinNT/<group>".
 if (ADServices.IsWellKnownSid (sid))
 {
 domainOrComputerName = "WinNT";
 }

 string dn = string.Format ("{0}/{1}", domainOrComputerName, child.Name);

 var newADEntity = new ADEntity (sid, "", dn, pn, fullName, isADGroup);

 users.Add (newADEntity);
 }
 }
 finally
 {
 // The WinNT root entry is disposed even if enumeration throws.
 directoryEntry.Dispose ();
 }

 LogHelper.LogInfo ("GetUsersAndGroupsOfLocalComputer return users count {0}", users.Count);
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetUsersAndGroupsOfLocalComputer\r\nError", e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }

 return users;
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public GetWebResponse GetWeb (GetWebRequest request)
 {
 SPWeb web = null;

 try
 {
 // An empty URL is rejected before any web is opened, and the client sees it as a fault.
 if (string.IsNullOrEmpty (request.Url))
 {
 throw new ArgumentOutOfRangeException ("request.Url");
 }

 web = SharePointHelper.OpenWeb (request.Url);

 var response = new GetWebResponse {
  Web = WebMapper.GetDataContractWeb (web)
 };

 // Role XML is gathered only when the web has no external security provider; otherwise the role
 // fields of the response stay unset.
 if (!HasExternalSecurityProvider (web))
 {
 if (web.Roles != null && web.Roles.Count > 0)
 {
 SPRoleCollection spRoles = web.Roles;
 // Both lists are filled in the order of spRoles, so index i in each list refers to the same role
 // as the other.
 response.RolesUsersXmlCollection = new List <string > (spRoles.Count);
 response.RolesGroupsXmlCollection = new List <string > (spRoles.Count);
 response.RolesXml = spRoles.Xml;
 foreach (SPRole r in spRoles)
 {
 response.RolesGroupsXmlCollection.Add (r.Groups.Xml);
 response.RolesUsersXmlCollection.Add (r.Users.Xml);
 }
 }
 }

 return response;
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("exception getting web info for:", request != null? request.Url ?? "null" : "request is null", e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }
 finally
 {
 // Runs after both a normal return and a fault, so the web and its site are released either way.
 SharePointHelper.DisposeWebAndSite (web);
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public List <RSFeature > GetFeatures (uint lcid)
 {
 var features = new List <RSFeature> ();

 // Keyed by feature id so that duplicates are dropped, while features keeps the enumeration order.
 Dictionary <Guid, RSFeature> h = new Dictionary <Guid, RSFeature>();

 try
 {
 SPFeatureDefinitionCollection col = SPFarm.Local.FeatureDefinitions;
 // The lcid selects the culture used for titles, descriptions and element definitions. An lcid
 // that CultureInfo does not know throws and becomes a fault.
 var cultureInfo = CultureInfo.GetCultureInfo ((int)lcid);
 // get the IOC
 IUtilities util = DataUtils.GetIOC <IUtilities > ();

 foreach (SPFeatureDefinition t in col)
 {
 // Each definition has its own try block, so a broken feature is logged and skipped without
 // failing the whole list.
 try
 {
 SPFeatureDefinition def = t;
 if (util.FeatureIsCompatible (def) == false) continue;
 if (h.ContainsKey (def.Id)) continue;

 RSFeature f = new RSFeature ();
 f.FeatureId = def.Id;
 f.Title = def.GetTitle (cultureInfo);
 f.Scope = def.Scope.ToString ();
 f.Description = def.GetDescription (cultureInfo);
 f.IsHidden = def.Hidden;
 f.Version = def.Version.ToString ();
 f.SolutionId = def.SolutionId;
 f.ActivateOnDefault = def.ActivateOnDefault;
 f.AutoActivateInCentralAdmin = def.AutoActivateInCentralAdmin;
 f.ReceiverAssembly = def.ReceiverAssembly;
 f.ReceiverClass = def.ReceiverClass;
 f.RootDirectory = def.RootDirectory;

 var ids = new List <Guid>(def.ActivationDependencies.Count);
 foreach (SPFeatureDependency dep in def.ActivationDependencies)
 {
 ids.Add (dep.FeatureId);
 }
 f.Dependencies = ids.ToArray ();

 // Each element definition is kept as its OuterXml string, in the collection's order.
 SPElementDefinitionCollection ec = def.GetElementDefinitions (cultureInfo);
 var xmlFragments = new List <string > (ec.Count);
 foreach (SPElementDefinition e in ec)
 {
 xmlFragments.Add (e.XmlDefinition.OuterXml);
 }
 f.ElementDefinitions = xmlFragments.ToArray ();

 h.Add (f.FeatureId, f);
 features.Add (f);
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetFatures for {0} lcid {1}\nexception: {2}", t.Id, lcid, e);
 }
 }

 return features;
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetFatures lcid {0}\nexception: {1}", lcid, e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }
 finally
 {
 h = null;
 features = null;
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public RSListTemplate GetFeatureListTemplate (Guid featureId, string listTemplateName, int serverTemplate, uint lcid)
 {
 try
 {
 SPFeatureDefinition def = SPFarm.Local.FeatureDefinitions [featureId];
 CultureInfo cultureInfo = CultureInfo.GetCultureInfo ((int)lcid);
 XmlNode node = null;

 // Takes the first ListTemplate element whose Name matches case-insensitively and whose Type
 // equals serverTemplate. A missing Type reads as -1. If no element matches, node stays null and
 // is passed on as it is.
 foreach (SPElementDefinition e in def.GetElementDefinitions (cultureInfo))
 {
 if (string.Compare (e.ElementType, "ListTemplate", true) != 0) continue;

 string name = XmlUtils.GetNodeAttrStr (e.XmlDefinition, "Name");
 if (string.Compare (name, listTemplateName, true) != 0) continue;

 int st = XmlUtils.GetNodeAttrInt (e.XmlDefinition, "Type", -1);
 if (st != serverTemplate) continue;

 node = e.XmlDefinition;
 break;
 }

 IUtilities util = DataUtils.GetIOC <IUtilities > ();

 // The schema is fetched by feature id, template name and lcid, independently of whether an
 // element matched above.
 XmlDocument schemaXml = util.RetrieveFeatureListTemplateSchemaXml (featureId, listTemplateName, lcid);

 return ParseListTemplate (featureId, node, schemaXml.DocumentElement, lcid);
 }
 catch (Exception e)
 {
 LogHelper.LogInfo ("RemoteDeployerService method GetFeatureListTemplate for \"{0}\" {1} {2}\nexception: {3}",
 listTemplateName, serverTemplate, featureId, e);
 throw new FaultException <ExceptionDetail > (new ExceptionDetail (e), e.Message);
 }
 }

 [OperationBehavior (Impersonation = ImpersonationOption.Allowed)]
 public string[] GetZoneInfoProgId (string siteUrl, string pageUrl)
 {
 // Slot 0 holds MSOSolutionURN and slot 1 holds MSOSolutionID; a slot stays null when its property
 // is absent.
 var arr = new string [2];
 SPWeb web = null;

 try
 {
 web = SharePointHelper.OpenWeb (siteUrl);
 var page = web.GetFile (pageUrl);

 if (page.Properties ["MSOSolutionURN"] != null)
 {
 arr [0] = page.Properties ["MSOSolutionURN"].ToString ();
 }

 if (page.Properties ["MSOSolutionID"] != null)
 {
 arr [1] = page.Properties ["MSOSolutionID"].ToString ();
 }

 return arr;
 }
 catch (Exception)
 {
 // Any failure returns whatever was filled so far, with no logging and no fault.
 return arr;
 }
 finally
 {
 SharePointHelper.DisposeWebAndSite (web);
 }
 }
 }
}
