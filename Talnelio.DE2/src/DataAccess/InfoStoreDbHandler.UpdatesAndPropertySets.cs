/*
 * Flushes pending changes of an info store to the database and loads item property values back
 * from it. Each Update method swaps its pending-change collection for a fresh empty one, then
 * walks the captured snapshot. For each entry it calls the save, modify or remove method for that
 * kind, moves the shared progress position forward, and records a failure in _failedItemsER
 * instead of stopping. When the id map for properties or property sets is empty, every property or
 * set in the store is queued as an Add. SavePropertySet builds and caches a parameterized INSERT,
 * then registers the new identity. Loading parses an XML blob of property values, converts each
 * one to its property's type and applies it through SetFilePropertyValue.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml.XPath;
using System.Xml;
using System.IO;


namespace Talnelio.DE2.DataAccess
{
    using Talnelio.Common;
    using Talnelio.Common.Db;
    using Talnelio.Common.Commands;
    using Talnelio.Common.ExecutionReport;
    using Talnelio.Common.Security;
    using Talnelio.Common.Db.SqlOM;
    using Talnelio.DE2.BusinessLogic;

    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        #region Update methods that go to the database

        /// <summary>
        /// Writes pending security-entity changes. The field is swapped for a new dictionary before
        /// the loop, so changes recorded while this runs wait for the next flush. An entity that
        /// fails is reported but not put back for a retry. Unlike the item update, this swap takes
        /// no lock.
        /// </summary>
        void UpdateEntities(bool updateStatusBar)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = string.Concat("Updating security entities for ", _infoStore.Title);
            Dictionary<SecurityEntity, ModificationType> modifiedEntities = _modifiedEntities;
            _modifiedEntities = new Dictionary<SecurityEntity, ModificationType>();
            foreach (var modifiedEntity in modifiedEntities)
            {
                SecurityEntity entity = modifiedEntity.Key;
                ModificationType modificationType = modifiedEntity.Value;
                // The sub-indicator receives the shared position scaled by _psiRange before
                // position advances, so the first entity reports the starting position.
                if (currentCommand != null && updateStatusBar && currentCommand.RequiresProgressStatusIndicator)
                {
                    currentCommand.CurrentSubIndicator.Update(_psiRange * position, string.Concat("Updating security entities for ", _infoStore.Title));
                }
                if (updateStatusBar)
                {
                    // position and step are shared with the other Update methods, so running them
                    // one after another moves a single progress value forward across entities,
                    // items, properties and sets.
                    position = position + step;
                }
                try
                {
                    if (modificationType == ModificationType.Add)
                    {
                        SaveSecurityEntity(entity);
                    }
                    else if (modificationType == ModificationType.Modify)
                    {
                        ModifySecurityEntity(entity);
                    }
                    else if (modificationType == ModificationType.Remove)
                    {
                        RemoveSecurityEntity(entity);
                    }
                }
                catch
                {
                    // Any failure becomes a report entry naming the change kind in lower case, for
                    // example "failed updating add security entity", so one bad entity does not
                    // stop the others.
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} security entity '{1}' ({2})",
                    new object[] { modificationType.ToString().ToLower(), entity.DisplayName, entity.Name });
                    Log.WriteLine(LogLevel.Error, LogName, "UpdateEntities: Failed updating {0} entity {1} to DB", modificationType, entity);
                }
            }
        }

        /// <summary>
        /// Writes pending item changes in the order they were recorded, taking the sequence from
        /// the ordered list and the kind of change from the dictionary.
        /// </summary>
        void UpdateItemsConcrete(bool updateStatusBar)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = string.Concat("Updating items for ", _infoStore.Title);
            Int32 updateCount = 0;
            List<InfoItem> modifiedItemsOrdered;
            Dictionary<InfoItem, ModificationType> modifiedItems;
            // Both collections are captured and replaced inside one lock, so the snapshot holds a
            // list and dictionary that belong together.
            lock (_modifiedItems)
            {
                modifiedItemsOrdered = _modifiedItemsOrdered;
                modifiedItems = _modifiedItems;
                _modifiedItemsOrdered = new List<InfoItem>();
                _modifiedItems = new Dictionary<InfoItem, ModificationType>();
            }
            for (int i = 0; i < modifiedItemsOrdered.Count; i++)
            {
                InfoItem item = modifiedItemsOrdered[i];
                // Null entries in the ordered list are skipped and do not advance progress.
                if (item != null)
                {
                    // The post-increment makes the test see 0, 1, 2 and so on, so the indicator
                    // updates on the 1st, 11th and 21st item. Because of short-circuit evaluation
                    // the counter only advances while a command that needs a progress indicator
                    // exists.
                    if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && updateCount++ % 10 == 0)
                    {
                        if (updateStatusBar)
                        {
                            currentCommand.CurrentSubIndicator.Update(_psiRange * position, "Updating items for " + _infoStore.Title);
                        }
                    }
                    if (updateStatusBar)
                    {
                        position = position + step;
                    }
                    // This lookup sits outside the try, so every non-null ordered item needs an
                    // entry in the dictionary. A missing one throws KeyNotFoundException out of
                    // the loop, and the rest of the snapshot is not written.
                    ModificationType modificationType = modifiedItems[item];
                    try
                    {
                        if (modificationType == ModificationType.Add)
                        {
                            SaveItem(item);
                        }
                        else if (modificationType == ModificationType.Modify)
                        {
                            ModifyItem(item);
                        }
                        else if (modificationType == ModificationType.Remove)
                        {
                            RemoveItem(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The report names the item's runtime type, name and Url. The exception
                        // itself goes only to the log.
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} {1}: '{2}' ({3})",
                            new object[] { modificationType.ToString().ToLower(), item.GetType().Name, item.Name, item.Url });
                        Log.WriteLine(LogLevel.Error, LogName, "UpdateItemsConcrete: Failed saving {0} item {1} to DB", modificationType, item, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the value mapping of each mapped property. Unlike the other Update methods it sets
        /// no status text and moves no progress here; updateStatusBar is passed on to
        /// SavePropertyValueMapping.
        /// </summary>
        void UpdateValueMappings(bool updateStatusBar)
        {
            InfoItemProperty[] mappedProps;

            Log.WriteLine(LogLevel.Debug, LogName, "Start saving value mapping");

            // OfType keeps only InfoItemProperty elements, and ToArray fixes the set iterated, so
            // the loop does not run over the store's live collection.
            mappedProps = CloneCollection(_infoStore.GetMappedProperties()).OfType<InfoItemProperty>().ToArray();

            foreach (var mappedProp in mappedProps)
            {
                try
                {
                    SavePropertyValueMapping(mappedProp, updateStatusBar);
                }
                catch (Exception ex)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving value mapping for property '{0}' ({1}) in property set '{2}'",
                        new object[] { mappedProp.DisplayName, mappedProp.Name, mappedProp.InfoItemPropertySet.Name });
                    Log.WriteLine(LogLevel.Error, LogName, "UpdateValueMappings: Failed saving value mapping for property '{0}' ({1}) in property set '{2}' to DB",
                        mappedProp.DisplayName, mappedProp.Name, mappedProp.InfoItemPropertySet.Name, ex);
                }
            }
        }

        /// <summary>
        /// Writes pending property changes. When _idToProperty is empty, the pending dictionary is
        /// ignored and every property of every set is queued as Add. For example, two sets with
        /// three properties each give six inserts.
        /// </summary>
        void UpdateProperties(bool updateStatusBar)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = string.Concat("Updating properties for ", _infoStore.Title);
            IDictionary<InfoItemProperty, ModificationType> modifiedProperties;
            if (_idToProperty.Count > 0)
            {
                modifiedProperties = _modifiedProperties;
            }
            else
            {
                Dictionary<InfoItemProperty, ModificationType> properties = new Dictionary<InfoItemProperty, ModificationType>();
                // Copying PropertySets into a new List lets the loop run over a fixed copy of the
                // store's sets.
                foreach (var infoItemPropertySet in new List<InfoItemPropertySet>(_infoStore.PropertySets))
                {
                    foreach (InfoItemProperty infoItemProperty in CloneCollection(infoItemPropertySet.Properties))
                    {
                        // Dictionary.Add throws if the same property instance is met twice. This
                        // happens outside the try, so it aborts the whole update.
                        properties.Add(infoItemProperty, ModificationType.Add);
                    }
                }
                modifiedProperties = properties;
            }
            // The reset happens in both branches, so in the add-everything branch any previously
            // pending property changes are discarded.
            _modifiedProperties = new Dictionary<InfoItemProperty, ModificationType>();
            foreach (var infoItemModification in modifiedProperties)
            {
                InfoItemProperty itemProperty = infoItemModification.Key;
                ModificationType modificationType = infoItemModification.Value;
                if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && updateStatusBar)
                {
                    currentCommand.CurrentSubIndicator.Update(_psiRange * position, string.Concat("Updating properties for ", _infoStore.Title));
                }
                if (updateStatusBar)
                {
                    position = position + step;
                }
                try
                {
                    if (modificationType == ModificationType.Add)
                    {
                        SaveProperty(itemProperty);
                    }
                    else if (modificationType == ModificationType.Modify)
                    {
                        ModifyProperty(itemProperty);
                    }
                    else if (modificationType == ModificationType.Remove)
                    {
                        RemoveProperty(itemProperty);
                    }
                    else
                    {
                        // A ModificationType outside the three handled values reaches the catch
                        // below and is reported like a failed save.
                        throw new Common.DEUnexpectedException();
                    }
                }
                catch (Exception ex)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} property '{1}' ({2}) in property set '{3}'",
                        new object[] { modificationType.ToString().ToLower(), itemProperty.Name, itemProperty.DisplayName, itemProperty.InfoItemPropertySet.Name });
                    Log.WriteLine(LogLevel.Error, LogName, "UpdateProperties: Failed saving {0} property {1} to DB", modificationType, itemProperty, ex);
                }
            }
        }

        /// <summary>
        /// Works like UpdateProperties for property sets: an empty _idToPropertySet queues every
        /// set of the store as Add. ToDictionary would throw on a duplicate set before any write.
        /// </summary>
        void UpdatePropertySets(bool updateStatusBar)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = String.Concat("Updating property sets for ", _infoStore.Title);
            IDictionary<InfoItemPropertySet, ModificationType> modifiedPropertySets;
            if (_idToPropertySet.Count > 0)
            {
                modifiedPropertySets = _modifiedPropertySets;
            }
            else
            {
                modifiedPropertySets = new List<InfoItemPropertySet>(_infoStore.PropertySets)
                    .ToDictionary(ps => ps, ps => ModificationType.Add);
            }
            _modifiedPropertySets = new Dictionary<InfoItemPropertySet, ModificationType>();
            foreach (var infoItemModification in modifiedPropertySets)
            {
                // This is checked on every pass. Once the store has no project the method returns,
                // and because the pending dictionary was already replaced, the remaining captured
                // changes are neither written nor reported.
                if (_infoStore.InfoProject == null)
                {
                    return;
                }
                if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator && updateStatusBar)
                {
                    currentCommand.CurrentSubIndicator.Update(_psiRange * position, string.Concat("Updating property sets for ", _infoStore.Title));
                }
                if (updateStatusBar)
                {
                    position = position + step;
                }
                var itemPropertySet = infoItemModification.Key;
                var modificationType = infoItemModification.Value;
                try
                {
                    if (modificationType == ModificationType.Add)
                    {
                        SavePropertySet(itemPropertySet);
                    }
                    else if (modificationType == ModificationType.Modify)
                    {
                        ModifyPropertySet(itemPropertySet);
                    }
                    else if (modificationType == ModificationType.Remove)
                    {
                        RemovePropertySet(itemPropertySet);
                    }
                    else
                    {
                        throw new Common.DEUnexpectedException();
                    }
                }
                catch (Exception ex)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} property set: '{1}'",
                        new object[] { modificationType.ToString().ToLower(), itemPropertySet.Name });
                    Log.WriteLine(LogLevel.Error, LogName, "UpdatePropertySets: Failed saving {0} propertySet {1} to DB", modificationType, itemPropertySet, ex);
                }
            }
        }
        #endregion
        #region Private or concrete methods

        #region Optimization

        /// <summary>
        /// Hook for subclasses; the base class does nothing.
        /// </summary>
        protected virtual void Optimize()
        { /* No-op */ }

        #endregion Optimization

        #region PropertySets CRUD

        /// <summary>
        /// Inserts one property-set row and registers the identity the database assigns to it. The
        /// column mapping must be in place first, otherwise InvalidOperationException is thrown
        /// before anything is written.
        /// </summary>
        protected virtual void SavePropertySet(InfoItemPropertySet propertySet)
        {
            if (!_propertyDbMappingSet)
            {
                throw new InvalidOperationException();
            }

            string compositeType = propertySet.CompositeType.ToString();
            // Values are held by position: 0 name, 1 description, 2 readOnly, 3 composite, 4
            // default, 5 hidden, 6 composite type, and 7 extra data only when an extra-data column
            // exists. The parameter assignments below read them by these indexes.
            var paramValues = new System.Collections.ArrayList();

            paramValues.AddRange(new object[] {
                    propertySet.Name,
                    propertySet.Description,
                    propertySet.ReadOnly,
                    propertySet.CompositeItemsPropertySet,
                    propertySet.Default,
                    propertySet.IsHidden,
                    compositeType
            });
            if (_propertySetExtraDataColumn != null)
            {
                // Extra data is the XML serialization of InfoItemPropertySetExtraData for this
                // set, stored as UTF-8 bytes.
                paramValues.Add(Encoding.UTF8.GetBytes(Utils.SerializeToXml(new InfoItemPropertySetExtraData(propertySet))));
            }

            // Both cache keys include the store title, so each store keeps its own prepared
            // commands, and the two column layouts are cached under separate keys.
            string cacheKeyWithExtraData = "InsertPropertySetWithExtraDataCommand" + _infoStore.Title;
            string cacheKeyWithoutExtraData = "InsertPropertySetCommand" + _infoStore.Title;

            bool propertySetsSupportExtraData = (_propertySetExtraDataColumn != null);
            System.Data.IDbCommand command;
            if (propertySetsSupportExtraData)
            {
                command = DbBoundary.TryGetDataCommand(cacheKeyWithExtraData);
                // The command and its parameters are built only on a cache miss. Later calls reuse
                // it and only reset the parameter values.
                if (command == null)
                {
                    string cmdText = String.Format("INSERT INTO {0} " +
                        "({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}) " +
                         "VALUES (@name, @description, @readOnly, @composite, @defaultSet, @isHidden, @compositeType, @extraData )",
                        _propertySetsTable,
                        _propertySetNameColumn, _propertySetDescriptionColumn, _propertySetReadonlyColumn, _propertySetCompositeColumn, _propertySetDefaultColumn, _propertySetIsHiddenColumn, _propertySetTypeColumn, _propertySetExtraDataColumn);
                    command = DbBoundary.CreateDataCommand(cmdText);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetNameColumn, "@name"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetDescriptionColumn, "@description"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetReadonlyColumn, "@readOnly"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetCompositeColumn, "@composite"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetDefaultColumn, "@defaultSet"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetIsHiddenColumn, "@isHidden"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetTypeColumn, "@compositeType"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetExtraDataColumn, "@extraData"));
                    DbBoundary.AddCommandToCache(cacheKeyWithExtraData, command);
                }

                DbBoundary.SetDataParameterValue(command, "@name", paramValues[0]);
                DbBoundary.SetDataParameterValue(command, "@description", paramValues[1]);
            }
            else
            {
                command = DbBoundary.TryGetDataCommand(cacheKeyWithoutExtraData);
                if (command == null)
                {
                    string cmdText = String.Format("INSERT INTO {0} " +
                        "({1}, {2}, {3}, {4}, {5}, {6}, {7}) " +
                         "VALUES ( @name, @description, @readOnly, @composite, @defaultSet, @isHidden, @compositeType)",
                        _propertySetsTable,
                        _propertySetNameColumn, _propertySetDescriptionColumn, _propertySetReadonlyColumn, _propertySetCompositeColumn, _propertySetDefaultColumn, _propertySetIsHiddenColumn, _propertySetTypeColumn);
                    command = DbBoundary.CreateDataCommand(cmdText);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetNameColumn, "@name"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetDescriptionColumn, "@description"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetReadonlyColumn, "@readOnly"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetCompositeColumn, "@composite"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetDefaultColumn, "@defaultSet"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetIsHiddenColumn, "@isHidden"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetTypeColumn, "@compositeType"));
                    DbBoundary.AddCommandToCache(cacheKeyWithoutExtraData, command);
                }

                // Both command layouts have name and description parameters.
                DbBoundary.SetDataParameterValue(command, "@name", paramValues[0]);
                DbBoundary.SetDataParameterValue(command, "@description", paramValues[1]);
            }

            DbBoundary.SetDataParameterValue(command, "@readOnly", paramValues[2]);
            DbBoundary.SetDataParameterValue(command, "@composite", paramValues[3]);
            DbBoundary.SetDataParameterValue(command, "@defaultSet", paramValues[4]);
            DbBoundary.SetDataParameterValue(command, "@isHidden", paramValues[5]);
            DbBoundary.SetDataParameterValue(command, "@compositeType", paramValues[6]);
            // Only the extra-data layout defines this parameter, so index 7 is read only when the
            // list has that element.
            if (command.Parameters.Contains("@extraData"))
            {
                DbBoundary.SetDataParameterValue(command, "@extraData", paramValues[7]);
            }
            command.ExecuteNonQuery();
            // The identity is read right after the insert and written back, so the set's Id
            // matches its new row.
            Int32 identity = DbBoundary.SelectIdentity();
            propertySet.Id = identity;
            if (_idToPropertySet.ContainsKey(identity) && _idToPropertySet.ContainsKey(identity))
            {
                Log.WriteLine(LogLevel.Error, LogName, "SavePropertySet: A propertySet already exists for this ID: {0}", GetObjectLogString(propertySet));
            }
            // The indexer overwrites any existing entry for the same id after it has been logged,
            // so the map always points to the set saved last.
            _idToPropertySet[identity] = propertySet;
        }

        /// <summary>
        /// HetInfoSource has its own method (i.e. additional logic), thats why I need change protection to 'protected'.
        /// </summary>
        protected static string ValueToString(object value)
        {
            if (value == null)
            {
                // Null becomes the literal text "null", so the log formats below get text rather
                // than a null argument.
                return "null";
            }
            return value.ToString();
        }


        /// <summary>
        /// Builds a one-line description for log messages. Property sets and properties list their
        /// flags; any other object uses ToString.
        /// </summary>
        protected virtual string GetObjectLogString(object o)
        {
            if (o == null)
            {
                return "null";
            }

            try
            {
                if (o is InfoItemPropertySet)
                {
                    InfoItemPropertySet ps = (InfoItemPropertySet)o;
                    return string.Format(
                        "PropertySet '{0}' (readonly='{1}', hidden='{2}, composite='{3}', compositeType='{4}')", 
                        ValueToString(ps.Name), 
                        ValueToString(ps.ReadOnly), 
                        ValueToString(ps.IsHidden), 
                        ValueToString(ps.CompositeItemsPropertySet), 
                        ValueToString(ps.CompositeType));
                }
                if (o is InfoItemProperty)
                {
                    // The set id is boxed only when the property has a set, so a property without
                    // one prints as null instead of throwing.
                    InfoItemProperty p = (InfoItemProperty)o;
                    return string.Format(
                        "Property '{0}' (displayName='{1}', type='{2}, propertySetID='{3}', " +
                          " canBeDeleted='{4}',  canBeModified='{5}',  canChangeValue='{6}',  builtIn='{7}',  hidden='{8}', canAdd='{9}', canBeEmpty='{10}')",
                        ValueToString(p.Name), 
                        ValueToString(p.DisplayName), 
                        ValueToString(p.PropertyType.ToString()), 
                        ValueToString(p.InfoItemPropertySet == null ? null : (object)p.InfoItemPropertySet.Id),
                        ValueToString(p.CanBeDeleted), 
                        ValueToString(p.CanBeModified), 
                        ValueToString(p.CanChangeValue), 
                        ValueToString(p.BuiltInProperty), 
                        ValueToString(p.IsHidden), 
                        ValueToString(p.CanAddValues), 
                        ValueToString(p.CanBeEmpty));
                }
                return o.ToString();
            }
            catch
            {
                // If reading any member throws, the plain ToString result is returned, so a
                // failing getter does not stop the log line.
                return o.ToString();
            }
        }

        #endregion
        
        #region Item Properties

        /// <summary>
        /// Loads stored property values for one item, using only the first of the given rows, so
        /// the array must not be empty. The row's id must equal item.Id; on a mismatch the item is
        /// reported and left unchanged.
        /// </summary>
        protected void LoadItemProperties(CompositeInfoItem parent, InfoItem item, String idColumnName, DataRow[] propertyRows)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            if (currentCommand != null && currentCommand.RequiresProgressStatusIndicator)
            {
                // When the running command has been asked to stop, loading returns before the item
                // is touched.
                if (currentCommand.CurrentSubIndicator.StopSignaled)
                    return;
            }

            //we have some data!
            DataRow dataRow = propertyRows[0];

            // Parsing the column's text accepts any stored type whose text is an integer; any
            // other text throws FormatException.
            int itemId = int.Parse(dataRow[idColumnName].ToString());

            //if this assert is false, we're in trouble...
            if (item.Id != itemId)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading property ID for {0}: '{1}' ({2})",
                    new object[] { item.GetType().Name, item.DisplayName, item.Url });
                Log.WriteLine(LogLevel.Error, LogName, "InfoStoreDbHandler.LoadItemProperties: Item ID in property row '{0}' differs from ItemID '{1}' for item '{2}' in parent '{3}'",
                    itemId, item.Id, item.Name, parent.Url);
                return;
            }

            //get the actual item properties
            byte[] binData = dataRow["PropertyValue"] as byte[];
            // The PropertyValue column is read with "as", so a non-byte value arrives as null, and
            // MemoryStream then throws ArgumentNullException.
            BuildItemPropertiesFromData(parent, item, binData);
        }

        /// <summary>
        /// Parses the blob as XML with root A and one p element per property. Attribute i holds the
        /// property id and the element text holds the value, for example an element with i="12"
        /// sets property 12.
        /// </summary>
        protected void BuildItemPropertiesFromData(CompositeInfoItem parent, InfoItem item, byte[] binData)
        {
            using (MemoryStream ms = new MemoryStream(binData))
            using (XmlTextReader reader = new XmlTextReader(ms) { XmlResolver = null, DtdProcessing = DtdProcessing.Ignore })
            {
                XPathDocument doc = new XPathDocument(reader);
                XPathNodeIterator iterator = doc.CreateNavigator().Select("/A/p");
                while (iterator.MoveNext())
                {
                    int phId;
                    // An entry is applied only when i parses as an int, the id is in
                    // _idToProperty, and the property is not the Url, Version or UrlForOpenCommand
                    // property. Other entries are skipped silently.
                    if (int.TryParse(iterator.Current.GetAttribute("i", ""), out phId)
                        && _idToProperty.TryGetValue(phId, out InfoItemProperty infoItemProperty)
                        && infoItemProperty.Name != InfoItemProperty.UrlPropertyName
                        && infoItemProperty.Name != InfoItemProperty.VersionPropertyName
                        && infoItemProperty.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                    {
                        object value = iterator.Current.Value;

                        // Values of array-typed properties are stored as serialized text and are
                        // turned back into an array here, before type conversion.
                        if (infoItemProperty.SystemType.IsArray)
                        {
                            value = Utils.Deserialize((string)value, "{cf538766-e845-4b9c-9214-00a8d2824b99}");
                        }

                        object convertedValue = null;
                        // String arrays for User and UserMulti properties are passed through
                        // unchanged. Every other value goes through Utils.Convert to the
                        // property's SystemType.
                        if (value is string[] && infoItemProperty.SystemType == typeof(string[]))
                        {
                            // convert to the type expected by the property
                            if (infoItemProperty.PropertyType == PropertyType.User || infoItemProperty.PropertyType == PropertyType.UserMulti)
                            {
                                convertedValue = value as string[];
                            }
                            else
                            {
                                convertedValue = Utils.Convert(value, infoItemProperty.SystemType);
                            }
                        }
                        else
                        {
                            // convert to the type expected by the property
                            convertedValue = Utils.Convert(value, infoItemProperty.SystemType);
                        }
                        // Failures are caught per property, so the remaining entries of the blob
                        // still load.
                        try
                        {
                            SetFilePropertyValue(item, infoItemProperty, convertedValue, false);
                        }
                        catch (Exception ex)
                        {
                            ExecutionReportEntry errorEntry = null;
                            string message = $"Failed setting value of property '{infoItemProperty.Name}'({infoItemProperty.DisplayName}) of item {item.Name} in {item.Parent.Name}.";

                            // A failure on a user property is reported as a warning rather than an
                            // error.
                            if (infoItemProperty.PropertyType == PropertyType.User ||
                                infoItemProperty.PropertyType == PropertyType.UserMulti)
                            {
                                errorEntry = new ExecutionReportEntry(ExecutionReportEntryType.Warning, message);
                            }
                            else
                            {
                                errorEntry = new ExecutionReportEntry(ExecutionReportEntryType.Error, message);
                            }

                            _failedItemsER.AddEntry(errorEntry);

                            Log.WriteLine(LogLevel.Error, LogName,
                                "InfoStoreDbHandler.LoadItemProperties: Failed setting property '{0}' to value '{1}' for item '{2}' in parent '{3}'",
                                infoItemProperty.Name, convertedValue ?? "null", item.Name, parent == null ? "[NONE]" : parent.Url, ex);
                        }
                    }
                }
            }
            // Raised once after all entries, since list-type values are set here with the event
            // turned off.
            item.RaiseModified();
        }

        /// <summary>
        /// Applies one value to an item, checking list-type properties against their allowed values
        /// first. A null property is ignored.
        /// </summary>
        protected void SetFilePropertyValue(InfoItem item, InfoItemProperty infoItemProperty, Object value, bool raiseModifiedEvent)
        {
            if (infoItemProperty == null)
            {
                return;
            }
            if (infoItemProperty.PropertyType == PropertyType.Choice || 
                infoItemProperty.PropertyType == PropertyType.MultipleChoice ||
                infoItemProperty.PropertyType == PropertyType.Lookup ||
                infoItemProperty.PropertyType == PropertyType.LookUpMulti ||
                infoItemProperty.PropertyType == PropertyType.OutcomeChoice)
            {
                // Arrays are cast to string[], and a single value becomes a one-element array, so
                // "Red" becomes ["Red"]. An array of another element type throws
                // InvalidCastException, and a null value throws on ToString.
                string[] stringValues = value is Array ? (string[])value : new string[] { value.ToString() };
                // Legal values are set on the item. Otherwise the store records the rejected
                // values through SetIllegalPropertyListValue, and the item is not given them here.
                if (InfoItemProperty.IsLegalValue(infoItemProperty, stringValues))
                {
                    item.SetPropertyValue(infoItemProperty, value, raiseModifiedEvent, false);
                }
                else
                {
                    _infoStore.SetIllegalPropertyListValue(item, infoItemProperty, stringValues);
                }
            }
            else
            {
                // This branch passes true for raising the event whatever raiseModifiedEvent says;
                // only the list-type branch forwards the flag.
                item.SetPropertyValue(infoItemProperty, value, true, false);
            }
        }
        #endregion
        #region PropertySets
        /// <summary>
        /// Loads property sets through this handler's own DbBoundary with the flag false, after
        /// setting the status text.
        /// </summary>
        protected virtual void LoadPropertySets()
        {
            _progressStatusIndicator.Status = "Loading properties for " + _infoStore.Title;
            LoadPropertySetsFromBoundary(DbBoundary, false);
        }
        /// <summary>
        /// Public overload that loads from a caller-supplied boundary with the flag true and
        /// returns the result of LoadPropertySetsFromBoundary.
        /// </summary>
        public int LoadPropertySets(DbBoundary dbBoundary)
        {
            return LoadPropertySetsFromBoundary(dbBoundary, true);
        }
        #endregion

        #endregion Private methods
    }
}
