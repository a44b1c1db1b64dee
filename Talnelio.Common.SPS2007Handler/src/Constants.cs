using System;
using System.DirectoryServices;
using System.Net.Mime;
using System.Security;
using System.Security.Principal;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Constants
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// The property bag key for the Talnelio specific properties
        /// </summary>
        public const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";

        /// <summary>
        /// The site property bag key for the Talnelio specific properties
        /// </summary>
        public const string TalnelioPropertyBagSiteKey = "{E5422543-E047-48AC-A249-ECEFA6562A3F}";

        /// <summary>
        /// The InfoPath Form property bag key for the Talnelio specific properties
        /// </summary>
        public const string TalnelioPropertyBagInfoPathFormKey = "{F1F246C8-01AA-4f45-90E6-4376F5166538}";

        /// <summary>
        /// A bad and arbitrary list item ID
        /// </summary>
        public static readonly Guid BadItemId = new Guid("{DAEC0BCC-9C5B-4D49-8A39-B4C76C81681D}");

        /// <summary>
        /// Characters not allowed in a Content Type's name
        /// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = new[] { '\\', '/', ':', '*', '?', '"', '#', '%', '<', '>', '{', '}', '|', '\t', '~', '&' };

        /// <summary>
        /// The LotusNotesForms library is name
        /// </summary>
        public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";

        /// <summary>
        /// The Lotus Notes Form content type's namespace URI
        /// </summary>
        public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";

        /// <summary>
        /// The maximum length of a Content Type's leaf name
        /// </summary>
        public const int ContentTypeMaxLeafName = 128;

        /// <summary>
        /// A constant that is used as an identifier in the schema xml of an infopath template field of a content type
        /// </summary>
        public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

        /// <summary>
        /// The GUID of the "Page Layout" field in SharePoint 2007
        /// </summary>
        public static readonly Guid PublishingPageLayoutFieldId = new Guid("{F0E22526-8668-4983-BD8C-091C5B3F87AC}");

        /// <summary>
        /// The Internal Name / Static Name of the Wiki field
        /// </summary>
        public const string WikiField = "WikiField";

        /// <summary>
        /// The STATIC name of the Canvas Content field
        /// </summary>
        public const string CanvasContent = "CanvasContent1";

        /// <summary>
        /// The STATIC Name of the publishing page content field
        /// </summary>
        public const string PublishingPageContent = "PublishingPageContent";

        /// <summary>
        /// The STATIC Name of the publishing page layout field
        /// </summary>
        public const string PublishingPageLayout = "PublishingPageLayout";

        /// <summary>
        /// The UID of the CMS Publishing Template
        /// </summary>
        public const string PublishingWebTemplate = "CMSPUBLISHING";

        /// <summary>
        /// The UID of the CMS Publishing Template (With Workflow)
        /// </summary>
        public const string PublishingWebTemplateWithWF = "BLANKINTERNET";

        /// <summary>
        /// The UID of the Wiki Page Home Page Feature
        /// </summary>
        public static readonly Guid WikiPageHomePageFeatureId = new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");

        /// <summary>
        /// The UID of the publishing feature
        /// </summary>
        public static readonly Guid PublishingFeatureId = new Guid("94C94CA6-B32F-4da9-A9E3-1F3D343D7ECB");

        /// <summary>
        /// The UID of the publishing infrastructure feature
        /// </summary>
        public static readonly Guid PublishingInfraStructureFeatureId = new Guid("22a9ef51-737b-4ff2-9346-694633fe4416");

        /// <summary>
        /// The UID of the site pages feature
        /// </summary>
        public static readonly Guid SitePagesFeatureId = new Guid("fb880d7d-6be9-4cbd-838c-d2079334b915");
    }
}
