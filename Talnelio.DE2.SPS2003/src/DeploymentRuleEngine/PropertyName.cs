/*
 * Names the item properties, each with a display name. Invalid is first, so a zero value reads as
 * Invalid. Nine members share names with DeployOptionName. The three ListTemplate members and Url,
 * OwnerLoginName, OwnerDisplayName and SiteTemplateName come before Title, so from Title on each
 * shared member sits seven higher than its DeployOptionName counterpart.
 */
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum PropertyName
    {
        [EnumDisplayNameAttribute(DisplayName = "Invalid")]
        Invalid,

        [EnumDisplayNameAttribute(DisplayName = "Description")]
        Description,

        [EnumDisplayNameAttribute(DisplayName = "Language Id")]
        LanguageId,

        [EnumDisplayNameAttribute(DisplayName = "Language Name")]
        LanguageName,

        /// <summary>
        /// The three ListTemplate members take values 4, 5 and 6; in DeployOptionName the value 4
        /// is Title.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "List Template Name")]
        ListTemplateName,

        [EnumDisplayNameAttribute(DisplayName = "List Template Server Template")]
        ListTemplateServerTemplate,

        [EnumDisplayNameAttribute(DisplayName = "List Template BaseType")]
        ListTemplateBaseType,

        [EnumDisplayNameAttribute(DisplayName = "Url")]
        Url,

        [EnumDisplayNameAttribute(DisplayName = "Owner Login Name")]
        OwnerLoginName,

        [EnumDisplayNameAttribute(DisplayName = "Owner Display Name")]
        OwnerDisplayName,

        [EnumDisplayNameAttribute(DisplayName = "Site Template Name")]
        SiteTemplateName,

        [EnumDisplayNameAttribute(DisplayName = "Title")]
        Title,

        /// <summary>
        /// Displayed as Deploy Files, whereas the same-named DeployOptionName member is displayed
        /// as Deploy Items.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Deploy Files")]
        DeployFiles,

        [EnumDisplayNameAttribute(DisplayName = "Deploy Hierarchy")]
        DeployHierarchy,

        [EnumDisplayNameAttribute(DisplayName = "Flat Deploy")]
        FlatDeploy,

        /// <summary>
        /// Last member, value 15; there are no members for the two navigation options that
        /// DeployOptionName adds.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Enable Quick Launch")]
        EnableQuickLaunch
    }
}
