/*
 * Contract for objects that hand out SQL for the UrlMap and deployment tables, together with
 * matching parameter arrays. Implementations are stateful: BuildQuery and the deployment methods
 * record values, and the parameter properties are read afterwards to bind those values. A caller
 * must therefore prepare one statement, read its parameters, then move to the next. Queries whose
 * text ends in IN expect the caller to append the value list.
 */
using System;
using Talnelio.LinkResolver.Common;

namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    public interface IQueryBuilder
    {
        #region For Deployment Table
        //Queries for deployment table
        string GetItemsInfoForDeployment(string targetparenturl, string targetparentlistguid);
        string GetItemsInfoBySourceUrlForDeployment(string sourceUrl);
        string InsertItemsInfoDuringReload(string targetparenturl, string sourceurl, string targeturl, string targetparentlistguid, string itemid,string targetitemuniqueid, Boolean isLeaf, string itemname, string itempropertyvalue,string createdDate);
        string RemoveItemFromDeploymentTable(string targetparentguid);
        string DeleteCurrentItemFromDeploymentTable();
        string SelectItemsAndChildrenFromDeploymentTable();
        /// <summary>
        /// The name is spelled this way in the contract, and implementers must match it exactly.
        /// </summary>
        string GetDeleteByParetUrlsDeployment();
        #endregion

        #region methods
        void BuildQuery(string sourceItemId);

        void BuildQuery(string sourceItemId, string targetItemId, object extraData);

        /// <summary>
        /// Full form. The shorter overloads in QueryBuilderBase forward here with defaults.
        /// </summary>
        void BuildQuery(string sourceItemId, string targetItemId, string targetParentId, bool isLeafItem, object extraData);

        /// <summary>
        /// The backend picks a variant, such as a SQLite text that compares case-insensitively.
        /// </summary>
        string GetSelectQuery(BackEndType backEnd);
        string GetInsertQuery();
        string GetUpdateQuery();

        string GetSelectChildContainersQuery(BackEndType backEnd);
		string GetSelectChildContainersQueryForDeploymentTable(BackEndType backEnd);
        /// <summary>
        /// Returns a statement prefix. The caller appends the parenthesised target list and binds
        /// DeleteByTargetUrlsParameters for the parent.
        /// </summary>
        string GetDeleteByTargetUrlsQuery();
        string GetDeleteByParentUrlsQuery();

        #endregion

        #region params
        /// <summary>
        /// Each property builds its array from the values recorded by the most recent preparing
        /// call.
        /// </summary>
        Parameter[] SelectParameters { get; }
        Parameter[] InsertParameters { get; }
        Parameter[] UpdateParameters { get; }
		Parameter[] SelectParametersForDeployment { get; }
		Parameter[] SelectParametersBySourceForDeployment { get; }
		Parameter[] DeleteDeploymentTableParameters { get; }
		Parameter[] InsertParametersForDeployment { get; }
        Parameter[] DeleteByTargetUrlsParameters { get; }
        Parameter[] DeleteByParentUrlsParameters { get; }
        Parameter[] SelectChildContainersParameters { get; }

        #endregion
    }
}
