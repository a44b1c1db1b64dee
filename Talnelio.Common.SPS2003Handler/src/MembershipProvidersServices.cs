/*
 * Loads users and groups from named membership providers into one shared synchronized collection,
 * either on the caller's thread or on a background thread. Each provider is queried through the
 * manager's remote service, and its entries are converted to group or user objects. The collection
 * is started before reading and always gets SetMembershipProviders afterwards.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2003Handler
{
	public static class MembershipProvidersServices
	{
		#region Constructor and Fields

		private const string MPLOG = "MembershipProvidersServicesServices";

		static MembershipProvidersServices()
		{
			Log.SetSeparateLogFile(MPLOG, MPLOG);
		}

		#endregion
		#region GetUsersOfMembershipProviders

		/// <summary>
		/// Takes string[] rather than IEnumerable so ThreadHelper can invoke the public method with
		/// the async overload's arguments.
		/// </summary>
		private delegate void GetUsersOfMembershipProvidersDelegate(SPSContentsManager manager, string[] providersToRead,
																	ADSecurityEntityCollectionSync globalUsers);

		public static void GetUsersOfMembershipProviders(SPSContentsManager manager, IEnumerable<string> providersToRead,
														 ADSecurityEntityCollectionSync globalUsers)
		{
			try
			{
				globalUsers.Start();
				foreach (string provider in providersToRead)
				{
					try
					{
						// A manager that is not an SPS2007ContentsManager throws here and is only
						// logged as a warning, once for each provider.
						List<ADEntity> users = ((SPS2007ContentsManager)manager).RemoteService.GetMembershipProviderUsers(provider);
						if (users.Count > 0)
						{
							List<IADSecurityEntity> usersList = users.ConvertAll(
								ent =>
								{
									IADSecurityEntity result;
									// An entity flagged IsGroup keeps its description; users are
									// built without one.
									if (ent.IsGroup)
										result = new ADGroup(ent.DisplayName, ent.LoginName, ent.Description, ent.Sid, ent.Email);
									else
										result = new ADUser(ent.DisplayName, ent.LoginName, ent.Sid, ent.Email);
									return result;
								}
								);
							globalUsers.AddRange(usersList, true);
						}
					}
					catch (Exception ex)
					{
						// One failing provider does not stop the rest from being read.
						Log.WriteLine(LogLevel.Warn,MPLOG, "Failed retrieving users from provider '{0}'.", provider,ex);
					}
				}
			}
			catch (Exception ex)
			{
				string strProviders = string.Join(", ", providersToRead);
				Log.WriteLine(MPLOG,"Error occurred in GetUsersOfDomainsAsync. Providers: {0}", strProviders,ex);
			}
			finally
			{
				// Runs even when enumerating the providers throws, so the collection is finished
				// on every path.
				globalUsers.SetMembershipProviders();
			}
		}

		public static void GetUsersOfMembershipProvidersAsync(SPSContentsManager manager, string[] providersToRead, ADSecurityEntityCollectionSync globalUsers)
		{
			// Returns once the thread is started, before any users are loaded.
			ThreadHelper th = new ThreadHelper(new GetUsersOfMembershipProvidersDelegate(GetUsersOfMembershipProviders), manager, providersToRead, globalUsers);
			th.Start();
		}

		#endregion
	}
}
