/*
 * Event data that carries a SecurityEntityMapping together with a SecurityEntityPair, both held in
 * read-only fields.
 */
using System;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class SecurityEntityMappingEventArgs : EventArgs
    {
        public SecurityEntityMappingEventArgs(SecurityEntityMapping mapping, SecurityEntityPair pair)
        {
            Mapping = mapping;
            Pair = pair;
        }

        public readonly SecurityEntityMapping Mapping;
        public readonly SecurityEntityPair Pair;
    }
}
