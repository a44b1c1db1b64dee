/*
 * Describes one property by name, title and type, all plain strings in DataMember properties. Type
 * is free text, so no set of allowed values is enforced and null passes through.
 */
using System;

using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RS_sProperty
    {
        private string _Name;
        private string _Title;
        private string _Type;

        [DataMember]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        [DataMember]
        public string Title
        {
            get { return this._Title; }
            set { this._Title = value; }
        }

        [DataMember]
        public string Type
        {
            get { return this._Type; }
            set { this._Type = value; }
        }
    }
}
