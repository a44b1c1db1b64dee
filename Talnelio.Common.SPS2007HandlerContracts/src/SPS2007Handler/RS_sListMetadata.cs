/*
 * Holds a list's title, description, template, timestamps, security flags and root folder as
 * sixteen plain properties. Each is a DataMember backed by its own private field, with no checks
 * in the accessors. Nothing is computed or validated here: whatever the producer assigns passes
 * through unchanged. Members left unassigned serialize as their defaults: null strings, false
 * flags, zero ReadSecurity and DateTime.MinValue times.
 */
using System;

using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RS_sListMetadata
    {
        private string _Title;
        private string _Description;
        /// <summary>
        /// BaseType and BaseTemplate are kept as strings, so no enum range is enforced; any text
        /// the producer sets, including null, goes through unchanged.
        /// </summary>
        private string _BaseType;
        private string _BaseTemplate;
        private string _DefaultViewUrl;
        /// <summary>
        /// The two DateTime members are independent: nothing here ties LastModifiedForceRecrawl to
        /// LastModified or orders them, and each keeps whatever Kind the caller gave it.
        /// </summary>
        private DateTime _LastModified;
        private DateTime _LastModifiedForceRecrawl;
        private string _Author;
        /// <summary>
        /// The security flags are separate booleans with no rules between them; for example,
        /// InheritedSecurity can be true while ValidSecurityInfo is false, and both serialize
        /// exactly as set.
        /// </summary>
        private bool _ValidSecurityInfo;
        private bool _InheritedSecurity;
        private bool _AllowAnonymousAccess;
        private bool _AnonymousViewListItems;
        /// <summary>
        /// ReadSecurity is a raw int with no range check, so any value is accepted, including zero
        /// from an instance where it was never set.
        /// </summary>
        private int _ReadSecurity;
        /// <summary>
        /// Permissions is an opaque string here; this class neither parses nor checks it.
        /// </summary>
        private string _Permissions;
        private bool _MultipleDataList;
        private string _RootFolder;

        [DataMember]
        public string Title
        {
            get { return this._Title; }
            set { this._Title = value; }
        }

        [DataMember]
        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }

        [DataMember]
        public string BaseType
        {
            get { return this._BaseType; }
            set { this._BaseType = value; }
        }

        [DataMember]
        public string BaseTemplate
        {
            get { return this._BaseTemplate; }
            set { this._BaseTemplate = value; }
        }

        [DataMember]
        public string DefaultViewUrl
        {
            get { return this._DefaultViewUrl; }
            set { this._DefaultViewUrl = value; }
        }

        [DataMember]
        public DateTime LastModified
        {
            get { return this._LastModified; }
            set { this._LastModified = value; }
        }

        [DataMember]
        public DateTime LastModifiedForceRecrawl
        {
            get { return this._LastModifiedForceRecrawl; }
            set { this._LastModifiedForceRecrawl = value; }
        }

        [DataMember]
        public string Author
        {
            get { return this._Author; }
            set { this._Author = value; }
        }

        [DataMember]
        public bool ValidSecurityInfo
        {
            get { return this._ValidSecurityInfo; }
            set { this._ValidSecurityInfo = value; }
        }

        [DataMember]
        public bool InheritedSecurity
        {
            get { return this._InheritedSecurity; }
            set { this._InheritedSecurity = value; }
        }

        [DataMember]
        public bool AllowAnonymousAccess
        {
            get { return this._AllowAnonymousAccess; }
            set { this._AllowAnonymousAccess = value; }
        }

        [DataMember]
        public bool AnonymousViewListItems
        {
            get { return this._AnonymousViewListItems; }
            set { this._AnonymousViewListItems = value; }
        }

        [DataMember]
        public int ReadSecurity
        {
            get { return this._ReadSecurity; }
            set { this._ReadSecurity = value; }
        }

        [DataMember]
        public string Permissions
        {
            get { return this._Permissions; }
            set { this._Permissions = value; }
        }

        [DataMember]
        public bool MultipleDataList
        {
            get { return this._MultipleDataList; }
            set { this._MultipleDataList = value; }
        }

        [DataMember]
        public string RootFolder
        {
            get { return this._RootFolder; }
            set { this._RootFolder = value; }
        }
    }
}
