/*
 * Two plain choices, All and Last; unlike the neighbouring enums they carry no display names.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public enum DeployItemVersions
    {
        All,
        Last
    }
}
