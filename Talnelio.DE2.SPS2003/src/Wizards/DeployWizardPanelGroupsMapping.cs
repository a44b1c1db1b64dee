/*
 * Lets the user pair source security groups with target groups before a deploy, editing the
 * SecurityGroupsMapping handed to the constructor in place. Start calls Fill, which drops stale
 * pairs, then fills three virtual lists: unmapped source groups, target groups plus the
 * CreateNewGroup placeholder, and one row per mapped pair. Map, Remove, Remove All, the Delete
 * key, Suggest and Import all go through AddPair/AddMapping or RemoveItems. Those keep _mapping,
 * the map rows, _mappedPairs, _pairToLvi and _changes in step. Export writes the tracked pairs
 * plus any file pairs that import could not resolve, and _isUpdating mutes selection events while
 * code changes the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.Properties;
using Talnelio.Common.Security;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.Common.Windows;
using System.IO;
using SortOrder = Talnelio.DE2.GUI.SortOrder;
using Utils = Talnelio.Common.Windows.Utils;

namespace Talnelio.DE2.SPS2003.Wizards
{
	/// <summary>
	/// Wizard page bound to one mapping. Every list row is produced lazily by a create-item
	/// delegate from the object stored in the list: a Group for the source and target lists, and a
	/// string[] of display names for the map list.
	/// </summary>
	public class DeployWizardPanelGroupsMapping : WizardPanel
	{
		#region Properties

		/// <summary>
		/// Returns the very object passed to the constructor, so callers see every add and remove
		/// made on this page.
		/// </summary>
		public SecurityGroupsMapping Mapping => _mapping;

		/// <summary>
		/// Returns the live dictionary, not a copy. A pair is None when present at Fill, Added when
		/// mapped here, and Removed when it existed before and was unmapped here.
		/// </summary>
		public IDictionary<SecurityGroupsPair, ModificationType> Changes => _changes;
		
		#endregion
		#region Variables

		/// <summary>
		/// Each method that sets this flag clears it again before returning. AddPair clears it too,
		/// even when its caller had set it.
		/// </summary>
		private bool _isUpdating;
		private readonly Dictionary<SecurityGroupsPair, ModificationType> _changes = new Dictionary<SecurityGroupsPair, ModificationType>();
		/// <summary>
		/// Maps a source display name to the pair shown in its map row. RemoveItems looks pairs up
		/// by a row's first column, so the keys must equal what AddMapping puts in column 0.
		/// </summary>
		private readonly Dictionary<string, SecurityGroupsPair> _mappedPairs = new Dictionary<string, SecurityGroupsPair>();
		/// <summary>
		/// Holds the pairs that have a visible map row. A pair in _mapping but not in this set was
		/// added without a row, and import checks this set before removing a row.
		/// </summary>
		private readonly HashSet<SecurityGroupsPair> _pairToLvi = new HashSet<SecurityGroupsPair>();

		private readonly SecurityGroupsMapping _mapping;
		private InfoStoreSecurityVisualManager _sourceSecurityVisualManager;
		private InfoStoreSecurityVisualManager _targetSecurityVisualManager;
		readonly InfoStoreSecurity _sourceSecurity;
		readonly InfoStoreSecurity _targetSecurity;
		readonly InfoItemCollection _sourceItems;
		readonly DeployItemsOptions _deployOptions;
		private SortOrder _lastSourceSortOrder;
		/// <summary>
		/// Created on the first import and kept across later imports. It maps source names to
		/// target names from file pairs that could not be resolved, for SaveMapping to write back.
		/// </summary>
		private Dictionary<string, string> _unreadMappings;
		#endregion
		/// <summary>
		/// -1 means no map column has been sorted yet, so the first click on any column never flips
		/// its stored order.
		/// </summary>
		private int _lastOrderedColumn = -1;
		/// <summary>
		/// Remembers a sort order per map-list column so that switching columns restores that
		/// column's last order.
		/// </summary>
		private readonly Dictionary<int, SortOrder> _columnNumberToSortOrderMapping = new Dictionary<int, SortOrder>();
		/// <summary>
		/// Starts as Ascending, so the first click on a target column sorts descending.
		/// </summary>
		private SortOrder _lastTargetSortOrder = SortOrder.Ascending;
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
		private Button buttonSuggest;
		private Button buttonImport;
		private Button buttonExport;
		private SplitContainer splitContainer1;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		private Panel panel4;
		private Panel panel5;
		private Panel panel6;
		private Panel panel7;
		private System.ComponentModel.Container components;


			/// <summary>
			/// Both security objects are read from the mapping itself, so its SourceSecurity and
			/// TargetSecurity must be set. Nothing is loaded here; the lists stay empty until Start
			/// runs Fill.
			/// </summary>
			public DeployWizardPanelGroupsMapping(SecurityGroupsMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, DeployItemsOptions deployOptions)
		{
			_mapping = mapping;
			_sourceSecurity = mapping.SourceSecurity;
			_targetSecurity = mapping.TargetSecurity;
			_sourceItems = sourceItems;
			_deployOptions = deployOptions;

			InitializeComponent();

			// The visual managers are created after InitializeComponent because their image lists
			// are assigned to list views that only exist from that point on.
			_sourceSecurityVisualManager = _sourceSecurity.CreateVisualManager();
			_targetSecurityVisualManager = _targetSecurity.CreateVisualManager();
			listViewSource.SmallImageList = _sourceSecurityVisualManager.GetSecurityEntityImageList();
			listViewTarget.SmallImageList = _targetSecurityVisualManager.GetSecurityEntityImageList();
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The list views are cleared before the visual managers that supply their icons are
			// disposed.
			if (disposing)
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

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Reconciles _mapping with the groups that currently take part, builds the map rows, seeds
        /// _changes and fills the source and target lists. It does not clear the lists or lookups
        /// first.
        /// </summary>
        protected void Fill()
        {
            _isUpdating = true;
            // Source groups are derived from the ACLs of only those source items that the deploy
            // options let take part.
            InfoItemCollection itemsToCheck = _deployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);
            GroupCollection sourceGroups = _sourceSecurity.GetMappingGroups(itemsToCheck, true);
            GroupCollection targetGroups = _deployOptions.GetTargetGroups();
            // Painting is frozen during the bulk row additions and unfrozen before the other two
            // lists are filled.
            Utils.FreezePainting(listViewMap, true);

            List<SecurityGroupsPair> pairsToRemove = new List<SecurityGroupsPair>();
            List<SecurityGroupsPair> pairsToAdd = new List<SecurityGroupsPair>();

            // Changes to _mapping are collected in two lists and applied after this loop, because
            // adding to or removing from a collection while enumerating it breaks the enumeration.
            // Pairs whose target is CreateNewGroup are never checked here, so they survive even
            // when the target site has no such group.
            foreach (SecurityGroupsPair pair in _mapping)
            {
                if (pair.TargetGroup != SecurityGroupsMapping.CreateNewGroup)
                {
                    // A source group that no longer takes part in the deployment is dropped. A
                    // target group that is gone is replaced by a target group of the same name, if
                    // one exists; otherwise the pair is dropped.
                    if (!sourceGroups.Contains(pair.SourceGroup))
                        pairsToRemove.Add(pair);
                    else if (!targetGroups.Contains(pair.TargetGroup))
                    {
                        Group group = targetGroups.FindGroupByName(pair.TargetGroup.Name);
                        if (group != null)
                            pairsToAdd.Add(new SecurityGroupsPair(pair.SourceGroup, group));
                        pairsToRemove.Add(pair);
                    }
                }
            }

            foreach (SecurityGroupsPair pair in pairsToRemove)
            {
                _mapping.Remove(pair);
            }

            foreach (SecurityGroupsPair pair in pairsToAdd)
            {
                _mapping.Add(pair);
            }

            // Every pair that survives is recorded as NoModification. Later Added or Removed
            // entries then mean only what the user changed on this page.
            foreach (SecurityGroupsPair pair in _mapping)
            {
                // Each pair is already in _mapping, so false adds only the row and lookup entries.
                AddMapping(pair, false);
                _changes[pair] = ModificationType.None;
            }

            Utils.FreezePainting(listViewMap, false);

            // CreateNewGroup is appended only after the checks above, so it appears as a choice in
            // the target list without ever being tested against the target site.
            targetGroups.Add(SecurityGroupsMapping.CreateNewGroup);
            AddSecurityEntities(targetGroups, listViewTarget);
            // The source list is filled after the map rows exist, so AddSecurityEntities can leave
            // out every source group that IsMapped reports.
            AddSecurityEntities(sourceGroups, listViewSource);

            _isUpdating = false;
        }

        /// <summary>
        /// Shows a pair in the map list and, when addToMapping is true, also adds it to _mapping if
        /// it is not there yet. The row is a string array of the source and target display names,
        /// the form CreateListViewItemForMapLV accepts.
        /// </summary>
        void AddMapping(SecurityGroupsPair pair, bool addToMapping)
        {
            string sourceGroupDisplay =
                _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(pair.SourceGroup);
            string targetGroupDisplay =
                _targetSecurityVisualManager.GetGroupMappingEntityDisplayName(pair.TargetGroup);
            // The map list holds one row per source display name. A row is added only if that name
            // has no row yet and the mapping has no other target for the source group. Otherwise
            // the pair may still go into _mapping below without a visible row.
            if (!_mappedPairs.ContainsKey(sourceGroupDisplay))
            {
                // Example: source G already maps to T1. Adding G→T2 finds T1 here, which is not
                // T2, so no row is drawn, although G→T2 can still be added to _mapping below.
                SecurityEntity currentTarget = _mapping.GetTarget(pair.SourceGroup);
                if (currentTarget == null || currentTarget == pair.TargetGroup)
                {
                    _pairToLvi.Add(pair);
                    listViewMap.AddItem(new[] { sourceGroupDisplay, targetGroupDisplay });
                    _mappedPairs[sourceGroupDisplay] = pair;
                }
            }
            if (addToMapping && !_mapping.Contains(pair))
            {
                _mapping.Add(pair);
            }
        }

		/// <summary>
		/// Adds Group objects to a list, and the list's create-item delegate turns each one into a
		/// row when it is shown. An empty or null collection returns before painting is frozen.
		/// </summary>
		protected void AddSecurityEntities(GroupCollection groups, ListViewVirtualModeFiltered lv)
		{
			if (groups == null || groups.Count == 0) return;
			// Keying by display name gives a sorted list, and groups with the same display name
			// collapse so that the last one wins. On the source side the SpsId is appended, so two
			// source groups with the same name stay separate.
			var toAdd = new SortedDictionary<string, Group>();
			foreach (Group group in groups)
			{
				string entityDisplayName;
				if (lv == listViewSource)
				{
					// Source groups that are already mapped are left out, so a source group is
					// either in this list or in the map list, not both.
					if (_mapping.IsMapped(group)) continue;
					entityDisplayName = _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(group);
					// Example: a source group shown as "Members" with SpsId 7 gets the key
					// "Members [7]". The suffix only affects the dictionary key; the visible text
					// is built by CreateListViewItemForSrcLV.
					if (group is ISPSecurityEntity) entityDisplayName += $" [{((ISPSecurityEntity)group).SpsId}]";
				}
				else
				{
					entityDisplayName = group.ToString();
				}
				toAdd[entityDisplayName] = group;
			}
			Utils.FreezePainting(lv, true);
			// Values are taken in key order, so the items go in sorted by their key.
			lv.AddItems(toAdd.Values.ToArray());
			Utils.FreezePainting(lv, false);
		}

		/// <summary>
		/// Builds a map row from a single string (one column) or a string array (one column per
		/// element). Any other value throws.
		/// </summary>
		private ListViewItem CreateListViewItemForMapLV(object o)
		{
			if (!(o is string) && !(o is string[]))
				throw new DEUnexpectedException("Value");

			ListViewItem lvi;
			if (o is string)
				lvi = new ListViewItem(o.ToString());
			else
				lvi = new ListViewItem((string[])o);
			return lvi;
		}

		/// <summary>
		/// Uses the source visual manager for both the name and the icon index, matching the image
		/// list the constructor gave listViewSource.
		/// </summary>
		private ListViewItem CreateListViewItemForSrcLV(object o)
		{
			if (!(o is SecurityEntity))
				throw new DEUnexpectedException("Value");

			var entity = o as SecurityEntity;
			var entityDisplay = _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(entity);
			var iconIndex = _sourceSecurityVisualManager.GetImageListIconIndex(entity);
			return CreateSecurityEntityLVI(entityDisplay, entity, iconIndex);
		}

		/// <summary>
		/// Uses the target visual manager for both the name and the icon index, matching the image
		/// list the constructor gave listViewTarget.
		/// </summary>
		private ListViewItem CreateListViewItemForTgtLV(object o)
		{
			if (!(o is SecurityEntity))
				throw new DEUnexpectedException("Value");

			var entity = o as SecurityEntity;
			var entityDisplay = _targetSecurityVisualManager.GetGroupMappingEntityDisplayName(entity);
			var iconIndex = _targetSecurityVisualManager.GetImageListIconIndex(entity);
			return CreateSecurityEntityLVI(entityDisplay, entity, iconIndex);
		}

		/// <summary>
		/// The second column is the group description, or empty for an entity that is not a Group.
		/// Example: the name "Owners" with id "12" shows as "Owners [12]".
		/// </summary>
		private ListViewItem CreateSecurityEntityLVI(string entityDisplay, SecurityEntity entity, int iconIndex)
		{
			var lvi = new ListViewItem(new[] { entityDisplay, entity is Group ? ((Group)entity).Description : string.Empty }, iconIndex);
			var id = GetIdOfEntity(entity);
			if (!string.IsNullOrEmpty(id))
			{
				lvi.Text += $" [{id}]";
			}
			return lvi;
		}

		/// <summary>
		/// Returns SpsId for SharePoint entities and Uid for others. The result is empty when the
		/// id is empty or equals NewDummyGroupID, and an ISPSecurityEntity with an empty SpsId does
		/// not fall back to its Uid.
		/// </summary>
		private string GetIdOfEntity(SecurityEntity entity)
		{
			if (entity is ISPSecurityEntity)
			{
				// The dummy ID of the placeholder new group is never shown in brackets.
				if (((ISPSecurityEntity)entity).SpsId != SecurityGroupsMapping.NewDummyGroupID && !string.IsNullOrEmpty(((ISPSecurityEntity)entity).SpsId))
					return ((ISPSecurityEntity)entity).SpsId;
			}
			else if (entity.Uid != SecurityGroupsMapping.NewDummyGroupID && !string.IsNullOrEmpty(entity.Uid))
				return entity.Uid;
			return string.Empty;
		}

        /// <summary>
        /// Appends through lv.AddItem with no re-sort, and selects the entity only when select is
        /// true. RemoveItems and import pass false.
        /// </summary>
        protected void AddSecurityEntity(SecurityEntity entity, ListViewVirtualModeFiltered lv, bool select)
        {
            lv.AddItem(entity);
            if (select)
                SelectEntity(entity, lv);
        }

        /// <summary>
        /// Focus is set before the index lookup, so the list gains focus even when the entity is
        /// filtered out. Array.IndexOf matches items with Equals.
        /// </summary>
        protected void SelectEntity(SecurityEntity entity, ListViewVirtualModeFiltered lv)
        {
            lv.Focus();
            // The index is a position among the filtered items. An entity hidden by the filter
            // gives -1 and is not selected.
            int index = Array.IndexOf(new System.Collections.ArrayList(lv.AllFilteredItems).ToArray(), entity);
            if (index == -1)
                return;
            lv.SelectedIndices.Add(index);
            lv.EnsureVisible(index);
        }
		#endregion

		/// <summary>
		/// Sets the enabled state of only Remove and Map; the other buttons are not touched here.
		/// </summary>
		protected void UpdateDisplay()
		{
			buttonRemove.Enabled = listViewMap.SelectedIndices.Count > 0;
			// Map is also enabled when a source item only has focus, but the click handler still
			// needs a selected source item, so nothing happens without one.
			buttonAdd.Enabled = ((listViewSource.SelectedIndices.Count > 0) && (listViewTarget.SelectedIndices.Count > 0))
				|| (listViewSource.FocusedItem != null && listViewTarget.SelectedIndices.Count > 0);
		}

		/// <summary>
		/// Unmaps every selected map row, then refreshes the buttons while selection events are
		/// muted.
		/// </summary>
		private void buttonRemove_Click(object sender, EventArgs e)
		{
			_isUpdating = true;
			RemoveItems(listViewMap.SelectedItems);
			UpdateDisplay();
			_isUpdating = false;
		}

		/// <summary>
		/// Each element is cast to string[] by the foreach, so the collection must hold only map
		/// rows. Each removed source group goes back to the end of the source list, unselected.
		/// </summary>
		private void RemoveItems(ICollection items)
		{
			var itemsToColapse = new List<string[]>();
			foreach (string[] item in items)
			{
				SecurityGroupsPair pair;
				if (_mappedPairs.TryGetValue(item[0], out pair))
				{
					_pairToLvi.Remove(pair);
					_mapping.Remove(pair);
					// A pair added on this page and removed again cancels out and leaves no entry.
					// A pair that existed before is marked Removed so the change is kept. Pairs
					// with no entry are left alone.
					if (_changes.ContainsKey(pair))
					{
						if (_changes[pair] != ModificationType.Added)
							_changes[pair] = ModificationType.Removed;
						else
							_changes.Remove(pair);
					}
					AddSecurityEntity(pair.SourceGroup, listViewSource, false);
				}
				// The row is removed even when no pair is found for its source name.
				itemsToColapse.Add(item);
				_mappedPairs.Remove(item[0]);
			}
			// Rows are collected first and removed afterwards, because the list being walked may
			// be the map list's own item collection.
			Utils.FreezePainting(listViewMap, true);
			foreach (string[] item in itemsToColapse)
			{
				listViewMap.RemoveItem(item);
			}
			Utils.FreezePainting(listViewMap, false);
		}

        /// <summary>
        /// Maps every selected source group to the one selected target. Example: with S1, S2 and S3
        /// selected and target T, three pairs S1→T, S2→T and S3→T are built and each is marked
        /// Added.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            if (listViewSource.SelectedIndices.Count <= 0)
                return;

            if (listViewTarget.SelectedIndices.Count <= 0)
                return;

            List<SecurityGroupsPair> pairsToAdd = new List<SecurityGroupsPair>();
            // The target list has MultiSelect off, so at most one target is selected and index 0
            // is the only one.
            SecurityEntity targetEntity = listViewTarget.SelectedItems[0] as SecurityEntity;
            if (targetEntity == null)
                throw new DEUnexpectedException();
            // All pairs are built before any is added, because AddPair removes source groups from
            // listViewSource and that would shift SelectedItems during the loop.
            for (int i = 0; i < listViewSource.SelectedIndices.Count; ++i)
            {
                SecurityEntity sourceEntity = listViewSource.SelectedItems[i] as SecurityEntity;
                if (sourceEntity == null)
                    throw new DEUnexpectedException();
                Group sourceGroup = sourceEntity as Group;
                Group targetGroup = targetEntity as Group;
                SecurityGroupsPair newPair = new SecurityGroupsPair(sourceGroup, targetGroup);
                pairsToAdd.Add(newPair);
            }

            for (int i = 0; i < pairsToAdd.Count; ++i)
                AddPair(pairsToAdd[i]);
        }

        /// <summary>
        /// Used by import, which has resolved the Group objects itself.
        /// </summary>
        private void AddPair(Group sourceGroup, Group targetGroup)
        {
            SecurityGroupsPair pair = new SecurityGroupsPair(sourceGroup, targetGroup);
            AddPair(pair);
        }

        /// <summary>
        /// Marks the pair Added whatever its earlier state. A pair that was present at Fill,
        /// removed and then mapped again is therefore Added, and a later removal deletes its entry.
        /// </summary>
        private void AddPair(SecurityGroupsPair pair)
        {
            _isUpdating = true;
            AddMapping(pair, true);
            _changes[pair] = ModificationType.Added;
            // The source group leaves the source list once it has a mapping; RemoveItems puts it
            // back.
            listViewSource.RemoveItem(pair.SourceGroup);
            UpdateDisplay();
            _isUpdating = false;
        }

        /// <summary>
        /// Passes listViewMap.AllItems instead of the selection, so every map row goes through
        /// RemoveItems.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
		{
			_isUpdating = true;
			RemoveItems(listViewMap.AllItems);
			UpdateDisplay();
			_isUpdating = false;
		}

		private void listViews_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Selection events raised while the lists are being changed in code are ignored; the
			// code that sets _isUpdating calls UpdateDisplay itself.
			if (_isUpdating)
				return;

			UpdateDisplay();
		}

		#region WizardPanel

		/// <summary>
		/// Delete does the same as the Remove button; other keys are ignored.
		/// </summary>
		private void listViewMap_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				_isUpdating = true;
				RemoveItems(listViewMap.SelectedItems);
				UpdateDisplay();
				_isUpdating = false;
			}
		}

		/// <summary>
		/// Fills and refreshes the page under a wait cursor. This is the only shown caller of Fill.
		/// </summary>
		public override void Start()
		{
			Cursor.Current = Cursors.WaitCursor;

			Fill();
			UpdateDisplay();

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// The page accepts any mapping, including an empty one.
		/// </summary>
		public override bool IsValid()
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Lays out the source and target lists side by side in a split container above the map
		/// list. It wires the filter boxes, column clicks, key handlers and each list's create-item
		/// delegate.
		/// </summary>
		private void InitializeComponent()
		{
			this.label5 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxSourceFilter = new System.Windows.Forms.TextBox();
			this.textBoxTargetFilter = new System.Windows.Forms.TextBox();
			this.textBoxMappedSourceTarget = new System.Windows.Forms.TextBox();
			this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.label4 = new System.Windows.Forms.Label();
			this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.listViewTarget = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderAllMembersName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.listViewSource = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderGroupMembersName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.listViewMap = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonSuggest = new System.Windows.Forms.Button();
			this.buttonImport = new System.Windows.Forms.Button();
			this.buttonExport = new System.Windows.Forms.Button();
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

			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.panel1.Controls.Add(this.splitContainer1);
			this.panel1.Location = new System.Drawing.Point(8, 10);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(504, 165);
			this.panel1.TabIndex = 0;


			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Name = "panel2";
			this.panel2.Controls.Add(this.label2);
			this.panel6.Location = new System.Drawing.Point(0, 23);
			this.panel2.Size = new System.Drawing.Size(0, 23);

			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Name = "panel3";
			this.panel3.Controls.Add(this.listViewSource);
			this.panel3.Location = new System.Drawing.Point(0, 20);
			this.panel3.Size = new System.Drawing.Size(0, 100);

			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Name = "panel4";
			this.panel4.Controls.Add(this.label3);
			this.panel4.Controls.Add(this.textBoxSourceFilter);
			this.panel4.Location = new System.Drawing.Point(0, 23);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel5.Name = "panel5";
			this.panel5.Controls.Add(this.label1);
			this.panel5.Size = new System.Drawing.Size(0, 23);

			this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel6.Name = "panel6";
			this.panel6.Controls.Add(this.listViewTarget);
			this.panel6.Location = new System.Drawing.Point(8, 20);
			this.panel6.Size = new System.Drawing.Size(504, 100);

			this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel7.Name = "panel7";
			this.panel7.Controls.Add(this.label5);
			this.panel7.Controls.Add(this.textBoxTargetFilter);
			this.panel7.Location = new System.Drawing.Point(0, 23);

			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";

			this.splitContainer1.Panel1.Controls.Add(this.panel4);
			this.splitContainer1.Panel1.Controls.Add(this.panel3);
			this.splitContainer1.Panel1.Controls.Add(this.panel2);

			this.splitContainer1.Panel2.Controls.Add(this.panel7);
			this.splitContainer1.Panel2.Controls.Add(this.panel6);
			this.splitContainer1.Panel2.Controls.Add(this.panel5);
			this.splitContainer1.Size = new System.Drawing.Size(500, 90);
			this.splitContainer1.SplitterDistance = 220;

			this.splitContainer1.TabIndex = 0;
			this.label5.Location = new System.Drawing.Point(2, 15);
			this.label5.Size = new System.Drawing.Size(40, 25);
			this.label5.Name = "label5";
			this.label5.TabIndex = 6;
			this.label5.Text = "F&ilter:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			this.label3.Location = new System.Drawing.Point(2, 15);
			this.label3.Size = new System.Drawing.Size(40, 20);
			this.label3.Name = "label3";
			this.label3.TabIndex = 2;
			this.label3.Text = "&Filter:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;


			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label9.Location = new System.Drawing.Point(8, 300);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 13);
			this.label9.Text = "Fil&ter:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			this.textBoxSourceFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSourceFilter.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxSourceFilter.Location = new System.Drawing.Point(43, 15);
			this.textBoxSourceFilter.Name = "textBoxSourceFilter";
			this.textBoxSourceFilter.Size = new System.Drawing.Size(150, 20);
			this.textBoxSourceFilter.TabIndex = 3;
			this.textBoxSourceFilter.TextChanged += new System.EventHandler(this.textBoxSourceFilter_TextChanged);

			this.textBoxTargetFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxTargetFilter.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxTargetFilter.Location = new System.Drawing.Point(43, 15);
			this.textBoxTargetFilter.Name = "textBoxTargetFilter";
			this.textBoxTargetFilter.Size = new System.Drawing.Size(150, 20);
			this.textBoxTargetFilter.TabIndex = 7;
			this.textBoxTargetFilter.TextChanged += new System.EventHandler(this.textBoxTargetFilter_TextChanged);

			this.textBoxMappedSourceTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxMappedSourceTarget.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.textBoxMappedSourceTarget.Location = new System.Drawing.Point(48, 300);
			this.textBoxMappedSourceTarget.Name = "textBoxMappedSourceTarget";
			this.textBoxMappedSourceTarget.Size = new System.Drawing.Size(208, 20);
			this.textBoxMappedSourceTarget.TextChanged += new System.EventHandler(this.textBoxMapFilter_TextChanged);

			this.columnHeader1.Text = "Source";
			this.columnHeader1.Width = 251;

			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 176);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(49, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Mapp&ed:";

			this.columnHeader2.Text = "Target";
			this.columnHeader2.Width = 249;


			this.listViewTarget.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewTarget.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
			this.listViewTarget.FullRowSelect = true;
			this.listViewTarget.HideSelection = false;
			this.listViewTarget.MultiSelect = false;
			this.listViewTarget.Name = "listViewTarget";
			this.listViewTarget.Location = new System.Drawing.Point(0, 0);
			this.listViewTarget.Size = new System.Drawing.Size(300, 100);
			this.listViewTarget.TabIndex = 5;
			this.listViewTarget.Tag = "textBoxTargetFilter";
			this.listViewTarget.UseCompatibleStateImageBehavior = false;
			this.listViewTarget.View = System.Windows.Forms.View.Details;
            this.listViewTarget.FilteringDelay = 100;
            this.listViewTarget.FilterText = "";
			this.listViewTarget.VirtualMode = true;
			this.listViewTarget.SetCreateListViewItemDelegate(CreateListViewItemForTgtLV);
			this.listViewTarget.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			this.listViewTarget.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewSource_KeyDown);
			this.listViewTarget.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewTarget_ColumnClick);


			this.columnHeaderAllMembersName.Text = "Name";
			this.columnHeaderAllMembersName.Width = 216;


			this.listViewSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewSource.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderGroupMembersName});
			this.listViewSource.FullRowSelect = true;
			this.listViewSource.HideSelection = false;
			this.listViewSource.Location = new System.Drawing.Point(0, 0);
			this.listViewSource.Name = "listViewSource";
			this.listViewSource.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewSource.TabIndex = 1;
			this.listViewSource.Tag = "textBoxSourceFilter";
			this.listViewSource.UseCompatibleStateImageBehavior = false;
			this.listViewSource.View = System.Windows.Forms.View.Details;
            this.listViewSource.FilteringDelay = 100;
            this.listViewSource.FilterText = "";
			this.listViewSource.VirtualMode = true;
			this.listViewSource.SetCreateListViewItemDelegate(CreateListViewItemForSrcLV);
			this.listViewSource.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			this.listViewSource.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewSource_KeyDown);
			this.listViewSource.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewSource_ColumnClick);

			this.columnHeaderGroupMembersName.Text = "Name";
			this.columnHeaderGroupMembersName.Width = 216;


			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "&Target groups:";


			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Name = "label2";
			this.label2.TabIndex = 0;
			this.label2.Text = "S&ource groups:";


			this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(520, 191);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 12;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);


			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(520, 32);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 8;
			this.buttonAdd.Text = "&Map";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);


			this.listViewMap.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listViewMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewMap.FullRowSelect = true;
			this.listViewMap.Location = new System.Drawing.Point(8, 192);
			this.listViewMap.Name = "listViewMap";
			this.listViewMap.Size = new System.Drawing.Size(504, 104);
			this.listViewMap.TabIndex = 11;
			this.listViewMap.UseCompatibleStateImageBehavior = false;
			this.listViewMap.View = System.Windows.Forms.View.Details;
			this.listViewMap.VirtualMode = true;
			this.listViewMap.SetCreateListViewItemDelegate(CreateListViewItemForMapLV);
			this.listViewMap.SelectedIndexChanged += new System.EventHandler(this.listViews_SelectedIndexChanged);
			this.listViewMap.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewMap_KeyDown);
			this.listViewMap.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewMap_ColumnClick);

			this.buttonClear.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClear.Location = new System.Drawing.Point(520, 215);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 23);
			this.buttonClear.TabIndex = 13;
			this.buttonClear.Text = "Remove &All";
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);


			this.buttonSuggest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSuggest.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSuggest.Location = new System.Drawing.Point(520, 55);
			this.buttonSuggest.Name = "buttonSuggest";
			this.buttonSuggest.Size = new System.Drawing.Size(75, 23);
			this.buttonSuggest.TabIndex = 9;
			this.buttonSuggest.Text = "&Suggest";
			this.buttonSuggest.Click += new System.EventHandler(this.buttonSuggest_Click);


			this.buttonImport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonImport.Location = new System.Drawing.Point(520, 241);
			this.buttonImport.Name = "buttonImport";
			this.buttonImport.Size = new System.Drawing.Size(75, 23);
			this.buttonImport.TabIndex = 14;
			this.buttonImport.Text = "Im&port...";
			this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);


			this.buttonExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonExport.Location = new System.Drawing.Point(520, 267);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(75, 23);
			this.buttonExport.TabIndex = 15;
			this.buttonExport.Text = "E&xport...";
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);


			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.listViewMap);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.textBoxMappedSourceTarget);
			this.Controls.Add(this.buttonImport);
			this.Controls.Add(this.buttonExport);
			this.Controls.Add(this.buttonSuggest);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.label4);
			this.Name = "DeployWizardPanelGroupsMapping";
			this.Size = new System.Drawing.Size(600, 326);
			this.Controls.Add(this.panel1);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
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
		/// Sorts the map list by the ToString text of the clicked column. Example: the first click
		/// on column 1 stores Descending, a second click on it flips to Ascending, column 0 then
		/// starts at Descending, and clicking column 1 again restores Ascending. Errors are
		/// swallowed, leaving the list as it was.
		/// </summary>
		private void listViewMap_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				listViewMap.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));
				// The first time a column is used it defaults to Descending. Clicking the same
				// column again flips the order, while switching to a column reuses the order last
				// stored for that column.
				if (!_columnNumberToSortOrderMapping.ContainsKey(e.Column))
					_columnNumberToSortOrderMapping[e.Column] = SortOrder.Descending;
				if (_lastOrderedColumn == e.Column)
				{
					if (_columnNumberToSortOrderMapping[e.Column] == SortOrder.Ascending)
						_columnNumberToSortOrderMapping[e.Column] = SortOrder.Descending;
					else
						_columnNumberToSortOrderMapping[e.Column] = SortOrder.Ascending;
				}
				((TalnelioStringComparer)listViewMap.ListViewItemSorter).SortOrder = _columnNumberToSortOrderMapping[e.Column];
				_lastOrderedColumn = e.Column;
				listViewMap.SortVirtualList();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sorts the target list by the ToString text of the clicked column. Errors are swallowed,
		/// leaving the list unchanged.
		/// </summary>
		private void listViewTarget_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				listViewTarget.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));
				// One toggle is shared by all columns of this list, so each click flips the order
				// whichever column was clicked.
				if (_lastTargetSortOrder == SortOrder.Ascending)
					_lastTargetSortOrder = SortOrder.Descending;
				else
					_lastTargetSortOrder = SortOrder.Ascending;
				((TalnelioStringComparer)listViewTarget.ListViewItemSorter).SortOrder = _lastTargetSortOrder;
				listViewTarget.SortVirtualList();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Uses its own toggle, apart from the target list's, and likewise swallows sort errors.
		/// </summary>
		private void listViewSource_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				listViewSource.ListViewItemSorter = new TalnelioStringComparer(e.Column, typeof(object).GetMethod("ToString"));
				if (_lastSourceSortOrder == SortOrder.Ascending)
					_lastSourceSortOrder = SortOrder.Descending;
				else
					_lastSourceSortOrder = SortOrder.Ascending;
				((TalnelioStringComparer)listViewSource.ListViewItemSorter).SortOrder = _lastSourceSortOrder;
				listViewSource.SortVirtualList();

			}
			catch
			{
			}
		}

		/// <summary>
		/// Asks the mapping to extend itself with suggested pairs. The loop then runs over _mapping
		/// even if the suggestion failed and was only logged.
		/// </summary>
		private void buttonSuggest_Click(object sender, EventArgs e)
		{
			try
			{
				var itemsToCheck = _deployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);
				var sourceGroups = _sourceSecurity.GetMappingGroups(itemsToCheck, true);
				var targetGroups = _deployOptions.GetTargetGroups();
				_mapping.GenerateSuggestion(sourceGroups, targetGroups);
			}
			catch (Exception exc)
			{
				Log.WriteLine(LogLevel.ERR, this, "Failed generating suggestion for group mapping", exc);
			}
			Utils.FreezePainting(listViewMap, true);
			Utils.FreezePainting(listViewSource, true);
			// AddPair reaches AddMapping, which finds each pair already in _mapping and does not
			// add it, so this enumeration is not changed while it runs.
			foreach (SecurityGroupsPair newPair in _mapping)
			{
				// Only suggested pairs that are new to this page, or that were removed earlier,
				// are added. Pairs already tracked are not added twice.
				if (!_changes.ContainsKey(newPair) || _changes[newPair] == ModificationType.Removed)
					AddPair(newPair);
			}
			Utils.FreezePainting(listViewSource, false);
			Utils.FreezePainting(listViewMap, false);
		}

		/// <summary>
		/// Lets the user pick an XML file and reports the count of imported pairs. Both 0 and -1
		/// are shown as "No".
		/// </summary>
		private void buttonImport_Click(object sender, EventArgs e)
		{
			string filename;
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = "XML Files (*.xml)|*.xml";
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				filename = dlg.FileName;
			}
			var result = ImportMapping(filename);
			MessageBoxManager.Instance.Show(this, "NewMappingsImported", result <= 0 ? "No" : result.ToString());
		}
		/// <summary>
		/// Reads each Pair element's Source and Target attributes and matches the trimmed text
		/// exactly against display names. It returns the count of pairs it added.
		/// </summary>
		internal int ImportMapping(string filename)
		{
			// A missing name or file returns -1, while a file with nothing usable returns 0. The
			// caller shows both as "No".
			if (string.IsNullOrEmpty(filename)) return -1;
			if (!System.IO.File.Exists(filename)) return -1;
			int succeeded = 0;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(filename);
				var itemsToCheck = _deployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);
				List<Group> sourceGroups = (List<Group>)_sourceSecurity.GetMappingGroups(itemsToCheck);
				GroupCollection targetGroups = _deployOptions.GetTargetGroups();
				// Display names are keys, so when two groups share a display name the later one
				// wins.
				Dictionary<string, Group> sourceGroupsByDisplay = new Dictionary<string, Group>(sourceGroups.Count);
				Dictionary<string, Group> targetGroupsByDisplay = new Dictionary<string, Group>(targetGroups.Count);

				foreach (Group group in sourceGroups)
				{
					string display = _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(group);
					sourceGroupsByDisplay[display] = group;
				}
				foreach (Group group in targetGroups)
				{
					string display = _targetSecurityVisualManager.GetGroupMappingEntityDisplayName(group);
					targetGroupsByDisplay[display] = group;
				}
				if (_unreadMappings == null)
					_unreadMappings = new Dictionary<string, string>();
				bool mappedAlready = false;
				bool overwriteExisting = false;
				// The XPath takes Pair elements at any depth under any GroupMapping element, the
				// shape SaveMapping writes: a GroupMapping root with Pair children.
				foreach (XmlNode node in doc.SelectNodes("//GroupMapping//Pair"))
				{
					string ss = "[UNKNOWN]";
					string ts = "[UNKNOWN]";
					try
					{
						XmlElement elem = node as XmlElement;
						if (elem == null)
							continue;
						ss = elem.GetAttribute("Source").Trim();
						ts = elem.GetAttribute("Target").Trim();
						Group sourceGroup;
						if (!sourceGroupsByDisplay.TryGetValue(ss, out sourceGroup))
						{
							// Pairs whose source or target cannot be resolved are kept so that a
							// later export writes them back out instead of losing them.
							_unreadMappings[ss] = ts;
							continue;
						}
						// After the user has declined to overwrite once, every later pair for an
						// already mapped source is skipped before its target is even looked up.
						if (mappedAlready && !overwriteExisting && _mapping.IsMapped(sourceGroup))
							continue;
						Group targetGroup;
						if (!targetGroupsByDisplay.TryGetValue(ts, out targetGroup))
						{
							// A target text equal to the placeholder's Name maps to CreateNewGroup
							// even though the lookup built above has no entry for it.
							if (ts == SecurityGroupsMapping.CreateNewGroup.Name)
							{
								targetGroup = SecurityGroupsMapping.CreateNewGroup;
							}
							else
							{
								_unreadMappings[ss] = ts;
								continue;
							}
						}
						if (_mapping.IsMapped(sourceGroup))
						{
							if (!mappedAlready)
							{
								// The question is asked at most once per import. Delta migration
								// and auto-commit overwrite without asking.
								if (Talnelio.Common.Options.OptionDeployAsDeltaMigration || Talnelio.Common.Utils.AutoCommit) overwriteExisting = true;
								else overwriteExisting = MessageBoxManager.Instance.Show(this, "GroupsMapping.OverwriteExisting") == DialogResult.Yes;
								mappedAlready = true;
							}
							if (!overwriteExisting)
								continue;
							// The existing pair is removed from the mapping, from the map list and
							// from both lookups, and its source goes back to the source list.
							// AddPair below then removes it from the source list again.
							var mapped = _mapping.GetPair(sourceGroup, _mapping.GetTarget(sourceGroup));
							_mapping.Remove(mapped);
							_changes[mapped] = ModificationType.Removed;
							if (_pairToLvi.Contains(mapped))
							{
								var lviItem = FindItemInLVM(mapped);
								listViewMap.RemoveItem(lviItem);
								_pairToLvi.Remove(mapped);
								_mappedPairs.Remove(_sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(mapped.SourceGroup));
							}
							AddSecurityEntity(sourceGroup, listViewSource, false);
						}
						var newPair = new SecurityGroupsPair(sourceGroup, targetGroup);
						// Only pairs that do not already have a similar pair in the mapping are
						// counted. The count is what the import message reports.
						if (!_mapping.ContainsSimilar(newPair))
						{
							succeeded++;
							// AddPair marks the pair Added and removes its source group from the
							// source list.
							AddPair(sourceGroup, targetGroup);
						}
					}
					catch (Exception ex)
					{
						// One bad pair is logged and the loop moves on to the next.
						Log.WriteLine(LogLevel.ERR, this, "Failed adding group mapping:\n{0}\n{1}", ss, ts, ex);
					}
				}
				Log.WriteLine(LogLevel.ERR, this, "Group mapping imported successfully from file '{0}'.", filename);
			}
			catch (Exception ex)
			{
				// Reached when the file cannot be loaded or the group lookups fail. The method
				// then returns the count reached so far, which is 0 if the failure came before the
				// loop.
				MessageBoxManager.Instance.Show(this, "GroupsMapping.CantImport");
				Log.WriteLine(LogLevel.ERR, this, "Failed importing group mapping from file '{0}'", filename, ex);
			}
			return succeeded;
		}

		/// <summary>
		/// Finds the map row whose two columns equal the pair's display names, ignoring case. It
		/// returns null when no row matches.
		/// </summary>
		private string[] FindItemInLVM(SecurityGroupsPair pair)
		{
			var pairSource = _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(pair.SourceGroup);
			var pairTarget = _targetSecurityVisualManager.GetGroupMappingEntityDisplayName(pair.TargetGroup);
			foreach (string[] item in listViewMap.AllItems)
			{
				if (string.Compare(item[0], pairSource, true) != 0) continue;
				if (string.Compare(item[1], pairTarget, true) != 0) continue;
				return item;
			}
			return null;
		}

		/// <summary>
		/// Asks for a file name and reports how many pairs were written. Any failure shows a
		/// message and is logged.
		/// </summary>
		private void buttonExport_Click(object sender, EventArgs e)
		{
			string filename;
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = "XML Files (*.xml)|*.xml";
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				filename = dlg.FileName;
			}
			int succeeded = 0;
			try
			{
				succeeded = SaveMapping(filename, succeeded);
				Log.WriteLine(LogLevel.ERR, this, "Group mapping exported successfully to file '{0}'.", filename);
				MessageBoxManager.Instance.Show(this, "MappingExported", succeeded);
			}
			catch (Exception ex)
			{
				MessageBoxManager.Instance.Show(this, "GroupsMapping.CantExport");
				Log.WriteLine(LogLevel.ERR, this, "Failed exporting groups mapping to file '{0}'", filename, ex);
			}
		}

		/// <summary>
		/// succeeded is the starting count, and the return value adds one for each Pair element
		/// written. The file is replaced by a GroupMapping root holding one Pair per source name.
		/// </summary>
		public int SaveMapping(string filename, int succeeded)
		{
			var mappingToSave = new Dictionary<string, string>();
			foreach (KeyValuePair<SecurityGroupsPair, ModificationType> keyValuePair in _changes)
			{
				// Pairs marked Removed are not written. Pairs marked NoModification or Added are
				// written.
				if (keyValuePair.Value == ModificationType.Removed)
					continue;
				SecurityGroupsPair key = keyValuePair.Key;
				string sourceDisplay = _sourceSecurityVisualManager.GetGroupMappingEntityDisplayName(key.SourceGroup);
				string targetDisplay = _targetSecurityVisualManager.GetGroupMappingEntityDisplayName(key.TargetGroup);
				// The key is the source display name, so when two tracked pairs share a source
				// name the one enumerated later wins.
				mappingToSave[sourceDisplay] = targetDisplay;
			}
			if (_unreadMappings != null)
			{
				foreach (var keyValuePair in _unreadMappings)
				{
					// Pairs resolved on this page take precedence over unread ones with the same
					// source name, including when the stored name matches only in lower case.
					if (keyValuePair.Key == null) continue;
					if (mappingToSave.ContainsKey(keyValuePair.Key)) continue;
					// Example: an unread "Members" is skipped when a resolved pair already exists
					// under "members".
					if (mappingToSave.ContainsKey(keyValuePair.Key.ToLower())) continue;
					mappingToSave[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("GroupMapping");
			foreach (KeyValuePair<string, string> keyValuePair in mappingToSave)
			{
				try
				{
					XmlElement elem = doc.CreateElement("Pair");
					elem.SetAttribute("Source", keyValuePair.Key);
					elem.SetAttribute("Target", keyValuePair.Value);
					root.AppendChild(elem);
					succeeded++;
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.ERR, this, "Failed adding group mapping:\n{0}\n{1}", keyValuePair.Key,
						keyValuePair.Value, ex);
				}
			}
			// The root is attached after all pairs are added, so a pair that failed to append is
			// simply missing from the file.
			doc.AppendChild(root);
			doc.Save(filename);
			return succeeded;
		}

		/// <summary>
		/// Handles Ctrl+A for both the source and target lists by selecting index 0 up to the
		/// filtered count minus one.
		/// </summary>
		private void listViewSource_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				var listView = sender as ListViewVirtualModeFiltered;
				if (listView == null) return;
				// Ctrl+A selects only the items that pass the current filter.
				for (var i = 0; i < listView.AllFilteredItems.Count; i++)
				{
					listView.SelectedIndices.Add(i);
				}
			}
		}

		/// <summary>
		/// The filter boxes lower-case their input, so the filter text set here and in the two
		/// handlers below is always lower case.
		/// </summary>
		private void textBoxTargetFilter_TextChanged(object sender, EventArgs e)
		{
			listViewTarget.FilterText = textBoxTargetFilter.Text;
		}

		private void textBoxSourceFilter_TextChanged(object sender, EventArgs e)
		{
			listViewSource.FilterText = textBoxSourceFilter.Text;
		}

		private void textBoxMapFilter_TextChanged(object sender, EventArgs e)
		{
			listViewMap.FilterText = textBoxMappedSourceTarget.Text;
		}
	}
}
