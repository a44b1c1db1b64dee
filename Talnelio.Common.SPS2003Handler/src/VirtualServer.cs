/*
 * Carries one virtual server's settings: identity, URLs, site count, state flags, included paths,
 * upload limit, blocked extensions and last connected user. It is a plain data holder that
 * XmlSerializer writes under a VirSrv root, with most values as short-named attributes. GetXml
 * passes the whole object to Utils.SerializeToXml and turns any failure into an empty string.
 * Unless a constructor or setter changes them, a new instance is enabled, has a 52428800-byte post
 * limit and an empty blocked-extension list.
 */
namespace Talnelio.Common.SPS2003Handler
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml.Serialization;
    using Talnelio.Common;

    [Serializable]
    [XmlRoot("VirSrv")]
    public class VirtualServer
    {
        private Guid _virtualServerId = Guid.Empty;
        private string _url = string.Empty;
        private string _name = string.Empty;
        private int _siteCount;
        private bool _enabled = true;
        private Prefix[] _includedPaths;
        private bool _isBroken;
        private string[] _alternateUrls;
        private bool _isBasic;
        /// <summary>
        /// 50 × 1024 × 1024 = 52428800 bytes, kept until MaxFilePostSize is set.
        /// </summary>
        private long _maxFilePostSize = 52428800; //50MB
        /// <summary>
        /// Starts non-null so callers can add to it at once, but the setter can still replace it
        /// with null.
        /// </summary>
        private List<String> _blockedFileExtensions = new List<String>();
        private string _lastConnectedUser;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it chains down so Id is Guid.Empty
        /// and Url and Name are empty strings.
        /// </summary>
        public VirtualServer()
                : this(Guid.Empty, string.Empty, string.Empty)
        {}

        public VirtualServer(Guid id, string url)
                : this(id, url, string.Empty)
        {}

        /// <summary>
        /// Only these five fields are assigned; the rest keep their initializers, so a fresh object
        /// is not broken and not basic, and has no paths, alternates or user.
        /// </summary>
        public VirtualServer(Guid id, string url, string name)
        {
            _virtualServerId = id;
            _url = url;
            _name = name;
            _siteCount = 0;
            _enabled = true;
        }

        /// <summary>
        /// XmlSerializer writes a string array attribute as one attribute value, with the items
        /// separated by spaces.
        /// </summary>
        [XmlAttribute(AttributeName = "Alternates")]
        public string[] AlternateUrls
        {
            get
            {
                return _alternateUrls;
            }
            set
            {
                _alternateUrls = value;
            }
        }

        [XmlAttribute(AttributeName = "VSrvID")]
        public Guid Id
        {
            get
            {
                return _virtualServerId;
            }
            set
            {
                _virtualServerId = value;
            }
        }

        [XmlAttribute]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [XmlAttribute]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [XmlAttribute]
        public int SiteCount
        {
            get
            {
                return _siteCount;
            }
            set
            {
                _siteCount = value;
            }
        }

        /// <summary>
        /// Each Prefix is written as a child element inside an IncPth element.
        /// </summary>
        [XmlArray("IncPth")]
        public Prefix[] IncludedPaths
        {
            get
            {
                // Reads never return null: an unset or null field yields a new empty array, while
                // the field itself stays null.
                return (_includedPaths ?? new Prefix[0]);
            }
            set
            {
                _includedPaths = value;
            }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        [XmlAttribute]
        public bool IsBroken
        {
            get
            {
                return _isBroken;
            }
            set
            {
                _isBroken = value;
            }
        }

        [XmlAttribute]
        public bool IsBasic
        {
            get
            {
                return _isBasic;
            }
            set
            {
                _isBasic = value;
            }
        }

        [XmlAttribute]
        public long MaxFilePostSize
        {
            get
            {
                return _maxFilePostSize;
            }
            set
            {
                _maxFilePostSize = value;
            }
        }
        /// <summary>
        /// Having no XML attribute, it is serialized as a child element named
        /// BlockedFileExtensions.
        /// </summary>
        public List<String> BlockedFileExtensions
        {
            get
            {
                return _blockedFileExtensions;
            }
            set
            {
                _blockedFileExtensions = value;
            }
        }

        /// <summary>
        /// Any exception, whether from serialization or from Utils, becomes an empty string, so
        /// callers must treat "" as failure.
        /// </summary>
        public string GetXml()
        {
            try
            {
                return Utils.SerializeToXml(this);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Also a child element rather than an attribute; XmlSerializer omits it while the value is
        /// null.
        /// </summary>
        public string LastConnectedUser
        {
            get
            {
                return this._lastConnectedUser;
            }
            set
            {
                this._lastConnectedUser = value;
            }
        }

    } // end class VirtualServer
} // namespace Talnelio.Common.SPS2003Handler
