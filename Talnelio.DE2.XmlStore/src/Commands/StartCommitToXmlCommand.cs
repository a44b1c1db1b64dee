/*
 * Specializes StartCommitToTargetCommand for the XML store without adding behavior; each
 * constructor forwards its arguments to the base. The three-argument form chains to the
 * four-argument one with enableWhenNothingToCommit set to false, and the parameterless form calls
 * the base default.
 */
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.XmlStore.Commands
{
    public class StartCommitToXmlCommand : StartCommitToTargetCommand
    {
        public StartCommitToXmlCommand()
            : base()
        {
        }

        public StartCommitToXmlCommand(InfoStoreVisualManager manager,
                                              InfoItem activeItem)
            : base(manager,activeItem)
        {
        }
        public StartCommitToXmlCommand(InfoStoreVisualManager manager,
                                              InfoItem activeItem, bool showWarningMessage)
            : this(manager, activeItem, showWarningMessage, false)
        {
        }

        public StartCommitToXmlCommand(InfoStoreVisualManager manager,
                                              InfoItem activeItem, bool showWarningMessage, bool enableWhenNothingToCommit)
            : base(manager, activeItem, showWarningMessage, enableWhenNothingToCommit)
        {
        }
    }
}
