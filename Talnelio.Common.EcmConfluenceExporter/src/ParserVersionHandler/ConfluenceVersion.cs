/*
 * Abstract base for the per-version page parsers; each subclass's Execute turns a page's raw
 * content for an Item into a PageContentResponse.
 */
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public abstract class ConfluenceVersion
    {
        #region Constructors
        protected ConfluenceVersion()
        {

        }
        #endregion

        #region Methods
        public abstract PageContentResponse Execute(string pageContent, Item item);
        #endregion
    }
}
