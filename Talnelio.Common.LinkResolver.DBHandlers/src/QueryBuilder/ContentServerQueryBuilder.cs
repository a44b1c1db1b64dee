/*
 * A query builder tied to EcmType.ContentServer; it only forwards that type to the
 * QueryBuilderBase constructor.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class ContentServerQueryBuilder : QueryBuilderBase
    {
        #region Constructors
        public ContentServerQueryBuilder() : base(EcmType.ContentServer)
        {
        }
        #endregion
    }
}
