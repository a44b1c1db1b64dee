/*
 * Reads property sets and their properties from a database into the info store, and inserts a
 * single new property row. LoadPropertySetsFromBoundary walks the property-set rows and, for each
 * one, buffers that set's properties (and, when value mapping is enabled, their mappings) in a
 * DataSet. It then hands each row to LoadProperty, which builds or reuses the property and may
 * call LoadChoices and LoadValueMapping. Every query is built once and cached on the DbBoundary
 * under a key that includes the store title. Progress counters (_numDone/_numTotal), the id lookup
 * tables (_idToPropertySet, _idToProperty), the _valueMappingsDataSet cache and the _failedItemsER
 * report are shared across these calls. Import mode (importingFromFile) keeps existing sets,
 * renames clashing names, drops duplicates and leaves the id lookups untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.DataAccess
{
    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        /// <summary>
        /// Returns how many property sets were added. Failed sets are logged and skipped. A stop
        /// signal raised while properties are loading makes the method return 0, even if earlier
        /// sets were already added.
        /// </summary>
        private int LoadPropertySetsFromBoundary(DbBoundary dbBoundary, bool importingFromFile)
        {
            // With no property-set table configured there is nothing to read, so nothing is
            // cleared or loaded.
            if (_propertySetsTable == null)
                return 0;

            int loaded = 0;
            // The cache key includes the store title, so each info store gets its own cached
            // SELECT on a shared boundary.
            string commandKey = "SelectPropertySetCommand" + _infoStore.Title;
            IDbCommand command = dbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
            {
                string sql = string.Format("SELECT * FROM {0}", _propertySetsTable);
                command = dbBoundary.CreateDataCommand(sql);
                dbBoundary.AddCommandToCache(commandKey, command);
            }

            using (IDataReader reader = command.ExecuteReader())
            {
                // Ordinals are looked up once, before the first Read, and then reused for every
                // row.
                int nameOrdinal = reader.GetOrdinal(_propertySetNameColumn.ColumnName);
                int idOrdinal = reader.GetOrdinal(_propertySetIdColumn.ColumnName);
                int descriptionOrdinal = reader.GetOrdinal(_propertySetDescriptionColumn.ColumnName);
                int readonlyOrdinal = reader.GetOrdinal(_propertySetReadonlyColumn.ColumnName);
                int compositeOrdinal = reader.GetOrdinal(_propertySetCompositeColumn.ColumnName);
                int defaultOrdinal = reader.GetOrdinal(_propertySetDefaultColumn.ColumnName);
                int isHiddenOrdinal = reader.GetOrdinal(_propertySetIsHiddenColumn.ColumnName);
                int containerTypeOrdinal = reader.GetOrdinal(_propertySetTypeColumn.ColumnName);
                int extraDataOrdinal = reader.GetOrdinal(_propertySetExtraDataColumn.ColumnName);

                // The first Read decides whether the store is cleared: on a normal load an empty
                // table leaves the existing property sets in place, while on import they are never
                // cleared.
                bool dataFound = reader.Read();
                if (!importingFromFile)
                {
                    if(dataFound)
                        _infoStore.ClearPropertySets();
                }

                Command currentCommand = CommandManager.ThreadCommand;
                if (dataFound)
                {
                    do
                    {
                        // A stop request stops reading further rows but keeps the sets already
                        // loaded, so the count returned so far still stands.
                        if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && currentCommand.CurrentSubIndicator.StopSignaled)
                            break;
                        // Progress is _numDone over _numTotal, and both properties and sets
                        // advance the same counter. For example, with _numTotal 200 and _numDone
                        // 50 this reports 0.25. The double casts avoid integer division, which
                        // would report 0 until the end.
                        if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator)
                            currentCommand.CurrentSubIndicator.Update((double)_numDone++ / (double)_numTotal, currentCommand.CurrentSubIndicator.Status);

                        try
                        {
                            string name = string.Empty, description = string.Empty;
                            InfoItemPropertySetExtraData propertySetExtraData = null;
                            int psId = reader.GetInt32(idOrdinal);
                            bool readOnly = reader.GetBoolean(readonlyOrdinal);
                            bool composite = reader.GetBoolean(compositeOrdinal);
                            bool defaultPs = reader.GetBoolean(defaultOrdinal);
                            bool isHidden = reader.GetBoolean(isHiddenOrdinal);
                            string colTypeStr = reader.GetValue(containerTypeOrdinal).ToString();
                            // The container-type column may be null or blank. DBNull.ToString
                            // gives an empty string, which maps to 0, and any other text such as
                            // "3" is parsed to 3.
                            int colType = string.IsNullOrEmpty(colTypeStr) ? 0 : int.Parse(colTypeStr);
                            string propExtraDataXml = string.Empty;
                            // The extra-data column is optional, and a negative ordinal means it
                            // is skipped entirely.
                            if (extraDataOrdinal > -1)
                            {
                                try
                                {
                                    object propertyExtraData = reader.GetValue(extraDataOrdinal);
                                    if (propertyExtraData != DBNull.Value)
                                    {
                                        try
                                        {
                                            // Extra data is stored as bytes. It is first read as
                                            // UTF-8 XML, and if that throws, the same bytes are
                                            // tried with binary deserialization.
                                            propExtraDataXml = Encoding.UTF8.GetString((byte[])propertyExtraData);
                                            if (!string.IsNullOrEmpty(propExtraDataXml))
                                                propertySetExtraData = Utils.DeserializeFromXml<InfoItemPropertySetExtraData>(propExtraDataXml);
                                        }
                                        catch
                                        {
                                            Log.WriteLine(LogLevel.Warning, LogName, "Failed deserializing extradata of property set from Xml");
                                            propertySetExtraData = Utils.DeserializeBinary(propertyExtraData as byte[]) as InfoItemPropertySetExtraData;
                                        }
                                        // A non-empty NameProperty in the extra data overrides the
                                        // name and description columns.
                                        if (!string.IsNullOrEmpty(propertySetExtraData.NameProperty))
                                        {
                                            name = propertySetExtraData.NameProperty;
                                            description = propertySetExtraData.DescriptionProperty;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any failure while reading extra data is only logged, so the
                                    // set still loads using the column values.
                                    Log.WriteLine(LogLevel.Error, LogName, "failed to get DisplayNameProperty, Name, Description: {0}", name, e);
                                }
                            }

                            // The column values are the fallback whenever extra data is absent,
                            // unreadable or carries no NameProperty.
                            if (extraDataOrdinal == -1 || propertySetExtraData == null || string.IsNullOrEmpty(propertySetExtraData.NameProperty))
                            {
                                name = reader.GetString(nameOrdinal);
                                description = reader.GetString(descriptionOrdinal);
                            }

                            // On import, a name already in use is replaced by a fresh name from
                            // NewPropertySetName for the same container type.
                            if (importingFromFile)
                                if (_infoStore.PropertySets[name] != null)
                                    name = _infoStore.NewPropertySetName(colType);

                            InfoItemPropertySet propertySet = new InfoItemPropertySet(name, description, _infoStore, readOnly, composite, isHidden, colType);
                            propertySet.Id = psId;
                            // Imported sets never become the default set, whatever the stored flag
                            // says.
                            propertySet.Default = !importingFromFile && defaultPs;

                            using (DataSet dsProperties = new DataSet())
                            {
                                //storing everything into dsProperties, so we can read everything into it and close the reader.
                                LoadProperties(dsProperties, psId, dbBoundary);
                                // pToMapping stays null when value mapping is off. LoadProperty
                                // only follows the relation when _valueMappingSet is true.
                                DataRelation pToMapping = null;
                                if (_valueMappingSet)
                                    pToMapping = LoadValueMappings(dsProperties, psId, dbBoundary);

                                // The properties table in the DataSet is named after
                                // _propertiesTable, which is the name LoadProperties gives it.
                                foreach (DataRow row in dsProperties.Tables[_propertiesTable.TableName].Rows)
                                {
                                    if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && currentCommand.CurrentSubIndicator.StopSignaled)
                                        break;
                                    if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator)
                                        currentCommand.CurrentSubIndicator.Update((double)_numDone++ / (double)_numTotal, currentCommand.CurrentSubIndicator.Status);
                                    try
                                    {
                                        // A failing property is recorded in the execution report
                                        // and skipped, and the set still loads with the properties
                                        // that succeeded.
                                        LoadProperty(row, propertySet, pToMapping, dbBoundary, importingFromFile);
                                    }
                                    catch (Exception e)
                                    {
                                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading property for property set '{0}'", propertySet.Name);
                                        Log.WriteLine(LogLevel.Error, LogName, "LoadPropertySetsFromBoundary: Failed loading property for Property Set {0}", propertySet, e);
                                    }
                                }

                                // This is reached after the property loop breaks on a stop signal,
                                // and it abandons the whole load with a result of 0.
                                if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && currentCommand.CurrentSubIndicator.StopSignaled)
                                    return 0;

                                loaded++;
                                // On import, a set that is hidden, or that compares equal to a
                                // different instance already in the store, is removed again and
                                // not counted. The test runs inside the loop over a snapshot copy,
                                // because RemovePropertySet changes the store's collection.
                                if (importingFromFile)
                                {
                                    foreach (var ps in new List<InfoItemPropertySet>(_infoStore.PropertySets))
                                    {
                                        if (propertySet.IsHidden || (propertySet.Equals(ps) && propertySet != ps))
                                        {
                                            _infoStore.RemovePropertySet(propertySet);
                                            loaded--;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Dictionary.Add throws on a repeated set id. The outer catch
                                    // logs that as a failed set after it has already been counted.
                                    _idToPropertySet.Add(psId, propertySet);
                                }
                            }
                            // The display-name property is resolved only after all properties are
                            // loaded, because SetDisplayNameProperty looks it up by name in the
                            // set. If the lookup throws, the set is reported as failed but stays
                            // loaded.
                            if (propertySetExtraData != null)
                            {
                                propertySet.IsTemplate = propertySetExtraData.IsTemplate;
                                string displayNamePropertyName = propertySetExtraData.DisplayNameProperty;
                                SetDisplayNameProperty(propertySet, displayNamePropertyName);
                            }
                        }
                        catch (Exception e)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading property set");
                            Log.WriteLine(LogLevel.Error, LogName, "LoadPropertySetsFromBoundary: Failed loading property set", e);
                        }
                        // Stops the loop if the reader was closed during processing, rather than
                        // calling Read on a closed reader.
                        if (reader.IsClosed)
                            break;
                    } while (reader.Read());
                }
            }

            // The whole-table mapping cache filled by LoadValueMapping(object, int) is dropped
            // after a load, so the next lookup re-reads the mapping table.
            if (_valueMappingsDataSet != null)
            {
                _valueMappingsDataSet.Dispose();
                _valueMappingsDataSet = null;
            }
            return loaded;
        }

        /// <summary>
        /// Uses the handler's own DbBoundary, passes no mapping relation and runs in non-import
        /// mode, so the property is registered in _idToProperty.
        /// </summary>
        protected InfoItemProperty LoadProperty(DataRow propertyRow, InfoItemPropertySet ps)
        {
            return LoadProperty(propertyRow, ps, null, DbBoundary, false);
        }

        /// <summary>
        /// Builds one property from a buffered property row, or reuses a built-in one, and adds it
        /// to the set. It assigns the stored id and, outside import, records the property by id.
        /// Parse errors throw to the caller, which logs them per property.
        /// </summary>
        private InfoItemProperty LoadProperty(DataRow propertyRow, InfoItemPropertySet propertySet, DataRelation propertyToMappingRelation, DbBoundary dbBoundary, bool importingFromFile)
        {
            // The id cell is read through its string form, so any numeric column type the provider
            // returns parses the same way.
            int id = int.Parse(propertyRow[_propertyIdColumn.ColumnName].ToString());
            string name = propertyRow[_propertyNameColumn.ColumnName].ToString();
            string displayName = propertyRow[_propertyDisplayNameColumn.ColumnName].ToString();
            string description = propertyRow[_propertyDescriptionColumn.ColumnName].ToString();
            string propertyTypeString = propertyRow[_propertyTypeColumn.ColumnName].ToString();
            // The type is stored as the enum member's name, the same text SaveProperty writes with
            // ToString. An unknown name throws.
            PropertyType propertyType = (PropertyType)Enum.Parse(typeof(PropertyType), propertyTypeString);
            bool readOnly = (bool)Utils.Convert(propertyRow[_propertyReadOnlyColumn.ColumnName], typeof(bool));
            bool builtIn = (bool)Utils.Convert(propertyRow[_propertyBuiltInColumn.ColumnName], typeof(bool));
            bool hidden = (bool)Utils.Convert(propertyRow[_propertyHiddenColumn.ColumnName], typeof(bool));
            object defaultValue = propertyRow[_propertyDefaultValueColumn.ColumnName];
            bool canAddListValues = (bool)Utils.Convert(propertyRow[_propertyCanAddListValuesColumn.ColumnName], typeof(bool));
            bool canBeEmpty = (bool)Utils.Convert(propertyRow[_propertyCanBeEmptyColumn.ColumnName], typeof(bool));
            // These four flags stay false unless the extra data supplies them, or the fallback
            // below derives them from ReadOnly.
            bool canBeDeleted = false;
            bool canBeModified = false;
            bool canChangeValue = false;
            bool allowMultipleValues = false;
            Dictionary<string, string> extraDataValues = new Dictionary<string, string>();
            List<string> choices = null;

            string propertyParentId = null;
            string propertyGroup = null;

            if (_propertyExtraDataColumn != null && propertyRow[_propertyExtraDataColumn.ColumnName] != DBNull.Value)
            {
                InfoItemPropertyExtraData propertyExtraData;
                try
                {
                    try
                    {
                        propertyExtraData = Utils.DeserializeFromXml<InfoItemPropertyExtraData>(Encoding.UTF8.GetString((byte[])propertyRow[_propertyExtraDataColumn.ColumnName]));
                    }
                    catch
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Failed deserializing extradata of property from Xml");
                        propertyExtraData = Utils.DeserializeBinary(propertyRow[_propertyExtraDataColumn.ColumnName] as byte[]) as InfoItemPropertyExtraData;
                    }

                    canBeDeleted = propertyExtraData.CanBeDeleted;
                    canBeModified = propertyExtraData.CanBeModified;
                    canChangeValue = propertyExtraData.CanChangeValue;
                    allowMultipleValues = propertyExtraData.AllowMultipleValues;
                    extraDataValues = propertyExtraData.ExtraDataCloned;
                    // Stored choices are used only when ChoicesSaved is set. Otherwise choices
                    // stays null, which makes choice-like types query the choice table below.
                    choices = propertyExtraData.ChoicesSaved ? propertyExtraData.Choices : null;
                    propertyParentId = propertyExtraData.ParentID;
                    propertyGroup = propertyExtraData.Group;
                }
                catch (Exception e)
                {
                    // if can't read property extra data, the flags are restored from ReadOnly
                    bool notReadonly = !readOnly;
                    canChangeValue = notReadonly;
                    canBeModified = notReadonly;
                    canBeDeleted = notReadonly;
                    try
                    {
                        // Fallback for extra data neither deserializer accepts: every attribute on
                        // the root propertyExtraData element becomes a key/value pair. For
                        // example, an element with Foo="1" yields Foo → "1", which is applied
                        // through SetExtraData below.
                        var peracs = propertyRow[_propertyExtraDataColumn.ColumnName];
                        string extraDataXml = Encoding.UTF8.GetString((byte[])peracs);
                        var xd = new XmlDocument();
                        xd.LoadXml(extraDataXml);
                        var xnList = xd.SelectNodes("propertyExtraData");
                        if (xnList != null && xnList.Count > 0)
                        {
                            foreach (XmlAttribute attri in xnList[0].Attributes)
                            {
                                extraDataValues.Add(attri.Name, attri.Value);
                            }
                        }
                    }
                    catch
                    {
                        Log.WriteLine(LogName, "Failed to get backward-compatible ExtraData: {0}", propertySet.Name, e);
                    }
                    Log.WriteLine(LogName, "Failed to get ExtraData: {0}", propertySet.Name, e);
                }
            }

            InfoItemProperty p;
            // The name, URL, version and open-command URL properties are taken from the set as
            // they are rather than created. They get no choices, extra data or value mappings
            // here, but they still receive the stored id below.
            if (propertySet != null && (name == InfoItemProperty.NamePropertyName ||
                                    name == InfoItemProperty.UrlPropertyName ||
                                    name == InfoItemProperty.VersionPropertyName ||
                                    name == InfoItemProperty.UrlForOpenCommandPropertyName))
            {
                p = propertySet[name];
            }
            else
            {
                bool loadChoices = false;
                // Choices are read from the database only for choice-like types whose extra data
                // did not carry them. The loadChoices flag tells CreateProperty that the list came
                // from the table.
                if (choices == null && (propertyType == PropertyType.Choice || propertyType == PropertyType.MultipleChoice || propertyType == PropertyType.Lookup || propertyType == PropertyType.LookUpMulti || propertyType == PropertyType.ModStat || propertyType == PropertyType.OutcomeChoice))
                {
                    loadChoices = true;
                    choices = LoadChoices(id, dbBoundary);
                }

                p = _infoStore.CreateProperty(name, displayName, description, propertyType, canBeDeleted, canBeModified, canChangeValue, loadChoices, choices, canAddListValues, canBeEmpty, builtIn, hidden, defaultValue);
                p.AllowMultipleValues = allowMultipleValues;

                // The parent id and group come from the extra data and stay null when it was
                // absent or unreadable.
                SetPropertyParentId(p, propertyParentId);
                SetPropertyGroup(p, propertyGroup);

                foreach (KeyValuePair<string, string> keyValuePair in extraDataValues)
                {
                    try
                    {
                        // Each extra-data entry is applied on its own, so one rejected key does
                        // not stop the rest.
                        p.SetExtraData(keyValuePair.Key, keyValuePair.Value);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "failed to set extraData of property {0}", p.Name, e);
                    }
                }
                if (propertySet != null)
                {
                    // A second property with a name already in the set is logged and not added. It
                    // still gets an id and, outside import, an _idToProperty entry.
                    if (propertySet[p.Name] != null)
                    {
                        try
                        {
                            // If building the detailed message throws, the catch logs a shorter
                            // message without the ids.
                            Log.WriteLine(LogLevel.Error, LogName, "Attempt to add same property {0} twice to property set ID {1} Name {2}. First property ID: {3}, second property ID: {4}",
                                                            p.Name, propertySet.Id, propertySet.Name, p, id);
                        }
                        catch
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Attempt to add same property {0} twice to property set ID {1} Name {2}.",
                                                            p.Name, propertySet.Id, propertySet.Name);
                        }
                    }
                    else
                    {
                        propertySet.Add(p);

                        if (_valueMappingSet)
                        {
                            // Child rows come from the relation built in LoadValueMappings,
                            // linking this property's id to mapping rows with the same
                            // property-type id.
                            DataRow[] mappingRows = propertyRow.GetChildRows(propertyToMappingRelation);
                            if (mappingRows.Length > 0)
                                LoadValueMapping(p, id, mappingRows);
                        }
                    }
                }

                // UserMulti properties are always multi-valued, overriding whatever the extra data
                // said.
                if (p.PropertyType == PropertyType.UserMulti)
                    p.AllowMultipleValues = true;
            }

            p.Id = id;
            // On import the id is set but not registered, so imported properties never collide
            // with ids already loaded. Outside import, a repeated id makes Dictionary.Add throw.
            if (!importingFromFile)
                _idToProperty.Add(id, p);

            return p;
        }

        /// <summary>
        /// A null, empty or whitespace name leaves the current display-name property unchanged.
        /// </summary>
        private static void SetDisplayNameProperty(InfoItemPropertySet propertySet, string propertyName)
        {
            if (propertyName != null && propertyName.Trim().Length > 0)
            {
                InfoItemProperty displayNameProperty = propertySet[propertyName];
                // A name that is not in the set throws. During loading, the caller's catch reports
                // the whole set as failed.
                if (displayNameProperty == null)
                    throw new NullReferenceException("displayNameProperty");
                propertySet.DisplayNameProperty = displayNameProperty;
            }
        }

        /// <summary>
        /// Returns the choice strings stored for one property, in reader order, or null when none
        /// exist. For example, property 42 with three choice rows yields a list of three strings.
        /// </summary>
        private List<string> LoadChoices(int propertyId, DbBoundary dbBoundary)
        {
            List<string> choices = null;
            string commandKey = "SelectChoiceCommand" + _infoStore.Title;
            IDbCommand command = dbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
            {
                string sql = string.Format("SELECT {1} FROM {0} WHERE {2} = @propertyId", _propertyChoiceTable, _propertyChoiceValueColumn, _propertyChoicePropertyIdColumn);
                command = dbBoundary.CreateDataCommand(sql);
                // The parameter is created once with the cached command. Each call only sets its
                // value, so the SQL text and parameter list stay fixed.
                command.Parameters.Add(dbBoundary.CreateDataParameter(_propertyChoicePropertyIdColumn, "@propertyId"));
                dbBoundary.AddCommandToCache(commandKey, command);
            }

            DbBoundary.SetDataParameterValue(command, "@propertyId", propertyId);
            using (IDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    choices = new List<string>();
                    int choiceOrdinal = reader.GetOrdinal(_propertyChoiceValueColumn.ColumnName);
                    do
                    {
                        choices.Add(reader.GetString(choiceOrdinal));
                    } while (reader.Read());
                }
                reader.Close();
            }
            return choices;
        }

        /// <summary>
        /// Loads the mapping rows for every property of one set into the same DataSet as the
        /// properties. It links them with a relation from the property id to the mapping's
        /// property-type id, so LoadProperty can fetch each property's mappings with GetChildRows.
        /// </summary>
        private DataRelation LoadValueMappings(DataSet dsProperties, int propertySetId, DbBoundary dbBoundary)
        {
            string commandKey = "SelectValueMappingsCommand" + _infoStore.Title;
            IDbCommand command = dbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
            {
                // The subquery limits mappings to properties whose set id equals @id, so a single
                // round trip serves the whole set.
                string sql = string.Format("SELECT {1}, {2}, {3} FROM {0} WHERE {1} IN (SELECT {4}.{5} FROM {4} WHERE {4}.{6} = @id)", _valueMappingTable, _valueMappingPropertyTypeIdColumn, _valueMappingSourceValueColumn, _valueMappingTargetValueColumn, _propertiesTable, _propertyIdColumn, _propertyPropertySetIdColumn);
                command = dbBoundary.CreateDataCommand(sql);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn, "@id"));
                dbBoundary.AddCommandToCache(commandKey, command);
            }

            DbBoundary.SetDataParameterValue(command, "@id", propertySetId);

            using (IDataReader reader = command.ExecuteReader())
            {
                // The table is named after _valueMappingTable because the relation below looks it
                // up by that name.
                DataTable dataTable = dbBoundary.ConvertReaderToDataTable(reader, _valueMappingTable.TableName);
                dbBoundary.AddDataTableToDataSet(dataTable, dsProperties);
                reader.Close();
            }
            // The relation is named after the mapping table. A fresh DataSet is used for each
            // property set, so the name is added only once per DataSet.
            var pToMapping = new DataRelation(_valueMappingTable.TableName, dsProperties.Tables[_propertiesTable.TableName].Columns[_propertyIdColumn.ColumnName],
                                              dsProperties.Tables[_valueMappingTable.TableName].Columns[_valueMappingPropertyTypeIdColumn.ColumnName]);
            dsProperties.Tables[_propertiesTable.TableName].ChildRelations.Add(pToMapping);
            return pToMapping;
        }

        /// <summary>
        /// Copies every column of the set's property rows into a table named after
        /// _propertiesTable. The rows are then read from memory once this reader is disposed.
        /// </summary>
        private void LoadProperties(DataSet dsProperties, int propertySetId, DbBoundary dbBoundary)
        {
            string commandKey = "SelectPropertyCommand" + _infoStore.Title;
            IDbCommand command = dbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
            {
                string sql = string.Format("SELECT * FROM {0} WHERE {1} = @id", _propertiesTable, _propertyPropertySetIdColumn);
                command = dbBoundary.CreateDataCommand(sql);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn, "@id"));
                dbBoundary.AddCommandToCache(commandKey, command);
            }
            DbBoundary.SetDataParameterValue(command, "@id", propertySetId);
            using (IDataReader reader = command.ExecuteReader())
            {
                DataTable dataTable = dbBoundary.ConvertReaderToDataTable(reader, _propertiesTable.TableName);
                dbBoundary.AddDataTableToDataSet(dataTable, dsProperties);
            }
        }

        /// <summary>
        /// Looks up mappings for a single property by id from a cached copy of the whole mapping
        /// table. The table is read on first use and kept in _valueMappingsDataSet until
        /// LoadPropertySetsFromBoundary disposes it.
        /// </summary>
        protected virtual void LoadValueMapping(object property, int id)
        {
            if (!_valueMappingSet)
                return;

            if (_valueMappingsDataSet == null)
            {
                string commandKey = "SelectValueMappingCommand" + _infoStore.Title;
                IDbCommand command = DbBoundary.TryGetDataCommand(commandKey);

                if (command == null)
                {
                    string sql = string.Format("SELECT {1}, {2}, {3} FROM {0}", _valueMappingTable, _valueMappingPropertyTypeIdColumn, _valueMappingSourceValueColumn, _valueMappingTargetValueColumn);
                    command = DbBoundary.CreateDataCommand(sql);
                    DbBoundary.AddCommandToCache(commandKey, command);
                }
                using (IDataReader reader = command.ExecuteReader())
                {
                    // No table name is given here, so the lookup below takes the DataSet's first
                    // table.
                    DataTable dataTable = DbBoundary.ConvertReaderToDataTable(reader);
                    _valueMappingsDataSet = new DataSet();
                    DbBoundary.AddDataTableToDataSet(dataTable, _valueMappingsDataSet);
                    reader.Close();
                }
            }
            try
            {
                // The filter is a DataTable.Select expression comparing the property-type id
                // column to the integer id. For example, id 7 gives "<column> = 7".
                DataRow[] mappingRows = _valueMappingsDataSet.Tables[0].Select(_valueMappingPropertyTypeIdColumn.ColumnName + " = " + id);
                if (mappingRows.Length == 0)
                    return;

                LoadValueMapping(property, id, mappingRows);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error,"Failed loading value mapping");
                Log.WriteLine(LogLevel.Error, LogName, "LoadValueMapping: Failed loading value mapping", e);
            }
        }

        /// <summary>
        /// Fills the property's PropertyValueMapping from the given rows. Each row's source value
        /// picks the slot and its target value is stored there. A stop signal returns early,
        /// leaving the rows already applied in place.
        /// </summary>
        protected virtual void LoadValueMapping(object property, int id, IEnumerable<DataRow> mappingRows)
        {
            if (!_valueMappingSet)
                return;

            PropertyValueMapping vm = _infoStore.GetPropertyValueMapping(property);
            Command currentCommand = CommandManager.ThreadCommand;
            foreach (DataRow dr in mappingRows)
            {
                if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && currentCommand.CurrentSubIndicator.StopSignaled)
                    return;

                try
                {
                    // The columns are read by the literal names TargetValue and SourceValue, not
                    // through the configured mapping column fields.
                    object value = dr["TargetValue"];
                    object source = dr["SourceValue"];
                    object val;
                    // A null or DBNull target is stored as the first marker string, and each
                    // marker string is kept as given. Any other target is stored as its string
                    // form.
                    if (value == null || value == DBNull.Value || value.ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57A}")
                        val = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";
                    else if (value.ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57B}")
                        val = "{D3A98B62-323C-4130-AA18-2CA791C9E57B}";
                    else
                        val = value.ToString();

                    // A null or DBNull source, or the matching marker, sets DefaultValue. The
                    // other marker sets EmptyValue, and any other source text becomes a keyed
                    // entry.
                    if (source == null || source == DBNull.Value || source.ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57D}")
                        vm.DefaultValue = val;
                    else if (source.ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57C}")
                        vm.EmptyValue = val;
                    else
                        vm[source.ToString()] = val;
                }
                catch (Exception e)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading value mapping");
                    Log.WriteLine(LogLevel.Error, LogName, "LoadValueMapping: Failed loading value mapping", e);
                }
            }
        }

        /// <summary>
        /// Inserts the property row for a property that is the set's own entry under its name, then
        /// records its new id. If the set holds a different instance under the same name, that
        /// instance's id is copied and nothing is written.
        /// </summary>
        protected virtual void SaveProperty(InfoItemProperty property)
        {
            if (property.InfoItemPropertySet[property.Name] != property) //It exists here
            {
                property.Id = property.InfoItemPropertySet[property.Name].Id;
                return;
            }

            int psId = property.InfoItemPropertySet.Id;

            string defaultValueText;
            // A null default or an empty array is stored as null, and a non-empty array is stored
            // as its first element. For example, {"a", "b"} is stored as "a".
            if (property.DefaultValue == null || (property.DefaultValue is Array && ((Array)property.DefaultValue).Length == 0))
                defaultValueText = null;
            else if (property.DefaultValue is Array)
                defaultValueText = ((Array)property.DefaultValue).GetValue(0).ToString();
            else if (property.DefaultValue is DateTime)
                defaultValueText = ((DateTime)property.DefaultValue).ToString("u").TrimEnd(StringSplits.ZuluTime);
            else
                defaultValueText = property.DefaultValue.ToString();

            // The positions in propValues must match the parameter assignments below. Index 10
            // exists only when the extra-data column is configured.
            ArrayList propValues = new ArrayList();
            propValues.AddRange(new object[]{property.Name, property.DisplayName, property.Description, property.PropertyType.ToString(),
                                             psId, property.BuiltInProperty, property.IsHidden, defaultValueText, property.CanAddValues, property.CanBeEmpty});

            if (_propertyExtraDataColumn != null)
                propValues.Add(Encoding.UTF8.GetBytes(Utils.SerializeToXml(CreatePropertyExtraData(property))));

            // Two cached inserts are kept, one with and one without the extra-data column, because
            // the column list depends on whether that column is configured.
            string commandKey = "InsertPropertyWithExtaDataCommand" + _infoStore.Title;
            string commandKeyNoEd = "InsertPropertyCommand" + _infoStore.Title;
            IDbCommand command;
            string cmdText;
            if (_propertyExtraDataColumn != null)
            {
                command = DbBoundary.TryGetDataCommand(commandKey);

                if (command == null)
                {
                    cmdText = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})" +
                                " VALUES (@name, @displayName, @description, @type, @propertySetID, @builtIn, @hidden, @defaultValue, @canAddValues, @canBeEmpty, @extraData)",
                                _propertiesTable, _propertyNameColumn, _propertyDisplayNameColumn, _propertyDescriptionColumn, _propertyTypeColumn, _propertyPropertySetIdColumn, _propertyBuiltInColumn, _propertyHiddenColumn, _propertyDefaultValueColumn, _propertyCanAddListValuesColumn, _propertyCanBeEmptyColumn, _propertyExtraDataColumn);

                    command = DbBoundary.CreateDataCommand(cmdText);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyNameColumn, "@name"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDisplayNameColumn, "@displayName"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDescriptionColumn, "@description"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyTypeColumn, "@type"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn, "@propertySetID"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyBuiltInColumn, "@builtIn"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyHiddenColumn, "@hidden"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDefaultValueColumn, "@defaultValue"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanAddListValuesColumn, "@canAddValues"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanBeEmptyColumn, "@canBeEmpty"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyExtraDataColumn, "@extraData"));
                    DbBoundary.AddCommandToCache(commandKey, command);
                }
            }
            else
            {
                command = DbBoundary.TryGetDataCommand(commandKeyNoEd);

                if (command == null)
                {
                    cmdText = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})" +
                        " VALUES (@name, @displayName, @description, @type, @propertySetID, @builtIn, @hidden, @defaultValue, @canAddValues, @canBeEmpty)",
                        _propertiesTable, _propertyNameColumn, _propertyDisplayNameColumn, _propertyDescriptionColumn, _propertyTypeColumn, _propertyPropertySetIdColumn, _propertyBuiltInColumn, _propertyHiddenColumn, _propertyDefaultValueColumn, _propertyCanAddListValuesColumn, _propertyCanBeEmptyColumn);

                    command = DbBoundary.CreateDataCommand(cmdText);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyNameColumn, "@name"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDisplayNameColumn, "@displayName"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDescriptionColumn, "@description"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyTypeColumn, "@type"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn, "@propertySetID"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyBuiltInColumn, "@builtIn"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyHiddenColumn, "@hidden"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDefaultValueColumn, "@defaultValue"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanAddListValuesColumn, "@canAddValues"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanBeEmptyColumn, "@canBeEmpty"));
                    DbBoundary.AddCommandToCache(commandKeyNoEd, command);
                }
            }

            DbBoundary.SetDataParameterValue(command, "@name", propValues[0]);
            DbBoundary.SetDataParameterValue(command, "@displayName", propValues[1]);
            DbBoundary.SetDataParameterValue(command, "@description", propValues[2]);
            DbBoundary.SetDataParameterValue(command, "@type", propValues[3]);
            DbBoundary.SetDataParameterValue(command, "@propertySetID", propValues[4]);
            DbBoundary.SetDataParameterValue(command, "@builtIn", propValues[5]);
            DbBoundary.SetDataParameterValue(command, "@hidden", propValues[6]);
            DbBoundary.SetDataParameterValue(command, "@defaultValue", propValues[7]);
            DbBoundary.SetDataParameterValue(command, "@canAddValues", propValues[8]);
            DbBoundary.SetDataParameterValue(command, "@canBeEmpty", propValues[9]);
            // Only the extra-data insert declares @extraData, so this check keeps propValues[10]
            // from being read when it does not exist.
            if (command.Parameters.Contains("@extraData"))
                DbBoundary.SetDataParameterValue(command, "@extraData", propValues[10]);

            command.ExecuteNonQuery();
            // The identity produced by the insert just executed becomes the property's id.
            int propertyId = DbBoundary.SelectIdentity();

            property.Id = propertyId;

            if (_idToProperty.ContainsKey(propertyId) && _idToProperty.ContainsKey(propertyId))
                Log.WriteLine(LogLevel.Error, LogName, "SaveProperty: A property already exists for this ID: {0}", GetObjectLogString(property));
            // The indexer overwrites any entry already stored under this id, after the log line
            // above has noted it.
            _idToProperty[propertyId] = property;

            // Mappings are saved after the id is set, since they are keyed by the new property id.
            if (_valueMappingSet)
                SavePropertyValueMapping(property, false);
        }
    }
}
