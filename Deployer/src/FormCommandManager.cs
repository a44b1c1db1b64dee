using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	/// <summary>
	/// Joins the main form's menu and tool bar items to the commands they start. Each item names a
	/// command type, optionally a check of its enabled state and the arguments the command is built
	/// with. The timer given keeps the items' enabled state current.
	/// </summary>
	public class FormCommandManager
	{
		private class CommandItem
		{
			public Type CommandType;
			public Predicate<object> Enabled;
			public System.Func<ToolStripItem, object[]> Args;
		}

		private readonly Dictionary<ToolStripItem, CommandItem> _items = new Dictionary<ToolStripItem, CommandItem>();

		public FormCommandManager(Timer timer)
		{
			if (timer != null)
			{
				timer.Tick += (sender, e) => UpdateItems();
				timer.Start();
			}
		}

		public void AddCommandItem(ToolStripItem item, Type commandType, params object[] args)
		{
			Add(item, commandType, null, i => args);
		}

		public void AddCommandItem(ToolStripItem item, Type commandType, Predicate<object> enabled, params object[] args)
		{
			Add(item, commandType, enabled, i => args);
		}

		public void AddCommandItem(ToolStripItem item, Type commandType, System.Func<object[]> args)
		{
			Add(item, commandType, null, i => args());
		}

		public void AddCommandItem(ToolStripItem item, Type commandType, Predicate<object> enabled, System.Func<ToolStripItem, object[]> args)
		{
			Add(item, commandType, enabled, args);
		}

		private void Add(ToolStripItem item, Type commandType, Predicate<object> enabled, System.Func<ToolStripItem, object[]> args)
		{
			if (item == null || commandType == null)
				return;
			_items[item] = new CommandItem { CommandType = commandType, Enabled = enabled, Args = args };
		}

		public void RemoveCommandItem(ToolStripItem item)
		{
			if (item != null)
				_items.Remove(item);
		}

		public bool Handles(ToolStripItem item)
		{
			return item != null && _items.ContainsKey(item);
		}

		/// <summary>
		/// The item's own check, where one is given, must pass, and the command, built with the
		/// item's arguments, must say it is enabled.
		/// </summary>
		public bool IsItemActive(ToolStripItem item)
		{
			CommandItem commandItem;
			if (item == null || !_items.TryGetValue(item, out commandItem))
				return false;
			try
			{
				if (commandItem.Enabled != null && !commandItem.Enabled(item))
					return false;
				Command command = CreateCommand(item, commandItem);
				return command != null && command.Enabled;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Debug, typeof(FormCommandManager).Name, "Enabled state of '{0}' not known: {1}", commandItem.CommandType.Name, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Builds the item's command with its arguments and runs it, when the item is enabled.
		/// </summary>
		public void OnItemActivated(ToolStripItem item)
		{
			CommandItem commandItem;
			if (item == null || !_items.TryGetValue(item, out commandItem))
				return;
			if (!IsItemActive(item))
				return;
			Command command = CreateCommand(item, commandItem);
			if (command != null)
				command.Execute();
		}

		public void UpdateItems()
		{
			foreach (var pair in new List<KeyValuePair<ToolStripItem, CommandItem>>(_items))
			{
				pair.Key.Enabled = IsItemActive(pair.Key);
			}
		}

		private static Command CreateCommand(ToolStripItem item, CommandItem commandItem)
		{
			object[] args = commandItem.Args != null ? commandItem.Args(item) : null;
			return (Command)Activator.CreateInstance(commandItem.CommandType, args != null && args.Length > 0 ? args : null);
		}
	}
}
