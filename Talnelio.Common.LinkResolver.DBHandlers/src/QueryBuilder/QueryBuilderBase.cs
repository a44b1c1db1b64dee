/*
 * Supplies SQL text and matching parameter arrays for the UrlMap and DeploymentListItemInfo
 * tables, for one EcmType fixed at construction. A caller first calls BuildQuery or a deployment
 * method, which store URLs, ids and flags in private fields; some of these calls also return the
 * statement. The caller then reads the matching Parameter[] property, which builds a new array
 * from the current field values on each read. Every preparing call overwrites the shared fields,
 * so one instance must prepare and bind statements one at a time. Statements ending in IN are
 * prefixes completed by the caller.
 */
using System;
using System.Data;
using Talnelio.LinkResolver.Common;

namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    public class QueryBuilderBase : IQueryBuilder
    {
        #region Private Variables

        /// <summary>
        /// Set only by GetItemsInfoForDeployment, InsertItemsInfoDuringReload and
        /// RemoveItemFromDeploymentTable. SelectParametersForDeployment calls ToString on it, so
        /// one of those methods must run first.
        /// </summary>
        private string _targetParentGUID;

        private readonly EcmType _ecmType;
        private string _sourceItemUrl;
        private string _targetItemUrl;
        /// <summary>
        /// BuildQuery stores empty instead of null. DeleteByTargetUrlsParameters and the deployment
        /// parameter sets call string methods on this field, so it must not be null when they are
        /// read.
        /// </summary>
        private string _targetParentUrl;
        private bool _isLeafItem;
        private object _extraData;
        private string _registeringItemId;
        private string _targetItemUniqueId;
        private string _targetItemName;
        private string _targetItemPropertyValue;

        /// <summary>
        /// Kept as the caller's text and bound unchanged to CreatedDate.
        /// </summary>
        private string _currentdateTime;

        #endregion

        #region Query constants (Not merged)

        private const string INSERT_STATEMENT = @"INSERT INTO UrlMap(EcmType,SourceItemId,TargetUrl,TargetParentId,IsLeafItem,ExtraData) values (@EcmType,@SourceId,@TargetId,@TargetParentId,@IsLeafItem,@ExtraData)";


        private const string SELECT_STATEMENT = @"SELECT TargetUrl, ExtraData FROM UrlMap WHERE EcmType=@EcmType and SourceItemId IN ";


        /// <summary>
        /// COLLATE NOCASE makes the source-id match case-insensitive on SQLite.
        /// </summary>
        private const string SELECT_STATEMENT_SQLITE = @"SELECT TargetUrl, ExtraData FROM UrlMap WHERE EcmType=@EcmType and SourceItemId COLLATE NOCASE IN ";

        /// <summary>
        /// Matches on both columns of the UrlMap primary key, so at most one row changes.
        /// </summary>
        private const string UPDATE_STATEMENT = @"UPDATE UrlMap SET ExtraData = @ExtraData WHERE SourceItemId = @SourceId AND TargetUrl = @TargetId";

        /// <summary>
        /// Two parent parameters let the parent match whether it is stored with spaces or with %20.
        /// DeleteByTargetUrlsParameters fills both.
        /// </summary>
        private const string DELETE_BY_TARGET_URLS_STATEMENT = @"DELETE FROM UrlMap WHERE (TargetParentId=@Parent OR TargetParentId=@Parent1) AND TargetUrl IN ";

        private const string DELETE_BY_PARENT_URLS_STATEMENT = @"DELETE FROM UrlMap WHERE TargetParentId IN ";

		private const string DELETE_DEPLOYMENT_BY_PARENT_URLS_STATEMENT = @"DELETE FROM DeploymentListItemInfo WHERE TargetParentUrl IN ";

		/// <summary>
		/// IsLeafItem = 0 keeps only containers. DISTINCT collapses a target URL that appears under
		/// several source ids.
		/// </summary>
		private const string SELECT_CHILD_CONTAINERS_STATEMENT = @"SELECT DISTINCT TargetUrl FROM UrlMap WHERE IsLeafItem = 0 AND TargetParentId IN ";
		private const string SELECT_CHILD_CONTAINERS_STATEMENT_SQLITE = @"SELECT DISTINCT TargetUrl FROM UrlMap WHERE IsLeafItem = 0 AND TargetParentId COLLATE NOCASE IN ";

		//Queries for deployment table
		private const string INSERT_ITEMS_RETRIEVED_DURING_DEPLOYMENT = @"INSERT INTO DeploymentListItemInfo (TargetParentGuid,EcmType,SourceUrl,TargetUrl,TargetParentUrl, TargetItemID, TargetItemUniqueID,IsLeafItem, TargetItemName, TargetItemPropertyValue, CreatedDate) VALUES(@TargetParentGuid,@EcmType,@SourceUrl,@TargetUrl,@TargetParentUrl,@TargetItemID,@TargetItemUniqueID,@IsLeafItem,@TargetItemName,@TargetItemPropertyValue,@CreatedDate)";

		/// <summary>
		/// Rows with an empty TargetItemID survive. Rows where it is NULL survive too, because a
		/// comparison with NULL is never true in SQL.
		/// </summary>
		private const string DELETE_ITEMS_FROM_DEPLOYMENT_TABLE = "DELETE FROM DeploymentListItemInfo WHERE TargetParentGuid=@TargetParentGuid AND TargetItemID !=''";

		/// <summary>
		/// The parameter is compared with LOWER(TargetParentUrl), and GetItemsInfoForDeployment
		/// lower-cases it before binding to match.
		/// </summary>
		private const string RETRIEVE_ITEMS_FOR_DEPLOYMENT = "SELECT TargetUrl, TargetItemID,TargetItemUniqueID,TargetItemName, TargetItemPropertyValue FROM DeploymentListItemInfo WHERE TargetParentGuid=@TargetParentGuid AND LOWER(TargetParentUrl)=@TargetParentUrl";

		/// <summary>
		/// The subquery takes the TargetParentGuid of the newest row for this source and parent,
		/// ordered by CreatedDate. The outer query then returns every row with that guid under the
		/// same parent.
		/// </summary>
		private const string RETRIEVE_ITEMS_BY_SOURCEURL_FOR_DEPLOYMENT = "SELECT SourceUrl,TargetUrl,TargetItemID,TargetItemUniqueID,TargetItemName, TargetItemPropertyValue, TargetParentGuid FROM DeploymentListItemInfo WHERE TargetParentGuid = (SELECT TargetParentGuid FROM DeploymentListItemInfo WHERE LOWER(SourceUrl)=@SourceUrl AND LOWER(TargetParentUrl)=@TargetParentUrl ORDER BY CreatedDate DESC LIMIT 1 ) AND LOWER(TargetParentUrl) = @TargetParentUrl";

		private const string DELETE_CURRENT_ITEMS_FROM_DEPLOYMENT_TABLE = "DELETE FROM DeploymentListItemInfo WHERE TargetUrl IN ";

		private const string SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE = @"SELECT DISTINCT TargetUrl FROM DeploymentListItemInfo WHERE IsLeafItem = 0 AND TargetParentUrl IN ";
		
		private const string SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE_SQLITE = @"SELECT DISTINCT TargetUrl FROM DeploymentListItemInfo WHERE IsLeafItem = 0 AND TargetParentUrl COLLATE NOCASE IN ";

        #endregion

        #region Constructor

        /// <summary>
        /// The EcmType cannot change afterwards. A different type needs a new builder.
        /// </summary>
        public QueryBuilderBase(EcmType ecmType)
        {
            _ecmType = ecmType;
        }

        #endregion

        #region IQueryBuilder Members

        /// <summary>
        /// Forwards with no target, no parent, not a leaf and no extra data, leaving only the
        /// source id for the next parameter read.
        /// </summary>
        public virtual void BuildQuery(string sourceItemId)
        {
            BuildQuery(sourceItemId, null, null);
        }

        public virtual void BuildQuery(string sourceItemId, string targetItemId, object extraData)
        {
            BuildQuery(sourceItemId, targetItemId, null, false, extraData);
        }

        /// <summary>
        /// A null targetParentId becomes empty, so later Contains and Replace calls on the parent
        /// do not fail.
        /// </summary>
        public virtual void BuildQuery(string sourceItemId, string targetItemId, string targetParentId, bool isLeafItem, object extraData)
        {
            _sourceItemUrl = sourceItemId;
            _targetItemUrl = targetItemId;
            _targetParentUrl = targetParentId ?? string.Empty;
            _isLeafItem = isLeafItem;
            _extraData = extraData;
        }

        /// <summary>
        /// Any backend other than SQLite gets the SQL Server CE text. Unlike Queries.GetTableNames,
        /// this does not throw.
        /// </summary>
        public virtual string GetSelectQuery(BackEndType backEnd)
        {
            switch (backEnd)
            {
                case BackEndType.SqlServerCe:
                    return SELECT_STATEMENT;
                case BackEndType.SqlLite:
                    return SELECT_STATEMENT_SQLITE;

                default:
                    return SELECT_STATEMENT;
            }
        }

        public virtual string GetInsertQuery()
        {
            return INSERT_STATEMENT;
        }

        public virtual string GetUpdateQuery()
        {
            return UPDATE_STATEMENT;
        }

        /// <summary>
        /// Same fallback rule as GetSelectQuery. Only the SQLite text compares parent ids without
        /// case.
        /// </summary>
        public virtual string GetSelectChildContainersQuery(BackEndType backEnd)
        {
            switch (backEnd)
            {
                case BackEndType.SqlServerCe:
                    return SELECT_CHILD_CONTAINERS_STATEMENT;
                case BackEndType.SqlLite:
                    return SELECT_CHILD_CONTAINERS_STATEMENT_SQLITE;
                default:
                    return SELECT_CHILD_CONTAINERS_STATEMENT;
            }
        }

		/// <summary>
		/// Deployment-table version of GetSelectChildContainersQuery, with the same fallback to the
		/// SQL Server CE text.
		/// </summary>
		public virtual string GetSelectChildContainersQueryForDeploymentTable(BackEndType backEnd)
		{
			switch (backEnd)
			{
				case BackEndType.SqlServerCe:
					return SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE;
				case BackEndType.SqlLite:
					return SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE_SQLITE;
				default:
					return SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE;
			}
		}
        public virtual string GetDeleteByTargetUrlsQuery()
        {
            return DELETE_BY_TARGET_URLS_STATEMENT;
        }
		/// <summary>
		/// Lower-cases the parent with ToLowerInvariant so it matches LOWER(TargetParentUrl) in the
		/// query. For example, /Sites/A/Docs is bound as /sites/a/docs. Read
		/// SelectParametersForDeployment next.
		/// </summary>
		public virtual string GetItemsInfoForDeployment(string targetparentid, string targetparentlistguid)
		{
			_targetParentUrl = targetparentid.ToLowerInvariant();
			_targetParentGUID = targetparentlistguid;
			return RETRIEVE_ITEMS_FOR_DEPLOYMENT;
		}

		/// <summary>
		/// Accepts either a bare source URL or source|parent. For example, /src/a.docx|/sites/b
		/// sets the source to /src/a.docx and the parent to /sites/b. Segments after the second are
		/// ignored. Without a bar, the parent keeps whatever value was stored before.
		/// </summary>
		public virtual string GetItemsInfoBySourceUrlForDeployment(string sourceUrl)
		{
			if (sourceUrl.Contains("|"))
			{
				_sourceItemUrl = sourceUrl.Split('|')[0];
				_targetParentUrl = sourceUrl.Split('|')[1];

			}
			else
			{
				_sourceItemUrl = sourceUrl;
			}
			return RETRIEVE_ITEMS_BY_SOURCEURL_FOR_DEPLOYMENT;
		}
		/// <summary>
		/// Only stores the values that InsertParametersForDeployment later binds. The argument
		/// order here differs from the column order in the INSERT.
		/// </summary>
		public virtual string InsertItemsInfoDuringReload(string targetparentid, string sourceurl, string targeturl, string targetparentlistguid, string itemid, string targetitemuniqueid, Boolean isLeaf, string itemname, string itempropertyvalue, string createdDate)
		{
			_targetParentUrl = targetparentid;
			_targetParentGUID = targetparentlistguid;
			_targetItemUrl = targeturl;
			_registeringItemId = itemid;
			_targetItemUniqueId = targetitemuniqueid;
			_isLeafItem = isLeaf;
			_targetItemName = itemname;
			_targetItemPropertyValue = itempropertyvalue;
			_sourceItemUrl = sourceurl;
			_currentdateTime = createdDate;
			return INSERT_ITEMS_RETRIEVED_DURING_DEPLOYMENT;
		}

		/// <summary>
		/// Stores the guid bound by DeleteDeploymentTableParameters.
		/// </summary>
		public virtual string RemoveItemFromDeploymentTable(string targetparentguid)
		{
			_targetParentGUID = targetparentguid;
			return DELETE_ITEMS_FROM_DEPLOYMENT_TABLE;
		}

		/// <summary>
		/// A prefix ending in IN; the caller appends the target URLs. Unlike most members here,
		/// this method is not virtual.
		/// </summary>
		public string DeleteCurrentItemFromDeploymentTable()
		{
			return DELETE_CURRENT_ITEMS_FROM_DEPLOYMENT_TABLE;
		}

		/// <summary>
		/// Always returns the SQL Server CE text without NOCASE; use
		/// GetSelectChildContainersQueryForDeploymentTable for a backend-specific variant. Not
		/// virtual.
		/// </summary>
		public string SelectItemsAndChildrenFromDeploymentTable()
		{
			return SELECT_ITEMS_AND_CHILDRENS_FROM_DEPLOYMENT_TABLE;
		}

        /// <summary>
        /// A prefix ending in IN. The parent list is appended by the caller, so
        /// DeleteByParentUrlsParameters is empty.
        /// </summary>
        public virtual string GetDeleteByParentUrlsQuery()
        {
            return DELETE_BY_PARENT_URLS_STATEMENT;
        }

		/// <summary>
		/// Deployment-table version of GetDeleteByParentUrlsQuery, also completed by the caller's
		/// IN list.
		/// </summary>
		public virtual string GetDeleteByParetUrlsDeployment()
		{
			return DELETE_DEPLOYMENT_BY_PARENT_URLS_STATEMENT;
		}
        #endregion

        #region Params

        public virtual Parameter[] SelectParameters
        {
            get
            {
                Parameter[] queryParams = { 
					                          new Parameter("EcmType", "@EcmType", _ecmType.ToString(),DbType.String)                
				                            };

                return queryParams;
            }
        }

        /// <summary>
        /// Values come from the last BuildQuery call. ExtraData is bound as binary and IsLeafItem
        /// as boolean.
        /// </summary>
        public virtual Parameter[] InsertParameters
        {
            get
            {
                Parameter[] queryParams = {
					                          new Parameter("SourceItemId", "@SourceId", _sourceItemUrl,DbType.String)
					                          ,new Parameter("EcmType","@EcmType",_ecmType.ToString(),DbType.String)                                                                                      
					                          ,new Parameter("TargetUrl","@TargetId",_targetItemUrl,DbType.String)
					                          ,new Parameter("TargetParentId","@TargetParentId",_targetParentUrl,DbType.String)
					                          ,new Parameter("IsLeafItem","@IsLeafItem",_isLeafItem, DbType.Boolean)
					                          ,new Parameter("ExtraData","@ExtraData",_extraData,DbType.Binary)
											  ,new Parameter("Column1","@Column1",_targetParentGUID,DbType.String)
				                            };

                return queryParams;
            }
        }

        /// <summary>
        /// Pairs with UPDATE_STATEMENT. The source and target ids locate the row, and ExtraData
        /// replaces its stored blob.
        /// </summary>
        public virtual Parameter[] UpdateParameters
        {
            get
            {
                Parameter[] queryParams = 
				{		          
					new Parameter("ExtraData","@ExtraData",_extraData,DbType.Binary)
					,new Parameter("SourceItemId","@SourceId",_sourceItemUrl,DbType.String)
					,new Parameter("TargetUrl","@TargetId",_targetItemUrl,DbType.String)
				};

                return queryParams;
            }
        }

		/// <summary>
		/// Calls ToString on the guid and parent, so GetItemsInfoForDeployment must have set both
		/// first, or a NullReferenceException results.
		/// </summary>
		public virtual Parameter[] SelectParametersForDeployment
		{
			get
			{
				Parameter[] queryParams = { 
					                          new Parameter("EcmType", "@EcmType", _ecmType.ToString(),DbType.String)
											  ,new Parameter("TargetParentGuid", "@TargetParentGuid", _targetParentGUID.ToString(),DbType.String)                
											  ,new Parameter("TargetParentUrl", "@TargetParentUrl", _targetParentUrl.ToString(),DbType.String)                
				                            };

				return queryParams;
			}
		}

		public virtual Parameter[] SelectParametersBySourceForDeployment
		{
			get
			{
				Parameter[] queryParams = { 
					                          new Parameter("EcmType", "@EcmType", _ecmType.ToString(),DbType.String)
											  ,new Parameter("SourceItemId", "@SourceUrl", _sourceItemUrl.ToString(),DbType.String)    
											  ,new Parameter("TargetParentUrl", "@TargetParentUrl", _targetParentUrl.ToString(),DbType.String)                
				                            };

				return queryParams;
			}
		}

		/// <summary>
		/// The guid comes from RemoveItemFromDeploymentTable.
		/// </summary>
		public virtual Parameter[] DeleteDeploymentTableParameters
		{
			get
			{
				Parameter[] queryParams = { 
					                          new Parameter("EcmType", "@EcmType", _ecmType.ToString(),DbType.String)
											  ,new Parameter("TargetParentGuid", "@TargetParentGuid", _targetParentGUID,DbType.String)                
				                            };

				return queryParams;
			}
		}

		public virtual Parameter[] InsertParametersForDeployment
		{
			get
			{
				Parameter[] queryParams = { 
					                        new Parameter("EcmType","@EcmType",_ecmType.ToString(),DbType.String)
											,new Parameter("TargetParentGuid","@TargetParentGuid",_targetParentGUID,DbType.String)  
											,new Parameter("TargetParentId","@TargetParentUrl",_targetParentUrl,DbType.String) 
											,new Parameter("TargetUrl","@SourceUrl",_sourceItemUrl,DbType.String)
											,new Parameter("TargetUrl","@TargetUrl",_targetItemUrl,DbType.String)
											,new Parameter("TargetItemID","@TargetItemID",_registeringItemId,DbType.String)
											,new Parameter("TargetItemUniqueID","@TargetItemUniqueID",_targetItemUniqueId,DbType.String)
											,new Parameter("IsLeafItem","@IsLeafItem",_isLeafItem, DbType.Boolean)
											,new Parameter("TargetItemName","@TargetItemName",_targetItemName,DbType.String)
											,new Parameter("TargetItemPropertyValue","@TargetItemPropertyValue",_targetItemPropertyValue,DbType.String)
											,new Parameter("CreatedDate","@CreatedDate",_currentdateTime,DbType.String)
				                        };

				return queryParams;
			}
		}


        public virtual Parameter[] DeleteByTargetUrlsParameters
        {
            get
            {
                // @Parent1 holds the other spelling of the parent. /sites/a/My%20Docs gives
                // /sites/a/My Docs, and /sites/a/My Docs gives /sites/a/My%20Docs. A parent with
                // neither form binds the same value twice. One containing both has only its %20
                // replaced.
                string targetParentUrlwithPercent = _targetParentUrl;
                if (_targetParentUrl.Contains("%20"))
                {
                    targetParentUrlwithPercent = _targetParentUrl.Replace("%20", " ");
                }
                else if (_targetParentUrl.Contains(" "))
                {
                    targetParentUrlwithPercent = _targetParentUrl.Replace(" ", "%20");
                }
                Parameter[] queryParams = { 
					                          new Parameter("TargetParentId", "@Parent", _targetParentUrl,DbType.String)
					                          ,new Parameter("TargetParentId", "@Parent1", targetParentUrlwithPercent, DbType.String) 
				                          };

                return queryParams;
            }
        }

        /// <summary>
        /// Empty because the parent URLs are written into the appended IN list rather than bound.
        /// </summary>
        public virtual Parameter[] DeleteByParentUrlsParameters
        {
            get
            {
                Parameter[] queryParams = { };

                return queryParams;
            }
        }

        /// <summary>
        /// Empty for the same reason: the parent ids for the IN list are appended by the caller.
        /// </summary>
        public virtual Parameter[] SelectChildContainersParameters
        {
            get
            {
                Parameter[] queryParams = { };

                return queryParams;
            }
        }

        #endregion

        #region Sourceitem/Target item url properties

        /// <summary>
        /// The setters let a caller change single stored values between a preparing call and the
        /// parameter read, with the same effect as passing them to BuildQuery.
        /// </summary>
        public string SourceItemUrl
        {
            get { return _sourceItemUrl; }
            set { this._sourceItemUrl = value; }
        }

        public string TargetItemUrl
        {
            get { return _targetItemUrl; }
            set { this._targetItemUrl = value; }
        }

        public EcmType EcmType
        {
            get { return _ecmType; }
        }

        /// <summary>
        /// Setting this to null bypasses BuildQuery's empty-string default.
        /// </summary>
        public string TargetParentUrl
        {
            get { return _targetParentUrl; }
            set { _targetParentUrl = value; }
        }

        public bool IsLeafItem
        {
            get { return _isLeafItem; }
            set { _isLeafItem = value; }
        }

        #endregion
    }
}
