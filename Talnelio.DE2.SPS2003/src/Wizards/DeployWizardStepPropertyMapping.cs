/*
 * Drives one wizard page that edits the pairing between a source property set and a target
 * property set for a deployment, and keeps the target set, its lists and other wizard steps in
 * line with each edit. The constructor fills in default pairs and a _tzSourceUrl target property,
 * builds the panel, imports a saved XML mapping when the options ask for it and refreshes the
 * panel. Panel events then add missing properties or content types, and AllowMovingNext saves the
 * mapping, registers it with the store and sets up later steps. Missing source properties become
 * new target properties through CreateNewProperties, and a read-only target set is replaced by an
 * editable copy whose mappings are swapped into the deployment options and into other mapping
 * steps. Content-type choices are undone and reapplied through two per-instance lists, while
 * renamed-column records gather in one static list that all instances share until AllowMovingNext
 * hands it on and clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.SPS2003.MetaData;
using System.IO;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Text.RegularExpressions;
using Talnelio.Common.Commands;
using Talnelio.Common.SPS2007Handler;
using System.Xml.Linq;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class DeployWizardStepPropertyMapping : WizardStep
    {
        public readonly InfoItemPropertySet SourceSet, TargetSet;

        private DeployWizardPanelPropertiesMapping _panel;
        /// <summary>
        /// Items being deployed. Element 0 is read as the composite that keys the deployment
        /// options, supplies the template content types and names the list in renamed-column
        /// records, so the collection must not be empty.
        /// </summary>
        readonly InfoItemCollection _sourceItems;
        private List<SPS2007ContentType> _siteContentType;
        private readonly CompositeInfoItem _targetItem;
        private PropertyMapping _mapping;
        private readonly List<PropertyPair> _mappings = new List<PropertyPair>();
        /// <summary>
        /// Names of content types that the last content-type selection put into the target
        /// ContentType property. The next selection strips them from the list values first, so a
        /// new selection replaces the earlier one instead of stacking on it.
        /// </summary>
        private readonly List<string> _addedContentType = new List<string>();
        /// <summary>
        /// Target properties that the last content-type selection added, kept unique by name. The
        /// next selection removes them from the target set, together with every pair aimed at a
        /// property of the same name, before it adds the fields of the new choice.
        /// </summary>
        private readonly List<InfoItemProperty> _totalNewlyAddedProperty = new List<InfoItemProperty>();
        /// <summary>
        /// Chooses how HandleMissingProperties pushes new columns out. When true, the target item
        /// itself goes through UpdateExistingPropertySet; otherwise a folder target, or the first
        /// list using the set, is updated.
        /// </summary>
        private readonly bool _targetExistsOrAutoCreated;
        private readonly CompositeDeploymentOptions _option;
        /// <summary>
        /// Static, so it is shared by every instance and by the static
        /// AddMissingPropertiesToTargetPropertySetAndUpdateMappers. AddRenamedColumnsInfo and that
        /// method append to it, and AllowMovingNext copies it into the list's deployment options
        /// and clears it at the end of a successful move. The early returns in AllowMovingNext
        /// leave its entries in place.
        /// </summary>
        static readonly List<RenamedColumnInfo> RenamedColumnCollection = new List<RenamedColumnInfo>();
        /// <summary>
        /// True only from construction until the first RecreatePanel finishes. Content types named
        /// by the rule engine are therefore applied to the first panel, and not again when the
        /// panel is rebuilt.
        /// </summary>
        private bool _needsRefresh;
        private readonly List<InfoItemPropertySet> _propertysets;

        /// <summary>
        /// Convenience overload that forwards null as the deployment options, so Option returns
        /// null for steps built this way.
        /// </summary>
        public DeployWizardStepPropertyMapping(WizardManager manager,
            PropertyMapping mapping, InfoItemCollection sourceItems, CompositeInfoItem targetItem,
            List<InfoItemPropertySet> propertysets,
            bool targetExistsOrAutoCreated)
            :this(manager,mapping,sourceItems,targetItem,propertysets,targetExistsOrAutoCreated,null)
        {
        }

        /// <summary>
        /// The fields are assigned first because RecreatePanel reads _mapping, _targetItem and
        /// _sourceItems. ImportMapping then loads a saved mapping into _mapping, and RefreshMapping
        /// pushes that result into the panel that RecreatePanel built.
        /// </summary>
        public DeployWizardStepPropertyMapping(WizardManager manager,
                           PropertyMapping mapping, InfoItemCollection sourceItems, CompositeInfoItem targetItem,
                           List<InfoItemPropertySet> propertysets,
                           bool targetExistsOrAutoCreated, CompositeDeploymentOptions option)
            : base(manager)
        {
            _needsRefresh = true;
            _sourceItems = sourceItems;
            _targetItem = targetItem;
            _propertysets = propertysets;
            _option = option;
            _targetExistsOrAutoCreated = targetExistsOrAutoCreated;
            _mapping = mapping;
            RecreatePanel();
            ImportMapping();
            RefreshMapping();
            Type = PageType.Standard;
            Title = "Property Mapping";
            Description = "";
            // The second flag is true only when the step belongs to a DeployWizard.
            SetButtonValues(true, _manager is DeployWizard, true, false, RaiseButtonEvent.Raise);

        }

        

        /// <summary>
        /// Rebuilds the panel from scratch on each call. It tops up the mapping with default pairs,
        /// makes sure the target set carries a _tzSourceUrl property, creates a new panel, applies
        /// rule-engine content types on the first build and subscribes the four panel events on the
        /// new panel.
        /// </summary>
        public override void RecreatePanel()
        {
            // for each target props, which doesn't point to its' own source,
            // add a mapping with equal name between source and target - but
            // only if it doesn't already exist.
            foreach (var pair in _mapping.TargetSet.InfoStore.GetDefaultPropertyPairs(_mapping.SourceSet, _mapping.TargetSet).Except(_mapping.Pairs))
            {
                // A default pair is skipped when some existing pair already aims at the same
                // target, so each target keeps the source chosen by the user or the import.
                // Example: with Author to Owner already mapped, a default Owner to Owner is not
                // added. Pairs equal to existing ones were already dropped by the Except above.
                if (!_mapping.Pairs.All(i => i.Target != pair.Target))
                    continue;

                _mapping.Add(pair);
            }

            // The name lookup adds the _tzSourceUrl text property at most once per target set,
            // even when RecreatePanel runs again or another step shares the set.
            if (_mapping.TargetSet.GetPropertyByName("_tzSourceUrl") == null)
            {
                InfoItemProperty sourceURLProperty =
                                new SPS2003.MetaData.SPS2003InfoItemProperty("_tzSourceUrl",
                                                               "Talnelio Source URL",
                                                               "The source URL of the item",
                                                               PropertyType.Text,
                                                               false, false, false, false, null, false, true,
                                                               false, true);
                _mapping.TargetSet.Add(sourceURLProperty);

                // Only the first composite returned by GetCompositesUsingChildrenPropertySet has
                // the enlarged set assigned to its parent list. When none is returned, the
                // property is added to the set alone.
                CompositeInfoItem folder = _targetItem.InfoStore.GetCompositesUsingChildrenPropertySet(_mapping.TargetSet).FirstOrDefault();
                if (folder != null)
                {
                    var assignCols = new AssignColumnSetToListCommand(_mapping.TargetSet, ((SPS2003Folder)folder).GetParentList());
                    assignCols.Execute();
                }

            }

            // A new panel is built on every call, and the handlers below are attached only to this
            // new instance.
            _panel = new DeployWizardPanelPropertiesMapping(_mapping, _sourceItems, _targetItem);
            // Applied only on the first build. DisplayCTInValueMappingAddedFromRuleEngine reads
            // _panel.Mapping, so it must run after the panel is created.
            if (_mapping.ContentTypeAddedFromRule != null && _needsRefresh)
            {
                DisplayCTInValueMappingAddedFromRuleEngine(_mapping.ContentTypeAddedFromRule);
            }
            Panel = _panel;
            _needsRefresh = false;
            _panel.AddMissingClicked += OnAddMissingClicked;
            _panel.AddContentTypeClicked += OnAddContentTypeClicked;
            _panel.PropertysetToCTClicked += OnPropertysetToCTClicked;
            _panel.ValueMappingLoaded += OnValueMappingLoaded;
        }

        /// <summary>
        /// Applies a list of content-type names chosen by the rule engine. Each name that matches,
        /// case-sensitively, a content type collected by GetContentTypes has its fields added to
        /// the target set, is recorded in the tracking lists and is added as a value of the target
        /// ContentType property. Names with no match are logged as warnings and left out. Example:
        /// for [A, B] where only A exists, only A is added and stored.
        /// </summary>
        public void DisplayCTInValueMappingAddedFromRuleEngine(List<string> spContentTypeToBeAdd)
        {
            PropertyMapping mapping = _panel.Mapping;
            List<SPS2007ContentType> siteContentType;
            List<SPS2007ContentType> contentTypes;
            GetContentTypes(mapping, out siteContentType, out contentTypes);
            // Marks the target set as having content types added on this page, as both dialog
            // handlers also do.
            _panel.Mapping.TargetSet.IsCTAddedDuringPropertyMapping = true;
            InfoItemProperty contentProperty = mapping.TargetSet["ContentType"];
            var selectedContentTypes = new List<string>();
            foreach (var selectedContentType in spContentTypeToBeAdd)
            {
                if (siteContentType.FirstOrDefault(ct => string.Compare(ct.Name, selectedContentType)==0) != null)
                {
                    selectedContentTypes.Add(selectedContentType);
                    IEnumerable<InfoItemProperty> addedProps = AddNewPropertyToTargetSet(siteContentType, selectedContentType);
                    _totalNewlyAddedProperty.AddRange(addedProps);
                    _addedContentType.Add(selectedContentType);
                    contentProperty.AddListValue(selectedContentType);
                }
                else
                {
                    Log.WriteLine(LogLevel.Warning, "The Content Type '{0}' is not found in target site", selectedContentType);
                }
            }
            // Replaces the stored selection for this target set name with the names that matched.
            // The content-type dialogs read this entry to preselect, and steps whose target sets
            // share a name share the entry.
            Manager.SelectedContentTypesMapping[GetKey()] = selectedContentTypes;
            RefreshMapping();
        }

        public override void ReleasePanel()
        {
            if (_panel != null)
                _panel.Dispose();
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        /// <summary>
        /// Runs when the user moves forward and can veto the move. It saves the mapping as XML if
        /// no file exists yet, registers the mapping with the target store and asks the wizard to
        /// prune steps. When this is the last remaining step, it has the wizard add value-mapping
        /// and final steps. It then hands the collected renamed-column records to the first source
        /// item's deployment options and shows them for confirmation.
        /// </summary>
        public override bool AllowMovingNext()
        {
            string mappingFile = GetMappingFile();
            // An existing mapping file is never overwritten here, and nothing is written in
            // automatic migration. ImportMapping reads the same path. Example: a source set named
            // Docs with no Docs.xml present exports to Docs.xml in the mapping folder.
            if (!File.Exists(mappingFile) && !Options.OptionAutoMigration)
            {
                _mapping.Export(mappingFile);
            }

            // Registration happens before the checks below, so it stays in place even when the
            // renamed-column dialog later cancels the move.
            _targetItem.InfoStore.AddPropertiesMapper(_mapping);

            // Pruning runs before the last-step test, so StepIndex + 1 is compared with the step
            // count after unneeded steps are gone.
            if (_manager is DeployWizard)
            {
                ((DeployWizard)_manager).ClearUnneededSteps();
            }
            else if (_manager is AssignPropertySetWizard)
            {
                ((AssignPropertySetWizard)_manager).ClearUnneededSteps();
            }

            // Only the step that is last after pruning sets up the value-mapping and final steps.
            // Earlier mapping steps leave that work to the last one.
            if (_manager is DeployWizard && _manager.Steps.Count == StepIndex + 1)
            {
                ((DeployWizard)_manager).SetupValueMappings();
                ((DeployWizard)_manager).SetupFinalSteps();
           
                // Deployment options are keyed by the first source item as a composite. With no
                // entry, the move is allowed and the static renamed-column list is left untouched.
                CompositeDeploymentOptions listOption =
                    ((DeployWizard) _manager).DeployOptions[_sourceItems[0] as CompositeInfoItem];
                if (listOption==null)
                    return true;
                InfoItemPropertySet tPropertySet = _panel.Mapping.TargetSet;

                if (RenamedColumnCollection.Count > 0)
                {
                    // A copy is handed over, so clearing RenamedColumnCollection at the end of
                    // this method does not empty what the options received.
                    var renamefcolinfo = RenamedColumnCollection.ToList();
                    listOption.SetRenamedColumns(_panel.Mapping.SourceSet.Name, renamefcolinfo);
                }
                // The target set's own rename entries are shown in a dialog unless automatic
                // migration is on. Cancelling clears the entries and keeps the user on this step.
                // Confirming, or skipping the dialog, clears them and continues.
                if (tPropertySet.RenamedColumnsCollection != null && tPropertySet.RenamedColumnsCollection.Count > 0)
                {
                    using (var renamedColInfoDialog = new ContentTypeRenamedColumnInfo(tPropertySet.RenamedColumnsCollection))
                    {
                        if (!Options.OptionAutoMigration && renamedColInfoDialog.ShowDialog() == DialogResult.Cancel)
                        {
                            tPropertySet.RenamedColumnsCollection.Clear();
                            tPropertySet.RenamedColInfo.Clear();
                            return false;
                        }

                        tPropertySet.RenamedColumnsCollection.Clear();
                        tPropertySet.RenamedColInfo.Clear();
                    }
                }
            }
            else if (_manager is AssignPropertySetWizard && _manager.Steps.Count == StepIndex + 1)
            {
                ((AssignPropertySetWizard)_manager).SetupValueMappings();
            }
            else
            {
                // Reached for steps that are not last after pruning. The renamed-column handling
                // repeats the last-step branch above, with GetRange taking the same full copy that
                // ToList takes there.
                CompositeDeploymentOptions listOption =
                    ((DeployWizard)_manager).DeployOptions[_sourceItems[0] as CompositeInfoItem];
                if (listOption == null)
                    return true;
                InfoItemPropertySet tPropertySet = _panel.Mapping.TargetSet;

                if (RenamedColumnCollection != null && RenamedColumnCollection.Count > 0)
                {
                    List<RenamedColumnInfo> renamedColInfoList = RenamedColumnCollection.GetRange(0,RenamedColumnCollection.Count);
                    listOption.SetRenamedColumns(_panel.Mapping.SourceSet.Name, renamedColInfoList);
                }
                if (tPropertySet.RenamedColumnsCollection != null && tPropertySet.RenamedColumnsCollection.Count > 0)
                {
                    using (var renamedColInfoDialog = new ContentTypeRenamedColumnInfo(tPropertySet.RenamedColumnsCollection))
                    {
                        if (!Options.OptionAutoMigration && renamedColInfoDialog.ShowDialog() == DialogResult.Cancel)
                        {
                            tPropertySet.RenamedColumnsCollection.Clear();
                            tPropertySet.RenamedColInfo.Clear();
                            return false;
                        }

                        tPropertySet.RenamedColumnsCollection.Clear();
                        tPropertySet.RenamedColInfo.Clear();
                    }
                }
            }

            // Emptied only after a successful move, so the records gathered for this list do not
            // carry over into the next step's hand-over.
            RenamedColumnCollection.Clear();
            RefreshMapping();
            return true;
        }

        /// <summary>
        /// Loads a saved mapping into _mapping only when the delta, global-mapping or
        /// automatic-migration option is on and the file from GetMappingFile exists. Otherwise the
        /// mapping keeps what the caller passed in.
        /// </summary>
        void ImportMapping()
        {
            string mappingFile = GetMappingFile();
            bool isFileExists = File.Exists(mappingFile);
            if ((Options.OptionDeployAsDeltaMigration
                 || Options.OptionUseNormalGlobalMappingDeploy
                 || Options.OptionAutoMigration) && isFileExists)
            {
                _mapping.Import(mappingFile, true, true, null);
            }
        }

        /// <summary>
        /// Builds the path of the saved mapping. The base folder is the global mapping folder when
        /// either global-mapping option is set, otherwise the project's Mappings\PropertyMappings
        /// folder, and it is created if missing. Automatic migration uses PropertyMapping.xml in a
        /// subfolder named by the target site's Guid, or by the Guid of a folder target's parent
        /// list. Other modes use the source set name plus .xml, passed through
        /// FileUtil.GetValidFileSystemName.
        /// </summary>
        private string GetMappingFile()
        {
            string propertyMappingFolder;
            if (Options.OptionUseGlobalMappingDelta || Options.OptionUseNormalGlobalMappingDeploy)
            {
                propertyMappingFolder = Path.Combine(Options.OptionGlobalMappingPath, "PropertyMappings");
            }
            else
            {
                propertyMappingFolder = Path.Combine(_targetItem.InfoStore.InfoProject.ProjectFolder, "Mappings","PropertyMappings");
            }
            // Only the base folder is created here, not the Guid subfolder used in automatic
            // migration.
            if (!Directory.Exists(propertyMappingFolder))
            {
                Directory.CreateDirectory(propertyMappingFolder);
            }
            string fullPathPropertyMapping;
            if (Options.OptionAutoMigration)
            {
                if (_targetItem is SPS2003Site)
                {
                    fullPathPropertyMapping = Path.Combine(Path.Combine(propertyMappingFolder, ((SPS2003Site) _targetItem).Guid.ToString()),
                                     @"PropertyMapping.xml");
                }
                else
                {
                    fullPathPropertyMapping = Path.Combine(
                        Path.Combine(propertyMappingFolder, ((SPS2003Folder)_targetItem).GetParentList().Guid.ToString()), @"PropertyMapping.xml");
                }
            }
            else
            {
                // Steps whose source sets share a name resolve to the same file.
                string fileName = FileUtil.GetValidFileSystemName(_mapping.SourceSet.Name + ".xml");
                fullPathPropertyMapping = Path.Combine(propertyMappingFolder, fileName);
            }
            return fullPathPropertyMapping;
        }

        /// <summary>
        /// Finishing is never offered from this step; moving on goes through AllowMovingNext.
        /// </summary>
        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Records each value-mapping file that the panel reports against its property pair in the
        /// DeployWizard's deployment options.
        /// </summary>
        void OnValueMappingLoaded(object sender, ValueMappingLoadedArgs e)
        {
            foreach (KeyValuePair<PropertyPair, string> pair in e.ValueMappingFiles)
            {
                ((DeployWizard) _manager).DeployOptions.SetValueMappingFiles(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Lets the user replace the target's content-type selection. It collects the available
        /// content types and shows a dialog preselected with the stored choice. It then undoes what
        /// the previous selection added and adds the chosen types, registering unknown ones on the
        /// target site, with their fields and ContentType values. Finally it drops old values that
        /// were not chosen again and rebuilds all pairs from the store defaults. Cancelling leaves
        /// everything unchanged.
        /// </summary>
        void OnAddContentTypeClicked(object sender, AddContentTypeClickedArgs e)
        {
            PropertyMapping mapper = _panel.Mapping;
            List<string> sourceCTNames = new List<string>();

            List<SPS2007ContentType> siteContentType;
            List<SPS2007ContentType> contentTypes;
            GetContentTypes(mapper, out siteContentType, out contentTypes);
            // For a list target, the names offered as existing come from the target list's own
            // content types. Otherwise they are the list values of the source set's ContentType
            // property, and stay empty when that property does not exist.
            if (_targetItem is SPS2003BaseList)
            {
                sourceCTNames = (_targetItem as SPS2003BaseList).ContentTypes.Select(n => n.Name).ToList();
            }
            else
            {
                InfoItemProperty contentTypeProperty = mapper.SourceSet["ContentType"];
                if (contentTypeProperty!=null)
                {
                    sourceCTNames = contentTypeProperty.ListValues;
                }
            }
            string key = GetKey();
            // Preselection uses the names stored under GetKey by this page, by the other
            // content-type dialog or by the rule engine. With no entry, the dialog starts with
            // nothing selected.
            var selectedContentTypes = Manager.SelectedContentTypesMapping.ContainsKey(key)? Manager.SelectedContentTypesMapping[key]: Enumerable.Empty<string>();
            using (var addingContentTypeInTarget = new AddingContentTypeInTargetForm(contentTypes,
                selectedContentTypes, sourceCTNames, mapper, _propertysets, siteContentType))
            {
                if (addingContentTypeInTarget.ShowDialog()==DialogResult.Cancel)
                {
                    // Returning here also skips the pair rebuild after the using block.
                    return;
                }
                _panel.Mapping.TargetSet.IsCTAddedDuringPropertyMapping = true;
                // First throws if the target set has no ContentType property. The property is made
                // changeable before any content type is written into it.
                _mapping.TargetSet.Properties.First(x => x.Name == "ContentType").CanChangeValue = true;
                // Undoes the previous selection: each tracked property leaves the target set, and
                // every pair whose target has the same name is removed. The pairs are copied with
                // ToArray so that removing them does not disturb the enumeration.
                if (_totalNewlyAddedProperty.Count>0)
                {
                    //Remove all the properties which were added only to display mapping (not being added previous)
                    foreach (InfoItemProperty property in _totalNewlyAddedProperty)
                    {
                        mapper.TargetSet.Remove(property);

                        var toRemove = _panel.Mapping.Pairs.ToArray().Where(
                            mappedProp=>property.Name.Equals(mappedProp.Target.Name));
                        foreach (PropertyPair propertpair in toRemove)
                        {
                            _panel.Mapping.Remove(propertpair);
                        }
                    }
                }
                // The previously added names are removed first, and the values that remain are
                // then snapshotted into oldContentTypeList. These are values that existed before
                // this page added any, and they are checked against the new selection further
                // down.
                var contentTypeProp = mapper.TargetSet["ContentType"];
                var oldContentTypeList = new List<string>();

                foreach (var s in _addedContentType)
                    contentTypeProp.ListValues.Remove(s);

                // If listvalue is empty that it does throw error on range. That is why this check is added.
                if (contentTypeProp.ListValues != null)
                {
                    oldContentTypeList =
                        contentTypeProp.ListValues.GetRange(0, contentTypeProp.ListValues.Count);
                }
                // Tracking restarts so that it reflects only the selection being applied now.
                _addedContentType.Clear();
                _totalNewlyAddedProperty.Clear();
                var selectedContentTypeNames = new List<string>();
                // A chosen type that is not yet among the collected content types is added to the
                // target site, or to the parent site of a list target. It is also added to the
                // local list so that AddNewPropertyToTargetSet can find its fields.
                foreach (var selectedContentType in addingContentTypeInTarget.SelectedContentTypes)
                {
                    if (siteContentType.Where(x => x.Name == selectedContentType.Name).FirstOrDefault()==null)
                    {
                        SPS2003Wss targetSite = _targetItem as SPS2003Wss;
                        if (_targetItem is SPS2003BaseList)
                        {
                            targetSite = _targetItem.Parent as SPS2003Wss;
                        }
                        targetSite.ContentTypes.Add(selectedContentType);
                        siteContentType.Add(selectedContentType);

                    }
                    selectedContentTypeNames.Add(selectedContentType.Name);
                    // New properties are tracked once by name even when two chosen types share a
                    // field, so the next undo removes each one once.
                    var addedProps = AddNewPropertyToTargetSet(siteContentType, selectedContentType.Name);
                    foreach (var addedProp in addedProps)
                    {
                        if (!_totalNewlyAddedProperty.Exists(x => x.Name.Equals(addedProp.Name)))
                        {
                            _totalNewlyAddedProperty.Add(addedProp);
                        }
                    }
                    _addedContentType.Add(selectedContentType.Name);
                    contentTypeProp.AddListValue(selectedContentType.Name);
                }
                // Stores exactly the names chosen in this dialog, replacing the earlier selection.
                Manager.SelectedContentTypesMapping[key] = selectedContentTypeNames;
                //Remove the old properties if any exist. 
                //To remove any field earlier added from this CT
                if (contentTypeProp.ListValues != null)
                {
                    // Removes pre-existing ContentType values that the user did not choose this
                    // time; exists is true when the old name is absent from the selection.
                    // Example: with values {A, B} before and a choice of {B, C}, A is removed
                    // while B and C remain.
                    foreach (var oldContentTypeName in oldContentTypeList)
                    {
                        bool exists = true;
                        foreach (var item in addingContentTypeInTarget.SelectedContentTypes)
                        {
                            if (item.Name == oldContentTypeName)
                            {
                                exists = false;
                                break;
                            }
                        }
                        if (exists && contentTypeProp.ListValues!=null)
                        {
                            contentTypeProp.ListValues.Remove(oldContentTypeName);
                        }
                    }
                }
            }
            // Every pair, including pairs set by hand, is dropped and replaced by the store's
            // default pairs for the changed target set. Manual pairings on this page therefore do
            // not survive a content-type change.
            var defaultPropertyPairs = mapper.TargetSet.InfoStore.GetDefaultPropertyPairs(mapper.SourceSet, mapper.TargetSet);
            mapper.RemoveAll(mapper.Pairs);

            // Add any NEW property pair to current mapper.And refreshes the property pair if there is any change
            mapper.AddRange(defaultPropertyPairs);
            RefreshMapping();
        }

        /// <summary>
        /// Variant driven by PropertySetToContentTypeForm. It goes ahead only when the dialog
        /// returns a non-empty selection without Cancel, and then undoes and reapplies content
        /// types as OnAddContentTypeClicked does. Unlike that handler, the stored selection grows:
        /// earlier stored names come first and this dialog's names follow. Old ContentType values
        /// are removed when they are missing from this dialog's selection alone.
        /// </summary>
        void OnPropertysetToCTClicked(object sender, AddContentTypeClickedArgs e)
        {
            PropertyMapping mapper = _panel.Mapping;
            List<SPS2007ContentType> siteContentType;
            List<SPS2007ContentType> contentTypes;
            GetContentTypes(mapper, out siteContentType, out contentTypes);
            string key = GetKey();
            // Read only to seed selectedContentTypeNames below; the dialog itself is not given the
            // earlier selection.
            var selectedContentTypes = Manager.SelectedContentTypesMapping.ContainsKey(key) 
                ? Manager.SelectedContentTypesMapping[key] : Enumerable.Empty<string>();
            using (var addingContentTypeInTarget = new PropertySetToContentTypeForm(mapper, _propertysets, siteContentType))
            {
                addingContentTypeInTarget.ShowDialog();
                // The selection is read before the result is checked. With nothing chosen or with
                // Cancel, neither the target set nor the pairs change.
                if (addingContentTypeInTarget.SelectedContentTypes.Count() > 0 && addingContentTypeInTarget.DialogResult != DialogResult.Cancel)
                {
                    _panel.Mapping.TargetSet.IsCTAddedDuringPropertyMapping = true;
                    _mapping.TargetSet.Properties.First(x => x.Name == "ContentType").CanChangeValue = true;
                    if (_totalNewlyAddedProperty.Count > 0)
                    {
                        //Remove all the properties which were added only to display mapping (not being added previous)
                        foreach (InfoItemProperty property in _totalNewlyAddedProperty)
                        {
                            mapper.TargetSet.Remove(property);

                            var toRemove = _panel.Mapping.Pairs.ToArray().Where(
                                mappedProp => property.Name.Equals(mappedProp.Target.Name));
                            foreach (PropertyPair propertpair in toRemove)
                            {
                                _panel.Mapping.Remove(propertpair);
                            }
                        }
                    }
                    var contentTypeProp = mapper.TargetSet["ContentType"];
                    var oldContentTypeList = new List<string>();

                    foreach (var s in _addedContentType)
                        contentTypeProp.ListValues.Remove(s);

                    // If listvalue is empty that it does throw error on range. That is why this check is added.
                    if (contentTypeProp.ListValues != null)
                    {
                        oldContentTypeList =
                            contentTypeProp.ListValues.GetRange(0, contentTypeProp.ListValues.Count);
                    }

                    _addedContentType.Clear();
                    _totalNewlyAddedProperty.Clear();
                    var selectedContentTypeNames = new List<string>();

                    // Earlier names are kept, so a type chosen again appears twice in the stored
                    // list.
                    selectedContentTypeNames.AddRange(selectedContentTypes);

                    foreach (var selectedContentType in addingContentTypeInTarget.SelectedContentTypes)
                    {

                        if (siteContentType.Where(x => x.Name == selectedContentType.Name).FirstOrDefault() == null)
                        {
                            SPS2003Wss targetSite = _targetItem as SPS2003Wss;
                            if (_targetItem is SPS2003BaseList)
                            {
                                targetSite = _targetItem.Parent as SPS2003Wss;
                            }
                            targetSite.ContentTypes.Add(selectedContentType);
                            siteContentType.Add(selectedContentType);

                        }
                        selectedContentTypeNames.Add(selectedContentType.Name);
                        var addedProps = AddNewPropertyToTargetSet(siteContentType, selectedContentType.Name);

                        foreach (var addedProp in addedProps)
                        {
                            if (!_totalNewlyAddedProperty.Exists(x => x.Name.Equals(addedProp.Name)))
                            {
                                _totalNewlyAddedProperty.Add(addedProp);
                            }
                        }
                        _addedContentType.Add(selectedContentType.Name);
                        contentTypeProp.AddListValue(selectedContentType.Name);
                    }
                    Manager.SelectedContentTypesMapping[key] = selectedContentTypeNames;
                    //Remove the old properties if any exist. 
                    //To remove any field earlier added from this CT
                    if (contentTypeProp.ListValues != null)
                    {
                        foreach (var oldContentTypeName in oldContentTypeList)
                        {
                            bool exists = true;
                            foreach (var item in addingContentTypeInTarget.SelectedContentTypes)
                            {
                                if (item.Name == oldContentTypeName)
                                {
                                    exists = false;
                                    break;
                                }
                            }
                            if (exists && contentTypeProp.ListValues != null)
                            {
                                contentTypeProp.ListValues.Remove(oldContentTypeName);
                            }
                        }
                    }

                    // The pair rebuild sits inside the guard here, so a cancelled or empty dialog
                    // keeps the current pairs.
                    var defaultPropertyPairs = mapper.TargetSet.InfoStore.GetDefaultPropertyPairs(mapper.SourceSet, mapper.TargetSet);
                    mapper.RemoveAll(mapper.Pairs);

                    // Add any NEW property pair to current mapper.And refreshes the property pair if there is any change
                    mapper.AddRange(defaultPropertyPairs);
                    RefreshMapping();
                }
            }
        }

        /// <summary>
        /// The target set name is the key under which the wizard keeps chosen content-type names,
        /// so all steps whose target sets share a name share one entry.
        /// </summary>
        string GetKey()
        {
            return Mapping.TargetSet.Name;
        }

        /// <summary>
        /// Turns a site template's content-type definitions into content types whose fields are
        /// target properties. Each field is matched to an existing store property by internal name,
        /// then by SPID against the field Id. A new property is built only when both lookups fail.
        /// The match is flagged as newly added and cloned, and the clone's group, hidden and
        /// required settings are aligned with the field.
        /// </summary>
        private IEnumerable<SPS2007ContentType> GetCTFromTemplate(SPS2003SiteTemplate choosenTemplate)
        {
            var targetContentTypes = new List<SPS2007ContentType>();

            var targetSiteColumns = new Dictionary<string, InfoItemProperty>();
            var preNamedFields = new Dictionary<string, InfoItemProperty>();
            // Indexes every property of every property set in the store. A name or SPID seen in a
            // later set overwrites the earlier entry, so the last set wins.
            foreach (var propertySet in _targetItem.InfoStore.PropertySets)
            {
                foreach (var infoItemProperty in propertySet)
                {
                    preNamedFields[infoItemProperty.Name] = infoItemProperty;
                    if (infoItemProperty is SPS2003InfoItemProperty)
                    {
                        var property = infoItemProperty as SPS2003InfoItemProperty;
                        if (property.SPID != null)
                            targetSiteColumns[property.SPID] = property;
                    }
                }
            }
            foreach (var contentTypeData in choosenTemplate.ContentTypes)
            {
                var targetContentType = new SPS2007ContentType(contentTypeData);
                foreach (var field in contentTypeData.Fields)
                {
                    try
                    {
                        InfoItemProperty infoItemProperty;
                        // A field with an empty Guid Id is not looked up by Id, so it gets a new
                        // property unless its internal name matched.
                        if (!preNamedFields.TryGetValue(field.InternalName, out infoItemProperty))
                        {
                            if (!field.Id.Equals(Guid.Empty))
                            {
                                targetSiteColumns.TryGetValue(field.Id.ToString(), out infoItemProperty);
                            }
                            else
                            {
                                infoItemProperty = null;
                            }

                        }
                        if (infoItemProperty == null)
                        {
                            // An empty title is filled from the DisplayName attribute of the
                            // field's schema XML. With empty SchemaXml, or no such attribute, a
                            // null is dereferenced and the catch below logs it, leaving that field
                            // out.
                            if (field.Title == string.Empty)
                            {
                                XmlDocument doc = new XmlDocument();
                                if (!field.SchemaXml.Equals(string.Empty))
                                {
                                    doc.LoadXml(field.SchemaXml);
                                }
                                
                                XmlAttribute attDisplayName = doc.DocumentElement.Attributes["DisplayName"];
                                field.Title = attDisplayName.Value;
                            }
                            // The field's type string is mapped through GetPropertyTypeFromString,
                            // which falls back to Undefined.
                            var propertyType = GetPropertyTypeFromString(field.Type);
                            infoItemProperty = new SPS2003InfoItemProperty(
                                field.InternalName,
                                field.Title,
                                field.Description, propertyType, true, true, true, false,
                                null, false, !field.Required, false, field.Hidden,
                                field.DefaultValue);
                        }
                        // The flag is set on the matched store property itself, not only on the
                        // clone, so the shared property keeps it after this call.
                        infoItemProperty.IsNewlyAddedMissingProperty = true;
                        var cloneProperty = (infoItemProperty.Clone() as SPS2003InfoItemProperty);
                        // The group is taken from the field only when the clone has none.
                        if (cloneProperty != null && string.IsNullOrEmpty(cloneProperty.Group))
                        {
                            cloneProperty.Group = field.Group;
                        }
                        if (cloneProperty!=null)
                        {
                            // Only a clone whose empty-allowed or hidden setting disagrees with
                            // the field is adjusted. Its PropertyExtraAttributesEntry XML is
                            // loaded, the Hidden or CanBeEmpty attribute is added or overwritten,
                            // and the XML is written back. Example: a required field against a
                            // clone with CanBeEmpty true sets CanBeEmpty to false and the
                            // attribute to "False".
                            if (cloneProperty.CanBeEmpty != !field.Required || cloneProperty.IsHidden != field.Hidden)
                            {
                                var extrDataEntry = cloneProperty.GetExtraData("PropertyExtraAttributesEntry");
                                var xmldoc = new XmlDocument();
                                if (!extrDataEntry.Equals(string.Empty))
                                {
                                    xmldoc.LoadXml(extrDataEntry);
                                }
                                if (xmldoc != null && cloneProperty.IsHidden != field.Hidden)
                                {
                                    cloneProperty.IsHidden = field.Hidden;
                                    if (xmldoc.DocumentElement != null)
                                    {
                                        if (xmldoc.DocumentElement.Attributes["Hidden"] == null)
                                        {
                                            XmlAttribute hiddenEntryAttribute = xmldoc.CreateAttribute("Hidden");
                                            hiddenEntryAttribute.Value = Convert.ToString(field.Hidden);
                                            xmldoc.DocumentElement.Attributes.Append(hiddenEntryAttribute);
                                        }
                                        else
                                        {
                                            xmldoc.DocumentElement.Attributes["Hidden"].Value = Convert.ToString(field.Hidden);

                                        }
                                        // This extra data goes on the matched original property,
                                        // while the attribute edit goes on the clone.
                                        infoItemProperty.SetExtraData("Hidden", field.Hidden.ToString());
                                    }

                                }
                                if (xmldoc != null && cloneProperty.CanBeEmpty != !field.Required)
                                {
                                    cloneProperty.CanBeEmpty = !field.Required;
                                    if (xmldoc.DocumentElement != null)
                                    {
                                        if (xmldoc.DocumentElement.Attributes["CanBeEmpty"] == null)
                                        {
                                            XmlAttribute hiddenEntryAttribute = xmldoc.CreateAttribute("CanBeEmpty");
                                            hiddenEntryAttribute.Value = Convert.ToString(!field.Required);
                                            xmldoc.DocumentElement.Attributes.Append(hiddenEntryAttribute);
                                        }
                                        else
                                        {
                                            xmldoc.DocumentElement.Attributes["CanBeEmpty"].Value = Convert.ToString(!field.Required);

                                        }
                                        infoItemProperty.SetExtraData("Required", field.Required.ToString());
                                    }

                                }
                                // With empty extra data, the document stays empty and an empty
                                // string is written back.
                                cloneProperty.SetExtraData("PropertyExtraAttributesEntry", xmldoc.InnerXml);
                            }                        
                        }
                        targetContentType.AddField(cloneProperty );
                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the field's handling is logged, and only that
                        // field is left out of the content type.
                        Log.WriteLine("An error occurred when adding CT template fields to CT", ex);
                    }
                }
                targetContentTypes.Add(targetContentType);
            }
            return targetContentTypes;
        }
        /// <summary>
        /// Removes spaces and parses the rest case-insensitively into PropertyType. Example: "Date
        /// Time" becomes "DateTime", which parses only if PropertyType has such a member; any other
        /// text gives Undefined. Enum.TryParse also accepts numeric text.
        /// </summary>
        private PropertyType GetPropertyTypeFromString(string currentType)
        {
            currentType = currentType.Replace(" ", "");
            PropertyType datatype;
            if (Enum.TryParse(currentType, true, out datatype))
            {
                return datatype;
            }
            return PropertyType.Undefined;
        }

        /// <summary>
        /// Fills two lists. siteContentType gets the content types reachable from the target: the
        /// source site's types for a virtual-server target, the list's own types, each site up the
        /// parent chain, then the deploy template's types. contentTypes gets the subset suited to
        /// the target set's list base type. Name clashes are settled by order: a name already
        /// collected is not added again, so definitions closer to the target win over parent sites
        /// and the template.
        /// </summary>
        private void GetContentTypes(PropertyMapping mapper, out List<SPS2007ContentType> siteContentType,
                                     out List<SPS2007ContentType> contentTypes)
        {

            siteContentType = new List<SPS2007ContentType>();
            contentTypes = new List<SPS2007ContentType>();
            var templateContentTypes = new List<SPS2007ContentType>();

            // Template types come from the first DeployWizardPanelComposite step, using the
            // options entry for the first source item. This applies only when that item is a
            // composite.
            var deployWizardPanelComposite = Manager.Steps.OfType<DeployWizardPanelComposite>().FirstOrDefault();
            if (deployWizardPanelComposite != null && _sourceItems[0] is CompositeInfoItem)
            {
                var deployItemsOptions = deployWizardPanelComposite.Options;
                if (deployItemsOptions != null)
                {
                    var siteTemplate = deployItemsOptions.Options[_sourceItems[0] as CompositeInfoItem].Template;
                    if (siteTemplate != null && siteTemplate.ContentTypes != null)
                    {
                        templateContentTypes.AddRange(GetCTFromTemplate(siteTemplate));
                    }
                }
            }

            // For a virtual-server target, the list starts from the content types of the source
            // item when it is an SPS2003Wss.
            if (_targetItem is SPS2003VirtualServer)
            {
                var sp2003OnlineSite = _sourceItems[0] as SPS2003Wss;
                if (sp2003OnlineSite != null)
                {
                    siteContentType =
                        new List<SPS2007ContentType>(sp2003OnlineSite.ContentTypes);
                }
            }
            SPS2003Wss targetSite = _targetItem as SPS2003Wss;
            if (targetSite == null)
            {
                if (_targetItem is SPS2003BaseList)
                {
                    // A list target contributes its own content types only when it supports them
                    // and has at least one. The walk then starts at its parent site.
                    if (((SPS2003BaseList)_targetItem).SupportContentType && ((SPS2003BaseList)_targetItem).ContentTypes != null && ((SPS2003BaseList)_targetItem).ContentTypes.Count > 0)
                    {
                        siteContentType.AddRange(((SPS2003BaseList)_targetItem).ContentTypes);
                    }
                    targetSite = _targetItem.Parent as SPS2003Wss;
                }
            }

            // Walks from the target site up through parents that are SPS2003Wss, adding types
            // whose names are not yet present.
            while (targetSite != null)
            {
                IEnumerable<string> siteContentTypeNames = siteContentType.Select(t => t.Name).Distinct();
                siteContentType.AddRange(
                    targetSite.ContentTypes.Where(
                        item => !siteContentTypeNames.Contains(item.Name)));
                targetSite = targetSite.Parent as SPS2003Wss;
            }

            //76344: Collecting contenttypes from template
            if (templateContentTypes.Count > 0)
            {
                IEnumerable<string> siteContentTypeNames = siteContentType.Select(t => t.Name).Distinct();
                siteContentType.AddRange(
                    templateContentTypes.Where(
                        item => !siteContentTypeNames.Contains(item.Name)));
            }

            // Only the base type is used; it decides between the document-library filter and the
            // general filter.
            SPS2003InfoStore.GetPropertySetBaseTypeAndServerTemplate(mapper.TargetSet.CompositeType, out int baseType, out _);

            // Document libraries get file content types with ids of at least six characters
            // outside the _Hidden group. Then come folder types, types whose id begins with
            // 0x012000, non-hidden types containing the DocumentSet id, and deployer-created types
            // not yet listed.
            if (baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
            {
                contentTypes.AddRange( siteContentType
                                          .Where(contentType => contentType.Id.Length >= 6
                                                                && contentType.IsFileContentType()
                                                                && !contentType.Group.Equals("_Hidden")));
                foreach (var contentType in siteContentType)
                {
                    if ((contentType.Id.Length == 6 && contentType.Id.Equals(SPS2007ContentType.SPBuiltInContentTypeId.Folder))
                        || (contentType.Id.Length >= 8 && contentType.Id.Substring(0, 8).Equals("0x012000"))
                        || (contentType.Id.Contains(SPS2007ContentType.SPBuiltInContentTypeId.DocumentSet) && !contentType.Group.Equals("_Hidden")) 
                        || (contentType.IsDeployerCreatedContentType() && !contentTypes.Contains(contentType)))
                    {
                        contentTypes.Add(contentType);
                    }
                }

            }
            else
            {
                // Other lists keep a type unless its id is shorter than six characters, it is a
                // file type or it sits in _Hidden. The built-in Item id is exempt from that test,
                // and deployer-created types are always kept. Example: a hidden type that is not
                // deployer-created is dropped, while Item stays.
                contentTypes.AddRange(siteContentType
                                          .Where(
                                              contentType => 
                                              !((contentType.Id.Length < 6 
                                              || contentType.IsFileContentType()
                                              || contentType.Group.Equals("_Hidden"))
                                              && !contentType.Id.Equals(SPS2007ContentType.SPBuiltInContentTypeId.Item))
                                              || contentType.IsDeployerCreatedContentType()));
            }
        }

        /// <summary>
        /// Adds to the target set clones of the named content type's fields that the set lacks,
        /// returns them, and then records renamed columns for that content type. A field is taken
        /// when it has a non-empty group, is not read-only, is neither built-in nor in _Hidden, and
        /// no target property has its raw, XML-encoded or XML-decoded name with the same
        /// SystemType. Workflow-event fields that fail that test are taken anyway. An unknown
        /// content-type name adds nothing but still records renamed columns.
        /// </summary>
        private IEnumerable<InfoItemProperty> AddNewPropertyToTargetSet(IEnumerable<SPS2007ContentType> siteContentType, String contentTypeName)
        {
            // Matches names containing an escape of the form _xHHHH_ with at least one character
            // on each side, such as Due_x0020_Date. Such fields also need a display name not
            // already used with the same SystemType.
            var tempStorage = new Regex(@".+?_x([0-9A-F]{4})_.+?", RegexOptions.Compiled);
            var tProperties = new List<InfoItemProperty>();
            var sp2003OnlineContentType =
                siteContentType.Where(ct => ct.Name.Equals(contentTypeName)).FirstOrDefault();
            if (sp2003OnlineContentType != null)
            {
                foreach (var item in sp2003OnlineContentType.Fields)
                {
                    // Example: Due_x0020_Date decodes to Due Date, and Due Date encodes to
                    // Due_x0020_Date, so a target property under either spelling counts as
                    // present.
                    string DecodedName = XmlConvert.DecodeName(item.Name);
                    string EncodedName = XmlConvert.EncodeName(item.Name);
                    if (item != null && !string.IsNullOrEmpty(item.Group) && !item.IsReadOnly)
                    {
                        if (!item.BuiltInProperty && !item.Group.Equals("_Hidden")
                            && !_panel.Mapping.TargetSet.Properties.Any(propName => (propName.Name.Equals(item.Name) ||
                                                                                     propName.Name.Equals(EncodedName) ||
                                                                                     propName.Name.Equals(DecodedName))
                                                                                    && propName.SystemType == item.SystemType))
                        {
                            if (!item.Group.Equals(string.Empty))
                            {
                                if (tempStorage.IsMatch(item.Name))
                                {
                                    if (!_panel.Mapping.TargetSet.Properties.Any(
                                        propName => propName.DisplayName.Equals(item.DisplayName)
                                                    && propName.SystemType == item.SystemType))
                                    {
                                        tProperties.Add(item.Clone());
                                    }
                                }
                                else
                                {
                                    tProperties.Add(item.Clone());
                                }
                            }
                        }
                        else if (item.PropertyType == PropertyType.WorkflowEventType)
                        {
                            // Reached for workflow-event fields that are built-in, in _Hidden, or
                            // already present by name and type; they are cloned regardless.
                            tProperties.Add(item.Clone());
                        }
                    }
                }
            }
            if (tProperties.Count > 0)
            {
                // Clones are added only when there are some. Callers track the returned clones so
                // that a later content-type selection can remove them.
                _panel.Mapping.TargetSet.AddRange(tProperties);
            }

            // Runs even when nothing was added, so each call appends the target set's rename
            // entries again.
            AddRenamedColumnsInfo(contentTypeName);

            return tProperties;
        }

        /// <summary>
        /// Appends one RenamedColumnInfo per rename entry of the target set to the static list.
        /// Each record carries the first source item's name, the given content type and, when
        /// RenamedColInfo has one for the old name, the column type. It is called once per content
        /// type, so two types produce two records per rename.
        /// </summary>
        void AddRenamedColumnsInfo(string contentTypeName)
        {
            InfoItemPropertySet targetPropertySet = _panel.Mapping.TargetSet;

            if (targetPropertySet.RenamedColumnsCollection != null && targetPropertySet.RenamedColumnsCollection.Count > 0)
            {
                string listName = _sourceItems[0].Name;

                foreach (var item in targetPropertySet.RenamedColumnsCollection)
                {
                    var renamedcol = new RenamedColumnInfo
                    {
                        ListName = listName,
                        ContentTypeName = contentTypeName,
                        OldName = item.Key,
                        NewName = item.Value
                    };

                    PropertyType type;
                    if (targetPropertySet.RenamedColInfo.TryGetValue(item.Key, out type))
                    {
                        renamedcol.Type = type;
                    }

                    RenamedColumnCollection.Add(renamedcol);
                }

            } 
        }

        /// <summary>
        /// Offers the source properties that have no target counterpart and adds the ones the user
        /// picks; with HideEmptyProperties, the overload taking the source items is used. Nothing
        /// happens when none are missing, the dialog is cancelled, nothing is picked or
        /// HandleMissingProperties returns false. Only after success does the panel update its
        /// missing-property view.
        /// </summary>
        void OnAddMissingClicked(object sender, AddMissingClickedArgs e)
        {
            PropertyMapping mapping = _panel.Mapping;

            IEnumerable<InfoItemProperty> missingProps;
            if (e.HideEmptyProperties)
                missingProps = mapping.GetMissingProperties(_sourceItems);
            else
                missingProps = mapping.GetMissingProperties();

            // If there are no missing props, don't continue.
            if (!missingProps.Any())
                return;

            // Taken before the dialog, while the mapping still targets the original set, since
            // HandleMissingProperties may swap in a replacement set.
            IEnumerable<CompositeInfoItem> listsUsingPropertySet = _targetItem.InfoStore.GetCompositesUsingChildrenPropertySet(mapping.TargetSet);

            using (var missingPropertiesInTargetForm = new PropertiesMissingInTargetForm(missingProps, _sourceItems))
            {
                if (missingPropertiesInTargetForm.ShowDialog() == DialogResult.Cancel)
                    return;

                if (missingPropertiesInTargetForm.PropertiesToAdd.Length == 0)
                    return;

                if (!HandleMissingProperties(missingPropertiesInTargetForm.PropertiesToAdd,
                    missingPropertiesInTargetForm.ApplyToAll,
                    listsUsingPropertySet, mapping))
                    return;
            }

            _panel.UpdateMissingProps();
        }

        /// <summary>
        /// Creates target properties for the chosen source properties and binds them. Without
        /// applyToAll, a read-only target set is replaced by an editable copy and the mappings and
        /// steps using it are moved over, while an editable set is extended in place; the new
        /// columns are then pushed to the target list. With applyToAll, the store changes every
        /// document library's copy of the set and this step's mapping gains the new pairs. Returns
        /// false only for null or empty input.
        /// </summary>
        public bool HandleMissingProperties(IEnumerable<InfoItemProperty> propertiesToAdd, bool applyToAll, IEnumerable<CompositeInfoItem> listsUsingPropertySet,PropertyMapping mapping)
        {
            if (propertiesToAdd == null || !(propertiesToAdd.Any()))
                return false;
            Hashtable missingSourcePropsToTargetProps;
            InfoItemProperty[] newProperties;

            // New property names avoid every name in the target set, and their order starts after
            // the panel's highest target order.
            CreateNewProperties(propertiesToAdd, mapping, _targetItem, _sourceItems, this,
                                _panel.MaxTargetPropertyOrder, out missingSourcePropsToTargetProps, out newProperties);

            if (!applyToAll)
            {
                bool propsAreReadOnly = mapping.TargetSet.ReadOnly;

                var allMappingsToAffect = new List<PropertyMapping>();

                // NOTE: This is necessary because of a side effect the code has,that the mapping.TargetSet has no _tzProjectID prop,which
                // makes the info.CreatePropertySet cause an error in AddToStore
                InfoItemPropertySet newPropSet;
                // A read-only set is not extended. Instead a new set is created from a duplicate
                // of its properties plus the new ones and made visible, and the wizard is told to
                // keep showing mappings between old properties and same-named new ones.
                if (propsAreReadOnly)
                {
                    var combinedSetList = new List<InfoItemProperty>();
                    InfoItemPropertySet targetPropertySet = mapping.TargetSet;
                    combinedSetList.AddRange(targetPropertySet.DuplicatePropertySet());
                    combinedSetList.AddRange(newProperties);
                    newPropSet = _targetItem.InfoStore.CreatePropertySet(combinedSetList, mapping.TargetSet.CompositeType);
                    if (newPropSet.IsHidden)
                    {
                        newPropSet.IsHidden = false;
                    }
                    UpdateWizardProperties(newPropSet, mapping.TargetSet);

                    if (_manager is DeployWizard)
                    {
                        // old2new remembers which mapping replaced which, so steps holding an old
                        // mapping can be given its successor.
                        Dictionary<PropertyMapping, PropertyMapping> old2new = new Dictionary<PropertyMapping, PropertyMapping>();

                        // Add the main prop mapping
                        allMappingsToAffect.Add(Mapping);

                        // Since we're creating a new, editable PropertySet, we have to
                        // find all the PropertyMappers using the old one, so we can replace it on them.
                        foreach (CompositeDeploymentOptions item in ((DeployWizard)_manager).DeployOptions.Options.Values)
                        {
                            // Any deployment option whose affecting mappings include this one
                            // contributes all of its mappings, without duplicates.
                            if (item.AffectingPropertyMapping.Contains(mapping))
                            {
                                foreach (PropertyMapping pm in item.AffectingPropertyMapping)
                                {
                                    if (!allMappingsToAffect.Contains(pm))
                                        allMappingsToAffect.Add(pm);
                                }
                            }

                            // Options that auto-created a set from a list template and use the old
                            // set as their children set are switched to the new set, including in
                            // the template-to-set map under their NewUrl.
                            if (item.AutoCreatedListTemplateToCreatedPropertySet != null)
                            {
                                if (item.ChildrenPropertySet == mapping.TargetSet)
                                {
                                    item.ChildrenPropertySet = newPropSet;
                                    item.AutoCreatedListTemplateToCreatedPropertySet[item.NewUrl] = newPropSet;
                                }
                            }
                        }

                        // Only mappings that target the old set are rebuilt. Each pair is carried
                        // over by target name into the new set, and the result replaces the old
                        // mapping in the deployment options.
                        foreach (PropertyMapping propMapper in allMappingsToAffect)
                        {
                            if (propMapper.TargetSet == mapping.TargetSet)
                            {
                                PropertyMapping newpm = new PropertyMapping(propMapper.SourceSet, newPropSet);

                                foreach (var pair in propMapper)
                                {
                                    newpm.Add(pair.Source, newPropSet[pair.Target.Name]);
                                }

                                ((DeployWizard)_manager).DeployOptions.ReplaceMapping(propMapper, newpm);
                                old2new[propMapper] = newpm;
                            }
                        }

                        foreach (WizardStep item in _manager.Steps)
                        {
                            if (item is DeployWizardStepPropertyMapping)
                            {
                                PropertyMapping propertyMapping = ((DeployWizardStepPropertyMapping)item).Mapping;
                                if (allMappingsToAffect.Contains(propertyMapping) && old2new.ContainsKey(propertyMapping))
                                {
                                    // When this mapping is edited by the user we lose the added missing properties,so re-add them
                                    PropertyMapping unchanged = old2new[propertyMapping];
                                    // Steps at or after this one also get pairs for the new
                                    // properties where the target has no source yet, matched by
                                    // source name in that step's source set and by target name in
                                    // the new set. Earlier steps receive the rebuilt mapping
                                    // without them. This step is included, since its index equals
                                    // StepIndex.
                                    if (item.StepIndex >= StepIndex)//Only if the current step index is less than propertymapping step index, the property mapping will be same. Otherwise, mapping gets changed in next steps
                                    {
                                        foreach (DictionaryEntry pair in missingSourcePropsToTargetProps)
                                        {

                                            InfoItemProperty source = propertyMapping.SourceSet[((InfoItemProperty)pair.Key).Name];
                                            InfoItemProperty target = newPropSet[((InfoItemProperty)(pair.Value)).Name];
                                            if (source != null && target != null 
                                                && unchanged.GetSourceOf(target) == null)
                                            {
                                                unchanged.Add(source, target);
                                            }
                                        }

                                    }
                                    ((DeployWizardStepPropertyMapping)item).Mapping = unchanged;
                                }
                            }
                        }
                    }
                    else if (_manager is AssignPropertySetWizard)
                    {

                        // In the assign wizard only this step's mapping moves to the new set.
                        // Pairs are copied by target name, new source-to-target pairs are added
                        // where the target is still unsourced, and the setter refreshes the panel.
                        var tempPm = new PropertyMapping(Mapping.SourceSet, newPropSet);
                        foreach (var pair in Mapping)
                        {
                            tempPm.Add(pair.Source, newPropSet[pair.Target.Name]);
                        }

                        foreach (DictionaryEntry pair in missingSourcePropsToTargetProps)
                        {
                            InfoItemProperty source = (InfoItemProperty)pair.Key;
                            InfoItemProperty target = newPropSet[((InfoItemProperty)(pair.Value)).Name];
                            if (tempPm.GetSourceOf(target) == null)
                            {
                                tempPm.Add(source, target);
                            }
                        }

                        Mapping = tempPm;
                    }
                }
                else
                {
                    // An editable set is extended in place, and every mapping the wizard knows is
                    // passed so that those sharing the target set get the new pairs too.
                    if (_manager is DeployWizard)
                    {
                        allMappingsToAffect.AddRange((((DeployWizard)_manager).DeployOptions.Mappings));
                    }
                    else if (_manager is AssignPropertySetWizard)
                    {
                        allMappingsToAffect.Add((((AssignPropertySetWizard)_manager).Mapping));
                    }

                    newPropSet = AddMissingPropertiesToTargetPropertySetAndUpdateMappers(mapping,
                                                                                          missingSourcePropsToTargetProps,
                                                                                          newProperties,
                                                                                          allMappingsToAffect);
                }
                // Pushes the new columns out. An existing or auto-created target goes through
                // UpdateExistingPropertySet, and a folder target has the set assigned to its
                // parent list. Otherwise the first item in listsUsingPropertySet is updated when
                // it is not the target itself.
                if (_targetExistsOrAutoCreated)
                {
                    UpdateExistingPropertySet(_targetItem, newPropSet, newProperties);
                }
                else if (_targetItem is SPS2003Folder)
                {
                    var assignCols = new AssignColumnSetToListCommand(newPropSet, ((SPS2003Folder)_targetItem).GetParentList());
                    assignCols.Execute();
                }
                else
                {
                    var targetitem = listsUsingPropertySet.FirstOrDefault();
                    if (targetitem!=null && (targetitem != _targetItem))
                    {
                        UpdateExistingPropertySet(targetitem, newPropSet, newProperties);
                    }
                }
            }

            else // Apply to All
            {
                ((SPS2003InfoStore)mapping.TargetSet.InfoStore).ModifyAllDoclibsPropertySet(mapping.TargetSet,
                                                                        new List<InfoItemProperty>(newProperties));
                // Pairs are added to this step's Mapping, with targets looked up by name in the
                // set passed in, skipping targets that already have a source. Then every mapping
                // step sharing the target set refreshes its panel.
                foreach (DictionaryEntry pair in missingSourcePropsToTargetProps)
                {
                    //Added condition to check whether the source mapping is already present
                    InfoItemProperty source = (InfoItemProperty)pair.Key;
                    InfoItemProperty target = mapping.TargetSet[((InfoItemProperty)(pair.Value)).Name];
                    if (Mapping.GetSourceOf(target) == null)
                    {
                        Mapping.Add(source, target);
                    }
                }

                foreach (WizardStep wizardStep in _manager.Steps)
                {
                    if (wizardStep is DeployWizardStepPropertyMapping
                        && ((DeployWizardStepPropertyMapping)wizardStep).Mapping.TargetSet == Mapping.TargetSet)
                    {
                        ((DeployWizardStepPropertyMapping)wizardStep).RefreshMapping();
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Handles folder targets only: the set is assigned to the parent list's columns. When the
        /// target is also an SPS2003BaseList whose parent list has no DeploySource, new Lookup and
        /// FileOrLookup properties are created on that list by a CreateLookupPropertyCommand run
        /// under CommandManager.ThreadCommand. Other target types are left unchanged.
        /// </summary>
        public void UpdateExistingPropertySet(CompositeInfoItem targetitem, InfoItemPropertySet childrenPropertySet, InfoItemProperty[] newProperties )
        {
            if (targetitem is SPS2003Folder)
            {
                var assignCols = new AssignColumnSetToListCommand(childrenPropertySet, ((SPS2003Folder)targetitem).GetParentList());
                assignCols.Execute();
                if (targetitem is SPS2003BaseList)
                {
                    SPS2003BaseList list = ((SPS2003BaseList)targetitem).GetParentList();
                    if (list.DeploySource == null) //only for existing target list
                    {
                        var lookupPropsToCreateIn = new List<InfoItemProperty>(0);

                        foreach (InfoItemProperty newProp in newProperties)
                        {
                            if (newProp.PropertyType == PropertyType.Lookup || newProp.PropertyType == PropertyType.FileOrLookup)
                                lookupPropsToCreateIn.Add(newProp);
                        }

                        if (lookupPropsToCreateIn.Count > 0)
                        {
                            //New lookup fields to targetlist should be added with parent command
                            var createLookupField = new CreateLookupPropertyCommand(list, lookupPropsToCreateIn);
                            createLookupField.Parent = CommandManager.ThreadCommand;
                            createLookupField.Execute();
                        }
                    }
                }
            }
        }

        /// <returns>The target PropertySet that has the missing properties.</returns>
        public static InfoItemPropertySet AddMissingPropertiesToTargetPropertySetAndUpdateMappers(PropertyMapping mapping, Hashtable missingSourcePropsToTargetProps, IEnumerable<InfoItemProperty> newProperties, IEnumerable<PropertyMapping> allMappings)
        {
            // Extends the mapping's target set in place with the new properties. For each rename
            // entry it also adds a clone of the source property whose display name is the old
            // name, and records the rename in the static list with empty list and content-type
            // names. It then binds each missing source property to its new target in this mapping
            // and in every other mapping on the same target set.
            InfoItemPropertySet targetPropertySet = mapping.TargetSet;
            targetPropertySet.AddRange(newProperties);

            #region Update the propertychart with renamed column details
            var tPropertySet = mapping.TargetSet;

            if (tPropertySet.RenamedColumnsCollection != null && tPropertySet.RenamedColumnsCollection.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in tPropertySet.RenamedColumnsCollection)
                {
                    var sourceProp = mapping.SourceSet.GetPropertyByDisplayName(item.Key);

                    if (sourceProp != null)
                    {
                        var prop = sourceProp.Clone();
                        tPropertySet.Add(prop);
                    }
                }

                foreach (KeyValuePair<string, string> item in tPropertySet.RenamedColumnsCollection)
                {
                    var renamedcol = new RenamedColumnInfo
                                         {
                                             ListName = string.Empty,
                                             ContentTypeName = string.Empty,
                                             OldName = item.Key,
                                             NewName = item.Value
                                         };
                    if (tPropertySet.RenamedColInfo.ContainsKey(item.Key))
                    {
                        renamedcol.Type = tPropertySet.RenamedColInfo[item.Key];
                    }

                    RenamedColumnCollection.Add(renamedcol);
                }
            } 
            #endregion

            foreach (DictionaryEntry pair in missingSourcePropsToTargetProps)
            {
                InfoItemProperty source = (InfoItemProperty) pair.Key;
                // Targets are found by name in the set, so the new properties must already be in
                // it; a target that already has a source keeps it.
                InfoItemProperty target = targetPropertySet[((InfoItemProperty) pair.Value).Name];
                if (mapping.GetSourceOf(target) == null)
                {
                    mapping.Add(source, target);
                }
            }
            foreach (PropertyMapping mpr in allMappings)
            {
                if (mpr != mapping && mpr.TargetSet == mapping.TargetSet)
                {
                    // Best-match pairs are computed once per mapping, before any pair is added in
                    // the loop below.
                    IEnumerable<PropertyPair> targetPropertiesToMap =
                        SPS2003InfoStore.GetBestMatchPropertyPairs(mpr.SourceSet, mpr.TargetSet, mpr.Pairs);

                    foreach (DictionaryEntry pair in missingSourcePropsToTargetProps)
                    {
                        // When the other mapping's source set has no property of that name, the
                        // best-match pairs aimed at the new target are added instead. Otherwise
                        // the same-named source is bound if the target has no source yet.
                        InfoItemProperty source = mpr.SourceSet[((InfoItemProperty) pair.Key).Name];
                        InfoItemProperty target = mpr.TargetSet[((InfoItemProperty) pair.Value).Name];
                        // if the target property doesn't exist in the source set (which it's unlikely to)
                        // just run over our map and bind with those
                        if (source == null && target != null)
                        {
                            foreach (PropertyPair foundPropPair in targetPropertiesToMap)
                            {
                                if (target == foundPropPair.Target)
                                {
                                    mpr.Add(foundPropPair.Source, foundPropPair.Target);
                                }
                            }
                        }
                        else if (source != null && target != null && mpr.GetSourceOf(target) == null)
                        {
                            mpr.Add(source, target);
                        }
                    }
                }
            }

            return targetPropertySet;
        }

        /// <summary>
        /// Builds one new target property per chosen source property, in input order, and returns
        /// them with a Hashtable from each source property to its new property. Names come from
        /// PropertiesInfoStore.GenerateNewPropertyName and are made unique, ignoring case, against
        /// the target set and the properties already built. The type comes from the store's best
        /// match over the source items. A property listed twice makes Hashtable.Add throw.
        /// </summary>
        public static void CreateNewProperties(IEnumerable<InfoItemProperty> propertiesToAdd, PropertyMapping mapping, InfoItem targetItem, InfoItemCollection sourceItems, object logObject, int maxTargetOrder, out Hashtable missingSourcePropsToTargetProps, out InfoItemProperty[] newProperties)
        {
            missingSourcePropsToTargetProps = new Hashtable();
            // Both sets ignore case, so Status and STATUS count as the same name.
            var targetDisplayNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var targetNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // Add all existing target propsets
            foreach (InfoItemProperty targetProp in mapping.TargetSet)
            {
                targetNames.Add(targetProp.Name);
                targetDisplayNames.Add(targetProp.DisplayName);
            }

            int ix = 0;
            newProperties = new InfoItemProperty[propertiesToAdd.Count()];
            foreach (InfoItemProperty missingProp in propertiesToAdd)
            {
                int lower;
                PropertyType bestMatch = targetItem.InfoStore.GetBestMatchPropertyType(sourceItems, missingProp, out lower);
                string newPropName =
                    PropertiesInfoStore.GenerateNewPropertyName(missingProp.Name, targetItem.InfoStore.InfoStoreType);

                // On a clash, a counter suffix is appended until the name is free, with the base
                // cut so that base, underscore and counter fit in 255 characters. Example: if
                // Status is taken, the result is Status_1, or Status_2 when that is taken too. A
                // 300-character name is cut to 253 characters before _1, and from _10 on the base
                // shrinks to 252.
                if (targetNames.Contains(newPropName))
                {
                    int ixRename = 1;
                    string tempNewPropName = newPropName.Substring(0, Math.Min(newPropName.Length, 253));
                    do
                    {
                        tempNewPropName = tempNewPropName.Substring(0,
                                                             Math.Min(tempNewPropName.Length,
                                                                      254 - ixRename.ToString().Length));
                        newPropName = string.Format("{0}_{1}", tempNewPropName, ixRename++);
                    } while (targetNames.Contains(newPropName));
                }

                // A name equal to url in any case is suffixed even when it is free, giving url_1
                // or the next free counter.
                if (newPropName.ToLower() == "url")
                {
                    int ixRename = 1;
                    string tempNewPropName = newPropName.Substring(0, Math.Min(newPropName.Length, 253));
                    do
                    {
                        tempNewPropName = tempNewPropName.Substring(0,
                                                             Math.Min(tempNewPropName.Length,
                                                                      254 - ixRename.ToString().Length));
                        newPropName = string.Format("{0}_{1}", tempNewPropName, ixRename++);
                    } while (targetNames.Contains(newPropName));
                }

                string newPropDisplayName = "";
                //Run the same prog twice for first time the Title field is coming as Source Title 
                //but next time Title is skipped and Source Attachments is not create (while attachments,as source atm). 
                //Need to make sure that: Attachemnts & Title are mapped with Source Attachments & Source Title all the time.
                if (newPropName == "Title")
                {
                    newPropDisplayName = newPropName = "Source Title";
                }
                else if (string.Compare(newPropName, "Attachments", true) == 0)
                {
                    newPropDisplayName = newPropName = "Source Attachments";
                }
                else
                {
                    newPropDisplayName = missingProp.DisplayName;
                }

                // Recording the new name keeps later properties in the same call from reusing it.
                targetDisplayNames.Add(newPropDisplayName);
                targetNames.Add(newPropName);

                // List values are copied into a new list, so the new property is not handed the
                // source property's list object.
                List<string> missingPropListValues = null;
                if (missingProp.ListValues != null)
                    missingPropListValues = new List<string>(missingProp.ListValues);

                // The flag built from CanAddValues is false whenever the matched type is
                // UserMulti.
                var newProp = new SPS2003.MetaData.SPS2003InfoItemProperty(newPropName, newPropDisplayName,
                                                                           missingProp.Description, bestMatch, true, true,
                                                                           true, missingProp.IsList,
                                                                           missingPropListValues,
                                                                           missingProp.CanAddValues && !(bestMatch==PropertyType.UserMulti),
                                                                           missingProp.CanBeEmpty, false,
                                                                           missingProp.IsHidden,
                                                                           missingProp.DefaultValue);
                newProp.IsNewlyAddedMissingProperty = true;

                // List-type properties get an empty value list, except UserMulti and
                // WebPageOrLookup, which keep null.
                if (newProp.IsList && newProp.ListValues == null
                    && newProp.PropertyType != PropertyType.UserMulti && newProp.PropertyType != PropertyType.WebPageOrLookup)
                {
                    newProp.ListValues = new List<string>();
                }

                // Order is offset past the target's highest order. Example: a highest target order
                // of 20 and a source order of 3 give 23.
                newProp.Order = maxTargetOrder + missingProp.Order;
                // User selection mode is copied only for UserMulti or WebPageOrLookup sources that
                // are SPS2003InfoItemProperty.
                if (missingProp.PropertyType == PropertyType.UserMulti || missingProp.PropertyType == PropertyType.WebPageOrLookup)
                {
                    if (missingProp is SPS2003InfoItemProperty)
                    {
                        newProp.UserSelectionMode = ((SPS2003InfoItemProperty)missingProp).UserSelectionMode;
                    }
                }
                newProp.AllowMultipleValues = missingProp.AllowMultipleValues;
                
                if (missingProp.PropertyType == PropertyType.WebPageOrLookup)
                    newProp.IsUsersOnlyProperty = missingProp.IsUsersOnlyProperty;

                newProperties[ix] = newProp;

                // Copy any extra data from the information provided by Get
                // We don't copy IDs or primary columns, since an column with these special values
                // can only exist once, and it is already at its target location
                string[] ExtraDataInformationToSkip = new string[] { "ShowAddressBookButton", "Sealed", "FromBaseType" };

                // Extra data is copied key by key from ExtraDataCloned. In
                // PropertyExtraAttributesEntry, the first occurrence of each skipped attribute
                // written exactly as Name="TRUE" is cut out; other casings or a second occurrence
                // stay. A failure there is logged, and the value edited so far is still stored.
                foreach (KeyValuePair<string, string> xdata in missingProp.ExtraDataCloned)
                {
                    string extradataValue = xdata.Value;
                    if (xdata.Key == "PropertyExtraAttributesEntry")
                    {
                        try
                        {
                            foreach (var xdataskip in ExtraDataInformationToSkip)
                            {
                                string toRemove = xdataskip + "=\"TRUE\"";
                                if (extradataValue.Contains(toRemove))
                                {
                                    extradataValue = extradataValue.Remove(extradataValue.IndexOf(toRemove), toRemove.Length);
                                    Log.WriteLine(logObject, "Removing Extradata attribute '{0}' from property {1}", xdataskip, missingProp.Name);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(logObject,
                                          "An error occurred when clearing attributes in extradata of property {0}.\r\nExtradataVal: {1}",
                                          missingProp.Name, extradataValue, ex);
                        }
                    }
                    //After fixing the issue with lowercase(or capital ) at start of field name,
                    //Error occurs in property mapping.Here the 2 fields with same name but different cases,are created in target.
                    //However,the extradata attribute for OrigName also gets the wrong value(differs with case) after which only using Exactmatch finds the property 
                    //With this,the usual procedure of matching the property in extradata is changed. -- Run25
                    if (xdata.Key.Equals("PropertyOrigNameEntry") && missingProp.Name != newPropName)
                    {
                        // When the name was changed above, the original-name entry is set to the
                        // new name.
                        extradataValue = newPropName;
                    }

                    newProperties[ix].SetExtraData(xdata.Key, extradataValue);
                }
                ix++;
                // The pair is recorded after ix moves on, hence ix - 1.
                missingSourcePropsToTargetProps.Add(missingProp, newProperties[ix - 1]);
            }
        }
        private void UpdateListsPropertySets(InfoItemPropertySet targetSet)
        {
            if (_targetItem is SPS2003Folder)
                ((SPS2003Folder)_targetItem).GetParentList().ChildrenPropertySet = targetSet;
        }

        /// <summary>
        /// For each old property with a same-named property in the new set, hands both to the
        /// owning wizard's AlwaysShowMapping. Other manager types are ignored.
        /// </summary>
        private void UpdateWizardProperties(InfoItemPropertySet newPropSet, IEnumerable<InfoItemProperty> oldProps)
        {
            foreach (InfoItemProperty oldProp in oldProps)
            {
                InfoItemProperty newProp = newPropSet[oldProp.Name];

                if (newProp != null)
                {
                    if (_manager is DeployWizard)
                    {
                        ((DeployWizard)_manager).AlwaysShowMapping(oldProp, newProp);
                    }
                    else if (_manager is AssignPropertySetWizard)
                    {
                        ((AssignPropertySetWizard)_manager).AlwaysShowMapping(oldProp, newProp);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a panel first when none exists, which also runs the default-pair and _tzSourceUrl
        /// steps of RecreatePanel, then shows the current mapping.
        /// </summary>
        public void RefreshMapping()
        {
            if (_panel == null)
            {
                RecreatePanel();
            }
            _panel.RefreshMapping(_mapping);
        }

        /// <summary>
        /// Setting the mapping refreshes the panel at once. HandleMissingProperties uses this to
        /// move other steps to a replacement mapping.
        /// </summary>
        public PropertyMapping Mapping
        {
            get { return _mapping; }
            set
            {
                _mapping = value;
                if (_panel == null)
                {
                    RecreatePanel();

                }
                _panel.RefreshMapping(_mapping);
            }
        }
        #region Properties

        /// <summary>
        /// Deployment options given at construction; null when the shorter constructor was used.
        /// </summary>
        public CompositeDeploymentOptions Option
        {
            get { return _option;}
        }
        #endregion
    }
}
