/*
 * A query builder whose parameterless constructor fixes the ECM type to EcmType.DocumentumCloud
 * and adds no members.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class DocumentumCloudQueryBuilder : QueryBuilderBase
    {
        #region Constructors
        public DocumentumCloudQueryBuilder() : base(EcmType.DocumentumCloud)
        {
        }
        #endregion

    }
}
