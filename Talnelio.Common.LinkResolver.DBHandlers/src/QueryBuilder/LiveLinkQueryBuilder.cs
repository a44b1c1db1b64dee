/*
 * A query builder whose parameterless constructor fixes the ECM type to EcmType.LiveLink and adds
 * no members.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class LiveLinkQueryBuilder : QueryBuilderBase
    {
        #region Constructors

        public LiveLinkQueryBuilder()
            : base(EcmType.LiveLink)
        {
        }

        #endregion
    }
}
