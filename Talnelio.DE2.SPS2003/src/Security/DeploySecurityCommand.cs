/*
 * Wraps security deployment as a command that may run asynchronously: it passes the options to the
 * source handler's DeploySecurity only when the DeploySecurity option is set and a handler was
 * supplied, and it reports success either way.
 */
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Security
{
    public class DeploySecurityCommand : Command
    {
        private readonly SPS2003SourceHandler _sourceHandler;
        private readonly DeployItemsOptions _options;

        public DeploySecurityCommand(SPS2003SourceHandler sourceHandler, DeployItemsOptions options)
        {
            _sourceHandler = sourceHandler;
            _options = options;
        }

        protected override bool ConcreteExecute()
        {
            if (_options.DeploySecurity && (_sourceHandler != null))
            {
                _sourceHandler.DeploySecurity(_options, false);
            }
            return true;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }
    }
}
