/*
 * Uses every QueryBuilderBase statement and parameter set unchanged, only passing the EcmType to
 * the base.
 */
using Talnelio.LinkResolver.Common;

namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    public class SharePointQueryBuilder:QueryBuilderBase
    {
        #region Constructor

        public SharePointQueryBuilder(EcmType ecmType) : base(ecmType) { }

        #endregion
    }
}
