using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Contents manager for the target side. It is IDisposable, so callers should dispose it.
    /// </summary>
    public interface ISPS2007ContentsManager : ISPSContentsManager, IDisposable
    {
        /// <summary>
        /// License details, settable by the caller.
        /// </summary>
        LicenseActionDetails LicenseActionDetails { get; set; }

        /// <summary>
        /// Properties that were added because they were missing.
        /// </summary>
        Dictionary<string, string> AddedMissingProperties { get; set; }

        /// <summary>
        /// Get AD domain list from SharePoint authentication providers.
        /// </summary>
        /// <returns>List of domains.</returns>
        /// <see cref="Microsoft.SharePoint.Administration.SPAuthenticationProvider.GetAuthenticationProviderCollection(string)"/>.
        ReadDomainListResponse GetDomainList();

        /// <summary>
        /// Lists the membership providers.
        /// </summary>
        IEnumerable<MembershipProvider> GetMembershipProviders();

        /// <summary>
        /// updates all the Role Definitions in a given Site from the Source system
        /// </summary>
        /// <param name="site">A Site object on the source system that has the relevant information</param>
        void UpdateRoleDefinitionsInSite(Site site);

        /// <summary>
        /// Uploads an Infopath template to the InfoPath form library defined as a remote InstanceType list.
        /// </summary>
        /// <param name="list">The InfoPath form library defined as a remote InstanceType list</param>
        /// <param name="infoPathTemplate">The InfoPath template that was extracted with ISPS2007ItemBin.GetListInfoPathViews</param>
        /// <param name="templateHandlingOption">Options for handling already existing InfoPath templates</param>
        /// <returns>Returns true if it succeeded, false otherwise</returns>
        bool UploadInfoPathTemplate(SPList list, InfoPathTemplate infoPathTemplate, InfoPathTemplateHandling templateHandlingOption);

        /// <summary>
        /// Download an additional version of a list item - used when the file had been changed between 
        /// Checking the size of the item and downloading it.
        /// </summary>
        /// <param name="listItem">The list object to download</param>
        /// <param name="tempFilePath">The file to save the download to</param>
        bool DownloadDocumentVersion(Item listItem, String tempFilePath);
        /// <summary>
        /// Downloads one attachment of a list item to the given path and returns whether it
        /// succeeded.
        /// </summary>
        bool DownloadAttachment(Item listItem, FileDetails attachment, String attachmentPath);

        /// <summary>
        /// Adds the given properties to the default view
        /// </summary>
        /// <param name="listToCreate">The list to which the view will be added</param>
        /// <param name="properties">The properties to add to the view</param>
        void AddPropertiesToDefaultView(SPList listToCreate, PropertyCollection properties);

        /// <summary>
        /// Adds the given content types to a site.
        /// </summary>
        void AddContentTypesToSite(Site site, List<SPContentTypeData> siteContentTypes);

        /// <summary>
        /// Adds content types to a list. The dictionaries hold content-type and field mappings
        /// keyed by name.
        /// </summary>
        void AddContentTypesToList(SPList list, Boolean isNewlyCreatedList, Dictionary<String, String> mappedCTDictionary, Dictionary<String, List<String>> mappedCTFields, string sourceInfoStoreType);
    }
}
