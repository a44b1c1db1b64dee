/*
 * Picks the page parser for the connected server. A MajorVersion of exactly 3 gets
 * Confluence3Version, which takes no options, and every other value, such as 4 or 6, gets
 * Confluence5Version with the given service and options.
 */
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public class ConfluenceVersionFactory
    {
        #region Private Members
        private readonly IConfluenceVersion _version;
        #endregion

        #region Constructors
        public ConfluenceVersionFactory(IConfluenceVersion version)
        {
            _version = version;
        }
        #endregion

        #region Methods
        public ConfluenceVersion CreateConfluenceVersionHandler(ConfluenceService service, CustomOptions option)
        {
            if (_version.MajorVersion == 3)
            {
                return new Confluence3Version(service);
            }
            return new Confluence5Version(service, option);
        }
        #endregion
    }
}
