#region

using System;
using System.Collections;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// This command rename a <see cref="InfoItem"/> in a <see cref="InfoStore"/>
    /// If has no sense for stores that do not support modifications,
    /// because the modifications made by this commands would be lost after the process 
    /// reloads of the store.
    /// The command could be executed asynchronously (<see cref="CanExecuteAsync"/>),
    /// since it is quick enough and could be executed in background without freezing the
    /// GUI.
    /// </summary>
    public class RenamePropertyItemCommand : InfoItemCommand
    {
        #region Constructor
        /// <summary>
        /// Rename the <see cref="InfoItem"/> passed as is argument. If the parent store does not support the 
        /// rename of the item (<see cref="InfoStore.CanRenameItem"/>), the command simply does not nothing
        /// Instances a <see cref="RenamePropertyItemCommand"/>.
        /// <see cref="Talnelio.Common.Commands.Command"/>
        /// </summary>
        /// <param name="item">The <see cref="InfoItem"/> to renamed</param>
        /// <param name="newName">The new name of the <see cref="InfoItem"/></param>  
        public RenamePropertyItemCommand(InfoItem item, string newName) : base(item)
        {
            // A null name is rejected up front, so the store never receives a null name.
            if (newName == null)
            {
                throw new ArgumentNullException("newName");
            }
            _newName = newName;
        }

        #endregion
        #region Properties
        /// <summary>
        /// Indicates whether this <see cref="Command"/> supports async execution. 
        /// This is a light command, so it supports
        /// the async execution.
        /// Its value is setted to true.
        /// <seealso cref="Talnelio.Common.Commands.Command.CanExecuteAsync"/>
        /// </summary>
        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Executes the rename of the <see cref="InfoItemCommand.Item"/>.
        /// If the store does not has support
        /// for the action (<see cref="InfoStore.CanRenameItem(InfoItem, string)"/>) the command
        /// does not do anything.
        /// </summary>
        /// <returns>True if the <see cref="Item"/> is correctly renamed. False otherwise</returns>
        protected override bool ConcreteExecute()
        {
            // The store decides whether the rename is allowed. A refused rename returns false
            // instead of throwing, so stores that cannot rename simply leave the item unchanged.
            if(!InfoStore.CanRenameItem(FirstItem,_newName))
            {
                return false;
            }
            InfoStore.RenameItem(FirstItem,_newName);
            return true;
        }

        /// <summary>
        /// Gets the parameters of this command.
        /// <seealso cref="InfoItemCommand.GetParameters"/>
        /// </summary>
        /// <returns>An array list of arguments of this command</returns>
        public override ArrayList GetParameters()
        {
            // Parameter order is store type, store location, item URL, then the new name. The
            // first three are only added when there is an item, while the new name is always last.
            ArrayList result = new ArrayList();
            if (FirstItem != null)
            {
                result.Add(FirstItem.InfoStore.GetType().ToString());
                result.Add(FirstItem.InfoStore.Location.ToString());
                result.Add(_infoItem.Url);
            }
            result.Add(_newName);
            return result;
        }
        #endregion


        readonly string _newName;
    }

}
