using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Represent class for creating web for request.
    /// </summary>
    [MessageContract]
    public class CreateWebRequest
    {
        /// <summary>
        /// Site (web) metadata.
        /// </summary>
        /// <value>The web.</value>
        [MessageBodyMember]
        public TSPWeb Web;

        /// <summary>
        /// Indicates whether to add the created site into the top navigation of its parent site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool OnTopNav;

        /// <summary>
        /// Indicates whether to update the top navigation of the site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool UpdateSiteTopNavigation;

        /// <summary>
        /// Indicates whether to add the created site into the quick launch of its parent site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool OnQuickLaunch;

        /// <summary>
        /// Indicates whether the site uses the navigation of its parent site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool SharedNavigation;

        /// <summary>
        /// The template for the newly created site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string WebTemplate;

        /// <summary>
        /// The template feature Id of the template for the newly created site. 
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string WebTemplateFeatureId;

        /// <summary>
        /// License Action Log Information,
        /// Caller should send action details to the license service.
        /// The action includes log report for this action to be sent by the migration to the license service.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public LicenseActionDetails ActionDetails;

        /// <summary>
        /// Source site custom metadata.
        /// </summary>
        [MessageBodyMember]
        public SourceSiteCustomMetaData SourceSiteCustomMetaData;
    }
}
