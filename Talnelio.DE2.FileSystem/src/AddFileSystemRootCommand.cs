/*
 * Reads one file system root into a FileSystemInfoStore as an asynchronous command with a progress
 * indicator. ConcreteExecute asks the store for a reader built from the root name, location,
 * analyze flag and three date filters, and lets it read everything. If a stop was signaled during
 * the read, the root with the same name is removed again and the command reports failure.
 * Otherwise the reader's failed files are kept for FailedFiles.
 */
#region Using Directives

using System;


using Talnelio.Common.Commands;


using Talnelio.DE2.BusinessLogic;


#endregion

namespace Talnelio.DE2.FileSystem
{
	public class AddFileSystemRootCommand : CommandWithProgressStatusIndicator
	{
		private readonly FileSystemInfoStore _infoStore;
		private readonly string _rootName;
		private readonly string _rootLocation;
		private readonly bool _analyze;
		private readonly DateTime _modificationFilter;
		private readonly DateTime _creationFilter;
		private readonly DateTime _accessFilter;

		private string[] _failedFiles = null;
		
		/// <summary>
		/// Passes DateTime.MinValue for all three date filters.
		/// </summary>
		public AddFileSystemRootCommand(FileSystemInfoStore infoStore, string rootName, string rootLocation, bool analyze)
			: this(infoStore, rootName, rootLocation, analyze, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue)
		{
		}


		public AddFileSystemRootCommand(FileSystemInfoStore infoStore, string rootName, string rootLocation, bool analyze, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
		{
			_infoStore = infoStore;
			_rootName = rootName;
			_rootLocation = rootLocation;
			_analyze = analyze;
			_modificationFilter = modificationFilter;
			_creationFilter = creationFilter;
			_accessFilter = accessFilter;
		}

		public override bool CanExecuteAsync
		{
			get{return true;}
		}

		public override string Description
		{
			get{return "Adding file system root";}
		}

		protected override bool ConcreteEnabled
		{
			get
			{		
				return _infoStore.IsReady;
			}
		}

		protected override bool ConcreteExecute()
		{
			FileSystemReader reader = _infoStore.CreateReader( _rootLocation, _rootName, _analyze, _modificationFilter, _creationFilter, _accessFilter) as FileSystemReader;
			reader.ReadAll();

			// Checked only after ReadAll has returned. The loop breaks right after RemoveItem, so
			// it never goes on enumerating Roots once the store has changed.
			if (_progressStatusIndicator.StopSignaled)
			{
				foreach (FileSystemRootFolder fsRoot in _infoStore.Roots)
				{
					if (fsRoot.Name == _rootName)
					{
						_infoStore.RemoveItem(fsRoot);
						break;
					}
				}

				return false;
			}

			_failedFiles = reader.FailedFiles;

			return true;
		}

		public string[] FailedFiles
		{
			get { return _failedFiles; }
		}
	}
}
