/*
 * Stamps an entry time, by default the local current time; the parameterless constructor lets
 * serializers create it.
 */
using System;
using System.Xml.Serialization;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    [Serializable]
    public class ExtraData 
    {
        public DateTime EntryDateTime;

        public ExtraData() : this(DateTime.Now) { }

        public ExtraData(DateTime dt)
        {
            EntryDateTime = dt;
        }
    }
}
