/*
 * Holds fixed identifiers, key strings, schema URIs, field names and limits shared across the
 * handler. Every member is either a compile-time constant or a static readonly value, so none of
 * them can be reassigned at run time.
 */
using System;

namespace Talnelio.Common.SPS2007Handler
{
    public static class Constants
    {
        /// <summary>
        /// ItemId For missed file 
        /// </summary>
        public static readonly Guid BadItemId = new Guid("EEE8520A-E5E9-4555-8EDB-6A2276923639");

        /// <summary>
        /// SharePoint content type invalid characters
        /// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = new char[] {'\\', '/', ':', '*', '?', '"', '#', '%',
                                                                                   '<','>', '{', '}', '|', '\x0009', '~', '&'};



        /// <summary>
        /// These three keys are string constants written in braced GUID form. They are not Guid
        /// values, so they are compared as text.
        /// </summary>
        public const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";
        public const string TalnelioPropertyBagSiteKey = "{E5422543-E047-48AC-A249-ECEFA6562A3F}";
        public const string TalnelioPropertyBagInfoPathFormKey = "{F1F246C8-01AA-4f45-90E6-4376F5166538}";


        public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";
        public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";

        /// <summary>
        /// Fixed limit of 128, kept as a const so that it is substituted at compile time wherever
        /// it is used.
        /// </summary>
        public const int ContentTypeMaxLeafName = 128;

        public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

        /// <summary>
        /// This ID is held as a Guid, while the PublishingPageLayout string below gives the
        /// matching field by name.
        /// </summary>
        public static readonly Guid PublishingPageLayoutFieldId =
            new Guid("11BD63AE-31E6-4D7A-A8BD-E139422665B9"); //PublishingPageLayout Field ID

        //Wiki Fields
        public const string WikiField = "WikiField";

        //Publishing Fields
        public const string CanvasContent = "CanvasContent1"; //WIKI
        public const string PublishingPageContent = "PublishingPageContent";
        public const string PublishingPageLayout = "PublishingPageLayout";

        public const string PublishingWebTemplate = "CMSPUBLISHING";
        public const string PublishingWebTemplateWithWF = "BLANKINTERNET";//If the site has another WF, choose the less coplicated

        /// <summary>
        /// The feature IDs are static readonly Guids because Guid values cannot be declared const.
        /// </summary>
        public static readonly Guid WikiPageHomePageFeatureId = new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");

        public static readonly Guid PublishingFeatureId = new Guid("{F6924D36-2FA8-4f0b-B16D-06B7250180FA}");
        public static readonly Guid PublishingInfraStructureFeatureId = new Guid("{94C94CA6-B32F-4da9-A9E3-1F3D343D7ECB}");
        public static readonly Guid SitePagesFeatureId = new Guid("{83E265C9-3116-4F2F-A1EF-07A30A05CD21}");
    }
}
