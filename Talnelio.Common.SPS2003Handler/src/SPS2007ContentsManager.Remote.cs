using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SharePoint 2007 and later through the remote deployer service (IRemoteDeployer, hosted by
    /// DeployerRemoteService on the SharePoint server, endpoint named by RSEndPointConfigurationName),
    /// and the members of ISPS2007ContentsManager.
    /// </summary>
    public partial class SPS2007ContentsManager : IRedirectorServiceProxy
    {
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
        /// The link resolver (redirector) service the registered items go to.
        /// </summary>
        public IRedirectorServiceProxy RedirectorService
        {
            get { return this; }
        }

        #region ISPS2007ContentsManager

        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            return RemoteService.GetMembershipProviders();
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
    }
}
