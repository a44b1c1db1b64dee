/*
 * Connects to a SharePoint 2003 server and works on its content through one web service wrapper
 * per service, all built from the same network configuration. CheckPermissions is the connection
 * check: it finds a reachable server IP through impersonated remote registry access, may start an
 * Active Directory test on a background thread, locates and connects to the configuration
 * database, then verifies the Central Administration site and the virtual servers. Along the way
 * it writes what it learns (IP, SQL instance, admin URL, proxy mode, virtual servers) back into
 * the shared NetworkConfig, so later calls reuse those values. CreateFolder builds a CAML batch
 * for Lists.asmx and re-reads the new item. Several overrides return fixed values without calling
 * the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.Sys;
using Talnelio.Common.Threading;
using Talnelio.DE2.BusinessLogic;
using CalneNia;
using LogLevel=Talnelio.Common.LogLevel;

namespace Talnelio.Common.SPS2003Handler
{
	#region SPS2003 class

	/// <summary>
	/// Handles SPS2003
	/// </summary>
	public partial class SPS2003ContentsManager : SPSContentsManager, Talnelio.Common.SPS2003Handler.ISPS2003ContentsManager
	{
		#region Fields

		private readonly SPS2003ListsWsWrapper _listsWs;
		private readonly SPS2003UserGroupWsWrapper _userGroupWs;
		private readonly SPS2003WebsWsWrapper _websWs;
		private readonly SPS2003SiteDataWsWrapper _siteDataWs;
		private readonly SPS2003PermissionsWsWrapper _permissionsWs;
		private readonly SPS2003AdminWsWrapper _adminWs;
		private readonly SPS2003VersionsWsWrapper _versionsWs;
		private readonly SPS2003ViewsWsWrapper _viewsWs;
		private readonly SPS2003AreaServiceWsWrapper _areasWs;
		private readonly SPS2003WebPartWsWrapper _webpartWs;
		/// <summary>
		/// Listing property set built once, in the static constructor, from a default
		/// AreaListingData, so each instance shares it.
		/// </summary>
		private static readonly PropertyCollection EmptyAreaListingPropertySet;

		#endregion

		#region Construction

		/// <summary>
		/// Every web service wrapper receives the same netConfig, so changes to that configuration
		/// are seen by all of them; IsMOSS and IsSPRemote are cleared because this manager targets
		/// SPS2003.
		/// </summary>
		public SPS2003ContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
			: base(netConfig, globalADUserList)
		{
			this.IsMOSS = false;
			this.IsSPRemote = false;
			_listsWs = new SPS2003ListsWsWrapper(netConfig);
			_userGroupWs = new SPS2003UserGroupWsWrapper(netConfig);
			_websWs = new SPS2003WebsWsWrapper(netConfig);
			_siteDataWs = new SPS2003SiteDataWsWrapper(netConfig);
			_permissionsWs = new SPS2003PermissionsWsWrapper(netConfig);
			_adminWs = new SPS2003AdminWsWrapper(netConfig);
			_versionsWs = new SPS2003VersionsWsWrapper(netConfig);
			_viewsWs = new SPS2003ViewsWsWrapper(netConfig);
			_areasWs = new SPS2003AreaServiceWsWrapper(netConfig);
			_webpartWs = new SPS2003WebPartWsWrapper(netConfig);
		}

		#endregion

		static SPS2003ContentsManager()
		{
			var tmp = new Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs.AreaListingData();
			EmptyAreaListingPropertySet = CreateListingPropertySet(tmp);
		}

		#region SPS2003 Support

		/// <summary>
		/// Returns false without contacting the target, so no incremental update is reported and
		/// itemVersionNumber keeps the value the caller passed in.
		/// </summary>
		public override bool UpdateTargetItemPropertiesIncremental(Talnelio.DE2.BusinessLogic.InfoItem sourceItem, string parentWeb,
											   string parentListId, ListItem convertedItem, bool requireVersionNumberOnly,
											   ref int itemVersionNumber)
		{
			return false;
		}


		/// <summary>
		/// Returns false without any lookup, so no item is ever reported as existing offline here.
		/// </summary>
		public override bool ItemExistsOffline(string parentWeb, string parentList, string parentListId,
											   string uniqueProperty)
		{
			return false;
		}

		/// <summary>
		/// Returns true without fetching or filling anything.
		/// </summary>
		public override bool FetchAndFillTargetListItems(string parentWeb, string parentListUrl, string parentListId, string uniqueProperty) { return true; }
		#endregion

		  /// <summary>
		  /// Returns true when every stage passes and false after logging when any stage throws;
		  /// exceptions never escape. With lite set, the Active Directory test and the virtual
		  /// server checks are skipped.
		  /// </summary>
		  public override bool CheckPermissions(string sharepointBuildVersion, bool lite)
		  {
				// Host name taken from the configured cluster address; it keys Host2ValidIPCache
				// and appears in every message.
				string host = Talnelio.Common.SPS2003Handler.WebUtils.GetHostNameFormFullPath(NetworkConfig.SPS2003ClusterAddress);
				try
				{
					 // Holds the Active Directory test thread so the end of the method can wait
					 // for it or abort it.
					 Talnelio.Common.Threading.ThreadHelper re = null;

					 System.Net.IPAddress currentIP = null;


					 // Registry probing and the AD test run under the SharePoint server
					 // credentials; this impersonation ends before the configuration database
					 // steps.
					 using (UserImpersonation ui = new UserImpersonation())
					 {
						  if (!ui.ImpersonateUser(NetworkConfig.SpsServerCredentials))
						  {
								throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerUserException(
									 "User Impersonation Failed. Check local user rights.", host);
						  }
						  // With no stored IP, every address of the host is probed; otherwise only
						  // the stored IP is rechecked.
						  if (NetworkConfig.SPS2003ClusterIP == null)
						  {
								System.Net.IPAddress address;

								System.Net.IPAddress[] addresses;
								// A literal IP is used as is; a host name is resolved through DNS,
								// which may return several addresses.
								if (!System.Net.IPAddress.TryParse(host, out address))
								{
									 addresses = System.Net.Dns.GetHostEntry(host).AddressList; // We go to the HostName first, since the IP may have changed
								}
								else
								{
									 addresses = new System.Net.IPAddress[1];
									 addresses[0] = address;
								}


								string ipsList = string.Format("Found {0} IP address for server '{1}'", addresses.Length, host);

								foreach (IPAddress thisIp in addresses)
								{
									 ipsList += (string.Format(" - IP: {0}", thisIp));
								}

								this.LogER(ipsList);


								foreach (System.Net.IPAddress ip in addresses)
								{
									 try
									 {
										  // Opening the remote HKLM hive serves as the
										  // reachability and rights probe; the first IP that opens
										  // is kept and the loop stops.
										  using (
												RegistryKey regKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString()))
										  {
												regKey.Close();
										  }
										  currentIP = ip;
										  this.LogER("Succeeded to open Registry of '\\\\{0}' using IP {1}", host, ip);
										  break;
									 }
									 catch (UnauthorizedAccessException ex)
									 {
										  this.LogERWarning(
												"Couldn't open Registry of '\\\\{0}' using IP {1}, please make sure that the user whose credentials you are using has permissions to access the machine's registry..",
												host, ip.ToString(), ex);
									 }
									 catch (Exception ex)
									 {
										  this.LogERWarning("Couldn't open Registry of '\\\\{0}' using IP {1}", host, ip.ToString(), ex);
									 }
								}

								// Reached only when every address failed, which ends the check
								// through the outer catch.
								if (currentIP == null)
								{
									 this.ExecutionReport.AddEntry(
										  ExecutionReportEntryType.Error,
										  "Please make sure that SharePoint is installed on the specified machine and that the user whose credentials you are using has permissions to access the machine's registry");
									 // ReSharper disable NotResolvedInText
									 throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerUserException("Failed connecting to all IPs of '\\\\{0}'", host);
									 // ReSharper restore NotResolvedInText
								}

								// Storing the IP makes later calls take the else branch below.
								NetworkConfig.SPS2003ClusterIP = currentIP; // Since we had no IP, current IP is the new IP.
						  }
						  else
						  {
								// A stored IP that fails the registry probe is only logged at Info
								// level; the method continues with it.
								currentIP = NetworkConfig.SPS2003ClusterIP;

								//check that is a valid IP
								try
								{
									 using (RegistryKey regKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, currentIP.ToString()))
									 {
										  regKey.Close();
									 }
									 Log.WriteLine("SPS2003Handler", String.Format("Succeeded to open Registry of '\\\\{0}' using IP {1}", host, currentIP));
									 if (ExecutionReport != null)
									 {
										  ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																	  String.Format(
																			"Succeeded to open Registry of '\\\\{0}' using IP {1}", host,
																			currentIP));
									 }
								}
								catch (Exception ex)
								{
									 Log.WriteLine("SPS2003Handler",
													  String.Format("Couldn't open Registry of '\\\\{0}' using IP {1} \r\n{2}", host, currentIP,
																	ex.Message));
									 if (ExecutionReport != null)
									 {
										  ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																	  "Couldn't open Registry of '\\\\{0}' using IP {1} \r\n{2}", ex,
																	  host,
																	  currentIP, ex.Message);
									 }
								}
						  }
						  // If we arrive here, all seems to be ok.
						  Host2ValidIPCache[host] = currentIP; // Add this IP to the Cache, asking the registry and all this checking above has cost us enough time..

						  // The AD test starts only on a full check and only when reading AD users
						  // and groups is enabled.
						  if (!lite)
						  {
								if (NetworkConfig.ReadADUsersAndGroups)
								{ //check access to the active directory servers
									 // ADConnectivityTest runs on its own thread with the AD
									 // credential and the server IP; it is awaited near the end of
									 // the method.
									 re = new Talnelio.Common.Threading.ThreadHelper(new ReadADUsersHandler(ADConnectivityTest), NetworkConfig.ActiveDirectoryCredential, currentIP.ToString());
									 re.Start();
									 re.ThrowException();
								}
								else
								{
									 this.LogER("Reading Users and Groups from Active Directory was disabled");
								}
						  }
					 }

					 this.LogER("Connecting to the server...");

					 // Local system information is always logged; remote information is logged
					 // only when the target is a different machine.
					 SPSContentsManagerBase.LogWriteLine("Local System Information:\r\n{0}",
																SystemInformation.DumpCurrentComputerSysInfo());
					 if (
						  !Talnelio.Common.SPS2003Handler.WebUtils.IsTargetSPSisLocalMachine(NetworkConfig))
					 {
						  SPSContentsManagerBase.LogWriteLine("Target Server System Information:\r\n{0}",
																	 SystemInformation.DumpRemoteComputerSysInfo(
																		  NetworkConfig.SPS2003ClusterAddress, NetworkConfig.TargetCredentials));
					 }

					 if (String.IsNullOrEmpty(this.NetworkConfig.WebServerExtensionLocation))
					 {
						  // Filled from the server registry only when no location is configured
						  // yet.
						  this.NetworkConfig.WebServerExtensionLocation = this.WebUtils.GetWebServerExtensionLocationFromRegistry(NetworkConfig.SPS2003ClusterIP);
					 }

					 // The DSN is read from the server registry; a null result ends the check.
					 string configDsn = SQLDbUtils.GetSQLConfigDbDSN(currentIP, NetworkConfig.ResolveSQLServerHostnameToIP);
					 if (configDsn == null)
					 {
						  // ReSharper disable NotResolvedInText
						  throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerUserException("Failed to get ConfigDB DSN from '\\\\{0}'",
																		  currentIP.ToString());
						  // ReSharper restore NotResolvedInText
					 }

					 ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
													 "Succeeded to retrieve information necessary to connect the configuration database");

					 Log.WriteLine("SPS2003Handler",
									  "Succeeded to retrieve ConfigDB DSN from registry of '\\\\{0}' - Connection String: '{1}'",
									  currentIP.ToString(), configDsn);

					 try
					 {
						  // First attempt uses the SQL instance parsed from the DSN exactly as
						  // stored.
						  NetworkConfig.ConfigDbsqlServerInstance = SqlDbUtils.GetServerInstanceFromConnectionStr(configDsn);
						  // 1st try to connect
						  if ((SQLDbUtils.GetConfigDbBoundary(currentIP, 2)) == null)
						  {
								throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("Failed to connect to Configuration Database");
						  }

						  Log.WriteLine("SPS2003Handler", "Successfully connected to Configuration Database");
						  if (ExecutionReport != null)
						  {
								ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																"Successfully connected to Configuration Database");
						  }
					 }
					 catch (Exception ex)
					 {
						  // On failure, a second attempt clears the instance and re-reads the DSN
						  // with the SQL host name resolved to an IP.
						  Log.WriteLine("SPS2003Handler", "Failed to connect to Configuration Database on first try. Error: '{0}'",
																ex.Message, ex);
						  if (ExecutionReport != null)
						  {
								ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
																"Failed to connect to Configuration Database on first try. Error: '{0}'",
																ex, ex.Message);
						  }
						  Log.WriteLine("SPS2003Handler", "Retrying to connect with the IP address of the SQL server");
						  if (ExecutionReport != null)
						  {
								ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																"Retrying to connect with the IP address of the SQL server", new object[0]);
						  }
						  try
						  {
								this.NetworkConfig.ConfigDbsqlServerInstance = null;
								string configDsn2 = SQLDbUtils.GetSQLConfigDbDSN(currentIP, true);

								Log.WriteLine("SPS2003Handler", "Trying to connect again with connection string: '{0}'", configDsn2);
								// 2nd try to connect - maybe we need only to resolve to IP address
								this.NetworkConfig.ResolveSQLServerHostnameToIP = true;
								if ((SQLDbUtils.GetConfigDbBoundary(currentIP, 2)) == null)
								{
									 throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("Failed to connect to Configuration Database");
								}
								// The instance is stored only after the second connection
								// succeeds.
								NetworkConfig.ConfigDbsqlServerInstance = SqlDbUtils.GetServerInstanceFromConnectionStr(
																		   configDsn2);
								Log.WriteLine("SPS2003Handler", "Succeeded to connect to Configuration Database on 2nd retry");
								if (ExecutionReport != null)
								{
									 ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																		 "Succeeded to connect to Configuration Database on 2nd retry");
								}
						  }
						  catch (Exception ex2)
						  {
								NetworkConfig.ResolveSQLServerHostnameToIP = false;
								Log.WriteLine("SPS2003Handler", "Failed to connect to Configuration Database", ex2);
								throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException(
									 "Failed to connect to Configuration Database. This might be due to insufficient privileges.  Error: '{0}'",
									 ex2.Message);
						  }
					 }

					 // A second impersonation scope covers the Central Admin and virtual server
					 // checks.
					 using (UserImpersonation ui = new UserImpersonation())
					 {
						  if (!ui.ImpersonateUser(NetworkConfig.SpsServerCredentials))
						  {
								throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerUserException("User Impersonation Failed. Check local user rights.");
						  }

						  // Central Admin URLs are discovered from the server only when none are
						  // configured.
						  if (NetworkConfig.CentralAdminWebSites.Count == 0)
						  {
								try
								{
									 this.LogER("Trying to obtain the URL for Central Administration Website...");
									 NetworkConfig.CentralAdminWebSites = GetAdminWebSites(currentIP); //get the admin website
									 this.LogER("Succeeded to retrieve Central Administration Website URL: '{0}'",
															 NetworkConfig.CentralAdminWebSite);
								}
								catch (Exception ex)
								{
									 throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException(
										  ex, "Failed to get Central Admin Website URL. Error: '{0}'", ex.Message);
								}

								// Runs at most twice. A WebException while a proxy is in use
								// switches NetworkConfig to ignore the proxy and retries once;
								// that change stays for later requests. Any other failure is
								// logged and the loop exits, because fetching headers is only for
								// logging.
								while (true)
								{
									 try
									 {
										  //sending a request in order to grab moss headers
										  SPSContentsManagerBase.LogWriteLine("Trying to obtain MOSS headers");
										  System.Net.WebRequest webRequest =
												System.Net.WebRequest.Create(NetworkConfig.CentralAdminWebSite.TrimEnd(StringSplits.Slash) +
																					  "/_vti_adm/admin.asmx");
										  webRequest.Credentials = NetworkConfig.TargetCredentials;
										  webRequest.Proxy = NetworkConfig.GetProxySettings();
										  System.Net.WebResponse webResponse = webRequest.GetResponse();
										  System.Text.StringBuilder sb = new System.Text.StringBuilder("MOSS Headers:\r\n");
										  // Indexed loop pairs each header name with its value by
										  // position.
										  for (int x = 0; x < webResponse.Headers.Count; x++)
												sb.Append(webResponse.Headers.Keys[x] + ": " + webResponse.Headers.Get(x) + "\r\n");

										  SPSContentsManagerBase.LogWriteLine(sb.ToString());
										  break;
									 }
									 catch (System.Net.WebException ex)
									 {
										  if (NetworkConfig.CurrentProxyHandlingMode == ProxyHandlingMode.UseProxy)
										  {
												SPSContentsManagerBase.LogWriteLine("Failed obtaining moss headers, Retrying while ignoring proxy", ex);
												NetworkConfig.CurrentProxyHandlingMode = ProxyHandlingMode.Ignore;
												continue;
										  }
										  else
										  {
												break;
										  }
									 }
									 catch (Exception ex)
									 {
										  SPSContentsManagerBase.LogWriteLine("Failed obtaining moss headers", ex);
									 }

									 break;
								}
						  }

						  //Try Connecting to the Basic Central Admin address
						  string hold = NetworkConfig.CentralAdminWebSite;
						  string res = VerifySPS2003AdminSite();

						  // Fallback chain: the configured URL, then the host with the server's
						  // domain appended, then the cluster address as host. "OK" from
						  // VerifySPS2003AdminSite is the only success value.
						  if (res != "OK" && !String.IsNullOrEmpty(NetworkConfig.SPSServerDomainName))
						  {
								Log.WriteLine("SPS2003Handler", "Failed to connect to Central Admin WebSite '{0}'. Error: - '{1}'",
															 NetworkConfig.CentralAdminWebSite, res);
								if (ExecutionReport != null)
								{
									 ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
																	 "Failed to connect to Central Admin WebSite '{0}'. Error: - '{1}'",
																	 NetworkConfig.CentralAdminWebSite, res);
								}

								//maybe we need a full FQ host.domain name
								Uri uri = new Uri(NetworkConfig.CentralAdminWebSite);
								// Case-insensitive suffix test avoids appending the domain twice;
								// e.g. host "srv" with domain "corp.local" becomes
								// "srv.corp.local".
								if (!uri.Host.EndsWith(NetworkConfig.SPSServerDomainName, true, CultureInfo.InvariantCulture))
								{
									 UriBuilder uribuilder = new UriBuilder(uri);
									 uribuilder.Host = uribuilder.Host + "." + NetworkConfig.SPSServerDomainName;
									 string newUri = uribuilder.ToString();

									 Log.WriteLine("SPS2003Handler", "Retrying to connect to Central Admin Website with Fully Qualified Name: '{0}'",
																 newUri);
									 if (ExecutionReport != null)
									 {
										  ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																		  "Retrying to connect to Central Admin Website with Fully Qualified Name: '{0}'",
																		  newUri);
									 }

									 NetworkConfig.CentralAdminWebSite = newUri;
									 res = VerifySPS2003AdminSite();
								}
						  }

						  //No fq host.domain name
						  if (res != "OK")
						  {
								LogERWarning("Failed to connect to Central Admin Website '{0}'. Error: - '{1}'",
													NetworkConfig.CentralAdminWebSite, res);

								Uri uri = new Uri(NetworkConfig.CentralAdminWebSite);
								string newUri = NetworkConfig.CentralAdminWebSite.ToLower().Replace(uri.Scheme.ToLower() + Uri.SchemeDelimiter + uri.Host.ToLower(), uri.Scheme + Uri.SchemeDelimiter + NetworkConfig.SPS2003ClusterAddress);
								Log.WriteLine("SPS2003Handler", "Retrying to connect to Central Admin WebSite with Fully Qualified Name: '{0}'", newUri);
								if (ExecutionReport != null)
								{
									 ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																	 "Retrying to connect to Central Admin WebSite with Fully Qualified Name: '{0}'",
																	 newUri);
								}

								NetworkConfig.CentralAdminWebSite = newUri;
								res = VerifySPS2003AdminSite();
						  }


						  // On final failure the original URL saved in hold is restored before
						  // throwing, so the configuration is not left pointing at a fallback.
						  if (res == "OK")
						  {
								LogER("Successfully connected to Central Admin website '{0}'", NetworkConfig.CentralAdminWebSite);
						  }
						  else
						  {
								//rollback to the original site
								NetworkConfig.CentralAdminWebSite = hold;

								throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException(
									 string.Format(
										  "Failed to establish connection with the Central Administration Website. Check host address and port.\r\n{0} \r\nYou may contact your network administrator to obtain the IP address or Fully Qualified name of the Host then use the advanced connection form",
										  res));
						  }

						  // Check the urls works
						  if (!lite)
						  {
								IDictionary<string, VirtualServer> vss;
								// Virtual servers are fetched from SharePoint only when none are
								// configured; configured ones are keyed by lowercased URL, so URLs
								// differing only in case collapse to one entry.
								if (NetworkConfig.VirtualServers == null || NetworkConfig.VirtualServers.Count == 0)
								{
									 try
									 {
										  this.ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																					 "Trying to obtain the list of Virtual Servers from SharePoint");
										  //Try to Get Virtual Servers from SharePoint

										  vss = GetVirtualServers(false);
										  if (vss == null)
										  {
												throw new NullReferenceException("GetVirtualServers returned NULL");
										  }

										  Log.WriteLine("SPS2003Handler", "Found {0} Virtual Servers.", vss.Count);
										  if (ExecutionReport != null)
										  {
												ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
																				"Found '{0}' Virtual Servers", vss.Count);
										  }

										  // The fetched list is stored in NetworkConfig, so later
										  // checks reuse it instead of querying again.
										  NetworkConfig.VirtualServers = new VirtualServerCollection(vss.Values);
									 }
									 catch (Exception ex)
									 {
										  throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException(
																				 "Failed to retrieve Virtual Server list form SharePoint. Error: '{0}'",
																				 ex.Message, ex);
									 }
								}
								else
								{
									 vss = new Dictionary<string, VirtualServer>(NetworkConfig.VirtualServers.Count);
									 foreach (VirtualServer vs in NetworkConfig.VirtualServers)
									 {
										  vss[vs.Url.ToLower()] = vs;
									 }
								}


								this.ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Checking Virtual Servers...");
								// Only enabled servers are checked. A failed URL validation or DNS
								// lookup marks the server broken but still tries TCP; a failed TCP
								// connection also marks it broken. Neither stops the check.
								foreach (VirtualServer vs in vss.Values)
								{
									 if (vs.Enabled)
									 {
										  try
										  {
												//Try to resolve DNS of VirtualServer
												if (!NetworkValidation.IsValidUrl(vs.Url))
												{
													 throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("Virtual Server URL is invalid. URL: '{0}'",
																								 vs.Url);
												}
												if (System.Net.Dns.GetHostEntry(Talnelio.Common.SPS2003Handler.WebUtils.GetHostNameFormFullPath(vs.Url)).AddressList.Length == 0)
												{
													 throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException(
														  "No IP addresses obtained for VirtualServer");
												}
										  }
										  catch (Exception ex)
										  {
												LogERWarning(
													 "Failed to resolve HostName of VirtualServer '{0}'. Error: '{1}'",
													 vs.Url, ex.Message, ex);
												vs.IsBroken = true;
										  }

										  System.Uri vsUri = new Uri(vs.Url);
										  //Try to Create TCP Connection
										  if (!NetworkValidation.CanCreateTcpConnection(vsUri.Host, vsUri.Port))
										  {
												LogERWarning("Failed to establish TCP connection to Virtual Server '{0}'",
																	  vs.Url);
												vs.IsBroken = true;
												continue;
										  }
									 }
								}
						  }

						  // The exported configuration goes through CleanNetworkConfigXml before
						  // it is written to the debug log.
						  string netConfigXml = CleanNetworkConfigXml(NetworkConfig.ExportToXml());
						  Log.WriteLine(Talnelio.Common.LogLevel.Debug, "CheckPermissions", "Dumping NetworkConfig:\r\n{0}",
												  netConfigXml);


						  LogER("Checking permissions for Server '{0}' succeeded", host);
						  if (ExecutionReport != null)
						  {
								// Copies every report entry into the log so the success status
								// appears there too.
								foreach (ExecutionReportEntry entry in ExecutionReport)
								{
									 Log.WriteLine("CheckPermissions", "\t{0}", entry.Description);
								}
						  }
					 }

					 //wait for adconnectivityResult
					 if (!lite)
					 {
						  if (re != null && re.IsAlive)
						  {
								this.LogER("Waiting to finish Active Directory connectivity test...");
								// Waits only for what remains of the AD timeout; e.g. a 60 s
								// timeout with 15 s already used waits 45000 ms, and if 70 s were
								// used the negative result becomes 1000 ms.
								int toWaitInMS = ((this.NetworkConfig.ReadingADBaseTimeOutInSeconds - re.SecondsRunning) * 1000);
								if (toWaitInMS < 0)
								{
									 toWaitInMS = 1000;
								}
								// A thread that has not finished in time is aborted and AD reading
								// is disabled in NetworkConfig for later stages.
								if (!re.WaitForThread(toWaitInMS))
								{
									 this.LogERWarning(
										  "Connecting to Active Directory takes longer than expected. Canceling current operations...");
									 re.Abort();
									 this.NetworkConfig.ReadADUsersAndGroups = false;
								}
								this.LogER("Finished testing connectivity to Active Directory");
						  }
						  else
						  {
								this.LogER("Finished testing connectivity to Active Directory");
						  }
					 }
				}
				catch (Exception ex)
				{
					 // Any failure from any stage ends here: it is recorded as an Error, logged
					 // with the full report, and turned into false.
					 if (ExecutionReport != null)
					 {
						  ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
																		  String.Format("Check permissions failed for '{0}'.", host), ex);
					 }
					 LogERFatal("Check permission failed with '{0}'. Check the user credentials and server connectivity and try again.",
										 ex.Message);
					 Log.WriteLine("CheckPermissions", "Check permissions for server '{0}' Failed. Status:", host);
					 if (ExecutionReport != null)
					 {
						  foreach (ExecutionReportEntry entry in ExecutionReport)
						  {
								Log.WriteLine("CheckPermissions", "\t{0}", entry.Description);
						  }
					 }
					 return false;
				}

				// The network configuration is dumped only after a successful check.
				SPSUtils.DumpNetConfigToLog(NetworkConfig);
				return true;
		  }

		/// <summary>
		/// Writes the server's domain name and its AD domain membership into NetworkConfig and
		/// returns the domain controller address; membership is derived from whether the returned
		/// domain GUID is set.
		/// </summary>
		protected override string GetAndUpdateServerDomainDetails(string ip)
		{
			DOMAIN_CONTROLLER_INFO dci = Talnelio.Common.ADServices.GetDomainControllerInfoOfComputer(ip,
				NetworkConfig.ActiveDirectoryCredential);
			this.NetworkConfig.SPSServerDomainName = dci.DomainName;
			string domainControllerAddress = dci.DomainControllerAddress;
			this.NetworkConfig.SPSServerIsADDomainMember = dci.DomainGuid != Guid.Empty;
			return domainControllerAddress;
		}

		/// <summary>
		/// Returns true without writing any of the given dates, users or title to the item.
		/// </summary>
		protected override bool SetListItemSystemProperties(ListItem item, DateTime? createdDateVal,
			DateTime? lastModifiedVal, Object author, Object editor, DateTime discussionLastUpdated, string title)
		{
			return true;
		}

		#region WebDav
		/// <summary>
		/// Creates the folder through Lists.asmx UpdateListItems rather than through a WebDAV
		/// request, then returns the item as re-read from the list.
		/// </summary>
		public override Folder CreateFolder(Folder folder)
		{
			SPList targetList = folder.List;
			string parentFolderUrl = folder.FolderUrl;
			string folderName = folder.Name;

			using (new StartStopper("SPS2003ContentsManager - CreateFolder (UpdateListItems)"))
			{
				try
				{
					SPSContentsManagerBase.LogWriteLine("Creating Folder '{0}/{1}'", parentFolderUrl, folderName);

					string listsUrl = targetList.ParentSite.Url + "/_vti_bin/Lists.asmx";
					string url = folderName;
					// A null parent, or one equal to the list root, leaves url as the bare folder
					// name. A parent outside the list throws.
					if (parentFolderUrl != null && parentFolderUrl.TrimEnd(StringSplits.Slash) != targetList.Url.TrimEnd(StringSplits.Slash) /*it is equal only for attachmets!*/)
					{
						if (!parentFolderUrl.StartsWith(targetList.Url))
						{
							throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("ParentUrl {0} is not in DocLib {1}!", parentFolderUrl, targetList.Url);
						}

						url = parentFolderUrl.Substring(targetList.Url.Length + 1) + "/" + folderName;
					}

					// One-method batch with OnError=Continue; the result is checked afterwards
					// with CheckMethodResults.
					XmlDocument xDoc = new XmlDocument();
					XmlElement xbatch = xDoc.CreateElement("Batch");
					xbatch.SetAttribute("OnError", "Continue");
					xbatch.SetAttribute("PreCalc", "TRUE");
					xbatch.SetAttribute("ListVersion", "0");

					XmlElement xMethod = xDoc.CreateElement("Method");
					xMethod.SetAttribute("ID", "1");
					xMethod.SetAttribute("Cmd", "New");
					XmlElement xFieldId = xDoc.CreateElement("Field");
					xFieldId.SetAttribute("Name", "ID");
					xFieldId.InnerXml = "New";
					XmlElement xFsObjType = xDoc.CreateElement("Field");
					xFsObjType.SetAttribute("Name", "FSObjType");
					// FSObjType 1 makes the new item a folder rather than a file.
					xFsObjType.InnerXml = "1";
					XmlElement xModStatus = xDoc.CreateElement("Field");
					xModStatus.SetAttribute("Name", "_ModerationStatus");
					xModStatus.InnerXml = "0";
					XmlElement xBaseName = xDoc.CreateElement("Field");
					xBaseName.SetAttribute("Name", "BaseName");
					xBaseName.InnerText = url;
					XmlElement xFileRef = xDoc.CreateElement("Field");
					xFileRef.SetAttribute("Name", "FileRef");
					xFileRef.InnerText = targetList.Url + "/" + url;

					xbatch.AppendChild(xMethod);
					xMethod.AppendChild(xFieldId);
					xMethod.AppendChild(xFsObjType);
					xMethod.AppendChild(xBaseName);
					xMethod.AppendChild(xFileRef);
					xMethod.AppendChild(xModStatus);

					// Sent to the parent site's Lists.asmx, with the list identified by its GUID.
					var res = this._listsWs.UpdateListItems(listsUrl, targetList.Guid.ToString(), xbatch);
					if (!SPSUtils.CheckMethodResults(res))
					{
						throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(res));
					}

					// The new item ID is read from either of two result layouts; if neither
					// matches, it is looked up by the folder's full URL.
					XmlNode createdId = res.SelectSingleNode("/ns:Result/z:row/@ows_ID", XmlNamespaceContants.SharePointSoap);
					if (createdId == null)
					{
						createdId = res.SelectSingleNode("/Results/Result/z:row/@ows_ID", XmlNamespaceContants.SharePointSoap);
					}

					string spsItemIdValue;
					if (createdId != null)
					{
						spsItemIdValue = createdId.InnerText;
					}
					else
					{
						spsItemIdValue = GetSPSDocId(targetList, targetList.Url + "/" + url);
					}

					Folder newFolder = new Folder(folderName, targetList.Url + "/" + url, spsItemIdValue, targetList, folder.Properties);
					// A failure here is only a warning, so the folder still counts as created.
					try
					{
						this.UpdateFolderSystemProperties(newFolder, spsItemIdValue);
					}
					catch (Exception ex)
					{
						LogERWarning("Failed to publish Folder '{0}' in '{1}'", folderName, parentFolderUrl ?? "", ex);
					}

					// Re-reading returns the folder as SharePoint now holds it; if that returns
					// null, a Folder without list or properties is returned instead.
					Folder folderAfterVersioning = (Folder)this.GetListItem(newFolder);
					if (folderAfterVersioning != null)
					{
						return folderAfterVersioning;
					}
					return new Folder(folderName, targetList.Url + "/" + url, spsItemIdValue);
				}
				catch (Exception ex)
				{
					// Every failure is logged to the execution report and rethrown as a wrapped
					// exception that names the full folder path.
					throw Talnelio.Common.TalnelioException.CreateAndLog(this.ExecutionReport, "SPS2003Handler", ex,
										  "Failed to Create Folder '{0}'.", parentFolderUrl + "/" + folderName);
				}
				finally
				{
					// Logged in finally, so it runs on success and on failure.
					SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Finished Creating Folder '{0}/{1}'", parentFolderUrl, folderName);
				}
			}
		}

		protected void UpdateFolderSystemProperties(Folder folder, string folderId)
		{
		}
		#endregion

	}

	#endregion

}
