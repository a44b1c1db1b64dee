#region

using System.Collections;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of <see cref="CreatePropertySetCommand"/>, it will be usually
    /// executed from the UI throw a <see cref="Talnelio.Common.Commands.CommandManager"/>.
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartAddPropertySetCommand : InfoStoreVisualManagerCommandBase
    {
        #region Fields

        /// <summary>
        /// Passed unchanged to CreatePropertySetCommand. The default constructor chain sets it to
        /// 0.
        /// </summary>
        private readonly int _compositeType;

        #endregion
        #region Constructors

        /// <summary>
        /// Just creates an instance of the command.
        /// </summary>
        public StartAddPropertySetCommand()
        {
        }

        /// <summary>
        /// Just creates an instance of the command.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItem"/> selected, the
        /// info item that will support the action of this command</param>
        public StartAddPropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem) : this(manager, infoItem, 0)
        {
        }

        /// <summary>
        /// Just creates an instance of the command.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItem"/> selected, the
        /// info item that will support the action of this command</param>
        /// <param name="compositeType">Defines the way that the new property set will be managed
        /// if it is used by a composite</param>
        public StartAddPropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem, int compositeType) : base(manager, infoItem)
        {
            _compositeType = compositeType;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Short description of the results of the 
        /// command (Add New PropertySet)
        /// </summary>
        public override string Description
        {
          get
          {
            return "Add New PropertySet";
          }
        }

        /// <summary>
        /// Disabled for property items; otherwise enabled when the store allows modifications.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                // Property sets are created at store level, so the command is never offered while
                // a single property is selected.
                if (Item is PropertyItem)
                {   
                    return false;
                }
                return _manager.InfoStore.AllowsModifications;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Just executes the command
        /// </summary>
        /// <returns>True if all ok, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            // The visual manager wraps the store, so the new set is created in the underlying base
            // store. This cast requires the manager's store to be a PropertiesInfoStore.
            CreatePropertySetCommand command = new CreatePropertySetCommand(((PropertiesInfoStore) _manager.InfoStore).BaseInfoStore, _compositeType); 
            bool result = command.Execute();

            if (result)
            {
                // The created set is looked up again through the wrapping store so that the tree
                // item, not the raw set, gets selected.
                PropertySetItem newPropertySetItem =
                    ((PropertiesInfoStore) _manager.InfoStore).GetPropertySetItem(command.NewPropertySet);
                _manager.SelectCreatedInfoItem(newPropertySetItem);
            }

            return result;
        }

        /// <summary>
        /// Gets the paramenters of this command.
        /// <seealso cref="InfoItemCommand.GetParameters"/>
        /// </summary>
        /// <returns>The list of arguments of this command</returns>
        public override ArrayList GetParameters()
        {
            ArrayList result = new ArrayList();
            // The composite type is appended after the base parameters, so replaying the command
            // keeps the same mode.
            result.AddRange(base.GetParameters());
            result.Add(_compositeType);
            return result;
        }

        #endregion
    }
}
