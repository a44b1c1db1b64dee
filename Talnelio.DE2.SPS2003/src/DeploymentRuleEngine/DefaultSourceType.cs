/*
 * Holds a single source type, Folder, pinned to zero and displayed as Folder/List.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum DefaultSourceType
    {
        [EnumDisplayNameAttribute(DisplayName = "Folder/List")]
        Folder = 0,
    }
}
