/*
 * A query builder tied to EcmType.ERoom; it only forwards that type to the QueryBuilderBase
 * constructor.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class ERoomQueryBuilder : QueryBuilderBase
    {
        #region Constructors
        public ERoomQueryBuilder() : base(EcmType.ERoom)
        {
        }
        #endregion
    }
}
