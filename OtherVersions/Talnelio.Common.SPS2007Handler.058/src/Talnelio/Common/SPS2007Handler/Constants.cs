/*
 * Shared identifiers and names used across the handler: property bag keys, platform feature and
 * field GUIDs, page field and web template names, and the characters and length limit for content
 * type names.
 */
using System;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Common Constants
	/// </summary>
	public static class Constants
	{
		public static readonly Guid BadItemId = new Guid("EediOba299-5E89B3-05-BA991-E9999515");

		/// <summary>
		/// These keys are kept as GUID text in braces, as strings rather than Guid values.
		/// </summary>
		public const string TalnelioPropertyBagPropertyKey = @"{DFC8691F-2432-4741-B780-3CAE3235A612}";
		public const string TalnelioPropertyBagSiteKey = @"{E5422543-E047-48AC-A249-ECEFA6562A3F}";
		public const string TalnelioPropertyBagInfoPathFormKey = @"{F1F246C8-01AA-4f45-90E6-4376F5166538}";

		/// <summary>
		/// View SPContentType.cs in SharePoint API
		/// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = new char[] { '\\', '/', ':', '*', '?', '"', '#', '%', '<', '>', '{', '}', '|', '\t', '~', '&' };

		public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";
		public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";
		/// <summary>
		/// Maximum length of a content type leaf name, in characters.
		/// </summary>
		public const int ContentTypeMaxLeafName = 128;

		/// <summary>
		/// This value ends with a colon, so it serves as a prefix with more text appended after it.
		/// </summary>
		public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

		/// <summary>
		/// Fixed GUIDs of a SharePoint field and of SharePoint features. They must equal the
		/// platform's own values to match anything.
		/// </summary>
		public static readonly Guid PublishingPageLayoutFieldId		= new Guid("{F3F09299-22A7-4654-8F9A-FD9E89636B55}");
		public static readonly Guid WikiPageHomePageFeatureId		= new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");
		public static readonly Guid PublishingFeatureId				= new Guid("94C94CA6-B32F-4da9-A9E3-1F3D343D7ECB");
		public static readonly Guid PublishingInfraStructureFeatureId=new Guid("F6924D36-2FA8-4f0b-B16D-06B7250180FA");
		public static readonly Guid SitePagesFeatureId				= new Guid("00BFEA71-3A1D-41D3-A0EE-651D11570120");

		/// <summary>
		/// Internal names of page content and layout fields. They are matched against SharePoint
		/// field internal names as exact strings.
		/// </summary>
		public const string WikiField			= "WikiField";
		public const string CanvasContent		= "CanvasContent1";
		public const string PublishingPageContent = "PublishingPageContent";
		public const string PublishingPageLayout = "PublishingPageLayout";
		/// <summary>
		/// SharePoint web template names for publishing sites.
		/// </summary>
		public const string PublishingWebTemplate = "CMSPUBLISHING";
		public const string PublishingWebTemplateWithWF = "BLANKINTERNET";
	}
}
