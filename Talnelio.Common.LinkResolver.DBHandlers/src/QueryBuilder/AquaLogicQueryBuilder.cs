/*
 * Declares an internal query builder that passes whatever EcmType it is given straight to
 * QueryBuilderBase and adds nothing else.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    internal class AquaLogicQueryBuilder : QueryBuilderBase
    {
        #region Constructors

        public AquaLogicQueryBuilder(EcmType ecmType) : base(ecmType)
        {
        }

        #endregion
    }
}
