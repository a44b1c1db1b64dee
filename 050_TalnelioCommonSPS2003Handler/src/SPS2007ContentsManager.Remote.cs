using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SharePoint 2007 and later through the remote deployer service (IRemoteDeployer, hosted by
    /// DeployerRemoteService on the SharePoint server, endpoint named by RSEndPointConfigurationName),
    /// and the members of ISPS2007ContentsManager.
    /// </summary>
    public partial class SPS2007ContentsManager : IRedirectorServiceProxy
    {
        private ChannelFactory<IRemoteDeployer> _remoteFactory;
        private IRemoteDeployer _remoteService;

        public SPS2007ContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
            : base(netConfig, globalADUserList)
        {
            IsMOSS = true;
            IsSPRemote = false;
        }

        public SPS2007ContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollectionSync globalADUserList)
            : this(netConfig, (ADSecurityEntityCollection)globalADUserList)
        {
        }

        /// <summary>
        /// The channel to the remote deployer service. The contract needs a session, so one channel is
        /// kept; a faulted or closed channel is replaced on the next use.
        /// </summary>
        public IRemoteDeployer RemoteService
        {
            get
            {
                var channel = _remoteService as ICommunicationObject;
                if (channel == null || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closed)
                {
                    if (channel != null)
                        channel.Abort();
                    if (_remoteFactory == null)
                        _remoteFactory = new ChannelFactory<IRemoteDeployer>(NetworkConfig.RSEndPointConfigurationName);
                    _remoteService = _remoteFactory.CreateChannel();
                }
                return _remoteService;
            }
        }

        /// <summary>
        /// The link resolver (redirector) service the registered items go to.
        /// </summary>
        public IRedirectorServiceProxy RedirectorService
        {
            get { return this; }
        }

        public bool TestConnectivity()
        {
            return LinkResolverServiceClient.TestConnectivity(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                var channel = _remoteService as ICommunicationObject;
                if (channel != null)
                    channel.Abort();
                if (_remoteFactory != null)
                    _remoteFactory.Abort();
                _remoteService = null;
                _remoteFactory = null;
            }
            base.Dispose(disposing);
        }

        #region ISPS2007ContentsManager

        public LicenseActionDetails LicenseActionDetails { get; set; }

        public Dictionary<string, string> AddedMissingProperties { get; set; }

        /// <summary>
        /// The trusted domains of the farm's domain, as the remote service reads them. Null when the
        /// call fails.
        /// </summary>
        public ReadDomainListResponse GetDomainList()
        {
            try
            {
                LogWriteLine("Trying to retrieve list of trusted domain using Remote Service");
                return RemoteService.GetTrustedDomainListFromRemote(new ReadDomainListRequest { DomainName = NetworkConfig.SpsServerCredentials.Domain });
            }
            catch (Exception ex)
            {
                LogERWarning("Failed to retrieve list of Trusted Domain on SharePoint", ex);
            }
            return null;
        }

        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            return RemoteService.GetMembershipProviders();
        }

        /// <summary>
        /// Sends the site's role definitions to the remote service in one &lt;Roles/&gt; document; the
        /// service adds, updates and removes the site's roles to match it.
        /// </summary>
        public void UpdateRoleDefinitionsInSite(Site site)
        {
            var xmlFullRoleDefinitions = new XmlDocument();
            xmlFullRoleDefinitions.LoadXml("<Roles/>");
            foreach (var roleDef in site.RoleDefinitions)
            {
                var roleXml = new XmlDocument();
                roleXml.LoadXml(roleDef.Xml);
                xmlFullRoleDefinitions.DocumentElement.AppendChild(xmlFullRoleDefinitions.ImportNode(roleXml.DocumentElement, true));
            }
            RemoteService.SetSiteRoles(site.Url, xmlFullRoleDefinitions.OuterXml);
        }

        public bool UploadInfoPathTemplate(SPList list, InfoPathTemplate infoPathTemplate, InfoPathTemplateHandling templateHandlingOption)
        {
            throw new NotSupportedException("SPS2007ContentsManager.UploadInfoPathTemplate: not in the first commit");
        }

        public bool DownloadDocumentVersion(Item listItem, string tempFilePath)
        {
            return DownloadFileUsingWebClient(listItem.Url, listItem.Credential ?? NetworkConfig.TargetCredentials, tempFilePath, true, true);
        }

        public bool DownloadAttachment(Item listItem, FileDetails attachment, string attachmentPath)
        {
            return DownloadFileUsingWebClient(attachment.Href, listItem.Credential ?? NetworkConfig.TargetCredentials, attachmentPath, true, true);
        }

        /// <summary>
        /// Adds the properties flagged for the default view to the list's default view; with none
        /// flagged no remote call is made.
        /// </summary>
        public void AddPropertiesToDefaultView(SPList listToCreate, PropertyCollection properties)
        {
            var orgNames = properties.Where(p => p.DefaultView).Select(p => p.OrigName).ToList();
            if (orgNames.Count == 0)
                return;
            RemoteService.AddPropertiesToDefaultView(listToCreate.ParentSite.Url, listToCreate.Guid, orgNames, listToCreate.Views);
        }

        public void AddContentTypesToSite(Site site, List<SPContentTypeData> siteContentTypes)
        {
            throw new NotSupportedException("SPS2007ContentsManager.AddContentTypesToSite: not in the first commit");
        }

        public void AddContentTypesToList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> mappedCTDictionary,
            Dictionary<string, List<string>> mappedCTFields, string sourceInfoStoreType)
        {
            throw new NotSupportedException("SPS2007ContentsManager.AddContentTypesToList: not in the first commit");
        }

        #endregion

        /// <summary>
        /// The service returns SharePoint's XML answers as text; null or empty text gives null.
        /// </summary>
        private static XmlNode ToXmlNode(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }
    }
}
