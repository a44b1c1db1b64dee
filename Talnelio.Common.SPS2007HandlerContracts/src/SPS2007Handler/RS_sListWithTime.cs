/*
 * Pairs an internal name with a last-modified time and an emptiness flag as three DataMember
 * properties. The class only stores values, so IsEmpty is whatever the producer sets and is not
 * derived from any other member.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RS_sListWithTime
    {
        private string _InternalName;
        private DateTime _LastModified;
        private bool _IsEmpty;

        [DataMember]
        public string InternalName
        {
            get { return this._InternalName; }
            set { this._InternalName = value; }
        }

        [DataMember]
        public DateTime LastModified
        {
            get { return this._LastModified; }
            set { this._LastModified = value; }
        }

        [DataMember]
        public bool IsEmpty
        {
            get { return this._IsEmpty; }
            set { this._IsEmpty = value; }
        }
    }
}
