/*
 * Drives a wizard page where the user pairs source security entities with target ones before a
 * deployment. The constructor builds three virtual list views and calls Fill. Fill loads the
 * source entities and then the target entities, adding placeholder default groups for new sites
 * and pruning stale pairs. It then applies the group mapping and shows each stored pair whose two
 * ends are still in use. The shared SecurityEntityMapping is edited in place through AddPair and
 * RemovePair, which keep listViewMap, listViewSource, _mappedPairs, _pairToLvi and the _changes
 * log in step. Import and export read and write the pairs as an XML file of Pair elements, and
 * Suggest asks the mapping to propose pairs and then shows them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Windows;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003.MessageBoxes;
using SortOrder = Talnelio.DE2.GUI.SortOrder;

namespace Talnelio.DE2.SPS2003.Wizards{
	public class DeployWizardPanelEntitiesMapping : WizardPanel
	{
        private Label label5;
        private Label label3;
		private Label label9;
		private TextBox textBoxSourceFilter;
        private TextBox textBoxTargetFilter;
        private TextBox textBoxMappedSourceTarget;
		private ColumnHeader columnHeader1;
		private Label label4;
		private ColumnHeader columnHeader2;
        private ListViewVirtualModeFiltered listViewTarget;
        private ColumnHeader columnHeaderAllMembersName;
        private ListViewVirtualModeFiltered listViewSource;
        private ColumnHeader columnHeaderGroupMembersName;
        private Label label1;
        private Label label2;
        private Button buttonRemove;
        private Button buttonAdd;
		private ListViewVirtualModeFiltered listViewMap;
		private Button buttonClear;
		private System.ComponentModel.Container components = null; 
        /// <summary>
        /// True while InfoStoreSecurity.DefaultUser has been put back into listViewSource by
        /// RemovePair. AddPair clears it and Fill resets it. AddMapping reads it to hold back a row
        /// when the mapping already points that source at a different target.
        /// </summary>
        private bool _defaultUserExistsInSourceLV;

        private Button buttonSuggest;
        private Button buttonImport;
        private SplitButton buttonExport;
        /// <summary>
        /// Built on first read, which happens when InitializeComponent hands it to buttonExport as
        /// its split menu. The first item writes the mapping file through buttonExport_Click; the
        /// second opens the unmapped-entities export.
        /// </summary>
        private ContextMenuStrip ContextMenuForExportButton
        {
            get
            {
                //Loads context menu lazily
                if (_contextMenuForExportButton == null)
                {
                    _contextMenuForExportButton = new ContextMenuStrip();
                    _contextMenuForExportButton.AutoSize = false;
                    _contextMenuForExportButton.Size = new System.Drawing.Size(145, 50);
                    _contextMenuForExportButton.Items.Add("Mapped Entities", null, new EventHandler(this.buttonExport_Click));
                    _contextMenuForExportButton.Items.Add("Unmapped Entities", null, new EventHandler(this.buttonExportUnmapped_Click));
                }
                return _contextMenuForExportButton;
            }
        }
        private ContextMenuStrip _contextMenuForExportButton;
        /// <summary>
        /// Records what happened to each pair while the page is open. Pairs shown from the existing
        /// mapping are None, pairs added here are Add, and removed pairs not added here are Remove.
        /// It is exposed through Changes and read by SaveMapping, which writes every entry not
        /// marked Remove.
        /// </summary>
        private readonly Dictionary<SecurityEntityPair, ModificationType> _changes = new Dictionary<SecurityEntityPair, ModificationType>();
        /// <summary>
        /// Holds the pairs that currently own a row in listViewMap. RemovePair searches for and
        /// deletes a row only when the pair is in this set.
        /// </summary>
        private readonly HashSet<SecurityEntityPair> _pairToLvi = new HashSet<SecurityEntityPair>();
        /// <summary>
        /// Maps the source display name in the first column of listViewMap to the pair behind that
        /// row, so a selected row (a string array) can be turned back into its pair. AddMapping
        /// never adds a second row for a source display name that is already here.
        /// </summary>
        private readonly Dictionary<string, SecurityEntityPair> _mappedPairs = new Dictionary<string, SecurityEntityPair>();
        /// <summary>
        /// Maps a source group to the target group generated for it when the group mapping asks for
        /// a new group. It is kept across calls, so one source group gets one generated group.
        /// ImportMapping also falls back on it when a file's target cannot be found.
        /// </summary>
        private readonly Dictionary<Talnelio.Common.Security.SecurityEntity, Talnelio.Common.Security.Group> _addedNewGroups = new Dictionary<Talnelio.Common.Security.SecurityEntity, Talnelio.Common.Security.Group>();
        /// <summary>
        /// Replaced by each AddGroupMappingsToMappings call with every generated group that a
        /// participating source group resolves to. buttonSuggest passes a copy of it to
        /// GenerateSuggestion.
        /// </summary>
        private Talnelio.Common.Security.GroupCollection _newGroupsActuallyParticipating = new Talnelio.Common.Security.GroupCollection(0);
        /// <summary>
        /// Together with the next field, indexes the target placeholder groups (Uid equal to
        /// NewDummyGroupID) by name and by display name. Fill fills both from _targetEntities.
        /// AddGroupMappingsToMappings uses them to find a target for a source group the group
        /// mapping leaves without one, and to accept a target group that is not in
        /// _targetEntitiesUsed.
        /// </summary>
        private readonly Dictionary<string, Talnelio.Common.Security.SecurityEntity> _targetDummyGroupsName = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>();
        private readonly Dictionary<string, Talnelio.Common.Security.SecurityEntity> _targetDummyGroupsDisplayName = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>();
        /// <summary>
        /// The mapping being edited. Its SourceSecurity and TargetSecurity supply the two security
        /// back ends, and pairs are added to and removed from it directly.
        /// </summary>
        private readonly SecurityEntityMapping _mapping;
        /// <summary>
        /// Group-level mapping: each pair names a source group and either a target group or the
        /// CreateNewGroup value. CreateNewGroup makes AddGroupMappingsToMappings generate a group.
        /// </summary>
        private readonly SecurityGroupsMapping _groupMapping;
        private readonly InfoStoreSecurity _sourceSecurity;
        private readonly InfoStoreSecurity _targetSecurity;
        private readonly InfoItemCollection _sourceItems;
        private readonly InfoItem _targetItem;
        private readonly DeployItemsOptions _deployOptions;
        /// <summary>
        /// Created in the constructor and disposed in Dispose. They supply the icons and the
        /// display names used as row text, as _mappedPairs keys and as import lookup keys.
        /// </summary>
        private InfoStoreSecurityVisualManager _sourceSecurityVisualManager;
        private InfoStoreSecurityVisualManager _targetSecurityVisualManager;

        private Talnelio.Common.Security.SecurityEntityCollection _targetEntities;
        private Talnelio.Common.Security.SecurityEntityCollection _sourceEntities;
        /// <summary>
        /// Holds every target entity, the AD entity behind each SPUser among them, and generated
        /// groups added later. MapAllMappings skips any pair whose target is not found here.
        /// </summary>
        private readonly HashSet<Talnelio.Common.Security.SecurityEntity> _targetEntitiesUsed = new HashSet<Talnelio.Common.Security.SecurityEntity>();
        /// <summary>
        /// Same as the target set but for source entities, filled once in Fill. Pairs and group
        /// pairs whose source is missing here are not shown.
        /// </summary>
        private readonly HashSet<Talnelio.Common.Security.SecurityEntity> _sourceEntitiesUsed = new HashSet<Talnelio.Common.Security.SecurityEntity>();
        /// <summary>
        /// Set around bulk edits so listViews_SelectedIndexChanged and the Shift key handling skip
        /// UpdateDisplay. AddPair sets it to false when it returns, whatever it was before.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Column of listViewMap sorted last, -1 before any header click. Clicking the same column
        /// again flips its order.
        /// </summary>
        private int _lastOrderedColumn = -1;
        private readonly Dictionary<int, SortOrder> _columnNumberToSortOrderMapping = new Dictionary<int, SortOrder>(); //Holds order of sorting for each column

        /// <summary>
        /// Order used for the last sort of listViewSource; each header click flips it.
        /// </summary>
        private SortOrder _lastSourceSortOrder;
        /// <summary>
        /// Starts Ascending, so the first header click on listViewTarget sorts Descending.
        /// </summary>
        private SortOrder _lastTargetSortOrder = SortOrder.Ascending;

        /// <summary>
        /// Created empty by the first import when it is null. SaveMapping writes each of its
        /// entries whose source display name is not already written from _changes. Keys and values
        /// are a display name paired with its IsGlobalEntity flag.
        /// </summary>
        private Dictionary<KeyValuePair<string, bool>, KeyValuePair<string, bool>> _unreadMappings;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private Panel panel5;
        private Panel panel6;
        private Panel panel7;
        private SplitContainer splitContainer1;
        /// <summary>
        /// InitializeComponent must run first so the list views exist. The visual managers must
        /// exist before Fill, because list rows and map rows are built from their display names and
        /// icons. The wait cursor covers the whole load.
        /// </summary>
        public DeployWizardPanelEntitiesMapping(
            SecurityEntityMapping mapping,
            SecurityGroupsMapping groupMapping,
            InfoItemCollection sourceItems,
            InfoItem targetItem,
            DeployItemsOptions deployOptions)
        {
            _mapping = mapping;
            _groupMapping = groupMapping;
            _sourceSecurity = mapping.SourceSecurity;
            _targetSecurity = mapping.TargetSecurity;
            _sourceItems = sourceItems;
            _targetItem = targetItem;
            _deployOptions = deployOptions;
            InitializeComponent();

            _sourceSecurityVisualManager = _sourceSecurity.CreateVisualManager();
            _targetSecurityVisualManager = _targetSecurity.CreateVisualManager();

            listViewSource.SmallImageList = _sourceSecurityVisualManager.GetSecurityEntityImageList();
            listViewTarget.SmallImageList = _targetSecurityVisualManager.GetSecurityEntityImageList();

            Cursor.Current = Cursors.WaitCursor;
            Fill();
            UpdateDisplay();
            Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Clears the three virtual list views and disposes both visual managers once. Nulling the
        /// fields makes a second Dispose call skip them.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                listViewMap.Clear();
                listViewSource.Clear();
                listViewTarget.Clear();
                if (_sourceSecurityVisualManager != null)
                {
                    _sourceSecurityVisualManager.Dispose();
                    _sourceSecurityVisualManager = null;
                }
                if (_targetSecurityVisualManager != null)
                {
                    _targetSecurityVisualManager.Dispose();
                    _targetSecurityVisualManager = null;
                }
                if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Returns the target mapping entities. For a store other than WxrXml, it also adds a
        /// placeholder copy of the default groups of every new site being deployed. It rebinds
        /// existing pairs that point at an older placeholder with the same name, then removes pairs
        /// whose target is no longer present. Besides the returned list, it changes _mapping,
        /// _groupMapping, the list views and _changes.
        /// </summary>
        private Talnelio.Common.Security.SecurityEntityCollection GetTargetEntities()
        {
            Talnelio.Common.Security.SecurityEntityCollection res = _targetSecurity.GetMappingEntities(_targetItem, false);
            Dictionary<string, Talnelio.Common.Security.Group> targetDummyGroupsName = new Dictionary<string,Talnelio.Common.Security.Group>();
            Dictionary<string, Talnelio.Common.Security.Group> targetDummyGroupsDisplayName = new Dictionary<string,Talnelio.Common.Security.Group>();
            Dictionary<string, Talnelio.Common.Security.SecurityEntity> targetDummyEntitiesId = new Dictionary<string,Talnelio.Common.Security.SecurityEntity>(res.Count);
            Dictionary<string, Talnelio.Common.Security.SecurityEntity> targetDummyEntitiesName = new Dictionary<string,Talnelio.Common.Security.SecurityEntity>(res.Count);
            HashSet<Talnelio.Common.Security.SecurityEntity> existingTargetEntities = new HashSet<Talnelio.Common.Security.SecurityEntity>();
            foreach (Talnelio.Common.Security.SecurityEntity entity in res)
            {
                // All placeholder groups share NewDummyGroupID as their Uid, so they are keyed as
                // Uid|Name; other entities are keyed by Uid alone. Example: a placeholder named
                // Owners gets the key NewDummyGroupID + "|Owners", which does not collide with a
                // placeholder named Members.
                if (entity.Uid == SecurityGroupsMapping.NewDummyGroupID)
                {
                    targetDummyEntitiesId[entity.Uid + "|" + entity.Name] = entity;
                }
                else
                {
                    targetDummyEntitiesId[entity.Uid] = entity;
                }
                targetDummyEntitiesName[entity.Name] = entity;
                existingTargetEntities.Add(entity);
                // Dictionary.Add throws if two SPGroups share a name or a display name, and that
                // ends the whole method.
                if (entity is SPGroup)
                {
                    targetDummyGroupsName.Add(entity.Name, (SPGroup)entity);
                    targetDummyGroupsDisplayName.Add(entity.DisplayName, (SPGroup)entity);
                }
            }

            // No default groups are added for a WxrXml target store; only the lookup tables and
            // the returned list are built.
            if (_targetItem.InfoStore.InfoStoreType != InfoStoreType.WxrXml)
            {
                List<CompositeDeploymentOptions> relevantNewItemOptions = new List<CompositeDeploymentOptions>();

                // Collects the deployment options of each composite source item that targets
                // SPS2003Wss or a derived type. It then walks that item's composite descendants
                // breadth first, adding those with such options. A descendant with null or other
                // options is neither added nor expanded, so its subtree is skipped.
                foreach (InfoItem item in _sourceItems)
                {
                    if (item is CompositeInfoItem)
                    {
                        CompositeDeploymentOptions deploymentOptions = _deployOptions[(CompositeInfoItem)item];
                        if (deploymentOptions != null &&
                            SPS2003Wss.IsOrParentOfType(deploymentOptions.TargetType))
                        {
                            relevantNewItemOptions.Add(deploymentOptions);
                            Queue<CompositeInfoItem> itemsToCheck= new Queue<CompositeInfoItem>();
                            foreach (CompositeInfoItem childrenInfoItem in deploymentOptions.Item.Children.OfType<CompositeInfoItem>())
                            {
                                itemsToCheck.Enqueue(childrenInfoItem);
                            }

                            while (itemsToCheck.Count > 0)
                            {
                                CompositeInfoItem compositeInfoItem = itemsToCheck.Dequeue();
                                CompositeDeploymentOptions childDeploymentOptions = _deployOptions[compositeInfoItem];
                                if (childDeploymentOptions != null &&
                                    SPS2003Wss.IsOrParentOfType(childDeploymentOptions.TargetType))
                                {
                                    relevantNewItemOptions.Add(childDeploymentOptions);
                                    foreach (CompositeInfoItem childrenInfoItem in childDeploymentOptions.Item.Children.OfType<CompositeInfoItem>())
                                    {
                                        itemsToCheck.Enqueue(childrenInfoItem);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (CompositeDeploymentOptions deploymentOptions in relevantNewItemOptions)
                {
                    // Default groups are created for a new site with unique permissions and for a
                    // new root site in any case. An inheriting subsite gets none, but it still
                    // goes through the prune pass below.
                    bool addedDefaultSecurityGroups = true;

                    if (!deploymentOptions.UseUniquePermissions &&
                        deploymentOptions.TargetType != typeof(SPS2003RootWss))
                    {
                        addedDefaultSecurityGroups = false;
                    }

                    List<SecurityEntityPair> entityPairsToRemove = new List<SecurityEntityPair>();
                    List<SecurityEntityPair> entityPairsToAdd = new List<SecurityEntityPair>();

                    if (addedDefaultSecurityGroups)
                    {
                        // The default groups are built from the new site's title, URL, owner,
                        // language, whether it is a subsite, and the template's site features.
                        foreach (SPGroup group in _targetSecurity.GetDefaultSecurityGroups(deploymentOptions.Title, deploymentOptions.NewUrl, new SPUser(deploymentOptions.Owner, null), deploymentOptions.Language.LanguageId, deploymentOptions.TargetType != typeof(SPS2003RootWss), deploymentOptions.Template.AssociatedSiteFeatures))
                        {
                            entityPairsToRemove.Clear();
                            entityPairsToAdd.Clear();
                            int counter = 1;
                            string name = group.Name;
                            string dispName = group.DisplayName;
                            // Appends the same counter to both the name and the display name until
                            // neither clashes. With Owners taken, the loop tries Owners 1, then
                            // Owners 2, and so on. It checks against every group seen so far,
                            // including defaults added in earlier iterations.
                            while (targetDummyGroupsName.ContainsKey(name) || targetDummyGroupsDisplayName.ContainsKey(dispName))
                            {
                                name = group.Name + " " + counter.ToString();
                                dispName = group.DisplayName + " " + counter.ToString();
                                counter++;
                            }
                            // Marking the group as a placeholder makes it use the Uid|Name key and
                            // makes GetIdOfEntity show no id for it.
                            group.Uid = SecurityGroupsMapping.NewDummyGroupID;
                            group.Name = name;
                            group.DisplayName = dispName;
                            targetDummyGroupsName.Add(name, group);
                            targetDummyGroupsDisplayName.Add(dispName, group);

                            List<SecurityGroupsPair> groupsPairsToRemove = new List<SecurityGroupsPair>();
                            List<SecurityGroupsPair> groupsPairsToAdd = new List<SecurityGroupsPair>();

                            // A placeholder target with the same name from an earlier call is
                            // replaced by this new object in the group mapping. The pairs are
                            // collected first and swapped after the loop, so _groupMapping is not
                            // changed while it is being enumerated.
                            foreach (SecurityGroupsPair pair in _groupMapping)
                            {
                                if (pair.TargetGroup.Uid == SecurityGroupsMapping.NewDummyGroupID && pair.TargetGroup != group && pair.TargetGroup.Name == name)
                                {
                                    groupsPairsToRemove.Add(pair);
                                    groupsPairsToAdd.Add(new SecurityGroupsPair(pair.SourceGroup, group));
                                }
                            }
                            _groupMapping.RemoveRange(groupsPairsToRemove);
                            _groupMapping.AddRange(groupsPairsToAdd);

                            // Does the same rebinding for entity pairs, but through RemovePair and
                            // AddPair so the list views, _mappedPairs and _changes follow the new
                            // target object.
                            foreach (SecurityEntityPair pair in _mapping)
                            {
                                if (pair.TargetEntity is Talnelio.Common.Security.Group &&
                                    pair.TargetEntity.Uid == SecurityGroupsMapping.NewDummyGroupID && pair.TargetEntity.Name == name)
                                {
                                    entityPairsToRemove.Add(pair);
                                    entityPairsToAdd.Add(new SecurityEntityPair(pair.SourceEntity, group));
                                }
                            }
                            foreach (SecurityEntityPair entityPairToRemove in entityPairsToRemove)
                            {
                                RemovePair(entityPairToRemove);
                            }
                            foreach (SecurityEntityPair entityPairToAdd in entityPairsToAdd)
                            {
                                AddPair(entityPairToAdd);
                            }

                            // Each default group joins the returned entities even when its key was
                            // already registered earlier.
                            res.Add(group);

                            string idOrName;
                            if (group.Uid == SecurityGroupsMapping.NewDummyGroupID)
                            {
                                idOrName = group.Uid + "|" + group.Name;
                            }
                            else
                            {
                                idOrName = group.Uid;
                            }

                            // Registers the group for the prune pass; an earlier entity with the
                            // same key is kept.
                            if (!targetDummyEntitiesId.ContainsKey(idOrName))
                            {
                                targetDummyEntitiesId[idOrName] = group;
                                targetDummyEntitiesName[group.Name] = group;
                                existingTargetEntities.Add(group);
                            }
                        }
                    }

                    entityPairsToRemove.Clear();
                    entityPairsToAdd.Clear();

                    // Prune pass: a pair whose source is relevant to _sourceEntities, but whose
                    // target is not among the current target entities, is removed. Fill sets
                    // _sourceEntities before calling this method. If another entity now holds the
                    // old target's key, it becomes the new target. Example: a pair pointing at an
                    // old Owners placeholder is moved to the new Owners object registered under
                    // the same key.
                    foreach(SecurityEntityPair entityPair in _mapping)
                    {
                        Talnelio.Common.Security.SecurityEntity oldSourceEntity = entityPair.SourceEntity;
                        if (EntityIsRelevant(_sourceEntities, entityPair.SourceEntity))
                        {
                            Talnelio.Common.Security.SecurityEntity newTargetEntity = GetNewTargetEntity(targetDummyEntitiesId, entityPair.TargetEntity);
                            if(!EntityIsRelevant(existingTargetEntities, targetDummyEntitiesId, targetDummyEntitiesName, entityPair.TargetEntity))
                            {
                                entityPairsToRemove.Add(entityPair);
                                if (newTargetEntity != null && newTargetEntity != entityPair.TargetEntity)
                                { 
                                    entityPairsToAdd.Add(new SecurityEntityPair(oldSourceEntity, newTargetEntity));
                                }
                            }
                        }
                    }

                    foreach(SecurityEntityPair entityPair in entityPairsToRemove)
                    {
                        RemovePair(entityPair);
                    }
                    foreach(SecurityEntityPair entityPair in entityPairsToAdd)
                    {
                        AddPair(entityPair);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Looks an entity up by the same Uid or Uid|Name key used when the table was built, and
        /// returns null when the key is absent.
        /// </summary>
        private static Talnelio.Common.Security.SecurityEntity GetNewTargetEntity(IDictionary<string, Talnelio.Common.Security.SecurityEntity> entities, Talnelio.Common.Security.SecurityEntity entity)
        {
                Talnelio.Common.Security.SecurityEntity res;
                string idOrName;
                if (entity.Uid == SecurityGroupsMapping.NewDummyGroupID)
                {
                    idOrName = entity.Uid + "|" + entity.Name;
                }
                else
                {
                    idOrName = entity.Uid;
                }
                entities.TryGetValue(idOrName, out res);
                return res;
        }

        /// <summary>
        /// A target counts as still present when it is the shared default user, is in the current
        /// set, or is an AD user or group that matches a non-placeholder target by key or by name.
        /// </summary>
        private static bool EntityIsRelevant(ICollection<Talnelio.Common.Security.SecurityEntity> existingEntities, Dictionary<string, Talnelio.Common.Security.SecurityEntity> existingEntitiesIdToEntity, Dictionary<string, Talnelio.Common.Security.SecurityEntity> existingEntitiesNameToEntity, Talnelio.Common.Security.SecurityEntity entity)
        {
            if (entity == InfoStoreSecurity.DefaultUser)
            {
                return true;
            }
            return existingEntities.Contains(entity) || (entity is Talnelio.Common.Security.ADUser || entity is Talnelio.Common.Security.ADGroup) && AdEntityExistsInSPUser(existingEntitiesIdToEntity, existingEntitiesNameToEntity, entity);
        }
        /// <summary>
        /// Tries the key first and the name only when the key is absent; whichever entity is found
        /// must not be a placeholder. Example: if the key finds a placeholder group, the result is
        /// false even when a non-placeholder entity has the same name.
        /// </summary>
        private static bool AdEntityExistsInSPUser(IDictionary<string, Talnelio.Common.Security.SecurityEntity> existingEntitiesIdToEntity, IDictionary<string, Talnelio.Common.Security.SecurityEntity> existingEntitiesNameToEntity, Talnelio.Common.Security.SecurityEntity entity)
        {
            Talnelio.Common.Security.SecurityEntity adEntity;
            string idOrName;
            if (entity.Uid == SecurityGroupsMapping.NewDummyGroupID)
            {
                idOrName = entity.Uid + "|" + entity.Name;
            }
            else 
            {
                idOrName = entity.Uid;
            }
            return (existingEntitiesIdToEntity.TryGetValue(idOrName, out adEntity) ||
                    existingEntitiesNameToEntity.TryGetValue(entity.Name, out adEntity)) &&
                   adEntity.Uid != SecurityGroupsMapping.NewDummyGroupID;
        }
        /// <summary>
        /// Applies the same test as the overload above, but with a linear scan instead of lookup
        /// tables; it is used for source entities.
        /// </summary>
        private static bool EntityIsRelevant(ICollection<Talnelio.Common.Security.SecurityEntity> entities, Talnelio.Common.Security.SecurityEntity entity)
        {
            if (entity == InfoStoreSecurity.DefaultUser)
            {
                return true;
            }
            return entities.Contains(entity) || (entity is Talnelio.Common.Security.ADUser || entity is Talnelio.Common.Security.ADGroup) && AdEntityExistsInSPUser(entities, entity);
        }

        /// <summary>
        /// True when any non-placeholder entity shares the entity's Uid or its Name; placeholder
        /// entries never match.
        /// </summary>
        private static bool AdEntityExistsInSPUser(IEnumerable<Talnelio.Common.Security.SecurityEntity> entities, Talnelio.Common.Security.SecurityEntity entity)
        {
            foreach(Talnelio.Common.Security.SecurityEntity e in entities)
            {
                if (e.Uid == entity.Uid && e.Uid != SecurityGroupsMapping.NewDummyGroupID ||
                    e.Uid != SecurityGroupsMapping.NewDummyGroupID && e.Name == entity.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills in the content of the control.
        /// </summary>
        protected void Fill()
        {
            // _isUpdating stops selection events from calling UpdateDisplay while the lists are
            // loaded.
            _isUpdating = true;
            _defaultUserExistsInSourceLV = false;
            // Source entities come from the items whose ACLs take part according to the deployment
            // options. They must be loaded before GetTargetEntities, because its prune pass reads
            // _sourceEntities.
            Talnelio.DE2.BusinessLogic.InfoItemCollection sharedItemsList = _deployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);

            _sourceEntities = _sourceSecurity.GetMappingEntities(sharedItemsList, true);

            _targetEntities = GetTargetEntities();
            
            // Each SPUser also registers its AD entity, so MapAllMappings still treats a stored
            // pair whose end is that AD entity as in use.
            foreach(Talnelio.Common.Security.SecurityEntity entity in _targetEntities)
            {
                if (entity is SPUser)
                {
                    _targetEntitiesUsed.Add((Talnelio.Common.Security.SecurityEntity)((SPUser)entity).AdEntity);
                }
                _targetEntitiesUsed.Add(entity);
                // Only placeholder groups are indexed here, keyed by name and display name, for
                // AddGroupMappingsToMappings.
                if (entity is Talnelio.Common.Security.Group && entity.Uid == SecurityGroupsMapping.NewDummyGroupID)
                {
                    _targetDummyGroupsName[entity.Name] = entity;
                    _targetDummyGroupsDisplayName[entity.DisplayName] = entity;
                }
            }
            foreach(Talnelio.Common.Security.SecurityEntity entity in _sourceEntities)
            {
                if (entity is SPUser)
                { 
                    _sourceEntitiesUsed.Add((Talnelio.Common.Security.SecurityEntity)((SPUser)entity).AdEntity);
                }
                _sourceEntitiesUsed.Add(entity);
            }

            // Group mappings are turned into entity pairs before MapAllMappings, so pairs created
            // for groups are shown with the rest.
            AddGroupMappingsToMappings();

            Talnelio.Common.Security.SecurityEntityCollection sourceEntitiesIncludingDefaultUser = new Talnelio.Common.Security.SecurityEntityCollection(_sourceEntities.Count + 1);
            // The default user is offered in the source list only when no shown pair maps it and
            // RemovePair has not already put it back.
            bool addedPairForDefaultUser = MapAllMappings();
            if (!addedPairForDefaultUser && !_defaultUserExistsInSourceLV)
            {
                sourceEntitiesIncludingDefaultUser.Add(InfoStoreSecurity.DefaultUser);
            }
            sourceEntitiesIncludingDefaultUser.AddRange(_sourceEntities);

            // listViewSource leaves out every mapped entity. Filling it after the pairs are
            // applied keeps mapped sources off the list.
            AddSecurityEntities(_targetEntities, listViewTarget);
            AddSecurityEntities(sourceEntitiesIncludingDefaultUser, listViewSource);

            _isUpdating = false;
        }

        /// <summary>
        /// Re-applies the group mapping and re-adds rows for stored pairs without reloading the
        /// entities. Rows whose source display name is already in _mappedPairs are not duplicated,
        /// and every pair shown again is reset to None in _changes.
        /// </summary>
        public void Loading()
        {
            AddGroupMappingsToMappings();
            MapAllMappings();
        }
        /// <summary>
        /// Turns each group pair into an entity pair for every participating source item. A pair
        /// asking for a new group gets a generated target group named after the site it will live
        /// in; other pairs resolve to their mapped or placeholder target. Existing entity pairs are
        /// then added or retargeted to match. Rows whose group pair has changed are dropped, and
        /// generated groups that are no longer needed are taken off the target list.
        /// </summary>
        private void AddGroupMappingsToMappings()
        {
            _newGroupsActuallyParticipating = new Talnelio.Common.Security.GroupCollection(_groupMapping.Count);
            Talnelio.Common.Security.GroupCollection relevantSourceGroups = new Talnelio.Common.Security.GroupCollection(_groupMapping.Count);

            HashSet<Talnelio.Common.Security.SecurityEntity> newGroupsToRemove = new HashSet<Talnelio.Common.Security.SecurityEntity>();

            // Names already used by target groups. Generated names are added as they are made, so
            // two groups generated in one run never share a name.
            HashSet<string> existingGroupNamesInTargetSecurity = new HashSet<string>();
            HashSet<string> existingGroupDisplayNamesInTargetSecurity = new HashSet<string>();

            foreach (Talnelio.Common.Security.Group targetGroup in _targetEntities.GetOfType<Talnelio.Common.Security.Group>())
            {
                existingGroupNamesInTargetSecurity.Add(targetGroup.Name);
                existingGroupDisplayNamesInTargetSecurity.Add(targetGroup.DisplayName);
            }

            // Uses every participating item, not only those with ACLs, so a group's site can be
            // found among them.
            Talnelio.DE2.BusinessLogic.InfoItemCollection sharedItemsList =  _deployOptions.GetItemsParticipatingAccordingToOptions(_sourceItems, false);

            // Each group pair is visited once per participating item. _addedNewGroups stops later
            // visits from generating a second group for the same source group.
            foreach (Talnelio.DE2.BusinessLogic.InfoItem sourceItem in sharedItemsList)
            {
                foreach (SecurityGroupsPair pair in _groupMapping)
                {
                    Talnelio.Common.Security.Group sourceGroup = pair.SourceGroup;
                    
                    // The source group could have changed, such as when the number of source users has changed
                    if (!_sourceEntitiesUsed.Contains(sourceGroup))
                    {
                        continue;
                    }
                    
  
                    // Source groups counted here are the ones whose rows the post-pass below
                    // keeps.
                    relevantSourceGroups.Add(sourceGroup);

                    Talnelio.Common.Security.Group targetGroup;
                    if (pair.TargetGroup == SecurityGroupsMapping.CreateNewGroup)
                    {
                        // A group is generated only the first time a source group is seen; later
                        // visits reuse the stored one.
                        if (!_addedNewGroups.ContainsKey(sourceGroup))
                        {
                            string siteName = string.Empty;
                            Talnelio.DE2.BusinessLogic.InfoItem siteAssociatedToSourceGroup = null;
                            bool siteAssociatedToSourceGroupIsPartOfTheRelevantNewItems = false;
                            CompositeDeploymentOptions siteAssociatedToSourceGroupDeploymentOptions = null;
                            // Only an SPS2003 source store is asked which source site a group
                            // belongs to. Otherwise the site is unknown and a later branch picks
                            // the name.
                            if (_sourceSecurity.InfoStore is SPS2003InfoStore)
                            {
                                siteAssociatedToSourceGroup = ((Talnelio.DE2.SPS2003.Security.SPSInfoStoreSecurity)(_sourceSecurity)).GetSiteAssociatedTo(sourceGroup, sourceItem);
                                siteAssociatedToSourceGroupIsPartOfTheRelevantNewItems = sharedItemsList.Contains(siteAssociatedToSourceGroup);
                                if (siteAssociatedToSourceGroup is CompositeInfoItem)
                                {
                                    siteAssociatedToSourceGroupDeploymentOptions = _deployOptions[siteAssociatedToSourceGroup as Talnelio.DE2.BusinessLogic.CompositeInfoItem];    
                                }
                            }

                            // Order for the site name: first, the group's own site when it is
                            // deployed here, using its title if it becomes a site, else the
                            // nearest deployed ancestor that becomes a site, else the target if it
                            // is a site. Otherwise, the source item's name when the target is a
                            // virtual server. Otherwise, the source item's title if it becomes a
                            // site. Otherwise, the nearest site at or above the target.
                            if (siteAssociatedToSourceGroupIsPartOfTheRelevantNewItems)
                            {
                                if (SPS2003Site.IsOrParentOfType(siteAssociatedToSourceGroupDeploymentOptions.TargetType))
                                {
                                    siteName = siteAssociatedToSourceGroupDeploymentOptions.Title;
                                }
                                else
                                {
                                    bool foundParentSite = false;
                                    // Walks up from the site's parent and stops at the first
                                    // ancestor whose options make it a site; ancestors without
                                    // options are passed over.
                                    for (CompositeInfoItem compositeInfoItem = (CompositeInfoItem)siteAssociatedToSourceGroup.Parent; !foundParentSite && compositeInfoItem != null; compositeInfoItem = (CompositeInfoItem)compositeInfoItem.Parent)
                                    {
                                        CompositeDeploymentOptions parentDeploymentOptions = _deployOptions[compositeInfoItem];
                                        if (parentDeploymentOptions != null &&
                                            SPS2003Site.IsOrParentOfType(parentDeploymentOptions.TargetType))
                                        {
                                            foundParentSite = true;
                                            siteName = parentDeploymentOptions.Title;
                                        }
                                    }
                                    if (!foundParentSite)
                                    {
                                        if (_targetItem is SPS2003Site)
                                        {
                                            foundParentSite = true;
                                            siteName = _targetItem.DisplayName;
                                        }
                                    }
                                }
                                
                            }
                            else if (_targetItem is SPS2003VirtualServer)
                            {
                                siteName = sourceItem.DisplayName;
                            }
                            else if(sourceItem is CompositeInfoItem && _deployOptions[sourceItem as CompositeInfoItem] != null && SPS2003Site.IsOrParentOfType(_deployOptions[sourceItem as CompositeInfoItem].TargetType))
                            { 
                                siteName = _deployOptions[sourceItem as CompositeInfoItem].Title;
                            }
                            else 
                            {
                                Talnelio.DE2.BusinessLogic.InfoItem parentItem = _targetItem;
                                
                                // Walks up from the target. With no SPS2003Site ancestor the
                                // site name stays empty.
                                while(parentItem != null && !(parentItem is SPS2003Site))
                                {
                                    parentItem = parentItem.Parent;
                                }
                                
                                siteName = parentItem != null ? parentItem.DisplayName : string.Empty;
                            }

                            // The site name goes through GetValidGroupName, like the group name,
                            // before it is used as a prefix.
                            siteName = _targetSecurity.GetValidGroupName(siteName);

                            Talnelio.Common.Security.Group group;

                            // For a WxrXml target the generated group is a clone of the source
                            // group and keeps its name. Otherwise it is a new SPGroup with the
                            // placeholder id and a unique name.
                            if (_targetSecurity.InfoStore.InfoStoreType == Talnelio.DE2.BusinessLogic.InfoStoreType.WxrXml)
                            {
                                group = (Talnelio.Common.Security.Group)sourceGroup.Clone();
                            }
                            else
                            {
                                string groupName = _targetSecurity.GetValidGroupName(sourceGroup.Name);
                                int newGroupNameCounter = 1;
                                // With OptionAddSiteNameToGroups set and a non-empty site name,
                                // the site name is prefixed. Site HR and group Owners give HR
                                // Owners; if that is taken, HR Owners 1, then HR Owners 2.
                                if (!string.IsNullOrEmpty(siteName) && Talnelio.Common.Options.OptionAddSiteNameToGroups)
                                    groupName = siteName + " " + groupName;
                                string name = groupName;
                                while (existingGroupNamesInTargetSecurity.Contains(name))
                                {
                                    name = groupName + " " + newGroupNameCounter++;
                                }

                                group = new SPGroup(name, sourceGroup.Description, SecurityGroupsMapping.NewDummyGroupID);
                            }

                            // The display name gets the same prefix and its own counter, checked
                            // only against existing display names.
                            string displayName = sourceGroup.DisplayName;

                            int newGroupDispNameCounter = 1;
                            if (!string.IsNullOrEmpty(siteName) && Talnelio.Common.Options.OptionAddSiteNameToGroups)
                                displayName = siteName + " " + displayName;
                            string dispName = displayName;
                            while (existingGroupDisplayNamesInTargetSecurity.Contains(dispName))
                            {
                                dispName = displayName + " " + newGroupDispNameCounter++;
                            }

                            group.DisplayName = dispName;

                            _addedNewGroups[sourceGroup] = group;

                            existingGroupNamesInTargetSecurity.Add(group.Name);
                            existingGroupDisplayNamesInTargetSecurity.Add(group.DisplayName);
                            // The generated group is shown in the target list at once and counted
                            // as used, so MapAllMappings accepts pairs that point at it.
                            AddSecurityEntity(group, listViewTarget, false);
                            
                            // Marks the source group for the cleanup pass at the end of this
                            // method.
                            newGroupsToRemove.Add(sourceGroup);
                            _targetEntitiesUsed.Add(group);
                        }

                        // Both a newly made group and one generated earlier reach this line, so
                        // each generated group that takes part is recorded.
                        targetGroup = _addedNewGroups[sourceGroup];
                        _newGroupsActuallyParticipating.Add(targetGroup); 

                    }
                    else
                    {
                        // When the group mapping gives no target, a target placeholder group with
                        // the source group's name is tried; with none found, the pair is skipped.
                        targetGroup =  _groupMapping.GetTarget(sourceGroup);
                        
                        if(targetGroup ==  null)
                        {
                            Talnelio.Common.Security.SecurityEntity dummyGroup;
                            _targetDummyGroupsName.TryGetValue(sourceGroup.Name, out dummyGroup);
                            if (dummyGroup == null)
                            {
                                // The target group could have changed, such as when the number of target users has changed
                                continue;
                            }
                            else
                            {
                                targetGroup = (Talnelio.Common.Security.Group)dummyGroup;
                            }
                        }

                        // Target group could have changed
                        if (!_targetEntitiesUsed.Contains(targetGroup) &&
                            (!_targetDummyGroupsName.ContainsKey(targetGroup.Name) || 
                             !_targetDummyGroupsDisplayName.ContainsKey(targetGroup.DisplayName)))
                        {
                            continue;
                        }
                    }


                    // An unmapped source group gets a new pair. A source group mapped to a
                    // different target object has that pair replaced, whether the old target is a
                    // same-named placeholder or any other entity.
                    if (!_mapping.IsMapped(sourceGroup))
                    {
                        AddPair(sourceGroup, targetGroup);
                    }
                    else
                    {
                        Talnelio.Common.Security.SecurityEntity pairTargetGroup = _mapping.GetTarget(sourceGroup);
                        if (pairTargetGroup != targetGroup &&
                            pairTargetGroup.Name == targetGroup.Name &&
                            pairTargetGroup.Uid == SecurityGroupsMapping.NewDummyGroupID)
                        {
                            SecurityEntityPair oldPair = _mapping.GetPair(sourceGroup, pairTargetGroup);
                            RemovePair(oldPair);
                            AddPair(new SecurityEntityPair(sourceGroup, targetGroup));
                        }
                        else if (pairTargetGroup != targetGroup)
                        {
                            SecurityEntityPair oldPair = _mapping.GetPair(sourceGroup, pairTargetGroup);
                            RemovePair(oldPair);
                            AddPair(new SecurityEntityPair(sourceGroup, targetGroup));
                        }
                    }
                }
            }

            // Check if there are mapping that has changed.
            foreach (string[] item in listViewMap.AllItems)
            {
                // Rows are matched to pairs through their source display name, and only rows
                // mapping a group to a group are checked.
                SecurityEntityPair pair;
                _mappedPairs.TryGetValue(item[0], out pair);
                if (pair != null && pair.SourceEntity is Talnelio.Common.Security.Group && pair.TargetEntity is Talnelio.Common.Security.Group)
                {
                    // A row whose source group did not take part this time is removed only when a
                    // group was generated for that source.
                    if (!relevantSourceGroups.Contains((Talnelio.Common.Security.Group)pair.SourceEntity))
                    {
                        if (_addedNewGroups.ContainsKey(pair.SourceEntity))
                        {
                            RemoveItem(item);
                        }
                    }
                    else if (pair.TargetEntity != _groupMapping.GetTarget((Talnelio.Common.Security.Group)pair.SourceEntity))
                    {
                        // When the row's target differs from the group mapping's current target
                        // and is itself a key of _addedNewGroups, the row is rebuilt with the
                        // group mapping's target.
                        if (_addedNewGroups.ContainsKey(pair.TargetEntity))
                        {
                            RemoveItem(item);
                            AddPair(pair.SourceEntity, _groupMapping.GetTarget((Talnelio.Common.Security.Group)pair.SourceEntity));
                        }
                    }
                }
            }

            // Need to remove added new groups that do not have a corresponding source, they are not used
            foreach (Talnelio.Common.Security.Group sourceGroup in newGroupsToRemove)
            {
                // Applies to groups generated in this run. When the group mapping has a target,
                // and either the source group took no part or that target's name differs from the
                // literal compared here, the entry is removed from listViewTarget by the source
                // group object and forgotten.
                Talnelio.Common.Security.Group group = _groupMapping.GetTarget(sourceGroup);
                if (group != null && (!relevantSourceGroups.Contains(sourceGroup) || group.Name != "!<Create New Group>!"))
                {
                    listViewTarget.RemoveItem(sourceGroup);
                    _addedNewGroups.Remove(sourceGroup);
                }
            }

        }

        /// <summary>
        /// Shows a row for each stored pair whose source and target are both in use. Returns
        /// whether a default-user pair was shown. Any exception ends the loop and returns false, so
        /// Fill then offers the default user in the source list.
        /// </summary>
        private bool MapAllMappings()
        {
            try
            {
                bool addedPairForDefaultUser = false;

                // Painting stays frozen while the rows are added; the finally block unfreezes it
                // even after an exception.
                Talnelio.Common.Windows.Utils.FreezePainting(listViewMap, true);

                foreach (SecurityEntityPair pair in _mapping)
                {
                    // An SPUser source counts as in use when it or its AD entity is in the used
                    // set. A default-user source is always accepted.
                    if (pair.SourceEntity is SPUser)
                    {
                        if (!_sourceEntitiesUsed.Contains((Talnelio.Common.Security.SecurityEntity)((SPUser)pair.SourceEntity).AdEntity) && !_sourceEntitiesUsed.Contains(pair.SourceEntity))
                        {
                            continue;
                        }
                    }
                    else if (pair.SourceEntity != InfoStoreSecurity.DefaultUser)
                    {
                        if (!_sourceEntitiesUsed.Contains(pair.SourceEntity))
                        {
                            continue;
                        }
                    }

                    // The target goes through the same test, except that the default user gets no
                    // exception here.
                    if (pair.TargetEntity is SPUser)
                    {
                        if (!_targetEntitiesUsed.Contains((Talnelio.Common.Security.SecurityEntity)((SPUser)pair.TargetEntity).AdEntity) && !_targetEntitiesUsed.Contains(pair.TargetEntity))
                        {
                            continue;
                        }
                    }
                    else if (!_targetEntitiesUsed.Contains(pair.TargetEntity))
                    {
                        continue;
                    }

                    // Passing false adds only the row, since the pair already comes from _mapping;
                    // its change state is set to None.
                    AddMapping(pair, false);
                    _changes[pair] = ModificationType.None;

                    // Tells Fill not to list the default user separately, because it already has a
                    // row.
                    if (pair.SourceEntity == InfoStoreSecurity.DefaultUser)
                    {
                        addedPairForDefaultUser = true;
                    }
                }

                return addedPairForDefaultUser;
            }
            catch(Exception)
            {
                //Defensive code
                return false;
            }
            finally
            {
                Talnelio.Common.Windows.Utils.FreezePainting(listViewMap, false);
            }
        }

        /// <summary>
        /// Adds a row for the pair unless its source display name already has one. With
        /// addToMapping set, it also stores the pair in _mapping. The row is held back only when
        /// the default user has been put back into the source list and the mapping already gives
        /// this source a different target; in every other case the pair gets a row and is indexed
        /// in _pairToLvi and _mappedPairs.
        /// </summary>
        private void AddMapping(SecurityEntityPair pair, bool addToMapping)
        {
            string sourceDisplay = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.SourceEntity);
            string targetDisplay = _targetSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.TargetEntity);
            if (!_mappedPairs.ContainsKey(sourceDisplay))
            {
                Talnelio.Common.Security.SecurityEntity entity = _mapping.GetTarget(pair.SourceEntity);
                // Don't add the pair if it will be replaced later on
                if ( entity == null || !_defaultUserExistsInSourceLV || entity == pair.TargetEntity)
                {
                    _pairToLvi.Add(pair);
                    listViewMap.AddItem(new string[] { sourceDisplay, targetDisplay });
                    _mappedPairs[sourceDisplay] = pair;
                }
            }
            // _mapping.Contains keeps the same pair from being stored twice.
            if (addToMapping && !_mapping.Contains(pair))
            {
                _mapping.Add(pair);
            }
        }

        /// <summary>
        /// For listViewSource, mapped entities are left out. Items are ordered by ToString and
        /// added in one batch with painting frozen.
        /// </summary>
        protected void AddSecurityEntities(Talnelio.Common.Security.SecurityEntityCollection entities, ListViewVirtualModeFiltered lv)
        {
            IEnumerable<Talnelio.Common.Security.SecurityEntity> ents = entities;

            if (lv == listViewSource)
            {
                ents = ents.Where(e => !_mapping.IsMapped(e));
            }
            List<Talnelio.Common.Security.SecurityEntity> entsList = ents.OrderBy(e => e.ToString()).ToList();

            Talnelio.Common.Windows.Utils.FreezePainting(lv, true);
            lv.AddItems(entsList);
            Talnelio.Common.Windows.Utils.FreezePainting(lv, false);
        }

        /// <summary>
        /// Callback the virtual source list uses to build a row for an entity; any value that is
        /// not a SecurityEntity throws.
        /// </summary>
        ListViewItem CreateListViewItemForSrcLV(object o)
        {
            if (!(o is Talnelio.Common.Security.SecurityEntity))
            {
                throw new DEUnexpectedException("Value");
            }
            Talnelio.Common.Security.SecurityEntity entity = o as Talnelio.Common.Security.SecurityEntity;
            string displayName = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(entity);
            int index = _sourceSecurityVisualManager.GetImageListIconIndex(entity);
            return CreateSecurityEntityLVI(displayName, entity, index);
        }
        /// <summary>
        /// Same as the source callback, but icons and names come from the target visual manager.
        /// </summary>
        ListViewItem CreateListViewItemForTgtLV(object o)
        {
            if (!(o is Talnelio.Common.Security.SecurityEntity))
            {
                throw new DEUnexpectedException("Value");
            }
            Talnelio.Common.Security.SecurityEntity entity = o as Talnelio.Common.Security.SecurityEntity;
            string displayName = _targetSecurityVisualManager.GetEntityMappingEntityDisplayName(entity);
            int index = _targetSecurityVisualManager.GetImageListIconIndex(entity);
            return CreateSecurityEntityLVI(displayName, entity, index);
        }

        /// <summary>
        /// A row has the display name and, for groups, the description. An id is appended in
        /// brackets when there is one: display name Owners with id 7 shows as Owners [7].
        /// </summary>
        private ListViewItem CreateSecurityEntityLVI(string entityDisplay, Talnelio.Common.Security.SecurityEntity entity, int iconIndex)
        {
            var item = new ListViewItem(new string[] { entityDisplay, entity is Talnelio.Common.Security.Group ? ((Talnelio.Common.Security.Group)entity).Description : string.Empty }, iconIndex);
                
            string id = GetIdOfEntity(entity);
            if (!string.IsNullOrEmpty(id))
            {
                item.Text += string.Format(" [{0}]", id);
            }

            return item;
        }
        /// <summary>
        /// ISPSecurityEntity entities use SpsId and others use Uid. The placeholder id and empty
        /// values give an empty string, so placeholder groups show no id.
        /// </summary>
        private string GetIdOfEntity(Talnelio.Common.Security.SecurityEntity entity)
        { 
            if (entity is ISPSecurityEntity)
            {
                if (((ISPSecurityEntity)entity).SpsId != SecurityGroupsMapping.NewDummyGroupID &&
                    !string.IsNullOrEmpty(((ISPSecurityEntity)entity).SpsId))
                {
                    return ((ISPSecurityEntity)entity).SpsId;
                }
            }
            else if (entity.Uid != SecurityGroupsMapping.NewDummyGroupID &&
                     !string.IsNullOrEmpty(entity.Uid))
            {
                return entity.Uid;
            }
            return string.Empty;
        }
        /// <summary>
        /// Null entities are ignored. With select set, the entity is also selected and scrolled
        /// into view.
        /// </summary>
        protected void AddSecurityEntity(Talnelio.Common.Security.SecurityEntity entity, ListViewVirtualModeFiltered lv, bool select)
        {
            if (entity == null)
            {
                return;
            }
            lv.AddItem(entity);
            if (select)
            {
                SelectUser(entity, lv);
            }
        }

        /// <summary>
        /// The index comes from the filtered items, so an entity hidden by the current filter is
        /// not found and nothing is selected.
        /// </summary>
        protected void SelectUser(Talnelio.Common.Security.SecurityEntity entity, ListViewVirtualModeFiltered lv)
        {
            lv.Focus();
            int index = Array.IndexOf(new ArrayList(lv.AllFilteredItems).ToArray(), entity);
            if (index == -1)
            {
                return;
            }
            lv.SelectedIndices.Add(index);
            lv.EnsureVisible(index);
        }

        /// <summary>
        /// Remove needs a selected row in listViewMap; Map needs a selection in both entity lists.
        /// </summary>
        protected void UpdateDisplay()
        {
            buttonRemove.Enabled = listViewMap.SelectedIndices.Count > 0;
            buttonAdd.Enabled = listViewSource.SelectedIndices.Count > 0 && listViewTarget.SelectedIndices.Count > 0;
        }
		
        /// <summary>
        /// _isUpdating stays set while rows are removed, so UpdateDisplay runs once afterwards
        /// instead of once per removal.
        /// </summary>
        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            _isUpdating = true;
            RemoveItems(listViewMap.SelectedItems);
            UpdateDisplay();
            _isUpdating = false;
        }
        /// <summary>
        /// Undoes a pair everywhere: its row, its entry in _mapping, its change state and its
        /// absence from the source list. A pair added on this page is dropped from _changes, so
        /// adding and then removing it leaves no trace. Any other pair already in _changes becomes
        /// Remove, and a pair not in _changes stays unrecorded.
        /// </summary>
        private void RemovePair(SecurityEntityPair pair)
        {
            if (_pairToLvi.Contains(pair))
            {
                string[] item = FindItemInLVM(pair);

                listViewMap.RemoveItem(item);
                _pairToLvi.Remove(pair);
            }
            _mapping.Remove(pair);

            ModificationType type;
            if (_changes.TryGetValue(pair, out type))
            {
                if (type != ModificationType.Add)
                {
                    _changes[pair] = ModificationType.Remove;
                }
                else
                {
                    _changes.Remove(pair);
                }
            }

            // The source goes back into listViewSource; for the default user, the flag records
            // that it is listed again.
            AddSecurityEntity(pair.SourceEntity, listViewSource, false);
            if (pair.SourceEntity == InfoStoreSecurity.DefaultUser)
            {
                _defaultUserExistsInSourceLV = true;
            }
            // _mappedPairs is keyed by source display name, so clearing the key lets a later pair
            // for the same source get a row.
            _mappedPairs.Remove(_sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.SourceEntity));
        }

        /// <summary>
        /// Matches a row by both display names, ignoring case, and returns null when no row
        /// matches.
        /// </summary>
        private string[] FindItemInLVM(SecurityEntityPair pair)
        {
            string source = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.SourceEntity);
            string target = _targetSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.TargetEntity);
            foreach (string[] item in listViewMap.AllItems)
            {
                if (string.Compare(item[0], source, true) == 0 &&
                    string.Compare(item[1], target, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A row is turned back into its pair through the source display name in its first column;
        /// unknown rows are ignored.
        /// </summary>
        private void RemoveItem(string[] item)
        {
            SecurityEntityPair pair;
            _mappedPairs.TryGetValue(item[0], out pair);
            if (pair != null)
            {
                RemovePair(pair);
            }
        }

        /// <summary>
        /// Applies the same lookup to each row in the collection, whether selected rows or all
        /// rows.
        /// </summary>
        private void RemoveItems(System.Collections.ICollection items)
        {
            foreach (string[] item in items)
            {
                SecurityEntityPair pair;
                _mappedPairs.TryGetValue(item[0], out pair);
                if (pair != null)
                {
                    RemovePair(pair);
                }
            }
        }

		/// <summary>
		/// Every selected source is mapped to the first selected target, so several sources can
		/// share one target. A selected item that is not a SecurityEntity throws.
		/// </summary>
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
            if (listViewSource.SelectedIndices.Count <= 0)
            {
                return;
            }
            if (listViewTarget.SelectedIndices.Count <= 0)
            {
                return;
            }
            Talnelio.Common.Security.SecurityEntity target = listViewTarget.SelectedItems[0] as Talnelio.Common.Security.SecurityEntity;

            foreach (Talnelio.Common.Security.SecurityEntity source in listViewSource.SelectedItems)
            {
                if (source == null || target == null)
                {
                    throw new DEUnexpectedException();
                }
                AddPair(source, target);
            }
		}

        private void AddPair(Talnelio.Common.Security.SecurityEntity sourceEntity, Talnelio.Common.Security.SecurityEntity targetEntity)
        {
            SecurityEntityPair pair = new SecurityEntityPair(sourceEntity, targetEntity);
            AddPair(pair);
        }
        /// <summary>
        /// Stores the pair and its row, marks it Add in _changes (overwriting any earlier state)
        /// and takes its source off the source list. For the default user the flag is cleared, and
        /// _isUpdating ends false.
        /// </summary>
        private void AddPair(SecurityEntityPair pair)
        {
            _isUpdating = true;
            AddMapping(pair, true);
            _changes[pair] = ModificationType.Add;

            listViewSource.RemoveItem(pair.SourceEntity);
            if (pair.SourceEntity == InfoStoreSecurity.DefaultUser)
            {
                _defaultUserExistsInSourceLV = false;
            }

            UpdateDisplay();
            _isUpdating = false;
        }
        /// <summary>
        /// Removes every row in AllItems through RemovePair, so every mapped source returns to the
        /// source list.
        /// </summary>
        private void buttonClear_Click(object sender, System.EventArgs e)
		{
            _isUpdating = true;
            RemoveItems(listViewMap.AllItems);
            UpdateDisplay();
            _isUpdating = false;
		}

        /// <summary>
        /// Selection changes made while _isUpdating is set do not refresh the buttons.
        /// </summary>
        private void listViews_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if(_isUpdating)
            {
                return;
            }
            UpdateDisplay();
		}
		
        /// <summary>
        /// Delete removes the selected rows. A Shift key press refreshes the buttons unless an
        /// update is running.
        /// </summary>
        private void listViewMap_KeyDown(object sender, KeyEventArgs e)
		{
			if ( e.KeyCode == Keys.Delete )
			{
                _isUpdating = true;
                RemoveItems(listViewMap.SelectedItems);
                UpdateDisplay();
                _isUpdating = false;
			}

            if (e.KeyCode == Keys.ShiftKey)
            {
                //In order to prevent update choose
                if (_isUpdating)
                {
                    return;
                }
                UpdateDisplay();
            }
		}

        /// <summary>
        /// Map rows are stored as string arrays of source and target display names. A single string
        /// makes a one-column row, and any other value throws.
        /// </summary>
        ListViewItem CreateListViewItemForMapLV(object o)
        {
            if (!(o is string) && !(o is string[]))
            {
                throw new DEUnexpectedException("Value");
            }

            ListViewItem lvi;
            if ((o) is string)
            {
                lvi = new ListViewItem(o.ToString());
            }
            else
            {
                lvi = new ListViewItem((string[])o);
            }
            return lvi;
        }

        /// <summary>
        /// The filter box forces lower case, so the list always receives lower-case filter text.
        /// </summary>
        private void textBoxTargetFilter_TextChanged(object sender, EventArgs e)
        {
            listViewTarget.FilterText = textBoxTargetFilter.Text;
        }

        /// <summary>
        /// Like the target filter, this box forces lower case before the text reaches the list.
        /// </summary>
        private void textBoxSourceFilter_TextChanged(object sender, System.EventArgs e)
		{
            listViewSource.FilterText = textBoxSourceFilter.Text;
		}

		/// <summary>
		/// Nothing extra happens when the page starts; all loading happens in the constructor.
		/// </summary>
		public override void Start()
		{
		}

		/// <summary>
		/// The page never blocks moving on, even with no pairs.
		/// </summary>
		public override bool IsValid()
		{
			return true;
		}

        /// <summary>
        /// Returns the live mapping this page edits, not a copy.
        /// </summary>
        public SecurityEntityMapping Mapping
        {
            get { return _mapping; }
        }
        
		/// <summary>
		/// Returns the live change log, which later edits on the page keep updating.
		/// </summary>
		public IDictionary<SecurityEntityPair, ModificationType> Changes
		{
			get { return _changes; }
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label5 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxSourceFilter = new System.Windows.Forms.TextBox();
			this.textBoxTargetFilter = new System.Windows.Forms.TextBox();
			this.textBoxMappedSourceTarget = new System.Windows.Forms.TextBox();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.label4 = new System.Windows.Forms.Label();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.listViewTarget = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
			this.listViewSource = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderGroupMembersName = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.listViewMap = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonSuggest = new System.Windows.Forms.Button();
			this.buttonImport = new System.Windows.Forms.Button();
			this.buttonExport = new Talnelio.Common.Windows.SplitButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.panel7 = new System.Windows.Forms.Panel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.splitContainer1);
			this.panel1.Location = new System.Drawing.Point(8, 10);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(504, 165);
			this.panel1.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Name = "panel2";
			this.panel2.Controls.Add(this.label2);
			this.panel2.Size = new System.Drawing.Size(0, 23);
			// 
			// panel3
			// 
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Name = "panel3";
			this.panel3.Controls.Add(this.listViewSource);
			this.panel3.Location = new System.Drawing.Point(0, 20);
			this.panel3.Size = new System.Drawing.Size(0, 100);
			// 
			// panel4
			// 
			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Name = "panel4";
			this.panel4.Controls.Add(this.label3);
			this.panel4.Controls.Add(this.textBoxSourceFilter);
			this.panel4.Location = new System.Drawing.Point(0, 23);
			// 
			// panel5
			// 
			this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel5.Name = "panel5";
			this.panel5.Controls.Add(this.label1);
			this.panel5.Size = new System.Drawing.Size(0, 23);
			// 
			// panel6
			// 
			this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel6.Name = "panel6";
			this.panel6.Controls.Add(this.listViewTarget);
			this.panel6.Location = new System.Drawing.Point(0, 20);
			this.panel6.Size = new System.Drawing.Size(0, 100);
			// 
			// panel7
			// 
			this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel7.Name = "panel7";
			this.panel7.Controls.Add(this.label5);
			this.panel7.Controls.Add(this.textBoxTargetFilter);
			this.panel7.Location = new System.Drawing.Point(0, 23);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.panel4);
			this.splitContainer1.Panel1.Controls.Add(this.panel3);
			this.splitContainer1.Panel1.Controls.Add(this.panel2);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.panel7);
			this.splitContainer1.Panel2.Controls.Add(this.panel6);
			this.splitContainer1.Panel2.Controls.Add(this.panel5);
			this.splitContainer1.Size = new System.Drawing.Size(500, 90);
			this.splitContainer1.SplitterDistance = 220;
			this.splitContainer1.TabIndex = 0;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(2, 15);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 25);
			this.label5.TabIndex = 6;
			this.label5.Text = "F&ilter:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(2, 15);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 20);
			this.label3.TabIndex = 2;
			this.label3.Text = "&Filter:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(8, 300);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 13);
			this.label9.Text = "Fil&ter:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxSourceFilter
			// 
			this.textBoxSourceFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.textBoxSourceFilter.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxSourceFilter.Location = new System.Drawing.Point(43, 15);
			this.textBoxSourceFilter.Name = "textBoxSourceFilter";
			this.textBoxSourceFilter.Size = new System.Drawing.Size(150, 20);
			this.textBoxSourceFilter.TabIndex = 3;
			this.textBoxSourceFilter.TextChanged += new System.EventHandler(this.textBoxSourceFilter_TextChanged);
			// 
			// textBoxTargetFilter
			// 
			this.textBoxTargetFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.textBoxTargetFilter.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxTargetFilter.Location = new System.Drawing.Point(43, 15);
			this.textBoxTargetFilter.Name = "textBoxTargetFilter";
			this.textBoxTargetFilter.Size = new System.Drawing.Size(150, 20);
			this.textBoxTargetFilter.TabIndex = 7;
			this.textBoxTargetFilter.TextChanged += new System.EventHandler(this.textBoxTargetFilter_TextChanged);
			// 
			// textBoxMappedSourceTarget
			// 
			this.textBoxMappedSourceTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxMappedSourceTarget.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxMappedSourceTarget.Location = new System.Drawing.Point(48, 300);
			this.textBoxMappedSourceTarget.Name = "textBoxMappedSourceTarget";
			this.textBoxMappedSourceTarget.Size = new System.Drawing.Size(208, 20);
			this.textBoxMappedSourceTarget.TextChanged += new System.EventHandler(this.textBoxMapFilter_TextChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Source";
			this.columnHeader1.Width = 251;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 176);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(49, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Ma&pped:";
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Target";
			this.columnHeader2.Width = 249;
			// 
			// listViewTarget
			// 
			this.listViewTarget.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewTarget.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
			this.listViewTarget.FullRowSelect = true;
			this.listViewTarget.HideSelection = false;
			this.listViewTarget.Location = new System.Drawing.Point(0, 0);
			this.listViewTarget.Name = "listViewTarget";
			this.listViewTarget.Size = new System.Drawing.Size(300, 100);
			this.listViewTarget.TabIndex = 5;
			this.listViewTarget.Tag = "textBoxTargetFilter";
			this.listViewTarget.UseCompatibleStateImageBehavior = false;
			this.listViewTarget.FilteringDelay = 100;
			this.listViewTarget.FilterText = "";
			this.listViewTarget.VirtualMode = true;
			this.listViewTarget.SetCreateListViewItemDelegate(new Talnelio.Common.Windows.ListViewVirtualModeFiltered.CreateListViewItem(this.CreateListViewItemForTgtLV));
			this.listViewTarget.View = System.Windows.Forms.View.Details;
			this.listViewTarget.ColumnClick += new ColumnClickEventHandler(listViewTarget_ColumnClick);
			this.listViewTarget.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			// 
			// columnHeaderAllMembersName
			// 
			this.columnHeaderAllMembersName.Text = "Name";
			this.columnHeaderAllMembersName.Width = 216;
			// 
			// listViewSource
			// 
			this.listViewSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewSource.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderGroupMembersName});
			this.listViewSource.FullRowSelect = true;
			this.listViewSource.HideSelection = false;
			this.listViewSource.MultiSelect = true;
			this.listViewSource.Location = new System.Drawing.Point(0, 0);
			this.listViewSource.Name = "listViewSource";
			this.listViewSource.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewSource.TabIndex = 1;
			this.listViewSource.Tag = "textBoxSourceFilter";
			this.listViewSource.UseCompatibleStateImageBehavior = false;
			this.listViewSource.FilteringDelay = 100;
			this.listViewSource.FilterText = "";
			this.listViewSource.VirtualMode = true;
			this.listViewSource.SetCreateListViewItemDelegate(new Talnelio.Common.Windows.ListViewVirtualModeFiltered.CreateListViewItem(this.CreateListViewItemForSrcLV));
			this.listViewSource.View = System.Windows.Forms.View.Details;
			this.listViewSource.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			this.listViewSource.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewSource_ColumnClick);
			// 
			// columnHeaderGroupMembersName
			// 
			this.columnHeaderGroupMembersName.Text = "Name";
			this.columnHeaderGroupMembersName.Width = 216;
			// 
			// label1
			// 
			this.label1.Size = new System.Drawing.Size(116, 13);
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "&Target users && groups:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(116, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "&Source users && groups:";
			// 
			// buttonRemove
			// 
			this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(520, 192);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 12;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(520, 32);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 8;
			this.buttonAdd.Text = "&Map";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// listViewMap
			// 
			this.listViewMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewMap.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listViewMap.FullRowSelect = true;
			this.listViewMap.Location = new System.Drawing.Point(8, 192);
			this.listViewMap.Name = "listViewMap";
			this.listViewMap.Size = new System.Drawing.Size(504, 104);
			this.listViewMap.TabIndex = 11;
			this.listViewMap.UseCompatibleStateImageBehavior = false;
			this.listViewMap.VirtualMode = true;
			this.listViewMap.Tag = "textBoxMappedSourceTarget";
			this.listViewMap.FilterText = "";
			this.listViewMap.SetCreateListViewItemDelegate(new Talnelio.Common.Windows.ListViewVirtualModeFiltered.CreateListViewItem(this.CreateListViewItemForMapLV));
			this.listViewMap.View = System.Windows.Forms.View.Details;
			this.listViewMap.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			this.listViewMap.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewMap_KeyDown);
			this.listViewMap.ColumnClick += new ColumnClickEventHandler(listViewMap_ColumnClick);
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClear.Location = new System.Drawing.Point(520, 216);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 23);
			this.buttonClear.TabIndex = 13;
			this.buttonClear.Text = "Remove &All";
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// buttonSuggest
			// 
			this.buttonSuggest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSuggest.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSuggest.Location = new System.Drawing.Point(520, 56);
			this.buttonSuggest.Name = "buttonSuggest";
			this.buttonSuggest.Size = new System.Drawing.Size(75, 23);
			this.buttonSuggest.TabIndex = 9;
			this.buttonSuggest.Text = "&Suggest";
			this.buttonSuggest.Click += new System.EventHandler(this.buttonSuggest_Click);
			// 
			// buttonImport
			// 
			this.buttonImport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonImport.Location = new System.Drawing.Point(520, 241);
			this.buttonImport.Name = "buttonImport";
			this.buttonImport.Size = new System.Drawing.Size(75, 23);
			this.buttonImport.TabIndex = 14;
			this.buttonImport.Text = "Im&port...";
			this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
			// 
			// buttonExport
			// 
			this.buttonExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonExport.Location = new System.Drawing.Point(520, 267);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(75, 23);
			this.buttonExport.TabIndex = 15;
			this.buttonExport.Text = "E&xport...";
            this.buttonExport.ShowSplit = true;
            this.buttonExport.SplitMenuStrip = ContextMenuForExportButton;
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			// 
			// DeployWizardPanelEntitiesMapping
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Size = new System.Drawing.Size(600, 326);
			this.Controls.Add(this.buttonImport);
			this.Controls.Add(this.buttonExport);
			this.Controls.Add(this.buttonSuggest);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.textBoxMappedSourceTarget);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listViewMap);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label4);
			this.Name = "DeployWizardPanelEntitiesMapping";
			this.Controls.Add(this.panel1);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        /// <summary>
        /// Sorts the virtual map list by the clicked column using each row's ToString text. A
        /// column sorts Descending the first time it is clicked, and clicking it again flips the
        /// order. After clicking another column, returning to this one reuses its remembered order
        /// without flipping. Exceptions from sorting are ignored.
        /// </summary>
        private void listViewMap_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //Code exist to fix consequences of bug of .NET virtual mode :\ 
            try
            {
                //sort the ListView
                this.listViewMap.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));
                if (!_columnNumberToSortOrderMapping.ContainsKey(e.Column))
                {
                    _columnNumberToSortOrderMapping[e.Column] = SortOrder.Descending;
                }

                if (_lastOrderedColumn == e.Column)
                {
                    if (_columnNumberToSortOrderMapping[e.Column] == SortOrder.Ascending)
                    {
                        _columnNumberToSortOrderMapping[e.Column] = SortOrder.Descending;
                    }
                    else
                    {
                        _columnNumberToSortOrderMapping[e.Column] = SortOrder.Ascending;
                    }
                }

                ((TalnelioStringComparer)listViewMap.ListViewItemSorter).SortOrder = _columnNumberToSortOrderMapping[e.Column];
                _lastOrderedColumn = e.Column;
                listViewMap.SortVirtualList();
            }
            catch
            { 
                //evil defensive code
            }
        }
        /// <summary>
        /// Every header click flips the single order kept for listViewTarget, whichever column is
        /// clicked, and then sorts; exceptions are ignored.
        /// </summary>
        void listViewTarget_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //Code exist to fix consequences of bug of .NET virtual mode :\ 
            try
            {
                //sort the ListView
                listViewTarget.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));

                if (_lastTargetSortOrder == SortOrder.Ascending)
                {
                    _lastTargetSortOrder = SortOrder.Descending;
                }
                else
                {
                    _lastTargetSortOrder = SortOrder.Ascending;
                }

                ((TalnelioStringComparer)listViewTarget.ListViewItemSorter).SortOrder = _lastTargetSortOrder;

                listViewTarget.SortVirtualList();
            }
            catch 
            { 
                //evil defensive code
            }
        }

        /// <summary>
        /// Every header click flips the stored order for listViewSource, whichever column is
        /// clicked, and then sorts; exceptions are ignored.
        /// </summary>
        void listViewSource_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //Code exist to fix consequences of bug of .NET virtual mode :\ 
            try
            {
                //sort the ListView
                listViewSource.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));
                
                if (_lastSourceSortOrder == SortOrder.Ascending)
                {
                    _lastSourceSortOrder = SortOrder.Descending;
                }
                else
                {
                    _lastSourceSortOrder = SortOrder.Ascending;
                }

                ((TalnelioStringComparer)listViewSource.ListViewItemSorter).SortOrder = _lastSourceSortOrder;

                listViewSource.SortVirtualList();
            }
            catch 
            { 
                //evil defensive code
            }
        }


		#endregion


        /// <summary>
        /// CTRL + A to select all.
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Ctrl+A selects every item in whichever of the three lists has focus, then repaints.
            // The key is still passed on to the base class.
            if (keyData == (Keys.A | Keys.Control))
            {
                //make just the focused control select all of the lvs.
                if (listViewMap.Focused)
                {
                    for (int i = 0; i < this.listViewMap.Items.Count; i++)
                        this.listViewMap.Items[i].Selected = true;
                }
                else if (listViewSource.Focused)
                {
                    for (int i = 0; i < this.listViewSource.Items.Count; i++)
                        this.listViewSource.Items[i].Selected = true;
                }
                else if (listViewTarget.Focused)
                {
                    for (int i = 0; i < this.listViewTarget.Items.Count; i++)
                        this.listViewTarget.Items[i].Selected = true;
                }

                this.Invalidate();
                this.Update();
            }

            return base.ProcessDialogKey(keyData);
        }

        private void buttonSuggest_Click(object sender, System.EventArgs e)
        {
            try
            {
                // GenerateSuggestion receives a copy of the participating generated groups, so the
                // field itself is not handed over.
                Talnelio.Common.Security.GroupCollection newGroupsToSuggest = new Talnelio.Common.Security.GroupCollection(_newGroupsActuallyParticipating);
                _mapping.GenerateSuggestion(_sourceItems, _targetItem, newGroupsToSuggest);
            }
            catch (Exception ex)
            {
                // A failed suggestion is logged, and the page still shows whatever pairs the
                // mapping already holds.
                Log.WriteLine(LogLevel.Error, this, "Failed generating suggestion for entity mapping", ex);
            }

            // shows only the suggested mapping. the source and target will display only their unused entities
            Talnelio.Common.Windows.Utils.FreezePainting(listViewMap, true);
            Talnelio.Common.Windows.Utils.FreezePainting(listViewSource, true);

            // Pairs not yet in _changes, or marked Remove, go through AddPair, which marks them
            // Add and takes their sources off the source list. AddMapping does not store a pair in
            // _mapping twice.
            foreach (SecurityEntityPair pair in _mapping)
            {
                if (!_changes.ContainsKey(pair) || _changes[pair] == ModificationType.Remove)
                {
                    AddPair(pair);
                }
            }

            Talnelio.Common.Windows.Utils.FreezePainting(listViewSource, false);
            Talnelio.Common.Windows.Utils.FreezePainting(listViewMap, false);
        }

        /// <summary>
        /// OptionSource and OptionTarget are reset to empty lists before the import, which appends
        /// the display names of pairs whose target cannot be found. Any entry there opens the
        /// UnmappedUserInfo dialog afterwards.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            Talnelio.Common.Options.OptionTarget = new List<string>();
            Talnelio.Common.Options.OptionSource = new List<string>();

            string filename;
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.Filter = "XML Files (*.xml)|*.xml";
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                filename = fileDialog.FileName;
            }
            // The import starts with overwrite off and no question asked yet, so the first
            // already-mapped source triggers the overwrite prompt.
            int succeeded = ImportMapping(filename, false, false);

            // A count of zero or -1 is shown as No.
            MessageBoxManager.Instance.Show(this, "NewMappingsImported", succeeded <= 0 ? "No" : succeeded.ToString());
            if (!Talnelio.Common.Options.OptionTarget.Count.Equals(0) || !Talnelio.Common.Options.OptionSource.Count.Equals(0))
            {
                UnmappedUserInfo unmappedUser = new UnmappedUserInfo(_mapping, filename);
                unmappedUser.ShowDialog(this);
            }
        }
        /// <summary>
        /// Returns -1 for an empty name or a missing file, otherwise the number of new pairs taken
        /// from the file. A load or parse failure shows a message and returns the count reached
        /// before it.
        /// </summary>
        internal int ImportMapping(string filename, bool overwriteMapping, bool askedUser)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return -1;
            }
            if (!System.IO.File.Exists(filename))
            {
                return -1;
            }
            int succeeded = 0;
            
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced from the file are not fetched
                // while it loads.
                doc.XmlResolver = null;
                doc.Load(filename);

                // The target entities are rebuilt through GetTargetEntities, which can also add
                // default groups and adjust _mapping.
                List<Talnelio.Common.Security.SecurityEntity> targetEntitiesList = (List<Talnelio.Common.Security.SecurityEntity>)GetTargetEntities();
                Talnelio.DE2.BusinessLogic.InfoItemCollection sharedItemsList = _deployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);

                Talnelio.Common.Security.SecurityEntityCollection sourceEntitiesList = _sourceSecurity.GetMappingEntities(sharedItemsList, true);

                if (_unreadMappings == null)
                {
                    _unreadMappings = new Dictionary<KeyValuePair<string, bool>, KeyValuePair<string, bool>>();

                }

                List<SecurityEntityPair> entityPairsToAdd = new List<SecurityEntityPair>();
                Talnelio.Common.Security.SecurityEntityCollection sourceEntitiesToRemove = new Talnelio.Common.Security.SecurityEntityCollection();
                List<SecurityEntityPair> entityPairsToRemove = new List<SecurityEntityPair>();

                // Builds case-insensitive lookups by display name and by account name for both
                // sides.
                Dictionary<string, Talnelio.Common.Security.SecurityEntity> targetEntitiesListLVID = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>(targetEntitiesList.Count, StringComparer.CurrentCultureIgnoreCase);
                Dictionary<string, Talnelio.Common.Security.SecurityEntity> sourceEntitiesListLVID = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>(sourceEntitiesList.Count, StringComparer.CurrentCultureIgnoreCase);

                Dictionary<string, Talnelio.Common.Security.SecurityEntity> targetEntitiesListLVName = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>(targetEntitiesList.Count, StringComparer.CurrentCultureIgnoreCase);
                Dictionary<string, Talnelio.Common.Security.SecurityEntity> sourceEntitiesListLVName = new Dictionary<string, Talnelio.Common.Security.SecurityEntity>(sourceEntitiesList.Count, StringComparer.CurrentCultureIgnoreCase);

                foreach(Talnelio.Common.Security.SecurityEntity targetEntity in targetEntitiesList)
                {
                    string targetDisplay = _targetSecurityVisualManager.GetEntityMappingEntityDisplayName(targetEntity);
                    targetEntitiesListLVID[targetDisplay] = targetEntity;
                    targetEntitiesListLVName[targetEntity.Name] = targetEntity;
                }

                foreach (Talnelio.Common.Security.SecurityEntity sourceEntity in sourceEntitiesList)
                {
                    string sourceDisplay = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(sourceEntity);
                    sourceEntitiesListLVID[sourceDisplay] = sourceEntity;
                    sourceEntitiesListLVName[sourceEntity.Name] = sourceEntity;
                }

                string sourceDefaultEntityDisplay = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(InfoStoreSecurity.DefaultUser);
                // The default user is added under its display name so a file pair for it can be
                // matched; it is one shared object.
                sourceEntitiesListLVID[sourceDefaultEntityDisplay] = InfoStoreSecurity.DefaultUser; // this is a single object of all instances of the defaultUser


                // Reads every Pair element under an EntityMapping element at any depth. A failure
                // on one pair is logged and only that pair is skipped.
                foreach (XmlNode pairNode in doc.SelectNodes("//EntityMapping//Pair"))
                {
                    string sourceDisplayName = "[UNKNOWN]";
                    string targetDisplayName = "[UNKNOWN]";

                    try
                    {
                        XmlElement pairElem = pairNode as XmlElement;
                        
                        if (null == pairElem)
                            continue;

                        sourceDisplayName = pairElem.GetAttribute("Source").Trim();
                        targetDisplayName = pairElem.GetAttribute("Target").Trim();
                        Talnelio.Common.Security.SecurityEntity source;

                        // A display name not found as a whole falls back to the text inside its
                        // last parentheses: Team Site (teamsite) looks up teamsite. Without a
                        // closing parenthesis after the last opening one, the whole display name
                        // is used.
                        if (!sourceEntitiesListLVID.TryGetValue(sourceDisplayName, out source))
                        {
                            string name = sourceDisplayName;
                            int startNameIndexInDisplay = sourceDisplayName.LastIndexOf('(') + 1;
                            int endNameIndexInDisplay = sourceDisplayName.LastIndexOf(')');
                            if (endNameIndexInDisplay != -1 && endNameIndexInDisplay > startNameIndexInDisplay)
                            {
                                name = sourceDisplayName.Substring(startNameIndexInDisplay, endNameIndexInDisplay - startNameIndexInDisplay);
                            }

                            sourceEntitiesListLVName.TryGetValue(name, out source);
                        }

                        if (source == null)
                        {
                            continue;
                        }
                        // Once the user has declined to overwrite, already-mapped sources are
                        // skipped before their target is looked up.
                        if (askedUser && !overwriteMapping && _mapping.IsMapped(source))
                        {
                            continue;
                        }

                        Talnelio.Common.Security.SecurityEntity target;

                        if (!targetEntitiesListLVID.TryGetValue(targetDisplayName, out target))
                        {
                            string name = targetDisplayName;
                            int startNameIndexInDisplay = targetDisplayName.LastIndexOf('(') + 1;
                            int endNameIndexInDisplay = targetDisplayName.LastIndexOf(')');
                            if (endNameIndexInDisplay != -1 && endNameIndexInDisplay > startNameIndexInDisplay)
                            {
                                name = targetDisplayName.Substring(startNameIndexInDisplay, endNameIndexInDisplay - startNameIndexInDisplay);
                            }

                            targetEntitiesListLVName.TryGetValue(name, out target);
                        }

                        Talnelio.Common.Security.Group target_ADDNEWGroup;
                        // When the file's target cannot be resolved, a group generated for this
                        // source is used instead.
                        if (target == null && _addedNewGroups.TryGetValue(source, out target_ADDNEWGroup))
                        {
                            target = target_ADDNEWGroup as Talnelio.Common.Security.SecurityEntity;
                        }
                        // Unresolved pairs are collected for the dialog shown by
                        // buttonImport_Click and are not counted.
                        if (target == null)
                        {
                            Talnelio.Common.Options.OptionSource.Add(sourceDisplayName);
                            Talnelio.Common.Options.OptionTarget.Add(targetDisplayName);
                            continue;
                        }
                        // The question is asked at most once per import. Delta migration or
                        // auto-commit overwrite without asking; otherwise the user's Yes or No
                        // decides for the rest of the file.
                        if (_mapping.IsMapped(source))
                        {
                            if (!askedUser)
                            {
                                if (Talnelio.Common.Options.OptionDeployAsDeltaMigration || Talnelio.Common.Utils.AutoCommit)
                                {
                                    overwriteMapping = true; // if auto commit, overwrite exist mapping
                                }
                                else
                                {
                                    overwriteMapping = (MessageBoxManager.Instance.Show(this, "EntitiesMapping.OverwriteExisting") == DialogResult.Yes);
                                }
                                askedUser = true;
                            }
                            if (!overwriteMapping)
                            {
                                continue;
                            }
                            // The old pair is taken out of _mapping and the lookup tables now and
                            // marked Remove; its row is removed after the loop. The source goes
                            // back to the source list until its new pair is added.
                            SecurityEntityPair pairX = _mapping.GetPair(source, _mapping.GetTarget(source));
                            _mapping.Remove(pairX);
                            _changes[pairX] = ModificationType.Remove;
                            entityPairsToRemove.Add(pairX);
                            _pairToLvi.Remove(pairX);
                            _mappedPairs.Remove(_sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(source));

                            AddSecurityEntity(source, listViewSource, false);
                        }
                        SecurityEntityPair pair = new SecurityEntityPair(source, target);
                        // Duplicates within the file, and pairs that _mapping reports as similar,
                        // are skipped and not counted.
                        if (!_mapping.ContainsSimilar(pair) && !AlreadyCreatedSimilarPairToAdd(entityPairsToAdd, pair))
                        {
                            succeeded++;
                            entityPairsToAdd.Add(pair);
                            sourceEntitiesToRemove.Add(source);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed adding entity mapping:\n{0}\n{1}", sourceDisplayName, targetDisplayName, e);
                    }
                }

                // Replaced rows are removed only after the whole file has been read.
                foreach (SecurityEntityPair pairX in entityPairsToRemove)
                {
                    string[] item = FindItemInLVM(pairX);
                    listViewMap.RemoveItem(item);
                }
                foreach (Talnelio.Common.Security.SecurityEntity source in sourceEntitiesToRemove)
                {
                    listViewSource.RemoveItem(source);
                }

                // Each new pair goes through AddPair, so it gets a row and is marked Add.
                foreach (SecurityEntityPair pair in entityPairsToAdd)
                {
                    AddPair(pair);
                }
                Log.WriteLine(LogLevel.Error, this, "Entities mapping imported successfully from file '{0}'.", filename);
            }
            catch (Exception e)
            {
                MessageBoxManager.Instance.Show(this, "EntitiesMapping.CantImport");
                Log.WriteLine(LogLevel.Error, this, "Failed importing entity mapping from file '{0}'", filename, e);
            }

            return succeeded;
        }

        /// <summary>
        /// Compares both sides by object reference.
        /// </summary>
        static bool AlreadyCreatedSimilarPairToAdd(IEnumerable<SecurityEntityPair> pairs, SecurityEntityPair pairToAdd)
        {
            foreach (SecurityEntityPair pair in pairs)
            {
                if (pair.SourceEntity == pairToAdd.SourceEntity &&
                    pair.TargetEntity == pairToAdd.TargetEntity)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes the mapping file after the user picks a name. The number of pairs written is
        /// shown, and any failure shows a message and is logged.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            int succeeded = 0;
            string filename;
            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = "XML Files (*.xml)|*.xml";
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                filename = fileDialog.FileName;
            }
            try
            {
                succeeded = SaveMapping(succeeded, filename);
                Log.WriteLine(LogLevel.Error, this, "Entities mapping exported successfully to file '{0}'.", filename);

                MessageBoxManager.Instance.Show(this, "MappingExported", succeeded);
            }
            catch (Exception ex)
            {
                MessageBoxManager.Instance.Show(this, "EntitiesMapping.CantExport");
                Log.WriteLine(LogLevel.Error, this, "Failed exporting entities mapping to file '{0}'", filename, ex);
            }
        }
        /// <summary>
        /// Parses _changes to include an updated list of _unreadMappings
        /// </summary>
        /// <param name="succeeded"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public int SaveMapping(int succeeded, string filename)
        {
            // The pairs to write are keyed by source display name and IsGlobalEntity flag; a later
            // entry with the same key replaces an earlier one.
            Dictionary<KeyValuePair<string, bool>, KeyValuePair<string, bool>> changes = new Dictionary<KeyValuePair<string, bool>, KeyValuePair<string, bool>>();
            HashSet<string> logChanges = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            //Table of all mappings that were checked. (Including existing ones)
            foreach (KeyValuePair<SecurityEntityPair, ModificationType> change in _changes)
            {
                // Pairs marked Remove are left out; those marked None or Add are written.
                if (change.Value != ModificationType.Remove)
                {
                    SecurityEntityPair pair = change.Key;
                    string sourceDisplay = _sourceSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.SourceEntity);
                    string targetDisplay = _targetSecurityVisualManager.GetEntityMappingEntityDisplayName(pair.TargetEntity);
                    KeyValuePair<string, bool> source = new KeyValuePair<string, bool>(sourceDisplay, _mapping.SourceSecurity.IsGlobalEntity(pair.SourceEntity));
                    KeyValuePair<string, bool> target = new KeyValuePair<string, bool>(targetDisplay, _mapping.TargetSecurity.IsGlobalEntity(pair.TargetEntity));
                    changes[source] = target;
                    logChanges.Add(sourceDisplay);
                }
            }
            //Add to table only unread mappings that wasn't overwritten.
            if (_unreadMappings != null)
            {
                // An entry from _unreadMappings is written only when its source display name,
                // compared ignoring case, was not already written from _changes.
                foreach (KeyValuePair<KeyValuePair<string, bool>, KeyValuePair<string, bool>> unreadMapping in _unreadMappings)
                {
                    if (unreadMapping.Key.Key != null)
                    {
                        if (!logChanges.Contains(unreadMapping.Key.Key))
                        {
                            KeyValuePair<string, bool> sourceDisplay = new KeyValuePair<string, bool>(unreadMapping.Key.Key, unreadMapping.Key.Value);
                            KeyValuePair<string, bool> targetDisplay = new KeyValuePair<string, bool>(unreadMapping.Value.Key, unreadMapping.Value.Value);
                            changes[sourceDisplay] = targetDisplay;
                        }

                    }
                }
            }

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("EntityMapping");

            // The root records the source store type and adds an Xml suffix for the store types
            // listed here. SPS2010Xml writes SPS2010XmlXmlInfoStore, SPS2013Online writes
            // SPS2013OnlineXmlInfoStore, and any other type T writes TInfoStore.
            string mapperSourceInfoStoreType = this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003Xml ||
                                               this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2007Xml||
												this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010Xml||
												this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2013Xml ||
												this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2016Xml ||
												this._mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online ? "Xml" : string.Empty;
            root.SetAttribute("MapperSourceInfoStoreType", this._mapping.SourceSecurity.InfoStore.InfoStoreType.ToString() + mapperSourceInfoStoreType + "InfoStore");

            // Each pair becomes a Pair element with Source and Target display names, the
            // attributes ImportMapping reads; the global flags are not written. succeeded counts
            // on from the value passed in.
            foreach (KeyValuePair<KeyValuePair<string, bool>, KeyValuePair<string, bool>> mapping in changes)
            {
                try
                {
                    XmlElement entityMappingElem = doc.CreateElement("Pair");
                    entityMappingElem.SetAttribute("Source", mapping.Key.Key);
                    entityMappingElem.SetAttribute("Target", mapping.Value.Key);
                    root.AppendChild(entityMappingElem);
                    succeeded++;
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed adding entity mapping:\n{0}\n{1}", mapping.Key.Key, mapping.Value.Key, ex);
                }
            }
            doc.AppendChild(root);
            // Save replaces an existing file with the same name.
            doc.Save(filename);
            return succeeded;
        }

        /// <summary>
        /// listViewSource holds the source entities that are not yet mapped, so those are what the
        /// export form receives.
        /// </summary>
        private void buttonExportUnmapped_Click(object sender, EventArgs e)
        {
            using (ExportForm exportForm = new ExportForm(listViewSource.AllItems, _sourceSecurityVisualManager))
            {
                exportForm.ShowDialog();
            }
        }

        /// <summary>
        /// Errors raised while filtering the map list are ignored.
        /// </summary>
        private void textBoxMapFilter_TextChanged(object sender, EventArgs e)
        {
            try
            {
                listViewMap.FilterText = textBoxMappedSourceTarget.Text;
            }
            catch (Exception)
            {
                //Defensive code
            }
        }
        
	}
}
