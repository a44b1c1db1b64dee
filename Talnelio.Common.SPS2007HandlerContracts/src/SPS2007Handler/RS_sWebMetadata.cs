/*
 * A flat set of serialized properties describing a web, with no logic or validation of its own.
 * Reference members such as PropertyBag, CurrentUser, SourceSiteCustomMetaData and the Hashtables
 * may arrive null. Value-type members take their defaults (false, 0, DateTime.MinValue) when the
 * producer never set them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContractAttribute]
    public class RS_sWebMetadata
    {
        /// <summary>
        /// A string-to-string map with no default instance, so readers must allow for a null bag.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> PropertyBag { get; set; }

        [DataMember]
        public string WebID { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Author { get; set; }

        /// <summary>
        /// Unsigned, unlike the int LCID on RootSite and TSPLanguage, so moving a value between
        /// them needs an explicit cast.
        /// </summary>
        [DataMember]
        public uint Language { get; set; }
        [DataMember]
        public System.DateTime LastModified { get; set; }

        /// <summary>
        /// A second DateTime kept apart from LastModified; both default to DateTime.MinValue when
        /// unset.
        /// </summary>
        [DataMember]
        public System.DateTime LastModifiedForceRecrawl { get; set; }

        /// <summary>
        /// Held as a string, not a bool, so its text passes through unparsed.
        /// </summary>
        [DataMember]
        public string NoIndex { get; set; }

        [DataMember]
        public bool ValidSecurityInfo { get; set; }

        [DataMember]
        public bool InheritedSecurity { get; set; }

        [DataMember]
        public bool InheritNavigation { get; set; }
        [DataMember]
        public bool InheritCurrentNavigation { get; set; }

        [DataMember]
        public bool IncludePageNavigation { get; set; }

        [DataMember]
        public bool IncludeSubSiteNavigation { get; set; }

        [DataMember]
        public bool GlobalIncludeSubSites { get; set; }

        [DataMember]
        public bool GlobalIncludePages { get; set; }

        [DataMember]
        public bool CurrentIncludeSubsites { get; set; }

        [DataMember]
        public bool CurrentIncludePages { get; set; }
        [DataMember]
        public bool AllowAnonymousAccess { get; set; }
        [DataMember]
        public bool AnonymousViewListItems { get; set; }
        /// <summary>
        /// Plain text; this contract does not parse or check its format.
        /// </summary>
        [DataMember]
        public string Permissions { get; set; }

        [DataMember]
        public bool ExternalSecurity { get; set; }

        [DataMember]
        public string CategoryId { get; set; }
        [DataMember]
        public string CategoryName { get; set; }
        [DataMember]
        public string CategoryIdPath { get; set; }
        [DataMember]
        public bool IsBucketWeb { get; set; }
        [DataMember]
        public bool UsedInAutocat { get; set; }
        [DataMember]
        public string CategoryBucketID { get; set; }
        [DataMember]
        public string WelcomePageUrl { get; set; }
        [DataMember]
        public int WebTemplateId { get; set; }
        [DataMember]
        public string WebTemplateName { get; set; }
        /// <summary>
        /// A narrow type: casting an int above 65535 into it wraps in an unchecked context.
        /// </summary>
        [DataMember]
        public ushort TimeZone { get; set; }
        /// <summary>
        /// Signed 16-bit, so values outside -32768..32767 cannot be stored.
        /// </summary>
        [DataMember]
        public short ConfigurationId { get; set; }
        /// <summary>
        /// A nested data contract, serialized as part of this object's XML.
        /// </summary>
        [DataMember]
        public TSPUser CurrentUser { get; set; }
        [DataMember]
        public string QuickLaunch { get; set; }
        [DataMember]
        public string TopNavigationBar { get; set; }
        [DataMember]
        public bool OnTopLinkBar { get; set; }
        [DataMember]
        public bool OnQuickLaunchNav { get; set; }
        /// <summary>
        /// Keys and values are typed as object. Only types the serializer already knows, such as
        /// primitives and strings, round-trip without extra known-type declarations.
        /// </summary>
        [DataMember]
        public Hashtable ExcludedUrlsWithGuid { get; set; }
        [DataMember]
        public Hashtable ExcludedCurrentNavUrlsWithGuid { get; set; }
        [DataMember]
        public SourceSiteCustomMetaData SourceSiteCustomMetaData { get; set; }
        [DataMember]
        public bool IsPublishingActivated { get; set; }
        [DataMember]
        public bool IsPublishingInfrastructureActivated { get; set; }
       
    }
}
