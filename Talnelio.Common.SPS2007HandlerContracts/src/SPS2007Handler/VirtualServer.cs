/*
 * Describes a virtual server as a data contract: id, URL and alternate URLs, names, site count,
 * included paths, state flags, a file post size limit and blocked file extensions. The shorter
 * constructors chain to the three-argument one, which sets the defaults.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class VirtualServer
    {
        public VirtualServer() : this(Guid.Empty, string.Empty, string.Empty) { }
        public VirtualServer(Guid id, string url) : this(id, url, string.Empty) { }
        public VirtualServer(Guid id, string url, string name)
        {
            Id      = id;
            Url     = url;
            Name    = name;
            SiteCount = 0;
            Enabled = true;

            // 52428800 is 50 × 1024 × 1024; like Enabled = true, this default applies only to
            // objects built through a constructor, since DataContractSerializer skips constructors
            // on deserialization.
            MaxFilePostSize = 52428800;
        }

        [DataMember]
        public String[] AlternateUrls { get; set; }
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public String Url { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String FullName { get; set; }
        [DataMember]
        public String NetBIOS { get; set; }
        [DataMember]
        public int SiteCount { get; set; }
        [DataMember]
        public Prefix[] IncludedPaths { get; set; }
        [DataMember]
        public Boolean  Enabled { get; set; }
        [DataMember]
        public bool IsBroken { get; set; }
        [DataMember]
        public bool IsBasic { get; set; }
        [DataMember]
        public long  MaxFilePostSize { get; set; }
        [DataMember]
        public string[]  BlockedFileExtensions { get; set; }
    }
}
