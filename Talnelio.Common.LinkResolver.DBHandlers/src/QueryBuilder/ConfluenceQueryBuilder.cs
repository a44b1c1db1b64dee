/*
 * A public query builder whose parameterless constructor fixes the ECM type to
 * EcmType.ConfluenceCloud and adds no members.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class ConfluenceQueryBuilder : QueryBuilderBase
    {
        #region Constructors

        public ConfluenceQueryBuilder()
            : base(EcmType.ConfluenceCloud)
        {
        }


        #endregion
    }
}
