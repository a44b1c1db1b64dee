/*
 * Names the deploy options, each tagged with display text through EnumDisplayNameAttribute.
 * Invalid is first and so has the value zero, the default of any unassigned field of this type.
 * Most members share names with PropertyName but not numbers: Title is 4 here and 11 there. So the
 * two enums line up only by name, not by cast.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum DeployOptionName
    {
        /// <summary>
        /// Only Invalid carries a location attribute, which marks it as usable in both
        /// locations.
        /// </summary>
        [UsableLocation(InfoStoreLocation = InfoStoreLocation.Both)]
        [EnumDisplayNameAttribute(DisplayName = "Invalid")]
        Invalid,

        [EnumDisplayNameAttribute(DisplayName = "Description")]
        Description,

        [EnumDisplayNameAttribute(DisplayName = "Language Id")]
        LanguageId,

        [EnumDisplayNameAttribute(DisplayName = "Language Name")]
        LanguageName,

        [EnumDisplayNameAttribute(DisplayName = "Title")]
        Title,

        /// <summary>
        /// Shown as Deploy Items, while PropertyName.DeployFiles is shown as Deploy Files.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Deploy Items")]
        DeployFiles,

        [EnumDisplayNameAttribute(DisplayName = "Deploy Hierarchy")]
        DeployHierarchy,

        [EnumDisplayNameAttribute(DisplayName = "Flat Deploy")]
        FlatDeploy,

        [EnumDisplayNameAttribute(DisplayName = "Enable Quick Launch")]
        EnableQuickLaunch,

        /// <summary>
        /// InheritNavigation and OnTopNavigationBar, values 9 and 10, have no member of the same
        /// name in PropertyName.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Inherit Navigation")]
        InheritNavigation,

        [EnumDisplayNameAttribute(DisplayName = "On Top Navigation Bar")]
        OnTopNavigationBar
    }
}
