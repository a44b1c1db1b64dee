/*
 * Persists edits and deletions of item property definitions, and keeps the handler's lists of new,
 * modified and deleted commands in step with events raised by the store. Property SQL is built
 * from table and column mappings held in fields that the Set...Mapping methods fill, so those
 * methods must run before ModifyProperty or RemoveProperty. Prepared property commands are cached
 * in DbBoundary under a name ending in the store title, so handlers for stores with different
 * titles keep separate cached commands. The command event handlers mostly move commands between
 * in-memory lists. A removed deployment delete command is instead deleted from the commands and
 * command-parameters tables at once, inside its own transaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.DataAccess
{
    public abstract partial class InfoStoreDbHandler
    {
        #region Property CRUD

        /// <summary>
        /// Rewrites every editable column of one property row, matched by property.Id, with a
        /// single UPDATE. Values are first gathered into a positional list and later bound by
        /// index, so the order in which they are added below must match the indexes used in the
        /// SetDataParameterValue calls at the end. Which statement is used depends only on whether
        /// _propertyExtraDataColumn was mapped.
        /// </summary>
        protected virtual void ModifyProperty(InfoItemProperty property)
        {
            ArrayList parameters = new ArrayList();

            object defaultValue = null;

            // With no default the value stays null. An array default keeps only its first element
            // as text, so a default of {"red", "blue"} is stored as "red" and an empty array is
            // stored as null. Any other value is stored through ToString.
            if (property.DefaultValue != null)
            {
                if (property.DefaultValue is Array)
                {
                    if (((Array)property.DefaultValue).Length > 0)
                        defaultValue = ((Array)property.DefaultValue).GetValue(0).ToString();
                }
                else defaultValue = property.DefaultValue.ToString();
            }

            // Fixed positions: 0 name, 1 display name, 2 description, 3 property type as text, 4
            // owning property set id, 5 built-in flag, 6 hidden flag, 7 default value, 8
            // can-add-values flag, 9 can-be-empty flag.
            parameters.AddRange(new object[]
            {
                property.Name, property.DisplayName, property.Description,
                property.PropertyType.ToString(), property.InfoItemPropertySet.Id, property.BuiltInProperty, property.IsHidden,
                defaultValue, property.CanAddValues, property.CanBeEmpty
            });

            // The extra data is the object from CreatePropertyExtraData, serialized to XML and
            // then encoded as UTF-8 bytes. It becomes element 10 only when the column is mapped,
            // so element 10 exists exactly when the eleven-column statement is chosen below.
            if (_propertyExtraDataColumn != null)//for compatibility with 3.5 handlers
                parameters.Add(  Encoding.UTF8.GetBytes( Utils.SerializeToXml(CreatePropertyExtraData(property)))   );                

            // Two cache keys keep the eleven-column and ten-column statements apart. Appending the
            // store title stops handlers whose stores have different titles from reusing each
            // other's cached command text.
            string commandName = "UpdatePropertyWithExtraDataCommand" + _infoStore.Title;
            string commandNameOld = "UpdatePropertyCommand" + _infoStore.Title;

            IDbCommand dbCommand;

            // This branch uses the same null test as the extra-data append above. That keeps the
            // chosen statement and the length of the parameter list in agreement.
            if (_propertyExtraDataColumn != null)
            {
                // SQL text and parameters are built only on a cache miss. Every later call with
                // the same key reuses the cached command, including its column names, without
                // rebuilding it.
                dbCommand = DbBoundary.TryGetDataCommand(commandName);

                if (dbCommand == null)
                {
                    // Placeholders {1} to {11} are the SET columns and {12} is the key column. The
                    // arguments after the table name follow the same order, so adding a column
                    // means shifting every later index in both the text and the argument list.
                    string commandText = string.Format("UPDATE {0} " +
                                                       "SET {1} = @name, " +
                                                       "{2} = @displayName, " +
                                                       "{3} = @description, " +
                                                       "{4} = @type, " +
                                                       "{5} = @propertySetId, " +
                                                       "{6} = @builtIn, " +
                                                       "{7} = @hidden, " +
                                                       "{8} = @defaultValue, " +
                                                       "{9} = @canAddListValues, " +
                                                       "{10} = @canBeEmpty, " +
                                                       "{11} = @extraData " +
                                                       "WHERE {12} = @id",
                                                       _propertiesTable,
                                                       _propertyNameColumn,
                                                       _propertyDisplayNameColumn,
                                                       _propertyDescriptionColumn, _propertyTypeColumn,
                                                       _propertyPropertySetIdColumn, _propertyBuiltInColumn,
                                                       _propertyHiddenColumn, _propertyDefaultValueColumn,
                                                       _propertyCanAddListValuesColumn, _propertyCanBeEmptyColumn, _propertyExtraDataColumn,
                                                       _propertyIdColumn);

                    // Each parameter is tied to the column it writes and to the placeholder name
                    // used in the text above. Their values are filled in later, after the cache
                    // lookup, on every call.
                    dbCommand = DbBoundary.CreateDataCommand(commandText);
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyIdColumn, "@id"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyNameColumn, "@name"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDisplayNameColumn,"@displayName"));

                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDescriptionColumn,"@description"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyTypeColumn, "@type"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn,"@propertySetId"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyBuiltInColumn,"@builtIn"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyHiddenColumn, "@hidden"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDefaultValueColumn,"@defaultValue"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanAddListValuesColumn,"@canAddListValues"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanBeEmptyColumn,"@canBeEmpty"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyExtraDataColumn, "@extraData"));

                    // Stored under the extra-data key, so later updates for the same store title
                    // skip the build above.
                    DbBoundary.AddCommandToCache(commandName, dbCommand);
                }
            }
            else
            {
                // Ten-column statement for mappings without an extra-data column. It follows the
                // same cache-or-build flow as above, under the other key.
                dbCommand = DbBoundary.TryGetDataCommand(commandNameOld);

                if (dbCommand == null)
                {
                    // Here {11} is the key column, one index lower than in the extra-data
                    // statement because the extra-data SET clause is absent.
                    string commandText = string.Format("UPDATE {0} " +
                                                       "SET {1} = @name, " +
                                                       "{2} = @displayName, " +
                                                       "{3} = @description, " +
                                                       "{4} = @type, " +
                                                       "{5} = @propertySetId, " +
                                                       "{6} = @builtIn, " +
                                                       "{7} = @hidden, " +
                                                       "{8} = @defaultValue, " +
                                                       "{9} = @canAddListValues, " + 
                                                       "{10} = @canBeEmpty " +
                                                       "WHERE {11} = @id",
                                                       _propertiesTable,
                                                       _propertyNameColumn,
                                                       _propertyDisplayNameColumn,
                                                       _propertyDescriptionColumn, _propertyTypeColumn,
                                                       _propertyPropertySetIdColumn, _propertyBuiltInColumn,
                                                       _propertyHiddenColumn, _propertyDefaultValueColumn,
                                                       _propertyCanAddListValuesColumn, _propertyCanBeEmptyColumn,
                                                       _propertyIdColumn);

                    dbCommand = DbBoundary.CreateDataCommand(commandText);
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyIdColumn, "@id"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyNameColumn, "@name"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDisplayNameColumn,
                                                                            "@displayName"));

                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDescriptionColumn,
                                                                            "@description"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyTypeColumn, "@type"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPropertySetIdColumn,
                                                                            "@propertySetId"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyBuiltInColumn, "@builtIn"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyHiddenColumn, "@hidden"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyDefaultValueColumn,
                                                                            "@defaultValue"));
                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanAddListValuesColumn,
                                                                            "@canAddListValues"));

                    dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyCanBeEmptyColumn, "@canBeEmpty"));

                    // Cached under the ten-column key, so it never collides with the extra-data
                    // statement for the same store.
                    DbBoundary.AddCommandToCache(commandNameOld, dbCommand);
                }
            }

            // The id is read straight from the property and only feeds the WHERE clause. All other
            // values come from the positional list built at the top of the method.
            DbBoundary.SetDataParameterValue(dbCommand, "@id", property.Id);
            DbBoundary.SetDataParameterValue(dbCommand, "@name", parameters[0]);
            DbBoundary.SetDataParameterValue(dbCommand, "@displayName", parameters[1]);
            DbBoundary.SetDataParameterValue(dbCommand, "@description", parameters[2]);
            DbBoundary.SetDataParameterValue(dbCommand, "@type", parameters[3]);
            DbBoundary.SetDataParameterValue(dbCommand, "@propertySetId", parameters[4]);
            DbBoundary.SetDataParameterValue(dbCommand, "@builtIn", parameters[5]);
            DbBoundary.SetDataParameterValue(dbCommand, "@hidden", parameters[6]);
            DbBoundary.SetDataParameterValue(dbCommand, "@defaultValue", parameters[7]);
            DbBoundary.SetDataParameterValue(dbCommand, "@canAddListValues", parameters[8]);
            DbBoundary.SetDataParameterValue(dbCommand, "@canBeEmpty", parameters[9]);

            // Only the eleven-column statement declares this parameter. The ten-column command
            // skips this binding, and its list has no element 10 to read.
            if (dbCommand.Parameters.Contains("@extraData"))
                DbBoundary.SetDataParameterValue(dbCommand, "@extraData", parameters[10]);



            // The affected-row count is discarded, so an id that matches no row changes nothing
            // and raises nothing at this point.
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes one property row by id, then calls ModifyPropertyChoices with true for list
        /// properties, and finally drops the property from _idToProperty. The database delete runs
        /// first, so if it throws, neither the choices call nor the map removal happens.
        /// </summary>
        protected virtual void RemoveProperty(InfoItemProperty property)
        {
            // Cached per store title like the update statements. The single @id parameter is
            // created only on the first call for that title.
            string commandName = "DeletePropertyCommand" + _infoStore.Title;

            IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

            if (dbCommand == null)
            {
                string commandText = string.Format("DELETE FROM {0} " +
                                                   "WHERE {1} = @id",
                                                   _propertiesTable,
                                                   _propertyIdColumn);

                dbCommand = DbBoundary.CreateDataCommand(commandText);
                dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyIdColumn, "@id"));

                DbBoundary.AddCommandToCache(commandName, dbCommand);
            }

            DbBoundary.SetDataParameterValue(dbCommand, "@id", property.Id);
            dbCommand.ExecuteNonQuery();

            // Choices are handled only for list properties, and only after the property row itself
            // has been deleted.
            if (property.IsList)
                ModifyPropertyChoices(property, true);
            // Done last, so the lookup loses the property only after the row delete succeeded.
            _idToProperty.Remove(property.Id);
        }

        #endregion

        #region Command stuff

        #region Executing

        /// <summary>
        /// Appends each command the store reports as executed. No duplicate check is made here,
        /// unlike OnCommandModified.
        /// </summary>
        private void OnCommandExectued(object sender, InfoStoreCommandEventArgs e)
        {
            _newExecutedCommands.Add(e.Command);
        }
        #endregion

        #region Deleting



        /// <summary>
        /// On removal, the command is taken out of the new and modified lists. It is then queued in
        /// _deletedCommands only if it is a CommitCommand whose DeploymentExecutedDeleteCommand
        /// flag is false and it is not already queued. Any other command type just leaves the two
        /// lists.
        /// </summary>
        private void OnCommandRemoved(object sender, InfoStoreCommandEventArgs e)
        {
            _newExecutedCommands.Remove(e.Command);
            _modifiedCommands.Remove(e.Command);

            // Both conditions must hold. For example, a CommitCommand with the flag set to true is
            // dropped from the lists but never queued for deletion.
            if (!_deletedCommands.Contains(e.Command) && 
                ( (e.Command is CommitCommand) &&
                  !((CommitCommand)e.Command).DeploymentExecutedDeleteCommand)
                )
            {
                _deletedCommands.Add(e.Command);
            }

            // While the store is committing, Update runs at once with both flags false. Outside a
            // commit, this handler only changes the lists.
            if (_infoStore.IsCommitting)
                Update(false, false);
        }
        #endregion

        #region Modifying

        /// <summary>
        /// Removes a deployment delete command from the database in one transaction: first its rows
        /// in the command-parameters table, then its row in the commands table, both matched on
        /// dde.DbId. On failure both deletes are rolled back, and the error is written to
        /// _failedItemsER and the log. The exception is not rethrown to the event source.
        /// </summary>
        private void OnDeploymentDeleteCommandRemoved(object sender, DeploymentItemComamndEventArgs e)
        {
            DeleteItemCommand dde = e.Command;

            DbBoundary.BeginTransaction();
            try
            {
                const string format1 = "DELETE FROM {0} WHERE {1} = @commandId";
                IDbCommand deleteDbCommand = null;

                string name = "DeleteCommandFromParametersTableCommand" + _infoStore.Title;
                if (deleteDbCommand == null)
                {
                    // Built fresh on each call and never added to the DbBoundary cache, unlike the
                    // property commands above.
                    string commandText = string.Format(format1,_commandParametersTable,_commandParameterCommandIdColumn);
                    deleteDbCommand = DbBoundary.CreateDataCommand(commandText);
                    deleteDbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_commandParameterCommandIdColumn, "@commandId"));
                }
                DbBoundary.SetDataParameterValue(deleteDbCommand, "@commandId", dde.DbId);
                

                name = "DeleteCommandFromCommandsTableCommand" + _infoStore.Title;
                if (deleteDbCommand == null)
                {
                    string commandText = string.Format(format1, _commandsTable, _commandIdColumn);
                    deleteDbCommand = DbBoundary.CreateDataCommand(commandText);
                    deleteDbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_commandIdColumn, "@commandId"));
                }
                DbBoundary.SetDataParameterValue(deleteDbCommand, "@commandId", dde.DbId);
                // Runs the delete on the command-parameters table prepared above, bound to
                // dde.DbId, so the parameter rows go before the command row.
                deleteDbCommand.ExecuteNonQuery();

                // A second uncached command deletes the command row itself, using @ID as its
                // placeholder name.
                const string format = "DELETE FROM {0} WHERE {1}=@ID";
                string del = string.Format(format, _commandsTable, _commandIdColumn);

                // This replaces the earlier command object held in deleteDbCommand, which has
                // already run.
                deleteDbCommand = DbBoundary.CreateDataCommand(del);
                deleteDbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_commandIdColumn, "@ID"));
                DbBoundary.SetDataParameterValue(deleteDbCommand, "@ID", dde.DbId);
                deleteDbCommand.ExecuteNonQuery();

                // Both deletes become permanent together only at this commit.
                DbBoundary.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Rolling back undoes the parameter-row delete as well, so a failure on the
                // command row keeps the parameter rows too.
                DbBoundary.RollbackTransaction();

                // The description is the command's runtime type name followed by its parameters.
                // For example, a DeleteItemCommand with parameters 12 and null gives
                // "DeleteItemCommand: 12, null". With no parameters, the trim below also strips
                // the space after the colon, giving "DeleteItemCommand:".
                string commandDescription = dde.GetType().Name;

                // Any exception while reading or formatting the parameters is swallowed. The error
                // entry and log line below are still written, using whatever text was built up to
                // that point.
                try
                {
                    commandDescription += ": ";

                    foreach (object parameter in dde.Parameters)
                    {
                        // A null parameter is written as the word null so that it still shows in
                        // the list.
                        commandDescription += parameter == null ? "null" : parameter.ToString();
                        commandDescription += ", ";
                    }

                    // TrimEnd removes every trailing comma and space, so a last parameter whose
                    // own text ends in those characters loses them as well.
                    commandDescription = commandDescription.TrimEnd(new char[] { ',', ' ' });
                }
                catch
                {
                }

                // The failure is recorded as an error entry in the execution report and written to
                // the log together with the original exception. The handler then returns normally.
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed removing command: {0}", commandDescription);
                Log.WriteLine(LogLevel.Error,LogName, "DeleteCommand: Failed deleting command {0} from DB", commandDescription, ex);
            }
        }

        /// <summary>
        /// Adds a command to the modified list at most once. Events raised while the store is
        /// loading are ignored, so commands set up during a load are not listed as modified.
        /// </summary>
        private void OnCommandModified(object sender, InfoStoreCommandEventArgs e)
        {
            if (_infoStore.IsLoading)
                return;

            if (!_modifiedCommands.Contains(e.Command))
                _modifiedCommands.Add(e.Command);
        }

        #endregion

        #endregion

        /// <summary>
        /// Stores the tables and columns used by the property-set, property and choice SQL. The
        /// extra-data columns may be null; ModifyProperty tests _propertyExtraDataColumn to choose
        /// its statement.
        /// </summary>
        protected void SetPropertySetDbMapping(DbSchemaTable propertySetsTable,
                                               DbSchemaColumn propertySetIdColumn,
                                               DbSchemaColumn propertySetNameColumn,
                                               DbSchemaColumn propertySetDescriptionColumn,
                                               DbSchemaColumn propertySetReadonlyColumn,
                                               DbSchemaColumn propertySetCompositeColumn,
                                               DbSchemaColumn propertySetDefaultColumn,
                                               DbSchemaColumn propertySetIsHiddenColumn,
                                               DbSchemaColumn propertySetTypeColumn,
                                               DbSchemaColumn propertySetExtraDataColumn, //for compatibility with 3.5

                                               DbSchemaTable propertiesTable,
                                               DbSchemaColumn propertyIdColumn,
                                               DbSchemaColumn propertyPropertySetIdColumn,
                                               DbSchemaColumn propertyNameColumn,
                                               DbSchemaColumn propertyDisplayNameColumn,
                                               DbSchemaColumn propertyDescriptionColumn,
                                               DbSchemaColumn propertyTypeColumn,
                                               DbSchemaColumn propertyReadOnlyColumn,
                                               DbSchemaColumn propertyBuiltInColumn,
                                               DbSchemaColumn propertyHiddenColumn,
                                               DbSchemaColumn propertyDefaultValueColumn,
                                               DbSchemaColumn propertyCanAddListValuesColumn,
                                               DbSchemaColumn propertyCanBeEmptyColumn,
                                               DbSchemaColumn propertyExtraDataColumn, //for compatibility with 3.5

                                               DbSchemaTable propertyChoiceTable,
                                               DbSchemaColumn propertyChoicePropertyIdColumn,
                                               DbSchemaColumn propertyChoiceValueColumn)
        {
            // Property-set mapping. The extra-data column may be null.
            _propertySetsTable = propertySetsTable;
            _propertySetIdColumn = propertySetIdColumn;
            _propertySetNameColumn = propertySetNameColumn;
            _propertySetDescriptionColumn = propertySetDescriptionColumn;
            _propertySetReadonlyColumn = propertySetReadonlyColumn;
            _propertySetCompositeColumn = propertySetCompositeColumn;
            _propertySetDefaultColumn = propertySetDefaultColumn;
            _propertySetIsHiddenColumn = propertySetIsHiddenColumn;
            _propertySetTypeColumn = propertySetTypeColumn;
            _propertySetExtraDataColumn = propertySetExtraDataColumn; //for compatibility with 3.5

            // These property fields supply the table, column and key names that ModifyProperty and
            // RemoveProperty format into their SQL.
            _propertiesTable = propertiesTable;
            _propertyIdColumn = propertyIdColumn;
            _propertyPropertySetIdColumn = propertyPropertySetIdColumn;
            _propertyNameColumn = propertyNameColumn;
            _propertyDisplayNameColumn = propertyDisplayNameColumn;
            _propertyDescriptionColumn = propertyDescriptionColumn;
            _propertyTypeColumn = propertyTypeColumn;
            _propertyReadOnlyColumn = propertyReadOnlyColumn;
            _propertyBuiltInColumn = propertyBuiltInColumn;
            _propertyHiddenColumn = propertyHiddenColumn;
            _propertyDefaultValueColumn = propertyDefaultValueColumn;
            _propertyCanAddListValuesColumn = propertyCanAddListValuesColumn;
            _propertyCanBeEmptyColumn = propertyCanBeEmptyColumn;
            // Null here makes ModifyProperty use the ten-column UPDATE and skip serializing extra
            // data.
            _propertyExtraDataColumn = propertyExtraDataColumn; //for compatibility with 3.5

            // _propertyChoiceSet is true exactly when a choice table was given. The choice columns
            // are stored either way.
            _propertyChoiceSet = propertyChoiceTable != null;
            _propertyChoiceTable = propertyChoiceTable;
            _propertyChoicePropertyIdColumn = propertyChoicePropertyIdColumn;
            _propertyChoiceValueColumn = propertyChoiceValueColumn;

            // Raised only after every property field is assigned.
            _propertyDbMappingSet = true;
        }

        /// <summary>
        /// Stores the commands and command-parameters tables and columns.
        /// OnDeploymentDeleteCommandRemoved formats its deletes from _commandsTable,
        /// _commandIdColumn, _commandParametersTable and _commandParameterCommandIdColumn, so this
        /// must run before that event can fire.
        /// </summary>
        protected void SetCommandDbMapping(DbSchemaTable commandsTable,
                                           DbSchemaColumn commandIdColumn,
                                           DbSchemaColumn commandTypeColumn,
                                           DbSchemaColumn commandSeqColumn,
                                           DbSchemaColumn commandToCommitColumn,
                                           DbSchemaColumn commandErrorCodeColumn,
                                           DbSchemaColumn commandFailureMessageColumn,
                                           DbSchemaColumn commandExtraDataColumn,

                                           DbSchemaTable commandParametersTable,
                                           DbSchemaColumn commandParameterCommandIdColumn,
                                           DbSchemaColumn commandParameterSequenceColumn,
                                           DbSchemaColumn commandParameterValueColumn)
        {
            _commandsTable = commandsTable;
            _commandIdColumn = commandIdColumn;
            _commandTypeColumn = commandTypeColumn;
            _commandSeqColumn = commandSeqColumn;
            _commandToCommitColumn = commandToCommitColumn;
            _commandErrorCodeColumn = commandErrorCodeColumn;
            _commandParametersTable = commandParametersTable;
            _commandParameterCommandIdColumn = commandParameterCommandIdColumn;
            _commandParameterSequenceColumn = commandParameterSequenceColumn;
            _commandParameterValueColumn = commandParameterValueColumn;
            _commandFailureMessageColumn = commandFailureMessageColumn;
            _commandExtraDataColumn = commandExtraDataColumn;

            // Raised only after all command fields are assigned.
            _commandDbMappingSet = true;
        }

        /// <summary>
        /// Stores the property-mapper and property-pair tables and columns. Unlike the property,
        /// command and value setters, it raises no flag to mark the mapping as set.
        /// </summary>
        protected void SetPropertyMappersMapping(DbSchemaTable propertyMappersTable,
                                                 DbSchemaColumn propertyMapperIdColumn,
                                                 DbSchemaColumn propertyMapperSourceStoreTypeColumn,
                                                 DbSchemaColumn propertyMapperSourceSetIdColumn,
                                                 DbSchemaColumn propertyMapperTargetSetIdColumn,

                                                 DbSchemaTable propertyPairsTable,
                                                 DbSchemaColumn propertyPairIdColumn,
                                                 DbSchemaColumn propertyPairMapperIdColumn,
                                                 DbSchemaColumn propertyPairSourcePropertyIdColumn,
                                                 DbSchemaColumn propertyPairTargetPropertyIdColumn)
        {
            _propertyMappersTable = propertyMappersTable;
            _propertyMapperIdColumn = propertyMapperIdColumn;
            _propertyMapperSourceStoreTypeColumn = propertyMapperSourceStoreTypeColumn;
            _propertyMapperSourceSetIdColumn = propertyMapperSourceSetIdColumn;
            _propertyMapperTargetSetIdColumn = propertyMapperTargetSetIdColumn;

            _propertyPairsTable = propertyPairsTable;
            _propertyPairMapperIdColumn = propertyPairMapperIdColumn;
            _propertyPairSourcePropertyIdColumn = propertyPairSourcePropertyIdColumn;
            _propertyPairTargetPropertyIdColumn = propertyPairTargetPropertyIdColumn;
        }

        /// <summary>
        /// Set table and columns used for value mapping
        /// </summary>
        protected void SetValueMapping(DbSchemaTable valueMappingTable,
                                       DbSchemaColumn valueMappingPropertyTypeIdColumn,
                                       DbSchemaColumn valueMappingSourceValueColumn,
                                       DbSchemaColumn valueMappingTargetValueColumn)
        {
            // The flag is raised before the four fields are assigned, whereas the property and
            // command setters raise theirs last.
            _valueMappingSet = true;

            _valueMappingTable = valueMappingTable;
            _valueMappingPropertyTypeIdColumn = valueMappingPropertyTypeIdColumn;
            _valueMappingSourceValueColumn = valueMappingSourceValueColumn;
            _valueMappingTargetValueColumn = valueMappingTargetValueColumn;
        }

        /// <summary>
        /// Shorter overload for schemas whose trusted-domain users table has no e-mail or
        /// extra-data column. It forwards every argument to the full overload and passes null in
        /// those two positions.
        /// </summary>
        protected void SetSecurityMapping(DbSchemaTable aclTable,
                                          DbSchemaColumn aclIdColumn,
                                          DbSchemaColumn aclCompositeTypeColumn,
                                          DbSchemaColumn aclCompositeIdColumn,
                                          DbSchemaColumn aclInheritFromParentColumn,

                                          DbSchemaTable permissionTable,
                                          DbSchemaColumn permissionIdColumn,
                                          DbSchemaColumn permissionNameColumn,
                                          DbSchemaColumn permissionDisplayNameColumn,
                                          DbSchemaColumn permissionValueColumn,
                                          DbSchemaColumn permissionDescriptionColumn,
                                          DbSchemaColumn permissionIsReadonlyColumn,
                                          DbSchemaColumn permissionIsRoleColumn,
                                          DbSchemaColumn permissionContextTypeColumn,

                                          DbSchemaTable trustedDomainsUsersTable,
                                          DbSchemaColumn trustedDomainsUserIdColumn,
                                          DbSchemaColumn trustedDomainsUserUserNameColumn,
                                          DbSchemaColumn trustedDomainsUserLoginNameColumn,
                                          DbSchemaColumn trustedDomainsUserDescriptionColumn,
                                          DbSchemaColumn trustedDomainsUserSidColumn,
                                          DbSchemaColumn trustedDomainsUserIsGroupColumn,

                                          DbSchemaTable trustedDomainsGroupTable,
                                          DbSchemaColumn trustedDomainsGroupIdColumn,
                                          DbSchemaColumn trustedDomainsGroupEntityIdColumn,
                                          DbSchemaColumn trustedDomainsGroupSubEntityIdColumn)
        {
            SetSecurityMapping(aclTable,
                               aclIdColumn,
                               aclCompositeTypeColumn,
                               aclCompositeIdColumn,
                               aclInheritFromParentColumn,

                               permissionTable,
                               permissionIdColumn,
                               permissionNameColumn,
                               permissionDisplayNameColumn,
                               permissionValueColumn,
                               permissionDescriptionColumn,
                               permissionIsReadonlyColumn,
                               permissionIsRoleColumn,
                               permissionContextTypeColumn,

                               trustedDomainsUsersTable,
                               trustedDomainsUserIdColumn,
                               trustedDomainsUserUserNameColumn,
                               trustedDomainsUserLoginNameColumn,
                               trustedDomainsUserDescriptionColumn,
                               trustedDomainsUserSidColumn,
                               null,
                               trustedDomainsUserIsGroupColumn,
                               null,

                               trustedDomainsGroupTable,
                               trustedDomainsGroupIdColumn,
                               trustedDomainsGroupEntityIdColumn,
                               trustedDomainsGroupSubEntityIdColumn);
        }


        /// <summary>
        /// Stores the ACL, permission, trusted-domain user and trusted-domain group tables and
        /// columns. The e-mail and extra-data columns are null when reached through the shorter
        /// overload.
        /// </summary>
        protected void SetSecurityMapping(DbSchemaTable aclTable,
                                          DbSchemaColumn aclIdColumn,
                                          DbSchemaColumn aclCompositeTypeColumn,
                                          DbSchemaColumn aclCompositeIdColumn,
                                          DbSchemaColumn aclInheritFromParentColumn,

                                          DbSchemaTable permissionTable,
                                          DbSchemaColumn permissionIdColumn,
                                          DbSchemaColumn permissionNameColumn,
                                          DbSchemaColumn permissionDisplayNameColumn,
                                          DbSchemaColumn permissionValueColumn,
                                          DbSchemaColumn permissionDescriptionColumn,
                                          DbSchemaColumn permissionIsReadonlyColumn,
                                          DbSchemaColumn permissionIsRoleColumn,
                                          DbSchemaColumn permissionContextTypeColumn,

                                          DbSchemaTable trustedDomainsUsersTable,
                                          DbSchemaColumn trustedDomainsUserIdColumn,
                                          DbSchemaColumn trustedDomainsUserUserNameColumn,
                                          DbSchemaColumn trustedDomainsUserLoginNameColumn,
                                          DbSchemaColumn trustedDomainsUserDescriptionColumn,
                                          DbSchemaColumn trustedDomainsUserSidColumn,
                                          DbSchemaColumn trustedDomainsUserEMailAddressColumn,
                                          DbSchemaColumn trustedDomainsUserIsGroupColumn,
                                          DbSchemaColumn trustedDomainsUserExtraDataColumn,

                                          DbSchemaTable trustedDomainsGroupTable,
                                          DbSchemaColumn trustedDomainsGroupIdColumn,
                                          DbSchemaColumn trustedDomainsGroupEntityIdColumn,
                                          DbSchemaColumn trustedDomainsGroupSubEntityIdColumn)
        {
            _aclTable = aclTable;
            _aclIdColumn = aclIdColumn;
            _aclCompositeTypeColumn = aclCompositeTypeColumn;
            _aclCompositeIdColumn = aclCompositeIdColumn;
            _aclInheritFromParentColumn = aclInheritFromParentColumn;
            // The ACL entries column is not passed in but read from aclTable by the name
            // "AclEntry", so aclTable must not be null when this runs.
            _aclAclEntriesColumn = aclTable["AclEntry"];

            _permissionTable = permissionTable;
            _permissionIdColumn = permissionIdColumn;
            _permissionNameColumn = permissionNameColumn;
            _permissionDisplayNameColumn = permissionDisplayNameColumn;
            _permissionValueColumn = permissionValueColumn;
            _permissionDescriptionColumn = permissionDescriptionColumn;
            _permissionIsReadonlyColumn = permissionIsReadonlyColumn;
            _permissionIsRoleColumn = permissionIsRoleColumn;
            _permissionContextTypeColumn = permissionContextTypeColumn;

            _trustedDomainsUsersTable = trustedDomainsUsersTable;
            _trustedDomainsUserIDColumn = trustedDomainsUserIdColumn;
            _trustedDomainsUserUserNameColumn = trustedDomainsUserUserNameColumn;
            _trustedDomainsUserLoginNameColumn = trustedDomainsUserLoginNameColumn;
            _trustedDomainsUserDescriptionColumn = trustedDomainsUserDescriptionColumn;
            _trustedDomainsUserSidColumn = trustedDomainsUserSidColumn;
            // Null when called through the shorter overload.
            _trustedDomainsUserEmailAddressColumn = trustedDomainsUserEMailAddressColumn;
            _trustedDomainsUserIsGroupColumn = trustedDomainsUserIsGroupColumn;
            // Also null when called through the shorter overload.
            _trustedDomainsUserExtraDataColumn = trustedDomainsUserExtraDataColumn;

            _trustedDomainsGroupTable = trustedDomainsGroupTable;
            _trustedDomainsGroupIdColumn = trustedDomainsGroupIdColumn;
            _trustedDomainsGroupEntityIdColumn = trustedDomainsGroupEntityIdColumn;
            _trustedDomainsGroupSubEntityIdColumn = trustedDomainsGroupSubEntityIdColumn;
        }
    }
}
