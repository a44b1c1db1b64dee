/*
 * Carries one entry as a URL, a last-modified time and a folder flag. Because the class is a
 * DataContract, serializers that honour that attribute write and read only the three DataMember
 * properties.
 */
using System;

using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RS_sFPUrl
    {
        private string _Url;
        private DateTime _LastModified;
        private bool _IsFolder;

        [DataMember]
        public string Url
        {
            get { return this._Url; }
            set { this._Url = value; }
        }

        /// <summary>
        /// If LastModified is never set, it stays DateTime.MinValue and is sent as that value
        /// rather than left out.
        /// </summary>
        [DataMember]
        public DateTime LastModified
        {
            get { return this._LastModified; }
            set { this._LastModified = value; }
        }

        [DataMember]
        public bool IsFolder
        {
            get { return this._IsFolder; }
            set { this._IsFolder = value; }
        }
    }
}
