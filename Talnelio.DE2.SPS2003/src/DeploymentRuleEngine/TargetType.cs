/*
 * Lists the kinds of item a source can be deployed to. The members mirror SPS2003SourceType, but
 * AreaListing moves up after Site and a final DoNotDeploy choice is added.
 */
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum TargetType
    {
        /// <summary>
        /// Pinned to zero, and the only member whose UsableLocation restricts InfoStoreLocation,
        /// here to Source.
        /// </summary>
        [UsableLocation(InfoStoreLocation = InfoStoreLocation.Source)]
        [EnumDisplayNameAttribute(DisplayName = "Web Application")]
        VirtualServer = 0,

        [EnumDisplayNameAttribute(DisplayName = "Site Collection")]
        RootSite,

        [EnumDisplayNameAttribute(DisplayName = "Sub Site")]
        WSS,

        /// <summary>
        /// Area and AreaListing are the members restricted by UsableLocation to the SPS2003 info
        /// store type.
        /// </summary>
        [UsableLocation(InfoStoreType = InfoStoreType.SPS2003)]
        [EnumDisplayNameAttribute(DisplayName = "Area")]
        Area,

        [EnumDisplayNameAttribute(DisplayName = "Site")]
        Site,

        [UsableLocation(InfoStoreType = InfoStoreType.SPS2003)]
        [EnumDisplayNameAttribute(DisplayName = "Area Listing")]
        AreaListing,

        [EnumDisplayNameAttribute(DisplayName = "Document Library")]
        DocLib,

        [EnumDisplayNameAttribute(DisplayName = "Image Library")]
        ImgLib,

        [EnumDisplayNameAttribute(DisplayName = "List")]
        List,

        [EnumDisplayNameAttribute(DisplayName = "Folder/List")]
        Folder,

        /// <summary>
        /// Has no source counterpart; as the last member it takes the value 10.
        /// </summary>
        [EnumDisplayNameAttribute(DisplayName = "Do Not Deploy")]
        DoNotDeploy
    }
}
