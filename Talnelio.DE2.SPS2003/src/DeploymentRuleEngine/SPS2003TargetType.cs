/*
 * Three target platforms, OneDrive, Microsoft Teams and SharePoint, tagged with the short
 * EnumDisplayName form of the display-name attribute.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum SPS2003TargetType
    {
        [EnumDisplayName(DisplayName = "OneDrive")]
        OneDrive,

        [EnumDisplayName(DisplayName = "Microsoft Teams")]
        MicrosoftTeams,

        [EnumDisplayName(DisplayName = "SharePoint")]
        SharePoint
    }
}
