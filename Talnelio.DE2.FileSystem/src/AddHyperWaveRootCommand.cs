/*
 * Reads one HyperWave root into a FileSystemInfoStore as an asynchronous command with a progress
 * indicator, following the same steps as the file system variant. The store's reader is built from
 * the root name and location, the analyze and hide-internal-properties flags, the
 * HmiPropertiesType and three date filters. A stop signaled during the read removes the root of
 * the same name and makes the command fail. A finished read keeps the reader's failed files for
 * FailedFiles.
 */
#region Using Directives

using System;


using Talnelio.Common.Commands;


using Talnelio.DE2.BusinessLogic;


#endregion

namespace Talnelio.DE2.FileSystem
{
	public class AddHyperWaveRootCommand : CommandWithProgressStatusIndicator
	{
		private readonly FileSystemInfoStore _infoStore;
		private readonly string _rootName;
		private readonly string _rootLocation;
		private readonly bool _analyze;
		private readonly bool _hideInternalProperties;
		private readonly HmiPropertiesType _propertyType;
		private readonly DateTime _modificationFilter;
		private readonly DateTime _creationFilter;
		private readonly DateTime _accessFilter;

		private string[] _failedFiles = null;
		
		public AddHyperWaveRootCommand(FileSystemInfoStore infoStore, string rootName, string rootLocation, bool analyze, bool hideInternalProperties, HmiPropertiesType propertyType, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
		{
			_infoStore = infoStore;
			_rootName = rootName;
			_rootLocation = rootLocation;
			_analyze = analyze;
			_hideInternalProperties = hideInternalProperties;
			_propertyType = propertyType;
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
			get{return "Adding HyperWave root";}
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
			// The cast expects the eight-argument CreateReader overload to return a
			// HyperWaveReader.
			HyperWaveReader reader = _infoStore.CreateReader( _rootLocation, _rootName, _analyze, _hideInternalProperties, _propertyType, _modificationFilter, _creationFilter, _accessFilter) as HyperWaveReader;
			reader.ReadAll();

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

			// Stays null when the read was stopped, so callers must allow for null as well as an
			// empty array.
			_failedFiles = reader.FailedFiles;

			return true;
		}

		public string[] FailedFiles
		{
			get { return _failedFiles; }
		}
	}
}
