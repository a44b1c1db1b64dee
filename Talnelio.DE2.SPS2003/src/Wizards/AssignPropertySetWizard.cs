/*
 * Runs a wizard that assigns a chosen property set to the children of a SharePoint list or folder.
 * The constructor takes the list's children as source items, collects their distinct property sets
 * and builds the first step, a property mapping from the target's first child property set to the
 * chosen set. SetupValueMappings reads that mapping through Mapping and works out, per target
 * property, which source values have no match. For each property it then either creates a
 * value-mapping step or writes the suggested matches straight into the store's value mapping. When
 * the wizard finishes without being cancelled, Terminating adds the missing values recorded
 * through SetPropertyMissingValues to the lists of the properties that had value-mapping steps.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Collection;
using Talnelio.DE2.BusinessLogic.Security;
using System.Linq;

namespace Talnelio.DE2.SPS2003.Wizards
{
	public class AssignPropertySetWizard : Talnelio.Common.Windows.Wizard.WizardManager
    {
		readonly InfoStore _targetInfoStore;
		readonly CompositeInfoItem _targetItem;
		readonly InfoItemCollection _sourceItems;
		readonly InfoItemPropertySet _propertySet;
		readonly List<InfoItemPropertySet> _propertySets;
		DeployWizardStepPropertyMapping _propMappingStep;

		private readonly SecurityEntityMapping _entitiesMapping;

		/// <summary>
		/// Used as a set. Keys are properties whose value-mapping step is always created, and each
		/// value is only a DBNull placeholder.
		/// </summary>
		readonly Hashtable _propertiesToShowMapping = new Hashtable();
		/// <summary>
		/// Holds the values set per property by SetPropertyMissingValues. Terminating appends them
		/// to the property's list values and maps each one to itself.
		/// </summary>
		readonly OneToListMap<InfoItemProperty, string> _targetPropToMissingValues = new OneToListMap<InfoItemProperty, string>();
		readonly OneToListMap<InfoItemProperty, string> _targetPropToRemovedValues = new OneToListMap<InfoItemProperty, string>();
		/// <summary>
		/// Holds the value-mapping steps created by SetupValueMappings. ClearUnneededSteps removes
		/// them and Terminating walks them.
		/// </summary>
		readonly List<DeployWizardStepValueMapping> _allValueMappings = new List<DeployWizardStepValueMapping>();

		/// <summary>
		/// Passes a null entity mapping, which SetupValueMappings then hands on to
		/// SuggestValueMapping.
		/// </summary>
		public AssignPropertySetWizard(InfoItemPropertySet propertySet, SPS2003BaseList list) : this(propertySet, list, null) { }

        public AssignPropertySetWizard(InfoItemPropertySet propertySet, SPS2003BaseList list, SecurityEntityMapping entitiesMapping)
            : base("Assign Property Set")
        {
	        _propertySet = propertySet;
			_entitiesMapping = entitiesMapping;

            this.AutoSize = true;

            // Distinct compares the children's property sets with default equality, so each set
            // appears once in the list given to the mapping step.
            _sourceItems = new InfoItemCollection(list.Children);
            _propertySets = (from x in _sourceItems select x.PropertySet).Distinct().ToList();
			_targetItem = list;
			_targetInfoStore = _targetItem.InfoStore;

            // Runs last because it reads _targetItem and _propertySet, which are assigned above.
            this.SetupMappingSteps();
        }

        public void SetupMappingSteps()
        {
            // Only the first child property set of the target is used as the mapping source.
            var mapping = _targetItem.InfoStore.GetPropertyMapper(_targetItem.ChildrenPropertySets[0], _propertySet);
            if (mapping == null)
            {
                // When the store has no saved mapping for this pair, a default mapping is created
                // instead.
                mapping = _targetItem.InfoStore.CreateDefaultPropertyMapping(_targetItem.ChildrenPropertySets[0], _propertySet);
            }

            _propMappingStep = new DeployWizardStepPropertyMapping(
				this, mapping, _sourceItems, _targetItem, _propertySets, (_targetItem is SPS2003Folder));
			_propMappingStep.Description = GetDescrition(mapping);

            // The Mapping property reads the mapping back from this first step.
            this.FirstStep = _propMappingStep;
        }

		/// <summary>
		/// Builds a two-line description of the mapping. For example, the type name "Document
		/// Library Column Set" is cut at "Column Set" and trimmed to "Document Library", which
		/// becomes " (Document Library)". A type name of only "Property Set" trims to empty, so no
		/// parentheses are shown.
		/// </summary>
		static string GetDescrition(PropertyMapping mapping)
		{
            InfoStore sourceInfoStore = mapping.SourceSet.InfoStore;
            InfoStore targetInfoStore = mapping.TargetSet.InfoStore;

			string sourceName = sourceInfoStore.PropertySetTypeName(mapping.SourceSet.CompositeType);
			string targetName = targetInfoStore.PropertySetTypeName(mapping.TargetSet.CompositeType);

			if (sourceName.Contains("Column Set"))
			{
				sourceName = sourceName.Substring(0, sourceName.IndexOf("Column Set"));
				sourceName = sourceName.Trim();
			}

			if (targetName.Contains("Column Set"))
			{
				targetName = targetName.Substring(0, targetName.IndexOf("Column Set"));
				targetName = targetName.Trim();
			}

			if (sourceName.Contains("Property Set"))
			{
				sourceName = sourceName.Substring(0, sourceName.IndexOf("Property Set"));
				sourceName = sourceName.Trim();
			}

			if (targetName.Contains("Property Set"))
			{
				targetName = targetName.Substring(0, targetName.IndexOf("Property Set"));
				targetName = targetName.Trim();
			}

			string sourceType = string.Empty;
			if (!string.IsNullOrEmpty(sourceName))
			{
				sourceType = string.Format(" ({0})", sourceName);
			}

			string targetType = string.Empty;
			if (!string.IsNullOrEmpty(targetName))
			{
				targetType = string.Format(" ({0})", targetName);
			}

		    string sourceSetName = GetShortenedName(mapping, InfoStoreLocation.Source);
            string targetSetName = GetShortenedName(mapping, InfoStoreLocation.Target);

            // For example, this gives "Source (Document Library): Docs\nTarget: Contracts".
            return string.Format("Source{0}: {1}\nTarget{2}: {3}", sourceType, sourceSetName, targetType, targetSetName);
		}

        /// <summary>
        /// Picks the source or target set. Only SharePoint stores have their set names shortened,
        /// through GetShortUrl with a limit of 55; all other names are returned unchanged.
        /// </summary>
        private static string GetShortenedName(PropertyMapping mapping, InfoStoreLocation location)
        {
            InfoItemPropertySet set;
            InfoStore infoStore;

            if (location == InfoStoreLocation.Source)
            {
                infoStore = mapping.SourceSet.InfoStore;
                set = mapping.SourceSet;
            }
            else
            {
                infoStore = mapping.TargetSet.InfoStore;
                set = mapping.TargetSet;
            }

            string sourceSetName = set.Name;
            if (InfoStoreUtility.GetInfoStoreGenericType(infoStore) == InfoStoreGenericType.SharePoint)
            {
                sourceSetName = TextUtils.GetShortUrl(set.Name, 55);
            }

            return sourceSetName;
        }
        
        /// <summary>
        /// Removes the value-mapping steps first, then every security report, progress and finish
        /// step.
        /// </summary>
        public void ClearUnneededSteps()
		{
			foreach (var step in _allValueMappings)
			{
				this.RemoveStep(step);
			}
			// Emptying the list keeps later calls and Terminating from walking steps that have
			// already been removed.
			_allValueMappings.Clear();

			// The matching steps are gathered first, so the Steps collection is not changed while
			// it is being enumerated.
			var innerSteps = new List<WizardStep>();
			foreach (WizardStep step in this.Steps)
			{
				if ((step is DeployWizardStepSecurityReport) || (step is DeployWizardStepProgress) || (step is DeployWizardStepFinish))
				{
					innerSteps.Add(step);
				}
			}

			foreach (WizardStep step in innerSteps)
			{
				this.RemoveStep(step);
			}
		}

		public void SetupValueMappings()
		{
			Hashtable itemNameMapping = new Hashtable();
			// Depends on Mapping, so FirstStep must already be set, which the constructor does.
			// The single entry is keyed by that mapping and holds the hierarchy of source items.
			itemNameMapping[Mapping] = new InfoItemCollection(_sourceItems.GetItemsHierarchy());
			
			PropertyValueMapping.CreateSourceTargetValues(
				new[] { Mapping }, itemNameMapping,
				out Dictionary<object, List<string>> targetProperties,
				out Dictionary<object, List<string>> missingValues,
				out InfoItemProperty userAliasProperty,
				out InfoItemProperty aclProperty,
				out Dictionary<InfoItemProperty, PropertyPair> allMigratedValues,
				out Dictionary<InfoItemProperty , Dictionary<string , string>> lookupValues, 
                _targetItem, new List<string>(0));

			// A key is either a property, a PropertyType where only User is handled, or the string
			// "Users and groups property" compared without case. Any other kind of key throws
			// DEUnexpectedException.
			foreach (var targetProp in targetProperties)
			{
				InfoItemProperty prop = null;
				List<string> missing = new List<string>();
				List<string> nonAvailable = new List<string>();
				if (targetProp.Key is InfoItemProperty)
				{
					prop = (InfoItemProperty)(targetProp.Key);

                    if (prop.Name.CompareTo("ContentType") == 0 && prop.CanChangeValue == false)
                        continue; //no need to map ContentType, since it has CanChangeValue = false

					missing = missingValues[prop];
					nonAvailable = targetProp.Value;
				}
				else if (targetProp.Key is PropertyType)
				{
					PropertyType propType = (PropertyType)(targetProp.Key);
					if (propType == PropertyType.User)
					{
						prop = userAliasProperty;
						missing = missingValues[PropertyType.User];
						nonAvailable = targetProp.Value;
					}
				}
				else if (targetProp.Key is string && string.Compare(targetProp.Key.ToString(), "Users and groups property", true)==0)
				{
					prop = aclProperty;
					missing = missingValues["Users and groups property"];
					nonAvailable = targetProp.Value;
				}
				else
				{
					throw new DEUnexpectedException();
				}

				var map = _targetInfoStore.GetPropertyValueMapping(prop);
                Dictionary<string, string> propertyValueMappings = new Dictionary<string, string>();
				if (lookupValues.ContainsKey(prop))
					propertyValueMappings = lookupValues[prop];

                // Values that get a suggestion are removed from the missing list, so only values
                // with no suggestion are left to decide whether a step is needed.
                var suggestedMap = PropertyValueMapping.SuggestValueMapping(prop, missing, nonAvailable,_entitiesMapping,null,propertyValueMappings);
                foreach (var key in suggestedMap.Keys)
                {
                    missing.Remove(key);
                }

                // A step is created when the property was flagged through AlwaysShowMapping, when
                // the option is Always, when the option is AnyUnmapped and values are still
                // missing while the saved map is empty or its count differs from the suggestions,
                // or when the option is DefaultUnmapped and the map has no default value.
                if (_propertiesToShowMapping.ContainsKey(prop) ||
                    Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.Always ||
					(Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.AnyUnmapped && missing.Count > 0 && (map.Count == 0 || map.Count != suggestedMap.Count)) ||
					(Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.DefaultUnmapped && map.DefaultValue == null)
					)
				{
					Log.WriteLine(LogLevel.Debug, this, "Setting up value mapping step for property '{0}' of property set '{1}'.", prop.Name, prop.InfoItemPropertySet.Name);
					DeployWizardStepValueMapping step = new DeployWizardStepValueMapping(this, map, prop, _targetItem, missing, nonAvailable, suggestedMap, _targetItem.InfoStore.InfoProject.ProjectFolder);
					_allValueMappings.Add(step);
				}
				else
				{
					foreach (var key in suggestedMap.Keys)
					{
                        var destinationKey = key;
                        var destinationValue = suggestedMap[key];

					    if (prop.PropertyType == PropertyType.User)
					    {
					        map[destinationKey.ToLower()] = destinationValue;
                        }
                        else
                        {
					        map[destinationKey] = destinationValue;
					    }
					}
				}
			}
		}

		protected override void Terminating()
		{
			// Acts only on a finished wizard that was not cancelled. Each recorded missing value,
			// such as "Draft", is added to the property's list and mapped to itself, so
			// map["Draft"] = "Draft".
			if (this.Canceled == false && this.Finished == true)
			{
				foreach (var step in _allValueMappings)
				{
					var prop = step.Property;
					var map = step.ValueMapping;

					foreach (var missingValue in _targetPropToMissingValues.GetValuesCollection(prop))
					{
						prop.AddListValue(missingValue);
						map[missingValue] = missingValue;
					}
				}
			}
		}

        public void SetPropertyMissingValues(InfoItemProperty property, List<string> missingValues)
		{
			// Replaces any earlier values for the property instead of appending to them.
			_targetPropToMissingValues.RemoveKey(property);
			_targetPropToMissingValues.AddValueRange(property, missingValues);
		}
		public void ClearPropertyMissingValues(InfoItemProperty property)
		{
			_targetPropToMissingValues.RemoveKey(property);
		}

        public void SetPropertyRemovedValues(InfoItemProperty property, List<string> missingValues)
		{
			_targetPropToRemovedValues.RemoveKey(property);
			_targetPropToRemovedValues.AddValueRange(property, missingValues);
		}
		public void ClearPropertyRemovedValues(InfoItemProperty property)
		{
			_targetPropToRemovedValues.RemoveKey(property);
		}


		/// <summary>
		/// Passes the flag to the new property only if the old property was flagged. The old
		/// property stays flagged.
		/// </summary>
		public void AlwaysShowMapping(InfoItemProperty oldProperty, InfoItemProperty newProperty)
		{
			if (_propertiesToShowMapping.ContainsKey(oldProperty))
			{
				_propertiesToShowMapping[newProperty] = DBNull.Value;
			}
		}

		public void AlwaysShowMapping(InfoItemProperty property)
		{
			_propertiesToShowMapping[property] = DBNull.Value;
		}

		public PropertyMapping Mapping
		{
			get
			{
				// Returns null until SetupMappingSteps sets FirstStep. The cast expects the first
				// step to be the property-mapping step.
				if (this.FirstStep == null)
				{
					return null;
				}
				return ((DeployWizardStepPropertyMapping)this.FirstStep).Mapping;
			}
		}
	}
}
