/*
 * Holds the settings for connecting to a farm and round-trips them through XML with ExportToXml
 * and ImportFromXml. The settings cover the cluster address and IP, the configuration database
 * server, credential holders, timeouts and the collected central admin site URLs. Many setters
 * compare against the stored value and call RaiseModifiedEvent only on a real change, while some
 * plain setters never raise it. SetGlobalCredentials parses one login into a NetworkCredential and
 * pushes it into four holders at once. The CentralAdminWebSite getter picks one of several admin
 * URLs, first by host name and then by DNS-resolved IP, and caches the choice.
 */
namespace Talnelio.Common.SPS2003Handler {
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System.Net;
    using System.Xml.Serialization;
    using Common.Collection;
    using Common.SPHandlerBase;
    using Common.SPS2007Handler;

    /// <summary>
    /// This class defines a network configuration that is used when connection to
    /// SPS Server
    /// </summary>
    public class SPS2003NetworkConfiguration:SPNetworkConfiguration {

		#region Constructors and Finalizers

		/// <summary>
		/// Sets every holder to a fresh empty instance so the credential properties can dereference
		/// them without null checks. The root site timeout is then seeded from Options when that
		/// value parses as an integer.
		/// </summary>
		public SPS2003NetworkConfiguration() {
            SPS2003ClusterIp = null;
            _sps2003ClusterAddress = null;
            _configDbSqlServerInstance = null;
            _spsServerDomainName = null;
            _virtualServers = null;

            _sqlServerCredentials = new NetworkCredentialHolder();
            _spsServerCredentials = new NetworkCredentialHolder();
            _sourceCredentials = new NetworkCredentialHolder();
            _targetCredentials = new NetworkCredentialHolder();
            _targetAzureCredentialsHolder = new AzureCredentialsHolder();
            _remoteServiceCredential = new NetworkCredentialHolder();
            _activeDirectoryCredential = new NetworkCredentialHolder();

            // Starts as an empty list rather than null, so callers can enumerate DomainsToRead
            // right after construction.
            _domainsToRead = new List<TrustedDomainInfo>(0);

            _rsEndPointConfigurationName = Constants.RemoteDeployerNetTcpBinding;
            _createRootSiteTimeout = DefaultCreateRootSiteTimeOutMilliSec;

            // чтение параметра создания новой рутовой сайт коллекции

            string timeOptionStr = Options.OptionCreateRootSiteTimeout.ToString();
            // int.TryParse writes 0 to the out field when parsing fails, so the default has to be
            // restored afterwards. Without the reset, a non-numeric option would leave a zero
            // timeout.
            if (string.IsNullOrEmpty(timeOptionStr) ||
                !int.TryParse(timeOptionStr, out _createRootSiteTimeout)) {
                _createRootSiteTimeout = DefaultCreateRootSiteTimeOutMilliSec;
            }
        }
        #endregion //Constructors and Finalizers

        #region Private Constants
        /// <summary>
        /// Category name passed to every Log.WriteLine call in this class.
        /// </summary>
        private const string NetConfigLog = "SPS2003NetworkConfiguration";

        /// <summary>
        /// Returned by VerifyUri when both the DNS and the TCP checks pass.
        /// </summary>
        [XmlIgnore]
        public const string LabelOk = "OK";

        /// <summary>
        /// Returned by VerifyUri when it is given a null Uri.
        /// </summary>
        public const string LabelMissing = "MISSING";

        /// <summary>
        /// 180000 ms is 180 seconds, or three minutes.
        /// </summary>
        private const int DefaultCreateRootSiteTimeOutMilliSec = 180000;

        /// <summary>
        /// 300 seconds is five minutes. It is the starting value of ListItemUploadTimeOut.
        /// </summary>
        private const int DefaultListItemUploadTimeoutSec = 300;
        #endregion //Private Constants

        #region Fields
        private FarmType _farmType;
        private string _sps2003ClusterAddress;

        /// <summary>
        /// String backing store for the cluster IP, so XML serialization writes it as the ClusterIP
        /// attribute. SPS2003ClusterIP parses this value on every read.
        /// </summary>
        [XmlAttribute( AttributeName = "ClusterIP" )]
        public string SPS2003ClusterIp;

        private string _configDbSqlServerInstance;
        private string _selectedCentralAdminWebSite;
        private List<TrustedDomainInfo> _domainsToRead;
        private string[] _membershipProvidersToRead;
        private bool _resolveSQLServerHostnameToIP;
        private bool _useSSL;
        private string _webServerExtensionLocation;
        private NetworkCredentialHolder _sqlServerCredentials;
        private NetworkCredentialHolder _spsServerCredentials;
        private readonly NetworkCredentialHolder _sourceCredentials;
        private NetworkCredentialHolder _remoteServiceCredential;
        private NetworkCredentialHolder _activeDirectoryCredential;
        private VirtualServerCollection _virtualServers;
        private string _spsServerDomainName;
        private string _rsEndPointConfigurationName;
        private AzureCredentialsHolder _targetAzureCredentialsHolder;
        private int _createRootSiteTimeout;

        /// <summary>
        /// Readonly, so the CentralAdminWebSites setter fills this same instance in place instead
        /// of replacing it.
        /// </summary>
        private readonly List<string> _centralAdminWebSites = new ListUnique<string>();
        private bool _ignoreServerCertificates = true;
        private int _listItemUploadTimeOut = DefaultListItemUploadTimeoutSec;
        private LookupToChoice _lookupToChoiceHandling = LookupToChoice.LeaveAsIs;
        /// <summary>
        /// AD base read timeout in seconds, used until it is overridden.
        /// </summary>
        private int _readingADBaseTimeOutInSeconds = 20;
        private bool _readADUsersAndGroups = true;
        private bool _spsServerIsADDomainMember = true;
        #endregion //Fields

        #region Properties

        [XmlAttribute( AttributeName = "FarmType" )]
        public FarmType SPS2003FarmType {
            get { return _farmType; }
            set {
                if( _farmType == value ) {
                    return;
                }
                _farmType = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "ClusterAddress" )]
        public string SPS2003ClusterAddress {
            get { return _sps2003ClusterAddress; }
            set {
                // The comparison uses the raw incoming value, not its reduced form. Assigning a
                // full path whose host equals the stored name therefore still stores the value and
                // raises the event.
                if( _sps2003ClusterAddress == value ) {
                    return;
                }
                // FindTheBestAdminWebsite compares this stored value, lowercased, against Uri.Host
                // of each admin site, so a bare host name is what lets the name match succeed.
                _sps2003ClusterAddress = WebUtils.GetHostNameFormFullPath( value );
                RaiseModifiedEvent();
            }
        }

        [XmlIgnore]
        public IPAddress SPS2003ClusterIP {
            get {
                if( SPS2003ClusterIp == null ) {
                    return null;
                }
                // The string is parsed on each read, so a stored value that is not a valid address
                // makes IPAddress.Parse throw FormatException here.
                return IPAddress.Parse( SPS2003ClusterIp );
            }
            set {
                // The string form is what gets stored and serialized. The setter compares strings,
                // so an equal address held in a different IPAddress instance raises no event.
                string newIp = value.ToString();
                if( SPS2003ClusterIp == newIp ) {
                    return;
                }
                SPS2003ClusterIp = newIp;
                RaiseModifiedEvent();
            }
        }

        [XmlArray( "VirtSrvs" )]
        public VirtualServerCollection VirtualServers {
            get { return _virtualServers; }
            set {
                if( ReferenceEquals( _virtualServers, value ) ) {
                    return;
                }
                _virtualServers = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "ConfDBSrv" )]
        public string ConfigDbsqlServerInstance {
            get { return _configDbSqlServerInstance; }
            set {
                if( _configDbSqlServerInstance == value ) {
                    return;
                }
                _configDbSqlServerInstance = value;
                RaiseModifiedEvent();
            }
        }

        [XmlArray]
        public List<TrustedDomainInfo> DomainsToRead {
            get { return _domainsToRead; }
            set {
                if( ReferenceEquals( _domainsToRead, value ) ) {
                    return;
                }
                _domainsToRead = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute]
        public string[] MembershipProvidersToRead {
            get { return _membershipProvidersToRead; }
            set {
                // On arrays, == compares references. An array with the same contents but a
                // different instance still counts as a change.
                if( _membershipProvidersToRead == value ) {
                    return;
                }
                _membershipProvidersToRead = value;
                RaiseModifiedEvent();
            }
        }

        [XmlIgnore]
        public NetworkCredential GlobalCredentials {
            // Reads only the target holder, even though the setter writes four holders.
            get { return _targetCredentials.NetCredential; }
            // Private, so SetGlobalCredentials is the only way in from outside. The same
            // credential instance is shared by the SQL, server, source and target holders. The
            // remote service and Active Directory holders are not touched. The event is raised
            // even when nothing changed.
            private set {
                _sqlServerCredentials.NetCredential = value;
                _spsServerCredentials.NetCredential = value;
                _sourceCredentials.NetCredential = value;
                _targetCredentials.NetCredential = value;
                RaiseModifiedEvent();
            }
        }

        [XmlIgnore]
        public NetworkCredential SqlServerCredentials {
            get { return _sqlServerCredentials.NetCredential; }
            set {
                if( ReferenceEquals( _sqlServerCredentials.NetCredential, value ) ) {
                    return;
                }
                _sqlServerCredentials.NetCredential = value;
                RaiseModifiedEvent();
            }
        }

        public SharePointType SharePointType { get; set; }

        [XmlIgnore]
        public NetworkCredential SpsServerCredentials {
            get { return _spsServerCredentials.NetCredential; }
        }

        [XmlIgnore]
        public NetworkCredential RemoteServiceCredential {
            // The holder is recreated when the field is null, so reads and writes never
            // dereference a null holder.
            get {
                if( _remoteServiceCredential == null ) {
                    _remoteServiceCredential = new NetworkCredentialHolder();
                }
                return _remoteServiceCredential.NetCredential;
            }
            set {
                if( _remoteServiceCredential == null ) {
                    _remoteServiceCredential = new NetworkCredentialHolder();
                }
                if( ReferenceEquals( _remoteServiceCredential.NetCredential, value ) ) {
                    return;
                }
                _remoteServiceCredential.NetCredential = value;
                RaiseModifiedEvent();
            }
        }

        [XmlIgnore]
        public NetworkCredential ActiveDirectoryCredential {
            // Same lazy holder creation as RemoteServiceCredential, for the Active Directory
            // credential.
            get {
                if( _activeDirectoryCredential == null ) {
                    _activeDirectoryCredential = new NetworkCredentialHolder();
                }
                return _activeDirectoryCredential.NetCredential;
            }
            set {
                if( _activeDirectoryCredential == null ) {
                    _activeDirectoryCredential = new NetworkCredentialHolder();
                }
                if( ReferenceEquals( _activeDirectoryCredential.NetCredential, value ) ) {
                    return;
                }
                _activeDirectoryCredential.NetCredential = value;
                RaiseModifiedEvent();
            }
        }

        public AzureCredentialsHolder TargetAzureCredentialsHolder {
            get { return _targetAzureCredentialsHolder; }
            set {
                if( ReferenceEquals( _targetAzureCredentialsHolder, value ) ) {
                    return;
                }
                _targetAzureCredentialsHolder = value;
                RaiseModifiedEvent();
            }
        }

        /// <summary>
        /// The holder properties are public and not marked XmlIgnore, unlike the NetworkCredential
        /// wrappers. XmlSerializer therefore treats them as serializable members.
        /// </summary>
        public NetworkCredentialHolder TargetCredentialsHolder {
            get { return _targetCredentials; }
            set {
                if( ReferenceEquals( _targetCredentials, value ) ) {
                    return;
                }
                _targetCredentials = value;
                RaiseModifiedEvent();
            }
        }

        public NetworkCredentialHolder SpsServerCredentialsHolder {
            get { return _spsServerCredentials; }
            set {
                if( ReferenceEquals( _spsServerCredentials, value ) ) {
                    return;
                }
                _spsServerCredentials = value;
                RaiseModifiedEvent();
            }
        }

        public NetworkCredentialHolder SqlServerCredentialsHolder {
            get { return _sqlServerCredentials; }
            set {
                if( ReferenceEquals( _sqlServerCredentials, value ) ) {
                    return;
                }
                _sqlServerCredentials = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "CreateRootSiteTimeout" )]
        public int CreateRootSiteTimeout {
            get { return _createRootSiteTimeout; }
            // Unlike most settings, the timeout setters and flags below do not raise the modified
            // event.
            set { _createRootSiteTimeout = value; }
        }

        [XmlAttribute( AttributeName = "ReadingADBaseTimeOutInSeconds" )]
        public int ReadingADBaseTimeOutInSeconds {
            get { return _readingADBaseTimeOutInSeconds; }
            set { _readingADBaseTimeOutInSeconds = value; }
        }

        public bool ReadADUsersAndGroups {
            get { return _readADUsersAndGroups; }
            set { _readADUsersAndGroups = value; }
        }

        public bool DoNotReadDisabledUsers { get; set; }

        public bool DoNotReadUsersAndGroups { get; set; }

        public bool ImportUsersFromXml { get; set; }

        public string UsersXmlFilePath { get; set; }

        [XmlAttribute( AttributeName = "Domain" )]
        public string SPSServerDomainName {
            get { return _spsServerDomainName; }
            set {
                if( _spsServerDomainName == value ) {
                    return;
                }
                _spsServerDomainName = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "DomainMember" )]
        public bool SPSServerIsADDomainMember {
            get { return _spsServerIsADDomainMember; }
            set {
                if( _spsServerIsADDomainMember == value ) {
                    return;
                }
                _spsServerIsADDomainMember = value;
                RaiseModifiedEvent();
            }
        }

        [XmlIgnore]
        public string CentralAdminWebSite {
            // The pick from FindTheBestAdminWebsite is cached in _selectedCentralAdminWebSite and
            // reused until the setter assigns a new one. Replacing the list through
            // CentralAdminWebSites does not clear that cached pick.
            get {
                try {
                    if( _selectedCentralAdminWebSite == null ) {
                        _selectedCentralAdminWebSite = FindTheBestAdminWebsite();
                    }
                    // FindTheBestAdminWebsite returns null only when the list is empty. In that
                    // case the count check below fails and the getter returns an empty string.
                    if( _selectedCentralAdminWebSite == null ) {
                        Log.WriteLine( NetConfigLog, "Could not find a suitable Admin website. Using the first one found anyway." );
                    }
                    if( _selectedCentralAdminWebSite == null && _centralAdminWebSites.Count > 0 ) {
                        return _centralAdminWebSites.First();
                    }
                    return _selectedCentralAdminWebSite ?? "";
                } catch( Exception ex ) {
                    Log.WriteLine( NetConfigLog, "Error occurred working with AdminSiteUrls in network configuration", ex );
                    if( _centralAdminWebSites.Count > 0 ) {
                        return _centralAdminWebSites.First();
                    }
                    return null;
                }
            }
            set {
                // Assigning a value both selects it and appends it to the list. Assigning null
                // clears the list and the selection, so the next read runs the search again.
                _selectedCentralAdminWebSite = value;
                if( value == null ) {
                    _centralAdminWebSites.Clear();
                } else {
                    _centralAdminWebSites.Add( value );
                }
                RaiseModifiedEvent();
            }
        }

        [XmlArray]
        public List<string> CentralAdminWebSites {
            get { return _centralAdminWebSites; }
            set {
                // Null and empty entries are dropped while copying, so the list holds only
                // non-empty strings after this setter. A null value just leaves the list empty.
                _centralAdminWebSites.Clear();
                if( value != null ) {
                    foreach( string site in value ) {
                        if( !string.IsNullOrEmpty( site ) ) {
                            _centralAdminWebSites.Add( site );
                        }
                    }
                }
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "SQLHName2IP" )]
        public bool ResolveSQLServerHostnameToIP {
            get { return _resolveSQLServerHostnameToIP; }
            set {
                if( _resolveSQLServerHostnameToIP == value ) {
                    return;
                }
                _resolveSQLServerHostnameToIP = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute]
        public bool UseSSL {
            get { return _useSSL; }
            set {
                if( _useSSL == value ) {
                    return;
                }
                _useSSL = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "IgnoreCertificates" )]
        public bool IgnoreServerCertificates {
            get { return _ignoreServerCertificates; }
            set { _ignoreServerCertificates = value; }
        }

        [XmlAttribute( AttributeName = "GetRootSitesTimeout" )]
        public int GetRootSitesTimeout { get; set; }

        [XmlAttribute( AttributeName = "UploadTimeOut" )]
        public int ListItemUploadTimeOut {
            get { return _listItemUploadTimeOut; }
            set { _listItemUploadTimeOut = value; }
        }

        [XmlAttribute( AttributeName = "WebServerExtensionLocation" )]
        public string WebServerExtensionLocation {
            get { return _webServerExtensionLocation; }
            set {
                // Raises the modified event on every assignment, including one with an unchanged
                // value. The same holds for the next two setters.
                _webServerExtensionLocation = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "LookupToChoiceHandling" )]
        public LookupToChoice LookupToChoiceHandling {
            get { return _lookupToChoiceHandling; }
            set {
                _lookupToChoiceHandling = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute( AttributeName = "RSEndPointConfigurationName" )]
        public string RSEndPointConfigurationName {
            get { return _rsEndPointConfigurationName; }
            set {
                _rsEndPointConfigurationName = value;
                RaiseModifiedEvent();
            }
        }

        public string DomainNameSeparator { get; set; }
        #endregion //Properties

        #region  Private Methods

        /// <summary>
        /// Turns a login and password into a NetworkCredential. An empty login yields
        /// CredentialCache.DefaultCredentials. A null password becomes an empty string.
        /// </summary>
        private static NetworkCredential CreateCredential( string userLoginName, string password ) {
            NetworkCredential newCredential = (NetworkCredential)CredentialCache.DefaultCredentials;
            try {
                if( string.IsNullOrEmpty( userLoginName ) ) {
                    return (NetworkCredential)CredentialCache.DefaultCredentials;
                }
                // A single part means the separators were not found, so the whole login is the
                // user name.
                string[] nameParts = userLoginName.Split( StringSplits.UsernameParts );
                if( nameParts.Length == 1 ) {
                    // User name does not have domain portion.
                    newCredential = new NetworkCredential( userLoginName, password ?? "" );
                } else {
                    // User name has both domain and user name.
                    string user, domain;
                    // A backslash after the first character marks the domain-first form, so with a
                    // two-part split of the domain form the first part is the domain. Any other
                    // split is read as user first, then domain. Parts beyond the second are
                    // ignored.
                    if( userLoginName.IndexOf( '\\' ) > 0 ) {
                        domain = nameParts[0];
                        user = nameParts[1];
                    } else {
                        domain = nameParts[1];
                        user = nameParts[0];
                    }
                    newCredential = new NetworkCredential( user, password ?? "", domain );
                }
            } catch( Exception errorException ) {
                // On failure, the credential built before the exception is returned, initially the
                // default credentials, so callers always receive a credential and never an
                // exception.
                Log.WriteLine( NetConfigLog, "CreateCredential FAILED\r\n{0}", errorException );
            }
            return newCredential;
        }

        /// <summary>
        /// Fans the parsed credential out to the SQL, server, source and target holders through the
        /// private GlobalCredentials setter.
        /// </summary>
        public void SetGlobalCredentials( string userName, string password ) {
            GlobalCredentials = CreateCredential( userName, password );
        }
		#endregion

		#region Public Methods

		/// <summary>
		/// Members marked XmlIgnore, such as the NetworkCredential wrappers and SPS2003ClusterIP,
		/// are left out of the XML. Their data reaches it only through the serialized holders and
		/// the ClusterIP string.
		/// </summary>
		public string ExportToXml() {
            return Utils.SerializeToXml( this );
        }

        /// <summary>
        /// Logs any deserialization error and returns null instead of throwing, so callers must
        /// check for null.
        /// </summary>
        public static SPS2003NetworkConfiguration ImportFromXml( string xml ) {
            try {
                return Utils.DeserializeFromXml<SPS2003NetworkConfiguration>( xml );
            } catch( Exception e ) {
                Log.WriteLine( NetConfigLog, e );
                return null;
            }
        }

        public AuthenticationSchemes ProxyAuthScheme { get; set; }

        public int CacheExpiryTime { get; set; }
        #endregion

        /// <summary>
        /// Defaults to the first listed site and replaces it only on a match. For example, with
        /// hosts adm1 and ADM2 and cluster address adm2, the second site is chosen.
        /// </summary>
        private string FindTheBestAdminWebsite() {

            if( _centralAdminWebSites.Count == 0 ) {
                Log.WriteLine( NetConfigLog, "Central Admin site collection is NULL or empty" );
                return null;
            }
            
            string selectedSite = CentralAdminWebSites.First();

            try {
                // If SiteManager captured more than one Admin site we need to pick one
                
                // steps are:
                // 1. match the cluster address (name) first
                // 2. match the IP of the cluster, resolving DNS of the Admin sites

                // create hashes of Admins sites indexed by the hosts and
                // created from the URL path and resolved IP from DNS name
                Hashtable siteHosts = new Hashtable( _centralAdminWebSites.Count );
                // Filled only in the DNS fallback branch.
                Hashtable hostIps = new Hashtable( _centralAdminWebSites.Count );
                foreach( string site in _centralAdminWebSites ) {
                    if( string.IsNullOrEmpty( site ) ) {
                        continue;
                    }
                    Uri siteUri = new Uri( site );
                    // Keys are lowercased hosts. When two sites share a host, the later one
                    // overwrites the earlier. A relative or malformed string throws in new Uri,
                    // and the outer catch then returns the first site.
                    siteHosts[siteUri.Host.ToLower()] = site;
                }

                // select by hostname (SPS2003ClusterAddress)
                if( siteHosts[SPS2003ClusterAddress.ToLower()] != null ) {
                    // If SPS2003ClusterAddress is null, ToLower throws and the outer catch returns
                    // the first site.
                    selectedSite = siteHosts[SPS2003ClusterAddress.ToLower()] as string;

                } else {
                    // No hostname match in Admin sites hash
                    // Let's resolve IP addresses of the Admins sites hosts
                    foreach( string site in _centralAdminWebSites ) {
                        if( string.IsNullOrEmpty( site ) ) {
                            continue;
                        }
                        // Each site resolves separately, so one unresolvable host is logged and
                        // skipped without stopping the others.
                        try {
                            Uri siteUri = new Uri( site );

                            // resolve IP them
                            foreach( IPAddress ip in Dns.GetHostEntry( siteUri.Host ).AddressList ) {
                                // Every address a host resolves to maps back to its site. A later
                                // site sharing an address overwrites the earlier entry.
                                hostIps[ip.ToString()] = site;
                            }

                        } catch( Exception ex ) {
                            Log.WriteLine( NetConfigLog, "Exception on resolving Admin Site names", ex );
                        }
                    }
                    // Match by IP address of the cluster with the resolved hash values 
                    if( SPS2003ClusterIP != null && hostIps[SPS2003ClusterIP.ToString()] != null ) {
                        // Matched only when the cluster IP is set and equals one of the resolved
                        // addresses. Otherwise the first site stays selected.
                        selectedSite = hostIps[SPS2003ClusterIP.ToString()] as string;
                    }
                }

            } catch( Exception ex ) {
                Log.WriteLine( NetConfigLog, "Error in finding the best Admin web site", ex );
            }
            return selectedSite;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so the TCP connection is attempted
        /// only after DNS resolution succeeds. The result is LabelOk, LabelMissing or a readable
        /// failure message naming the host, and the port for TCP.
        /// </summary>
        public static string VerifyUri( Uri uri ) {
            if( uri == null ) {
                return LabelMissing;
            }
            if( !Common.NetworkValidation.IsDnsResolvable( uri.Host ) ) {
                return string.Format( "DNS Resolve failed for '{0}'", uri.Host );
            }
            if( !Common.NetworkValidation.CanCreateTcpConnection( uri.Host, uri.Port ) ) {
                return string.Format( "Failed to establish TCP connection to host '{0}' on port {1}", uri.Host, uri.Port );
            }
            return LabelOk;
        }
	}
}
