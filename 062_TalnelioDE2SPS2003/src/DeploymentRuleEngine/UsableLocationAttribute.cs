using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    /// <summary>
    /// Marks a field with where it can be used. The defaults are SourceClient and
    /// SPS2003RemoteLocal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class UsableLocationAttribute : Attribute
    {
        public UsableLocationAttribute()
        {
            InfoStoreLocation = InfoStoreLocation.SourceClient;
            InfoStoreType = InfoStoreType.SPS2003RemoteLocal;
        }

        public InfoStoreLocation InfoStoreLocation { get; set; }
        public InfoStoreType InfoStoreType { get; set; }
    }
}
