/*
 * Event data that carries a SecurityGroupsMapping together with a SecurityGroupsPair, both held in
 * read-only fields.
 */
using System;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class SecurityGroupsMappingEventArgs : EventArgs
    {
        public SecurityGroupsMappingEventArgs(SecurityGroupsMapping mapping, SecurityGroupsPair pair)
        {
            Mapping = mapping;
            Pair = pair;
        }

        public readonly SecurityGroupsMapping Mapping;
        public readonly SecurityGroupsPair Pair;
    }
}
