/*
 * Records and checks which source and target store types a project uses, keeping them in the
 * project database and gating them by licence. The file-based CreateProject first reads the stored
 * type names through GetAllSourceStoreTypesFromFile and GetAllTargetStoreTypesFromFile, which
 * throw when a recorded type is not licensed. The constructor then loads or creates the ProjectId,
 * adds each licensed store and writes type names not yet recorded back to the InfoStores table.
 * Licences come from GetAllLicensedStoreTypes, which scans DLLs beside the executable. A few store
 * types are accepted through the licence of a related type, a rule repeated in
 * HasLicensedForInfoStore and in both file readers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.Main;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.XmlStore;
using Talnelio.DE2.XmlStore.Systems;
using Talnelio.Common;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Db;
using System.Reflection;
using Talnelio.Common.License;
using System.IO;
using System.Linq;

namespace Talnelio.DE2
{
	/// <summary>
	/// InfoProject is a main project made up of collections of sources and targets.
	/// </summary>
	public class DEProject : InfoProject
	{
        /// <summary>
        /// Maps store class short names to the labels used in licence error messages; a name
        /// missing from the map is shown raw. It is filled once by the static constructor and read
        /// by both file readers.
        /// </summary>
        public static Dictionary<string, string> StoreNameToDisplayName;
        /// <summary>
        /// Runs once before the class is first used; a duplicate key passed to Add would make type
        /// initialisation fail.
        /// </summary>
        static DEProject()
        {
            StoreNameToDisplayName = new Dictionary<string, string>();

            StoreNameToDisplayName.Add("FileSystemInfoStore", "File System");
            StoreNameToDisplayName.Add("SPS2001XmlInfoStore", "SPS 2001");
            StoreNameToDisplayName.Add("ExchangeXmlInfoStore", "Exchange");
            StoreNameToDisplayName.Add("LotusNotesXmlInfoStore", "Lotus Notes");
            StoreNameToDisplayName.Add("SPS2003InfoStore", "SPS 2003");
            StoreNameToDisplayName.Add("ERoomXmlInfoStore", "eRoom");
            StoreNameToDisplayName.Add("LiveLinkXmlInfoStore", "LiveLink");
            StoreNameToDisplayName.Add("DocumentumXmlInfoStore", "Documentum");
            StoreNameToDisplayName.Add("SPS2007InfoStore", "SPS 2007 (MOSS)");
            StoreNameToDisplayName.Add("AquaLogicXmlInfoStore", "AquaLogic");
            StoreNameToDisplayName.Add("SPS2010InfoStore", "SPS 2010");
            StoreNameToDisplayName.Add("ConfluenceXmlInfoStore", "Confluence");
            StoreNameToDisplayName.Add("OracleWCIXmlInfoStore", "Oracle WCI");
            StoreNameToDisplayName.Add("FileNetXmlInfoStore", "FileNet");
            StoreNameToDisplayName.Add("SPS2013InfoStore", "SPS 2013");
            StoreNameToDisplayName.Add("SPS2016InfoStore", "SPS 2016");
            StoreNameToDisplayName.Add("SPS2019InfoStore", "SPS 2019");
       }

        /// <summary>
        /// Stays Guid.Empty until the constructor either reads the ProjectId row from the Version
        /// table or generates and stores a new one.
        /// </summary>
        private Guid _projectId = Guid.Empty;
        public override Guid ProjectId
        {
            get
            {
                return _projectId;
            }            
        }

		/// <summary>
		/// Protected <c>.ctor</c>
		/// </summary>
		protected DEProject(string projectFilePath, Type[] sourceStoresTypes, Type[] targetStoresTypes, DbBoundaryUtils.BackEndDbType backendDb) 
			: base(projectFilePath, DbBoundaryUtils.GetDbBoundary(projectFilePath, InfoProjectHelper.GetDbPassword(), backendDb))
		{
            // Null arrays are treated as empty, so the loops below add no stores instead of
            // failing.
            if (sourceStoresTypes == null)
            {
                sourceStoresTypes = Talnelio.Common.Collection.EmptyArray<Type>.Instance;
            }

            if (targetStoresTypes == null)
            {
                targetStoresTypes = Talnelio.Common.Collection.EmptyArray<Type>.Instance;
            }

			// Any failure disposes the half-built project and rethrows. The finally closes the
			// connection either way, so the project does not keep it open after construction.
			try
			{
                // Short type names already stored in InfoStores, used so a store type that is
                // already recorded gets no second insert.
                var recordedSourceStoreTypes = new List<string>();
                var recordedTargetStoreTypes = new List<string>();
                
                // Both licence lists are computed once here and passed to HasLicensedForInfoStore
                // for every candidate type.
                var licensedSourceStoreTypes = GetAllLicensedStoreTypes(InfoStoreLocation.Source);
                var licensedTargetStoreTypes = GetAllLicensedStoreTypes(InfoStoreLocation.Target);

                string sqlQuery = String.Format("SELECT * FROM InfoStores WHERE Location = 'Source'");
                using (IDbCommand selectStoreProgIdsInProjectCommand = DbBoundary.CreateDataCommand(sqlQuery))
                {
                    using (IDataReader reader = selectStoreProgIdsInProjectCommand.ExecuteReader())
                    {
                        using (DataTable dataTable = DbBoundary.ConvertReaderToDataTable(reader))
                        {
                            // The rows are already copied into the DataTable, so the reader is
                            // closed before they are walked and before the next command runs on
                            // the same boundary.
                            reader.Close();

                            foreach (DataRow row in dataTable.Rows)
                            {
                                recordedSourceStoreTypes.Add(row["StoreType"].ToString());
                            }
                        }
                    }
                }

                sqlQuery = String.Format("SELECT * FROM InfoStores WHERE Location = 'Target'");
                using (IDbCommand command = DbBoundary.CreateDataCommand(sqlQuery))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        using (DataTable dataTable = DbBoundary.ConvertReaderToDataTable(reader))
                        {
                            reader.Close();

                            foreach (DataRow row in dataTable.Rows)
                            {
                                recordedTargetStoreTypes.Add(row["StoreType"].ToString());
                            }
                        }
                    }
                }

                // ExecuteScalar yields the first column of the first row, or null when there is no
                // row; anything that is not a string, such as null or DBNull, leaves the id empty.
                sqlQuery = "SELECT DataValue FROM Version WHERE DataKey LIKE 'ProjectId'";
                using (IDbCommand select_command = DbBoundary.CreateDataCommand(sqlQuery))
                {
                    var result = select_command.ExecuteScalar();
                    if (result is string)
                    {
                        // An unparsable value is ignored, leaving Guid.Empty so that a new id is
                        // created below.
                        try
                        {
                            _projectId = new Guid(result.ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                sqlQuery = "SELECT DataValue FROM Version WHERE DataKey LIKE 'LastTimeSaved'";
                using (IDbCommand select_command = DbBoundary.CreateDataCommand(sqlQuery))
                {
                    var result = select_command.ExecuteScalar();
                }

                // Example: a file with no ProjectId row gets a fresh Guid, inserted as a ProjectId
                // row, so the next open reads back the same id.
                if (_projectId == Guid.Empty)
                {
                    _projectId = Guid.NewGuid();


                    sqlQuery = "INSERT INTO Version (DataKey, DataValue) VALUES ( 'ProjectId', @dataValue )";
                    using (IDbCommand command = DbBoundary.CreateDataCommand(sqlQuery))
                    {
                        command.Parameters.Add(DbBoundary.CreateDataParameter("@dataValue", _projectId.ToString()));
                        command.ExecuteNonQuery();
                    }
                }

				// Unlicensed types are skipped silently here, unlike the file readers, which
				// throw. The insert stores the type's short Name, which is what the readers later
				// compare against.
				foreach (var i in sourceStoresTypes)
				{
                    if (HasLicensedForInfoStore(i, licensedSourceStoreTypes))
                    {
                        AddStore(i, InfoStoreLocation.Source);
                        // Only types missing from the names read above are inserted.
                        if (!(recordedSourceStoreTypes.Contains(i.Name)))
                        {
                            sqlQuery = "INSERT INTO InfoStores (Location, StoreType) VALUES ('Source', @storeType)";
                            using (IDbCommand inser_command = DbBoundary.CreateDataCommand(sqlQuery))
                            {
                                inser_command.Parameters.Add(DbBoundary.CreateDataParameter("@storeType", i.Name));
                                inser_command.ExecuteNonQuery();
                            }
                        }
                    }
				}
				// Same steps for targets, with 'Target' as the location.
				foreach (var i in targetStoresTypes)
				{
                    if (HasLicensedForInfoStore(i, licensedTargetStoreTypes))
                    {
                        AddStore(i, InfoStoreLocation.Target);
                        if (!(recordedTargetStoreTypes.Contains(i.Name)))
                        {
                            sqlQuery = "INSERT INTO InfoStores (Location, StoreType) VALUES ('Target', @storeType)";
                            using (IDbCommand inser_command = DbBoundary.CreateDataCommand(sqlQuery))
                            {
                                inser_command.Parameters.Add(DbBoundary.CreateDataParameter("@storeType", i.Name));
                                inser_command.ExecuteNonQuery();
                            }
                        }
                    }
				}
			}
			catch(System.Exception)
			{
				Dispose();
				throw;
			}
			finally
			{
				if (DbBoundary != null)
				{
					DbBoundary.CloseConnection();
				}
			}
		}

        /// <summary>
        /// Returns true when storeType is in the licensed list, or when it is one of three types
        /// accepted through a related licence: SPRemoteInfoStore via SPS2010InfoStore,
        /// SPS2013OnlineInfoStore via SPS2013InfoStore, and ConfluenceCloudXmlInfoStore via
        /// ConfluenceXmlInfoStore. Example: SPRemoteInfoStore checked against a list that holds
        /// SPS2010InfoStore but not SPRemoteInfoStore itself gives true.
        /// </summary>
        private bool HasLicensedForInfoStore(Type storeType, List<Type> licensedStoreTypes)
        {
            if ( storeType == typeof(SPRemoteInfoStore) && licensedStoreTypes.Contains(typeof(SPS2010InfoStore)) )
            {
                return true;
            }

            if (storeType == typeof(SPS2013OnlineInfoStore) && licensedStoreTypes.Contains(typeof(SPS2013InfoStore)))
            {
                return true;
            }

            if (storeType == typeof(ConfluenceCloudXmlInfoStore) && licensedStoreTypes.Contains(typeof(ConfluenceXmlInfoStore)))
            {
                return true;
            }

            if (licensedStoreTypes.Contains(storeType))
            {
                return true;
            }

            return false;
        }

        #region Static methods
		
		/// <summary>
		/// Returns a new array of the 27 source store types on each call, with no licence
		/// filtering; that filtering happens later in the constructor.
		/// </summary>
		public static Type[] GetAllSourceStoreTypes()
		{
            return new Type[]{
                typeof(DocumentumCloudXmlInfoStore),
                typeof(ContentServerXmlInfoStore),
                typeof(FileSystemInfoStore),
                typeof(SPS2001XmlInfoStore),
                typeof(LotusNotesXmlInfoStore),
                typeof(ExchangeXmlInfoStore),
                typeof(LiveLinkXmlInfoStore),
                typeof(GoogleXmlInfoStore),
                typeof(ERoomXmlInfoStore),
                typeof(DocumentumXmlInfoStore),
                typeof(DM5XmlInfoStore),
                typeof(DocuShareXmlInfoStore),
                typeof(ConfluenceXmlInfoStore),
                typeof(ConfluenceCloudXmlInfoStore),
                typeof(AquaLogicXmlInfoStore),
                typeof(OracleWCIXmlInfoStore),
                typeof(SPS2003InfoStore),
                typeof(SPS2007InfoStore),
                typeof(SPS2010InfoStore),
                typeof(SPS2013InfoStore),
                typeof(SPRemoteInfoStore),
                typeof(SPS2013OnlineInfoStore),
                typeof(FileNetXmlInfoStore),
                typeof(SPS2016InfoStore),
                typeof(SPS2019InfoStore),
                typeof(HcpXmlInfoStore),
                typeof(HPEContentXmlInfoStore),
            };
		}

		/// <summary>
		/// Returns a new array of the six target store types; like the source list, it is not
		/// filtered by licence.
		/// </summary>
		public static Type[] GetAllTargetStoreTypes()
		{
            return new Type[]{
                typeof(SPS2016InfoStore),
                typeof(SPS2019InfoStore),
                typeof(SPS2013OnlineInfoStore),
                typeof(SPSOneDriveInfoStore),
                typeof(SPSMicrosoftTeamsInfoStore),
                typeof(SPSOnPremiseServerInfoStore),
            };
		}

        /// <summary>
        /// Collects every class that derives, directly or indirectly, from XmlInfoStore in the
        /// assemblies the executing assembly references directly. XmlInfoStore itself is excluded
        /// by IsSubclassOf. A failure to load an assembly or its types is not caught and reaches
        /// the caller.
        /// </summary>
        public static List<Type> GetAllXmlStoreTypes()
        {
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Started getting all XmlStore types");
            List<Type> ret = new List<Type>();

            AssemblyName[] assly = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            foreach (AssemblyName name in assly)
            {
                Assembly assembly = Assembly.Load(name);
                Module[] modules = assembly.GetModules();
                foreach (Module m in modules)
                {
                    // Abstract subclasses also pass, since IsClass is true for them.
                    ret.AddRange(m.GetTypes().Where(type => type.IsClass && type.IsSubclassOf(typeof(XmlInfoStore))));
                }
            }

            foreach (Type t in ret)
            {
                Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, t.Name);
            }

            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Finished getting all XmlStore types");

            return ret;
        }

        /// <summary>
        /// Builds the licence list by loading every Talnelio.DE2.*.dll next to the executable and
        /// asking the licence helper about each InfoStore subclass by its type name. Location must
        /// be Source or Target, otherwise DEUnexpectedException is thrown.
        /// </summary>
        public static List<Type> GetAllLicensedStoreTypes(InfoStoreLocation location)
        {
            // Maps the location to the zone value the licence helper expects.
            EStoreType locationZoneType;
            if (location == InfoStoreLocation.Source)
            {
                locationZoneType = EStoreType.Source;
            }
            else if (location == InfoStoreLocation.Target)
            {
                locationZoneType = EStoreType.Target;
            }
            else
            {
                throw new DEUnexpectedException("location");
            }

            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Started getting all Store types licensed for {0}", location.ToString());
            var storesTypes = new List<Type>();

            // Only files matching the pattern in the executable's directory are scanned. A file
            // that fails to load or to list its types is skipped whole, so none of its types count
            // as licensed.
            var modulesPaths = Directory.GetFiles(Utils.GetExeFilePath(), "Talnelio.DE2.*.dll");
            foreach (var modulePath in modulesPaths)
            {
                try
                {
                    // LoadFile loads by path, so a scanned DLL need not be referenced by this
                    // assembly.
                    var dll = Assembly.LoadFile(modulePath);
                    var modules = dll.GetModules();
                    foreach (var m in modules)
                    {
                        // A class qualifies when it derives from InfoStore and the licence helper
                        // accepts its short Name for this zone. Types are not deduplicated across
                        // DLLs.
                        storesTypes.AddRange(m.GetTypes().Where(type => type.IsClass && type.IsSubclassOf(typeof(InfoStore))).Where(type =>
                        {
                            return Talnelio.Common.ServiceClientManager.LicenseHelper.IsHasInfoStoreLicense(locationZoneType, type.Name);
                        }));
                    }
                }
                catch(Exception)
                {
                    //not our DE2 dll--skip it
                }
            }

            // Logs the licensed types before the related types are appended below, so those extras
            // do not appear in this trace.
            foreach (var t in storesTypes)
            {
                Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "{0}: {1}", location, t.Name);
            }

            // A licensed ConfluenceXmlInfoStore also adds ConfluenceCloudXmlInfoStore, which may
            // then appear twice if it was also licensed under its own name.
            if (location == InfoStoreLocation.Source)
            {
                if (storesTypes.Any(x =>
                {
                    return x == typeof(ConfluenceXmlInfoStore);
                })
                )
                {
                    storesTypes.Add(typeof(ConfluenceCloudXmlInfoStore));
                }
            }

            // A licensed SPS2013OnlineInfoStore target also licenses SPSOneDriveInfoStore,
            // SPSMicrosoftTeamsInfoStore and SPSOnPremiseServerInfoStore.
            if (location == InfoStoreLocation.Target)
            {
                if (storesTypes.Any(x =>
                {
                    return x == typeof(SPS2013OnlineInfoStore);
                })
                )
                {
                    storesTypes.Add(typeof(SPSOneDriveInfoStore));
                    storesTypes.Add(typeof(SPSMicrosoftTeamsInfoStore));
                    storesTypes.Add(typeof(SPSOnPremiseServerInfoStore));
                }
            }
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Finished getting all Store types licensed for {0}", location.ToString());
                                            
            return storesTypes;
        }

		/// <summary>
		/// Opens an existing file. The back-end type is read from the file header. Both readers
		/// then throw TalnelioException if any recorded store type is unlicensed, and this happens
		/// before the constructor opens its own boundary. Each reader opens and disposes a boundary
		/// of its own.
		/// </summary>
		public static DEProject CreateProject(string projectFilePath)
		{
            DbBoundaryUtils.BackEndDbType backEndType = DbBoundaryUtils.GetDbTypeFromFileHeader(projectFilePath);

            DEProject project = new DEProject(
                projectFilePath, 
                GetAllSourceStoreTypesFromFile(projectFilePath, backEndType), 
                GetAllTargetStoreTypesFromFile(projectFilePath, backEndType), 
                backEndType);
            
            // The version is logged only after construction succeeds.
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "EXE Version: {0}", VersionDetails.Version);
            return project;
		}


		/// <summary>
		/// Builds a project from store types chosen by the caller; types without a licence are
		/// dropped by the constructor rather than rejected.
		/// </summary>
		public static DEProject CreateProject(string projectFilePath, Type[] sourceTypes, Type[] targetTypes, DbBoundaryUtils.BackEndDbType dbType)
		{
			DEProject project = new DEProject(projectFilePath, sourceTypes, targetTypes, dbType);
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "EXE Version: {0}", VersionDetails.Version);
			return project;
		}

		/// <summary>
		/// Reads the source rows of InfoStores through a boundary owned by this method, maps each
		/// StoreType name to a licensed Type and returns the types in row order; an empty table
		/// gives an empty array. Errors are logged and rethrown, and the boundary is closed and
		/// disposed in every case.
		/// </summary>
		public static Type[] GetAllSourceStoreTypesFromFile(string filename, DbBoundaryUtils.BackEndDbType backEndDbType)
		{
			DbBoundary dbBoundary = null;
			Type[] storeTypes;
			try
			{
				dbBoundary = DbBoundaryUtils.GetDbBoundary(filename, InfoProjectHelper.GetDbPassword(), backEndDbType);
				List<Type> list = new List<Type>();
				using (IDbCommand command = dbBoundary.CreateDataCommand("SELECT * FROM InfoStores WHERE Location = @location"))
				{
					command.Parameters.Add(dbBoundary.CreateDataParameter("@location", "Source"));
                    using (IDataReader reader = command.ExecuteReader())
					{
                        using (DataTable dataTable = dbBoundary.ConvertReaderToDataTable(reader))
						{
                            reader.Close();
                            // Computed once per call, not once per row.
                            var licensedSourceStoreTypes = GetAllLicensedStoreTypes(InfoStoreLocation.Source);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                // Becomes true once a licensed match is found for this row; if it
                                // stays false, the whole read fails.
                                var blocked = false;
                                var storeTypeName = row["StoreType"].ToString();
                                foreach (var licensedStoreType in licensedSourceStoreTypes)
                                {
                                    // The exact name check is case-sensitive, while the two
                                    // related-licence checks below ignore case. The loop stops at
                                    // the first licensed entry that passes any of the three
                                    // checks.
                                    if (licensedStoreType.Name == storeTypeName)
                                    {
                                        list.Add(licensedStoreType);
                                        blocked = true;
                                        break;
                                    }
                                    // Example: a 'SPRemoteInfoStore' row with SPS2010InfoStore
                                    // licensed reaches that list entry, and
                                    // typeof(SPRemoteInfoStore) is added even though
                                    // SPRemoteInfoStore itself may be absent from the list.
                                    if (String.Compare(storeTypeName, "SPRemoteInfoStore", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                        String.Compare(licensedStoreType.Name, "SPS2010InfoStore", StringComparison.InvariantCultureIgnoreCase) == 0
                                       )
                                    {
                                        list.Add(typeof(SPRemoteInfoStore));
                                        blocked = true;
                                        break;
                                    }
                                    if (String.Compare(storeTypeName, "ConfluenceCloudXmlInfoStore", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                        String.Compare(licensedStoreType.Name, "ConfluenceXmlInfoStore", StringComparison.InvariantCultureIgnoreCase) == 0
                                       )
                                    {
                                        list.Add(typeof(ConfluenceCloudXmlInfoStore));
                                        blocked = true;
                                        break;
                                    }
                                }
                                // A single unlicensed row aborts the whole read.
                                if (!blocked)
                                {
                                    Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "StoreTypeName: {0} was blocked by license", storeTypeName);
                                    var friendlystoreTypeName = storeTypeName;
                                    if (StoreNameToDisplayName.ContainsKey(storeTypeName))
                                    {
                                        friendlystoreTypeName = StoreNameToDisplayName[storeTypeName];
                                    }
                                    // Example: an unlicensed 'SPS2007InfoStore' row produces a
                                    // message naming 'SPS 2007 (MOSS)', while
                                    // 'GoogleXmlInfoStore', which is absent from the map, is shown
                                    // as is.
                                    throw new TalnelioException("License restrictions do not allow to open a project\nwith '" + friendlystoreTypeName + "' as a source.");
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "StoreTypeName: {0} recognized as licensed source", storeTypeName);
                                }
                            }
						}
					}
				}
				// ToArray runs only after every row has passed, so a partial list is never
				// returned.
				storeTypes = list.ToArray();
			}
			catch (Exception ex)
			{
                Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Error: {0}", ex.Message);
				throw;
			}
			finally
			{
				// dbBoundary is null only when GetDbBoundary itself threw.
				if (dbBoundary != null)
				{
					dbBoundary.CloseConnection();
                    dbBoundary.Dispose();
				}
			}
            // Reached only on success, since the catch rethrows.
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Finished getting all source Store types for {0}", filename);
			return storeTypes;
		}

		/// <summary>
		/// Works like the source reader but for 'Target' rows. Its related-licence checks are
		/// SPS2013OnlineInfoStore via SPS2013InfoStore and SPRemoteInfoStore via SPS2010InfoStore;
		/// no Confluence check applies here.
		/// </summary>
		public static Type[] GetAllTargetStoreTypesFromFile(string filename, DbBoundaryUtils.BackEndDbType backEndDbType)
		{
			DbBoundary dbBoundary = null;
			Type[] storeTypes;
			try
			{
				dbBoundary = DbBoundaryUtils.GetDbBoundary(filename, InfoProjectHelper.GetDbPassword(), backEndDbType);
				List<Type> list = new List<Type>();
				using (IDbCommand command = dbBoundary.CreateDataCommand("SELECT * FROM InfoStores WHERE Location = @location"))
				{
					command.Parameters.Add(dbBoundary.CreateDataParameter("@location", "Target"));
                    using (IDataReader reader = command.ExecuteReader())
					{
                        using (DataTable dataTable = dbBoundary.ConvertReaderToDataTable(reader))
						{
                            reader.Close();
                            var licensedTargetStoreTypes = GetAllLicensedStoreTypes(InfoStoreLocation.Target);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var blocked = false;
                                var storeTypeName = row["StoreType"].ToString();
                                foreach (var licensedStoreType in licensedTargetStoreTypes)
                                {
                                    if (licensedStoreType.Name == storeTypeName)
                                    {
                                        list.Add(licensedStoreType);
                                        blocked = true;
                                        break;
                                    }
                                    // Example: a 'SPS2013OnlineInfoStore' row is accepted as soon
                                    // as the loop meets a licensed SPS2013InfoStore, even if the
                                    // online type itself is absent from the list.
                                    if (String.Compare(storeTypeName, "SPS2013OnlineInfoStore", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                        String.Compare(licensedStoreType.Name, "SPS2013InfoStore", StringComparison.InvariantCultureIgnoreCase) == 0
                                       )
                                    {
                                        list.Add(typeof(SPS2013OnlineInfoStore));
                                        blocked = true;
                                        break;
                                    }
                                    if (String.Compare(storeTypeName, "SPRemoteInfoStore", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                        String.Compare(licensedStoreType.Name, "SPS2010InfoStore", StringComparison.InvariantCultureIgnoreCase) == 0
                                       )
                                    {
                                        list.Add(typeof(SPRemoteInfoStore));
                                        blocked = true;
                                        break;
                                    }
                                }
                                if (!blocked)
                                {
                                    Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "StoreTypeName: {0} was blocked by license", storeTypeName);
                                    var friendlystoreTypeName = storeTypeName;
                                    if (StoreNameToDisplayName.ContainsKey(storeTypeName))
                                    {
                                        friendlystoreTypeName = StoreNameToDisplayName[storeTypeName];
                                    }
                                    throw new TalnelioException("License restrictions do not allow to open a project\nwith '" + friendlystoreTypeName + "' as a target.");
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "StoreTypeName: {0} recognized as licensed target", storeTypeName);
                                }
                            }
                            storeTypes = list.ToArray();

						}
					}
				}
			}
			catch (Exception ex)
			{
                Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Error: {0}", ex.Message);
				throw;
			}
			finally
			{
				if (dbBoundary != null)
				{
					dbBoundary.CloseConnection();
                    dbBoundary.Dispose();
				}
			}
            Log.WriteLine(LogLevel.Trace, Constants.LogCategory.Commands, "Finished getting all target Store types for {0}", filename);
			return storeTypes;
		}

		/// <summary>
		/// Maps a short label to one of the XML-based store types through a case-sensitive switch;
		/// an unknown label, a label in different case, or null returns null. The labels differ
		/// from both the type names and the StoreNameToDisplayName labels: for example, 'Notes'
		/// gives LotusNotesXmlInfoStore, and 'OracleWCI' has no space.
		/// </summary>
		public static Type GetInfoStoreType(string name)
		{
            switch (name)
            {
                case "HCP":
                    return typeof(HcpXmlInfoStore);
                case "HPE Content":
                    return typeof(HPEContentXmlInfoStore);
                case "Content Server":
                    return typeof(ContentServerXmlInfoStore);
                case "Documentum Cloud":
                    return typeof(DocumentumCloudXmlInfoStore);
                case "Notes":
                    return typeof(LotusNotesXmlInfoStore);
                case "Exchange":
                    return typeof(ExchangeXmlInfoStore);
                case "LiveLink":
                    return typeof(LiveLinkXmlInfoStore);
                case "Google":
                    return typeof(GoogleXmlInfoStore);
                case "ERoom":
                    return typeof(ERoomXmlInfoStore);
                case "Documentum":
                    return typeof(DocumentumXmlInfoStore);
                case "DM5":
                    return typeof(DM5XmlInfoStore);
                case "DocuShare":
                    return typeof(DocuShareXmlInfoStore);
                case "Confluence":
                    return typeof(ConfluenceXmlInfoStore);
                case "Confluence Cloud":
                    return typeof(ConfluenceCloudXmlInfoStore);
                case "AquaLogic":
                    return typeof(AquaLogicXmlInfoStore);
                case "OracleWCI":
                    return typeof(OracleWCIXmlInfoStore);
                default:
                    return null;
            }
		}
        #endregion
	}
}
