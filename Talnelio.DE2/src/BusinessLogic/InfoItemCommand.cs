using System.Collections;
using System;
using Talnelio.Common;
using Talnelio.Common.Commands;
using static Talnelio.DE2.Common.StringResource;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Represents a command what executes an operation on a single InfoItem.
	/// </summary>
	public abstract class InfoItemCommand : Command
	{
		/// <summary>
		/// Returns the list of parameters for this command. Each derived command should implement this.
		/// </summary>
		/// <returns>List of parameters used when invoking the command.</returns>
		public abstract System.Collections.ArrayList GetParameters();

		/// <summary>
		/// Creates an instance of the InfoItemCommand class.
		/// </summary>
		protected InfoItemCommand()
			: base()
		{
		}
		/// <summary>
		/// Constructs an infoitem command
		/// </summary>
		/// <param name="infoItem">An infoitem.</param>
		protected InfoItemCommand(InfoItem infoItem) : base()
		{
			_infoItem = infoItem;
		}


		/// <summary>
		/// Returns the InfoStore where this command operates, or null if the command has no item.
		/// </summary>
		public virtual InfoStore InfoStore
		{
			get 
			{
				// The store comes from the single item. A command with no item has no store.
				InfoItem firstItem = FirstItem;
				if (firstItem != null)
				{
					return firstItem.InfoStore;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the InfoItem this command operates on, or null if none is set.
		/// </summary>
        protected InfoItem FirstItem
		{
			get { return _infoItem; }
		}

		/// <summary>
		/// Gets the collection of selected items in this command.
		/// </summary>
		protected InfoItemCollection SelectedItems
		{
			// This builds a new collection on every call. If no item is set, it is empty because
			// the single-item constructor ignores null.
			get { return new InfoItemCollection(_infoItem); }
		}

		/// <summary>
		/// Executes this command.
		/// </summary>
		/// <returns>True if the command was executed without errors or cancellation, false otherwise.</returns>
		public override bool Execute()
        {
            var result = base.Execute();

			// A command is recorded only after a successful run, only if it is persistent, and
			// only if it has an item.
			if (result && this is IPersistentCommand && FirstItem != null)
			{
				// Property items and property-set items reach their store through their property
				// set rather than through FirstItem.InfoStore, so each kind is recorded with the
				// store that owns it.
				if (FirstItem is PropertyItem)
				{
					((PropertyItem)FirstItem).InfoItemProperty.InfoItemPropertySet.InfoStore.AddCommandExecuted((IPersistentCommand)this);
				}
				else
                    if (FirstItem is PropertySetItem)
                    {
                        FirstItem.PropertySet.InfoStore.AddCommandExecuted((IPersistentCommand)this);
                    }
                    else
                    {
                        FirstItem.InfoStore.AddCommandExecuted((IPersistentCommand)this);
                    }
			}
			return result;
        }

		/// <summary>
		/// Sets or gets the infoitem on which this command operates.
		/// </summary>
		public InfoItem Item
		{
            get { return _infoItem; }
			set { SetInfoItems(value); }
		}

		/// <summary>
		/// Sets the infoitem on which this command operates.
		/// </summary>
		/// <param name="item">An infoitem.</param>
		/// <exception cref="InvalidOperationException">
		/// The command is running.
		/// </exception>
		protected void SetInfoItems(InfoItem item)
		{
			// The item can't change while the command runs, because Execute reads FirstItem again
			// after the base run to record the command.
			if (IsRunning)
			{
				throw new InvalidOperationException("Cannot set command's items while the command is running.");
			}
            _infoItem = item;
		}

		/// <summary>
		/// See <see cref="Command.Parameters"/>.
		/// </summary>
        public override System.Collections.ArrayList Parameters
		{
			// Parameters are rebuilt by the derived class each time they are read.
			get { return GetParameters(); }
		}

		/// <summary>
		/// The infoitem this command is set to operate with.
		/// </summary>
		protected InfoItem _infoItem;
	}
}
