/*
 * Declares shared constant values in one static class: string keys, Guid identifiers, names, a
 * namespace URI and a length limit. No state is kept and no call order applies. The Guid values
 * are static readonly fields because a Guid cannot be declared const.
 */
using System;

namespace Talnelio.Common.SPS2007Handler
{
    public static class Constants
    {
        #region  Constantas

        /// <summary>
        /// These three keys are stored as brace-wrapped GUID text in const strings, not as Guid
        /// values, so callers can use them directly wherever a string key is expected.
        /// </summary>
        public const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";
        public const string TalnelioPropertyBagSiteKey = "{E5422543-E047-48AC-A249-ECEFA6562A3F}";
        public const string TalnelioPropertyBagInfoPathFormKey = "{F1F246C8-01AA-4f45-90E6-4376F5166538}";

        public static readonly Guid BadItemId = new Guid("20EA3488-2D57-424e-99F0-7F12E8DFD575");

        /// <summary>
        /// All readers share a single array instance, which lists sixteen characters, including
        /// tab.
        /// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = { '\\', '/', ':', '*', '?', '\"', '#', '%', '<', '>', '{', '}', '|', '\t', '~', '&' };

        public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";
        public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";

        /// <summary>
        /// The limit is 128, as an int. Because it is const, the value is copied into referencing
        /// code when that code is compiled.
        /// </summary>
        public const int ContentTypeMaxLeafName = 128;

        public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

        public static readonly Guid PublishingPageLayoutFieldId = new Guid("F1E72668-B13A-448A-A2D2-3525822395A9");

        public const string WikiField = "WikiField";
        public const string CanvasContent = "CanvasContent1";

        public const string PublishingPageContent = "PublishingPageContent";
        public const string PublishingPageLayout = "PublishingPageLayout";
        public const string PublishingWebTemplate = "CMSPUBLISHING";
        public const string PublishingWebTemplateWithWF = "BLANKINTERNET";

        public static readonly Guid WikiPageHomePageFeatureId = new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");
        public static readonly Guid PublishingFeatureId = new Guid("94C94CA6-B32F-4da9-A9E3-1F3D343D7ECB");
        public static readonly Guid PublishingInfraStructureFeatureId = new Guid("F6924D36-2FA8-4f0b-B16D-06B7250180FA");
        public static readonly Guid SitePagesFeatureId = new Guid("542f96b6-1b71-4074-8c16-54c08c47845f");

        #endregion
    }
}
