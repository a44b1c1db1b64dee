/*
 * Shared base for SharePoint content managers. It holds the network configuration, per-instance
 * lookup caches, an execution report and logging helpers, and declares the remote directory, file,
 * list and list item reads that derived classes implement. The static constructor sets a random
 * connection group name, a string resource holder and separate log files. Each construction and
 * each ClearCache call makes a new connection group name and, under one lock, empties the caches,
 * resources, property-set cache and matching stoppers. Dispose releases the SQL helper, dumps
 * stopper statistics and clears caches once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;

using RestSharp;
using RestSharp.Authenticators;

using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;

using wsl = Microsoft.SharePoint.Client;
using SPUserCollection = Talnelio.Common.SPS2003Handler.Security.SPUserCollection;
using ExecutionReport = Talnelio.Common.ExecutionReport.ExecutionReport;
using System.Security;

namespace Talnelio.Common.SPS2003Handler {
   public abstract class SPSContentsManagerBase : IDisposable {
      #region Constructors: discard

      /// <summary>
      /// Runs once, before the type is first used, and registers the three separate log files for
      /// the whole process.
      /// </summary>
      static SPSContentsManagerBase() {
         ConnectionGroupName = Guid.NewGuid().ToString();

         Resources = new SPStringResource();

         Log.SetSeparateLogFile("SPS2003Handler-SafeLog", "SafeLog");
         Log.SetSeparateLogFile("CheckPermissions", "PermissionsLog");
         Log.SetSeparateLogFile("PerformanceStatistics", "PerformanceStatistics");
      }

      /// <summary>
      /// Calls the virtual ClearCache, so a derived override runs before the derived constructor
      /// body and cannot rely on fields that body sets; it also gives ConnectionGroupName a fresh
      /// value.
      /// </summary>
      protected SPSContentsManagerBase() {
         ClearCache();
      }

      #endregion

      #region Events: discard

      public event EventHandler<SiteEventArgs> SiteRead;

      /// <summary>
      /// Raises SiteRead only when a handler is attached; without the null check Invoke would
      /// throw.
      /// </summary>
      protected void RaiseSiteRead(Site site) {
         if (SiteRead != null)
            SiteRead.Invoke(this, new SiteEventArgs(site));
      }

      #endregion

      #region Properties: discard

      /// <summary>
      /// Static, and replaced by every ClearCache call on any instance, so all instances see the
      /// most recent value.
      /// </summary>
      public static string ConnectionGroupName;
      protected SPS2003NetworkConfiguration NetworkConfig;
      private ADSecurityEntityCollection _globalADUserList;

      public SharePointType SPType {
         get { return NetworkConfig.SharePointType; }
      }

      /// <summary>
      /// &amp;&amp; binds tighter than ||. For example, Location.Target with
      /// OptionIsTargetOnPremiseAsOnline true gives true whatever the source option is; a location
      /// that is neither Target nor Source gives false.
      /// </summary>
      public bool IsOnPremiseAsOnline => Location == Location.Target && Options.OptionIsTargetOnPremiseAsOnline ||
                                         Location == Location.Source && Options.OptionIsSourceOnPremiseAsOnline;

      public string CustomTemplateXml;
      protected int? MaxItemCountInLists;
      protected int? MaxRowToRead;
      protected bool IgnoreInvalidUserTypeValues;

      /// <summary>
      /// Default retry count of 3, read and written through MaxRetries.
      /// </summary>
      int _maxGlobalRetries = 3;

      public virtual bool SupportUpdateOleDocumentMetadata {
         get { return true; }
      }

      public int MaxRetries {
         get { return _maxGlobalRetries; }
         set { _maxGlobalRetries = value; }
      }

      public int _registrationTimeOut;
      public virtual int RegistrationTimeOut {
         get {
            return 10000;
         }
      }

      /// <summary>
      /// Per-instance lookup caches, emptied by ClearCache.
      /// </summary>
      protected readonly Dictionary<string, IPAddress> Host2ValidIPCache = new Dictionary<string, IPAddress>();

      protected Dictionary<string, IDictionary<string, string>> PortalSitesCache = new Dictionary<string, IDictionary<string, string>>();

      protected readonly Dictionary<string, SPUserCollection> SiteUsersCache = new Dictionary<string, SPUserCollection>();

      protected readonly Dictionary<string, string> IP2AdminWebSiteCache = new Dictionary<string, string>();

      protected readonly Dictionary<Guid, string> DocLib2TitleColNameCache = new Dictionary<Guid, string>();

      protected Dictionary<Guid, VirtualServer> VirtualServersCache = new Dictionary<Guid, VirtualServer>();

      protected Dictionary<IPAddress, SiteDataDb[]> FullRootSiteListInConfigDb = new Dictionary<IPAddress, SiteDataDb[]>();

      /// <summary>
      /// Returns the stored cluster IP if there is one. Otherwise it resolves the cluster address
      /// through WebUtils and writes the result back into NetworkConfig, so later reads skip the
      /// lookup. It returns null when neither is configured.
      /// </summary>
      protected IPAddress IISServerIP {
         get {
            if (NetworkConfig.SPS2003ClusterIP != null)
               return NetworkConfig.SPS2003ClusterIP;

            if (NetworkConfig.SPS2003ClusterAddress != null) {
               NetworkConfig.SPS2003ClusterIP = WebUtils.FindValidIPofSPSServer(NetworkConfig.SPS2003ClusterAddress);
               return NetworkConfig.SPS2003ClusterIP;
            }

            return null;
         }
      }


      public string _customTemplateXml = "CustomTemplateXml.xml";
      private object locker = new object();

      protected bool IsMOSS { get; set; }

      protected bool IsSPRemote { get; set; }
      protected bool ReadADUsersAndGroups = true;

      protected string GlobalListItemCollectionPositionNext = String.Empty;
      private Location _location;

      /// <summary>
      /// Anyone may set the location, but only this class and derived ones can read it;
      /// IsOnPremiseAsOnline depends on it.
      /// </summary>
      public Location Location {
         protected get { return _location; }
         set { _location = value; }
      }

      #endregion

      #region Methods: discard

      /// <summary>
      /// GC.SuppressFinalize keeps the finalizer from repeating the cleanup after an explicit
      /// Dispose.
      /// </summary>
      public void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected bool disposed;
      /// <summary>
      /// The disposed flag makes later calls do nothing. The SQL helper is disposed and nulled
      /// before statistics are dumped and the caches cleared.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
         if (!disposed) {

            if (SQLDbUtils != null) {
               SQLDbUtils.Dispose();
               SQLDbUtils = null;
            }
            Sys.Stoppers.DumpStatisticsToLog();
            ClearCache();
            NetworkConfiguration = null;
            _spsUtils = null;
            WebUtils = null;
            _globalADUserList = null;
         }
         disposed = true;
      }

      ~SPSContentsManagerBase() {
         Dispose(false);
      }

      #endregion

      #region Shared constants and ReadOnly fields: discard

      public static SPStringResource Resources;

      #endregion

      #region Local fields: discard

      internal SqlDbUtils SQLDbUtils;
      public WebUtils WebUtils;

      protected SPSUtils _spsUtils;
      protected SPSUtils SPSUtils => _spsUtils;
      protected SPSTemplateManager _templateManager;
      protected SPSFeatureManager _featureManager;
      ExecutionReport.IExecutionReport _executionReport;
      #endregion

      #region Local properties: discard

      /// <summary>
      /// Creates a default report on first read; assigning null makes the next read create a new
      /// one.
      /// </summary>
      public IExecutionReport ExecutionReport {
         get {
            if (_executionReport == null)
               _executionReport = new ExecutionReport.ExecutionReport();
            return _executionReport;
         }
         set { _executionReport = value; }
      }

      public abstract SPSTemplateManager TemplateManager { get; }
      public abstract SPSFeatureManager FeatureManager { get; }
      /// <summary>
      /// The setter stores a value only while the field is null, so the first assignment wins.
      /// ClearCache empties the list but keeps the same object, so later assignments are ignored
      /// until Dispose sets the field to null.
      /// </summary>
      protected ADSecurityEntityCollection GlobalADUserList {
         get { return _globalADUserList; }
         set {
            if (_globalADUserList == null) {
               _globalADUserList = value;
            }
         }
      }

      public virtual SPS2003NetworkConfiguration NetworkConfiguration {
         get { return NetworkConfig; }
         set {
            var conf = value;

            // Reference comparison: assigning the object already held returns early.
            if (conf == NetworkConfig)
               return;


            NetworkConfig = conf;
         }
      }

      #endregion

      #region Local methods: discard

      /// <summary>
      /// Runs under a private lock so concurrent calls on one instance do not interleave. Readonly
      /// dictionaries are emptied but kept. PortalSitesCache, FullRootSiteListInConfigDb and
      /// VirtualServersCache are emptied and then set to null, so code reading them afterwards has
      /// to handle null.
      /// </summary>
      protected virtual void ClearCache() {
         lock (locker) {
            var guid = Guid.NewGuid();
            ConnectionGroupName = guid.ToString();
            if (PortalSitesCache != null) {
               // Inner dictionaries are emptied first, so any other holder of a reference to them
               // sees them cleared too.
               foreach (var keyvalue in PortalSitesCache) {
                  keyvalue.Value.Clear();
               }
               PortalSitesCache.Clear();
               PortalSitesCache = null;

            }

            if (SiteUsersCache != null)
               SiteUsersCache.Clear();

            if (Host2ValidIPCache != null)
               Host2ValidIPCache.Clear();

            if (IP2AdminWebSiteCache != null)
               IP2AdminWebSiteCache.Clear();

            if (DocLib2TitleColNameCache != null)
               DocLib2TitleColNameCache.Clear();

            if(FullRootSiteListInConfigDb != null) {
               FullRootSiteListInConfigDb.Clear();
               FullRootSiteListInConfigDb = null;
            }
            if (VirtualServersCache != null) {
               VirtualServersCache.Clear();
               VirtualServersCache = null;
            }
               

            if (_globalADUserList != null)
               _globalADUserList.Clear();

            _templateManager = null;
            ResourceReader.ClearResources();

            Property.ClearPropSetCache();

            // Only stoppers found under the SPS2003ContentsManager and WebService names are reset;
            // other stoppers keep their state.
            foreach (string stopperName in Sys.Stoppers.FindStoppers("SPS2003ContentsManager"))
               Sys.Stoppers.ResetStopper(stopperName);

            foreach (string stopperName in Sys.Stoppers.FindStoppers("WebService"))
               Sys.Stoppers.ResetStopper(stopperName);

            CustomFieldsReader.FieldNameToParentType.Clear();
         }
      }

      /// <summary>
      /// Falls back to the USERDOMAIN environment variable and to the process user name when the
      /// target credentials leave them empty. For example, an empty domain with USERDOMAIN set to
      /// CORP and user svc1 returns CORP\svc1. If no domain is found, only the user name is
      /// returned.
      /// </summary>
      protected string GetCurrentUserLoginName() {
         string domain = NetworkConfig.TargetCredentials.Domain;
         if (domain.Length == 0)
            domain = Environment.GetEnvironmentVariable("USERDOMAIN");
         string userName = NetworkConfig.TargetCredentials.UserName;
         if (userName.Length == 0)
            userName = Environment.UserName;

         if (string.IsNullOrEmpty(domain))
            return userName;
         return domain + @"\" + userName;
      }

      /// <summary>
      /// A null node, a null value or an empty name is ignored, as are exceptions from
      /// SetAttribute. Booleans are written in upper case, so true becomes TRUE.
      /// PropertyType.Undefined writes nothing, and other values use ToString.
      /// </summary>
      protected static void SetNodeAttr(XmlElement nd, string attrName, object attrVal) {
         if (nd == null || attrVal == null || String.IsNullOrEmpty(attrName))
            return;

         try {
            if (attrVal is Boolean)
               nd.SetAttribute(attrName, attrVal.ToString().ToUpper());
            else if (attrVal is PropertyType) {
               var p = (PropertyType)attrVal;
               if (p == PropertyType.Undefined)
                  return;
               nd.SetAttribute(attrName, p.ToString());
            }
            else
               nd.SetAttribute(attrName, attrVal.ToString());
         }
         catch {
         }
      }
      #endregion

      #region Logging: discard
      /// <summary>
      /// Each of these four methods writes the formatted message to the SPS2003Handler log and adds
      /// an execution report entry of the matching type: Info here, then Warning, Error and Fatal.
      /// </summary>
      protected internal void LogER(string messageFormat, params object[] args) {
         Log.WriteLine("SPS2003Handler", messageFormat, args);
         if (ExecutionReport != null)
            ExecutionReport.AddEntry(ExecutionReportEntryType.Info, messageFormat, args);
      }

      protected internal void LogERWarning(string messageFormat, params object[] args) {
         Log.WriteLine("SPS2003Handler", messageFormat, args);
         if (ExecutionReport != null)
            ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, messageFormat, args);
      }

      protected internal void LogERError(string messageFormat, params object[] args) {
         Log.WriteLine("SPS2003Handler", messageFormat, args);
         if (ExecutionReport != null)
            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, messageFormat, args);
      }

      protected internal void LogERFatal(string messageFormat, params object[] args) {
         Log.WriteLine("SPS2003Handler", messageFormat, args);
         if (ExecutionReport != null)
            ExecutionReport.AddEntry(ExecutionReportEntryType.Fatal, messageFormat, args);
      }

      /// <summary>
      /// Log-only overloads add no execution report entry; this one passes an explicit level.
      /// </summary>
      protected internal static void LogWriteLine(LogLevel logLevel, string messageFormat, params object[] args) {
         Log.WriteLine(logLevel, "SPS2003Handler", messageFormat, args);
      }

      protected internal static void LogWriteLine(string messageFormat, params object[] args) {
         Log.WriteLine("SPS2003Handler", messageFormat, args);
      }
      #endregion

      #region Replace in derived classes: discard
      /// <summary>
      /// The base implementation leaves the list unchanged; derived classes may override it.
      /// </summary>
      public virtual void FixListBaseType(SPList listToCreate) {
      }

      public abstract bool GetRemoteDirectoryExists(string remoteDirectory);

      public abstract string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern);

      public abstract byte[] GetRemoteFile(string remoteFileName);

      public abstract XmlNode GetListCollection(Site site);

      /// <summary>
      /// Takes the row limit as a string and passes query, view fields and query options as XML
      /// nodes, scoped by view name and web id.
      /// </summary>
      public abstract XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId);

      public abstract List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName);
      #endregion
   }

   /// <summary>
   /// Approves a certificate only when certProb is zero, meaning no problem was reported; any
   /// nonzero problem code rejects the request.
   /// </summary>
   internal class AcceptAllCertificatePolicy : ICertificatePolicy {
      public bool CheckValidationResult(ServicePoint sPoint,
         System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest wRequest, int certProb) {
         return certProb == 0;
      }
   }
}
