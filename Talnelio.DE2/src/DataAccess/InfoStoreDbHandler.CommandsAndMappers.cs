/*
 * Persists an info store's executed commands and its property set mappings through DbBoundary,
 * using table and column names held in fields. SaveCommands, UpdateCommands and DeleteCommands
 * each take the pending collection for their kind of change and swap in an empty one. They then
 * insert, update or delete rows, and a command that fails is reported to _failedItemsER and the
 * log rather than kept for a later call. LoadCommands reads the rows back in sequence order and
 * rebuilds command objects by reflection, while SavePropertyMappers does the same swap-and-write
 * for mappings and their property pairs. Every SQL statement is built on first use and cached
 * under a name ending with the store title, and the batch writers share the position, step and
 * _psiRange fields to drive the progress indicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.DataAccess
{
    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        #region Save/Load/Delete commands

        /// <summary>
        /// Inserts one row into the commands table for each newly executed persistent command and
        /// writes the generated identity back to the command's DbId, so UpdateCommands and
        /// DeleteCommands can later address that row. Throws InvalidOperationException before
        /// touching anything when the command table mapping has not been set.
        /// </summary>
        protected virtual void SaveCommands(bool updateStatusBar)
        {
            #region Validation
            if (!_commandDbMappingSet)
                throw new InvalidOperationException();
            #endregion

            // The command running on this thread, if any, owns the progress sub-indicator the loop
            // reports to; with none, position is still advanced but nothing is displayed.
            Command command = CommandManager.ThreadCommand;

            // The cache key carries the store title, so each store gets its own prepared INSERT
            // against its own table and column names.
            string sqlCommandName = "SaveCommandCommand" + _infoStore.Title;

            int dbId = 0;

            // Swapping in a fresh collection before the loop means commands queued while saving
            // land in the new collection for the next call, and commands that fail below are not
            // put back.
            CommandCollection localDirtyCommands = _newExecutedCommands;
            _newExecutedCommands = new CommandCollection();

            foreach (InfoItemCommand infoItemCommand in localDirtyCommands)
            {
                // Progress is reported as _psiRange*position, so for example position 0.2 with
                // _psiRange 50 reports 10.
                if ((command != null) && (command.RequiresProgressStatusIndicator) && updateStatusBar)
                    command.CurrentSubIndicator.Update(_psiRange*position, "Updating commands for " + _infoStore.Title);

                // position advances for every command in the batch, including the ones skipped
                // just below.
                if (updateStatusBar)
                    position += step;

                // Commands that are not IPersistentCommand have no row and simply drop out of the
                // pending batch.
                if (!(infoItemCommand is IPersistentCommand))
                    continue;


                try
                {
                    IPersistentCommand persistentCommand = (IPersistentCommand) infoItemCommand;

                    // For a delete carried out by deployment, the committed item's Id is taken
                    // from fileUrlIdPair, keyed by the item's Url.
                    if (infoItemCommand is DeleteItemCommand)
                    {
                        if (((DeleteItemCommand) infoItemCommand).DeploymentExecutedDeleteCommand)
                        {
                            ((DeleteItemCommand) infoItemCommand).CommitInfoItem.Id =
                                fileUrlIdPair[infoItemCommand.Item.Url];
                        }
                    }

                    // Non-commit commands are stored with commandToCommit true and an empty error
                    // code and failure message.
                    bool commit = infoItemCommand is CommitCommand ? ((CommitCommand) infoItemCommand).Commit : true;

                    // ErrorInfo is stored serialized; LoadCommands restores it with
                    // ErrorInfo.DeSerialize only when the column is non-empty.
                    string errorCode = infoItemCommand is CommitCommand
                                       &&
                                       (((CommitCommand) infoItemCommand).ErrorInfo != null)
                                           ? ((CommitCommand) infoItemCommand).ErrorInfo.Serialize()
                                           : "";

                    string failureMessage = infoItemCommand is CommitCommand
                                                ? ((CommitCommand)infoItemCommand).FailureMessage
                                                : string.Empty;

                    // Command state is serialized to XML and stored as UTF-8 bytes in the extra
                    // data column; LoadCommands reverses this and prefers it over the parameters
                    // table.
                    byte[] extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new CommandExtraData((IPersistentCommand) infoItemCommand)));


                    // The INSERT is built and its parameters added only on the first call for this
                    // store; later calls reuse the cached command and only reset parameter values.
                    IDbCommand sqlCmd = DbBoundary.TryGetDataCommand(sqlCommandName);
                    if (sqlCmd == null)
                    {
                        string sql = string.Format(
                            "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) " +
                            "VALUES ( @type, @seq, @commandToCommit, @errorCode , @failureMessage, @extraData)",
                            _commandsTable, _commandTypeColumn, _commandSeqColumn, _commandToCommitColumn,
                            _commandErrorCodeColumn, _commandFailureMessageColumn, _commandExtraDataColumn);

                        sqlCmd = DbBoundary.CreateDataCommand(sql);

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandTypeColumn, "@type"));

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandSeqColumn, "@seq"));

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandToCommitColumn, "@commandToCommit"));

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandErrorCodeColumn, "@errorCode"));

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandFailureMessageColumn, "@failureMessage"));

                        sqlCmd.Parameters.Add(
                            DbBoundary.CreateDataParameter(_commandExtraDataColumn, "@extraData"));

                        DbBoundary.AddCommandToCache(sqlCommandName, sqlCmd);
                    }

                    // The type is stored by its short class name, which LoadCommands passes to
                    // GetCommandType to create the instance again.
                    DbBoundary.SetDataParameterValue(sqlCmd, "@type", ((IPersistentCommand) infoItemCommand).GetType().Name);

                    // The sequence is the command's current position among the store's executed
                    // commands; UpdateCommands rewrites it later if the order changes.
                    DbBoundary.SetDataParameterValue(sqlCmd, "@seq", _infoStore.GetExecutedCommandSequence(persistentCommand));

                    DbBoundary.SetDataParameterValue(sqlCmd, "@commandToCommit", commit);

                    DbBoundary.SetDataParameterValue(sqlCmd, "@errorCode", errorCode);

                    DbBoundary.SetDataParameterValue(sqlCmd, "@failureMessage", failureMessage);

                    DbBoundary.SetDataParameterValue(sqlCmd, "@extraData", extraData);

                    sqlCmd.ExecuteNonQuery();

                    // The identity is fetched right after this INSERT and before the next one, so
                    // the command gets the id of its own row.
                    dbId = DbBoundary.SelectIdentity(); // actual Id

                    ((IPersistentCommand)infoItemCommand).DbId  = dbId; // Don't wait for reload
                }
                catch (Exception ex)
                {
                    // Builds a label of the type name followed by the command's parameters, for
                    // example "TypeName: a, null, 3". Any exception while formatting is swallowed,
                    // so reporting the original failure cannot itself fail.
                    string commandName = infoItemCommand.GetType().Name;

                    try
                    {
                        commandName += ": ";
                        object[] arguments = infoItemCommand.GetParameters()?.ToArray();
                        if (arguments != null)
                        {
                            foreach (object arg in arguments)
                            {
                                commandName += arg == null ? "null" : arg.ToString();
                                commandName += ", ";
                            }
                            // TrimEnd removes the trailing ", " left by the loop; with an empty
                            // parameter list the label becomes "TypeName:".
                            commandName = commandName.TrimEnd(',', ' ');
                        }
                    }
                    catch
                    {
                    }

                    // The failure goes both to this run's execution report and to the error log
                    // with the exception, and the loop continues with the next command.
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving command {0}",
                                            commandName);

                    Log.WriteLine(LogLevel.Error, LogName, "SaveCommands: Failed saving command {0} to DB", commandName, ex);
                }
                dbId++;
            }
        }

        /// <summary>
        /// Writes back changes to commands that already have rows: the commit flag, error, failure
        /// message and extra data of modified commit commands, and removal of their
        /// parameters-table rows. Outside a commit, it also rewrites the sequence of any executed
        /// command whose in-memory order differs from the stored one. Relies on DbId having been
        /// set by SaveCommands or LoadCommands.
        /// </summary>
        protected void UpdateCommands(bool updateStatusBar)
        {
            Command command = CommandManager.ThreadCommand;

            // Same swap as SaveCommands: changes queued during this call wait for the next one,
            // and failed ones are not requeued.
            CommandCollection localDirtyCommands = _modifiedCommands;
            _modifiedCommands = new CommandCollection();

            string sqlUpdateCommandCommandName = "UpdateCommandToCommitCommand" + _infoStore.Title;

            string sqlDeleteCommandParameterCommandName = "DeleteCommandFromParametersTableCommand" + _infoStore.Title;

            // Both statements are looked up before the loop; the delete statement shares its cache
            // key with DeleteCommands and DeleteCommand, so whichever runs first builds it.
            IDbCommand updateSqlCmd = DbBoundary.TryGetDataCommand(sqlUpdateCommandCommandName);
            IDbCommand deleteSqlCmd = DbBoundary.TryGetDataCommand(sqlDeleteCommandParameterCommandName);

            if (updateSqlCmd == null)
            {
                // Rows are matched by the id column against the command's DbId.
                string sql = string.Format(
                                            "UPDATE {0} SET {1} = @commandToCommit, {2} = @errorCode, {3} = @failureMessage, {4}=@extraData WHERE {5} = @id",
                   _commandsTable, _commandToCommitColumn, _commandErrorCodeColumn, _commandFailureMessageColumn, _commandExtraDataColumn, _commandIdColumn);

                updateSqlCmd = DbBoundary.CreateDataCommand(sql);

                updateSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandToCommitColumn, "@commandToCommit"));

                updateSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandErrorCodeColumn, "@errorCode"));

                updateSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandIdColumn, "@id"));

                updateSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandFailureMessageColumn, "@failureMessage"));

                updateSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandExtraDataColumn, "@extraData"));

                DbBoundary.AddCommandToCache(sqlUpdateCommandCommandName, updateSqlCmd);
            }

            if (deleteSqlCmd == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _commandParametersTable,
                                           _commandParameterCommandIdColumn);

                deleteSqlCmd = DbBoundary.CreateDataCommand(sql);

                deleteSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandParameterCommandIdColumn, "@id"));

                DbBoundary.AddCommandToCache(sqlDeleteCommandParameterCommandName, deleteSqlCmd);
            }

            foreach (Command modifiedCommand in localDirtyCommands)
            {
                if ((command != null) && (command.RequiresProgressStatusIndicator) && updateStatusBar)
                    command.CurrentSubIndicator.Update(_psiRange * position, "Updating commands for " + _infoStore.Title);

                if (updateStatusBar)
                    position += step;

                // Only InfoItemCommand instances are written; other commands in the batch are
                // skipped after still advancing progress.
                if (!(modifiedCommand is InfoItemCommand))
                    continue;

                try
                {
                    // Only commit commands carry a commit flag, error and failure message, so only
                    // they get the UPDATE; extra data is re-serialized from the command's current
                    // state.
                    CommitCommand commitCommand = modifiedCommand as CommitCommand;
                    if (commitCommand != null)
                    {
                        string errorCode = (commitCommand.ErrorInfo != null)
                                               ? commitCommand.ErrorInfo.Serialize()
                                               : "";

                        byte[] extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new CommandExtraData((IPersistentCommand) modifiedCommand)));


                        DbBoundary.SetDataParameterValue(updateSqlCmd, "@commandToCommit", commitCommand.Commit);

                        DbBoundary.SetDataParameterValue(updateSqlCmd, "@errorCode", errorCode);

                        DbBoundary.SetDataParameterValue(updateSqlCmd, "@id", ((IPersistentCommand) modifiedCommand).DbId);
                        
                        DbBoundary.SetDataParameterValue(updateSqlCmd, "@failureMessage", commitCommand.FailureMessage);

                        DbBoundary.SetDataParameterValue(updateSqlCmd, "@extraData", extraData);
                        
                        updateSqlCmd.ExecuteNonQuery();
                    }
                    
                    //Remove all extra data rows
                    DbBoundary.SetDataParameterValue(deleteSqlCmd, "@id", ((IPersistentCommand) modifiedCommand).DbId);
                    // Runs for every InfoItemCommand in the batch, commit or not. LoadCommands
                    // falls back to the parameters table only when the extra data column is null.
                    deleteSqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string commandName = modifiedCommand.GetType().Name;

                    try
                    {
                        commandName += ": ";
                        // The label here uses the Parameters property, where SaveCommands uses
                        // GetParameters().
                        object[] arguments = modifiedCommand.Parameters?.ToArray();
                        if (arguments != null)
                        {
                            foreach (object arg in arguments)
                            {
                                commandName += arg == null ? "null" : arg.ToString();
                                commandName += ", ";
                            }
                            commandName = commandName.TrimEnd(',', ' ');
                        }
                    }
                    catch
                    {
                    }

                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating command {0}",
                        commandName);

                    Log.WriteLine(LogLevel.Error, LogName, "UpdateCommands: Failed updating command {0} to DB", commandName, ex);
                }
            }

            if (!_infoStore.IsCommitting)
            {
                // When not committing, update command order in commands table

                // Get a copy of the executed commands
                Dictionary<int, Command> dbIdToCommandMap = new Dictionary<int, Command>();
                // Works on a clone so the executed collection can change while the reader is open.
                // Commands that share a DbId, for example two unsaved commands both with DbId 0,
                // keep only the last one in the map.
                foreach (Command command1 in CloneCollection(_infoStore.ExecutedCommands))
                {
                    // Only persistent commands have a DbId to match against table rows.
                    if (command1 is IPersistentCommand)
                    {
                        dbIdToCommandMap[((IPersistentCommand)command1).DbId] = command1;
                    }
                }

                // Iterate the command rows in DB and add all the commands that changed order
                List<Command> commandsWithChangedSequence = new List<Command>();

                // Same cache key and SELECT as LoadCommands, so whichever runs first builds the
                // statement.
                string sqlSelectCommandCommandName = "SelectCommandOrderBySeqCommand" + _infoStore.Title;
                IDbCommand selectSqlCmd = DbBoundary.TryGetDataCommand(sqlSelectCommandCommandName);

                if (selectSqlCmd == null)
                {
                    string sql = string.Format("SELECT * FROM {0} ORDER BY {1}", _commandsTable, _commandSeqColumn);
                    selectSqlCmd = DbBoundary.CreateDataCommand(sql);
                    DbBoundary.AddCommandToCache(sqlSelectCommandCommandName, selectSqlCmd);
                }

                // Changed commands are only collected while the reader is open; the UPDATEs run
                // after it is disposed, so no second command executes on the connection during the
                // read.
                using (IDataReader dataReader = selectSqlCmd.ExecuteReader())
                {
                    // Column positions are looked up once by name, so the column order of SELECT *
                    // does not matter.
                    int idOridinal = dataReader.GetOrdinal(_commandIdColumn.ColumnName);
                    int seqOridinal = dataReader.GetOrdinal(_commandSeqColumn.ColumnName);

                    while (dataReader.Read())
                    {
                        int id = dataReader.GetInt32(idOridinal);

                        Command executedCommand;
                        // Rows whose id matches no executed command are left unchanged.
                        if (dbIdToCommandMap.TryGetValue(id, out executedCommand))
                        {
                            if (executedCommand != null)
                            {
                                double seqInDb = dataReader.GetDouble(seqOridinal);
                                double seqInMemory = _infoStore.GetExecutedCommandSequence((IPersistentCommand) executedCommand);

                                // Sequences are compared exactly as doubles. For example, DbId 5
                                // stored with 2.0 but now at 1.0 in memory is queued, while a
                                // command at 3.0 in both places is not.
                                if (seqInDb != seqInMemory)
                                {
                                    commandsWithChangedSequence.Add(executedCommand);
                                }
                            }
                        }
                    }
                }

                // Update the changed command rows in DB

                string sqlUpdateCommandSeqCommandName = "UpdateCommandSeqCommand" + _infoStore.Title;
                // Built once per store and cached like the other statements; only seq and id are
                // bound.
                IDbCommand upateSeqSqlCmd = DbBoundary.TryGetDataCommand(sqlUpdateCommandSeqCommandName);

                if (upateSeqSqlCmd == null)
                {
                    string sql = string.Format("UPDATE {0} SET {1} = @seq WHERE {2} = @id", _commandsTable,
                                               _commandSeqColumn,
                                               _commandIdColumn);

                    upateSeqSqlCmd = DbBoundary.CreateDataCommand(sql);

                    upateSeqSqlCmd.Parameters.Add(
                        DbBoundary.CreateDataParameter(_commandSeqColumn, "@seq"));

                    upateSeqSqlCmd.Parameters.Add(
                        DbBoundary.CreateDataParameter(_commandIdColumn, "@id"));

                    DbBoundary.AddCommandToCache(sqlUpdateCommandSeqCommandName, upateSeqSqlCmd);
                }

                foreach (IPersistentCommand changedCommand in commandsWithChangedSequence)
                {
                    // The current in-memory sequence is read again here rather than reusing the
                    // value compared above.
                    DbBoundary.SetDataParameterValue(upateSeqSqlCmd, "@seq", _infoStore.GetExecutedCommandSequence(changedCommand));

                    DbBoundary.SetDataParameterValue(upateSeqSqlCmd, "@id", changedCommand.DbId);

                    upateSeqSqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the rows of each command queued for deletion, parameter rows first and then the
        /// command row. Each command runs in its own try, so one failure does not stop the rest.
        /// Unlike DeleteCommand, the two deletes are not wrapped in a transaction.
        /// </summary>
        protected void DeleteCommands(bool updateStatusBar)
        {
            Command command = CommandManager.ThreadCommand;

            // Same swap as the other batch writers; deletions that fail are not requeued.
            CommandCollection localDirtyCommands = _deletedCommands;
            _deletedCommands = new CommandCollection();

            // This cache key is shared with UpdateCommands and DeleteCommand, which all use the
            // parameter name "@id".
            string sqlDeleteCommandParameterCommandName = "DeleteCommandFromParametersTableCommand" + _infoStore.Title;
            IDbCommand deleteParameterSqlCmd = DbBoundary.TryGetDataCommand(sqlDeleteCommandParameterCommandName);

            if (deleteParameterSqlCmd == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _commandParametersTable,
                                           _commandParameterCommandIdColumn);

                deleteParameterSqlCmd = DbBoundary.CreateDataCommand(sql);

                deleteParameterSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandParameterCommandIdColumn, "@id"));

                DbBoundary.AddCommandToCache(sqlDeleteCommandParameterCommandName, deleteParameterSqlCmd);
            }

            // Built once and cached; DeleteCommand uses the same key and statement.
            string sqlDeleteCommandCommandName = "DeleteCommandFromCommandsTableCommand" + _infoStore.Title;
            IDbCommand deleteCommandSqlCmd = DbBoundary.TryGetDataCommand(sqlDeleteCommandCommandName);

            if (deleteCommandSqlCmd == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _commandsTable, _commandIdColumn);

                deleteCommandSqlCmd = DbBoundary.CreateDataCommand(sql);

                deleteCommandSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandIdColumn, "@id"));

                DbBoundary.AddCommandToCache(sqlDeleteCommandCommandName, deleteCommandSqlCmd);
            }

            foreach (Command deletedCommand in localDirtyCommands)
            {
                if ((command != null) && (command.RequiresProgressStatusIndicator) && updateStatusBar)
                    command.CurrentSubIndicator.Update(_psiRange * position, "Updating commands for " + _infoStore.Title);

                if (updateStatusBar)
                    position += step;

                try
                {
                    // The mapping check sits inside the try, so with no mapping each command is
                    // reported as a failure instead of the whole call throwing.
                    if (!_commandDbMappingSet)
                        throw new InvalidOperationException();

                    if (!(deletedCommand is IPersistentCommand))
                        continue;

                    // DbId 0 means the command was never saved, so there is no row to delete.
                    if (((IPersistentCommand) deletedCommand).DbId == 0)
                        continue;

                    // Parameter rows reference the command id, so they are removed before the
                    // command row itself.
                    DbBoundary.SetDataParameterValue(deleteParameterSqlCmd, "@id", ((IPersistentCommand) deletedCommand).DbId);

                    deleteParameterSqlCmd.ExecuteNonQuery();

                    DbBoundary.SetDataParameterValue(deleteCommandSqlCmd, "@id", ((IPersistentCommand)deletedCommand).DbId);

                    deleteCommandSqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string commandName = deletedCommand.GetType().Name;

                    try
                    {
                        commandName += ": ";
                        object[] arguments = deletedCommand.Parameters?.ToArray();
                        if (arguments != null)
                        {
                            foreach (object arg in arguments)
                            {
                                commandName += arg == null ? "null" : arg.ToString();
                                commandName += ", ";
                            }
                            commandName = commandName.TrimEnd(',', ' ');
                        }
                    }
                    catch
                    {
                    }

                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed removing command: {0}",
                                            commandName);

                    Log.WriteLine(LogLevel.Error, LogName, "DeleteCommands: Failed deleting command {0} from DB", commandName, ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the store's executed commands from the commands table in stored sequence order
        /// and registers each one through AddCommandExecuted. Each row's type name is resolved by
        /// GetCommandType and instantiated with its parameterless constructor. Its properties come
        /// from the extra data XML when present, otherwise from the parameters table. A failing row
        /// is reported and skipped, and a stop signal on the thread's progress sub-indicator ends
        /// loading early, keeping the commands already added.
        /// </summary>
        protected virtual void LoadCommands()
        {
            _progressStatusIndicator.Status = "Loading commands for " + _infoStore.Title;

            #region Validation
            // Throws to the caller after the status text is set but before any query runs.
            if (!_commandDbMappingSet)
                throw new InvalidOperationException();
            #endregion

            // The cache key carries the store title, so each store builds its own SELECT against
            // its own table and column names.
            IDbCommand selectParameterSqlCmd = DbBoundary.TryGetDataCommand("SelectCommandParametersCommand" + _infoStore.Title);
            // The parameters query returns sequence then value, ordered by sequence, so column
            // index 1 below is the value and arguments come back in stored order.
            if (selectParameterSqlCmd == null)
            {
                string sql = string.Format("SELECT {0}, {1} FROM {2} WHERE {3}=@commandId ORDER BY {0}",
                                        _commandParameterSequenceColumn, _commandParameterValueColumn,
                                        _commandParametersTable, _commandParameterCommandIdColumn);

                selectParameterSqlCmd = DbBoundary.CreateDataCommand(sql);

                selectParameterSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_commandParameterCommandIdColumn, "@commandId"));

                DbBoundary.AddCommandToCache("SelectCommandParametersCommand" + _infoStore.Title, selectParameterSqlCmd);
            }

            string selectCommandCommandName = "SelectCommandOrderBySeqCommand" + _infoStore.Title;
            IDbCommand selectCommandSqlCmd = DbBoundary.TryGetDataCommand(selectCommandCommandName);

            if (selectCommandSqlCmd == null)
            {
                string sql = string.Format("SELECT * FROM {0} ORDER BY {1}", _commandsTable, _commandSeqColumn);
                selectCommandSqlCmd = DbBoundary.CreateDataCommand(sql);
                DbBoundary.AddCommandToCache(selectCommandCommandName, selectCommandSqlCmd);
            }

            // Rows arrive ordered by the sequence column, so commands are added to the store in
            // their saved order.
            using (IDataReader dataReader = selectCommandSqlCmd.ExecuteReader())
            {
                Command command = CommandManager.ThreadCommand;

                int idOrdinal = dataReader.GetOrdinal(_commandIdColumn.ColumnName);
                int typeOrdinal = dataReader.GetOrdinal(_commandTypeColumn.ColumnName);
                int errorCodecOrdinal = dataReader.GetOrdinal(_commandErrorCodeColumn.ColumnName);
                int commitOrdinal = dataReader.GetOrdinal(_commandToCommitColumn.ColumnName);
                int failureMessagecOrdinal = dataReader.GetOrdinal(_commandFailureMessageColumn.ColumnName);
                int extraDataOrdinal = dataReader.GetOrdinal(_commandExtraDataColumn.ColumnName);

                while (dataReader.Read())
                {
                    // Checked before every row; returning here keeps the commands already added
                    // and skips the rest.
                    if ((command != null) && (command.RequiresProgressStatusIndicator) && command.CurrentSubIndicator.StopSignaled)
                        return;

                    // Declared outside the try so the catch can name the failing row; if the
                    // failure happens before the type column is read, the label is "Unknown
                    // command".
                    string commandTypeName = null;
                    object[] arguments = null;

                    try
                    {
                        int commandId = dataReader.GetInt32(idOrdinal);
                        commandTypeName = dataReader.GetString(typeOrdinal);
                        // Error code, failure message and extra data may be NULL in the table,
                        // while the type name and commit flag are read without a NULL check.
                        string errorCode = dataReader.IsDBNull(errorCodecOrdinal) ? null : dataReader.GetString(errorCodecOrdinal);
                        bool commit = dataReader.GetBoolean(commitOrdinal);
                        string failureMessage = dataReader.IsDBNull(failureMessagecOrdinal) ? null : dataReader.GetString(failureMessagecOrdinal);
                        byte[] extraData = dataReader.IsDBNull(extraDataOrdinal) ? null : (dataReader.GetValue(extraDataOrdinal)) as byte[];

                        // The stored short type name is mapped back to a Type by GetCommandType;
                        // Activator.CreateInstance needs a public parameterless constructor and
                        // throws if the type is null or has none.
                        Command infoItemCommand = (Command) Activator.CreateInstance(GetCommandType(commandTypeName));

                        ArrayList arguments1;

                        // Rows written by SaveCommands always carry extra data; rows without it
                        // fall back to one string per parameters-table row.
                        if (extraData != null)
                        {
                            arguments1 = Utils.DeserializeFromXml<CommandExtraData>(Encoding.UTF8.GetString(extraData)).Properties;
                        }
                        else
                        {
                            // Parameters are looked up by this row's own id.
                            DbBoundary.SetDataParameterValue(selectParameterSqlCmd, "@commandId", commandId);

                            using (IDataReader parameterDataReader = selectParameterSqlCmd.ExecuteReader())
                            {
                                arguments1 = new ArrayList();

                                while (parameterDataReader.Read())
                                {
                                    string serializedArg = parameterDataReader.GetString(1);
                                    arguments1.Add(serializedArg);
                                }
                            }
                        }

                        ((IPersistentCommand) infoItemCommand).SetProperties(arguments1, (IItemContainer) this);

                        // Commit state is restored only for commit commands; an empty or NULL
                        // error code or failure message leaves that field as construction and
                        // SetProperties left it.
                        CommitCommand commitCmd = infoItemCommand as CommitCommand;

                        if (commitCmd != null)
                        {
                            if (!string.IsNullOrEmpty(errorCode))
                                commitCmd.ErrorInfo = ErrorInfo.DeSerialize(errorCode);

                            commitCmd.Commit = commit;

                            if (!string.IsNullOrEmpty(failureMessage))
                                commitCmd.FailureMessage = failureMessage;
                        }

                        // A DeleteItemCommand is cast to CommitCommand here to restore its
                        // deployment phase data from the same argument list.
                        if (infoItemCommand is DeleteItemCommand)
                        {
                            ((infoItemCommand) as CommitCommand).SetDeploymentPhaseInformation(arguments1);
                        }

                        ((IPersistentCommand) infoItemCommand).DbId = commandId;

                        ((IPersistentCommand) infoItemCommand).DbId = commandId;

                        // DbId is set before registration, so UpdateCommands and DeleteCommands
                        // can later address this row.
                        _infoStore.AddCommandExecuted((IPersistentCommand) infoItemCommand);
                    }
                    catch (Exception ex)
                    {
                        string commandName = commandTypeName ?? "Unknown command";

                        try
                        {
                            if ((arguments != null) && (arguments.Length > 0))
                            {
                                commandName += ": ";
                                foreach (object arg in arguments)
                                {
                                    commandName += arg == null ? "null" : arg.ToString();
                                    commandName += ", ";
                                }
                                commandName = commandName.TrimEnd(',', ' ');
                            }
                        }
                        catch
                        {
                        }

                        // A failed row is reported and logged, and reading continues with the next
                        // row.
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading command: {0}",
                                                commandName);

                        Log.WriteLine(LogLevel.Error, LogName, "LoadCommands: Failed loading command '{0}' from DB.",
                                      commandName, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one saved command and its parameter rows inside one transaction. Unsaved
        /// commands with DbId 0 and non-persistent commands are ignored. On failure the
        /// transaction is rolled back, and the failure is logged and reported.
        /// </summary>
        protected virtual void DeleteCommand(InfoItemCommand command)
        {
            #region Validation
            // Validation throws to the caller before any transaction is opened; that exception is
            // not caught below.
            if (!_commandDbMappingSet)
                throw new InvalidOperationException();
            #endregion

            if (!(command is IPersistentCommand))
                return;

            if (((IPersistentCommand) command).DbId == 0)
                return;

            // Both deletes run inside this transaction, so either both sets of rows go or, on any
            // failure, the rollback keeps both.
            DbBoundary.BeginTransaction();

            try
            {
                string sqlDeleteCommandParameterCommandName = "DeleteCommandFromParametersTableCommand" + _infoStore.Title;
                IDbCommand deleteParameterSqlCmd = DbBoundary.TryGetDataCommand(sqlDeleteCommandParameterCommandName);

                if (deleteParameterSqlCmd == null)
                {
                    // Uses the cache key shared with DeleteCommands and UpdateCommands, with the
                    // same parameter named "@id".
                    string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _commandParametersTable, _commandParameterCommandIdColumn);

                    deleteParameterSqlCmd = DbBoundary.CreateDataCommand(sql);

                    deleteParameterSqlCmd.Parameters.Add(
                        DbBoundary.CreateDataParameter(_commandParameterCommandIdColumn, "@id"));

                    DbBoundary.AddCommandToCache(sqlDeleteCommandParameterCommandName, deleteParameterSqlCmd);
                }

                DbBoundary.SetDataParameterValue(deleteParameterSqlCmd, "@id", ((IPersistentCommand) command).DbId);

                // Parameter rows go first, as in DeleteCommands, before the command row they
                // reference.
                deleteParameterSqlCmd.ExecuteNonQuery();

                string sqlDeleteCommandCommandName = "DeleteCommandFromCommandsTableCommand" + _infoStore.Title;
                IDbCommand deleteCommandSqlCmd = DbBoundary.TryGetDataCommand(sqlDeleteCommandCommandName);

                if (deleteCommandSqlCmd == null)
                {
                    string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _commandsTable,
                                               _commandIdColumn);

                    deleteCommandSqlCmd = DbBoundary.CreateDataCommand(sql);

                    deleteCommandSqlCmd.Parameters.Add(
                        DbBoundary.CreateDataParameter(_commandIdColumn, "@id"));

                    DbBoundary.AddCommandToCache(sqlDeleteCommandCommandName, deleteCommandSqlCmd);
                }

                DbBoundary.SetDataParameterValue(deleteCommandSqlCmd, "@id", ((IPersistentCommand)command).DbId);

                deleteCommandSqlCmd.ExecuteNonQuery();

                // Committed only after both deletes have succeeded.
                DbBoundary.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Rollback happens first, then the failure is reported and logged; nothing is
                // rethrown.
                DbBoundary.RollbackTransaction();

                string commandName = command.GetType().Name;

                try
                {
                    commandName += ": ";
                    object[] arguments = command.Parameters?.ToArray();
                    if (arguments != null)
                    {
                        foreach (object arg in arguments)
                        {
                            commandName += arg == null ? "null" : arg.ToString();
                            commandName += ", ";
                        }
                        commandName = commandName.TrimEnd(',', ' ');
                    }
                }
                catch
                {
                }

                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed removing command: {0}",
                                        commandName);

                Log.WriteLine(LogLevel.Error, LogName, "DeleteCommand: Failed deleting command {0} from DB", commandName, ex);
            }
        }

        /// <summary>
        /// Maps a stored type name to a Type. The base handler knows only InfoItem by its short
        /// name and returns null for any other name; derived handlers can override this to add
        /// types.
        /// </summary>
        protected virtual Type GetPermissionType(string typeName)
        {
            if (typeof(InfoItem).Name == typeName)
                return typeof(InfoItem);

            return null;
        }

        /// <summary>
        /// The base handler knows no composite types and always returns null; derived handlers
        /// override this to resolve names.
        /// </summary>
        protected virtual Type GetCompositeType(string compositeTypeName)
        {
            return null;
        }

        #endregion

        #region Save/Update/Load/Delete PropertyMapper
        /// <summary>
        /// Writes each queued property mapping change: new or modified mappings get a fresh mapper
        /// row plus one row per property pair, and deleted ones are removed through DeleteMapper. A
        /// modified mapping is deleted first and then inserted again, so it receives a new Id. Each
        /// mapping and each pair is written in its own try, so failures are reported and logged
        /// without stopping the rest.
        /// </summary>
        protected void SavePropertyMappers(bool updateStatusBar)
        {
            Command command = CommandManager.ThreadCommand;

            _progressStatusIndicator.Status = "Updating property mappings for " + _infoStore.Title;

            // Cached per store title, like the command statements.
            string sqlInsertMapperCommandName = "InsertPropertyMapperCommand" + _infoStore.Title;
            string sqlInsertMapperPairCommandName = "InsertPropertyMapperPairCommand" + _infoStore.Title;

            IDbCommand mapperSqlCmd = DbBoundary.TryGetDataCommand(sqlInsertMapperCommandName);
            IDbCommand mapperPairSqlCmd = DbBoundary.TryGetDataCommand(sqlInsertMapperPairCommandName);

            if (mapperSqlCmd == null)
            {
                string sql = string.Format("INSERT INTO {0} ({1}, {2}, {3}) " +
                                           "VALUES (@mapperStoreType, @mapperSourceSetId, @mapperTargetSetId)",
                                           _propertyMappersTable, _propertyMapperSourceStoreTypeColumn, _propertyMapperSourceSetIdColumn,
                                           _propertyMapperTargetSetIdColumn);

                mapperSqlCmd = DbBoundary.CreateDataCommand(sql);

                mapperSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyMapperSourceStoreTypeColumn, "@mapperStoreType"));

                mapperSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyMapperSourceSetIdColumn, "@mapperSourceSetId"));

                mapperSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyMapperTargetSetIdColumn, "@mapperTargetSetId"));

                DbBoundary.AddCommandToCache(sqlInsertMapperCommandName, mapperSqlCmd);
            }

            if (mapperPairSqlCmd == null)
            {
                string sql = string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES " +
                                           "(@pairMapperId, @pairSourcePropertyId, @pairTargetPropertyId)",
                                           _propertyPairsTable, _propertyPairMapperIdColumn, _propertyPairSourcePropertyIdColumn,
                                           _propertyPairTargetPropertyIdColumn);

                mapperPairSqlCmd = DbBoundary.CreateDataCommand(sql);

                mapperPairSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyPairMapperIdColumn, "@pairMapperId"));

                mapperPairSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyPairSourcePropertyIdColumn, "@pairSourcePropertyId"));

                mapperPairSqlCmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_propertyPairTargetPropertyIdColumn, "@pairTargetPropertyId"));

                DbBoundary.AddCommandToCache(sqlInsertMapperPairCommandName, mapperPairSqlCmd);
            }

            // Swapped before the loop like the command collections; changes queued while saving
            // wait for the next call, and failed ones are not requeued.
            Dictionary<PropertyMapping, ModificationType> localMapperList = _modifiedMappers;
            _modifiedMappers = new Dictionary<PropertyMapping, ModificationType>();

            foreach (KeyValuePair<PropertyMapping, ModificationType> pair in localMapperList)
            {
                PropertyMapping newMapper = pair.Key;
                ModificationType mt = pair.Value;

                if ((command != null) && (command.RequiresProgressStatusIndicator) && updateStatusBar)
                    command.CurrentSubIndicator.Update(_psiRange * position, "Updating property mappings for " + _infoStore.Title);

                if (updateStatusBar)
                    position += step;

                try
                {
                    #region Process By ModificationType

                    switch (mt)
                    {
                        case ModificationType.New:
                        case ModificationType.Modified:

                            #region NEW OR MODIFIED

                            // A non-zero Id means the mapping already has rows; they are removed
                            // and the mapping is inserted again as new. Because the checks below
                            // run after this delete, a modified mapping that is now empty or maps
                            // within one store ends up removed.
                            if (newMapper.Id != 0) // modified
                                DeleteMapper(newMapper);

                            #region Validation - MUST have entries
                            // This continue applies to the outer foreach, so an empty mapping
                            // writes nothing.
                            if (newMapper.Count <= 0)
                                continue;
                            #endregion

                            #region Validation - SourceStore != TargetStore
                            // Mappings whose source and target sets belong to the same info store
                            // are not stored.
                            if (newMapper.SourceSet.InfoStore == newMapper.TargetSet.InfoStore)
                                continue;
                            #endregion

                            // The source store is stored by the short name of its runtime type.
                            DbBoundary.SetDataParameterValue(mapperSqlCmd, "@mapperStoreType", newMapper.SourceSet.InfoStore.GetType().Name);

                            DbBoundary.SetDataParameterValue(mapperSqlCmd, "@mapperSourceSetId", newMapper.SourceSet.Id);

                            DbBoundary.SetDataParameterValue(mapperSqlCmd, "@mapperTargetSetId", newMapper.TargetSet.Id);

                            mapperSqlCmd.ExecuteNonQuery();

                            // Update map db id's
                            int dbId = DbBoundary.SelectIdentity();

                            // The new identity becomes the mapping's Id and is registered in
                            // _idToPropertyMapper, and the pair rows below reference it.
                            newMapper.Id = dbId;

                            _idToPropertyMapper.Add(dbId, newMapper); // because included in this method

                            // Each pair is inserted separately. A failing pair is reported with
                            // the display and internal names of both properties, and the remaining
                            // pairs are still written under the same mapper row.
                            foreach (PropertyPair mapperPair in newMapper)
                            {
                                try
                                {
                                    DbBoundary.SetDataParameterValue(mapperPairSqlCmd, "@pairMapperId", newMapper.Id);

                                    DbBoundary.SetDataParameterValue(mapperPairSqlCmd, "@pairSourcePropertyId", mapperPair.Source.Id);

                                    DbBoundary.SetDataParameterValue(mapperPairSqlCmd, "@pairTargetPropertyId", mapperPair.Target.Id);

                                    mapperPairSqlCmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    string failedPairDescription =
                                        string.Format("'{0}' ({1}) to '{2}' ({3})",
                                                      mapperPair.Source.DisplayName, mapperPair.Source.Name,
                                                      mapperPair.Target.DisplayName, mapperPair.Target.Name);

                                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving property mapper pair: {0}", failedPairDescription);

                                    Log.WriteLine(LogLevel.Error, LogName, "SavePropertyMappers: Failed saving property mapper pair {0} to DB", failedPairDescription, ex);
                                }
                            }

                            #endregion

                            break;

                        // Deleted mappings are removed through DeleteMapper; ModificationType
                        // values with no case here are left untouched.
                        case ModificationType.Deleted:

                            #region REMOVED

                            DeleteMapper(newMapper);

                            #endregion

                            break;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // The label is built from the source and target set names for the report and
                    // the log.
                    string failedMapperName =
                            string.Format("'{0}' to '{1}')",
                                          newMapper.SourceSet.Name, newMapper.TargetSet.Name);

                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating property set mapper: {0}", failedMapperName);

                    Log.WriteLine(LogLevel.Error, LogName, "SavePropertyMappers: Failed saving property set mapper {0} to DB", failedMapperName, ex);
                }
            }
        }
        #endregion
    }
}
