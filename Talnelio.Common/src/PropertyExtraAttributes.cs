/*
 * Holds only string constants that serve as attribute keys for properties; there are no instance
 * members or methods. The constant names often differ from the values they carry, so code that
 * matches on these keys must use the value, not the name.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common
{
    public class PropertyExtraAttributes
    {
        /// <summary>
        /// In this group each value is identical to its constant name, spelling included.
        /// </summary>
        public const String PropertyExtraAttributesEntry = "PropertyExtraAttributesEntry";
        public const String PropertyFormatCurrencyEntry = "PropertyFormatCurrencyEntry";
        public const String PropertyLCIDEntry = "PropertyLCIDEntry";
        public const String PropertyUserSelectionModeEntry = "PropertyUserSelectionModeEntry";
        public const String PropertyAllowMultipleValues = "PropertyAllowMultipleValues";
        public const String PropertyOrigNameEntry = "PropertyOrigNameEntry";
        public const String PropertyDateAndTimeEntry = "PropertyDateAndTimeEntry";
        public const String PropertyIsSuveryQuestion = "PropertyIsSuveryQuestion";

        /// <summary>
        /// Apart from PropertyFormat, these values drop the "Property" prefix and sometimes more.
        /// For example, PropertyMulti is "Mult" and PropertyIsPercentage is "Percentage", so a
        /// search by value finds shorter strings than the names suggest.
        /// </summary>
        public const String PropertyFormat = "PropertyFormat";
        public const String PropertyHidden = "Hidden";
        public const String PropertyMulti = "Mult";
        public const String PropertyEnableLookup = "EnableLookup";
        public const String PropertySealed = "Sealed";
        public const String PropertyIsPercentage = "Percentage";
        public const String PropertyIsDecimals = "Decimals";
        public const String PropertyUserSelectionMode = "UserSelectionMode";
        public const String PropertyColName = "ColName";
        public const String PropertyReadOnly = "ReadOnly";
        public const String PropertyName = "Name";
        public const String PropertyRequired = "Required";
        public const String PropertyTypeName = "Type";
        public const String PropertyShowField = "ShowField";
        public const String PropertyStaticName = "StaticName";
        public const String PropertyDisplayName = "DisplayName";
        public const String PropertyList = "List";
        public const String PropertyWebId = "WebId";
        public const String PropertyCountRelated = "CountRelated";
        public const String PropertyAuthoringInfo = "AuthoringInfo";

        /// <summary>
        /// A mixed group: PropertyManagedMetadata, PropertyKeywordNode and PropertyNode repeat
        /// their names, while the others use the short style.
        /// </summary>
        public const String PropertyManagedMetadata = "PropertyManagedMetadata";
        public const String PropertyKeywordNode = "PropertyKeywordNode";
        public const String PropertyBaseType = "BaseType";
        public const String PropertyBaseRenderingType = "BaseRenderingType";
        public const String PropertyRichText = "RichText";
        public const String PropertyRichTextMode = "RichTextMode";
        public const String PropertyFromBaseType = "FromBaseType";
        public const String PropertyShowInListSettings = "ShowInListSettings";
        public const String PropertyNode = "PropertyNode";
        public const String PropertyShowInEditForm = "ShowInEditForm";
        public const String PropertyAllowFillInChoice = "AllowFillInChoice";
        public const String PropertyMMFieldHidden = "MMFieldHidden";
        /// <summary>
        /// The MM prefix in the names is not kept consistently in the values: SspId and TermSetId
        /// drop it, while MMFieldHidden keeps it and MMAnchorTermId differs from its name. Because
        /// these are const, callers in other assemblies hold copies of the values and must be
        /// rebuilt if a value changes.
        /// </summary>
        public const String PropertyMMSspId = "SspId";
        public const String PropertyMMTermSetId = "TermSetId";
        public const String PropertyMMTermGroupId = "TermGroupId";
        public const String PropertyMMTermSetName = "TermSetName";
        public const String PropertyMMTermSetHierarchy = "TermSetHierarchy";
        public const String PropertyMMAnchorId = "MMAnchorTermId";
    }
}
