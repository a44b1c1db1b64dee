using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    /// <summary>
    /// Marks a field with where it can be used. The defaults are Source and
    /// SPS2003.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class UsableLocationAttribute : Attribute
    {
        public UsableLocationAttribute()
        {
            InfoStoreLocation = InfoStoreLocation.Source;
            InfoStoreType = InfoStoreType.SPS2003;
        }

        public InfoStoreLocation InfoStoreLocation { get; set; }
        public InfoStoreType InfoStoreType { get; set; }
    }
}
