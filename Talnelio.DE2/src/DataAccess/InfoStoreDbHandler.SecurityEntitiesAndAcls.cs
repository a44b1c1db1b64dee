/*
 * Persists and reloads an info store's security model: users and groups, group membership, access
 * control lists, and permissions and roles. Every database method follows the same pattern: it
 * fetches a command cached under a key ending in the info store title, or builds and caches it on
 * first use, then sets parameter values and executes it. Loading has a required order:
 * LoadSecurityEntities fills _idToSecurityEntity and then calls LoadGroups, which resolves
 * membership rows through that map, and LoadPermissions loads permissions before roles so role
 * masks can be matched against them. ACL entries are stored as a compact XML blob built by
 * BuildAclEntriesXml, with masks as semicolon-separated numbers. Failures on single rows or
 * members go to _failedItemsER and the log, and the surrounding loop carries on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.DataAccess
{
    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        #region protected methods

        /// <summary>
        /// Rewrites every stored column of an existing user or group row, matched by its database
        /// id.
        /// </summary>
        protected void ModifySecurityEntity(SecurityEntity entity)
        {
            // An id of 0 means the entity has no row yet, so there is nothing to update.
            if (entity.Id == 0)
                throw new DEUnexpectedException("entity.Id");

            // The key includes the info store title because the SQL text embeds this handler's
            // table and column names, so each store keeps its own cached command.
            string cmdKey = "UpdateSecurityEntityCommand" + this._infoStore.Title;
            // When the command is already cached it keeps its parameter objects, so later calls
            // skip straight to assigning values.
            IDbCommand modifySecEntitiesCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (modifySecEntitiesCmd == null)
            {
                string query = string.Format("UPDATE {0} SET {1} = @userName, {2} = @loginName, {3} = @description, {4} = @sid, {5} = @isGroup, {6}=@email WHERE {7} = @entityId",
                    this._trustedDomainsUsersTable, this._trustedDomainsUserUserNameColumn, this._trustedDomainsUserLoginNameColumn, this._trustedDomainsUserDescriptionColumn,
                    this._trustedDomainsUserSidColumn, this._trustedDomainsUserIsGroupColumn, this._trustedDomainsUserEmailAddressColumn, this._trustedDomainsUserIDColumn);

                modifySecEntitiesCmd = this.DbBoundary.CreateDataCommand(query);
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserUserNameColumn, "@userName"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserLoginNameColumn, "@loginName"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserDescriptionColumn, "@description"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserSidColumn, "@sid"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserIsGroupColumn, "@isGroup"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserIDColumn, "@entityId"));
                modifySecEntitiesCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsUserEmailAddressColumn, "@email"));
                this.DbBoundary.AddCommandToCache(cmdKey, modifySecEntitiesCmd);
            }

            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@userName", entity.DisplayName);
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@loginName", entity.Name);
            // Only a Group has a description and only a User has an email; any other entity type
            // writes empty strings into both columns.
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@description", (entity is Group) ? ((Group)entity).Description : string.Empty);
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@sid", entity.Uid);
            // The is-group flag is derived from the runtime type, which is the same flag
            // LoadSecurityEntities reads to choose between CreateUser and CreateGroup.
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@isGroup", entity is Group);
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@entityId", entity.Id);
            DbBoundary.SetDataParameterValue(modifySecEntitiesCmd, "@email", (entity is User) ? ((User)entity).Email : string.Empty);

            modifySecEntitiesCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the membership rows of every group queued in _groups and empties the queue.
        /// </summary>
        protected void SaveGroupEntities(bool updateStatusBar)
        {
            Command currentCommand = CommandManager.ThreadCommand;
            // The status text is set even when updateStatusBar is false; only the sub-indicator
            // update depends on that flag.
            _progressStatusIndicator.Status = "Updating groups members for " + this._infoStore.Title;

            // The queue is swapped for a new empty collection before the loop, so each queued
            // group is saved once, and groups queued while this runs land in the fresh collection.
            GroupCollection groups = this._groups;
            this._groups = new GroupCollection();

            foreach (Group group in groups)
            {
                // The sub-indicator is updated only when a thread command exists, wants a progress
                // indicator, and the caller asked for status updates.
                if (((currentCommand != null) && (currentCommand.RequiresProgressStatusIndicator)) && updateStatusBar)
                {
                    currentCommand.CurrentSubIndicator.Update(_psiRange * position, "Updating groups members for " + this._infoStore.Title);
                }

                // position advances by step once per group, so the value passed to Update is
                // _psiRange times the position reached before this group.
                if (updateStatusBar)
                    position += step;

                try
                {
                    // A failing group is recorded in the execution report and the log, and the
                    // loop moves on to the next group instead of aborting.
                    this.SaveGroupEntity(group);
                }
                catch (Exception ex)
                {
                    this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving security group '{0}' ({1})", group.DisplayName, group.Name);
                    Log.WriteLine(LogLevel.Error, this.LogName, "SaveGroupEntities: Failed saving security group '{0}' ({1}) to DB", group.DisplayName, group.Name, ex);
                }
            }
        }

        /// <summary>
        /// Inserts one (group id, member id) row per member of the group; an empty group inserts
        /// nothing.
        /// </summary>
        protected void SaveGroupEntity(Group group)
        {
            string cmdKey = "InsertGroupEntityCommand" + this._infoStore.Title;
            IDbCommand insertGroupEntityCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (insertGroupEntityCmd == null)
            {
                string insertQuery = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @groupId, @memberId )",
                    this._trustedDomainsGroupTable, this._trustedDomainsGroupEntityIdColumn, this._trustedDomainsGroupSubEntityIdColumn);

                insertGroupEntityCmd = this.DbBoundary.CreateDataCommand(insertQuery);
                insertGroupEntityCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsGroupEntityIdColumn, "@groupId"));
                insertGroupEntityCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._trustedDomainsGroupSubEntityIdColumn, "@memberId"));
                this.DbBoundary.AddCommandToCache(cmdKey, insertGroupEntityCmd);
            }

            // Each member is inserted separately, so one failing insert is reported on its own and
            // the remaining members are still written.
            foreach (SecurityEntity se in group)
            {
                try
                {
                    // The group id is assigned again on every pass because the cached command is
                    // shared and reused between groups and calls.
                    DbBoundary.SetDataParameterValue(insertGroupEntityCmd, "@groupId", group.Id);
                    DbBoundary.SetDataParameterValue(insertGroupEntityCmd, "@memberId", se.Id);

                    insertGroupEntityCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving entity '{0}' in security group '{1}", se, group);
                    Log.WriteLine(LogLevel.Error, this.LogName, "SaveGroupEntity: Failed saving entity '{0}' in security group '{1}' to DB", se, group, ex);
                }
            }
        }

        /// <summary>
        /// Inserts a new ACL row keyed by its owner's type name and id, then gives the ACL its
        /// database id.
        /// </summary>
        protected void SaveAcl(AccessControlList acl)
        {
            string cmdKey = "SaveAclCommand" + this._infoStore.Title;
            IDbCommand insertAclCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (insertAclCmd == null)
            {
                string insertQuery = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ( @type, @id, @inherit, @aclEntries )",
                    this._aclTable, this._aclCompositeTypeColumn, this._aclCompositeIdColumn, this._aclInheritFromParentColumn, this._aclAclEntriesColumn);

                insertAclCmd = this.DbBoundary.CreateDataCommand(insertQuery);
                insertAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclCompositeTypeColumn, "@type"));
                insertAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclCompositeIdColumn, "@id"));
                insertAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclInheritFromParentColumn, "@inherit"));
                insertAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclAclEntriesColumn, "@aclEntries"));
                this.DbBoundary.AddCommandToCache(cmdKey, insertAclCmd);
            }

            // The type column holds the short runtime class name of the owner, for example the
            // name of the concrete InfoItem subclass, not its full namespace-qualified name.
            DbBoundary.SetDataParameterValue(insertAclCmd, "@type", acl.Owner.GetType().Name);
            // The owner must be an InfoItem; any other owner type fails this cast before the
            // insert runs.
            DbBoundary.SetDataParameterValue(insertAclCmd, "@id", ((InfoItem)acl.Owner).Id);
            DbBoundary.SetDataParameterValue(insertAclCmd, "@inherit", acl.InheritFromParent);

            // The entries are stored as the XML bytes from BuildAclEntriesXml.
            byte[] xmlData = BuildAclEntriesXml(acl);
            DbBoundary.SetDataParameterValue(insertAclCmd, "@aclEntries", xmlData);

            insertAclCmd.ExecuteNonQuery();

            // The identity is read right after the insert on the same boundary, so it is the id of
            // the row just written; RemoveAcl and ModifyAcl both depend on it being set.
            int newId = DbBoundary.SelectIdentity();
            acl.Id = newId;
            // Registering the ACL under its new id keeps _idToAcl in step with the table;
            // RemoveAcl drops the entry again.
            this._idToAcl[newId] = acl;
        }

        /// <summary>
        /// Joins the mask words in index order with semicolons: {5, 0, 12} becomes "5;0;12", a
        /// single word becomes "5" with no separator, and an empty array becomes "".
        /// </summary>
        protected static string MaskToString(ulong[] mask)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mask.Length; i++)
            {
                // The separator goes before every element except the first, so the result never
                // starts or ends with a semicolon.
                if (i > 0)
                    sb.Append(";");

                if (mask.GetValue(i) != null)
                {
                    sb.Append(mask.GetValue(i));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the semicolon format written by MaskToString back into mask words, so "5;0;12"
        /// gives {5, 0, 12}.
        /// </summary>
        protected UInt64[] StringToMask(string maskStr)
        {
            try
            {
                // Each piece must be a valid unsigned 64-bit number; an empty string splits into
                // one empty piece, which Convert.ToUInt64 rejects with a FormatException.
                return maskStr.Split(StringSplits.SemiColon).Select(s => Convert.ToUInt64(s)).ToArray();
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning and rethrown, so the caller decides how to
                // handle it; LoadPermissions catches it for each row.
                Log.WriteLine(LogLevel.Warning, this.LogName, "Failed to convert string to mask", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Serializes the ACL entries to bytes shaped like &lt;A&gt;&lt;E I="entity id" A="allow
        /// mask" D="deny mask" R="role name"/&gt;…&lt;/A&gt;.
        /// </summary>
        protected byte[] BuildAclEntriesXml(AccessControlList acl)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // With a null encoding XmlTextWriter writes UTF-8, and because WriteStartDocument
                // is never called no XML declaration is emitted.
                using (XmlTextWriter writer = new XmlTextWriter(ms, null))
                {
                    writer.WriteStartElement("A");

                    foreach (AccessControlListEntry ace in acl)
                    {
                        // The element is opened before the checks so that the finally block can
                        // always close it and keep the document well-formed.
                        writer.WriteStartElement("E");

                        try
                        {
                            // An entry whose entity has no database id is logged and skipped;
                            // because continue passes through the finally block, it still leaves
                            // an empty E element with no attributes.
                            if (ace.Entity.Id == 0)
                            {
                                Log.WriteLine(LogLevel.Error, this.LogName, "Failed saving Access Control Entry for '{0}' - Entity Id was 0", ace.Entity);
                                continue;
                            }

                            writer.WriteAttributeString("I", ace.Entity.Id.ToString());
                            writer.WriteAttributeString("A", MaskToString(ace.AllowMask));
                            writer.WriteAttributeString("D", MaskToString(ace.DenyMask));

                            // The R attribute is written only for role-based entries; other
                            // entries carry just I, A and D.
                            if (ace.IsRoleBasedEntry)
                                writer.WriteAttributeString("R", ace.Role.Name);
                        }
                        catch (Exception ex)
                        {
                            this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving Access Control Entry for '{0}'", ace.Entity);
                            Log.WriteLine(LogLevel.Error, this.LogName, "BuildAclEntriesXml: Failed saving ACE for '{0}' to DB", ace.Entity, ex);
                        }
                        finally
                        {
                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();

                    // The writer buffers its output, so it must be flushed before the stream's
                    // bytes are copied out; the copy is taken before either using block disposes
                    // its object.
                    writer.Flush();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Deletes the ACL row by id and removes the ACL from the id lookup.
        /// </summary>
        protected void RemoveAcl(AccessControlList acl)
        {
            // An id of 0 means SaveAcl never ran for this ACL, so there is no row to delete.
            if (acl.Id == 0)
                throw new DEUnexpectedException("aclId");

            string cmdKey = "DeleteAclCommand" + this._infoStore.Title;
            IDbCommand deleteAclCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (deleteAclCmd == null)
            {
                string deleteQuery = string.Format("DELETE FROM {0} WHERE {1} = @id",
                    this._aclTable, this._aclIdColumn);

                deleteAclCmd = this.DbBoundary.CreateDataCommand(deleteQuery);
                deleteAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclIdColumn, "@id"));
                this.DbBoundary.AddCommandToCache(cmdKey, deleteAclCmd);
            }

            DbBoundary.SetDataParameterValue(deleteAclCmd, "@id", acl.Id);

            deleteAclCmd.ExecuteNonQuery();

            // The lookup entry is dropped only after the delete has executed; if ExecuteNonQuery
            // throws, the map is left unchanged.
            this._idToAcl.Remove(acl.Id);
        }

        /// <summary>
        /// Rewrites owner type, owner id, inherit flag and the full entries XML of an existing ACL
        /// row matched by id.
        /// </summary>
        protected void ModifyAcl(AccessControlList acl)
        {
            // A row id is required; an ACL that was never inserted must go through SaveAcl first.
            if (acl.Id == 0)
                throw new DEUnexpectedException("aclId");

            string cmdKey = "ModifyAcl" + this._infoStore.Title;

            IDbCommand updateAclCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (updateAclCmd == null)
            {
                // The entries column name comes from _aclAclEntriesColumn, which also binds the
                // @aclEntry parameter.
                string query = string.Format("UPDATE {0} SET {1} = @aclCompositeType, {2} = @aclCompositeId, {3} = @aclInheritFromParent, {4} = @aclEntry WHERE {5} = @aclId",
                    this._aclTable,
                    this._aclCompositeTypeColumn,
                    this._aclCompositeIdColumn,
                    this._aclInheritFromParentColumn,
                    this._aclAclEntriesColumn,
                    this._aclIdColumn);

                updateAclCmd = this.DbBoundary.CreateDataCommand(query);
                updateAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclCompositeTypeColumn, "@aclCompositeType"));
                updateAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclCompositeIdColumn, "@aclCompositeId"));
                updateAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclInheritFromParentColumn, "@aclInheritFromParent"));
                updateAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclIdColumn, "@aclId"));
                updateAclCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._aclAclEntriesColumn, "@aclEntry"));

                this.DbBoundary.AddCommandToCache(cmdKey, updateAclCmd);
            }

            // The owner columns are rewritten as well as the entries, so the row follows the ACL's
            // current owner.
            DbBoundary.SetDataParameterValue(updateAclCmd, "@aclCompositeType", acl.Owner.GetType().Name);
            DbBoundary.SetDataParameterValue(updateAclCmd, "@aclCompositeId", ((InfoItem)acl.Owner).Id);
            DbBoundary.SetDataParameterValue(updateAclCmd, "@aclInheritFromParent", acl.InheritFromParent);
            DbBoundary.SetDataParameterValue(updateAclCmd, "@aclId", acl.Id);
            // The whole entry set is rebuilt and replaces the stored XML; there is no per-entry
            // update.
            DbBoundary.SetDataParameterValue(updateAclCmd, "@aclEntry", BuildAclEntriesXml(acl));

            // The id does not change, so _idToAcl needs no update here.
            updateAclCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads every row of the users table into users and groups registered with the store's
        /// security and keyed by id, then loads group membership.
        /// </summary>
        protected void LoadSecurityEntities()
        {
            // The table must be configured before anything else runs; the check comes before the
            // status text and the query.
            if (this._trustedDomainsUsersTable == null)
                throw new NullReferenceException("_trustedDomainsUsersTable");

            this._progressStatusIndicator.Status = "Loading security entities for " + this._infoStore.Title;

            try
            {
                string cmdKey = "SelectSecurityEntityCommand" + this._infoStore.Title;
                IDbCommand selectSecurityEntityCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
                if (selectSecurityEntityCmd == null)
                {
                    string query = string.Format("SELECT * FROM {0}", this._trustedDomainsUsersTable);

                    selectSecurityEntityCmd = this.DbBoundary.CreateDataCommand(query);
                    this.DbBoundary.AddCommandToCache(cmdKey, selectSecurityEntityCmd);
                }

                // Column positions are resolved once by name before the loop, so the rows are read
                // by ordinal and the SELECT * column order does not matter.
                using (IDataReader entityReader = selectSecurityEntityCmd.ExecuteReader())
                {
                    //Ordinal
                    int ordinalTrustedDomainsUsersID = entityReader.GetOrdinal(this._trustedDomainsUserIDColumn.ColumnName);
                    int ordinalUserName = entityReader.GetOrdinal(this._trustedDomainsUserUserNameColumn.ColumnName);
                    int ordinalLoginName = entityReader.GetOrdinal(this._trustedDomainsUserLoginNameColumn.ColumnName);
                    int ordinalDescription = entityReader.GetOrdinal(this._trustedDomainsUserDescriptionColumn.ColumnName);
                    int ordinalExtraData = entityReader.GetOrdinal(this._trustedDomainsUserExtraDataColumn.ColumnName);
                    int ordinalSID = entityReader.GetOrdinal(this._trustedDomainsUserSidColumn.ColumnName);
                    int ordinalIsGroup = entityReader.GetOrdinal(this._trustedDomainsUserIsGroupColumn.ColumnName);
                    int ordinalEmail = entityReader.GetOrdinal(this._trustedDomainsUserEmailAddressColumn.ColumnName);

                    // Maps each additional-data column name to its ordinal; a repeated column name
                    // keeps only the last ordinal.
                    Dictionary<string, int> additionalDataOridanDictionary = new Dictionary<string, int>();
                    
                    // Only the keys of the returned entries are used here, each one cast to a
                    // DbSchemaColumn naming a column to read.
                    foreach (DictionaryEntry de in this.GetSecurityEntityAdditionalData(null))
                    {
                        additionalDataOridanDictionary[((DbSchemaColumn)de.Key).ColumnName] = entityReader.GetOrdinal(((DbSchemaColumn)de.Key).ColumnName);
                    }

                    Command cmd = CommandManager.ThreadCommand;

                    while (entityReader.Read())
                    {
                        // A stop request ends the method at once, which also skips LoadGroups.
                        if (((cmd != null) && (cmd.RequiresProgressStatusIndicator)) && cmd.CurrentSubIndicator.StopSignaled)
                            return;

                        if ((cmd != null) && (cmd.RequiresProgressStatusIndicator))
                        {
                            // Progress is a fraction of the shared counters _numDone and
                            // _numTotal, which LoadGroups and LoadPermissions advance as well;
                            // with 25 of 100 rows done, Update receives 0.25.
                            cmd.CurrentSubIndicator.Update((((double)this._numDone++) / ((double)this._numTotal)), cmd.CurrentSubIndicator.Status);
                        }

                        try
                        {
                            ArrayList parameters = new ArrayList();

                            // The additional values are passed to CreateUser or CreateGroup in the
                            // order the dictionary enumerates its ordinals.
                            foreach (int ordinal in additionalDataOridanDictionary.Values)
                            {
                                parameters.Add(entityReader.GetValue(ordinal));
                            }

                            int id = entityReader.GetInt32(ordinalTrustedDomainsUsersID);
                            // Names are interned, so repeated strings across many entities share
                            // one instance.
                            string userName = string.Intern(entityReader.GetString(ordinalUserName));
                            string loginName = string.Intern(entityReader.GetString(ordinalLoginName));
                            string email = null;
                            object emailObject = entityReader.GetValue(ordinalEmail);
                            // The email is kept only when the column holds a string; a DBNull
                            // value leaves email null.
                            if ((emailObject != null) && (emailObject is string))
                            {
                                email = string.Intern(emailObject.ToString());
                            }

                            object extraDataObject = entityReader.GetValue(ordinalExtraData);
                            string sid = null;
                            // When the extra-data column is set, its bytes are decoded as UTF-8
                            // XML and the SID is taken from the deserialized Uid, and the SID
                            // column is not read; otherwise the SID column is used.
                            if (extraDataObject != DBNull.Value)
                            {
                                byte[] xmlBytes = (byte[])extraDataObject;
                                sid = Utils.DeserializeFromXml<SecurityEntityExtraData>(Encoding.UTF8.GetString(xmlBytes)).Uid;
                            }
                            else
                            {
                                sid = entityReader.GetString(ordinalSID);
                            }
                            // The is-group column chooses between the user and group factories;
                            // both then get the row id and are added to the store's security and
                            // to _idToSecurityEntity.
                            if (!(entityReader.GetBoolean(ordinalIsGroup)))
                            {
                                    //User
                                    SecurityEntity se = this._infoStore.InfoStoreSecurity.CreateUser(loginName, userName, sid, email,
                                                                                                         parameters);
                                    se.Id = id;
                                    this._infoStore.InfoStoreSecurity.AddEntity(se);
                                    this._idToSecurityEntity.Add(id, se);
                            }
                            else
                            {
                                    //Group
                                    string description = (entityReader.IsDBNull(ordinalDescription)) ? (string.Empty) : (entityReader.GetString(ordinalDescription));
                                    SecurityEntity se = this._infoStore.InfoStoreSecurity.CreateGroup(loginName, userName, description, sid, parameters);
                                    se.Id = id;
                                    this._infoStore.InfoStoreSecurity.AddEntity(se);
                                    this._idToSecurityEntity.Add(id, se);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad row is logged with its raw column values read again from the
                            // reader, and the loop continues with the next row.
                            Log.WriteLine(LogLevel.Error, LogName, "LoadTrustedDomainsUsers - failed creating Entity:\n{0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                                          entityReader.GetValue(ordinalUserName), entityReader.GetValue(ordinalLoginName),
                                          entityReader.GetValue(ordinalDescription), entityReader.GetValue(ordinalSID),
                                          entityReader.GetValue(ordinalIsGroup), ex);
                            // The report shows the first non-empty value among user name, login
                            // name, SID, description and the is-group flag, so the row can still
                            // be identified when some of them are blank.
                            this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading security entity: {0}", Utils.GetStringOrNullRepresentation(Utils.GetFirstNonEmptyObject(entityReader.GetValue(ordinalUserName), entityReader.GetValue(ordinalLoginName), entityReader.GetValue(ordinalSID), entityReader.GetValue(ordinalDescription), entityReader.GetValue(ordinalIsGroup))));
                        }
                    } //While
                }
            }
            catch (Exception ex)
            {
                // A failure outside the row loop, such as a missing column when resolving
                // ordinals, is logged and ends the method without loading groups and without an
                // execution-report entry.
                Log.WriteLine(LogLevel.Error, this.LogName, "LoadTrustedDomainsUsers - failed", ex);
                return;
            }

            // Group membership can only be resolved once every entity is in _idToSecurityEntity,
            // which is why LoadGroups is called last.
            this.LoadGroups();
        }

        /// <summary>
        /// Adds each membership row's member to its group, resolving both ids through
        /// _idToSecurityEntity.
        /// </summary>
        protected void LoadGroups()
        {
            this._progressStatusIndicator.Status = "Loading groups for " + this._infoStore.Title;

            string cmdKey = "SelectSecurityEntityGroupsCommand" + this._infoStore.Title;
            IDbCommand selectGroupCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (selectGroupCmd == null)
            {
                string query = string.Format("SELECT * FROM {0}", this._trustedDomainsGroupTable);

                selectGroupCmd = this.DbBoundary.CreateDataCommand(query);
                this.DbBoundary.AddCommandToCache(cmdKey, selectGroupCmd);
            }

            using (IDataReader groupReader = selectGroupCmd.ExecuteReader())
            {
                //Get Ordinals
                int ordinalTrustedDomainsGroupGroupID = groupReader.GetOrdinal(this._trustedDomainsGroupEntityIdColumn.ColumnName);
                int ordinalTrustedDomainsGroupMemberID = groupReader.GetOrdinal(this._trustedDomainsGroupSubEntityIdColumn.ColumnName);

                Command cmd = CommandManager.ThreadCommand;

                while (groupReader.Read())
                {
                    if (((cmd != null) && (cmd.RequiresProgressStatusIndicator)) && cmd.CurrentSubIndicator.StopSignaled)
                        return;

                    if ((cmd != null) && (cmd.RequiresProgressStatusIndicator))
                    {
                        cmd.CurrentSubIndicator.Update((((double)this._numDone++) / ((double)this._numTotal)), cmd.CurrentSubIndicator.Status);
                    }

                    Group group = null;
                    try
                    {
                        int groupId = groupReader.GetInt32(ordinalTrustedDomainsGroupGroupID);
                        int memberId = groupReader.GetInt32(ordinalTrustedDomainsGroupMemberID);

                        // If the group id does not resolve, or resolves to an entity that is not a
                        // Group, the catch reports the group as "Unknown" because group is still
                        // null.
                        group = (Group)this._idToSecurityEntity[groupId];
                        // A member id that does not resolve is reported against the already
                        // resolved group, and the remaining rows are still processed.
                        group.AddEntity(this._idToSecurityEntity[memberId]);
                    }
                    catch (Exception ex)
                    {
                        string groupStr = (group == null) ? ("Unknown") : (group.ToString());
                        this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading members for group '{0}'", groupStr);
                        Log.WriteLine(LogLevel.Error, this.LogName, "LoadGroups: Failed loading members for group '{0}' from DB", groupStr, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns nothing to save by default; derived handlers override this to supply
        /// permissions.
        /// </summary>
        protected virtual IEnumerable<SecurityPermission> GetPermissionsToSave()
        {
            return Talnelio.Common.Collection.EmptyArray<SecurityPermission>.Instance;
        }

        /// <summary>
        /// Loads plain permissions and then roles from the same table, running one cached command
        /// twice with the is-role flag set to false and then to true.
        /// </summary>
        protected void LoadPermissions()
        {
            _progressStatusIndicator.Status = "Loading permissions for " + this._infoStore.Title;

            Command cmd = CommandManager.ThreadCommand;

            string cmdKey = "SelectPermissionsCommand" + this._infoStore.Title;
            IDbCommand getPermisionsCmd = this.DbBoundary.TryGetDataCommand(cmdKey);
            if (getPermisionsCmd == null)
            {
                string query = string.Format("SELECT * FROM {0} WHERE {1} = @isRole", this._permissionTable, this._permissionIsRoleColumn);

                getPermisionsCmd = this.DbBoundary.CreateDataCommand(query);
                getPermisionsCmd.Parameters.Add(this.DbBoundary.CreateDataParameter(this._permissionIsRoleColumn, "@isRole"));
                this.DbBoundary.AddCommandToCache(cmdKey, getPermisionsCmd);

            }
            // Permissions are read first, because each role below looks up its permissions by mask
            // from the set registered here.
            DbBoundary.SetDataParameterValue(getPermisionsCmd, "@isRole", false);

            using (IDataReader permissionsReader = getPermisionsCmd.ExecuteReader())
            {
                //Get Ordinals
                int ordinalPermissionId = permissionsReader.GetOrdinal(this._permissionIdColumn.ColumnName);
                int ordinalPermissionName = permissionsReader.GetOrdinal(this._permissionNameColumn.ColumnName);
                int ordinalPermissionDisplayNme = permissionsReader.GetOrdinal(this._permissionDisplayNameColumn.ColumnName);
                int ordinalPermissionValue = permissionsReader.GetOrdinal(this._permissionValueColumn.ColumnName);
                int ordinalPermissionDescription = permissionsReader.GetOrdinal(this._permissionDescriptionColumn.ColumnName);
                int ordinalPermissionIsReadonly = permissionsReader.GetOrdinal(this._permissionIsReadonlyColumn.ColumnName);
                int ordinalPermissionContextType = permissionsReader.GetOrdinal(this._permissionContextTypeColumn.ColumnName);

                while (permissionsReader.Read())
                {
                    if (((cmd != null) && (cmd.RequiresProgressStatusIndicator)) && cmd.CurrentSubIndicator.StopSignaled)
                        return;

                    if ((cmd != null) && (cmd.RequiresProgressStatusIndicator))
                    {
                        cmd.CurrentSubIndicator.Update((((double)this._numDone++) / ((double)this._numTotal)), cmd.CurrentSubIndicator.Status);
                    }

                    SecurityPermission secPerm = null;
                    try
                    {
                        int permissionId = permissionsReader.GetInt32(ordinalPermissionId);
                        string permissionName = permissionsReader.GetString(ordinalPermissionName);
                        string permissionDisplayName = permissionsReader.GetString(ordinalPermissionDisplayNme);
                        // The stored value is a semicolon-separated mask; a malformed value throws
                        // from StringToMask and only this row is skipped.
                        ulong[] permissionValue = this.StringToMask(permissionsReader.GetString(ordinalPermissionValue));
                        string permissionDescription = permissionsReader.GetString(ordinalPermissionDescription);
                        bool permissionIsReadonly = permissionsReader.GetBoolean(ordinalPermissionIsReadonly);
                        string permissionContextType = permissionsReader.GetString(ordinalPermissionContextType);
                        // The context type string decides which permission set of the store the
                        // permission is added to.
                        Type permissionType = this.GetPermissionType(permissionContextType);

                        secPerm = new SecurityPermission(permissionName, permissionDisplayName, permissionValue, permissionDescription, permissionIsReadonly);
                        secPerm.Id = permissionId;
                        this._infoStore.InfoStoreSecurity.AddPermission(permissionType, secPerm);

                        // The indexer assignment lets a later row with the same id replace the
                        // earlier lookup entry.
                        this._idToPermission[permissionId] = secPerm;
                    }
                    catch (Exception ex)
                    {
                        // Any failure here happens before secPerm is assigned, unless it comes
                        // from AddPermission, so most failures report the permission as "Unknown".
                        string permStr = (secPerm == null) ? ("Unknown") : (string.Format("'{0}' ({1})", secPerm.DisplayName, secPerm.Name));
                        this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading permission: {0}", permStr);
                        Log.WriteLine(LogLevel.Error, this.LogName, "LoadPermissions: Failed loading permission {0} from DB", permStr, ex);
                    }
                }
            }

            DbBoundary.SetDataParameterValue(getPermisionsCmd, "@isRole", true);

            // Roles are copied into a DataTable and the reader is closed before the loop, so the
            // reader is no longer open while the roles are registered.
            using (IDataReader rolesReader = getPermisionsCmd.ExecuteReader())
            using (DataTable roles = DbBoundary.ConvertReaderToDataTable(rolesReader))
            {
                rolesReader.Close();

                // Existing roles are cleared only when the table holds at least one role; with no
                // role rows the roles already in memory stay in place.
                if (roles.Rows.Count > 0)
                    this._infoStore.InfoStoreSecurity.ClearRoles();

                foreach (DataRow role in roles.Rows)
                {
                    if (((cmd != null) && (cmd.RequiresProgressStatusIndicator)) && cmd.CurrentSubIndicator.StopSignaled)
                        return;

                    if ((cmd != null) && (cmd.RequiresProgressStatusIndicator))
                    {
                        cmd.CurrentSubIndicator.Update((((double)this._numDone++) / ((double)this._numTotal)), cmd.CurrentSubIndicator.Status);
                    }

                    SecurityRole secRole = null;
                    try
                    {
                        // Values come from DataRow cells as objects, so the ConvertToInt and
                        // ConvertToBool helpers and ToString are used instead of the typed reader
                        // getters.
                        int roleId = ConvertToInt(role[this._permissionIdColumn.ColumnName]);
                        string roleName = role[this._permissionNameColumn.ColumnName].ToString();
                        string roleDisplayName = role[this._permissionDisplayNameColumn.ColumnName].ToString();
                        ulong[] roleMask = this.StringToMask(role[this._permissionValueColumn.ColumnName].ToString());
                        string roleDescription = role[this._permissionDescriptionColumn.ColumnName].ToString();
                        bool roleReadonly = ConvertToBool(role[this._permissionIsReadonlyColumn.ColumnName]);
                        string roleContextType = role[this._permissionContextTypeColumn.ColumnName].ToString();
                        Type roleType = this.GetPermissionType(roleContextType);

                        // The role's permissions are those of its context type whose mask matches
                        // roleMask, which is why plain permissions had to be loaded first.
                        SecurityPermissionCollection permissions = this._infoStore.InfoStoreSecurity.GetPermissions(roleType);

                        secRole = new SecurityRole(roleName, roleDescription, roleReadonly, permissions.GetPermissionsByMask(roleMask)) { DisplayName = roleDisplayName };
                        secRole.Id = roleId;
                        // The role is entered in _idToRole before AddRole, so if AddRole throws
                        // the lookup keeps a role that was never registered with the store.
                        this._idToRole[roleId] = secRole;
                        this._infoStore.InfoStoreSecurity.AddRole(roleType, secRole);

                    }
                    catch (Exception ex)
                    {
                        string roleStr = (secRole == null) ? ("Unknown") : (string.Format("'{0}' ({1})", secRole.DisplayName, secRole.Name));
                        this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading role: {0}", roleStr);
                        Log.WriteLine(LogLevel.Error, this.LogName, "LoadPermissions: Failed loading role {0} from DB", roleStr, ex);
                    }
                }
            }
        }
        #endregion
    }
}
