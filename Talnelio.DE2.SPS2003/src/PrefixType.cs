/*
 * Two serializable prefix kinds, explicit or wildcard inclusion, valued 0 and 1.
 */
using System;
using Talnelio.Common;


namespace Talnelio.DE2.SPS2003
{
    [Serializable]
    public enum PrefixType
    {
        ExplicitInclusion,
        WildcardInclusion
    }
}
