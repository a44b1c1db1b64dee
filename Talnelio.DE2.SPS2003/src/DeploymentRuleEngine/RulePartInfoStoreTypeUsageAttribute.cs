/*
 * Class-level marker naming the info store type a rule part applies to; it can be repeated, is
 * inherited and defaults to SPS2003.
 */
using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RulePartInfoStoreTypeUsageAttribute : Attribute
    {
        public RulePartInfoStoreTypeUsageAttribute()
        {
            InfoStoreType = InfoStoreType.SPS2003;
        }

        public InfoStoreType InfoStoreType { get; set; }
    }
}
