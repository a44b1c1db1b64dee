/*
 * Commits to remote and SharePoint 2013 stores by choosing the contents manager that talks to the
 * server, with each store type handed to the SharePoint 2010 committer base. Both manager kinds
 * receive the trusted-domain AD entities. The link resolver service check calls TestConnectivity
 * on whichever of the two manager types _contentManager holds, records the answer and adds success
 * to the execution report.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPRemoteHandler;
using Talnelio.Common.SPS2007LinkResolver;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.MetaData;
using Microsoft.SharePoint.Client;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Helper_classes
{
    public class SPRemoteCommitter : SPS2010Committer
    {
            public SPRemoteCommitter(SPRemoteInfoStore infoStore) : base(infoStore)
            {

            }
            public SPRemoteCommitter(SPS2013InfoStore infoStore) : base(infoStore)
            {

            }



            protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
            {
                ISPSContentsManager CManager;
                // For SPS2013Remote or SPS2013Online, an on-premise store treated as online gets
                // SPRemoteContentsManager and any other gets SP2013RemoteContentsManager. Every
                // other SharePoint type gets SPRemoteContentsManager.
                if (networkConfiguration.SharePointType.Equals(SharePointType.SPS2013Remote) || networkConfiguration.SharePointType.Equals(SharePointType.SPS2013Online))
                {
                    if (InfoStore.IsOnPremiseAsOnline)
                    {
                        CManager = new SPRemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                    }
                    else
                    {
                        CManager = new Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                    }
                }
                else
                {
                    CManager = new SPRemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                }

                return CManager;
            }

        

        /// <summary>
        /// Returns false when the option is off, the test throws or the test answers false; the
        /// result is also recorded in IsLinkResolverServiceAvailable.
        /// </summary>
        protected override bool CheckLinkResolverServiceAvailability()
        {
            // With the option off, IsLinkResolverServiceAvailable keeps its previous value; the
            // same holds when the test throws.
            if (!Options.OptionUseLinkResolverService) return false;
            try
            {
                if (_contentManager is SPRemoteContentsManager)
                {
                    IsLinkResolverServiceAvailable = ((SPRemoteContentsManager)_contentManager).TestConnectivity();
                }
                else
                {
                    // Any manager that is not an SPRemoteContentsManager is cast to
                    // SP2013RemoteContentsManager, and a failed cast lands in the catch and yields
                    // false.
                    IsLinkResolverServiceAvailable = ((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)_contentManager).TestConnectivity();
                }
                // Only success is added to the execution report here; a false answer adds no
                // entry.
                if (IsLinkResolverServiceAvailable)
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
                        "Test connectivity succeeded to Link Resolver Service");

                return IsLinkResolverServiceAvailable;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, "RedirectorService", "Test connectivity to Link Resolver Service failed.",
                    e);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Test connectivity to Link Resolver Service failed", e);
                return false;
            }
        }
    }
}
