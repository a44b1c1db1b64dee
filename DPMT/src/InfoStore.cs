#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ClassInterfaces;
using DPMT.Common.Utilities;
using Talnelio.Common;

#endregion

namespace DPMT
{
    #region Class[InfoStoreData]

    /// <summary>Represents an infoStore</summary>
    /// <remarks>String indexers in this class are case-sensitive</remarks>
    [DataContract]
    public class InfoStoreData : IDisposable, IInfoStoreData
    {
        #region Fields

        /// <summary>Indicates whether object disposed</summary>
        private bool _disposed;

        /// <summary>
        ///     The credentials.
        /// </summary>
        private InfoStoreCredentials _credentials;

        #endregion Fields

        #region Ctors

        /// <summary>Initializes a new instance of the <see cref="InfoStoreData" />class.</summary>
        public InfoStoreData() : this(string.Empty, InfoStoreType.Unknown)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="InfoStoreData" />class.</summary>
        /// <param name="name">The name of the infoStore.</param>
        /// <param name="type">The type of the infoStore.</param>
        public InfoStoreData(string name, InfoStoreType type) : this(name, type, InfoStoreLocation.Unknown)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="InfoStoreData" />class.</summary>
        /// <param name="name">The name of the infoStore.</param>
        /// <param name="type">The type of the infoStore.</param>
        /// <param name="location">Where the infostore is detected</param>
        public InfoStoreData(string name, InfoStoreType type, InfoStoreLocation location)
        {
            // These setters write into _data. The field initializer runs before this constructor
            // body, so _data is never null here.
            Name = name;
            Type = type;
            Location = location;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreData" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public InfoStoreData(InfoStoreDataData data)
        {
            // Replaces the empty data object made by the field initializer. The instance then
            // shares the caller's object, so later changes through this wrapper show up in that
            // object as well.
            _data = data;
        }

        #endregion Ctors

        #region Methods

        /// <summary>Adds a Root.</summary>
        /// <param name="rootName">The name of the root.</param>
        /// <param name="rootURL">The URL of the root.</param>
        public void AddRoot(string rootName, string rootURL)
        {
            var newRoot = new InfoStoreRootData();
            newRoot.Name = rootName;
            newRoot.Url = rootURL;
            // No duplicate check is made here, so the same Url can be added twice. The event is
            // raised after the add, so handlers see the new root in Roots.
            Roots.Add(newRoot);
            RaiseModified(
                "RootAdded #@# infoStore name = '" + Name + "'",
                newRoot);
        }

        /// <summary>Removes a Root.</summary>
        /// <param name="rootURL">The Url of the root to remove.</param>
        public void RemoveRoot(string rootURL)
        {
            InfoStoreRootData rootToRemove = null;
            for (var i = 0; i < Roots.Count; i++)
            {
                // Urls match ignoring case, and only the first match is removed. A Url stored
                // twice needs two calls.
                if (string.Compare(Roots[i].Url, rootURL, true) == 0)
                {
                    rootToRemove = Roots[i];
                    break;
                }
            }
            // An unknown Url only logs a warning and raises no event.
            if (rootToRemove == null)
            {
                Log.WriteLine(LogLevel.Low, this, "Trying to remove a root that does not exist");
                return;
            }
            // The root is removed before the event is raised, so handlers already see the updated
            // Roots.
            Roots.Remove(rootToRemove);
            RaiseModified(
                "RootRemoved #@# infoStore name = '" + Name + "'",
                rootToRemove);
        }

        private void RaiseModified(string typeOfChange, InfoStoreRootData root)
        {
            // Nothing happens when no handler is attached. The root argument is null for count
            // changes.
            if (InfoStoreModified != null)
            {
                InfoStoreModified(this,
                                  new InfoStoreRootModifiedEventArgs(typeOfChange, root));
            }
        }

        /// <summary>
        ///     Returns whether the credentails are different.
        /// </summary>
        /// <param name="credentials1">The first credentials to compare.</param>
        /// <param name="credentials2">The second credentials to compare.</param>
        /// <returns>true/false</returns>
        private static bool AreDifferentCredentials(InfoStoreCredentials credentials1,
                                                    InfoStoreCredentials credentials2)
        {
            // Compares all eight fields with string and enum inequality. The comparison is
            // case-sensitive, and a null field differs from an empty one.
            return (credentials1.AdministrationSite != credentials2.AdministrationSite ||
                    credentials1.FarmType != credentials2.FarmType ||
                    credentials1.Password != credentials2.Password ||
                    credentials1.Port != credentials2.Port ||
                    credentials1.ServerAddress != credentials2.ServerAddress ||
                    credentials1.ServerFQN != credentials2.ServerFQN ||
                    credentials1.SqlServerInstance != credentials2.SqlServerInstance ||
                    credentials1.UserName != credentials2.UserName);
        }

        /// <summary>
        ///     Returns the infostore roots.
        /// </summary>
        /// <param name="list"> The list. </param>
        /// <returns>
        ///     The <see cref="InfoStoreRootCollection" />.
        /// </returns>
        private InfoStoreRootCollection ConvertInfoStoreRootsToInfoStoreRootCollection(IEnumerable<InfoStoreRootData> list)
        {
            var returnValue = new InfoStoreRootCollection();
            // Each InfoStoreRoot wraps the same InfoStoreRootData object, so edits through the
            // collection change the store's roots.
            foreach (var data in list)
            {
                var infoStoreRoot = new InfoStoreRoot(data);
                returnValue.Add(infoStoreRoot);
            }
            return returnValue;
        }

        #endregion Methods

        #region Properties

        /// <summary>Gets or sets the location of the infoStore.</summary>
        /// <value>The location.</value>
        [XmlAttribute("Location")]
        public InfoStoreLocation Location
        {
            // Every property reads and writes through _data, so the XML attributes and the data
            // object always hold the same values.
            get { return _data.Location; }
            set { _data.Location = value; }
        }

        /// <summary>Gets or sets the name of the infoStore.</summary>
        /// <value>The name.</value>
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _data.Name; }
            set { _data.Name = value; }
        }

        /// <summary>Gets or sets the type.</summary>
        /// <value>The type of the infoStore.</value>
        [XmlAttribute("Type")]
        public InfoStoreType Type
        {
            get { return _data.Type; }
            set { _data.Type = value; }
        }

        /// <summary>Gets the roots.</summary>
        /// <value>The roots.</value>
        [XmlArray("Roots")]
        [XmlArrayItem("Root",
            typeof (InfoStoreRootData))]
        public List<InfoStoreRootData> Roots
        {
            get { return _data.Roots; }
        }

        /// <summary>Gets or sets the number of commands.</summary>
        /// <value>The number of commands.</value>
        [XmlAttribute("NumberOfCommands")]
        public int NumberOfCommands
        {
            get { return _data.NumberOfCommands; }
            set
            {
                // A value equal to the stored one raises no event. A negative value is clamped to
                // 0 only after this check. Any accepted change raises COMMAND_REMOVED when the
                // count drops and COMMAND_ADDED otherwise, with the enum name as the change text
                // and no root.
                if (_data.NumberOfCommands != value)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    InfoStoreModificationType modType;
                    if (value < _data.NumberOfCommands)
                    {
                        modType = InfoStoreModificationType.CommandRemoved;
                    }
                    else
                    {
                        modType = InfoStoreModificationType.CommandAdded;
                    }
                    _data.NumberOfCommands = value;
                    RaiseModified(modType.ToString(), null);
                }
            }
        }

        /// <summary>Gets or sets the number of failed commands.</summary>
        /// <value>The number of failed commands.</value>
        [XmlAttribute("FailedCommands")]
        public int FailedCommands
        {
            get { return _data.FailedCommands; }
            set
            {
                // Negative values are stored as 0. Any change raises a "FailedCommands" event with
                // no root.
                if (_data.FailedCommands != value)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    _data.FailedCommands = value;
                    RaiseModified("FailedCommands", null);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        [XmlElement("Credentials",
            typeof (InfoStoreCredentials))]
        public InfoStoreCredentials Credentials
        {
            get
            {
                // The wrapper is created once and then reused. It shares _data.Credentials, so
                // edits made through it go straight into the data.
                if (_credentials != null)
                {
                    return _credentials;
                }
                _credentials = new InfoStoreCredentials(_data.Credentials);
                return _credentials;
            }
            set
            {
                // Compares against a fresh wrapper of the stored data rather than the cached
                // _credentials. If no field differs, the cache and the data are left as they are.
                var oldCreds = new InfoStoreCredentials(_data.Credentials);
                if (AreDifferentCredentials(oldCreds,
                                            value))
                {
                    // Both the cache and the data are pointed at the new credentials, so the
                    // getter returns this same object afterwards.
                    _credentials = value;
                    _data.Credentials = value.Data;
                }
            }
        }

        #endregion Properties

        #region Events

        /// <summary>Occurs when [InfoStore modified].</summary>
        public event EventHandler<InfoStoreRootModifiedEventArgs> InfoStoreModified;

        #endregion Events

        #region Data

        /// <summary>
        /// Created for every instance. The data-taking constructor replaces it.
        /// </summary>
        private readonly InfoStoreDataData _data = new InfoStoreDataData();

        /// <summary>
        ///     Gets the data.
        /// </summary>
        public InfoStoreDataData Data
        {
            get { return _data; }
        }

        /// <summary>Releases usnmanaged resources and performs other cleanup operations before the
        /// <see cref="InfoStoreData" />is reclaimed by garbage collection.</summary>
        /// <param name="disposing">
        ///     if set to <c>true</c> releases both managed and unmanaged resources; if set to
        ///     <c>false</c> releases only unmanaged resources.
        /// </param>
        public virtual void Dispose(bool disposing)
        {
            // Only the first call with disposing true does any work. Clearing Roots empties the
            // list held by _data, which may be shared with the object passed to the
            // InfoStoreDataData constructor.
            if (disposing && !_disposed)
            {
                if (Roots != null)
                {
                    Roots.Clear();
                }
                _disposed = true;
            }
        }

        #endregion Data

        /// <summary>Releases all resources used by this <see cref="InfoStoreData" />.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(true);
        }
    }

    #endregion
    #region Class[InfoStoreRoot]

    /// <summary>
    ///     Represents an infostore root
    /// </summary>
    [Serializable]
    public class InfoStoreRoot : IInfoStoreRoot
    {
        #region Ctors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRoot" /> class.
        /// </summary>
        public InfoStoreRoot() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRoot" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="url">The URL.</param>
        public InfoStoreRoot(string name, string url)
        {
            Name = name;
            Url = url;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRoot" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public InfoStoreRoot(InfoStoreRootData data)
        {
            // Shares the given data object, replacing the one made by the field initializer.
            _data = data;
        }

        #endregion Ctors

        #region Data

        /// <summary>
        /// Created for every instance. The data-taking constructor replaces it.
        /// </summary>
        private readonly InfoStoreRootData _data = new InfoStoreRootData();
        /// <summary>
        ///     Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public InfoStoreRootData Data
        {
            get { return _data; }
        }

        #endregion Data

        #region Properties

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _data.Name; }
            set
            {
                // A null name is ignored, so the stored name is kept.
                if (value != null)
                {
                    _data.Name = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        [XmlAttribute("Url")]
        public string Url
        {
            get { return _data.Url; }
            set
            {
                // A null Url is ignored. Writing the same Url again leaves the data untouched.
                if (value != null &&
                    _data.Url != value)
                {
                    _data.Url = value;
                }
            }
        }

        #endregion Properties
    }

    #endregion
    #region Class[InfoStoreRootModifiedEventArgs]

    /// <summary>
    ///     InfoStoreModifiedEventArgs
    /// </summary>
    public class InfoStoreRootModifiedEventArgs : EventArgs
    {

        #region Fields

        /// <summary>
        ///     Gets the root.
        /// </summary>
        public InfoStoreRootData _root;
        /// <summary>
        ///     Gets the type of the modification.
        /// </summary>
        public string _modType;

        #endregion Fields

        #region Ctors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRootModifiedEventArgs" /> class.
        /// </summary>
        /// <param name="modType">Type of the modification.</param>
        /// <param name="root">The root.</param>
        public InfoStoreRootModifiedEventArgs(string modType, InfoStoreRootData root)
        {
            // The change text is the free-form string passed to RaiseModified, either a root
            // message or an enum name, and the root is null for count changes.
            _modType = modType;
            _root = root;
        }

        #endregion Ctors
    }

    #endregion
    #region Class[InfoStoreCredentials]

    /// <summary>
    ///     Represents the credentials of an InfoStore.
    /// </summary>
    [DataContract]
    [Serializable]
    public class InfoStoreCredentials
    {
        #region Ctors

        /// <summary>Initializes a new instance of the <see cref="InfoStoreCredentials" />class.</summary>
        public InfoStoreCredentials()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreCredentials" /> class.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public InfoStoreCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreCredentials" /> class.
        /// </summary>
        public InfoStoreCredentials(InfoStoreCredentialsData data)
        {
            // Shares the given data object, so the properties below read and write the caller's
            // data.
            _data = data;
        }

        #endregion Ctors

        #region Properties

        /// <summary>Gets or sets the password.</summary>
        /// <value>The password.</value>
        [DataMember]
        [XmlAttribute("Password")]
        public string Password
        {
            get { return _data.Password; }
            set { _data.Password = value; }
        }

        /// <summary>Gets or sets the name of the user.</summary>
        /// <value>The name of the user.</value>
        [DataMember]
        [XmlAttribute("UserName")]
        public string UserName
        {
            get { return _data.UserName; }
            set { _data.UserName = value; }
        }

        /// <summary>
        ///     Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        [DataMember]
        [XmlAttribute("ServerAddress")]
        public string ServerAddress
        {
            get { return _data.ServerAddress; }
            set { _data.ServerAddress = value; }
        }

        /// <summary>
        ///     Gets or sets the type of the farm.
        /// </summary>
        /// <value>The type of the farm.</value>
        [DataMember]
        [XmlAttribute("FarmType")]
        public FarmType FarmType
        {
            get { return _data.FarmType; }
            set { _data.FarmType = value; }
        }

        /// <summary>
        ///     Gets or sets the administration site.
        /// </summary>
        /// <value>The administration site.</value>
        [DataMember]
        [XmlAttribute("AdministrationSite")]
        public string AdministrationSite
        {
            get { return _data.AdministrationSite; }
            set { _data.AdministrationSite = value; }
        }

        /// <summary>
        ///     Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [DataMember]
        [XmlAttribute("Port")]
        public string Port
        {
            get { return _data.Port; }
            set { _data.Port = value; }
        }

        /// <summary>Gets or sets the SQL server instance</summary>
        /// <value>The SQL server instance.</value>
        [DataMember]
        [XmlAttribute("SqlServerInstance")]
        public string SqlServerInstance
        {
            get { return _data.SqlServerInstance; }
            set { _data.SqlServerInstance = value; }
        }

        /// <summary>
        ///     Gets or sets the server FQN.
        /// </summary>
        /// <value>The server FQN.</value>
        [DataMember]
        [XmlAttribute("ServerFQN")]
        public string ServerFQN
        {
            get { return _data.ServerFQN; }
            set { _data.ServerFQN = value; }
        }

        #endregion Properties

        #region Data

        /// <summary>
        /// Created for every instance. The data-taking constructor replaces it.
        /// </summary>
        private readonly InfoStoreCredentialsData _data = new InfoStoreCredentialsData();

        /// <summary>
        ///     Gets the data.
        /// </summary>
        public InfoStoreCredentialsData Data
        {
            get { return _data; }
        }

        #endregion Data
    }

    #endregion
    #region Class[InfoStoreCollection]

    /// <summary>
    ///     Represents an InfoStore collection.
    /// </summary>
    [Serializable]
    public class InfoStoreCollection : List<InfoStoreData>
    {
        #region Fields

        /// <summary>Name of the Framework this collection is for</summary>
        private string _name;

        #endregion Fields

        #region Ctors

        /// <summary>Initializes a new instance of the <see cref="InfoStoreCollection" />class.</summary>
        /// <param name="name">The name of the Framework this infoStore collection belongs to.</param>
        public InfoStoreCollection(string name) : this(name, new List<InfoStoreData>(0))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="InfoStoreCollection" />class.</summary>
        /// <param name="name">The name of the Framework this infoStore collection belongs to.</param>
        /// <param name="infoStores">The infostores list to initialize the collection with.</param>
        public InfoStoreCollection(string name, IEnumerable<InfoStoreData> infoStores) : base(infoStores)
        {
            // The given stores are copied in as they are by the List constructor, so duplicate
            // types are kept here. The InfoStoreDataData constructor below goes through Add and
            // drops them.
            _name = name;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreCollection" /> class.
        /// </summary>
        /// <param name="name">The infoStore name.</param>
        /// <param name="infoStoresData">The infoStores data.</param>
        public InfoStoreCollection(string name, IEnumerable<InfoStoreDataData> infoStoresData)
        {
            _name = name;
            foreach (var infoStoreData in infoStoresData)
            {
                var infoStore = new InfoStoreData(infoStoreData);
                // Goes through the type-based Add, so only the first store of each Type is kept.
                Add(infoStore);
            }
        }

        #endregion Ctors

        #region Methods

        /// <summary>Returns a <see cref="System.String" />that represents this instance.</summary>
        /// <returns>A <see cref="System.String" />that represents this instance.</returns>
        public override string ToString()
        {
            // This guard is required. With nothing appended, the Substring below would get a
            // negative length and throw.
            if (Count == 0)
            {
                return string.Empty;
            }
            var sb = new System.Text.StringBuilder();
            foreach (var infoStore in this)
            {
                sb.Append(infoStore.Type + "; ");
            }

            // Remove the last semi-colon from the end of string
            var returnString = sb.ToString();
            // Cuts off the final "; ". For example, types A and B build "A; B; ", which becomes
            // "A; B".
            returnString = returnString.Substring(0,
                                                  returnString.Length - 2);
            return returnString;
        }

        /// <summary>Adds an infoStore to the collection if not already existing.</summary>
        /// <param name="infoStore">The infoStore to add/</param>
        public void Add(InfoStoreData infoStore)
        {
            // This Add and Contains hide the List members rather than override them. Calls made
            // through a List<InfoStoreData> reference, and the base(infoStores) constructor, skip
            // this duplicate check.
            if (Contains(infoStore))
            {
                return;
            }
            base.Add(infoStore);
        }

        /// <summary>Determines whether this collection contains type of infoStore
        ///     (Doesn;'t compare the correct root!)</summary>
        /// <param name="infoStore">The infoStore.</param>
        /// <returns></returns>
        public new bool Contains(InfoStoreData infoStore)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Type == infoStore.Type)
                {
                    return true;
                }
            }
            // Any store whose Type is already present counts as a duplicate, whatever its name or
            // roots. For example, two stores of the same type with different roots cannot both be
            // added through Add. The base.Contains fallback only matters when no element has the
            // same Type.
            return base.Contains(infoStore);
        }

        #endregion Methods

        #region Properties

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #endregion Properties
    }

    #endregion
    #region Class[InfoStoreRootCollection]

    /// <summary>
    ///     Represents an InfoStore root collection.
    /// </summary>
    [Serializable]
    public class InfoStoreRootCollection : List<InfoStoreRoot>
    {
        #region Ctors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRootCollection" /> class.
        /// </summary>
        public InfoStoreRootCollection()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InfoStoreRootCollection" /> class.
        /// </summary>
        /// <param name="roots">The roots.</param>
        public InfoStoreRootCollection(IEnumerable<InfoStoreRoot> roots) : base(roots)
        {
        }

        #endregion Ctors

        #region Methods

        /// <summary>
        ///     Returns the Urls of all roots in the collection, one per line.
        /// </summary>
        /// <returns>New line separated Urls</returns>
        public override string ToString()
        {
            // This guard is required. With no roots, the Substring below would get a length of -1
            // and throw.
            if (Count == 0)
            {
                return string.Empty;
            }
            var sb = new System.Text.StringBuilder();
            foreach (var root in this)
            {
                sb.Append(root.Url + "\n");
            }

            // Remove the last new line from the end of string
            var returnString = sb.ToString();
            // Drops the final "\n". For example, urls u1 and u2 build "u1\nu2\n", which becomes
            // "u1\nu2".
            returnString = returnString.Substring(0,
                                                  returnString.Length - 1);
            return returnString;
        }

        /// <summary>
        ///     Adds an InfoStore root to the collection if not already existing.
        /// </summary>
        /// <param name="root">The root to add</param>
        public void Add(InfoStoreRoot root)
        {
            // Duplicates are judged by List<InfoStoreRoot>.Contains, which uses the root's own
            // equality rather than comparing Url.
            if (Contains(root))
            {
                return;
            }
            base.Add(root);
        }

        #endregion Methods
    }

    #endregion
}
