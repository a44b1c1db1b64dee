/*
 * Lets the user map the source values of one property to target values, and stores the result in a
 * shared PropertyValueMapping. The constructor builds the panel from the initial mapping and may
 * import a saved mapping file. Leaving the step copies the panel's mapping into _valueMapping
 * through UpdateMapping. Going forward also reports to the owning wizard which target values are
 * left unused and which source values are still missing. The mapping file path depends on the
 * global option flags, and the file is written only when it does not yet exist.
 */
namespace Talnelio.DE2.SPS2003.Wizards
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.IO;

	using Talnelio.Common.Windows.Wizard;
	using Talnelio.Common;
	using Talnelio.DE2.BusinessLogic;

	using Talnelio.DE2.BusinessLogic.Security;
	using Talnelio.Common.MessageBoxes;
	public class DeployWizardStepValueMapping : WizardStep
	{
		private DeployWizardPanelValueMapping _panel;
		private readonly InfoItemProperty _property;
		private readonly InfoItem _target;
		private readonly PropertyValueMapping _valueMapping;
		private readonly List<string> _sourceValues;
		private readonly List<string> _targetValues;
		private readonly List<string> _originalSourceValues;
		private IDictionary<string, string> _initialMapping;
		private string ProjectFolderPath;
		
		public DeployWizardStepValueMapping(WizardManager manager, PropertyValueMapping valueMapping, InfoItemProperty property, InfoItem target, List<string> sourceValues, List<string> targetValues, IDictionary<string, string> initialMapping, string projectFolder)
			: base(manager)
		{
			// Keys of the initial mapping come first, followed by any source value not already
			// present, so the list keeps order and holds no duplicates.
			this._originalSourceValues = new List<string>(initialMapping.Keys.Count);
			foreach (string val in initialMapping.Keys)
			{
				this._originalSourceValues.Add(val);
			}
			foreach (string val in sourceValues)
			{
				if (!this._originalSourceValues.Contains(val))
				{
					this._originalSourceValues.Add(val);
				}
			}

			this.ProjectFolderPath = projectFolder;
			
			this._sourceValues = sourceValues;
			this._targetValues = targetValues;
			this._valueMapping = valueMapping;
			this._property = property;
			_target = target;
			this._initialMapping = initialMapping;

			// RecreatePanel must run before ImportMapping, which works on _panel.
			RecreatePanel();
			ImportMapping();

			Type = PageType.Standard;
			string sPropSetName = (InfoStoreUtility.GetInfoStoreGenericType(property.InfoItemPropertySet.InfoStore) == InfoStoreGenericType.SharePoint) ?
				TextUtils.GetShortUrl(property.InfoItemPropertySet.Name, 50) : property.InfoItemPropertySet.Name;

			bool spgrs = _property.PropertyType == PropertyType.SecurityGroup || _property.PropertyType == PropertyType.SecurityGroups;
			bool isUserProp = spgrs && (_property.IsUsersOnlyProperty);
			string sPropertyName = _property.DisplayName;
			if (spgrs)
			{
				if (isUserProp) sPropertyName = "Users";
				else sPropertyName = "Users and groups";
				Title = string.Format("Value Mapping: {0}", sPropertyName);
			}
			else
			Title = string.Format("Value Mapping: {0} - {1}", sPropSetName, sPropertyName);
			Description = "Please map values appearing in the source items to their matching target values.";
			SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
		}

		public override void ReleasePanel()
		{
			if(_panel != null)
				_panel.Dispose();
		}
		public override void RecreatePanel()
		{
			// _initialMapping is refreshed on every UpdateMapping, so a recreated panel shows the
			// user's last edits.
			_panel = new DeployWizardPanelValueMapping(_property
				, _sourceValues
				, _targetValues
				, (_valueMapping.DefaultValue == null) ? null : _valueMapping.DefaultValue.ToString()
				, (_valueMapping.EmptyValue == null) ? null : _valueMapping.EmptyValue.ToString()
				, _initialMapping);
			Panel = _panel;
		}

		protected override void Loading()
		{
			if (_manager is DeployWizard)
			{
				((DeployWizard)_manager).AlwaysShowMapping(_property);
			}
			else if (_manager is AssignPropertySetWizard)
			{
				((AssignPropertySetWizard)_manager).AlwaysShowMapping(_property);
			}
		}

		public override bool AllowMovingBack()
		{
			UpdateMapping(false);
			return true;
		}

		public override bool AllowMovingNext()
		{
			UpdateMapping(true);
			string mappingPath = this.GetMappingFile();
			// An existing mapping file is never overwritten here, and under auto migration nothing
			// is exported.
			if (File.Exists(mappingPath) || Options.OptionAutoMigration)
				return true;
			ExportMapping(mappingPath, this._panel);
			return true;
		}

		private void ImportMapping()
		{
			string mappingFilePath = this.GetMappingFile();
			bool bExistence = File.Exists(mappingFilePath);
			// Runs from the constructor, so an imported mapping is pushed to the wizard through
			// UpdateMapping before the step is shown.
			if ((Options.OptionDeployAsDeltaMigration || Options.OptionUseNormalGlobalMappingDeploy) & bExistence)
			{
				this._panel.ValueMappingImportFile(0, mappingFilePath);
				this.UpdateMapping();
			}
		}

		private string GetMappingFile()
		{
			string path;
			if (Options.OptionUseGlobalMappingDelta || Options.OptionUseNormalGlobalMappingDeploy)
			{
				path = Path.Combine(Options.OptionGlobalMappingPath, "ValueMappings");
			}
			else
			{
				path = Path.Combine(this.ProjectFolderPath, "Mappings", "ValueMappings");
			}

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			string mappingPath = String.Empty;

			// Under auto migration, security-group properties still share one file per property
			// type. Other properties get a per-list file under PropertyMappings only when the
			// target is an SPS2003Folder; otherwise the path stays empty.
			if (Options.OptionAutoMigration)
			{
				if (_property.Type == PropertyType.SecurityGroup || _property.Type == PropertyType.SecurityGroups)
				{
					string fileName = FileUtil.GetValidFileSystemName(_property.PropertyType.ToString() + ".xml");
					mappingPath = Path.Combine(path, fileName);
				}
				else
				{
					path = Path.Combine(Options.OptionGlobalMappingPath, "PropertyMappings");
					if (_target is SPS2003Folder)
					{
						mappingPath = Path.Combine(Path.Combine(path, ((SPS2003Folder)_target).GetParentList().Guid.ToString()), _target.Name + "-" + _property.Name + "-ValueMapping.xml");
					}
				}
			}
			else
			{
				// One file per property type, for example PropertyType.SecurityGroup gives
				// "SecurityGroup.xml", so all properties of that type share one mapping.
				string fileName = FileUtil.GetValidFileSystemName(_property.PropertyType.ToString() + ".xml");
				mappingPath = Path.Combine(path, fileName);
			}

			return mappingPath;
		}

		public override bool AllowMovingDone()
		{
			if (DoneEnabled)
			{
				UpdateMapping();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// handleUnmapped is false when moving back, so the mapping is saved but removed and
		/// missing values are not reported to the wizard.
		/// </summary>
		private void UpdateMapping(bool handleUnmapped = true)
		{
			this._initialMapping = this._panel.Mapping;

			List<string> updatedValues = new List<string>();
			foreach (KeyValuePair<string, string> pair in this._panel.Mapping)
			{
				string sSourceValue = pair.Key;
				string sTargetValue = pair.Value;
				// Security-group keys are stored in lower case, and the lookups and removals below
				// use the same lower-cased key.
				if (_property.PropertyType == PropertyType.SecurityGroup || _property.PropertyType == PropertyType.SecurityGroups)
					this._valueMapping[sSourceValue.ToLower()] = sTargetValue;
				else if (_property.IsManagedMetadataProperty && sTargetValue == "{D3A98B62-323C-4130-AA18-2CA791C9E57B}" && sSourceValue != "{D3A98B62-323C-4130-AA18-2CA791C9E57D}")
				{
					// A managed-metadata mapping to this fixed GUID target is not stored; the
					// source value is collected and reported to the wizard as a missing value
					// instead.
					if (!updatedValues.Contains(sSourceValue))
						updatedValues.Add(sSourceValue);
				}
				else
					this._valueMapping[sSourceValue] = sTargetValue;
			}

			// Source values without a panel mapping are removed from _valueMapping, so earlier
			// mappings don't linger.
			List<string> removedValues = new List<string>();
			foreach (string sourceValue in this._sourceValues)
			{
				string sTargetValue;
				if (_property.PropertyType == PropertyType.SecurityGroup || _property.PropertyType == PropertyType.SecurityGroups)
					this._panel.Mapping.TryGetValue(sourceValue.ToLower(), out sTargetValue);
				else
					this._panel.Mapping.TryGetValue(sourceValue, out sTargetValue);
				if (sTargetValue == null)
				{
					if (_property.PropertyType == PropertyType.SecurityGroup || _property.PropertyType == PropertyType.SecurityGroups)
						this._valueMapping.RemoveMapping(sourceValue.ToLower());
					else
						this._valueMapping.RemoveMapping(sourceValue);
					removedValues.Add(sourceValue);
				}
			}

			this._valueMapping.DefaultValue = this._panel.DefaultTargetValue;
			this._valueMapping.EmptyValue = this._panel.EmptyTargetValue;
			if (handleUnmapped)
			{
				if (_panel.RemoveDefaultTargetValues)
				{
					// Collects the target values still in use, skipping two fixed GUID values.
					// Only keys from the original source values count, and the default and empty
					// values count too. Every other target value is reported as removed. For
					// example, with targets {A,B,C}, mapping x→A and default B, only C is
					// reported.
					List<string> mappedTargetValues = new List<string>();
					List<string> remaining = new List<string>();
					// With an empty mapping, nothing is reported as removed, even when the default
					// or empty value is set.
					if (_valueMapping.Count > 0)
					{
						foreach (DictionaryEntry pair in _valueMapping)
						{
							if (pair.Value.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57A}" && pair.Value.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57B}" && !mappedTargetValues.Contains(pair.Value.ToString()) && _originalSourceValues.Contains(pair.Key.ToString()))
							{
								mappedTargetValues.Add(pair.Value.ToString());
							}
						}
						if (_valueMapping.DefaultValue != null && _valueMapping.DefaultValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57A}" && _valueMapping.DefaultValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57B}" && !mappedTargetValues.Contains(_valueMapping.DefaultValue.ToString()))
							mappedTargetValues.Add(_valueMapping.DefaultValue.ToString());
						if (_valueMapping.EmptyValue != null && _valueMapping.EmptyValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57A}" && _valueMapping.EmptyValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57B}" && !mappedTargetValues.Contains(_valueMapping.EmptyValue.ToString()))
							mappedTargetValues.Add(_valueMapping.EmptyValue.ToString());


						foreach (string targetValue in _targetValues)
						{
							if (!mappedTargetValues.Contains(targetValue) && !remaining.Contains(targetValue))
								remaining.Add(targetValue);
						}

						if (_manager is DeployWizard)
							((DeployWizard)_manager).SetPropertyRemovedValues(_property, remaining);
						else if (_manager is AssignPropertySetWizard)
							((AssignPropertySetWizard)_manager).SetPropertyRemovedValues(_property, remaining);
					}
				}
				// Missing values are cleared when there is nothing to add, so a stale list from an
				// earlier pass doesn't remain.
				if (_panel.AddUnmappedSourcesAsTargetValues || updatedValues.Count > 0)
				{
					if (_panel.AddUnmappedSourcesAsTargetValues)
						updatedValues.AddRange(_panel.UnmappedValues);

					if (_manager is DeployWizard)
						((DeployWizard)_manager).SetPropertyMissingValues(_property, updatedValues);
					else if (_manager is AssignPropertySetWizard)
						((AssignPropertySetWizard)_manager).SetPropertyMissingValues(_property, updatedValues);
				}
				else
				{
					if (_manager is DeployWizard)
						((DeployWizard)_manager).ClearPropertyMissingValues(_property);
					else if (_manager is AssignPropertySetWizard)
						((AssignPropertySetWizard)_manager).ClearPropertyMissingValues(_property);
				}
			}
		}

		public void ExportMapping(string filename, DeployWizardPanelValueMapping panel)
		{
			panel.SaveMapping(filename);
		}

		public InfoItemProperty Property
		{
			get { return _property; }
		}

		public PropertyValueMapping ValueMapping
		{
			get
			{
				return this._valueMapping;
			}
		}
	}
}
