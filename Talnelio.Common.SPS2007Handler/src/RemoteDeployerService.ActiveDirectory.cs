/*
 * Exposes Active Directory, local account and SharePoint reads as WCF operations, each logging a
 * failure and rethrowing it as FaultException<ExceptionDetail> so the client receives the error
 * detail. Chunked directory reads share state across calls: GetActiveDirectoryMemberFromRemote
 * creates the ADReadManager in DirectoryReader and resets the per-domain counters in SizeByName,
 * and GetNextChunk then drains that reader one batch per call. IsAdReachable may impersonate the
 * given account and, when no domain is given, falls back to
 * GetDomainControllerInfoOfLocalComputer. GetWeb, GetFeatures and GetFeatureListTemplate turn farm
 * and site objects into serializable responses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using DirectoryServices = System.DirectoryServices;
using Talnelio.Common.ActiveDirectory;
using System.Threading;
using System.Security.Principal;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Get a file from the Resources folder of the web server extensions location.</summary>
		/// <param name="remoteFileName">full or Resources-relative path to requested file.</param>
		/// <returns>file as byte array</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public byte[] GetRemoteFile(string remoteFileName)
		{
			try
			{
			 // The path is resolved and checked before anything is read, so a rejected path never
			 // reaches CompressorHelper.CompressFile.
			 return CompressorHelper.CompressFile(GetPathInResourcesFolder(remoteFileName));
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Remote Exception >> Unable to get file {0} >> {1}", remoteFileName ?? "NULL", ex);
				// This also wraps the UnauthorizedAccessException from the path check, so the
				// client sees a fault rather than a dropped channel.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Resolves a caller-supplied path against the Resources folder of the web server
		/// extensions location, where the client's resource reader lists the *.resx files, and
		/// rejects anything that lands outside it, such as "..\x" or an absolute path elsewhere,
		/// which Path.Combine would otherwise let replace the base.
		/// </summary>
		private string GetPathInResourcesFolder(string relativePath)
		{
			string baseFolder = Path.GetFullPath(Path.Combine(GetWebServerExtensionLocation(), "Resources"));
			// The trailing separator stops the prefix test from matching a sibling folder: without
			// it, "...\Resources2\a.resx" would start with "...\Resources" and pass.
			if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				baseFolder += Path.DirectorySeparatorChar;

			string fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
			// Example: with base "C:\ext\Resources\", "..\x" resolves to "C:\ext\x", which fails
			// this test and throws.
			if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException("Requested file is outside the Resources folder.");

			return fullPath;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool IsAdReachable(string username, string password, string srcDomain)
		{
			try
			{ bool is_new_auth = !String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password);
				// The using block disposes the UserImpersonation on every exit path, including the
				// early returns inside it.
				using (UserImpersonation windowsImpersonation = new UserImpersonation())
				{ if (is_new_auth)
					{ windowsImpersonation.ImpersonateUser(srcDomain, username, password);
				  }
					// With no domain given, the domain of the local machine's controller is used;
					// a failed or null lookup means the directory cannot be reached, so false is
					// returned rather than a fault.
					if (String.IsNullOrEmpty(srcDomain))
					{ DomainControllerInfo dci;
						// GetDomainControllerInfoOfLocalComputer turns all its failures into
						// FaultException, so this catch covers every lookup failure.
						try
						{ dci = GetDomainControllerInfoOfLocalComputer();
						}
						catch (FaultException)
						{ return false;
						}
						if (dci == null)
							return false;
						srcDomain = dci.DomainName;
					}
					// Any error while building the LDAP entry or checking permissions counts as
					// unreachable; only failures outside this block, such as a failed
					// ImpersonateUser, become faults.
					try
					{ return ADServices.CheckPermissionsThread(new DirectoryServices.DirectoryEntry("LDAP://" + srcDomain));
					}
					catch
					{ return false;
					}
				}
			}
			catch (Exception ex)
			{ LogHelper.LogMessage("IsAdReachable >> Unable to access Ad with srcDomain:{0} >> {1}", srcDomain, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Filters given domain list using all the domains cached on local machine. </summary>
		/// <param name="domainList">given domain list</param>
		/// <returns>filtered domain list</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string[] GetCachedDomainsList(string[] domainList)
		{
			// Unlike the other operations, this call is not logged or wrapped; any exception
			// passes straight to WCF.
			return ADServices.GetCachedDomainsList(domainList);
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public DomainControllerInfo GetDomainControllerInfoOfLocalComputer()
		{
			try
			{
				LogHelper.LogMessage("Trying to get DC from machine.", new object[0]);
				// The first lookup uses this fixed name; any failure falls back to the local
				// machine name, and an error in that second attempt reaches the outer catch.
				string serverMachine = "DCMachineName";
				DomainControllerInfo dci;
				try
				{
					dci = ADReadManager.GetDomainControllerInfo(serverMachine);
				}
				catch (Exception ex)
				{
					LogHelper.LogMessage("Error retrieving domain from machine {0}, retrying with machine {1}:{2}", serverMachine, Environment.MachineName, ex);

					serverMachine = Environment.MachineName;
					if (string.IsNullOrEmpty(serverMachine))
					{
						throw new DeployerException("Could not retrieve DC from enviroment variable.");
					}

					dci = ADReadManager.GetDomainControllerInfo(serverMachine);
				}
				// A lookup can return null without throwing, so null is turned into an exception
				// and reported as a fault like the other failures.
				if (dci == null)
				{
					throw new DeployerException("Could not get Domain Controller info from Machine {0}.", serverMachine);
				}

				LogHelper.LogMessage("Successfully retrieved DC info from machine {0}: Domain={1}.", serverMachine, dci.DomainName ?? "NULL");
				return dci;
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Unable to read DomainControllerInfo >> {0}", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Reads whole AD specified by the request, starts new reading process in background & sends data in chunks.
		/// Shouldn't use this method to have chunked read, useful for fast ad's otherwise use StartRead+GetNextChunk methods
		/// having separate calls to get data & refresh browser meanwhile.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetADEntitiesResponse GetActiveDirectoryMemberFromRemote(GetADEntitiesRequest request)
		{
			// DirectoryReader and SizeByName are shared with GetNextChunk, which reads both, so
			// this call must come first; a new request replaces the previous reader and resets the
			// counters.
			DirectoryReader = new ADReadManager(request);
			DirectoryReader.StartReading();
			// The capacity is only a hint, one slot per requested domain.
			SizeByName = new Dictionary<string, long>(request.DomainsToRead.Count);
			// The pause gives the background read time to produce a first batch before the first
			// GetNextChunk.
			Thread.Sleep(5000);
			return GetNextChunk();
		}

		/// <summary>
		/// Returns most recent available batch of data from the read.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetADEntitiesResponse GetNextChunk()
		{
			var response = new GetADEntitiesResponse();
			var chunk = DirectoryReader.GetNextAvailableChunk();

			// FetchCompleted is set only when no entities are returned and reading has completed,
			// so a response carrying the last entities never marks completion; the client must
			// call once more.
			if (chunk != null)
			{ if (chunk.HasEntity)
				{ response.ADEntities = new List<ADEntity>();
					response.ADEntities.AddRange(chunk.GetEntities());

					string domainName = chunk.DomainName;
					// Counts add up across calls: chunks of 200 and then 150 for domain A give
					// SizeByName["A"] = 350 and the message "Domain A has 350 members."
					if (SizeByName.ContainsKey(domainName))
						SizeByName[domainName] += response.ADEntities.Count;
					else
						SizeByName.Add(domainName, response.ADEntities.Count);

					DirectoryReader.AddStatusMessage(ADStatusMessageType.NoOfEntitiesInADomain, string.Format("Domain {1} has {0} members.", SizeByName[domainName], domainName));
				}
				else if (DirectoryReader.ReadStatus == GlobalReadStatus.Completed)
					// no more available items, fetch is completed.
					response.FetchCompleted = true;

				// The entities were already copied into the response list, so clearing the chunk
				// does not empty what is returned.
				chunk.Clear(); // free-up memory
			}
			else if (DirectoryReader.ReadStatus == GlobalReadStatus.Completed)
				// no more available items, fetch is completed.
				response.FetchCompleted = true;


			// Status messages go out with every response, including ones with no entities.
			response.ADStatusMessages = DirectoryReader.GetStatusMessages();
			return response;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<ADEntity> GetUsersAndGroupsOfLocalComputer()
		{
			const string UserSchemaClass = "User";

			var members = new List<ADEntity>(0);
			try
			{
				string localMachineName = Environment.MachineName;
				LogHelper.LogMessage("Reading machine users & groups >> {0}", localMachineName);
				// The WinNT provider lists the machine's local accounts, not domain ones, and the
				// schema filter keeps only users and groups.
				using (var rootEntry = new DirectoryServices.DirectoryEntry("WinNT://" + localMachineName))
				{
					rootEntry.Children.SchemaFilter.AddRange(new[] { UserSchemaClass, "Group", });
					foreach (DirectoryServices.DirectoryEntry entry in rootEntry.Children)
					{
						string schemaClassName = entry.SchemaClassName;

						bool isGroup = string.Compare(schemaClassName, "Group", true, CultureInfo.InvariantCulture) == 0;
						object sidValue = entry.Properties["SIDTextValue"].Value;

						// When SIDTextValue is set but is not a string, "as" yields null here
						// rather than falling back to the name.
						string sAMAccountName = (sidValue == null ? entry.Name : sidValue as string);
						string description	= entry.Properties["description"].Value as string;
				
						// A missing or non-byte objectSid makes this cast throw, and the catch
						// below then fails the whole call.
						string stringSid = ADServices.ConvertSidToStringSid((byte[])entry.Properties["objectSid"].Value);
						string domainName = rootEntry.Name;
						if (ADServices.IsWellKnownSid(stringSid))
							domainName = "WellKnown";
						// Names come out as "MACHINE/name", or "WellKnown/name" for well-known
						// SIDs.
						string username = string.Format("{0}/{1}", domainName, entry.Name);
					 // Found a new ADEntity record
					 ADEntity member = new ADEntity(stringSid, "", username, sAMAccountName, description, isGroup);

						members.Add(member);
					}
				}
				LogHelper.LogMessage("Successfully read machine users & groups  >> {0}", members.Count);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Unable GetActiveDirectoryMemberOfLocalComputer >> {0}", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return members;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public GetWebResponse GetWeb(GetWebRequest request)
		{
			SPWeb web = null;

			try
			{
				// A null request throws here as well, and the catch below logs it as "NULL
				// Request!".
				if (string.IsNullOrEmpty(request.Url))
					throw new ArgumentOutOfRangeException("Request.Url");

				web = SharePointHelper.OpenWeb(request.Url);
				GetWebResponse response = new GetWebResponse { Web = UserHelper.Export(web) };

				// Role XML is filled in only when HasExternalSecurity returns false; otherwise the
				// response carries just the exported web.
				if (!HasExternalSecurity(web))
				{
					if (web.Roles != null && web.Roles.Count > 0)
					{
						var roles = web.Roles;
						response.RolesXml = roles.Xml;

						// The two lists run in parallel with the role collection: entry i of each
						// belongs to the i-th role.
						response.RolesUsersXmlCollection = new List<string>(roles.Count);
						response.RolesGroupsXmlCollection = new List<string>(roles.Count);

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
				LogHelper.LogMessage("Unable to GetWeb Request.Url={0} >> {1}",
					(request == null ? "NULL Request!" : request.Url) ?? "NULL Request.Url!",
					ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				// This runs on success and on failure, and web is still null when the URL check or
				// OpenWeb threw.
				SharePointHelper.DisposeWebAndSite(web);
			}
		}

		/// <param name="lcid">Language code identifier - Used for com object creation by name & culture.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<RSFeature> GetFeatures(uint lcid)
		{
			var allFeatures = new List<RSFeature>();
			var cachedIdMaps = new Dictionary<Guid, RSFeature>();
			try
			{
				var definitions = SPFarm.Local.FeatureDefinitions;
				// An lcid that names no culture throws here, before the loop, and fails the whole
				// call.
				CultureInfo culture = CultureInfo.GetCultureInfo((int)lcid);

				var utils = DataUtils.GetIOC<IUtilities>();

				foreach (SPFeatureDefinition fd in definitions)
				{
					try
					{
						if (utils.FeatureIsCompatible(fd) == false)
							continue;

						// Duplicate Ids keep the first definition seen; incompatible definitions
						// are skipped before this check.
						if (cachedIdMaps.ContainsKey(fd.Id))
							continue;

						RSFeature feature = new RSFeature
												{
													FeatureId = fd.Id,
													Title = fd.GetTitle(culture),
													Scope = fd.Scope.ToString(),
													Description = fd.GetDescription(culture),
													IsHidden = fd.Hidden,
													Version = fd.Version.ToString(),
													SolutionId = fd.SolutionId,

													ActivateOnDefault = fd.ActivateOnDefault,
													AutoActivateInCentralAdmin = fd.AutoActivateInCentralAdmin,
													ReceiverAssembly = fd.ReceiverAssembly,
													ReceiverClass = fd.ReceiverClass,
													RootDirectory = fd.RootDirectory,
												};

						var dependencyIds = new List<Guid>(fd.ActivationDependencies.Count);
						foreach (SPFeatureDependency item in fd.ActivationDependencies)
							dependencyIds.Add(item.FeatureId);

						feature.Dependencies = dependencyIds.ToArray();

						// xml content
						SPElementDefinitionCollection elements = fd.GetElementDefinitions(culture);
						var elementDefinitions = new List<string>(elements.Count);
						foreach (SPElementDefinition ed in elements)
							elementDefinitions.Add(ed.XmlDefinition.OuterXml);

						feature.ElementDefinitions = elementDefinitions.ToArray();

						// cached
						cachedIdMaps.Add(feature.FeatureId, feature);

						// out
						allFeatures.Add(feature);
					}
					catch (Exception ex)
					{
						// A failure on one feature drops only that feature; the rest are still
						// returned.
						LogHelper.LogMessage("Error reading feature {0}, Skipping it for lcid {1}>> {2}", fd.Id, lcid, ex);
						continue;
					}
				}

				return allFeatures;
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Unable to GetFeatures >> lcid={0} >> {1}", lcid, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				// Clearing the locals does not affect the list already being returned.
				allFeatures = null;
				cachedIdMaps = null;
			}

		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public RSListTemplate GetFeatureListTemplate(Guid featureId, string listTemplateName, int serverTemplate, uint lcid)
		{
			try
			{
				var definition = SPFarm.Local.FeatureDefinitions[featureId];

				const string AttrName = "Name";
				const string AttrServerTemplate = "ServerTemplate";
				const string ListTemplateType = "ListTemplate";

				string attrName;
				int attrServerTemplate;

				XmlNode xmlNode = null;
				foreach (SPElementDefinition element in definition.GetElementDefinitions(CultureInfo.GetCultureInfo((int)lcid)))
				{
					// Element type and Name are compared case-insensitively, ServerTemplate
					// exactly; a missing ServerTemplate reads as -1, so it matches only a request
					// for -1.
					if (string.Compare(element.ElementType, ListTemplateType, true) != 0)
						continue;

					attrName = XmlUtils.GetNodeAttrStr(element.XmlDefinition, AttrName);

					attrServerTemplate = XmlUtils.GetNodeAttrInt(element.XmlDefinition, AttrServerTemplate, -1);

					if (string.Compare(attrName, listTemplateName, true) != 0)
						continue;

					if (attrServerTemplate != serverTemplate)
						continue;

					// found it!
					xmlNode = element.XmlDefinition;
					// The first matching element wins; if none matches, xmlNode stays null and is
					// still passed to ParseListTemplate.
					break;
				}

				// The schema is fetched whether or not an element matched; a null document fails
				// at DocumentElement and is reported as a fault.
				XmlDocument schemaXml = DataUtils.GetIOC<IUtilities>().RetrieveFeatureListTemplateSchemaXml(featureId, listTemplateName, lcid);

				return ParseListTemplate(featureId, xmlNode, schemaXml.DocumentElement, lcid);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Unable GetFeatureListTemplate >>listTemplateName={0}, ServerTemplate={1}, FeatureId={2} exception {3}",
					listTemplateName, serverTemplate, featureId, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}
	}
}
