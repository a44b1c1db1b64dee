/*
 * Builds a wizard panel where the user pairs each role of the source security with one or more
 * roles of the target item, and records every pairing as a RoleToSPRolesEntryBase entry. The
 * constructor fills three lists through FillForm: unmapped source roles, checkable target roles
 * and mapped pairs. It then replays the matching entries of the incoming mapping through
 * AddMapping. Map, Remove, the drop-down checked list, Edit roles and Import all work on shared
 * state: the private _mapping copy, the _changes dictionary that tags entries Added, Update,
 * Delete or None, and paired lookup dictionaries that tie roles, entries, list rows and combo
 * boxes together. FillForm must run before any entry is added, because AddMapping only shows an
 * entry whose source role already has a row. Export writes the non-deleted entries of _changes,
 * plus imported pairs that could not be resolved, to an XML file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.License;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Windows;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Wizards
{
  /// <summary>
  /// Each mapped row in listViewMapped owns one entry and one embedded combo box; the combo accepts
  /// no typing and serves only to open the shared checkedListSPRoles, which writes that entry's
  /// target roles back when it loses focus.
  /// </summary>
  public class DeployWizardPanelRolesMapping : WizardPanel {
    /// <summary>
    /// Pending state per entry, exposed through Changes; a removed entry stays here tagged Delete,
    /// unless it was Added in this session, in which case it is dropped.
    /// </summary>
    private readonly Dictionary<RoleToSPRolesEntryBase, ModificationType> _changes = new Dictionary<RoleToSPRolesEntryBase, ModificationType>();
    /// <summary>
    /// Target role to its row in listViewSPRoles; _lvitoSPRole below holds the reverse direction.
    /// </summary>
    private readonly Dictionary<SecurityRole, ListViewItem> _sproleToLVI = new Dictionary<SecurityRole, ListViewItem>();
    /// <summary>
    /// Source role to its row in the unmapped list listViewRoles; _lvipToRole below holds the
    /// reverse direction.
    /// </summary>
    private readonly Dictionary<SecurityRole, ListViewItem> _roleToLvip = new Dictionary<SecurityRole, ListViewItem>();
    /// <summary>
    /// Entry to its row in listViewMapped, with _lviToEntry as the reverse.
    /// </summary>
    private readonly Dictionary<RoleToSPRolesEntryBase, ListViewItem> _entryToLVI = new Dictionary<RoleToSPRolesEntryBase, ListViewItem>();
    /// <summary>
    /// Combo to the mapped row it is embedded in, with _lviToCombo as the reverse.
    /// </summary>
    private readonly Dictionary<ComboBox, ListViewItem> _comboToLVI = new Dictionary<ComboBox, ListViewItem>();
    private readonly Dictionary<ListViewItem, SecurityRole> _lvitoSPRole = new Dictionary<ListViewItem, SecurityRole>();
    private readonly Dictionary<ListViewItem, SecurityRole> _lvipToRole = new Dictionary<ListViewItem, SecurityRole>();
    private readonly Dictionary<ListViewItem, RoleToSPRolesEntryBase> _lviToEntry = new Dictionary<ListViewItem, RoleToSPRolesEntryBase>();
    private readonly Dictionary<ListViewItem, ComboBox> _lviToCombo = new Dictionary<ListViewItem, ComboBox>();
    /// <summary>
    /// Index in checkedListSPRoles to the target role shown there, with _sproleToClvi as the
    /// reverse; indexes come from FindStringExact, because the list is sorted and its order differs
    /// from insertion order.
    /// </summary>
    private readonly Dictionary<int, SecurityRole> _clvitoSPRole = new Dictionary<int, SecurityRole>();
    private readonly Dictionary<SecurityRole, int> _sproleToClvi = new Dictionary<SecurityRole, int>();
    /// <summary>
    /// Url of the source item whose entries this panel edits; General, in any case, means the first
    /// source item is used instead of a lookup.
    /// </summary>
    private readonly string _sourceItemUrl;
    /// <summary>
    /// When set and neither delta migration nor auto-commit is on, Import keeps existing entries
    /// without asking.
    /// </summary>
    private readonly bool _isFinishedButtonClicked;

    /// <summary>
    /// Working copy built from the source and target security only; it gets entries from the
    /// constructor, Map and Import.
    /// </summary>
    private readonly PermissionMapping _mapping;
    private readonly InfoItem _targetItem;
    private readonly InfoStoreSecurity _sourceSecurity;
    private readonly InfoStoreSecurity _targetSecurity;
    private InfoStoreSecurityVisualManager _sourceSecurityVisual;
    /// <summary>
    /// Imported pairs whose target names matched no known role, keyed case-insensitively by source
    /// name, so that SaveMapping can write them back.
    /// </summary>
    private Dictionary<string, string> _unreadMappings;
    /// <summary>
    /// Mapped row whose combo opened the checked list last; checkedListSPRoles_Leave writes into
    /// its entry.
    /// </summary>
    private ListViewItem _selectedLVIEntry;
    /// <summary>
    /// Count of checked rows in listViewSPRoles kept by listViewSPRoles_ItemCheck; Map is enabled
    /// only while it is above zero.
    /// </summary>
    private int _numSelectedPermissions;
    /// <summary>
    /// Entry type the target security reports for the target item, passed to every entry created
    /// here.
    /// </summary>
    private readonly Type _entriesType;
    private readonly InfoItemCollection _sourceItems;

    private readonly StartEditRolesCommand _editRolesCommand;
    private readonly DeployItemsOptions _options;

    /// <summary>
    /// Copies only the source and target security of the incoming mapping into a fresh _mapping,
    /// then clones each incoming role-to-roles entry that is marked for deployment and whose source
    /// url matches sourceItemUrl case-insensitively, and adds the clone.
    /// </summary>
    public DeployWizardPanelRolesMapping(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, 
      DeployItemsOptions options, bool isFinishedButtonClicked, string sourceItemUrl)
    {
      _sourceItemUrl = sourceItemUrl;
      _isFinishedButtonClicked = isFinishedButtonClicked;
      InitializeComponent();
      // The combo of a mapped row shows only while its row is selected.
      listViewMapped.ShowControlOnlyWhenSelected = true;

      _sourceSecurity = mapping.SourceSecurity;
      _targetSecurity = mapping.TargetSecurity;
      _mapping = new PermissionMapping(mapping.SourceSecurity, mapping.TargetSecurity);
      _sourceItems = sourceItems;
      _targetItem = targetItem;
      // Gives FillForm the display names of source roles; disposed in Dispose.
      _sourceSecurityVisual = _sourceSecurity.CreateVisualManager();
      _entriesType = _targetSecurity.GetPermissionsItemType(_targetItem);

      InfoStoreVisualManager ivm = _sourceSecurity.InfoStore.CreateVisualManager();

      InfoItem sourceItem;
      // Resolves the source item for the edit-roles command: General takes the first source item,
      // an SPS2003InfoStore looks up a site by url, and any other store is indexed by url.
      if (string.Compare(sourceItemUrl, "General", true) == 0)
      {
        //This is an upgrade from upper level, no need to find correct object
        sourceItem = sourceItems[0];
      }
      else if (_sourceSecurity.InfoStore is SPS2003InfoStore)
      {
        sourceItem = ((SPS2003InfoStore) _sourceSecurity.InfoStore).GetInfoItemByUrlAndType(sourceItemUrl, typeof(SPS2003Site));
      }
      else
      {
        sourceItem = _sourceSecurity.InfoStore[sourceItemUrl];
      }

      //Hide Break inheritance and strict if target is not sharepoint
      if (_targetItem.InfoStore.InfoStoreType != InfoStoreType.SPS2003)
      {
        checkBreakInheritance.Visible = false;
        checkIsStrict.Visible = false;
      }

      // Built with the incoming mapping, not the _mapping copy; UpdateButtons later sets the
      // button's state again from AllowCustomizedRoles.
      _editRolesCommand = new StartEditRolesCommand(ivm, mapping, sourceItem);
      buttonEditRules.Enabled = _editRolesCommand.Enabled;
      _options = options;

      // FillForm must come first so that AddMapping finds each source role's row in _roleToLvip.
      FillForm();
      SecurityRoleCollection targetRoles = GetTargetRoles();

      foreach (PermissionMappingEntry entry in mapping)
      {
        if (entry is RoleToSPRolesEntryBase && entry.UseInDeployProcess && string.Compare(entry.SourceItemUrl, _sourceItemUrl, true) == 0)
        {
          // The clone, not the incoming entry, gets its roles replaced with the current target
          // roles, is stored in _changes and is added to _mapping.
          PermissionMappingEntry pme = (PermissionMappingEntry) entry.Clone();

          if (pme is RoleToSPRolesEntryBase) ((RoleToSPRolesEntryBase) pme).ReplaceRolesInEntry(targetRoles);
          // Passing true as the last argument means AddMapping returns None, Update or Delete
          // here, never Added.
          _changes[(RoleToSPRolesEntryBase) pme] = AddMapping((RoleToSPRolesEntryBase)pme, targetRoles, true, true);
        }
      }

      // The check boxes take the incoming mapping's flags, overriding the designer default in
      // which break inheritance starts checked.
      checkIsStrict.Checked = mapping.IsStrict;
      checkBreakInheritance.Checked = mapping.BreakInheritance;

      UpdateView();
    }

    /// <summary>
    /// Returns the target item's security roles or, when there are none, placeholder roles for the
    /// site template's language and associated features, with 1033 as the language when no template
    /// is found.
    /// </summary>
    private SecurityRoleCollection GetTargetRoles()
    {
      IEnumerable<SecurityRole> targetRoles = _targetSecurity.GetItemSecurityRoles(_targetItem);
      if (targetRoles == null || !targetRoles.Any())
      {
        SPS2003SiteTemplate template = GetSiteTemplate();
        int lcid = (template == null ? 1033 : (int)template.LanguageID);
        targetRoles = _targetSecurity.GetDummyItemSecurityRoles(lcid, _targetItem, template == null ? null : template.AssociatedSiteFeatures);
      }

      return new SecurityRoleCollection(targetRoles);
    }

    /// <summary>
    /// Disposes the visual manager made in the constructor and clears the field, so a second call
    /// skips it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_sourceSecurityVisual != null)
        {
          _sourceSecurityVisual.Dispose();
          _sourceSecurityVisual = null;
        }
        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Rebuilds the source list and both target lists from scratch; hidden role definitions never
    /// appear as sources, and WebApplication role definitions never appear as targets.
    /// </summary>
    private void FillForm()
    {
      _roleToLvip.Clear();
      _lvipToRole.Clear();
      listViewRoles.Items.Clear();

      InfoItem sourceItem;
      // Same source item lookup as in the constructor, repeated because FillForm stands on its
      // own.
      if (string.Compare(_sourceItemUrl, "General", true) == 0)
      {
        //This is an upgrade from upper level, no need to find correct object
        sourceItem = _sourceItems[0];
      }
      else if (_sourceSecurity.InfoStore is SPS2003InfoStore)
      {
        sourceItem = ((SPS2003InfoStore)_sourceSecurity.InfoStore).GetInfoItemByUrlAndType(_sourceItemUrl, typeof(SPS2003Site));
      }
      else
      {
        sourceItem = _sourceSecurity.InfoStore[_sourceItemUrl];
      }

      foreach (SecurityRole role in _sourceSecurity.GetRoles(sourceItem))
      {
        // Hidden SPRoleDefinition roles are left out, so they can never be mapped on this panel.
        if (!(role is SPRoleDefinition) || !((SPRoleDefinition)role).Hidden)
        {
          var lvip = new ListViewItem(_sourceSecurityVisual.GetSecurityRoleDisplayName(role));
          listViewRoles.Items.Add(lvip);
          _roleToLvip[role] = lvip;
          _lvipToRole[lvip] = role;
        }
      }

      _sproleToLVI.Clear();
      _lvitoSPRole.Clear();
      listViewSPRoles.Items.Clear();

      // Uses GetRoles, while GetTargetRoles uses GetItemSecurityRoles; both fall back to
      // placeholder roles for the site template.
      SecurityRoleCollection targetRoles = _targetSecurity.GetRoles(_targetItem);

      if (targetRoles == null || targetRoles.Count == 0)
      {
        SPS2003SiteTemplate template = GetSiteTemplate();
        int lcid = (template == null ? 1033 : (int)template.LanguageID);
        targetRoles = new SecurityRoleCollection(_targetSecurity.GetDummyItemSecurityRoles(lcid, _targetItem, template == null ? null : template.AssociatedSiteFeatures).ToArray());
      }
      // For the listed source store types, Create New Role is offered unless the target is a
      // taxonomy site.
      if ((_sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Fx2DaSite
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.NewDa
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Sp2013ProfilesSite
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Sp2013TaxonomySite
       || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Fx3DaSite)
       && _targetSecurity.InfoStore.InfoStoreType != InfoStoreType.Sp2013TaxonomySite)
      {
        //Add "Create New Role" item
        targetRoles.Add(RoleToNewSPRolesEntry.CreateNewRole);
      }
      else
      {
        // The cast requires the target item to be a CompositeInfoItem; a folder is replaced by its
        // parent site before the check.
        CompositeInfoItem targetDocServer = (CompositeInfoItem) _targetItem;
        if (targetDocServer is SPS2003Folder) targetDocServer = ((SPS2003Folder)targetDocServer).GetParentSite();
        if (targetDocServer == null || targetDocServer is SPS2003RootWss || targetDocServer is SPS2003VirtualServer)
        {
          // Skips composite source items set to deploy as SPS2003Wss. The first other item adds
          // Create New Role once, and the loop stops there. If every item is such a composite,
          // nothing is added.
          foreach (InfoItem item in _sourceItems)
          {
            if (item is CompositeInfoItem)
            {
              CompositeInfoItem doc = item as CompositeInfoItem;
              if (_options[doc].TargetType == typeof(SPS2003Wss)) continue;
              //Add "Create New Role" item
              targetRoles.Add(RoleToNewSPRolesEntry.CreateNewRole);
            } 
            else
            {
             //Add "Create New Role" item
              targetRoles.Add(RoleToNewSPRolesEntry.CreateNewRole);
            }
            break;
          }
        }
      }

      foreach (SecurityRole role in targetRoles)
      {
        if (!(role is SPRoleDefinition) || ((SPRoleDefinition)role).Type != SPRoleType.WebApplication)
        {
          var lvip = new ListViewItem(role.DisplayName);
          listViewSPRoles.Items.Add(lvip);

          // Both target lists get the same display names; the checked list sorts itself.
          checkedListSPRoles.Items.Add(role.DisplayName);
          _sproleToLVI[role] = lvip;
          _lvitoSPRole[lvip] = role;
        }
      }

      _clvitoSPRole.Clear();
      foreach (SecurityRole role in targetRoles)
      {
        // Recovers each role's position in the sorted checked list by exact display name.
        int index = checkedListSPRoles.FindStringExact(role.DisplayName);
        _clvitoSPRole[index] = role;
        _sproleToClvi[role] = index;
      }
    }

    /// <summary>
    /// Finds the site template for this panel's deployment options. For a specific url, it uses the
    /// first item of _options.Items whose nearest ancestor that does not inherit security, itself
    /// included, has that url; with no such item, it uses the looked-up source item. For General,
    /// it uses the first item. Returns null when no options are found.
    /// </summary>
    private SPS2003SiteTemplate GetSiteTemplate()
    {
      InfoItem rootItem = _options.Items[0];
      InfoItem curItem;
      SPS2003SiteTemplate template;

      if (string.Compare(_sourceItemUrl, "General", true) != 0)
      {
        curItem = _sourceSecurity.InfoStore[_sourceItemUrl];
        foreach (InfoItem item in _options.Items)
        {
          InfoItem parent = item;
          while (parent.InheritSecurity) parent = parent.Parent;
          if (parent.Url == _sourceItemUrl)
          {
            curItem = item;
            break;
          }
        }
      }
      else
      {
        curItem = rootItem;
      }

      template = null;
      if (curItem != null)
      {
        CompositeDeploymentOptions options = _options[curItem as CompositeInfoItem];
        if (options != null)
        {
          // Order: the options' own Template, then its GetSiteTemplate(), then the root item's
          // Template, then the root's GetSiteTemplate().
          if (options.Template == null)
          {
            template = options.GetSiteTemplate();
            if (template == null)
            {
              CompositeDeploymentOptions rootOptions = _options[rootItem as CompositeInfoItem];
              if (rootOptions != null && rootOptions.Template != null) template = rootOptions.Template;
              else if (rootOptions != null) template = rootOptions.GetSiteTemplate();
            }
          }
          else template = options.Template;
        }
      }

      return template;
    }

    private void UpdateView()
    {
      listViewSPRoles.Visible = true;
      listViewRoles.Visible = true;
      UpdateButtons();
    }

    private void UncheckAll()
    {
      foreach (ListViewItem item in listViewSPRoles.Items)
      {
        item.Checked = false;
      }
    }

    private void UpdateButtons()
    {
      // Remove needs a selected mapped row; Map needs a selected source role and at least one
      // checked target role.
      buttonRemove.Enabled = listViewMapped.SelectedItems.Count > 0;
      buttonAdd.Enabled = (listViewRoles.SelectedItems.Count > 0 && _numSelectedPermissions > 0);
      buttonEditRules.Enabled = _sourceSecurity.AllowCustomizedRoles;
    }

    private void listViewSPRoles_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // ItemCheck fires before the state changes, so NewValue keeps the count in step.
      if (e.NewValue == CheckState.Checked) _numSelectedPermissions++;
      else _numSelectedPermissions--;

      UpdateView();
    }

    private void listViewMapped_SelectedIndexChanged(object sender, EventArgs e)
    {
      UpdateView();

      // Hides every combo and then shows only the selected row's one, so at most one combo is
      // visible.
      foreach (ComboBox box in _lviToCombo.Values)
      {
        box.Visible = false;
      }

      if (listViewMapped.SelectedItems.Count > 0)
      {
        _lviToCombo[listViewMapped.SelectedItems[0]].Visible = true;
      }
    }

    private void listViewRoles_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (listViewRoles.SelectedItems.Count == 0) return;
      SecurityRole role;
      // UpdateView runs only when the selected row maps to a known role.
      if (!_lvipToRole.TryGetValue(listViewRoles.SelectedItems[0], out role) || role == null) return;

      UpdateView();
    }

    /// <summary>
    /// Combos ignore typing and their own drop-down shrinks to one pixel when opened; opening one
    /// only triggers combo_DropDown.
    /// </summary>
    private ComboBox CreateComboBox()
    {
      var combo = new ComboBox();
      combo.DropDown += combo_DropDown;
      combo.KeyPress += combo_KeyPress;
      combo.KeyDown += combo_KeyDown;
      combo.Width = listViewMapped.Columns[1].Width + 1;
      combo.DropDownStyle = ComboBoxStyle.DropDown;
      combo.ItemHeight = 1;
      combo.IntegralHeight = false;
      combo.Visible = false;

      return combo;
    }

    private static void combo_KeyPress(object sender, KeyPressEventArgs e)
    {
      e.Handled = true;
    }

    private static void combo_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Shows the shared checkedListSPRoles just below the combo instead of a real drop-down,
    /// checked for the roles already in the row's entry.
    /// </summary>
    private void combo_DropDown(object sender, EventArgs e)
    {
      var combo = sender as ComboBox;
      if (combo == null) return;
      combo.DropDownHeight = 1;

      _selectedLVIEntry = _comboToLVI[combo];
      RoleToSPRolesEntryBase selectedEntry = _lviToEntry[_selectedLVIEntry];

      Control curControl = this;
      int xOffset = 0, yOffset = 0;
      // Sums Left and Top of this panel and each parent until it reaches a form or a control
      // without a parent, and the list is moved into that control. Example: panel at (10, 40)
      // inside a host at (5, 5) on the form gives offsets (15, 45).
      while (curControl != null && curControl.Parent != null && !(curControl is Form))
      {
        xOffset += curControl.Left;
        yOffset += curControl.Top;
        curControl = curControl.Parent;
      }

      checkedListSPRoles.Parent = curControl;
      checkedListSPRoles.BringToFront();

      // Checks from a previous opening are cleared before the entry's own roles are checked.
      ClearCheckList(checkedListSPRoles);

      for (int i = 0; i < checkedListSPRoles.Items.Count; i++)
      {
        SecurityRole role = _clvitoSPRole[i];

        if (selectedEntry.TargetRoles.Contains(role))
          checkedListSPRoles.SetItemChecked(i, true);
      }

      checkedListSPRoles.Left = xOffset + listViewMapped.Left + combo.Left + 2;
      checkedListSPRoles.Width = combo.Width;
      checkedListSPRoles.Top = yOffset + listViewMapped.Top + combo.Top + combo.Height + 2;
      // Selecting the first item gives the keyboard a starting point once the list has focus.
      checkedListSPRoles.SelectedIndex = 0;
      checkedListSPRoles.Visible = true;
      checkedListSPRoles.Focus();

      UpdateView();
    }

    private static void ClearCheckList(CheckedListBox list)
    {
      list.ClearSelected();
      for (int i = 0; i < list.Items.Count; i++)
      {
        list.SetItemChecked(i, false);
      }
    }

    /// <summary>
    /// When the list loses focus, it writes back to the entry of the row that opened it: checked
    /// roles are added if missing and unchecked ones are removed.
    /// </summary>
    private void checkedListSPRoles_Leave(object sender, EventArgs e)
    {
      checkedListSPRoles.Visible = false;

      RoleToSPRolesEntryBase selectedEntry = _lviToEntry[_selectedLVIEntry];
      string value = "";
      SecurityRoleCollection targetRoles = GetTargetRoles();

      ModificationType modification;
      for (int i = 0; i < checkedListSPRoles.Items.Count; i++)
      {
        SecurityRole role = _clvitoSPRole[i];

        if (checkedListSPRoles.CheckedIndices.Contains(i))
        {
          if (!selectedEntry.TargetRoles.Contains(role))
            selectedEntry.TargetRoles.Add(role);
          // Names join in sorted list order, so checking B and then A gives the text A; B.
          if (value == "") value += role.DisplayName; else value += "; " + role.DisplayName;
        }
        else if (selectedEntry.TargetRoles.Contains(role))
        {
          selectedEntry.TargetRoles.Remove(role);
        }
      }
      ComboBox combo = _lviToCombo[_selectedLVIEntry];
      _selectedLVIEntry.SubItems[1].Text = value;
      combo.Text = value;

      // An Added entry stays Added; any other entry already in _changes becomes Update, and an
      // entry absent from _changes stays absent.
      if (_changes.TryGetValue(selectedEntry, out modification) && modification != ModificationType.Added)
      {
        _changes[selectedEntry] = ModificationType.Update;
      }
    }

    /// <summary>
    /// Shows an entry as a mapped row and returns its modification type; new entries start as
    /// Added, existing ones as None.
    /// </summary>
    private ModificationType AddMapping(RoleToSPRolesEntryBase newEntry, ICollection<SecurityRole> targetRoles, bool addToMapping, bool newEntryExistedPreviously)
    {
      ModificationType result = ModificationType.None;
      if (!newEntryExistedPreviously)
      {
        result = ModificationType.Added;
      }

      RoleToSPRolesEntryBase rsre = newEntry;

      string value = "";
      // Known target roles are joined into the display text. Create New Role is shown by name even
      // though it is not among the known roles. Any other unknown role is left out and turns an
      // existing entry into Update; for example, roles A and X with only A known give the text A
      // and Update.
      foreach (SecurityRole role in rsre.TargetRoles)
      {
        if (!targetRoles.Contains(role))
        {
          if (role == RoleToNewSPRolesEntry.CreateNewRole)
          {
            value += RoleToNewSPRolesEntry.CreateNewRole.DisplayName;
          }
          else if (newEntryExistedPreviously)
          {
            result = ModificationType.Update;
          }
        }
        else if (value == "")
          value += role.DisplayName;
        else
          value += "; " + role.DisplayName;
      }

      // An entry with nothing to show gets no row: Delete if it existed before, None if it is new.
      if (string.IsNullOrEmpty(value))
      {
        return newEntryExistedPreviously ? ModificationType.Delete : ModificationType.None;
      }

      ListViewItem lvip;
      // A row is created only when the source role has an entry in _roleToLvip; its row then
      // leaves the unmapped list, and the entry joins _mapping only if addToMapping is set.
      if (_roleToLvip.TryGetValue(newEntry.SourceRole, out lvip))
      {
        var lvi = new ListViewItem(new[] { newEntry.SourceRole.DisplayName, value });
        ComboBox combo = CreateComboBox();
        combo.Text = value;

        listViewRoles.Items.Remove(lvip);
        listViewMapped.Items.Add(lvi);
        listViewMapped.AddEmbeddedControl(combo, 1, lvi.Index, DockStyle.Fill);

        _entryToLVI[newEntry] = lvi;
        _lviToEntry[lvi] = newEntry;
        _comboToLVI[combo] = lvi;
        _lviToCombo[lvi] = combo;
        if (addToMapping)
        {
          _mapping.Add(newEntry);
        }
      }
      return result;
    }

    private void RemoveMapping(RoleToSPRolesEntryBase entry)
    {
      RemovePermissionMapping(entry);
    }

    /// <summary>
    /// Undoes AddMapping for one entry and puts the source role's row back in the unmapped list;
    /// the entry must be in _entryToLVI and _changes, or the indexers throw.
    /// </summary>
    private void RemovePermissionMapping(RoleToSPRolesEntryBase oldEntry)
    {
      ListViewItem lvip = _entryToLVI[oldEntry];
      ComboBox combo = _lviToCombo[lvip];

      // Unhooks the handlers before the combo leaves the list view.
      combo.DropDown -= combo_DropDown;
      combo.KeyPress -= combo_KeyPress;
      combo.KeyDown -= combo_KeyDown;

      _lviToCombo.Remove(lvip);
      _comboToLVI.Remove(combo);

      listViewMapped.RemoveEmbeddedControl(combo);
      listViewMapped.Items.Remove(lvip);

      //Remove role from the list of changes, as it is removed by the EditRolesCommand
      if (_changes[oldEntry] != ModificationType.Added) _changes[oldEntry] = ModificationType.Delete;
      else _changes.Remove(oldEntry);

      _mapping.Remove(oldEntry);

      lvip = _roleToLvip[oldEntry.SourceRole];
      if (!listViewRoles.Items.Contains(lvip))
        listViewRoles.Items.Add(lvip);
    }

    /// <summary>
    /// Once the edit-roles command succeeds, applies each changed source role to the lists and
    /// entries.
    /// </summary>
    private void buttonEditRules_Click(object sender, EventArgs e)
    {
      if (_editRolesCommand.Execute())
      {
        foreach (KeyValuePair<SecurityRole, RolePermissions> pair in _editRolesCommand.Changes)
        {
          SecurityRole sourceRole = pair.Key;
          RolePermissions permissions = pair.Value;

          switch (permissions.Type)
          {
            // A deleted role loses its first entry not already tagged Delete, then its source row
            // and lookups.
            case ModificationType.Delete:
              RoleToSPRolesEntryBase rmpe = null;

              foreach (RoleToSPRolesEntryBase pme in _changes.Keys)
              {
                if (_changes[pme] == ModificationType.Delete) continue;
                if (pme.SourceRole == sourceRole)
                {
                  rmpe = pme;
                  break;
                }
              }

              if (rmpe != null) RemoveMapping(rmpe);

              ListViewItem lvp = _roleToLvip[sourceRole];
              listViewRoles.Items.Remove(lvp);
              _lvipToRole.Remove(lvp);
              _roleToLvip.Remove(sourceRole);
              break;

            // An added role becomes a new unmapped source row.
            case ModificationType.Added:
              ListViewItem lvi = new ListViewItem(sourceRole.DisplayName);
              listViewRoles.Items.Add(lvi);
              _roleToLvip[sourceRole] = lvi;
              _lvipToRole[lvi] = sourceRole;
              break;

            // A renamed role gets the new name on its source row and on the mapped rows of its
            // entries not tagged Delete.
            case ModificationType.Update:
              foreach (RoleToSPRolesEntryBase pme in _changes.Keys)
              {
                if (_changes[pme] == ModificationType.Delete) continue;
                if (pme.SourceRole == sourceRole)
                {
                  lvp = _entryToLVI[pme];
                  lvp.Text = permissions.NewName;
                }
              }
              lvp = _roleToLvip[sourceRole];
              lvp.Text = permissions.NewName;
              break;
          }
        }

        UpdateView();
      }
    }

    /// <summary>
    /// Creates one entry per selected source role from the checked target roles; if Create New Role
    /// is checked, a RoleToNewSPRolesEntry is built and the other checked roles are not passed to
    /// it.
    /// </summary>
    private void buttonAdd_Click(object sender, EventArgs e)
    {
      if (listViewRoles.SelectedItems.Count == 0) return;
      if (listViewSPRoles.CheckedItems.Count == 0) return;

      SecurityRoleCollection targetRoles = GetTargetRoles();

      // The loop relies on AddMapping taking each selected row out of listViewRoles, which shrinks
      // SelectedItems on each pass.
      while (listViewRoles.SelectedItems.Count > 0)
      {
        SecurityRole role = _lvipToRole[listViewRoles.SelectedItems[0]];

        bool createNewRole = false;
        var selectedRoles = new SecurityRoleCollection();
        foreach (ListViewItem item in listViewSPRoles.CheckedItems)
        {
          SecurityRole selectedRole = _lvitoSPRole[item];
          if (selectedRole == RoleToNewSPRolesEntry.CreateNewRole)
          {
            createNewRole = true;
          }
          selectedRoles.Add(selectedRole);
        }

        RoleToSPRolesEntryBase entry;
        if (createNewRole) entry = new RoleToNewSPRolesEntry(_sourceItemUrl, role, this._entriesType);
        else entry = new RoleToSPRolesEntry(_sourceItemUrl, role, selectedRoles, this._entriesType);
        // A new entry is tagged Added, or None if none of its targets is known.
        _changes[entry] = AddMapping(entry, targetRoles, true, false);
      }

      UncheckAll();
    }

    private void buttonRemove_Click(object sender, EventArgs e)
    {
      if (listViewMapped.SelectedItems.Count == 0) return;

      foreach (ListViewItem selectedItem in listViewMapped.SelectedItems)
      {
        RoleToSPRolesEntryBase pme = _lviToEntry[selectedItem];
        RemoveMapping(pme);
      }

      UpdateView();
    }

    private void buttonRemoveAll_Click(object sender, EventArgs e)
    {
      foreach (ListViewItem item in listViewMapped.Items)
      {
        RoleToSPRolesEntryBase pme = _lviToEntry[item];
        RemoveMapping(pme);
      }

      UpdateView();
    }

    /// <summary>
    /// The Delete key does the same as the Remove button.
    /// </summary>
    private void listViewMapped_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Delete)
      {
        if (listViewMapped.SelectedItems.Count == 0) return;

        foreach (ListViewItem selectedItem in listViewMapped.SelectedItems)
        {
          RoleToSPRolesEntryBase pme = _lviToEntry[selectedItem];
          RemoveMapping(pme);
        }

        UpdateView();
      }
    }

    #region WizardPanel Members

    /// <summary>
    /// Nothing to prepare when the panel is shown; the constructor fills all lists.
    /// </summary>
    public override void Start()
    {
    }

    /// <summary>
    /// Never blocks the wizard; unmapped source roles are reported through AllRolesMappedToRoles
    /// instead.
    /// </summary>
    public override bool IsValid()
    {
      return true;
    }

    #endregion WizardPanel Members

    #region Properties

    /// <summary>
    /// True when no source role is left in the unmapped list.
    /// </summary>
    public bool AllRolesMappedToRoles { get { return listViewRoles.Items.Count == 0; } }

    public bool BreakInheritance { get { return checkBreakInheritance.Checked; } }

    public bool IsStrict { get { return checkIsStrict.Checked; } }

    public Dictionary<RoleToSPRolesEntryBase, ModificationType> Changes { get { return _changes; } }

    public PermissionMapping Mapping { get { return _mapping; } }

    #endregion Properties

    #region Visual Studio Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    private ListView listViewSPRoles;
    private ColumnHeader columnHeaderAllMembersName;
    private Label label2;
    private CheckBox checkBreakInheritance;
    private Button buttonEditRules;
    private ColumnHeader columnHeader2;
    private Button buttonRemove;
    private Button buttonAdd;
    private ListViewEx listViewMapped;
    private ColumnHeader columnHeader3;
    private CheckedListBox checkedListSPRoles;
    private ListView listViewRoles;
    private ColumnHeader columnHeader4;
    private Button buttonImport;
    private Button buttonExport;
    private Button buttonRemoveAll;
    private Label label1;
    private CheckBox checkIsStrict;
    private SplitContainer splitContainer1;
    private Panel panel1;
    private Panel panel2;
    private Panel panel3;
    private Panel panel4;
    private Panel panel5;
    private Panel panel6;
    private Panel panel7;

    /// <summary> 
    /// Initialize the form.
    /// </summary>
    private void InitializeComponent()
    {
      this.checkBreakInheritance = new System.Windows.Forms.CheckBox();
      this.label2 = new System.Windows.Forms.Label();
      this.listViewSPRoles = new System.Windows.Forms.ListView();
      this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
      this.listViewRoles = new System.Windows.Forms.ListView();
      this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
      this.checkedListSPRoles = new System.Windows.Forms.CheckedListBox();
      this.buttonRemove = new System.Windows.Forms.Button();
      this.buttonAdd = new System.Windows.Forms.Button();
      this.listViewMapped = new Talnelio.Common.Windows.ListViewEx();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.checkIsStrict = new System.Windows.Forms.CheckBox();
      this.buttonEditRules = new System.Windows.Forms.Button();
      this.buttonImport = new System.Windows.Forms.Button();
      this.buttonExport = new System.Windows.Forms.Button();
      this.buttonRemoveAll = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.panel3 = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel6 = new System.Windows.Forms.Panel();
      this.panel5 = new System.Windows.Forms.Panel();
      this.panel4 = new System.Windows.Forms.Panel();
      this.panel7 = new System.Windows.Forms.Panel();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.panel3.SuspendLayout();
      this.panel2.SuspendLayout();
      this.panel6.SuspendLayout();
      this.panel5.SuspendLayout();
      this.SuspendLayout();
      // 
      // checkBreakInheritance
      // 
      this.checkBreakInheritance.Checked = true;
      this.checkBreakInheritance.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBreakInheritance.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBreakInheritance.Location = new System.Drawing.Point(8, 266);
      this.checkBreakInheritance.Name = "checkBreakInheritance";
      this.checkBreakInheritance.Size = new System.Drawing.Size(216, 16);
      this.checkBreakInheritance.TabIndex = 8;
      this.checkBreakInheritance.Text = "Break &inheritance in sites when needed.";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label2.Location = new System.Drawing.Point(0, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(86, 16);
      this.label2.TabIndex = 0;
      this.label2.Text = "&Source roles:";
      // 
      // listViewSPRoles
      // 
      this.listViewSPRoles.CheckBoxes = true;
      this.listViewSPRoles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
      this.listViewSPRoles.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listViewSPRoles.FullRowSelect = true;
      this.listViewSPRoles.HideSelection = false;
      this.listViewSPRoles.Location = new System.Drawing.Point(0, 0);
      this.listViewSPRoles.Name = "listViewSPRoles";
      this.listViewSPRoles.Size = new System.Drawing.Size(265, 90);
      this.listViewSPRoles.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.listViewSPRoles.TabIndex = 4;
      this.listViewSPRoles.UseCompatibleStateImageBehavior = false;
      this.listViewSPRoles.View = System.Windows.Forms.View.Details;
      this.listViewSPRoles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewSPRoles_ItemCheck);
      // 
      // columnHeaderAllMembersName
      // 
      this.columnHeaderAllMembersName.Text = "Name";
      this.columnHeaderAllMembersName.Width = 187;
      // 
      // listViewRoles
      // 
      this.listViewRoles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4});
      this.listViewRoles.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listViewRoles.FullRowSelect = true;
      this.listViewRoles.HideSelection = false;
      this.listViewRoles.Location = new System.Drawing.Point(0, 0);
      this.listViewRoles.Name = "listViewRoles";
      this.listViewRoles.Size = new System.Drawing.Size(208, 90);
      this.listViewRoles.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.listViewRoles.TabIndex = 1;
      this.listViewRoles.UseCompatibleStateImageBehavior = false;
      this.listViewRoles.View = System.Windows.Forms.View.Details;
      this.listViewRoles.SelectedIndexChanged += new System.EventHandler(this.listViewRoles_SelectedIndexChanged);
      // 
      // columnHeader4
      // 
      this.columnHeader4.Text = "Name";
      this.columnHeader4.Width = 187;
      // 
      // checkedListSPRoles
      // 
      this.checkedListSPRoles.CheckOnClick = true;
      this.checkedListSPRoles.Location = new System.Drawing.Point(493, 88);
      this.checkedListSPRoles.Name = "checkedListSPRoles";
      this.checkedListSPRoles.Size = new System.Drawing.Size(120, 72);
      this.checkedListSPRoles.Sorted = true;
      this.checkedListSPRoles.TabIndex = 5;
      this.checkedListSPRoles.Visible = false;
      this.checkedListSPRoles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListSPRoles_ItemCheck);
      this.checkedListSPRoles.Leave += new System.EventHandler(this.checkedListSPRoles_Leave);
      // 
      // buttonRemove
      // 
      this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonRemove.Location = new System.Drawing.Point(498, 167);
      this.buttonRemove.Name = "buttonRemove";
      this.buttonRemove.Size = new System.Drawing.Size(75, 23);
      this.buttonRemove.TabIndex = 10;
      this.buttonRemove.Text = "&Remove";
      this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
      // 
      // buttonAdd
      // 
      this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonAdd.Location = new System.Drawing.Point(498, 32);
      this.buttonAdd.Name = "buttonAdd";
      this.buttonAdd.Size = new System.Drawing.Size(75, 23);
      this.buttonAdd.TabIndex = 6;
      this.buttonAdd.Text = "&Map";
      this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
      // 
      // listViewMapped
      // 
      this.listViewMapped.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listViewMapped.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
      this.listViewMapped.FullRowSelect = true;
      this.listViewMapped.HideSelection = false;
      this.listViewMapped.Location = new System.Drawing.Point(8, 168);
      this.listViewMapped.Name = "listViewMapped";
      this.listViewMapped.ShowControlOnlyWhenSelected = false;
      this.listViewMapped.Size = new System.Drawing.Size(481, 96);
      this.listViewMapped.TabIndex = 7;
      this.listViewMapped.UseCompatibleStateImageBehavior = false;
      this.listViewMapped.View = System.Windows.Forms.View.Details;
      this.listViewMapped.SelectedIndexChanged += new System.EventHandler(this.listViewMapped_SelectedIndexChanged);
      this.listViewMapped.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewMapped_KeyDown);
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "Source";
      this.columnHeader2.Width = 250;
      // 
      // columnHeader3
      // 
      this.columnHeader3.Text = "Target";
      this.columnHeader3.Width = 250;
      // 
      // checkIsStrict
      // 
      this.checkIsStrict.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkIsStrict.Location = new System.Drawing.Point(8, 282);
      this.checkIsStrict.Name = "checkIsStrict";
      this.checkIsStrict.Size = new System.Drawing.Size(392, 16);
      this.checkIsStrict.TabIndex = 9;
      this.checkIsStrict.Text = "Perform strict mapping (otherwise permissive mapping will be performed)";
      // 
      // buttonEditRules
      // 
      this.buttonEditRules.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonEditRules.Location = new System.Drawing.Point(8, 136);
      this.buttonEditRules.Name = "buttonEditRules";
      this.buttonEditRules.Size = new System.Drawing.Size(75, 23);
      this.buttonEditRules.TabIndex = 2;
      this.buttonEditRules.Text = "&Edit roles...";
      this.buttonEditRules.Click += new System.EventHandler(this.buttonEditRules_Click);
      // 
      // buttonImport
      // 
      this.buttonImport.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonImport.Location = new System.Drawing.Point(498, 217);
      this.buttonImport.Name = "buttonImport";
      this.buttonImport.Size = new System.Drawing.Size(75, 23);
      this.buttonImport.TabIndex = 12;
      this.buttonImport.Text = "Im&port...";
      this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
      // 
      // buttonExport
      // 
      this.buttonExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonExport.Location = new System.Drawing.Point(498, 241);
      this.buttonExport.Name = "buttonExport";
      this.buttonExport.Size = new System.Drawing.Size(75, 23);
      this.buttonExport.TabIndex = 13;
      this.buttonExport.Text = "E&xport...";
      this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
      // 
      // buttonRemoveAll
      // 
      this.buttonRemoveAll.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonRemoveAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonRemoveAll.Location = new System.Drawing.Point(498, 192);
      this.buttonRemoveAll.Name = "buttonRemoveAll";
      this.buttonRemoveAll.Size = new System.Drawing.Size(75, 23);
      this.buttonRemoveAll.TabIndex = 11;
      this.buttonRemoveAll.Text = "Remove &All";
      this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
      // 
      // label1
      // 
      this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(100, 23);
      this.label1.TabIndex = 3;
      this.label1.Text = "&Target roles:";
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel1.Controls.Add(this.splitContainer1);
      this.panel1.Location = new System.Drawing.Point(8, 10);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(477, 125);
      this.panel1.TabIndex = 0;
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.panel3);
      this.splitContainer1.Panel1.Controls.Add(this.panel2);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.panel6);
      this.splitContainer1.Panel2.Controls.Add(this.panel5);
      this.splitContainer1.Size = new System.Drawing.Size(477, 125);
      this.splitContainer1.SplitterDistance = 208;
      this.splitContainer1.TabIndex = 0;      
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.listViewRoles);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel3.Location = new System.Drawing.Point(0, 23);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(208, 90);
      this.panel3.TabIndex = 0;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.label2);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel2.Location = new System.Drawing.Point(0, 0);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(208, 23);
      this.panel2.TabIndex = 1;
      // 
      // panel6
      // 
      this.panel6.Controls.Add(this.listViewSPRoles);
      this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel6.Location = new System.Drawing.Point(0, 23);
      this.panel6.Name = "panel6";
      this.panel6.Size = new System.Drawing.Size(265, 90);
      this.panel6.TabIndex = 0;
      // 
      // panel5
      // 
      this.panel5.Controls.Add(this.label1);
      this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel5.Location = new System.Drawing.Point(0, 0);
      this.panel5.Name = "panel5";
      this.panel5.Size = new System.Drawing.Size(265, 23);
      this.panel5.TabIndex = 1;
      // 
      // panel4
      // 
      this.panel4.Location = new System.Drawing.Point(0, 0);
      this.panel4.Name = "panel4";
      this.panel4.Size = new System.Drawing.Size(200, 100);
      this.panel4.TabIndex = 0;
      // 
      // panel7
      // 
      this.panel7.Location = new System.Drawing.Point(0, 0);
      this.panel7.Name = "panel7";
      this.panel7.Size = new System.Drawing.Size(200, 100);
      this.panel7.TabIndex = 0;
      // 
      // DeployWizardPanelRolesMapping
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(579, 279);
      this.Controls.Add(this.checkedListSPRoles);
      this.Controls.Add(this.buttonRemoveAll);
      this.Controls.Add(this.buttonImport);
      this.Controls.Add(this.buttonExport);
      this.Controls.Add(this.checkBreakInheritance);
      this.Controls.Add(this.buttonRemove);
      this.Controls.Add(this.buttonAdd);
      this.Controls.Add(this.listViewMapped);
      this.Controls.Add(this.checkIsStrict);
      this.Controls.Add(this.buttonEditRules);
      this.Controls.Add(this.panel1);
      this.Name = "DeployWizardPanelRolesMapping";
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DeployWizardPanelPermissionMapping_MouseDown);
      this.panel1.ResumeLayout(false);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.panel6.ResumeLayout(false);
      this.panel5.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion Visual Studio Windows Form Designer generated code

    #region Implementation

    /// <summary>
    /// Ctrl+A selects every item of whichever of the three lists has focus and repaints; the key
    /// still goes on to the base handler.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (keyData == (Keys.A | Keys.Control))
      {
        if (listViewMapped.Focused)
        {
          for (int i = 0; i < listViewMapped.Items.Count; i++)
          {
            listViewMapped.Items[i].Selected = true;
          }
        }
        else if (listViewRoles.Focused)
        {
          for (int i = 0; i < listViewRoles.Items.Count; i++)
          {
            listViewRoles.Items[i].Selected = true;
          }
        }
        else if (listViewSPRoles.Focused)
        {
          for (int i = 0; i < listViewSPRoles.Items.Count; i++)
          {
            listViewSPRoles.Items[i].Selected = true;
          }
        }

        this.Invalidate();
        this.Update();
      }

      return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// Checks are read only when the list loses focus.
    /// </summary>
    private void checkedListSPRoles_ItemCheck(object sender, ItemCheckEventArgs e)
    {
    }

    /// <summary>
    /// A click on the panel's background hides the checked list.
    /// </summary>
    private void DeployWizardPanelPermissionMapping_MouseDown(object sender, MouseEventArgs e)
    {
      checkedListSPRoles.Visible = false;
    }

    private void buttonImport_Click(object sender, EventArgs e)
    {
      string filename;
      using (var fileDlg = new OpenFileDialog())
      {
        fileDlg.Filter = "XML files (*.xml)|*.xml";
        // The last used folder is remembered under this panel's Name.
        fileDlg.InitialDirectory = Talnelio.Common.Options.GetLastFileLocation(Name);

        if (fileDlg.ShowDialog(this) != DialogResult.OK) return;
        Talnelio.Common.Options.SetLastFileLocation(Name, fileDlg.FileName);
        filename = fileDlg.FileName;
      }

      int succeeded = ImportMapping(filename);

      // Shows the count of imported pairs, or No when ImportMapping returned zero or -1.
      MessageBoxManager.Instance.Show(this, "NewMappingsImported", new object[] { succeeded <= 0 ? "No" : succeeded.ToString() });
    }

    /// <summary>
    /// Adds an entry for each Pair element whose Source attribute names a source role and whose
    /// Target attribute names at least one known target role. Returns -1 for an empty name or a
    /// missing file; otherwise it returns the count of entries added, not counting pairs that match
    /// an existing similar entry.
    /// </summary>
    internal int ImportMapping(string filename)
    {
      if (string.IsNullOrEmpty(filename)) return -1;
      filename = DeploymentRulesSet.ResolvePath(filename);

      if (!File.Exists(filename)) return -1;

      int succeeded = 0;

      try
      {
        // Source roles come from the first source item for General, else from the looked-up item;
        // for the listed store types, a virtual server is replaced by its root WSS.
        InfoItem sourceItem = _sourceItems[0];
        if (string.Compare(_sourceItemUrl, "General", true) != 0)
        {
          sourceItem = _sourceSecurity.InfoStore[_sourceItemUrl];
          if (sourceItem is SPS2003VirtualServer)
          {
            if (_sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
              || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
              || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Fx2DaSite)
              sourceItem = ((SPS2003InfoStore) _sourceSecurity.InfoStore).GetInfoItemByUrlAndType(_sourceItemUrl, typeof (SPS2003RootWss));
          }
        }

        SecurityRoleCollection sourceRoles = _sourceSecurity.GetRoles(sourceItem);

        IEnumerable<SecurityRole> targetRoles = _targetSecurity.GetItemSecurityRoles(_targetItem);
        if (targetRoles == null || !targetRoles.Any())
        {
          targetRoles = _targetSecurity.GetDummyItemSecurityRoles(_targetItem);
        }

        // Case-sensitive lookups by exact display name; a later role with the same name replaces
        // an earlier one.
        var roleLook = new Dictionary<string, SecurityRole>(sourceRoles.Count);
        var dummyRoleLook = new Dictionary<string, SecurityRole>(targetRoles.Count());

        foreach (SecurityRole role in sourceRoles)
        {
          roleLook[role.DisplayName] = role;
        }

        foreach (SecurityRole role in targetRoles)
        {
          dummyRoleLook[role.DisplayName] = role;
        }

        // Add "Create New Role" item
        if (_sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
          || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2003
          || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Fx2DaSite
          || _sourceSecurity.InfoStore.InfoStoreType == InfoStoreType.Sp2013ProfilesSite)
        {
          dummyRoleLook[RoleToNewSPRolesEntry.CreateNewRole.DisplayName] = RoleToNewSPRolesEntry.CreateNewRole;
        }

        // isCleanupRequested marks that the overwrite decision was made once for the whole import
        // and doCleanup holds it. cleanedUpRoles stops a role's entries from being cleared again,
        // so several pairs for one source role all survive.
        bool isCleanupRequested = false;
        bool doCleanup = false;
        var cleanedUpRoles = new HashSet<SecurityRole>();

        var doc = new XmlDocument();
        // With no resolver, external resources referenced by the file are not fetched while
        // loading.
        doc.XmlResolver = null;
        doc.Load(filename);
        SecurityRoleCollection targetRoles2 = GetTargetRoles();

        // Descendant search, so Pair elements nested at any depth under any RoleMapping element
        // are read.
        foreach (XmlNode node in doc.SelectNodes(@"//RoleMapping//Pair"))
        {
          // Placeholders for the log in case reading fails before the names are set.
          string sourceRoleName = "[UNKNOWN]";
          string targetRoleNames = "[UNKNOWN]";
          try
          {
            XmlElement el = node as XmlElement;
            if (el == null) continue;

            sourceRoleName = el.GetAttribute("Source").Trim();
            targetRoleNames = el.GetAttribute("Target").Trim();

            SecurityRole sourceRole;
            var targetRoles3 = new SecurityRoleCollection();

            // Pairs whose source name matches no source role are skipped and not kept.
            if (!roleLook.TryGetValue(sourceRoleName, out sourceRole)) continue;

            // Once overwriting was declined, every later source role that already has entries is
            // skipped.
            if (isCleanupRequested && !doCleanup && this._mapping.HasSPRolesEntries(sourceRole)) continue;

            // Target names are split on semicolons and trimmed, and unknown names are dropped; for
            // example, "A; Z" with only A known gives just A.
            foreach (string roleName in targetRoleNames.Split(StringSplits.SemiColon))
            {
              SecurityRole targetRole;
              if (dummyRoleLook.TryGetValue(roleName.Trim(), out targetRole)) targetRoles3.Add(targetRole);
            }

            // A pair with no known target is kept verbatim for export instead of being lost.
            if (sourceRole == null || targetRoles3.Count == 0)
            {
              if (this._unreadMappings == null)
                this._unreadMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
              this._unreadMappings[sourceRoleName] = targetRoleNames;
              continue;
            }

            if (this._mapping.HasSPRolesEntries(sourceRole) && !cleanedUpRoles.Contains(sourceRole))
            {
              if (!isCleanupRequested)
              {
                // Delta migration or auto-commit always overwrites; otherwise the user is asked,
                // unless the wizard's finish button was used, in which case nothing is
                // overwritten.
                if (Talnelio.Common.Options.OptionDeployAsDeltaMigration
                 || Talnelio.Common.Utils.AutoCommit)
                  doCleanup = true;
                else if (!_isFinishedButtonClicked)
                  doCleanup = MessageBoxManager.Instance.Show(this, "RolesMapping.OverwriteExisting") == DialogResult.Yes;
                else
                  doCleanup = false;
                isCleanupRequested = true;
              }

              if (!doCleanup) continue;

              cleanedUpRoles.Add(sourceRole);
              // ToList copies the entries first, because _mapping changes inside the loop.
              foreach (RoleToSPRolesEntryBase entry in this._mapping.GetRoleToSPRoleEntries(sourceRole).ToList())
              {
                _mapping.Remove(entry);
                _changes[entry] = ModificationType.Delete;

                var lvip = _entryToLVI[entry];
                listViewMapped.Items.Remove(lvip);
                _lviToEntry.Remove(lvip);
                _entryToLVI.Remove(entry);
              }
            }

            RoleToSPRolesEntryBase newEntry;
            // Create New Role anywhere in the target list turns the pair into a
            // RoleToNewSPRolesEntry.
            if (targetRoles3.Contains(RoleToNewSPRolesEntry.CreateNewRole)) newEntry = new RoleToNewSPRolesEntry(_sourceItemUrl, sourceRole, this._entriesType);
            else newEntry = new RoleToSPRolesEntry(_sourceItemUrl, sourceRole, targetRoles3, this._entriesType);

            //Check if not already exists (in case of upgrade)
            if (!_mapping.ContainsSimilar(newEntry))
            {
              succeeded++;
              AddMapping(newEntry, targetRoles2, true, false);
              // Tagged Added explicitly, whatever AddMapping returned.
              _changes[newEntry] = ModificationType.Added;
            }
          }
          catch (Exception ex)
          {
            // A failing pair is logged and the import goes on with the next one.
            Log.WriteLine(LogLevel.Information, this, "Failed adding role mapping:\n{0}\n{1}",  sourceRoleName, targetRoleNames, ex);
          }
        }

        Log.WriteLine(LogLevel.Information, this, "Role mapping imported successfully from file '{0}'.", filename);
      }
      catch (Exception xe)
      {
        // On a file-level failure, the user is told and the count of pairs added so far is still
        // returned.
        MessageBoxManager.Instance.Show(this, "RolesMapping.CantImport");
        Log.WriteLine(LogLevel.Information, this, "Failed importing role mapping from file '{0}'", filename, xe);
      }

      return succeeded;
    }

    private void buttonExport_Click(object sender, EventArgs e)
    {
      int succeeded = 0;
      try
      {
        string filename;

        using (var fileDlg = new SaveFileDialog())
        {
          fileDlg.Filter = "XML files (*.xml)|*.xml";
          fileDlg.InitialDirectory = Talnelio.Common.Options.GetLastFileLocation(Name);

          if (fileDlg.ShowDialog(this) != DialogResult.OK) return;
          Talnelio.Common.Options.SetLastFileLocation(Name, fileDlg.FileName);
          filename = fileDlg.FileName;
        }

        // The count starts at zero; a cancelled dialog returns before anything is written, and
        // failures are only logged.
        succeeded = SaveMapping(succeeded, filename);
        Log.WriteLine(LogLevel.Information, this, "Role mapping exported successfully to file '{0}'.", filename);
        MessageBoxManager.Instance.Show(this, "MappingExported", new object[] { succeeded });
      }
      catch(Exception xe)
      {
        Log.WriteLine(LogLevel.Information, this, "Failed to export role mapping", xe);
      }
    }

    /// <summary>
    /// Save mapping to file
    /// </summary>
    public int SaveMapping(int succeeded, string filename)
    {
      // Builds one pair per entry in _changes not tagged Delete, keyed by source role display
      // name; a later entry with the same name replaces an earlier one.
      var pairs = new Dictionary<string, string>();
      foreach (var change in this._changes)
      {
        if (change.Value == ModificationType.Delete) continue;

        RoleToSPRolesEntryBase rsre = change.Key;

        // Names are joined with "; " and the trailing separator is trimmed; for example, roles A
        // and B give "A; B".
        StringBuilder sb = new StringBuilder(rsre.TargetRoles.Count * 10);
        foreach (SecurityRole role in rsre.TargetRoles)
        {
          sb.Append(role.DisplayName);
          sb.Append("; ");
        }

        pairs[((PermissionMappingEntry) rsre).SourceRole.DisplayName] = sb.ToString().TrimEnd(';', ' ');
      }
      // Imported pairs that could not be resolved are added only if no entry already uses that
      // source name, exact or in lower case.
      if (this._unreadMappings != null)
        foreach (var entry in this._unreadMappings)
        {
          if (entry.Key != null && !pairs.ContainsKey(entry.Key) && !pairs.ContainsKey(entry.Key.ToLower()))
            pairs[entry.Key] = entry.Value;
        }

      var doc = new XmlDocument();
      XmlElement mappingNode = doc.CreateElement("RoleMapping");

      foreach (var pair in pairs)
      {
        try
        {
          XmlElement pairEl = doc.CreateElement("Pair");
          pairEl.SetAttribute("Source", pair.Key);
          pairEl.SetAttribute("Target", pair.Value);
          mappingNode.AppendChild(pairEl);
          // The returned count is the value passed in plus the pairs written.
          succeeded++;
        }
        catch (Exception ex)
        {
          Log.WriteLine(LogLevel.Information, this, "Failed adding role mapping:\n{0}\n{1}", pair.Key, pair.Value, ex);
        }
      }

      doc.AppendChild(mappingNode);
      // Saves the whole document to the chosen file, replacing any earlier content.
      doc.Save(filename);
      return succeeded;
    }
    #endregion Implementation
  }
}
