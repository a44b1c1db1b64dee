using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Talnelio.Common.SPS2007LinkResolver;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.LinkResolverService.Interfaces;
using Talnelio.LinkResolver.Common.HelperClasses;

namespace Talnelio.Common
{
   public class LinkResolverServiceClient
   {
      private static bool UseInjectiveConnection = true;

      #region Service init

      private static ILinkResolverService linkResolverService;
      private const string c_configurationPath = "LinkResolverService";

      /// <summary>
      /// Returns the shared cached channel while it is usable, otherwise builds a new one. When
      /// UseInjectiveConnection is true, every new channel replaces the cached one, so all callers
      /// then use it.
      /// </summary>
      private static ILinkResolverService getResolverServiceInstance()
      {
         ILinkResolverService resServiceClient;
         // Reuse is allowed only when the cached object is a communication object that is not
         // Closed, Closing or Faulted. A Created or Opening channel is still handed out as usable.
         if (UseInjectiveConnection && linkResolverService != null)
         {
            ICommunicationObject com = linkResolverService as ICommunicationObject;
            if (com != null && com.State != CommunicationState.Closed && com.State != CommunicationState.Closing && com.State != CommunicationState.Faulted)
            {
               return LinkResolverServiceClient.linkResolverService;
            }

            // The cached channel is unusable at this point. It is not closed here; it is only
            // replaced by the new channel below.
            Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient: service is down - opening new channel");
         }

         // Reading the configuration and building the factory run under UserImpersonation, so the
         // logged identity is the impersonated one.
         using (UserImpersonation ui = new UserImpersonation())
         {
            ChannelFactory<ILinkResolverService> channelFactory;
            Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient: opening new in process channel,identity:{0}", WindowsIdentity.GetCurrent().Name);
            string configPath = WCFHelper.GetConfigurationPath();
            Binding binding = WCFHelper.GetBinding("CustomBinding_ILinkResolverService", configPath);
            string address = WCFHelper.GetAddressConfiguration(WCFHelper.linkresolvercontractName, configPath);
            // The first factory is built from the configured custom binding and address only to
            // learn the endpoint host.
            channelFactory = new ChannelFactory<ILinkResolverService>(binding, address);
            // If the configured host is this machine, that factory is discarded and the endpoint
            // configuration named "LocalBinding" is used instead.
            if (LinkResolverServiceClient.IsLocalEndPoint(channelFactory))
            {
               channelFactory.Close();
               channelFactory = new ChannelFactory<ILinkResolverService>("LocalBinding");
               Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient: ChannelFactory created");
            }

            // The address is read after any switch to "LocalBinding", so the channel targets the
            // factory that is actually used.
            EndpointAddress endpointAddress = channelFactory.Endpoint.Address;
            try
            {
               // Opening waits at most 10 seconds. A failure is only logged, and the channel is
               // still created from the factory, so the error shows up later on the first call.
               channelFactory.Open(new TimeSpan(0, 0, 10));
            }
            catch(Exception ex)
            {
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient open failed:{0}", ex);
            }
            resServiceClient = channelFactory.CreateChannel(endpointAddress);
            Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient: created new channel, address:{0}", endpointAddress.Uri.ToString());
         }
         // Nothing is cached when UseInjectiveConnection is false, so each call gets its own
         // channel, which CloseService then closes.
         if (UseInjectiveConnection)
         {
            LinkResolverServiceClient.linkResolverService = resServiceClient;
         }

         return resServiceClient;
      }
      #endregion

      /// <summary>
      /// for compatibility with legacy clients
      /// </summary>
      /// <param name="linkResolverService"></param>
      public static void CloseService(ILinkResolverService linkResolverService)
      {
         // The public overload never forces a close, so the shared cached channel stays open.
         CloseService(linkResolverService, false);
      }

      /// <summary>
      /// Close the channel if it is not the global branch
      /// </summary>
      /// <param name="linkResolverServiceClient">the channel to close</param>
      /// <param name="forceClose">closes the global channel as well</param>
      private static void CloseService(ILinkResolverService linkResolverServiceClient, bool forceClose)
      {
         try
         {
            // Without forceClose, the cached shared channel is left open so later calls can reuse
            // it. Only other channels reach the close logic below.
            if (!forceClose && UseInjectiveConnection)
            {
               if (linkResolverServiceClient == LinkResolverServiceClient.linkResolverService)
               {
                  // So we should not close it and should return
                  return;
               }
            }

            Log.WriteLine("LinkResolverServiceClient:", "LinkResolverServiceClient.CloseService: Request to close a channel");
            // A channel that is already Closed or still Closing is left as it is.
            if (linkResolverServiceClient != null && linkResolverServiceClient as ICommunicationObject != null
                                                      && ((ICommunicationObject)linkResolverServiceClient).State != CommunicationState.Closed)
            {
               if (((ICommunicationObject)linkResolverServiceClient).State != CommunicationState.Closing)
               {
                  ((ICommunicationObject)linkResolverServiceClient).Close();
                  // After a real close the cached field is cleared too, so the next call builds a
                  // new channel instead of reusing a closed one.
                  linkResolverServiceClient = null;
                  LinkResolverServiceClient.linkResolverService = null;
               }
            }

            Log.WriteLine("LinkResolverServiceClient:", "LinkResolverServiceClient.CloseService done.");
         }
         catch(Exception ex)
         {
            try
            {
               // Close throws CommunicationObjectFaultedException on a faulted channel, and only
               // Abort releases it. Other exceptions skip the abort.
               if (ex is CommunicationObjectFaultedException)
               {
                  Log.WriteLine("LinkResolverServiceClient", "LinkResolverServiceClient abort connection!");
                  ((ICommunicationObject)linkResolverServiceClient).Abort();
               }
            }
            catch
            {
               if (linkResolverServiceClient != null)
               {
                  Log.WriteLine("LinkResolverServiceClient:", "LinkResolverServiceClient: closing channel by abort:{0}", ex);
               }
            }

            // Whatever failed, the cached channel is dropped so the next request builds a fresh
            // one.
            linkResolverServiceClient = null;
            linkResolverService = null;
         }
      }

      /// <summary>
      /// Register item
      /// </summary>
      /// <param name="itemUrlPairs"></param>
      /// <param name="sourceUrl"></param>
      /// <param name="retry"></param>
      /// <returns></returns>
      public static bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl, bool retry)
      {
         // Service calls in this class follow one pattern: get a channel, call it, and hand the
         // channel to CloseService in finally. That leaves a shared channel open and closes a
         // private one.
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterItem(itemUrlPairs);
         }
         catch(Exception ex)
         {
            // Clearing the cached channel forces the retry onto a new channel. The retry passes
            // false, so there are at most two attempts, and only the second failure is logged and
            // thrown.
            if (retry)
            {
               linkResolverService = null;
               return RegisterItem(itemUrlPairs, sourceUrl, false);
            }
            Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.RegisterItem sourceurl:{0} error:{1}", sourceUrl, ex);
            throw new TalnelioException(LinkResolverExceptionMessages.RegisterItemFailed, sourceUrl, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      #region GetMatchingTargetItemUrl
      /// <summary>
      /// Attempt to resolve an item with an ECM type, without the need to know the "real" site URL.
      /// </summary>
      /// <param name="sourceItemUrl">The source item URL to resolve (without the site URL part!).</param>
      /// <param name="sourceEcmType">The ECM type of the item, as registered in LRS</param>
      /// <param name="resolvedUrl">The resolved target URL (without the site URL).</param>
      /// <returns>True if the URL has been resolved, false otherwise.</returns>
      public static bool TryGetMatchingTargetItemUrl(string sourceItemUrl, string sourceEcmType, out string resolvedUrl)
      {
         // resolvedUrl starts as the input, so on false the caller gets the unchanged source URL
         // back.
         resolvedUrl = sourceItemUrl;
         string[] urls;
         try
         {
            // Any failure, including a thrown service error, ends in false and a log entry rather
            // than an exception.
            urls = getMathcingTargetItemUrlByType(sourceItemUrl, sourceEcmType);
            if (urls == null || urls.Length == 0)
            {
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.TryGetMatchingTargetItemUrl with sourceItemUrl[{0}], ecmType[{1}] returned null or empty array.", sourceItemUrl, sourceEcmType);
               return false;
            }
            
         }
         catch (Exception ex)
         {
            Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.TryGetMatchingTargetItemUrl with sourceItemUrl[{0}], ecmType[{1}] resulted in exception[{2}]", sourceItemUrl, sourceEcmType, ex);
            return false;
         }
         // Only the first returned URL is used, and it is URL-decoded before it is returned.
         resolvedUrl = Utils.UrlDecode(urls[0]);
         return true;
      }

      // Note: This function returns array of results, current version of SPO API returns only one item.
      // In future version SPO API will support multiple results.
      private static string[] getMathcingTargetItemUrlByType(string sourceItemUrl, string sourceEcmType)
      {
         var req = new GetUrlRequest()
         {
            SourceItemId = sourceItemUrl,
            EcmType = sourceEcmType
         };

         // retry is true, so a failed lookup is tried once more on a new channel before the error
         // is thrown.
         return GetRegisteredItem(req, true);
      }
      #endregion

      /// <summary>
      /// Unregister Item from registered URL -
      /// </summary>
      /// <param name="itemUrls"></param>
      /// <param name="sourceUrl"></param>
      /// <param name="retry"></param>
      /// <returns></returns>
      public static bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl, bool retry)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.UnRegisterItem(itemUrls);
         }
         catch(Exception ex)
         {
            // Same single-retry rule as RegisterItem: the first failure drops the cached channel
            // and tries again with retry false.
            if (retry)
            {
               linkResolverService = null;
               return UnRegisterItem(itemUrls, sourceUrl, false);
            }
            else
            {
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.UnRegisterItem sourceUrl:{0} error:{1}", sourceUrl, ex);
               throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
            }
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Returns the target URLs for a source item. An unsupported EcmType returns an empty array
      /// without contacting the service.
      /// </summary>
      public static string[] GetRegisteredItem(GetUrlRequest req, bool retry)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            // Only these EcmTypes are resolved by the LRS.
            if (req.EcmType != MigrateEcmType.PortalPage &&
               req.EcmType != MigrateEcmType.WebPartGalleryPage &&
               !string.IsNullOrEmpty(req.EcmType) &&
               !Enum.IsDefined(typeof (LinkResolverSupportedInfoStoreType), req.EcmType))
            {
               // A null or empty EcmType is not filtered here and is sent to the service.
               // PortalPage, WebPartGalleryPage and names defined in
               // LinkResolverSupportedInfoStoreType are sent as well.
               return new string[0];
            }
            
            linkResolverServiceClient = getResolverServiceInstance();
            string[] targetUrl = linkResolverServiceClient.GetRegisteredItem(req);
            
            return targetUrl;
         }
         catch(Exception ex)
         {
            // On the second failure a connectivity test picks the error. If the test throws or
            // reports the service unreachable, GetRegisteredItemFailedLRIAlive is thrown. If the
            // service is reachable, the lookup failure itself is reported.
            if (!retry)
            {
               bool isAlive;
               try
               {
                  // TestConnectivity(true) may itself retry once on a new channel before it
                  // answers.
                  isAlive = TestConnectivity(true);
               }
               catch (Exception connectivityException)
               {
                  throw new TalnelioException(LinkResolverExceptionMessages.GetRegisteredItemFailedLRIAlive, connectivityException);
               }
               if (!isAlive)
               {
                  throw new TalnelioException(LinkResolverExceptionMessages.GetRegisteredItemFailedLRIAlive, ex);
               }
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.GetRegisteredItem sourceItemUrl: ,{0} ecmtype:{1} error:{2}", req.SourceItemId, req.EcmType, ex);
               throw new TalnelioException(LinkResolverExceptionMessages.GetRevisersUrlFailed,  req.SourceItemId, ex);
            }
            else
            {
               // First failure: drop the cached channel and repeat once with retry false.
               linkResolverService = null;
               return GetRegisteredItem(req, false);
            }
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Method checks if the channelfactory end point is in the local machine
      /// </summary>
      /// <param name="channelFactory"></param>
      /// <returns></returns>
      private static bool IsLocalEndPoint(ChannelFactory<ILinkResolverService> channelFactory)
      {
         // Only the host part of the configured URI is compared. The port and scheme do not
         // matter.
         string host = channelFactory.Endpoint.Address.Uri.Host;
         // Host names are compared case-insensitively, so "LOCALHOST" or the machine name in any
         // case counts as local. DNS is consulted only when neither matches.
         if (string.Compare(host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
             string.Compare(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0 ||
             ThisMachineIsAuthorative(host))
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Method checks if this machine is the lrs authorative
      /// </summary>
      /// <param name="lrsServerName"></param>
      /// <returns></returns>
      private static bool ThisMachineIsAuthorative(string lrsServerName)
      {
         // Both the service host and this machine are resolved through DNS. A match is any
         // resolved address that is a loopback address or equals one of this machine's addresses.
         try
         {
            IPAddress[] ips = Dns.GetHostAddresses(lrsServerName);
            IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());

            foreach (IPAddress ip in ips)
            {
               if (IPAddress.IsLoopback(ip))
                  return true;
               foreach (IPAddress lip in local)
               {
                  if (ip.Equals(lip))
                     return true;
               }
            }
         }
         // When using dns resolution that failed just return false and use the net.tcp
         catch
         {}
         // Reached when DNS fails or nothing matches. The endpoint is then treated as remote and
         // the configured binding is kept.
         return false;
      }

      /// <summary>
      /// Gets the internal machine name for the machine hosting the LinkResolver
      /// Helper method
      /// </summary>
      /// <returns>Machine name</returns>
      public static string GetLinkResolverServiceMachineName()
      {
         // Builds the same factory as getResolverServiceInstance, but only reads its host and
         // never opens a channel.
         string linkResolverHost = string.Empty;
         try
         {
            using (UserImpersonation ui = new UserImpersonation())
            {
               Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient.GetLinkResolverServiceMachineName: identity:{0}", WindowsIdentity.GetCurrent().Name);
               ChannelFactory<ILinkResolverService> channelFactory;
               string configurationPath;
               configurationPath = WCFHelper.GetConfigurationPath();
               Binding binding = WCFHelper.GetBinding("CustomBinding_ILinkResolverService", configurationPath);
               string address = WCFHelper.GetAddressConfiguration(WCFHelper.linkresolvercontractName, configurationPath);
               channelFactory = new ChannelFactory<ILinkResolverService>(binding, address );
               if (IsLocalEndPoint(channelFactory))
               {
                  channelFactory.Close();
                  channelFactory = new ChannelFactory<ILinkResolverService>("LocalBinding");
                  Log.WriteLine(LogLevel.Normal, "LinkResolverServiceClient:", "LinkResolverServiceClient.GetLinkResolverServiceMachineName: Opening channel with LocalBinding");
               }

               linkResolverHost = channelFactory.Endpoint.Address.Uri.Host;
               channelFactory.Close();
            }
            // If the host is localhost - change it to the local env name - use test + use default for try connectivity!
            if (String.Compare(linkResolverHost, "localhost", true) == 0)
            {
               linkResolverHost = Environment.MachineName;
            }
            return linkResolverHost;
         }
         catch (Exception ex)
         {
            Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.GetLinkResolverServiceMachineName: {0}", ex);
            // Configuration errors are logged and rethrown unchanged, not wrapped.
            throw;
         }
      }

      /// <summary>
      /// Test Connection to the server defined with in the client endpoint + ping the server
      /// If connection fails when on the server (retry when using localhost) we create a new instance each time
      /// </summary>
      /// <param name="retryOnFail"></param>
      /// <returns></returns>
      public static bool TestConnectivity(bool retryOnFail)
      {
         // Returns the result of Ping. A CommunicationException is retried once on a new channel
         // when retryOnFail is true. Any other failure is thrown as TalnelioException with the host
         // name in the message.
         bool isConnectable = false;
         string linkResolverHost = string.Empty;

         try
         {
            // The host is looked up first only so the log and error messages can name it. If this
            // lookup throws, the failure is reported with an empty host.
            linkResolverHost = GetLinkResolverServiceMachineName();

            Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", "LinkResolverServiceClient.TestConnectivity: About to ping endpoint [{0}] identity:{1}", linkResolverHost, WindowsIdentity.GetCurrent().Name);
            // Send a Ping request to this endpoint
            ILinkResolverService lrClient = getResolverServiceInstance();
            isConnectable = lrClient.Ping();
         }
         catch (System.ServiceModel.CommunicationException ex)
         {
            if (!retryOnFail)
            {
               string sMsg = string.Format("LinkResolverServiceClient: Failed connecting end point {0} , check network connectivity, details:", linkResolverHost);
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", sMsg, ex);
               sMsg += ex.Message;
               throw new TalnelioException(sMsg, ex);
            }
            else
            {
               // The retry passes false, so a second CommunicationException is thrown rather than
               // retried again.
               linkResolverService = null;
               isConnectable = TestConnectivity(false);
            }
         }
         catch (Exception ex)
            {
            string sMsg = string.Format("LinkResolverServiceClient: Failed connecting end point {0} , check network connectivity, details:", linkResolverHost);
               Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", sMsg, ex);
            sMsg += ex.Message;
               throw new TalnelioException(sMsg, ex);
            }

         return isConnectable;
      }

      /// <summary>
      /// Registers an item with the LinkResolver.
      /// </summary>
      /// <param name="item">the item that need to be registered</param>
      /// <returns>true if successful.</returns>
      public static bool RegisterItem(IUrlMapItem item)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterUrlItem(item);
         }
         catch (Exception ex)
         {
            // No retry here: any failure, including a stale cached channel, is thrown at once.
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      public static bool RegisterItem(IDeploymentListItem item)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterDeploymentItem(item);
            
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Register multiple items with the LinkResolver
      /// </summary>
      /// <param name="items">a collection of items to be registered</param>
      /// <returns>true if successful</returns>
      public static bool RegisterItems(IEnumerable<IUrlMapItem> items)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // The whole collection is sent in one call. A failure is not retried and is thrown as
            // RegistrationFailed.
            return linkResolverServiceClient.RegisterUrlItems(items);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      public static bool RegisterItems(IEnumerable<IDeploymentListItem> items)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterDeploymentItems(items);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      public static IEnumerable<IDeploymentListItem> GetListItemsForDeployment(string ecmtype, string targetParentGuid, string targetParentUrl)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // Failures are wrapped with a fixed message and are not retried.
            return linkResolverServiceClient.GetDeploymentItems(ecmtype, targetParentGuid, targetParentUrl);
         }
         catch(Exception ex)
         {
            throw new TalnelioException("Failed to get list items for deployment", ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Upload Detils about the List that we are going to require data from in this. Incrmental migration cycle
      /// itemDetail.item details - listGUID, webUrl 
      /// </summary>
      /// <param name="itemDetail">Item to Upload</param>
      /// <returns>true on success. False if item is null , throws on error</returns>
      public static bool RegisterListInfo(IncrementalItemInfo itemDetail)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // Per the contract note, a null itemDetail yields false rather than an exception.
            // Service errors are thrown.
            return linkResolverServiceClient.RegisterListInfo(itemDetail);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Asserts if a record for a list (item.ItemType = 'List') exists in the Link Resolver DB. 
      /// </summary>
      /// <param name="itemDetail">the list information loaded.</param>
      /// <returns>true of it the list exists, else false.</returns>
      public static bool EntryForListExists(IncrementalItemInfo itemDetail)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // Service errors are reported with the RegistrationFailed message, even though this is
            // only a lookup.
            return linkResolverServiceClient.EntryForListExists(itemDetail);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Register all the crawled 'new'/'modified'  Source Items with the Link Resolver Service
      /// </summary>
      /// <param name="incrementalMigrationItems">array of items to Register the entries could be different. Each item can declare its operation</param>
      /// <returns></returns>
      public static bool RegisterListItems(IncrementalItemInfo[] incrementalMigrationItems)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterListItems(incrementalMigrationItems);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Gets the Registerd Item Id for given source URL. 
      /// </summary>
      /// <param name="itemDetail">itemDetail.item.sourceItemId</param>
      /// <returns></returns>
      public static int GetRegisteredItemId(IncrementalItemInfo itemDetail)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // Failures are wrapped as RegistrationFailed even though this is a read.
            return linkResolverServiceClient.GetRegisteredItemId(itemDetail);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Unregister The Element Given - used to set the LRo state to be deleted.
      /// </summary>
      /// <param name="itemDetail">the source item</param>
      /// <returns>True if the update is successfull. False if itemDetail is null or there is no match in the DB for the value</returns>
      public static bool UnRegisterIncrementalItem(IncrementalItemInfo itemDetail)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.UnRegisterIncrementalItem(itemDetail);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Unregister The list given - used to set the LRo state to be deleted.
      /// </summary>
      /// <param name="listDetail">the source list</param>
      /// <returns>True if the update is successfull. False if itemDetail is null or there is no match in the DB for the value</returns>
      public static bool UnRegisterIncrementalListInfo(IncrementalItemInfo listDetail)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.UnRegisterIncrementalListInfo(listDetail);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegistrationFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Register the recently used project when whn the user exits the project
      /// so when he opens the next time he would have all previous selections intact
      /// </summary>
      /// <param name="dashboardDetails">details such as gulp value, project path,machinename etc.,</param>
      /// <returns></returns>
      public static bool RegisterRecentlyOpenedProject(DashboardDetailsInfo dashboardDetails)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterRecentlyOpenedProject(dashboardDetails);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.RegisterRecentlyOpenedProjectFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Register the commit details for selections in Mapping and source selection pages
      /// to access when the user return to the page to do further changes
      /// </summary>
      /// <param name="dashboardDetails">details like gulp value, project path, session name etc.,</param>
      /// <param name="retry">true or false to repeat the methos</param>
      /// <returns></returns>
      public static bool RegisterCommitDetails(DashboardDetailsInfo dashboardDetails, bool retry)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.RegisterCommitDetails(dashboardDetails);
         }
         catch (Exception ex)
         {
            // The only dashboard call with a retry: a first failure drops the cached channel and
            // repeats once with retry false.
            if (retry)
            {
               linkResolverService = null;
               return RegisterCommitDetails(dashboardDetails, false);
            }

            // The message constant doubles as the log format string, and the exception is its
            // argument.
            Log.WriteLine(LogLevel.Low, "LinkResolverServiceClient:", LinkResolverExceptionMessages.RegisterCommitDetailsFailed, ex);
            throw new TalnelioException(LinkResolverExceptionMessages.RegisterCommitDetailsFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }


      /// <summary>
      /// Get the recent projects of the current machine.
      /// </summary>
      /// <param name="machineName">name of the current machine</param>
      /// <returns></returns>
      public static List<RecentProjectsResponse> GetRecentlyOpenedProjects(string machineName)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // Not retried. A stale cached channel makes this throw GetRecentlyOpenedProjectsFailed
            // at once.
            return linkResolverServiceClient.GetRecentlyOpenedProjects(machineName);
         }
         catch(Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.GetRecentlyOpenedProjectsFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Unregister the recent project if the user deletes the project and does not
      /// exists anymore
      /// </summary>
      /// <param name="projectPath">full path of the project to be deleted from the tbl_recentlyOpenedProjects table</param>
      /// <returns></returns>
      public static bool UnRegisterRecentlyOpenedProject(string projectPath)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.UnRegisterRecentlyOpenedProject(projectPath);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.UnRegisterRecentlyOpenedProjectFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Update the last opened time for the projects
      /// to get the projects in recently opened time
      /// </summary>
      /// <param name="projectPath">full path of the project to be deleted from the tbl_recentlyOpenedProjects table</param>
      /// <param name="currentDateTime">Current Date Time of the machine</param>
      /// <param name="machineName">Name of the current Machine</param>
      /// <returns></returns>
      public static bool UpdateRecentlyOpenedProject(string projectPath, DateTime currentDateTime,string machineName)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.UpdateRecentlyOpenedProject(projectPath, currentDateTime, machineName);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.UpdateIsLastOpenedProjectFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Check if the project exists in the recently opened project tables so that the user
      /// do not see duplicates when he accesses the project next time.
      /// </summary>
      /// <param name="projectPath">full path of the project to check if iit exists in the tbl_recentlyOpenedProjects table</param>
      /// <returns></returns>
      public static bool CheckIfProjectExists(string projectPath)
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            return linkResolverServiceClient.CheckIfProjectExists(projectPath);
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.CheckIfProjectExistsFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }

      /// <summary>
      /// Get all commit details of the current gulp for the current user
      /// to present to the user when he lands at his previous commited page
      /// </summary>
      /// <returns></returns>
      public static List<CommitDetailsResponse> GetCommitDetails()
      {
         ILinkResolverService linkResolverServiceClient = null;
         try
         {
            linkResolverServiceClient = getResolverServiceInstance();
            // No parameters are sent, so the service alone decides which gulp and user the details
            // belong to.
            return linkResolverServiceClient.GetCommitDetails();
         }
         catch (Exception ex)
         {
            throw new TalnelioException(LinkResolverExceptionMessages.GetCommitDetailsFailed, ex);
         }
         finally
         {
            if (linkResolverServiceClient != null)
            {
               CloseService(linkResolverServiceClient);
            }
         }
      }
   }
}
