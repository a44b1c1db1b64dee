/*
 * A no-op command whose enabled state is fixed at true, ignoring any checks in the base class;
 * executing it does nothing and reports false.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// always available
    /// </summary>
    public class StartAlwaysAvailableDummyCommand : InfoStoreVisualManagerCommandBase
    {
        public StartAlwaysAvailableDummyCommand()
        {
        }

        public StartAlwaysAvailableDummyCommand(InfoStoreVisualManager manager, InfoItem activeItem) : base(manager, activeItem)
        {
        }

        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Returns false to report that nothing was executed.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            return false;
        }
    }
}
