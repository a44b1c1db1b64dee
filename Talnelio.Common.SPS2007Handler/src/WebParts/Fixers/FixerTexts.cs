namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>Log texts of the web-part fixers' failures.</summary>
    internal static class Err
    {
        internal const string Wp_CommonPropertiesCopyFailure = "Common property {0} of web part {1} could not be copied: {2}";
        internal const string Wp_PropertySetFailure = "Web part {0}: property {1} could not be set to '{2}': {3}";
        internal const string Wp_PropertySetNotHandleborted = "Property {0} of web part {2}: no value of type {1} is made from text";
        internal const string Wp_InvalidVariationValue = "Property {0} of web part {1} on page {2} of {3} holds a link that was not resolved";
        internal const string Wp_InvalidSubProperyVariationValue = "{0} of property {1} of web part {2} on page {3} of {4} holds a link that was not resolved";
        internal const string Wp_ConstructorFactorySetting = "The query web part's list data could not be set: {0}";
    }

    /// <summary>Log texts of the web-part fixers' warnings.</summary>
    internal static class Wrn
    {
        internal const string Wp_PropertyNotWriteble = "Property {0} of web part {1} is read-only";
    }

    /// <summary>Log texts of the list view web part fixer.</summary>
    internal static class StringResources
    {
        internal const string ErrorListViewWebPartFixer = "List view web part {0}: its view could not be set: {1}";
        internal const string ErrorListViewWebPartFixerNullXmlGenerator = "List {0} ({1}) of {2} has no list source generator";
        internal const string ErrorListViewFixReplaceViewFields = "The view fields of list {0} of {1} could not be mapped: {2}";
        internal const string ErrorListViewFixEventsNullXmlGenerator = "List {0} of {1} has no list source generator; the toolbar is left as it is";
        internal const string ErrorListViewWebPartFixerFixEvents = "The toolbar of list {0} of {1} could not be set: {2}";
    }

    /// <summary>The Content Query web part's properties that its fixer maps to the target.</summary>
    internal static class HouseKeepingProperties
    {
        internal const string SourceDataScope = "WebUrl";
        internal const string SpListProperty = "ListGuid";
        internal const string SpTargetWebProperty = "ListId";
        internal const string ListGuidZeroProperty = "00000000-0000-0000-0000-000000000000";
        internal const string SpTargetDataProperty = "SortBy";
        internal const string SortFieldProperty = "SortByFieldType";
        internal const string ListConstructorSortOrder = "SortByDirection";
        internal const string SortOrderEnum = "Asc";
        internal const string SortOrderNonNumber = "Desc";
    }

    /// <summary>The Content Query web part's scope URLs: relative to the site collection.</summary>
    internal static class UrlUtils
    {
        internal const string Sprt = "/";
        internal const string AbsolutePath = "~sitecollection";
    }
}

namespace Talnelio.Common.SPS2007Handler.Migration.Common
{
    internal static class Constants
    {
        /// <summary>Joins a source item and its target parent in a link resolver lookup (item|parent).</summary>
        internal const string Sep = "|";
    }
}
