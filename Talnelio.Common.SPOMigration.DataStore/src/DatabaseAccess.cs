/*
 * Implements the WCF data-store operations with Dapper over SQLite. Derived classes supply the
 * write and read-only connections and prepare the schema, which the base constructor triggers.
 * Deployment rows store their parent address as a key held in a urls table. Inserts therefore
 * resolve each address to a key, and reads and deletes join back through urls. Incremental
 * registrations, per-list settings, migration plans and delta plans are plain table rows, and plan
 * statuses are stored as enum names. Batch writes and status updates open the connection and run
 * in one transaction that rolls back on failure. Every public method except GetListItemCount
 * rethrows after logging.
 */
namespace Talnelio.Common.SPOMigration.DataStore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.ServiceModel;
    using Dapper;
    using System.Data.SQLite;
    using Talnelio.Common.SPOMigration.DataStore;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.SPS2007SPOMigrationApiService;

    /// <summary>
    /// One service object serves every call, and WCF runs those calls one at a time, so the
    /// data-store methods never overlap inside this instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class DatabaseAccess : IDeltaService, IAutoMigrationService, IDeltaMigrationService
    {
        /// <summary>
        /// Protected so derived classes log through the same logger. It is readonly, so it is
        /// assigned only in the constructor.
        /// </summary>
        protected readonly ITalnelioLogger _logger; 

        /// <summary>
        /// Chains to the logger constructor with null. Hosts that build the service without
        /// arguments still get the silent logger, the underscore mapping and PrepareDatabase.
        /// </summary>
        public DatabaseAccess():this(null)
        {
            
        }

        public DatabaseAccess(ITalnelioLogger logger)
        {
            // This is a process-wide Dapper setting. It maps snake_case columns such as list_id or
            // item_guid onto properties such as ListId and ItemGuid. Every query here that returns
            // typed rows depends on it.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // With a null logger, a silent one is used instead, so _logger is never null and the
            // catch blocks can log without checks.
            _logger = logger ?? new SilentLogger();
            // This runs from the base constructor, before any derived constructor body. An
            // override can rely only on state that exists before its own constructor code runs.
            PrepareDatabase();
        }

        /// <summary>
        /// Source of connections for every write and for GetListInfoItems. Each method disposes the
        /// returned connection at the end of its using block, so every call takes ownership of the
        /// instance it gets. Methods that need a transaction call Open themselves. The others leave
        /// opening and closing to Dapper.
        /// </summary>
        public abstract IDbConnection GetConnection();

        /// <summary>
        /// Source of connections for the read queries. As with GetConnection, each returned
        /// instance is disposed by the method that asked for it.
        /// </summary>
        public abstract IDbConnection GetReadOnlyConnection();

        /// <summary>
        /// Runs once, from the base constructor, before any query. The SQL in this class needs the
        /// tables urls, deployment_list, incremental, list_info, migration_plan and
        /// delta_migration_plan, with the snake_case columns named in the statements.
        /// </summary>
        public abstract void PrepareDatabase();

        /// <summary>
        /// Looks up the numeric key for a parent address, adding the address to urls when it is
        /// missing, and returns the key as a string. deployment_list stores this key in parent_url
        /// instead of the address text.
        /// </summary>
        private string GetIdFromUrl(IDbConnection connection, string url)
        {
            // A null or empty address cannot be keyed, so the insert stops here before anything is
            // written.
            if (string.IsNullOrEmpty(url))
            {
                // An empty string is also reported with ArgumentNullException, not
                // ArgumentException. Callers that insert rows see this as their failure, and the
                // batch insert rolls back on it.
                throw new ArgumentNullException("url", "Parent url must be non-empty");
            }

            // The key is read as text. With no matching row the scalar is null, which sends
            // control to the insert branch. A hit returns at once without writing anything.
            var id = connection.ExecuteScalar<string>("SELECT id FROM urls WHERE url=@ParentUrl", new { ParentUrl = url });

            if (string.IsNullOrEmpty(id))
            {
                // After a successful insert the lookup is repeated, so the returned key is always
                // the one the database assigned. If the insert affects no row, an error is raised
                // instead of recursing again.
                if (connection.Execute("INSERT INTO urls (url) VALUES (@ParentUrl)", new { ParentUrl = url }) > 0)
                {
                    return GetIdFromUrl(connection, url);
                }
                else
                {
                    throw new Exception("Failed to get id from url");
                }
            }
            else
            {
                // For an address already stored, later items under the same parent reuse this key
                // instead of adding another urls row.
                return id;
            }
        }

        /// <summary>
        /// Writes one deployment row with no explicit transaction. The urls row that GetIdFromUrl
        /// may add is written by its own statement first, so it remains even if the deployment
        /// insert then fails. Returns the affected row count from the insert.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int InsertDeploymentListItem(DeploymentListItem item)
        {
            try
            {
                // Not opened here. Dapper opens a closed connection for each call and closes it
                // afterwards, so the lookup, the possible urls insert and the deployment insert
                // each run as separate statements.
                using (var connection = GetConnection())
                {
                    // This overwrites ParentUrl on the caller's object with the urls key. After
                    // the call, the item holds the key, not the address it came in with.
                    item.ParentUrl = GetIdFromUrl(connection, item.ParentUrl);

                    // Each @name binds to the DeploymentListItem property of the same name. By
                    // this point ParentUrl carries the key, which is what parent_url stores.
                    return connection.Execute(
                        @"INSERT INTO deployment_list(list_id, source_url, target_url, parent_url, is_leaf, item_id, item_guid, item_name, item_value) 
                          VALUES (@ListId, @SourceUrl, @TargetUrl, @ParentUrl, @IsLeaf, @ItemId, @ItemGuid, @ItemName, @ItemValue)", item);
                }
            }
            catch (Exception ex)
            {
                // Logged with the original exception, then rethrown by the bare throw with its
                // stack trace intact.
                _logger.Error(ex, "Failed to insert deployment list item");
                throw;
            }
        }

        /// <summary>
        /// Inserts a batch of deployment rows as one unit and returns the total number inserted. An
        /// empty batch commits nothing and returns 0.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int InsertDeploymentListItems(IEnumerable<DeploymentListItem> items)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // Opened explicitly because BeginTransaction needs an open connection. Dapper
                    // leaves a connection it finds open as it is, so all statements below share
                    // it.
                    connection.Open();
                        
                    using (var tran = connection.BeginTransaction())
                    {
                        try
                        {
                            // The sequence is materialised once, so the objects whose ParentUrl
                            // was rewritten in the loop are the same objects the insert below
                            // reads. A lazy sequence enumerated twice could yield fresh objects
                            // that still hold the address text.
                            var tmpItems = items.ToArray();

                            foreach (var deploymentListItem in tmpItems)
                            {
                                // A null element passes this log call, because the ?. operators
                                // tolerate it. It then throws on the ParentUrl access below, which
                                // rolls the whole batch back.
                                _logger.Information("Inserting deployment item. ItemId:{0}, ItemName:{1}", deploymentListItem?.ItemId,
                                                    deploymentListItem?.ItemName);
                                // Every item's address is resolved to a key before the bulk
                                // insert, because the insert writes parent_url as a key.
                                deploymentListItem.ParentUrl = GetIdFromUrl(connection, deploymentListItem.ParentUrl);
                            }

                            // Given a sequence, Dapper runs the insert once per element. The
                            // result is the total row count, for example 3 for three items.
                            var result = connection.Execute(
                                @"INSERT INTO deployment_list(list_id, source_url, target_url, parent_url, is_leaf, item_id, item_guid, item_name, item_value) 
                                  VALUES (@ListId, @SourceUrl, @TargetUrl, @ParentUrl, @IsLeaf, @ItemId, @ItemGuid, @ItemName, @ItemValue)", tmpItems, tran);

                            // Items are committed together. If any lookup or insert throws, none
                            // of them is kept.
                            tran.Commit();
                            _logger.Information("Comitted successfully");
                            return result;
                        }
                        catch (Exception ex)
                        {
                            // The rollback is logged and the exception rethrown, so the outer
                            // handler also logs it as an error.
                            _logger.Warning(ex, "Rolling back due to errors");
                            tran.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to insert deployment list items");
                throw;
            }
        }

        /// <summary>
        /// Returns every deployment row of one list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public IEnumerable<DeploymentListItem> GetDeploymentItemsByListId(string listId)
        {
            try
            {
                // Dapper buffers Query results by default. The rows are therefore read in full
                // before the using block disposes the connection, and the caller receives a
                // complete list.
                using (var connection = GetReadOnlyConnection())
                {
                    // The join turns the stored key back into the address text, so callers get
                    // parent_url in the same form they supplied it. Rows whose key has no urls
                    // entry are left out. Newest rows come first.
                    return connection.Query<DeploymentListItem>(
                        "SELECT list_id, source_url, target_url, u.url as parent_url, is_leaf, item_id, item_guid, item_name, item_value FROM deployment_list d INNER JOIN urls u ON d.parent_url=u.id WHERE list_id=@ListId ORDER BY created_date DESC", new { ListId = listId });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get deployment list item by list id. ListId: {0}", listId);
                throw;
            }
        }

        /// <summary>
        /// Returns one list's rows stored under one parent address, newest first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public IEnumerable<DeploymentListItem> GetDeploymentItemsByListIdAndParentUrl(string listId, string parentUrl)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // Matches on the address text through the join, so callers pass the address,
                    // not the stored key.
                    return connection.Query<DeploymentListItem>(
                        "SELECT list_id, source_url, target_url, u.url as parent_url, is_leaf, item_id, item_guid, item_name, item_value FROM deployment_list d INNER JOIN urls u ON d.parent_url=u.id WHERE list_id=@ListId AND u.url=@ParentUrl ORDER BY created_date DESC", new { ListId = listId, ParentUrl = parentUrl });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get deployment list items by id and url. ListId: {0}, ParentUrl: {1}", listId, parentUrl);
                throw;
            }
        }

        /// <summary>
        /// An address never stored in urls matches no row, so an empty sequence comes back rather
        /// than an error.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public IEnumerable<DeploymentListItem> GetDeploymentListItemsBySourceUrl(string sourceUrl, string parentUrl)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // Filters by source address and parent address together. The same source can
                    // appear under several parents, and this selects only one of them.
                    return connection.Query<DeploymentListItem>(
                        "SELECT list_id, source_url, target_url, u.url as parent_url, is_leaf, item_id, item_guid, item_name, item_value FROM deployment_list d INNER JOIN urls u ON d.parent_url=u.id WHERE source_url=@SourceUrl AND u.url=@ParentUrl ORDER BY created_date DESC", new { SourceUrl = sourceUrl, ParentUrl = parentUrl });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get deployment list items. SourceUrl: {0}, ParentUrl: {1}", sourceUrl, parentUrl);
                throw;
            }
        }

        /// <summary>
        /// Returns the number of rows removed, 0 when the list has none.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int DeleteDeploymentItemsByListId(string listId)
        {
            try
            {
                // A single statement, so no explicit transaction is needed: it removes all
                // matching rows or none.
                using (var connection = GetConnection())
                {
                    // Removes every deployment row of the list whatever its parent. The urls
                    // entries stay.
                    return connection.Execute("DELETE FROM deployment_list WHERE list_id=@ListId", new { ListId = listId });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete deployment list item by id. ListId: {0}", listId);
                throw;
            }
        }

        /// <summary>
        /// Clears one parent's rows within one list. Rows of the same parent in other lists stay.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int DeleteDeploymentItemsByListIdAndParentUrl(string listId, string parentUrl)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // The address is turned into its key through the subquery, because parent_url
                    // holds keys. An address never stored matches nothing and 0 is returned.
                    return connection.Execute("DELETE FROM deployment_list WHERE list_id=@ListId AND parent_url IN (SELECT id FROM urls WHERE url=@ParentUrl)", new { ListId = listId, ParentUrl = parentUrl });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete deployment list items by id and url. ListId: {0}, ParentUrl: {1}", listId, parentUrl);
                throw;
            }
        }

        /// <summary>
        /// Removes rows in all lists whose parent address matches the pattern, and SQLite's LIKE
        /// ignores ASCII case by default. For example, /sites/a/% clears every parent below
        /// /sites/a/, while /sites/a alone clears only that exact parent.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int DeleteDeploymentItemsByUrl(string url)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // The argument is used as a LIKE pattern. A % or _ inside it acts as a
                    // wildcard, so one call can clear rows under many parents.
                    return connection.Execute("DELETE FROM deployment_list WHERE parent_url IN (SELECT id FROM urls WHERE url LIKE @ParentUrl)", new { ParentUrl = url });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete deployment list items by url. ParentUrl: {0}", url);
                throw;
            }
        }

        /// <summary>
        /// Deletes one item, and its descendants when it is not a leaf, in a single transaction so
        /// a partial subtree delete is never kept.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int DeleteItemFromDeploymentList(DeploymentListItem item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                        
                    using (var tran = connection.BeginTransaction())
                    {
                        try
                        {
                            // Both deletes inside DeleteDeploymentListItem share this transaction.
                            // Suppose a non-leaf has 1 own row and 4 rows in its subtree; the
                            // result is then 5.
                            var result = DeleteDeploymentListItem(item, connection, tran);
                            tran.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            // The warning carries no exception. The outer catch logs the details
                            // as an error.
                            _logger.Warning("Rolling back...");
                            tran.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete deployment list item by item");
                throw;
            }
        }

        /// <summary>
        /// Removes the row for the item's target address under its parent. For a non-leaf, it also
        /// removes every row whose parent address is the item's target address or lies beneath it. It returns
        /// the total count. Runs inside the caller's transaction.
        /// </summary>
        private int DeleteDeploymentListItem(DeploymentListItem item, IDbConnection connection, IDbTransaction transaction)
        {
            // Running total of both deletes. The first delete contributes only the rows for this
            // target under this parent.
            var result = 0;

            // Parameters come from the item itself: TargetUrl and ParentUrl. Here ParentUrl must
            // still be the address text, not the key, because the subquery looks it up by url.
            result +=
                connection.Execute(
                    "DELETE FROM deployment_list WHERE target_url=@TargetUrl AND parent_url IN (SELECT id FROM urls WHERE url=@ParentUrl)", item, transaction);

            // A leaf cannot be a parent, so there are no child rows to look for.
            if (item.IsLeaf)
            {
                return result;
            }

            // The target address is matched exactly or followed by "/" and any rest, with % and _
            // in the address taken literally. For a target of /sites/a/docs, parents
            // /sites/a/docs and /sites/a/docs/f1/f2 both match, so nested levels go in one pass
            // rather than by walking the tree.
            var escapedTargetUrl = item.TargetUrl.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            // ParentUrl matches the target address itself and ChildUrl anything below it. TrimEnd
            // stops a trailing slash from doubling: /sites/a/ gives /sites/a/ and /sites/a/%, and
            // /sites/a gives /sites/a and /sites/a/%. /sites/ab matches neither, because the slash
            // is required. Backslashes are doubled before % and _ are escaped, so the escape
            // characters just added are not doubled again. A non-leaf with a null TargetUrl throws
            // on Replace, and the caller rolls back.
            var likeParentIds = new { ParentUrl = escapedTargetUrl, ChildUrl = escapedTargetUrl.TrimEnd('/') + "/%" };
            // Each matching key is wrapped as a parameter object, so the delete below runs once
            // per key. The id type is int here, while the key is returned as a string elsewhere;
            // SQLite compares them by value.
            var parentIds = connection.Query<int>("SELECT id FROM urls WHERE url LIKE @ParentUrl ESCAPE '\\' OR url LIKE @ChildUrl ESCAPE '\\'", likeParentIds, transaction).Select(x => new { ParentUrl = x });

            // With no matching parents, the second delete is skipped and only the first count is
            // returned.
            if (parentIds.Any())
            {
                // Dapper runs this delete once per key object and sums the counts. Keys with 2 and
                // 3 child rows add 5 to result.
                result +=
                    connection.Execute(
                        "DELETE FROM deployment_list WHERE parent_url=@ParentUrl", parentIds, transaction);
            }

            return result;
        }

        /// <summary>
        /// Deletes several items with their subtrees as one unit. One failure rolls back every
        /// delete made so far.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int DeleteItemsFromDeploymentList(IEnumerable<DeploymentListItem> items)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                        
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {

                            // Sum enumerates the items one by one inside the open transaction. A
                            // null item or a failing delete throws, and the catch below undoes
                            // everything.
                            var result = items.Sum(x => DeleteDeploymentListItem(x, connection, transaction));

                            // Committed only after every item, with its subtree, has been deleted.
                            transaction.Commit();

                            // Sum of all per-item counts. An empty sequence commits an empty
                            // transaction and returns 0.
                            return result;
                        }
                        catch (Exception)
                        {
                            // As in the single-item delete, the outer catch logs the details.
                            _logger.Warning("Rolling back...");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete deployment list items by item");
                throw;
            }
        }

        /// <summary>
        /// Counts the deployment rows stored for a list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int GetListItemCount(string listGuid)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // The listGuid argument binds to @ListId and is compared with list_id as
                    // given. COUNT always yields one row, so an unknown list gives 0.
                    return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM deployment_list WHERE list_id=@ListId", new { ListId = listGuid });
                }
            }
            catch (Exception exception)
            {
                // Unlike the other methods, a failure here is logged and reported as 0, so callers
                // cannot tell a failed count from an empty list.
                _logger.Error(exception, "Failed to get deployment list item count");
                return 0;
            }
        }

        /// <summary>
        /// Writes one incremental registration with no explicit transaction. Returns true when a
        /// row was inserted.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        //NOTE:  NEW INCREMENTAL APIs
        
        public bool RegisterIncrementalItem(IncrementalListItem item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // The six parameters come from the matching IncrementalListItem properties:
                    // ListId, WebUrl, ListUrl, ItemId, UniqueProp and UniqueValue.
                    var result =
                        connection.Execute(
                            "INSERT INTO incremental(list_id, web_url, list_url, item_id, unique_prop, unique_value) VALUES (@ListId, @WebUrl, @ListUrl, @ItemId, @UniqueProp, @UniqueValue)", item);
                    return result > 0;
                }
            }
            catch (Exception exception)
            {
                // The ?. operators keep this log call from throwing when item is null, so the
                // original exception is the one rethrown.
                _logger.Error(exception, "Failed to register incremental item. ItemId: {0}, ListUrl: {1}", item?.ItemId, item?.ListUrl);
                throw;
            }
        }

        /// <summary>
        /// Registers many items in one transaction. The parameter named item is a sequence. Dapper
        /// runs the insert once per element and returns the total, for example 3 for three
        /// elements.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int RegisterIncrementalItems(IEnumerable<IncrementalListItem> item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // Opened so the transaction can start. Every insert then runs inside it.
                    connection.Open();
                        
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "INSERT INTO incremental(list_id, web_url, list_url, item_id, unique_prop, unique_value) VALUES (@ListId, @WebUrl, @ListUrl, @ItemId, @UniqueProp, @UniqueValue)", item, transaction);
                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to register incremental items");
                throw;
            }
        }

        /// <summary>
        /// Removes the registration of one item id within one list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public bool UnRegisterIncrementalItem(string listId, int itemId)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // The IncrementalListItem only carries parameters; the statement reads just
                    // its ListId and ItemId.
                    var result =
                        connection.Execute(
                            "DELETE FROM incremental WHERE list_id = @ListId AND item_id=@ItemId", new IncrementalListItem
                            {
                                ListId = listId,
                                ItemId = itemId
                            });
                    // False means no row matched this list and item id; it is not an error.
                    return result > 0;
                }
            }
            catch (Exception)
            {
                // This failure is logged at information level and then rethrown unchanged.
                _logger.Information("Failed to un register incremental item. ListId: {0}, ItemId: {1}", listId, itemId);
                throw;
            }
        }

        /// <summary>
        /// Deletes many registrations in one transaction, matched on each element's ListId and
        /// ItemId. The count can exceed the element count when an item was registered more than
        /// once, and fall short for items never registered.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int UnRegisterIncrementalItems(IEnumerable<IncrementalListItem> items)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                        
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result =
                                connection.Execute(
                                    "DELETE FROM incremental WHERE list_id = @ListId AND item_id=@ItemId", items, transaction);

                            // Committed only after the delete has run for every element.
                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Logged at information level without the exception object, as in the single-item
                // variant, then rethrown.
                _logger.Information("Failed to un register incremental items");
                throw;
            }
        }

        /// <summary>
        /// Reads the whole incremental table and maps the rows onto IncrementalListItem.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public IEnumerable<IncrementalListItem> GetIncrementalItems()
        {
            try
            {
                // Returns the whole incremental table with no filter or order.
                using (var connection = GetReadOnlyConnection())
                {
                    // SELECT * relies on the underscore name matching set in the constructor to
                    // fill properties from snake_case columns such as unique_value.
                    return connection.Query<IncrementalListItem>("SELECT * FROM incremental");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get incremental items");
                throw;
            }
        }

        /// <summary>
        /// Finds the item id registered for one unique value of one list on one web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int GetIncrementalTargetItemId(string listId, string webUrl, string uniqueProp, string uniqueValue)
        {
            try
            {
                // All four arguments must match. A registration for the same list under a
                // different web_url does not count.
                using (var connection = GetReadOnlyConnection())
                {
                    // With no matching row, Dapper yields default(int), so 0 means "not
                    // registered". If several rows match, the first one returned is used.
                    return
                        connection.ExecuteScalar<int>(
                            "SELECT item_id FROM incremental WHERE unique_prop=@UniqueProp AND unique_value=@UniqueValue AND list_id=@ListId AND web_url=@WebUrl",
                            new IncrementalListItem { ListId = listId, WebUrl = webUrl, UniqueProp = uniqueProp, UniqueValue = uniqueValue });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get incremental items. ListId:{0}, WebUrl: {1}, UniqueProp:{2}, Value: {3}", listId, webUrl, uniqueProp, uniqueValue);
                throw;
            }
        }

        /// <summary>
        /// Stores one list setting row with no explicit transaction. The three parameters come from
        /// ListId, WebUrl and UniqueProp on the item.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public bool RegisterListInfo(ListInfoItem item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // Records which property identifies items of a list. True means one row was
                    // inserted.
                    var result =
                         connection.Execute(
                             "INSERT INTO list_info(list_id, web_url, unique_prop) VALUES (@ListId, @WebUrl, @UniqueProp)", item);
                    return result > 0;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to register list info");
                throw;
            }
        }

        /// <summary>
        /// Stores many list settings in one transaction, one insert per element. Returns the total,
        /// which is 0 for an empty sequence.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int RegisterListInfoItems(IEnumerable<ListInfoItem> item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                        
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result =
                                connection.Execute(
                                    "INSERT INTO list_info(list_id, web_url, unique_prop) VALUES (@ListId, @WebUrl, @UniqueProp)", item, transaction);
                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to register list info items");
                throw;
            }
        }

        /// <summary>
        /// Removes all settings of one list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public bool UnRegisterListInfoItem(string listId)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // Removes every settings row of the list, whatever its unique property. False
                    // when none existed.
                    var result =
                         connection.Execute(
                             "DELETE FROM list_info WHERE list_id=@ListId", new ListInfoItem { ListId = listId });
                    return result > 0;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to unregister list item item. ListId: {0}", listId);
                throw;
            }
        }

        /// <summary>
        /// Deletes the settings of several lists together. The total can exceed the number of ids
        /// when a list has several rows. An id given twice matches nothing on its second delete.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public int UnRegisterListInfoItems(IEnumerable<string> listIds)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                        
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // The ids are wrapped lazily. Execute enumerates them once inside the
                            // transaction and runs one delete per id.
                            var items = listIds.Select(x => new ListInfoItem { ListId = x });
                            var result =
                                connection.Execute(
                                    "DELETE FROM list_info WHERE list_id=@ListId", items, transaction);

                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to unregister list item items");
                throw;
            }
        }

        /// <summary>
        /// Returns every settings row. Unlike the other reads, it asks GetConnection for its
        /// connection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public IEnumerable<ListInfoItem> GetListInfoItems()
        {
            try
            {
                using (var connection = GetConnection())
                {
                    // Returns every stored list setting with no filter.
                    return connection.Query<ListInfoItem>("SELECT * FROM list_info");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get list info items");
                throw;
            }
        }

        /// <summary>
        /// Checks whether a list has a settings row for this exact unique property. A row for the
        /// same list under another property gives false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]

        public bool EntryForListExists(string listId, string uniqueProp)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // The count is converted to bool: 0 gives false and any positive count gives
                    // true, so duplicates still read as true.
                    return connection.ExecuteScalar<bool>(
                        "SELECT COUNT(list_id) FROM list_info WHERE list_id=@ListId AND unique_prop=@UniqueProp", new ListInfoItem { ListId = listId, UniqueProp = uniqueProp });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to check for list exists. ListId: {0}, Unique Prop: {1}", listId, uniqueProp);
                throw;
            }
        }


        // NEW MIGRATION PLAN IMPLEMENTATIONS

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int RegisterMigrationPlan(IEnumerable<MigrationPlanItem> items)
        {
            // Registers many migration plans in one transaction and returns the number inserted,
            // for example 2 for two plans.
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Column names are listed explicitly, so id is left for the database
                            // to assign. Each @name is read from the matching property of the plan
                            // item.
                            var result = connection.Execute(
                                "INSERT INTO migration_plan(ecm, is_already_exported,using_migration_api, source_path, source_id, specification_template, export_location, sitecollection_url, target_url,verification, schedule, project_path, created_date, status,remarks, export, reading, deployment,migration) VALUES (@ECM, @IsAlreadyExported,@UsingMigrationAPI, @SourcePath, @SourceID, @SpecificationTemplate, @ExportLocation, @SiteCollectionUrl, @TargetUrl,@Verification, @Schedule, @ProjectPath, @CreatedDate, @Status, @Remarks, @Export ,@Reading ,@Deployment, @Migration)",
                                items, transaction);
                            // Commits only after every plan's insert has succeeded. The new ids
                            // are not returned to the caller.
                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to register migration plan items");
                throw;
            }
        }

        /// <summary>
        /// Sets the overall status of one plan to the enum name from ToString, for example
        /// InProgress or Pending. GetRunningMigrationPlanCount and GetPendingMigrationPlan compare
        /// against those same names. A plan set to Pending here is therefore picked up by
        /// GetPendingMigrationPlan.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateMigrationPlanStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Returns false when no plan has this id. The transaction still
                            // commits.
                            var result = connection.Execute(
                                "UPDATE migration_plan set status = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets status and remarks on every plan with this project path. With the default argument,
        /// remarks is overwritten with an empty string, which clears any earlier text.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateMigrationPlanStatus(string projectPath, MigrationPlanStatus status, string remarks = "")
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // COLLATE NOCASE makes the path compare without ASCII case, so /Proj/A
                            // and /proj/a select the same plans.
                            var result = connection.Execute(
                                "UPDATE migration_plan set status = @Status, remarks = @Remarks where project_path =@ProjectPath COLLATE NOCASE", 
                                new { Status = status.ToString(), ProjectPath = projectPath, Remarks = remarks },transaction);
                            transaction.Commit();
                            // True when at least one plan had this path. Several plans sharing a
                            // path are all updated.
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Counts plans whose overall status column holds the InProgress name. The per-stage
        /// columns are not looked at.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetRunningMigrationPlanCount()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // The COUNT query always yields one row; FirstOrDefault only guards the shape
                    // and gives 0 when nothing runs.
                    return
                        connection.Query<int>(
                            "Select Count(id) from migration_plan WHERE status =@Status",
                            new { Status = MigrationPlanStatus.InProgress.ToString() }).FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get migraion plan count");
                throw;
            }
        }

        /// <summary>
        /// Counts plans stored under one project path; 0 means none. This query adds no COLLATE
        /// NOCASE, unlike the updates by path.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetMigrationPlanCountByProjectPath(string projectPath)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<int>(
                            "Select Count(id) from migration_plan WHERE project_path =@ProjectPath",
                            new { ProjectPath = projectPath }).FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get migraion plan count");
                throw;
            }
        }


        /// <summary>
        /// Returns plans whose status is the Pending name, earliest schedule first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<MigrationPlanItem> GetPendingMigrationPlan()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<MigrationPlanItem>(
                            "Select * from migration_plan WHERE status =@Status ORDER BY schedule ASC",
                            new { Status = MigrationPlanStatus.Pending.ToString() });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get auto migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Returns every plan whatever its status, in no stated order.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<MigrationPlanItem> GetAllMigrationPlan()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<MigrationPlanItem>(
                            "Select * from migration_plan");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get auto migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Filters plans by status and a start day. With Status All, every plan scheduled on or
        /// after that day is returned. With any other value, for example Pending, only plans whose
        /// status equals that text are returned. SQLite's date() reduces the filter date to its
        /// day, and the result is ordered by schedule, earliest first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<MigrationPlanItem> GetFilterdMigrationPlan(Filter filter)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    // filter is read while the parameters are built. A null filter therefore
                    // throws here, inside the try, and is logged and rethrown.
                    return
                        connection.Query<MigrationPlanItem>(
                            "Select * from migration_plan WHERE (CASE WHEN @Status ='All' THEN schedule >= Date(@Date) ELSE status =@Status and schedule >= Date(@Date) END) ORDER BY schedule ASC",
                            new { Status = filter.Status, Date = filter.Date });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get auto migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Reschedules one plan by item.Id: schedule takes item.Date and status takes item.Status.
        /// Returns false when no plan has that id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateMigrationPlanStatusandSchedule(MigrationPlanUpdateItem item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set schedule = @Schedule, status = @Status where id =@Id COLLATE NOCASE",
                                new { Id = item.Id, Status = item.Status, Schedule = item.Date }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Deletes one plan by id in a single statement without a transaction. Returns false when
        /// the id is unknown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteMigrationPlanItem(int id)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    var result =
                        connection.Execute(
                            "Delete from migration_plan WHERE id =@Id", new { Id = id });
                    return result > 0;

                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete auto migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Sets only the export stage column of one plan, stored as the enum name. The overall
        /// status and the other stage columns are untouched.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateExportStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set export = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets only the reading stage column of one plan, stored as the enum name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateReadingStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set reading = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets only the deployment stage column of one plan, stored as the enum name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateDeploymentStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set deployment = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets only the migration stage column of one plan. The overall status column is changed
        /// by the status methods, not here.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateMigrationStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set migration = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets the export column of every plan with this project path, compared without ASCII
        /// case. Returns true when at least one plan changed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateExportStatusByPath(string projectPath, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set export = @Status  where project_path =@ProjectPath COLLATE NOCASE",
                                new { Status = status.ToString(), ProjectPath = projectPath }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Path-based counterpart of UpdateReadingStatusById: every plan sharing the path gets the
        /// same reading status.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateReadingStatusByPath(string projectPath, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set reading = @Status  where project_path =@ProjectPath COLLATE NOCASE",
                                new { Status = status.ToString(), ProjectPath = projectPath }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets the deployment column on all plans with this project path. Returns false when no
        /// path matched, and the empty transaction still commits.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateDeploymentStatusByPath(string projectPath, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set deployment = @Status  where project_path =@ProjectPath COLLATE NOCASE",
                                new { Status = status.ToString(), ProjectPath = projectPath }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets the migration column on all plans with this project path. Unlike
        /// UpdateMigrationPlanStatus, it leaves status and remarks as they are.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateMigrationStatusByPath(string projectPath, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE migration_plan set migration = @Status where project_path =@ProjectPath COLLATE NOCASE",
                                new { Status = status.ToString(), ProjectPath = projectPath }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update migration item");
                throw;
            }
        }

        // NEW DELTA MIGRATION PLAN IMPLEMENTATIONS

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int RegisterDeltaMigrationPlan(IEnumerable<DeltaPlanItem> items)
        {
            // Delta plans store only project path, schedule, created date and status. The insert
            // runs once per element in one transaction and returns the total.
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "INSERT INTO delta_migration_plan(project_path,schedule,created_date, status) VALUES (@ProjectPath, @Schedule, @CreatedDate, @Status)",
                                items, transaction);
                            transaction.Commit();
                            return result;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to register delta migration plan items");
                throw;
            }
        }

        /// <summary>
        /// Sets one delta plan's status to the enum name, the text
        /// GetRunningDeltaMigrationPlanCount and GetPendingDeltaMigrationPlan look for.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateDeltaMigrationPlanStatusById(int id, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE delta_migration_plan set status = @Status where id =@Id COLLATE NOCASE", new { Id = id, Status = status.ToString() }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update delta migration item");
                throw;
            }
        }

        /// <summary>
        /// Sets the status of every delta plan with this project path, compared without ASCII case.
        /// Unlike UpdateMigrationPlanStatus, it takes no remarks.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateDeltaMigrationPlanStatus(string projectPath, MigrationPlanStatus status)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE delta_migration_plan set status = @Status where project_path =@ProjectPath COLLATE NOCASE",
                                new { Status = status.ToString(), ProjectPath = projectPath }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update delta migration item");
                throw;
            }
        }

        /// <summary>
        /// Counts delta plans whose status is the InProgress name. The count query always returns
        /// one row, so 0 means none are running.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetRunningDeltaMigrationPlanCount()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<int>(
                            "Select Count(id) from delta_migration_plan WHERE status =@Status",
                            new { Status = MigrationPlanStatus.InProgress.ToString() }).FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get delta migraion plan count");
                throw;
            }
        }

        /// <summary>
        /// Counts delta plans stored under one project path.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetDeltaMigrationPlanCountByProjectPath(string projectPath)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<int>(
                            "Select Count(id) from delta_migration_plan WHERE project_path =@ProjectPath",
                            new { ProjectPath = projectPath }).FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get delta migraion plan count");
                throw;
            }
        }

        /// <summary>
        /// Returns delta plans whose status is the Pending name, earliest schedule first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeltaPlanItem> GetPendingDeltaMigrationPlan()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<DeltaPlanItem>(
                            "Select * from delta_migration_plan WHERE status =@Status ORDER BY schedule ASC",
                            new { Status = MigrationPlanStatus.Pending.ToString() });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get delta migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Returns every delta plan whatever its status, in no stated order.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeltaPlanItem> GetAllDeltaMigrationPlan()
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<DeltaPlanItem>(
                            "Select * from delta_migration_plan");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get delta migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Applies the same filter as GetFilterdMigrationPlan to delta_migration_plan. All keeps
        /// every status, and any other value must equal the stored status text. Only plans
        /// scheduled on or after the day of filter.Date are returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeltaPlanItem> GetFilterdDeltaMigrationPlan(Filter filter)
        {
            try
            {
                using (var connection = GetReadOnlyConnection())
                {
                    return
                        connection.Query<DeltaPlanItem>(
                            "Select * from delta_migration_plan WHERE (CASE WHEN @Status ='All' THEN schedule >= Date(@Date) ELSE status =@Status and schedule >= Date(@Date) END) ORDER BY schedule ASC",
                            new { Status = filter.Status, Date = filter.Date });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get delta migraion plan");
                throw;
            }
        }

        /// <summary>
        /// Reschedules one delta plan by item.Id. The new schedule comes from item.Schedule and the
        /// status from item.Status. Returns false when no delta plan has that id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateDeltaMigrationPlanStatusandSchedule(DeltaPlanItem item)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var result = connection.Execute(
                                "UPDATE delta_migration_plan set schedule = @Schedule, status = @Status where id =@Id COLLATE NOCASE",
                                new { Id = item.Id, Status = item.Status, Schedule = item.Schedule }, transaction);
                            transaction.Commit();
                            return result > 0;
                        }
                        catch (Exception)
                        {
                            _logger.Warning("Rolling back");
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to update delta migration item");
                throw;
            }
        }

        /// <summary>
        /// Deletes one delta plan by id in a single statement without a transaction. Returns false
        /// for an unknown id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteDeltaMigrationPlanItem(int id)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    var result =
                        connection.Execute(
                            "Delete from delta_migration_plan WHERE id =@Id", new { Id = id });
                    return result > 0;

                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to delete delta migraion plan");
                throw;
            }
        }



    }
}
