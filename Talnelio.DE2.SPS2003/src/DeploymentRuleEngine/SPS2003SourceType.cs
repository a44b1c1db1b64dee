/*
 * Lists the kinds of source item, from web application down to folder, each with a display name.
 * Several display names differ from member names: VirtualServer shows as Web Application, RootSite
 * as Site Collection and WSS as Sub Site.
 */
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum SPS2003SourceType
    {
        [EnumDisplayNameAttribute(DisplayName = "Web Application")]
        VirtualServer,

        [EnumDisplayNameAttribute(DisplayName = "Site Collection")]
        RootSite,

        [EnumDisplayNameAttribute(DisplayName = "Sub Site")]
        WSS,

        /// <summary>
        /// Restricted by attribute to the SPS2003 info store type, as is AreaListing.
        /// </summary>
        [UsableLocation(InfoStoreType = InfoStoreType.SPS2003)]
        [EnumDisplayNameAttribute(DisplayName = "Area")]
        Area,

        [EnumDisplayNameAttribute(DisplayName = "Site")]
        Site,

        [EnumDisplayNameAttribute(DisplayName = "Document Library")]
        DocLib,

        [EnumDisplayNameAttribute(DisplayName = "Image Library")]
        ImgLib,

        [EnumDisplayNameAttribute(DisplayName = "List")]
        List,

        /// <summary>
        /// Shares the display text Folder/List with DefaultSourceType.Folder, but its value here is
        /// 8, not 0.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Folder/List")]
        Folder,

        /// <summary>
        /// AreaListing comes last here at 9, whereas in TargetType it follows Site at 5, so numeric
        /// values do not carry over between the two enums.
        /// </summary>
        [UsableLocation(InfoStoreType = InfoStoreType.SPS2003)]
        [EnumDisplayNameAttribute(DisplayName = "Area Listing")]
        AreaListing
    }
}
