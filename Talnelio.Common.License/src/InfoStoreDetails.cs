/*
 * Builds a fixed catalog of source and target store descriptors, resolves free-text store names to
 * those shared instances, and formats their identifiers. The source and target fields are created
 * once in static initializers; SourceInfoStores, TargetInfoStores and AllInfoStores wrap them in
 * fresh read-only lists on every call. GetStoreDetails(string) splits off an optional leading
 * EStoreType word and hands the rest to the switch-based overload. That overload returns one of
 * the same static instances or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Talnelio.Common.Global;

namespace Talnelio.Common.License
{
    /// <summary>
    /// Every property has a public setter and the catalog entries are shared, so changing a
    /// property on one entry changes it for every caller that holds that entry.
    /// </summary>
    public class InfoStoreDetails
    {
        /// <summary>
        /// Often differs from Name: SourceSharePoint2013 has Name "2013" and InfoStoreName
        /// "MS2013".
        /// </summary>
        public string InfoStoreName { get; set; }
        /// <summary>
        /// Set only by the single-string constructor; instances built from an exporter array keep
        /// it null.
        /// </summary>
        public string ExporterClassName { get; set; }
        /// <summary>
        /// Holds one element for single-exporter entries and several for SourceAquaLogic
        /// ("CASFileDBX", "CASDBX").
        /// </summary>
        public Collection<string> ExporterClassNames { get; set; }
        public EStoreType StoreType { get; set; }

        /// <summary>
        /// Each Name in the catalog is a case label in GetStoreDetails(EStoreType, string), so
        /// lookups by an entry's own Name return that entry.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Same value as FullName, so a source and a target with the same Name get different Ids
        /// only through StoreType.
        /// </summary>
        public string Id => FullName;

        /// <summary>
        /// Recomputed on every read from StoreType and Name, so it follows any later change to
        /// either.
        /// </summary>
        public string FullName =>
            String.Format(CultureInfo.InvariantCulture, StringFormats.StoreIdString, StoreType, Name);

        /// <summary>
        /// Not unique across the catalog: SourceDocumentum and SourceDocumentumCloud share
        /// InfoStoreName "DocumentumDBX" and so format to the same value.
        /// </summary>
        public string FullInfoStoreName =>
            String.Format(CultureInfo.InvariantCulture, StringFormats.StoreIdString, StoreType, InfoStoreName);

        /// <summary>
        /// Leaves ExporterClassNames null, so a derived instance must assign it before
        /// SetExporterClassNames is called.
        /// </summary>
        protected InfoStoreDetails()
        {
        }

        /// <summary>
        /// Collection&lt;string&gt; wraps a copy of the given array, so the list can be resized and
        /// does not reflect later changes to that array. ExporterClassName is not set here
        /// and stays null.
        /// </summary>
        public InfoStoreDetails(EStoreType storeType, string name, string infoStoreName, string[] exporterClassNames)
        {
            StoreType = storeType;
            Name = name;
            InfoStoreName = infoStoreName;
            // A null exporterClassNames array makes the List constructor throw
            // ArgumentNullException.
            ExporterClassNames = new Collection<string>(new List<string>(exporterClassNames));
        }

        /// <summary>
        /// Passing string.Empty selects the string overload, so ExporterClassNames holds one empty
        /// string and ExporterClassName is empty rather than null.
        /// </summary>
        public InfoStoreDetails(EStoreType storeType, string name, string infoStoreName) :
            this(storeType, name, infoStoreName, string.Empty)
        {
        }

        public InfoStoreDetails(EStoreType storeType, string name, string infoStoreName, string exporterClassName)
        {
            StoreType = storeType;
            Name = name;
            InfoStoreName = infoStoreName;
            ExporterClassNames = new Collection<string> {exporterClassName};
            ExporterClassName = exporterClassName;
        }

        /// <summary>
        /// Replaces the contents in place rather than assigning a new collection. On a catalog
        /// entry, this changes the exporter list that every other holder of that entry sees.
        /// </summary>
        public void SetExporterClassNames(IEnumerable<string> exporterClassNames)
        {
            // Clearing first means a null argument leaves the list empty before foreach throws.
            // Passing ExporterClassNames itself also ends with an empty list.
            ExporterClassNames.Clear();
            foreach (var item in exporterClassNames)
            {
                ExporterClassNames.Add(item);
            }
        }

        /// <summary>
        /// Holds 25 entries, one for each source field. Each call builds a new list, but the items
        /// are the shared static instances, so the read-only wrapper blocks only adding and
        /// removing.
        /// </summary>
        public static ReadOnlyCollection<InfoStoreDetails> SourceInfoStores
        {
            get
            {
                return new List<InfoStoreDetails>
                {
                    SourceDocumentumCloud,
                    SourceContentServer,
                    SourceFileSystem,
                    SourceSharePoint2003,
                    SourceExchange,
                    SourceLotusNotes,
                    SourceeRoom,
                    SourceSharePoint2001,
                    SourceLiveLink,
                    SourceGoogle,
                    SourceDocumentum,
                    SourceMOSS,
                    SourceHummingbirdDM,
                    SourceDocuShare,
                    SourceAquaLogic,
                    SourceConfluence,
                    SourceOracleWCI,
                    SourceSharePoint2010,
                    SourceSharePoint2013,
                    SourceSharePoint2016,
                    SourceSharePoint2019,
                    SourceFileNet,
                    SourceHcp,
                    SourceHPEContent,
                    SourceSharePointOnline
                }.AsReadOnly();
            }
        }

        /// <summary>
        /// Holds the 7 target entries, all of them SharePoint-family stores.
        /// </summary>
        public static ReadOnlyCollection<InfoStoreDetails> TargetInfoStores
        {
            get
            {
                return new List<InfoStoreDetails>
                {
                    TargetMOSS,
                    TargetSharePoint2003,
                    TargetSharePoint2010,
                    TargetSharePoint2013,
                    TargetSharePoint2016,
                    TargetSharePoint2019,
                    TargetSharePointOnline
                }.AsReadOnly();
            }
        }

        /// <summary>
        /// Holds 32 entries, with every source first and then every target.
        /// </summary>
        public static ReadOnlyCollection<InfoStoreDetails> AllInfoStores
        {
            get
            {
                var infoStores = new List<InfoStoreDetails>();
                infoStores.AddRange(SourceInfoStores);
                infoStores.AddRange(TargetInfoStores);
                return infoStores.AsReadOnly();
            }
        }

        /// <summary>
        /// Accepts text such as "Target 2010", which resolves to TargetSharePoint2010. Without a
        /// recognised leading EStoreType word, the store location defaults to Source: "Hummingbird
        /// DM" keeps both words and returns SourceHummingbirdDM.
        /// </summary>
        public static InfoStoreDetails GetStoreDetails(string storeDetails)
        {
            var storeLocation = EStoreType.Source;
            var infoStoreName = string.Empty;
            var nameIndexStart = 0;
            // The split runs before the try block, so a null storeDetails throws
            // NullReferenceException to the caller instead of returning null.
            var storeNameWords = storeDetails.Split(StringSplits.Space);
            try
            {
                Log.WriteLine(LogLevel.Debug, StaticMethods.LogClassName(),
                    "Getting InfoStoreDetails object for store details [{0}]", storeDetails);

                // Enum.IsDefined with a string matches enum member names case-sensitively, so
                // "target 2010" keeps Source and searches for the whole text "target 2010", which
                // matches no case and yields null.
                if (Enum.IsDefined(typeof(EStoreType), storeNameWords[0]))
                {
                    storeLocation = (EStoreType) Enum.Parse(typeof(EStoreType), storeNameWords[0]);
                    nameIndexStart = 1;
                }

                // Joins the remaining words with one trailing space each. The Trim below removes
                // the last one, so "Target Microsoft SP2019" becomes "Microsoft SP2019".
                for (var i = nameIndexStart; i < storeNameWords.Length; i++)
                {
                    infoStoreName += storeNameWords[i] + " ";
                }

                infoStoreName = infoStoreName.Trim();

                // An unknown name returns null here without throwing, so that result is not logged
                // as an error.
                return GetStoreDetails(storeLocation, infoStoreName);
            }
            catch (Exception e)
            {
                // Any exception raised inside the try, including one from the Debug log call, is
                // logged and turned into a null result.
                Log.WriteLine(LogLevel.Low, StaticMethods.LogClassName(),
                    "Error getting InfoStoreDetails object for store details [{0}][{1}]", storeDetails, e);
                return null;
            }
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively and returns a shared static instance. Only
        /// SharePoint-family names honour storeLocation, and any value other than Target yields the
        /// source variant. For every catalog entry, passing its StoreType and Name returns that
        /// same entry.
        /// </summary>
        public static InfoStoreDetails GetStoreDetails(EStoreType storeLocation, string infoStoreName)
        {
            // Several aliases share a case, so "SP2010", "SPS2010" and "2010" all return the same
            // 2010 entry.
            switch (infoStoreName)
            {
                case "2003":
                    return storeLocation == EStoreType.Target ? TargetSharePoint2003 : SourceSharePoint2003;
                case "MOSS":
                    return storeLocation == EStoreType.Target ? TargetMOSS : SourceMOSS;
                case "2010":
                case "SPS2010":
                case "SP2010":
                    return storeLocation == EStoreType.Target ? TargetSharePoint2010 : SourceSharePoint2010;
                case "2013":
                case "SPS2013":
                    return storeLocation == EStoreType.Target ? TargetSharePoint2013 : SourceSharePoint2013;
                case "SPOnline":
                case "Microsoft Project Server":
                    return storeLocation == EStoreType.Target ? TargetSharePointOnline : SourceSharePointOnline;
                case "2016":
                    return storeLocation == EStoreType.Target ? TargetSharePoint2016 : SourceSharePoint2016;
                case "Microsoft SP2019":
                    return storeLocation == EStoreType.Target ? TargetSharePoint2019 : SourceSharePoint2019;
                // From here on, storeLocation is ignored: asking for a Target with these names
                // still returns the source instance.
                case "AquaLogic":
                    return SourceAquaLogic;
                case "Oracle WebCenter":
                case "Open Text":
                    return SourceOracleWCI;
                case "Documentum":
                    return SourceDocumentum;
                case "Confluence":
                    return SourceConfluence;
                case "Google":
                    return SourceGoogle;
                case "DocuShare":
                    return SourceDocuShare;
                case "ER&L Meridio 2009":
                    return SourceeRoom;
                case "Exchange":
                    return SourceExchange;
                case "File System":
                    return SourceFileSystem;
                case "HummingbirdDM":
                case "Hummingbird DM":
                    return SourceHummingbirdDM;
                case "LiveLink":
                case "Livelink":
                    return SourceLiveLink;
                case "ContentServer":
                case "Content Server C++":
                    return SourceContentServer;
                case "DocumentumCloud":
                    return SourceDocumentumCloud;
                case "LotusNotes":
                    return SourceLotusNotes;
                case "SharePoint2001":
                    return SourceSharePoint2001;
                case "FileNetP8":
                    return SourceFileNet;
                case "HCP FileAdapter":
                    return SourceHcp;
                case "HPEContent":
                case "HPE":
                    return SourceHPEContent;
            }

            // Null covers names with no case, including an empty string.
            return null;
        }

        #region Targets

        /// <summary>
        /// Each target shares Name and InfoStoreName with its source counterpart, so the two differ
        /// only by StoreType.
        /// </summary>
        public static readonly InfoStoreDetails TargetSharePoint2003 =
            new InfoStoreDetails(EStoreType.Target, "2003", "SP2003");

        public static readonly InfoStoreDetails TargetMOSS = new InfoStoreDetails(EStoreType.Target, "MOSS", "MOSS");

        public static readonly InfoStoreDetails TargetSharePoint2010 =
            new InfoStoreDetails(EStoreType.Target, "2010", "SP2010");

        public static readonly InfoStoreDetails TargetSharePoint2013 =
            new InfoStoreDetails(EStoreType.Target, "2013", "MS2013");

        public static readonly InfoStoreDetails TargetSharePointOnline =
            new InfoStoreDetails(EStoreType.Target, "SPOnline", "SPOnline");

        public static readonly InfoStoreDetails TargetSharePoint2016 =
            new InfoStoreDetails(EStoreType.Target, "2016", "MS2016");

        public static readonly InfoStoreDetails TargetSharePoint2019 =
            new InfoStoreDetails(EStoreType.Target, "Microsoft SP2019", "MS2019");

        #endregion

        #region Sources

        /// <summary>
        /// The three-argument constructor gives this entry a single empty exporter name.
        /// </summary>
        public static readonly InfoStoreDetails SourceFileSystem = new InfoStoreDetails(EStoreType.Source, "File System",
            "FileSystem");

        public static readonly InfoStoreDetails SourceSharePoint2003 =
            new InfoStoreDetails(EStoreType.Source, "2003", "SP2003");

        public static readonly InfoStoreDetails SourceExchange = new InfoStoreDetails(EStoreType.Source, "Exchange",
            "IExchDBX", "IExchDBX");

        public static readonly InfoStoreDetails SourceLotusNotes = new InfoStoreDetails(EStoreType.Source, "LotusNotes",
            "LotusNotesDBX", "LotusNotesDBX");

        public static readonly InfoStoreDetails SourceeRoom =
            new InfoStoreDetails(EStoreType.Source, "ER&L Meridio 2009", "EROOM", "MeridioX");

        public static readonly InfoStoreDetails SourceSharePoint2001 =
            new InfoStoreDetails(EStoreType.Source, "SharePoint2001", "SP2001");

        public static readonly InfoStoreDetails SourceGoogle = new InfoStoreDetails(EStoreType.Source, "Google",
            "IGoogleDBX", "GoogleDocDBX");

        public static readonly InfoStoreDetails SourceLiveLink = new InfoStoreDetails(EStoreType.Source, "LiveLink",
            "LiveLinkDBX", "LiveLinkDBX");

        public static readonly InfoStoreDetails SourceDocumentum = new InfoStoreDetails(EStoreType.Source, "Documentum",
            "DocumentumDBX", "DocumentumDBX");

        public static readonly InfoStoreDetails SourceMOSS = new InfoStoreDetails(EStoreType.Source, "MOSS", "MOSS");

        public static readonly InfoStoreDetails SourceSharePoint2010 =
            new InfoStoreDetails(EStoreType.Source, "2010", "SP2010");

        public static readonly InfoStoreDetails SourceSharePoint2013 =
            new InfoStoreDetails(EStoreType.Source, "2013", "MS2013");

        public static readonly InfoStoreDetails SourceSharePoint2016 =
            new InfoStoreDetails(EStoreType.Source, "2016", "MS2016");

        public static readonly InfoStoreDetails SourceSharePoint2019 =
            new InfoStoreDetails(EStoreType.Source, "Microsoft SP2019", "MS2019");

        public static readonly InfoStoreDetails SourceSharePointOnline =
            new InfoStoreDetails(EStoreType.Source, "SPOnline", "SPOnline");

        public static readonly InfoStoreDetails SourceHummingbirdDM =
            new InfoStoreDetails(EStoreType.Source, "HummingbirdDM", "HummingbirdDM", "HummingbirdDMDBX");

        public static readonly InfoStoreDetails SourceDocuShare = new InfoStoreDetails(EStoreType.Source, "DocuShare",
            "DocuShareDBX", "DocuShareDBX");

        public static readonly InfoStoreDetails SourceConfluence = new InfoStoreDetails(EStoreType.Source, "Confluence",
            "ConfluenceDBX", "ConfluenceDBX");

        /// <summary>
        /// Built through the array constructor, so this entry has two exporter names and a null
        /// ExporterClassName.
        /// </summary>
        public static readonly InfoStoreDetails SourceAquaLogic = new InfoStoreDetails(EStoreType.Source, "AquaLogic",
            "AquaLogicDBX", new[] {"CASFileDBX", "CASDBX"});

        public static readonly InfoStoreDetails SourceFileNet = new InfoStoreDetails(EStoreType.Source, "FileNetP8",
            "FilenetDBX",
            "FileNetDBX");

        public static readonly InfoStoreDetails SourceOracleWCI = new InfoStoreDetails(EStoreType.Source, "Oracle WebCenter",
            "OpenText", "OracleWCIDBX");

        public static readonly InfoStoreDetails SourceHcp = new InfoStoreDetails(EStoreType.Source, "HCP FileAdapter",
            "HCPFileDBX", "HCPFileAdapterDBX");

        public static readonly InfoStoreDetails SourceHPEContent = new InfoStoreDetails(EStoreType.Source, "HPEContent",
            "IText73Dbx", "IText73Dbx");

        public static readonly InfoStoreDetails SourceContentServer =
            new InfoStoreDetails(EStoreType.Source, "Content Server C++", "ContentServer", "IContentDBX");

        /// <summary>
        /// Shares InfoStoreName with SourceDocumentum but uses a different exporter class name.
        /// </summary>
        public static readonly InfoStoreDetails SourceDocumentumCloud =
            new InfoStoreDetails(EStoreType.Source, "DocumentumCloud", "DocumentumDBX","DocumentumCloudDBX");
        #endregion
    }
}
