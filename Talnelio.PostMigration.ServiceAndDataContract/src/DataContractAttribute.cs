/*
 * Declares an empty attribute that this namespace's [DataContract] usages resolve to.
 */
using System;

namespace Talnelio.PostMigration.ServiceAndDataContract
{
    internal class DataContractAttribute : Attribute
    {
        public DataContractAttribute()
        {
            
        }
    }
}
