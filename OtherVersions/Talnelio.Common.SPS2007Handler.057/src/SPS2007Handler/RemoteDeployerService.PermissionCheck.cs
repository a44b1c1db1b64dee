/*
 * Builds a permission and configuration report for the current Windows identity on a SharePoint
 * farm and returns it as a CheckPermissionResult. Two forwarding overloads of
 * SetListItemProperties sit beside it. CheckPermissions runs a fixed series of independent probes:
 * group membership, the local administration web application and its first site's groups, the
 * application pool, the configuration database, and web application policies. Each probe has its
 * own try/catch, so a failure is recorded in the shared res object and the later probes still run.
 * Res starts with Success true; some failing probes set it to false, but the membership and
 * database-field probes never do.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPSRH;
using Talnelio.Common.SPSRH.SDC;
using System.Reflection;
using Microsoft.SharePoint;
using Talnelio;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region Implementation of IRemoteDeployer
		/// <summary>
		/// With impersonation allowed, the identity read below is the caller only when the client
		/// and configuration request impersonation; otherwise it is the service process account.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public CheckPermissionResult CheckPermissions()
		{
			// Only used by the early return in the outermost catch, where it is set to the same
			// res object.
			CheckPermissionResult result=null;
			CheckPermissionResult res = new CheckPermissionResult();
			res.Success = true;
			try
			{
				LogHelper.LogPermissionEntry(res, StringTable.zm(10119), new object[0]);
				string username=System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				LogHelper.LogPermissionEntry(res, StringTable.zm(8491), new object[]{username});
				try
				{
					// The membership checks only log a found or not-found message; an exception
					// from any lookup is caught below and leaves Success unchanged.
					UserManager ugm = new UserManager();
					if (ugm.FindUserInGroup(username, StringTable.zm(10226)))
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(10211), new object[]{username});
					}
					else
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(10017), new object[]{username});
					}
					if (ugm.FindUserInGroup(username, StringTable.zm(10091)))
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(10077), new object[]{username});
					}
					else
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(9874), new object[]{username});
					}
					// Unlike the two checks above, this one tests a fixed account name from the
					// string table rather than username, against the same group as the previous
					// check.
					if (ugm.FindUserInGroup(StringTable.zm(9939), StringTable.zm(10091)))
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(9932), new object[]{username});
					}
					else
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(9847), new object[]{username});
					}

				}
				catch (Exception ex)
				{
					LogHelper.LogPermissionEntry(res, StringTable.zm(9662), new object[]{ex});
				}
				// This read sits outside the inner try blocks, so an exception here reaches the
				// outermost catch, which marks failure and returns at once.
				SPAdministrationWebApplication wa = SPAdministrationWebApplication.Local;
				try
				{
					// A null wa is turned into an exception so the catch below adds an Error and
					// clears Success; the application pool probe later skips itself when wa is
					// null.
					if (wa == null)
						throw new NullReferenceException(StringTable.zm(9719));
					LogHelper.LogPermissionEntry(res, StringTable.zm(9669), new object[]{wa.Version});
					try
					{
						// The major build version picks which non-public field name to read: 14,
						// 15 and 16 share one name, and any other value, such as 12, takes the
						// default name.
						int farmBuildVersionMajor=SPFarm.Local.BuildVersion.Major;
						string TypeField;
						switch (farmBuildVersionMajor)
						{
							case 14:
							case 15:
							case 16:
								TypeField = StringTable.zm(9495);
								break;
							default:
								TypeField = StringTable.zm(9486);
								break;

						}
						// Reflection goes two base types up from the runtime type of
						// ApplicationPools and reads an instance field by name. The 'as' cast
						// gives null for a non-SPDatabase value, which is skipped silently, while
						// a missing field makes GetValue throw into the catch below.
						SPDatabase dbconfig = ((SPWebApplication)wa).WebService.ApplicationPools.GetType().BaseType.BaseType.GetField(TypeField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(((SPWebApplication)wa).WebService.ApplicationPools) as SPDatabase;
						if (dbconfig != null)
						{
							LogHelper.LogPermissionEntry(res, StringTable.zm(9574), new object[]{dbconfig.DatabaseConnectionString});
						}
					}
					catch (Exception ex)
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(9407), new object[]{ex});
					}
					// Indexing the first site throws if the collection is empty, which lands in
					// the catch further down as an Error with Success false.
					SPSite site = wa.Sites[0];
					try
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(9345), new object[]{site.Url});
						LogHelper.LogPermissionEntry(res, StringTable.zm(9441), new object[0]);
						SPWeb preWeb = site.RootWeb;
						try
						{
							try
							{
								// Each group's name and its users' XML go in as separate entries;
								// a failure while enumerating adds a Warning with the site URL and
								// leaves Success unchanged.
								foreach (SPGroup group in preWeb.Groups)
								{
									LogHelper.LogPermissionEntry(res, StringTable.zm(9275), new object[]{group.Name});
									LogHelper.LogPermissionEntry(res, group.Users.Xml, new object[0]);
								}
							}
							catch (Exception ex)
							{
								LogHelper.LogInfo(StringTable.zm(9244), new object[]{site.Url, ex});
								res.AddEntry(LogEntryType.Warning, StringTable.zm(9244), new object[]{site.Url});
							}
						}
						finally
						{
							// Nested finally blocks release RootWeb and site even when group
							// enumeration throws.
							if (preWeb != null)
							{
								preWeb.Dispose();
							}
						}
					}
					finally
					{
						if (site != null)
						{
							site.Dispose();
						}
					}
				}
				catch (Exception ex)
				{
					res.Success = false;
					res.AddEntry(LogEntryType.Error, StringTable.zm(9318), new object[]{ex});
				}
				try
				{
					String strInfo=String.Empty;
					if (wa != null)
					{

						// The fragments are concatenated into one entry; if any property read
						// throws, the partial string is discarded, a Warning is added and Success
						// becomes false.
						SPApplicationPool appPool=wa.ApplicationPool;

						strInfo = StringTable.zm(11232);
						strInfo += String.Format(StringTable.zm(11153), appPool.Name);
						strInfo += String.Format(StringTable.zm(11184), appPool.CurrentIdentityType);
						strInfo += String.Format(StringTable.zm(11121), appPool.Username);
						strInfo += String.Format(StringTable.zm(11048), appPool.IsCredentialDeploymentEnabled);
						strInfo += String.Format(StringTable.zm(11139), appPool.IsCredentialUpdateEnabled);
						strInfo += String.Format(StringTable.zm(11065), appPool.Version);
						LogHelper.LogPermissionEntry(res, strInfo, new object[0]);
					}
				}
				catch (Exception ex)
				{
					res.Success = false;
					res.AddEntry(LogEntryType.Warning, StringTable.zm(11119), new object[]{ex});
				}
				try
				{
					String strInfo=String.Empty;
					SPGlobalAdmin admin = new SPGlobalAdmin();
					// Disposes admin after the configuration database details are read, including
					// when a property getter throws.
					using (admin) {
						SPConfigDatabase dbconfig = admin.ConfigDatabase;
						strInfo = StringTable.zm(10976);
						strInfo += String.Format(StringTable.zm(11153), dbconfig.Name);
						strInfo += String.Format(StringTable.zm(10992), dbconfig.Server);
						strInfo += String.Format(StringTable.zm(10883), dbconfig.UserName);
						strInfo += String.Format(StringTable.zm(10955), dbconfig.WindowsAuthentication);
						strInfo += String.Format(StringTable.zm(11065), dbconfig.Version);
						LogHelper.LogPermissionEntry(res, strInfo, new object[0]);
					}

				}
				catch (Exception ex)
				{
					res.Success = false;
					LogHelper.LogPermissionEntry(res, StringTable.zm(10796), new object[]{ex});
				}
				try
				{
					var webs=SPWebService.ContentService.WebApplications;
					if (webs == null)
					{
						res.AddEntry(LogEntryType.Error, StringTable.zm(10863), new object[0]);
						// A null collection adds an Error and then throws, so the catch also adds
						// a Warning and clears Success.
						throw new NullReferenceException(StringTable.zm(10681));
					}
					LogHelper.LogPermissionEntry(res, StringTable.zm(10665), new object[0]);
					// An empty collection only logs a message; the loop below then runs zero
					// times.
					if (webs.Count <= 0)
					{
						LogHelper.LogPermissionEntry(res, StringTable.zm(10739), new object[0]);
					}
					foreach (var webApp in webs)
					{
						// These are declared per web application, so one application's policies
						// never carry over to the next.
						SPPolicy.SPPolicyRoleBindingCollection policyBindings=null;
						bool denyWerite=false;
						bool denyAll=false;
						string policies=String.Empty;
						foreach (SPPolicy policy in webApp.Policies)
						{
							policies += String.Format(StringTable.zm(10709), policy.UserName, policy.PolicyRoleBindings);
							// The comparison ignores case; if several policies match username, the
							// bindings of the last one win.
							if (String.Compare(username, policy.UserName, true) == 0)
							{
								policyBindings = policy.PolicyRoleBindings;
							}
						}
						LogHelper.LogPermissionEntry(res, StringTable.zm(10550), new object[]{webApp.DisplayName, policies});
						
						if (policyBindings == null)
						{
							LogHelper.LogPermissionEntry(res, StringTable.zm(10496), new object[]{username});
							LogHelper.LogPermissionEntry(res, StringTable.zm(10600), new object[]{username, webApp.DisplayName});
						}
						else
						{
							foreach (var polRole in policyBindings)
							{
								if (((SPPolicyRole)polRole).Type == SPPolicyRoleType.DenyAll)
								{
									denyAll=true;
								}
								if (((SPPolicyRole)polRole).Type == SPPolicyRoleType.DenyWrite)
								{
									denyWerite=true;
								}
							}
							// The four checks cover each flag combination once. Both flags add
							// Information, either flag alone adds a Warning, and neither logs the
							// same message used when no policy matched. For example, bindings
							// holding only DenyWrite pass just the third check.
							if (denyWerite && denyAll)
							{
								res.AddEntry(LogEntryType.Information, StringTable.zm(10475), new object[]{username, webApp.DisplayName});
							}
							if (denyAll)
							{
								if (denyWerite == false)
								{
									res.AddEntry(LogEntryType.Warning, StringTable.zm(10283), new object[]{username, webApp.DisplayName});
								}
							}
							if (denyWerite && denyAll == false)
							{
								res.AddEntry(LogEntryType.Warning, StringTable.zm(10310), new object[]{username, webApp.DisplayName});
							}
							if (denyAll == false)
							{
								if (denyWerite == false)
								{
									LogHelper.LogPermissionEntry(res, StringTable.zm(10600), new object[]{username, webApp.DisplayName});
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					res.Success = false;
					res.AddEntry(LogEntryType.Warning, StringTable.zm(12273), new object[]{ex});
				}
			}
			catch(Exception ex) {
				// Catches what the inner blocks do not, such as a failure reading the current
				// identity or the local administration web application.
				res.AddEntry(LogEntryType.Error, StringTable.zm(12082), new object[]{ex});
				res.Success=false;
				result = res;
				return result;
			}
			return res;
			
		}
		public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties)
		{
			// Forwards with false as the last argument of the seven-parameter overload below.
			SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false);
		}
		public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool optionUseLinkResolverService)
		{
			// Inserts false ahead of optionUseLinkResolverService and forwards to the
			// eight-parameter overload.
			SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false, optionUseLinkResolverService);
		}
		#endregion
	}
}
