using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;

namespace Talnelio.DE2.FileSystem.Commands
{
    /// <summary>
    /// A commit command for the file-system target; every overload passes straight to
    /// StartCommitToTargetCommand.
    /// </summary>
    public class StartCommitToFileSystem : StartCommitToTargetCommand
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="StartCommitToFileSystem"/> class.
		/// </summary>
		public StartCommitToFileSystem()
			: base() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="StartCommitToFileSystem"/> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="activeItem">The active item.</param>
		public StartCommitToFileSystem(InfoStoreVisualManager manager, InfoItem activeItem)
			: base(manager, activeItem) {}

    	/// <summary>
		/// Initializes a new instance of the <see cref="StartCommitToFileSystem"/> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="activeItem">The active item.</param>
		/// <param name="showWarningMessage">If true and nothing to commit, shows a warning message.</param>
		public StartCommitToFileSystem(InfoStoreVisualManager manager, InfoItem activeItem, bool showWarningMessage)
			: this(manager, activeItem, showWarningMessage, false) {}

    	/// <summary>
		/// Initializes a new instance of the <see cref="StartCommitToFileSystem"/> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="activeItem">The active item.</param>
		/// <param name="showWarningMessage">If true and nothing to commit, shows a warning message.</param>
		/// <param name="enableWhenNothingToCommit">If true, enables the command to make it possible to commit a folder.</param>
		public StartCommitToFileSystem(InfoStoreVisualManager manager, InfoItem activeItem, bool showWarningMessage, bool enableWhenNothingToCommit)
			: base(manager, activeItem, showWarningMessage, enableWhenNothingToCommit)
		{
		}
    }

}
