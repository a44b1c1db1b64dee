/*
 * Gathers shared fixed values: Guid identifiers, brace-wrapped GUID strings used as property-bag
 * keys, a character set, field and template names, schema URIs and request identifiers. The Guid
 * and array members are static readonly because neither type can be a C# constant. They are built
 * once when the class is first used.
 */
namespace Talnelio.Common.Net3
{
    using System;

    public static class Constants
    {
        public static readonly Guid BadItemId = new Guid("B9C3E003-ABC0-4d06-94EC-6570BCD33537");

        /// <summary>
        /// These keys are brace-wrapped. Guid.ToString() with no argument gives the "D" format
        /// without braces, so matching a key against a Guid needs the "B" format.
        /// </summary>
        public const string TalnelioPropertyBagPropertyKey = "{DFC8691F-2432-4741-B780-3CAE3235A612}";

        public const string TalnelioPropertyBagSiteKey = "{E5422543-E047-48AC-A249-ECEFA6562A3F}";

        public const string TalnelioPropertyBagInfoPathFormKey = "{F1F246C8-01AA-4f45-90E6-4376F5166538}";

        /// <summary>
        /// This array holds 16 characters, including tab. readonly fixes only the reference, so the
        /// array contents are shared by every caller and can still be changed.
        /// </summary>
        public static readonly char[] SPContentTypeInvalidCharacters = new[]
                                           {
                                               '\\',
                                               '/',
                                               ':',
                                               '*',
                                               '?',
                                               '"',
                                               '#',
                                               '%',
                                               '<',
                                               '>',
                                               '{',
                                               '}',
                                               '|',
                                               '\t',
                                               '~',
                                               '&'
                                           };

        public const string LotusNotesFormTemplateLibraryName = "LotusNotesFormTemplateLibrary";

        public const string LotusNotesFormNamespaceUri = "http://schemas.microsoft.com/sharepoint/v3/contenttype/lotusnotesforms";

        /// <summary>
        /// Const values are copied into every calling assembly at build time, so changing one means
        /// rebuilding those callers.
        /// </summary>
        public const int ContentTypeMaxLeafName = 128;

        public const string InfoPathTemplateSchemaConstant = "urn:schemas-microsoft-com:office:infopath:";

        public static readonly Guid WikiPageHomePageFeatureId = new Guid("00BFEA71-D8FE-4FEC-8DAD-01C19A6E4053");

        public static readonly Guid PublishingPageLayoutFieldId = new Guid("F6031DCD-BE36-4078-BD82-93B1E691707D");

        public static readonly Guid PublishingFeatureId = new Guid("AEBC918D-B20F-4a11-A1DB-9ED84D79C87E");
        
        public static readonly Guid PublishingInfraStructureFeatureId = new Guid("F6924D36-2FA8-4f0b-B16D-06B7250180FA");
        
        public const string WikiField                                        = @"WikiField";
        public const string PublishingPageContent                            = @"PublishingPageContent";
        public const string PublishingPageLayout                             = @"PublishingPageLayout";

        public const string PublishingWebTemplate                            = @"CMSPUBLISHING";
        public const string PublishingWebTemplateWithWF                      = @"BLANKINTERNET";

        public const string DefaultClientId = @"00000000-0000-0000-0000-000000000000";

        public const string UserAgent = @"ISV|TalnelioInc|TalnelioDeployerforOffice365/V3.4";
        public const string TenantId = @"00000000-0000-0000-0000-000000000000";
    }
}
