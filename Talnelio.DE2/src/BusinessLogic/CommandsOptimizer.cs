#region

using System;
using System.Collections.Generic;
using Talnelio.Common.Commands;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// This class provides methodd to optimize a list of
    /// persistent commands so the bunch of commands would
    /// be more efficient. There are several ways of optimization:
    /// delete an entire branch or remove commands refered to the
    /// same item
    /// </summary>
    public class CommandsOptimizer
    {
        /// <summary>
        /// The store that stores the bunch of commands
        /// </summary>
        protected InfoStore _infoStore;

        /// <summary>
        /// Default constructor, create an instance of the optimizer
        /// with a specific store
        /// </summary>
        /// <param name="infoStore">The store that would be used
        /// as the store source of the optimizer</param>
        public CommandsOptimizer(InfoStore infoStore)
        {
            if (infoStore == null)
            {
                // The optimizer cannot work without a store, so a null store is rejected at
                // construction.
                throw new NullReferenceException("infoStore");
            }
            _infoStore = infoStore;
        }

        /// <summary>
        /// Removes the entire commands queue. Uses
        /// <see cref="InfoStore.ClearCommands"/> 
        /// for such.
        /// </summary>
        protected void ClearCommands()
        {
            _infoStore.ClearCommands();
        }

        /// <summary>
        /// Adds a bunch of commands
        /// </summary>
        /// <param name="commands">The commands to add</param>
        protected void AddCommands(ICollection<Command> commands)
        {
            // All operations go straight to the store's executed-commands queue; the optimizer
            // keeps no state of its own.
            _infoStore.AddCommandExecuted(commands);
        }

        /// <summary>
        /// Removes a specific command
        /// </summary>
        /// <param name="command">The command we want to remove</param>
        protected void RemoveCommand(IPersistentCommand command)
        {
            if (command == null)
            {
                throw new NullReferenceException("command");
            }
            _infoStore.RemoveCommandExecuted(command);
        }

        /// <summary>
        /// Removes a specific command efficiently, sinde we provide the
        /// info item related with the command. This assumes that the
        /// command is stored in a consecutive manner
        /// </summary>
        /// <param name="item">The info item related with the command</param>
        /// <param name="command">The command we want to remove</param>
        protected void RemoveItemCommandExecuted(InfoItem item, IPersistentCommand command)
        {
            if (item == null)
            {
                throw new NullReferenceException("item");
            }
            if (command == null)
            {
                throw new NullReferenceException("command");
            }
            // The store relies on the item's commands being stored consecutively.
            _infoStore.RemoveItemCommandExecuted(item, command);
        }

        /// <summary>
        /// Verifies if the command is stored in the commands queue
        /// </summary>
        /// <param name="command">The command to verify</param>
        /// <returns>True if the command is stored in the queue, false otherwise</returns>
        protected Boolean ContainsCommand(IPersistentCommand command)
        {
            if (command == null)
            {
                throw new NullReferenceException("command");
            }
            return _infoStore.ExecutedCommandsContains(command);
        }

        /// <summary>
        /// Gets the index of an specific <see cref="PersistentCommand"/> in
        /// the queue execution
        /// </summary>
        /// <param name="command"><see cref="PersistentCommand"/> to get the index</param>
        /// <returns>The index of the command in the execution queue</returns>
        protected Int32 IndexOfExecutedCommand(IPersistentCommand command)
        {
            if (command == null)
            {
                throw new NullReferenceException("command");
            }
            return _infoStore.GetIndexOfExecutedCommand(command);
        }

        /// <summary>
        /// Moves a <see cref="PersistentCommand"/> to the specified index in
        /// the queue execution.
        /// </summary>
        /// <param name="command"><see cref="PersistentCommand"/> to move</param>
        /// <param name="newIndex">The new index of the <see cref="PersistentCommand"/></param>
        protected void MoveCommand(IPersistentCommand command, Int32 newIndex)
        {
            if (command == null)
            {
                throw new NullReferenceException("command");
            }
            // Indexes refer to positions in the store's executed queue, as returned by
            // IndexOfExecutedCommand.
            _infoStore.MoveCommandExecuted(command, newIndex);
        }
    }
}
