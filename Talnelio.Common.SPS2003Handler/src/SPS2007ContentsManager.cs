/*
 * Declares a private delegate type for site-collection creation inside the SPS2007 contents
 * manager, which extends the remote-service contents manager and implements
 * ISPS2007ContentsManager.
 */
using System.Collections.Generic;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPOMigration;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    public partial class SPS2007ContentsManager : SPSRemoteServiceContentsManager, ISPS2007ContentsManager
    {
        /// <summary>
        /// The signature takes license action details, URL, title, description, LCID, regional
        /// settings, the web template with its base template name and feature ID, owner login, name
        /// and email, portal URL and name, a property bag, and publishing and navigation flags, and
        /// returns a string. Any method with exactly this signature can be wrapped in an instance
        /// of it.
        /// </summary>
        private delegate string CreateSiteCollectionHandler(LicenseActionDetails actionDetails, string url, string title,
                                                            string description, int lcid,
                                                            SourceSiteCustomMetaData regionalSettings,
                                                            string webTemplate, string baseTemplateName,
                                                            string webTemplateFeatureId,
                                                            string ownerLogin, string ownerName, string ownerEmail,
                                                            string portalUrl, string portalName,                                                            
                                                            Dictionary<string, string> propertyBag,
                                                            bool isPublishingInfrastructureActivated,
                                                            bool isPublishingActivated,
                                                            bool includeSubSitesInNavigation, 
                                                            bool includePagesInNavigation);


    }
}
