#region

using System.Collections;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of <see cref="RenamePropertyItemCommand"/>. 
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// If has no sense for stores that do not support modifications,
    /// the modifications made by this commands would be lost after the process 
    /// reloads of the store.
    /// </summary>
    public class StartRenamePropertySetCommand : InfoStoreVisualManagerCommandBase
    {
        #region Fields
        /// <summary>
        /// A null value means "start inline editing" instead of renaming directly.
        /// </summary>
        readonly string _newName;
        #endregion
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StartRenamePropertySetCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItem"/> 
        /// that will support the action of this command</param>
        public StartRenamePropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : this(manager, infoItem, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItem"/> 
        /// that will support the action of this command</param>
        /// <param name="newName">The new name of the info item, null if not defined</param>
        public StartRenamePropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem, string newName)
            : base(manager, infoItem)
        {
            _newName = newName;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Short description of the results of the 
        /// command ( Rename PropertySet )
        /// </summary>
        public override string Description
        {
            get { return "Rename PropertySet"; }
        }

        /// <summary>
        /// Indicates if the command supports the execution with multiple items.
        /// </summary>
        public override bool SupportsMultipleItems
        {
            get
            {
                // Inline renaming works on one item at a time.
                return false;
            }
        }
        /// <summary>
        /// The <see cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/> of the 
        /// <see cref="InfoStoreVisualManagerCommandBase.Item"/>  must be enabled,
        /// and <see cref="InfoItem.CanBeRenamed"/>.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                if (FirstItem == null)
                {
                    return false;
                }

                return FirstItem.CanBeRenamed;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Executes the command. This command invokes a <see cref="RenamePropertyItemCommand"/>.
        /// The rename is made in 2 way: if the new name is not detetermined, 
        /// the item will start an edit name, 
        /// and the update is made in the finalization of the editing. If the new name
        /// is determines, the execution is directly made.
        /// <seealso cref="InfoItemCommand.ConcreteExecute"/>
        /// </summary>
        /// <returns>True if there were not problems, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            // Without a name, the manager starts an edit in the tree, and the rename happens when
            // that edit ends.
            if (_newName == null)
            {
                _manager.BeginRenameItem(FirstItem);
                return true;
            }

            return new RenamePropertyItemCommand(FirstItem, _newName).Execute();
        }

        /// <summary>
        /// Gets the parameters of this command.
        /// <seealso cref="InfoItemCommand.GetParameters"/>
        /// </summary>
        /// <returns>A list of arguments of this command</returns>
        public override ArrayList GetParameters()
        {
            ArrayList result = new ArrayList();
            result.AddRange(base.GetParameters());
            // Appended even when null, so the parameter count stays fixed.
            result.Add(_newName);
            return result;
        }
        #endregion
    }
}
