/*
 * A query builder tied to EcmType.DocuShare; its constructor only forwards that type to
 * QueryBuilderBase.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder
{
    using Talnelio.LinkResolver.Common;

    public class DocuShareQueryBuilder : QueryBuilderBase
    {
        #region Constructors
        public DocuShareQueryBuilder() : base(EcmType.DocuShare)
        {
        }
        #endregion
        
    }
}
