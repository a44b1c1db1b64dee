/*
 * Shows the items being deployed as a tree and lets the user pick, for each composite item,
 * whether it becomes a site or area, a list or library, a folder, or is not deployed. Each item's
 * choices live in a CompositeDeploymentOptions object reached through the _options indexer, and
 * ConcreteUpdateNodes rebuilds the tree from those objects using maps that link items and nodes
 * both ways. Control events go through UpdateOptions into the options, and option changes come
 * back through option_Modified into UpdateNodes and UpdateOptionsToUi; the _updatingGUI and
 * _updatingOption flags stop that loop from feeding itself. The panel also tracks items that
 * cannot be deployed in the shared Options.AllBadItems map and shows them through labels, a link
 * and a navigation form. IsValid checks the whole tree, and in delta migration target URLs come
 * from stored source/target data while edits to the panels are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.Security;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003.Helper_classes;
using static Talnelio.Common.Options;
namespace Talnelio.DE2.SPS2003.Wizards
{
	internal class DeployWizardPanelComposite : WizardPanel
	{
		/// <summary>
		/// Full target URLs worked out during one validation pass, keyed by item. ValidateHierarchy
		/// clears it first, so every pass computes URLs from the current options and each item's
		/// URL is computed only once however many siblings it is compared with.
		/// </summary>
		private readonly Dictionary<InfoItem, string> _fullUrlCache = new Dictionary<InfoItem, string>();
		/// <summary>
		/// Static, so every instance of this panel shares the same cache. It is keyed by the source
		/// item's UrlForReports and cleared at the start of each UpdateAllOptionsURLs run.
		/// FillLrsDbSourceToTargetUrlCache replaces its whole content after a migration database
		/// fetch.
		/// </summary>
		public static Dictionary<string, DeployItemHeplerTargetItem> _lrsDbSourceToTargetUrlCache = new Dictionary<string, DeployItemHeplerTargetItem>();
		/// <summary>
		/// Stays true until UpdateOptions first runs for a list or library target. While it is
		/// true, IsRelativeUrl is not read back from the list panel, because that panel has not yet
		/// been filled for any item.
		/// </summary>
		bool _isFirstTime = true;
		/// <summary>
		/// The site, list and folder edit panels are built in the constructor and sit on top of
		/// each other in groupBox2. UpdateOptionsToUi decides which one is visible for the selected
		/// item.
		/// </summary>
		private readonly CreateNewSitePanel panelCreateNewSite;
		/// <summary>
		/// Null unless the wizard target or one of its ancestors is an area, so every use of this
		/// panel checks for null first.
		/// </summary>
		private readonly CreateNewAreaPanel panelCreateNewArea;
		private readonly CreateNewListPanel panelCreateNewList;
		private readonly FolderPanel panelFolder;
		private GroupBox groupBox1;
		private CheckBox checkBoxFlatDeploy;
		private CheckBox checkBoxDeployHierarchy;
		private CheckBox checkBoxDeployItems;
		private RadioButton radioButtonSite;
		private RadioButton radioButtonFolder;
		private TreeView treeViewHierarchy;
		private ComboBox comboBoxLists;
		private RadioButton radioButtonList;
		private RadioButton radioButtonDoNotDeploy;
		private GroupBox groupBox2;
		private IContainer components;
		/// <summary>
		/// Item to node map. Entries are added when a node is first created and are not removed
		/// when RemoveNodeFromParent detaches the node, so a detached node can be found and
		/// attached again on a later rebuild.
		/// </summary>
		private readonly Dictionary<InfoItem, TreeNode> _compositeToNode = new Dictionary<InfoItem, TreeNode>();
		/// <summary>
		/// Node to item map, the reverse of _compositeToNode. The synthetic "Documents" and default
		/// library nodes are never added here, so CurrentItem returns null when one of them is
		/// selected.
		/// </summary>
		private readonly Dictionary<TreeNode, CompositeInfoItem> _nodeToComposite = new Dictionary<TreeNode, CompositeInfoItem>();
		/// <summary>
		/// Synthetic node for a site's default document or picture library, keyed by the site item.
		/// These nodes carry Tag = true, which AddNodeToParent uses to keep them ahead of sorted
		/// siblings.
		/// </summary>
		private readonly Dictionary<CompositeInfoItem, TreeNode> _compositeToDefaultDocsNode = new Dictionary<CompositeInfoItem, TreeNode>();
		/// <summary>
		/// Synthetic "Documents" or "All Documents" node for each item whose files are deployed.
		/// These nodes also carry Tag = true.
		/// </summary>
		private readonly Dictionary<CompositeInfoItem, TreeNode> _compositeToDocsNode = new Dictionary<CompositeInfoItem, TreeNode>();
		/// <summary>
		/// Lookup tables between combo entry text and the template object it stands for. Both are
		/// cleared and refilled together with the combo in UpdateListCombobox and written in
		/// AddListTemplate.
		/// </summary>
		private readonly Hashtable _nameToListTemplate = new Hashtable();
		private readonly Hashtable _listTemplateToName = new Hashtable();
		/// <summary>
		/// The bad item map last shown in the labels. It stays null until ShowNonDeployableItems
		/// first runs, and the link that reads it stays hidden until then.
		/// </summary>
		private Dictionary<InfoItem, string> badItemsToShow;
		/// <summary>
		/// Params for which ShowWarningMessage has already run its prompt, so the prompt appears at
		/// most once per param.
		/// </summary>
		private readonly List<object> _showWarningMessageForBadItems = new List<object>();

		/// <summary>
		/// The node being expanded while treeViewHierarchy_AfterExpand runs, and null at all other
		/// times. ConcreteUpdateNodes compares against it to decide whether to keep recursing after
		/// the first child.
		/// </summary>
		private TreeNode _currentNode;
		/// <summary>
		/// Options of the selected item. It is set on AfterSelect and in the constructor, and each
		/// control handler reads or writes it.
		/// </summary>
		private CompositeDeploymentOptions _currentOptions;
		private DeployItemsOptions _options;
		/// <summary>
		/// Set when a user edit changes the options. Callers read and reset it through
		/// OptionsChanged.
		/// </summary>
		private bool _optionsChanged;
		private readonly SPS2003InfoStore _infoStore;
		/// <summary>
		/// True while UpdateOptionsToUi writes to the controls, so the change handlers ignore the
		/// events those writes raise. _updatingOption plays the same role while UpdateOptions
		/// writes to the options, and _updatingLists while the combo is refilled.
		/// </summary>
		private bool _updatingGUI;
		private bool _updatingOption;
		private bool _updatingLists;
        private Label lblNonDeployableItems;
        private Label lblNonDeployableItemsContainer;
		/// <summary>
		/// Each message box about failing to read creatable or site template lists is shown once
		/// per panel. The flag is cleared after the first one.
		/// </summary>
		private bool _showWarning = true;
		private bool _showWarningSiteTemplates = true;
        private LinkLabel linkLabel1;
		/// <summary>
		/// The one navigation form listing bad items. NonDeployableItemsFormDisposed sets this back
		/// to null when the form is disposed.
		/// </summary>
		private InfoItemsMessageNavigationForm _nonDeployableItemsForm;
		/// <summary>
		/// Result of the last full scan in FindNonDeployableItems(), exposed through
		/// NonDeployableItemsFound.
		/// </summary>
		private bool _nonDeployableItemsFound;
        /// <summary>
        /// Set to true in the constructor and only read through ContinueDeploy.
        /// </summary>
        private bool _continueDeploy;
		private SPS2003InfoStoreVisualManager _virtualManager;
		/// <summary>
		/// Icon index for each target type. SetNodeImage throws ArgumentException for a type with
		/// no entry, so each target type that can reach the tree needs an entry here.
		/// </summary>
		private readonly Dictionary<Type, int> _typeToImageIndex = new Dictionary<Type, int>();

		/// <summary>
		/// Builds the controls, the icon table and the edit panels, then the tree, then target
		/// URLs, then the selection and control state, and last the bad item scan.
		/// FindNonDeployableItems reads checkBoxDeployItems, so it has to run after
		/// UpdateOptionsToUi has set that checkbox from the selected item.
		/// </summary>
		public DeployWizardPanelComposite(DeployItemsOptions options)
		{
			InitializeComponent();
			// The drop-down list is twice the width of the combo box so long template names fit.
			comboBoxLists.DropDownWidth = comboBoxLists.Width * 2;
			// The as-cast gives null when the store's visual manager is of another type, and the
			// icon lookups below dereference it, so this panel needs an
			// SPS2003InfoStoreVisualManager.
			_virtualManager = options.Target.InfoStore.CreateVisualManager() as SPS2003InfoStoreVisualManager;
			// IDoNotDeployOption has its own icon for items that are not deployed. SPS2003File is
			// the icon SetNodeImage uses when a node has no target type, as the "Documents" nodes
			// do.
			_typeToImageIndex[typeof(SPS2003Wss)] = _virtualManager.GetImageListIcon(typeof(SPS2003Wss));
			_typeToImageIndex[typeof(SPS2003RootWss)] = _virtualManager.GetImageListIcon(typeof(SPS2003RootWss));
			_typeToImageIndex[typeof(SPS2003DocumentLibrary)] = _virtualManager.GetImageListIcon(typeof(SPS2003DocumentLibrary));
			_typeToImageIndex[typeof(SPS2003List)] = _virtualManager.GetImageListIcon(typeof(SPS2003List));
			_typeToImageIndex[typeof(SPS2003ImageLibrary)] = _virtualManager.GetImageListIcon(typeof(SPS2003ImageLibrary));
			_typeToImageIndex[typeof(SPS2003Folder)] = _virtualManager.GetImageListIcon(typeof(SPS2003Folder));
			_typeToImageIndex[typeof(SPS2003Area)] = _virtualManager.GetImageListIcon(typeof(SPS2003Area));
			_typeToImageIndex[typeof(SPS2003HomeArea)] = _virtualManager.GetImageListIcon(typeof(SPS2003HomeArea));
			_typeToImageIndex[typeof(SPS2003File)] = _virtualManager.GetImageListIcon(typeof(SPS2003File));
			_typeToImageIndex[typeof(IDoNotDeployOption)] = _virtualManager.GetImageListIcon(typeof(IDoNotDeployOption));
			_typeToImageIndex[typeof(SPS2003VirtualServer)] = _virtualManager.GetImageListIcon(typeof(SPS2003VirtualServer));
			
			treeViewHierarchy.ImageList = _virtualManager.ImageList;
			_options = options;
			_infoStore = (SPS2003InfoStore)_options.Target.InfoStore;
			bool areaSelected = false;
			// The walk goes from the target up to the root. If any ancestor is an area, the whole
			// step works in area terms.
			for (CompositeInfoItem composite = _options.Target;
				 composite != null;
				 composite = composite.Parent)
			{
				if (composite is SPS2003Area)
				{
					areaSelected = true;
				}
			}
			if (areaSelected) // show "Area" instead of "Site"
			{
				radioButtonSite.Text = "Area";
			}

			// The site and list panels are built against the wizard target itself. The area panel
			// is built against the nearest area on the ancestor chain.
			panelCreateNewSite = new CreateNewSitePanel(options.Target, typeof(SPS2003Wss), true);
			panelCreateNewList = new CreateNewListPanel(options.Target);
			if (areaSelected)
			{
				// areaSelected proves an area exists on the chain from the target upward, so this
				// walk reaches it before Parent becomes null.
				CompositeInfoItem currentSite = options.Target;
				while (!(currentSite is SPS2003Area))
				{
					currentSite = currentSite.Parent;
				}
				panelCreateNewArea = new CreateNewAreaPanel(currentSite);
			}

			// The site, list and folder panels share one location inside groupBox2. Only
			// visibility tells them apart, so exactly one should be shown at a time.
			groupBox2.Controls.Add(panelCreateNewSite);
			panelCreateNewSite.Location = new Point(2, 8);
			panelCreateNewSite.ClientSize = new Size(415, 185);
			panelCreateNewSite.Modified += OnPanelCreateNewSiteModified;
			groupBox2.Controls.Add(panelCreateNewList);
			panelCreateNewList.Location = new Point(2, 8);
			panelCreateNewList.ClientSize = new Size(415, 193);
			panelCreateNewList.Modified += OnPanelCreateNewListModified;

			panelFolder = new FolderPanel(options.Target);
			groupBox2.Controls.Add(panelFolder);
			panelFolder.Location = new Point(2, 8);
			panelFolder.ClientSize = new Size(420, 185);
			panelFolder.Modified += onPanelFolderModified;

			if (panelCreateNewArea != null)
			{
				// The area panel goes on the panel itself rather than in groupBox2, at a fixed
				// point that lines up with the group box's upper area.
				Controls.Add(panelCreateNewArea);
				panelCreateNewArea.Location = new Point(176, 96);
				panelCreateNewArea.Modified += OnPanelCreateNewAreaModified;
			}
            
            this.linkLabel1.Visible = false;

			// Each item's options report changes to option_Modified. That handler refreshes the
			// tree and controls unless the change came from this panel's own writes.
			foreach (CompositeDeploymentOptions deployOptions in _options.Options.Values)
			{
				deployOptions.Modified += option_Modified;
			}
			// Only unfiltered, unbroken composite roots get nodes. UpdateNodes builds each root
			// and the visible part of its subtree.
			foreach (InfoItem item in _options.Items)
			{
				if (item.IsFiltered || item.IsBroken)
				{
					continue;
				}
				if (item is CompositeInfoItem)
				{
					UpdateNodes((CompositeInfoItem) item);
				}
			}

			// This call is guarded so the options it writes do not fire option_Modified back into
			// the tree.
			_updatingOption = true;
			UpdateAllOptionsURLs();
			_updatingOption = false;

			// The first root is selected so that CurrentItem has a value for the steps below.
			if (treeViewHierarchy.Nodes.Count > 0)
			{
				treeViewHierarchy.SelectedNode = treeViewHierarchy.Nodes[0];
			}

			// Loading _currentOptions here does not depend on whether selecting the root raised
			// AfterSelect. Passing false skips UpdateNodes because the tree was just built.
			if (CurrentItem != null)
			{
				_currentOptions = _options[CurrentItem];
				UpdateOptionsToUi(_currentOptions, false);
			}

			
			// Pushes the control state just loaded back into the selected item's options, so
			// values forced by disabled checkboxes are stored.
			UpdateOptions();
			// Deployment may continue by default. The scan for non-deployable items runs last,
			// after the tree and options are built.
			_continueDeploy = true;
            FindNonDeployableItems();
		}

		/// <summary>
		/// Folder panel edits are ignored in delta migration and while controls are being
		/// refreshed. Only a case-insensitive change of NewUrl sets _optionsChanged, so a title
		/// edit that leaves the URL equal does not.
		/// </summary>
		private void onPanelFolderModified(object sender, EventArgs e)
		{
			if (OptionDeployAsDeltaMigration) return;

			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			string oldUrl = _currentOptions.NewUrl;
			UpdateOptions();
			if (String.Compare(_currentOptions.NewUrl,
							   oldUrl,
							   true) != 0)
			{
				_optionsChanged = true;
			}
		}

        /// <summary>
        /// Rescans every root item for data items that cannot go into the chosen library targets.
        /// The item count is found "changed" only if Options.AllBadItems grew during the scan; an
        /// unchanged size counts as nothing new.
        /// </summary>
        private void FindNonDeployableItems()
        {
            // A copy of the shared map taken before the scan. Only its count is compared
            // afterwards, not its entries.
            Dictionary<InfoItem, string> oldBadItems = new Dictionary<InfoItem, string>();

            foreach (KeyValuePair<InfoItem, string> infoItem in Options.AllBadItems){
                oldBadItems.Add(infoItem.Key, infoItem.Value);
            }

            // Starts as true and is cleared below when the scan left the shared map's size
            // unchanged.
            _nonDeployableItemsFound = true;
        
            // Each composite root is scanned. The results accumulate in Options.AllBadItems, and
            // the per-call return values are not used here.
            foreach (InfoItem item in _options.Items)
            {
                if (item is CompositeInfoItem)
                {
                    FindNonDeployableItems((CompositeInfoItem)item);
                }
            }

            // Example: 3 entries before and 3 after sets the flag to false and leaves the labels
            // as they were. 3 before and 5 after sets it to true and the labels show a count of 5.
            if (oldBadItems.Count == Options.AllBadItems.Count)
            {
                _nonDeployableItemsFound = false;
            }
            
            if (_nonDeployableItemsFound)
            {
                // The labels show the whole shared map, not only the entries added by this scan.
                ShowNonDeployableItems(Options.AllBadItems, "Root Containers");
            }
        }

		/// <summary>
		/// Returns the data items below compositeItem that would be blocked by its target type, and
		/// also records them in the shared Options.AllBadItems. It returns an empty map when items
		/// are not being deployed or the item has no options.
		/// </summary>
		private Dictionary<InfoItem, string> FindNonDeployableItems(CompositeInfoItem compositeItem)
		{
			Dictionary<InfoItem, string> badItemsFound = new Dictionary<InfoItem, string>();

			if (compositeItem == null)
			{
				return badItemsFound;
			}
			// The checkbox shows the selected item's setting, and this check reads it whatever
			// compositeItem is.
			if (!checkBoxDeployItems.Checked)
			{
				return badItemsFound;
			}
			CompositeDeploymentOptions itemOption = _options[compositeItem];

			if (itemOption == null)
			{
				return badItemsFound;
			}
			// Three branches by target type: list or library, site, and folder. Any other target
			// type, including IDoNotDeployOption or null, returns an empty map.
			if (itemOption.TargetType == typeof(SPS2003DocumentLibrary) || itemOption.TargetType == typeof(SPS2003ImageLibrary) || itemOption.TargetType == typeof(SPS2003List))
			{
				// A list or library target is flagged only when its chosen template has the
				// document-library base type and at least one data item exists somewhere below.
				// Every such data item, at any depth, is then added to both the shared map and the
				// result.
				if (checkBoxDeployItems.Checked &&
				    itemOption.ListTemplate != null &&
				    (itemOption.ListTemplate is SPS2003ListTemplate &&
				     ((SPS2003ListTemplate)itemOption.ListTemplate).BaseType ==
				     (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary
				     ||
				     itemOption.ListTemplate is SPS2003SiteTemplateList &&
				     ((SPS2003SiteTemplateList)itemOption.ListTemplate).BaseType ==
				     (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
				    &&
				    HasNonDocumentItems(compositeItem))
				{
					foreach (KeyValuePair<InfoItem, string> infoItemFound in AddNonDeployableItemsToBadItemsList(compositeItem))
					{
						if (!badItemsFound.ContainsKey(infoItemFound.Key))
						{
							badItemsFound.Add(infoItemFound.Key, infoItemFound.Value);
						}
					}
				}
			}
			else if (itemOption.TargetType != null && itemOption.TargetType.IsSubclassOf(typeof(SPS2003Site)))
			{
				if (compositeItem.IsFiltered || compositeItem.IsBroken)
				{
					return badItemsFound;
				}
				foreach (InfoItem itemChild in compositeItem.Children)
				{
					if (itemChild.IsFiltered || itemChild.IsBroken)
					{
						continue;
					}
					if (itemChild is CompositeInfoItem)
					{
						foreach (KeyValuePair<InfoItem, string> infoItemFound in FindNonDeployableItems((CompositeInfoItem)itemChild))
						{
							if (!badItemsFound.ContainsKey(infoItemFound.Key))
							{
								badItemsFound.Add(infoItemFound.Key, infoItemFound.Value);
							}
						}
					}
					else if (itemChild.IsDataItem)
					{
						if (!Options.AllBadItems.ContainsKey(itemChild))
						{
							Options.AllBadItems.Add(itemChild, "Data items cannot be deployed into libraries");
						}
						if (!badItemsFound.ContainsKey(itemChild))
						{
							badItemsFound.Add(itemChild, "Data items cannot be deployed into libraries");
						}
					}
				}
			}
			else if (itemOption.TargetType == typeof(SPS2003Folder))
			{
				foreach (InfoItem itemChild in compositeItem.Children)
				{
					if (itemChild.IsFiltered || itemChild.IsBroken)
						continue;
					if (itemChild is CompositeInfoItem)
					{
						foreach (KeyValuePair<InfoItem, string> infoItemFound in FindNonDeployableItems((CompositeInfoItem)itemChild))
						{
							if (!badItemsFound.ContainsKey(infoItemFound.Key))
							{
								badItemsFound.Add(infoItemFound.Key, infoItemFound.Value);
							}
						}

					}
					else if (itemChild.IsDataItem)
					{
						// For folder targets, the check looks at the wizard's overall target, not
						// at the folder's own parent. Data items are flagged only when that target
						// is a server, a site, or a document-type list or folder.
						CompositeInfoItem parent = _options.Target;
						bool deployToParent = false;
						if (parent is SPS2003VirtualServer || (parent).GetType().IsSubclassOf(typeof(SPS2003Site)))
						{
							deployToParent = true;
						}
					    else if (parent is SPS2003BaseList)
					    {
					        deployToParent = ((SPS2003BaseList) parent).BaseType ==
					                         (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
					    }
					    else if (parent is SPS2003Folder)
					    {
					        deployToParent = ((SPS2003Folder) parent).GetParentList().BaseType ==
					                           (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
					    }
					    if (deployToParent && !Options.AllBadItems.ContainsKey(itemChild))
						{
							Options.AllBadItems.Add(itemChild, "Data items cannot be deployed into libraries");
						}
						if (deployToParent && !badItemsFound.ContainsKey(itemChild))
						{
							badItemsFound.Add(itemChild, "Data items cannot be deployed into libraries");
						}
					}
				}
			}
			return badItemsFound;
		}

        /// <summary>
        /// Keeps a single navigation form. A new one is created and shown only when none exists or
        /// the old one was disposed. Otherwise the existing form is restored, activated and
        /// refilled.
        /// </summary>
        private InfoItemsMessageNavigationForm GetNonDeployableItemsForm(
			Dictionary<InfoItem, string> badItems,
            InfoStore targetStore, string title, string description)
        {
            if (_nonDeployableItemsForm == null || _nonDeployableItemsForm.IsDisposed)
            {
                // The new form gets the map passed in. The Disposed handler sets the field back to
                // null, so the next call after the user closes the form builds a fresh one.
                _nonDeployableItemsForm = new InfoItemsMessageNavigationForm(badItems, targetStore, title,
                                                                                        description);
                _nonDeployableItemsForm.Disposed += NonDeployableItemsFormDisposed;
                _nonDeployableItemsForm.Show();
            }
	        else
            {
				// Restore, Activate and Update reuse the window already on screen and refill it
				// with the new map and texts.
				_nonDeployableItemsForm.Restore();
				_nonDeployableItemsForm.Activate();
				_nonDeployableItemsForm.Update(badItems, targetStore, title, description);
            }

			return _nonDeployableItemsForm;
		}

        /// <summary>
        /// Updates the red labels and the link under the edit panels. Example: a map of 4 entries
        /// shows "Some items cannot be deployed(item count : 4).". An empty map clears both labels
        /// and hides the link. An empty param leaves the container label as it was.
        /// </summary>
        private void ShowNonDeployableItems(Dictionary<InfoItem, string> badItems, string param)
        {
            
            if (badItems.Count > 0)
            {
                this.lblNonDeployableItems.Text = String.Format("Some items cannot be deployed(item count : {0}).", badItems.Count);
                if (!String.IsNullOrEmpty(param))
                {
                    this.lblNonDeployableItemsContainer.Text = "Container : "+param;
                }
                this.linkLabel1.Visible = true;
                // The map itself is kept, not a copy. When the shared Options.AllBadItems is
                // passed, the link later shows what that map holds at click time, while the label
                // keeps the count from this call.
                this.badItemsToShow = badItems;
            }
            else
            {
                this.lblNonDeployableItemsContainer.Text = String.Empty;
                this.lblNonDeployableItems.Text = "";
                this.linkLabel1.Visible = false;
                this.badItemsToShow = new Dictionary<InfoItem, string>();
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
			// A copy of badItemsToShow is handed over, so the form's list does not change with
			// later edits to the live map. The store comes from the first wizard item, so
			// Options.Items must not be empty.
			Dictionary<InfoItem, string> badItems = new Dictionary<InfoItem, string>(0);
			foreach (KeyValuePair<InfoItem, string> keyValuePair in this.badItemsToShow)
			{
				badItems.Add(keyValuePair.Key, keyValuePair.Value);
			}
			InfoItemsMessageNavigationForm form = GetNonDeployableItemsForm(badItems, Options.Items[0].InfoStore,
                                                                            "Warning: Items not deployed",
                                                                            "The following items will not be deployed");
            form.Show();
        }

		/// <summary>
		/// Shows the non-deployable item warning at most once per param. It is skipped in delta
		/// migration and in auto-commit. A hidden or disposed form is thrown away first. Answering
		/// Yes to the prompt means the list is not opened.
		/// </summary>
		private void ShowWarningMessage(Dictionary<InfoItem, string> badItems, object param)
		{
			if (OptionDeployAsDeltaMigration)
				return;
			if (Utils.AutoCommit)
			{
				return;
			}
			if (_showWarningMessageForBadItems.Contains(param))
			{
				return;
			}
			// When a form is already visible, the prompt and the once-per-param record are both
			// skipped and the open form is only refilled.
			if (_nonDeployableItemsForm == null || _nonDeployableItemsForm.IsDisposed || ! _nonDeployableItemsForm.Visible)
			{
			    if (_nonDeployableItemsForm != null)
			    {
		            _nonDeployableItemsForm.Dispose();
		            _nonDeployableItemsForm = null;
			    }
			    _showWarningMessageForBadItems.Add(param);

                // An empty map still records the param, so a later call with the same param
                // returns early even if items have appeared by then.
                if (badItems.Count == 0)
                {
                    return;
                }
                
                if(MessageBoxManager.Instance.Show(_infoStore.InfoProject.VisualContainer.CurrentForm, "ViewNonDeployableItems") == DialogResult.Yes){
                    return;
                }
			}

			// The form gets a copy of the map, so later changes to the shared map do not change
			// what is shown.
			Dictionary<InfoItem, string> badItemsClone = new Dictionary<InfoItem, string>();
			foreach (KeyValuePair<InfoItem, string> keyValuePair in badItems)
			{
				badItemsClone.Add(keyValuePair.Key, keyValuePair.Value);
			}

			InfoItemsMessageNavigationForm form = GetNonDeployableItemsForm(badItemsClone, Options.Items[0].InfoStore,
                                                                            "Warning: Items not deployed",
                                                                            "The following items will not be deployed");
            form.Show();
		}

	    /// <summary>
	    /// Disposing the form raises its Disposed event, whose handler also clears the field.
	    /// Clearing it here as well keeps the field null even before that handler runs.
	    /// </summary>
	    public void HideNonDeployableItemsForm()
        {
            if (this._nonDeployableItemsForm != null)
            {
                this._nonDeployableItemsForm.Dispose();
                this._nonDeployableItemsForm = null;
            }
        }

        private void NonDeployableItemsFormDisposed(object sender, EventArgs e)
        {
            _nonDeployableItemsForm = null;
        }

		/// <summary>
		/// The visual manager is created in the constructor and owned by this panel, and its
		/// ImageList supplies the tree icons, so it is released together with the designer
		/// components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_virtualManager != null)
				{
					_virtualManager.Dispose();
					_virtualManager = null;
				}
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// When the parent has options, the rebuild starts at the parent, so sibling order and the
		/// parent's documents node are refreshed as well. A root starts at itself. The selected
		/// item's node is selected again afterwards, because a rebuild can detach and re-insert it.
		/// </summary>
		public void UpdateNodes(CompositeInfoItem item)
		{
			if (item == null)
			{
				return;
			}

			if (item.IsFiltered || item.IsBroken)
			{
				return;
			}

			if (item.Parent == null ||
                _options[item.Parent] == null)
			{
				ConcreteUpdateNodes(item);
			}
			else
			{
				ConcreteUpdateNodes(item.Parent);
			}
            TreeNode node;
			if (_currentOptions != null && _compositeToNode.TryGetValue((_currentOptions.Item), out node))
			{
				treeViewHierarchy.SelectedNode = node;
			}
		}

		/// <summary>
		/// Rebuilds the tree node for one item and, recursively, for its shown children. It adds,
		/// moves or removes the node and its synthetic "Documents" and default-library nodes. Nodes
		/// under collapsed, invisible branches are skipped, so expanding a node (AfterExpand) has
		/// to call this again.
		/// </summary>
		public void ConcreteUpdateNodes(CompositeInfoItem item)
		{
			if (item == null || item.IsFiltered || item.IsBroken)
			{
				return;
			}

			// Template objects listed among a site's children are not shown as tree nodes.
			if (item is SPS2003ListTemplate)
			{
				return;
			}

			// itemOptions is used below without a null check, so every item that reaches this
			// point must have options.
			CompositeDeploymentOptions itemOptions = _options[item];
			CompositeDeploymentOptions parentOptions;
			if (item.Parent != null)
			{
				parentOptions = _options[item.Parent];
			}
			else
			{
				parentOptions = null;
			}
			if (itemOptions.ListTemplate != null)
			{
				// The list of content-type names is filled once, only while ListValues is null.
				// Ids with no matching default content type are skipped silently.
				if (itemOptions.ListTemplate is SPS2003BaseList && ((SPS2003BaseList)itemOptions.ListTemplate).ContentTypesId != null)
				{
					if (((SPS2003BaseList)itemOptions.ListTemplate).ChildrenPropertySet["ContentType"].ListValues == null)
					{
						((SPS2003BaseList)itemOptions.ListTemplate).ChildrenPropertySet["ContentType"].ListValues =
							new List<string>();
						Dictionary<string, string> allDefaultContentTypes = DefaultContentTypes.GetAllDefaultContentTypes();
						foreach (string id in ((SPS2003BaseList)itemOptions.ListTemplate).ContentTypesId)
						{
							string name;
							if (allDefaultContentTypes.TryGetValue(id, out name))
								((SPS2003BaseList)itemOptions.ListTemplate).ChildrenPropertySet["ContentType"].ListValues.Add(name);
						}
					}
				}
				else if (itemOptions.ListTemplate is SPS2003SiteTemplateList &&
						 ((SPS2003SiteTemplateList)itemOptions.ListTemplate).ContentTypesId != null)
				{
					if (((SPS2003SiteTemplateList)itemOptions.ListTemplate).PropertySet["ContentType"] != null &&
						((SPS2003SiteTemplateList)itemOptions.ListTemplate).PropertySet["ContentType"].ListValues == null)
					{
						((SPS2003SiteTemplateList)itemOptions.ListTemplate).PropertySet["ContentType"].ListValues =
							new List<string>();
						Dictionary<string, string> allDefaultContentTypes = DefaultContentTypes.GetAllDefaultContentTypes();
						foreach (string id in ((SPS2003SiteTemplateList)itemOptions.ListTemplate).ContentTypesId)
						{
							string name;
							if (allDefaultContentTypes.TryGetValue(id, out name))
								((SPS2003SiteTemplateList)itemOptions.ListTemplate).PropertySet["ContentType"].ListValues.Add(name);
						}
					}
				}
			}

			// When the item should not have a node, the node and its whole subtree are detached,
			// but the map entries stay for a later rebuild.
			bool hasNode = HasNode(item);
			TreeNode node;
			_compositeToNode.TryGetValue(item, out node);
			string text = string.Empty;
			// The subtree is skipped if it cannot be seen at all. It is rebuilt later when the
			// user expands its parent.
			if (node != null && node.IsExpanded == false && node.IsVisible == false && IsAnySubNodeVisible(node) == false && node.Parent != null && node.Parent.IsVisible == false)
			{
				return;
			}
			bool nodeRemoved = false;
			if (hasNode == false)
			{
				RemoveNodeFromParent(node);
				nodeRemoved = true;
			}
			else
			{
				bool isSite = false;
				if (node == null)
				{
					node = new TreeNode();
					_nodeToComposite[node] = item;
					_compositeToNode[item] = node;
				}


				// text is still empty at this point, so this just starts it from DisplayName
				// unless DisplayName is also empty.
				if (String.Compare(text,
								   item.DisplayName,
								   true) != 0)
				{
					text = item.DisplayName;
				}

				SetNodeImage(node,
							 itemOptions.TargetType);

				// For a site target the node shows the options title, and the site's default
				// library node is added, renamed or removed to match the chosen template.
				if (itemOptions.TargetType != null &&
					itemOptions.TargetType.IsSubclassOf(typeof(SPS2003Site)))
				{
					if (String.Compare(text,
									   itemOptions.Title,
									   true) != 0)
					{
						text = itemOptions.Title;
					}

					TreeNode defaultDocsNode;
					_compositeToDefaultDocsNode.TryGetValue(item,
															out defaultDocsNode);
					// A site whose template has a visible auto-created document library gets a
					// default library node as its first child. isSite records that the site's
					// documents can go there.
					if (itemOptions.Template != null)
					{
						SPS2003SiteTemplateList docLib = GetSiteTemplateLib(itemOptions.Template);
						if (docLib != null)
						{
							isSite = true;
							if (defaultDocsNode == null)
							{
								// The default library node is marked with Tag = true.
								// AddNodeToParent keeps tagged nodes ahead of alphabetically
								// sorted siblings.
								defaultDocsNode = new TreeNode(docLib.Title);
								_compositeToDefaultDocsNode[item] = defaultDocsNode;
								defaultDocsNode.Tag = true;
							}
							else if (defaultDocsNode.Text != docLib.Title)
							{
								defaultDocsNode.Text = docLib.Title;
							}
							// A picture library template gets the image library icon. Every other
							// default library gets the document library icon.
							if (docLib.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary)
							{
								SetNodeImage(defaultDocsNode,
											 typeof(SPS2003ImageLibrary));
							}
							else
							{
								SetNodeImage(defaultDocsNode,
											 typeof(SPS2003DocumentLibrary));
							}
							// first is true, so the default library node goes to index 0 each time
							// it is attached.
							AddNodeToParent(defaultDocsNode,
											node,
											true);
						}
						else
						{
							RemoveNodeFromParent(defaultDocsNode);
						}
					}
					else
					{
						RemoveNodeFromParent(defaultDocsNode);
					}
				}
				else
				{
					// List, library and folder targets show a non-empty options title. An existing
					// (auto-created) template overrides that with the template's own title, even
					// when the template title is empty.
					if (itemOptions.TargetType != null &&
						(itemOptions.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||
						 itemOptions.TargetType == typeof(SPS2003BaseList) ||
						 itemOptions.TargetType == typeof(SPS2003Folder)))
					{
						if (String.Compare(text,
										   itemOptions.Title,
										   true) != 0 &&
							!String.IsNullOrEmpty(itemOptions.Title))
						{
							text = itemOptions.Title;
						}
						if (itemOptions.ListTemplate != null)
						{
							if (itemOptions.ListTemplate is SPS2003ListTemplate &&
								((SPS2003ListTemplate)itemOptions.ListTemplate).IsAutomaticallyCreated)
							{
								text = ((SPS2003ListTemplate)itemOptions.ListTemplate).Title;
							}
							else if (itemOptions.ListTemplate is SPS2003SiteTemplateList &&
									 ((SPS2003SiteTemplateList)itemOptions.ListTemplate).AutoCreated)
							{
								text = ((SPS2003SiteTemplateList)itemOptions.ListTemplate).Title;
							}
						}
					}
					// A non-site target has no default library node, so one left from an earlier
					// site choice is detached.
					TreeNode defaultDocsNode;
					if (_compositeToDefaultDocsNode.TryGetValue(item,
					                                            out defaultDocsNode))
					{
						RemoveNodeFromParent(defaultDocsNode);
					}
				}

				if (itemOptions.TargetType == typeof(IDoNotDeployOption))
				{
					if (String.Compare(text,
									   itemOptions.Title,
									   true) != 0 &&
						!String.IsNullOrEmpty(itemOptions.Title))
					{
						text = itemOptions.Title;
					}
				}

				// parentNode stays null for roots and for items whose parent has no options, which
				// makes AddNodeToParent put the node at the top level.
				TreeNode parentNode = null;
				if (parentOptions != null)
				{
					// A folder placed directly under a new site hangs under that site's default
					// document library node, not under the site node itself.
					if (parentOptions.TargetType != null &&
						parentOptions.TargetType.IsSubclassOf(typeof(SPS2003Site)) &&
						itemOptions.TargetType == typeof(SPS2003Folder) &&
						_compositeToDefaultDocsNode.ContainsKey(item.Parent))
					{
						_compositeToDefaultDocsNode.TryGetValue(item.Parent,
																out parentNode);
					}
					else
					{
						_compositeToNode.TryGetValue(item.Parent,
													 out parentNode);
					}
				}

				// The compare ignores case, so a title that differs only in letter case is not
				// applied. Example: node text "Docs" and new text "docs" leave the node showing
				// "Docs".
				if (String.Compare(node.Text,
								   text,
								   true) != 0)
				{
					node.Text = text;
				}

				// If the node is actually inserted, AddNodeToParent calls ConcreteUpdateNodes
				// again for this same item before returning.
				AddNodeToParent(node,
								parentNode);

				// Example: a list whose template has the document-library base type gets a
				// documents node; a plain list does not; a site gets one only when a default
				// library node was built above; a folder or library always does.
				bool containsDocuments = false;
				if (itemOptions.TargetType != typeof(SPS2003List))
				{
					if (itemOptions.TargetType != null && itemOptions.TargetType.IsSubclassOf(typeof(SPS2003Site)))
					{
						containsDocuments = isSite;
					}
					else
					{
						containsDocuments = true;
					}
				}
				else
				{
					if (itemOptions.ListTemplate is SPS2003ListTemplate)
					{
						containsDocuments =
							((SPS2003ListTemplate)itemOptions.ListTemplate).BaseType ==
							(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
					}
					else if (itemOptions.ListTemplate is SPS2003SiteTemplateList)
					{
						containsDocuments =
							((SPS2003SiteTemplateList)itemOptions.ListTemplate).BaseType ==
							(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
					}
				}

				// No documents node is shown when the item is not deployed, its documents are off,
				// or file deployment is off globally.
				if (itemOptions.TargetType == typeof(IDoNotDeployOption) ||
					itemOptions.DeployDocuments == false ||
					Options.DeployFiles == false)
				{
					containsDocuments = false;
				}

				TreeNode documentsNode;
				_compositeToDocsNode.TryGetValue(item,
												 out documentsNode);

				// For a site the documents node goes under its default library node, otherwise it
				// goes first under the item's own node. Flat deploy labels it "All Documents",
				// since subfolder content is gathered into it.
				if (itemOptions.DeployDocuments && containsDocuments)
				{
					if (documentsNode == null)
					{
						documentsNode = new TreeNode();
						_compositeToDocsNode[item] = documentsNode;
						documentsNode.Tag = true;
					}

					string documentsText;
					documentsText = itemOptions.FlatDeploy
								? "All Documents"
								: "Documents";

					if (documentsNode.Text != documentsText)
					{
						documentsNode.Text = documentsText;
					}

					// Passing null makes SetNodeImage use the file icon.
					SetNodeImage(documentsNode,
								 null);
					if (itemOptions.TargetType != null && itemOptions.TargetType.IsSubclassOf(typeof(SPS2003Site)) &&
						_compositeToDefaultDocsNode.ContainsKey(item))
					{
						TreeNode defaultDocsNode =
							_compositeToDefaultDocsNode[item];
						AddNodeToParent(documentsNode,
										defaultDocsNode,
										true);
					}
					else
					{
						AddNodeToParent(documentsNode,
										node,
										true);
					}
				}
				else
				{
					RemoveNodeFromParent(documentsNode);
				}
			}

			// Children are rebuilt only when this node is expanded, is a root, or sits under a
			// visible parent. This keeps the work limited to the part of the tree the user can
			// reach.
			if (nodeRemoved == false)
			{
				if (node.IsExpanded || node.Parent == null || node.Parent.IsVisible)
				{
					foreach (InfoItem childItem in item)
					{
						if (childItem.IsFiltered || childItem.IsBroken)
						{
							continue;
						}
						if (childItem is CompositeInfoItem &&
							(childItem is SPS2003ListTemplate) == false)
						{
							if (itemOptions.DeployChildren &&
								itemOptions.TargetType != typeof(IDoNotDeployOption))
							{
								ConcreteUpdateNodes((CompositeInfoItem)childItem);

								// After the first child is rebuilt, recursion continues only when
								// this is the expanded node, or nothing is being expanded, or the
								// expanded node is a default library. Otherwise it stops, which
								// limits the work done on one expand.
								if (_currentNode == null ||
									node == _currentNode ||
									_compositeToDefaultDocsNode.ContainsValue(_currentNode))
								{
									continue;
								}
								return;
							}
							// Children that were not rebuilt, because the hierarchy is not
							// deployed or the item is not deployed, have their nodes detached.
							TreeNode childNode;
							if (_compositeToNode.TryGetValue(childItem,
															 out childNode))
							{
								RemoveNodeFromParent(childNode);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search over all descendants. It returns true as soon as any descendant node
		/// reports IsVisible.
		/// </summary>
		private static bool IsAnySubNodeVisible(TreeNode node)
		{
			bool result = false;
			if (node.Nodes.Count == 0)
			{
				return false;
			}
			foreach(TreeNode subNode in node.Nodes)
			{
				if (subNode.IsVisible)
				{
					return true;
				}
				result = result || IsAnySubNodeVisible(subNode);
				if (result)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Adds in sorted position, after all Tag = true nodes.
		/// </summary>
		private void AddNodeToParent(TreeNode node,
									 TreeNode parent)
		{
			AddNodeToParent(node,
							parent,
							false);
		}

		/// <summary>
		/// Inserts the node under parent, or at the root when parent is null. With first, it goes
		/// to index 0. Otherwise it goes in case-insensitive alphabetical order, after every node
		/// whose Tag is true. Calling this again for a node already there does nothing.
		/// </summary>
		private void AddNodeToParent(TreeNode node,
									 TreeNode parent,
									 bool first)
		{
			if (node == null)
			{
				return;
			}
			TreeNodeCollection nodes;
			if (parent == null)
			{
				nodes = treeViewHierarchy.Nodes;
			}
			else
			{
				nodes = parent.Nodes;
			}
			// A node already in the right collection is left alone. This also ends the re-entry
			// from ConcreteUpdateNodes at the bottom of this method.
			if (nodes.Contains(node))
			{
				return;
			}
			// Moving a node from another parent detaches its whole subtree as well. The
			// ConcreteUpdateNodes call at the end rebuilds it under the new parent.
			if (node.Parent != parent &&
				node.Parent != null)
			{
				RemoveNodeFromParent(node);
			}

			// A node still attached to the tree is taken out of the root collection. A TreeNode
			// cannot be inserted twice.
			if (node.TreeView != null)
			{
				treeViewHierarchy.Nodes.Remove(node);
			}

			if (first)
			{
				nodes.Insert(0,
							 node);
			}
			else
			{
				// Example: siblings are [default library (Tag true), "Alpha", "Gamma"] and "Beta"
				// is inserted. The tagged node and "Alpha" are skipped, the walk stops at "Gamma",
				// and "Beta" goes in at Gamma's index. Any non-null Tag here must be a bool, or
				// the cast throws.
				TreeNode currentNode = nodes.Count > 0 ? nodes[0] : null;
				while (currentNode != null &&
					   ((currentNode.Tag != null && (bool)currentNode.Tag == true) || String.Compare(currentNode.Text,
																									node.Text,
																									true) < 0))
				{
					currentNode = currentNode.NextNode;
				}

				if (currentNode == null)
				{
					nodes.Add(node);
				}
				else
				{
					nodes.Insert(currentNode.Index,
								 node);
				}
			}
			// Re-adding a node refreshes its own subtree. That can re-enter ConcreteUpdateNodes
			// for the same item.
			CompositeInfoItem item;
			if (_nodeToComposite.TryGetValue(node,
											 out item))
			{
				ConcreteUpdateNodes(item);
			}
		}

		/// <summary>
		/// Detaches a node from its tree and detaches its whole subtree first. The children are
		/// copied into a list before removal, because the collection changes during iteration. Null
		/// is ignored.
		/// </summary>
		private static void RemoveNodeFromParent(TreeNode node)
		{
			if (node == null)
			{
				return;
			}
			
			if (node.Nodes.Count > 0)
			{
				List<TreeNode> nodesInCollection = new List<TreeNode>(node.Nodes.Count);
				foreach(TreeNode nodeInCollection in node.Nodes)
				{
					nodesInCollection.Add(nodeInCollection);
				}
				
				foreach(TreeNode nodeInCollection in nodesInCollection)
				{
					RemoveNodeFromParent(nodeInCollection);
				}
			}
			
			// A top-level node has a null Parent, so it is not taken out of the tree view here.
			// Only its children are detached.
			if (node.Parent != null)
			{
				node.Remove();
			}
		}

		/// <summary>
		/// Tells whether the item gets its own node. Root items, and items whose parent has no
		/// options, always do. Items with no target type do not. Children of a flat-deployed
		/// parent, or of a parent whose hierarchy is not deployed, do not.
		/// </summary>
		private bool HasNode(CompositeInfoItem item)
		{
			if (item == null)
			{
				return false;
			}
			if (item.IsFiltered)
			{
				return false;
			}

			if (item.IsBroken)
			{
				return false;
			}
			CompositeDeploymentOptions itemOptions = _options[item];
			CompositeDeploymentOptions parentOptions;
			if (item.Parent != null)
			{
				parentOptions = _options[item.Parent];
			}
			else
			{
				parentOptions = null;
			}

			if (item.Parent == null ||
				parentOptions == null)
			{
				return true;
			}

			if (itemOptions == null || itemOptions.TargetType == null)
			{
				return false;
			}
			// Example: a parent with FlatDeploy set or with DeployChildren cleared gives its child
			// composites no nodes of their own.
			if (parentOptions.FlatDeploy || parentOptions.DeployChildren == false)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Recomputes every target URL in ascending NewUrl order, so that a parent's URL is settled
		/// before its children take their parentSite from it. In delta migration, a target found in
		/// the root source/target info or in the migration database takes priority, and that item's
		/// legal URL check is skipped.
		/// </summary>
		private void UpdateAllOptionsURLs()
		{
			// The cache is emptied on every run, so in delta migration the first cache miss in a
			// run queries the database again.
			_lrsDbSourceToTargetUrlCache.Clear();

			// Sorting by NewUrl puts a parent before its children because a prefix sorts first,
			// for example "/sites/a" before "/sites/a/Docs".
			foreach (KeyValuePair<CompositeInfoItem, CompositeDeploymentOptions> keyValuePair in _options.Options.OrderBy(x => x.Value.NewUrl))
			{
				CompositeDeploymentOptions optionsCompo = keyValuePair.Value;
				if (optionsCompo.Item != null)
				{
					if (OptionDeployAsDeltaMigration)
					{

						// The root source/target info is matched by exact string equality against
						// the item's UrlForReports.
						var existingSource = AutoMigration.GetRootDeploySourceTargetInfo().FirstOrDefault(x =>
						{
							return x.SourceUrl == optionsCompo.Item.UrlForReports;
						});

						// A hit whose target URL exists among the target store's items makes the
						// options adopt that item's type, URL and name. FoundInLRSId is emptied,
						// and continue skips the legal URL step for this item.
						if (existingSource != null && !String.IsNullOrEmpty(existingSource.TargetUrl))
						{
							var alreadyExistingItem = _infoStore.AllItems.FirstOrDefault(x => x.Url == existingSource.TargetUrl);

							if (alreadyExistingItem != null)
							{
								
								// Check Source type and set type if needed 
								var targetItemType = alreadyExistingItem.GetType();
								if (optionsCompo.TargetType != targetItemType)
									optionsCompo.TargetType = targetItemType;

								// refresh data options
								optionsCompo.NewUrl = alreadyExistingItem.Url;
								optionsCompo.Title = alreadyExistingItem.Name;
								optionsCompo.FoundInLRSId = "";
								optionsCompo.DefaultTitle = alreadyExistingItem.Name;
								optionsCompo.FoundInLRS = true;

								Log.WriteLine(LogLevel.INFO2, this, "Item - '{0}' Found in RootDeploySourceTargetInfo and DeployerAllItems", alreadyExistingItem.Url);
								continue;
							}
							else
							{
								Log.WriteLine(LogLevel.INFO2, this, "Source Item - '{0}' Found in RootDeploySourceTargetInfo but not found in DeployerAllItems , Count - '{1}'", optionsCompo.Item.UrlForReports,_infoStore.AllItems.Count());
							}
						}

						// The migration database is queried only on a cache miss. The fetch clears
						// and refills the shared cache, so one query fills it for every later
						// item. A failed fetch is only logged, and that item then falls back to
						// normal URL handling.
						if (_lrsDbSourceToTargetUrlCache == null || !_lrsDbSourceToTargetUrlCache.ContainsKey(optionsCompo.Item.UrlForReports))
                        {
                            
                            try
                            {
                                Log.WriteLine(LogLevel.INFO2, this,
                                                "DeployWizardPanelComposite : Fetching data from Migration Database.");

                                // The parent path is NewUrl up to its last '/', for example
                                // "/sites/a/Docs" gives "/sites/a". A NewUrl with no '/' makes
                                // Substring throw, and the catch below logs that.
                                string targetParentPath = optionsCompo.NewUrl.Substring(0, optionsCompo.NewUrl.LastIndexOf('/'));

                                MigrationDataHelper helper = new MigrationDataHelper(optionsCompo.Item.InfoStore.InfoStoreType.ToString(), optionsCompo.Item.UrlForReports, targetParentPath, null, (_infoStore.InfoStoreType ==InfoStoreType.SPS2003) ,_infoStore.NetworkConfiguration._sps2003NetworkConfiguration);
                                helper.FetchBySourceTargetURLs();
                                FillLrsDbSourceToTargetUrlCache(helper.GelAllAvailableItems());
                            }
                            catch (Exception e)
                            {
                                Log.WriteLine(LogLevel.INFO2, this,
                                              "DeployWizardPanelComposite : Problem Fetching data from Migration Database.",
                                              e.ToString());
                            }


                        }

						// A database hit always takes the stored URL, name and id. The target type
						// is adopted only when an item with that URL exists in the target store.
						if (_lrsDbSourceToTargetUrlCache.ContainsKey(optionsCompo.Item.UrlForReports))
						{
							Log.WriteLine(LogLevel.INFO2, this, "Source Item - '{0}' found in Migration Database", optionsCompo.Item.UrlForReports);

							var foundItem = _lrsDbSourceToTargetUrlCache[optionsCompo.Item.UrlForReports];
						    
							if (foundItem != null)
							{
                                var alreadyExistingItem = _infoStore.AllItems.FirstOrDefault(x => x.Url == foundItem.URL);

                                if (alreadyExistingItem != null)
                                {
                                    // Check Source type and set type if needed 
                                    var targetItemType = alreadyExistingItem.GetType();
                                    if (optionsCompo.TargetType != targetItemType)
                                        optionsCompo.TargetType = targetItemType;
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.INFO2, this, "Source Item - '{0}' not found in DeployerAllItems, Count -'{1}'", optionsCompo.Item.UrlForReports, _infoStore.AllItems.Count());
                                }

							    optionsCompo.NewUrl = foundItem.URL;
							    optionsCompo.Title = foundItem.Name;
                                optionsCompo.FoundInLRSId = foundItem.Id;
                                optionsCompo.DefaultTitle = foundItem.Name;
							    optionsCompo.FoundInLRS = true;
							    continue;
							}

						    Log.WriteLine(LogLevel.INFO2, this, "Source Item - '{0}' found in MigrationDB but fountItem is null", optionsCompo.Item.UrlForReports);
						}
						else
						{
							Log.WriteLine(LogLevel.INFO2, this, "Source Item - '{0}' Not found in MigrationDB", optionsCompo.Item.UrlForReports);
						}
					}

					// Root composites of a store whose generic type is
					// InfoStoreGenericType.SharePoint use DisplayName. Other items use the last
					// segment of their source URL, split on their own store's separator.
					string itemTitle;
					if (optionsCompo.Item is Talnelio.DE2.BusinessLogic.IRootCompositeInfoItem && 
						InfoStoreUtility.GetInfoStoreGenericType(optionsCompo.Item.InfoStore) == InfoStoreGenericType.SharePoint)
                    {
						 itemTitle = optionsCompo.Item.DisplayName;
                    }
					else
                    {
					    int slashIndex = optionsCompo.Item.Url.LastIndexOf(optionsCompo.Item.InfoStore.UrlSeparator);
					    itemTitle = optionsCompo.Item.Url.Substring(slashIndex + 1);
                    }
                    // When the last segment of the source URL differs from the item name, that
                    // segment is kept as the default relative URL.
                    if (String.Compare(itemTitle,
									   optionsCompo.Item.Name) != 0)
					{
						if (!optionsCompo.IsRelativeUrl)
						{
							optionsCompo.IsRelativeUrl = true;
							optionsCompo.DefaultRelativeUrl = itemTitle;
						}
					}
				}
                
				// Items with no target type or set to not deploy keep their URL as it is.
				if (optionsCompo.TargetType == null ||
					optionsCompo.TargetType == typeof(IDoNotDeployOption))
				{
					continue;
				}

				bool deployToParent = true;
				CompositeInfoItem parent = optionsCompo.Item.Parent;
				string param = _options.Target.InfoStore.UrlSeparator.ToString(CultureInfo.InvariantCulture);

				string newPath = optionsCompo.NewUrl;
				// Example: NewUrl "/sites/a/Docs" has its last separator at index 8, so newPath is
				// "Docs". When the separator is at index 0 or missing, the whole NewUrl is used.
				int lastSeparator = newPath.LastIndexOf(param);
				newPath = lastSeparator > 0 ? newPath.Substring(lastSeparator + 1) : newPath;
				string parentSite;
				// For roots, and items whose parent has no options, the parent site is the NewUrl
				// prefix before the last separator, so "/sites/a/Docs" gives "/sites/a".
				if (parent == null || _options[parent] == null)
				{
					parentSite = optionsCompo.NewUrl.Substring(0, lastSeparator);
					deployToParent = false;
				}
				else
				{
					// The parent's NewUrl has already been fixed earlier in this loop, thanks to
					// the sort order.
					parentSite = _options[parent].NewUrl;
				}
				// GetLegalURLForItem returns only a leaf segment. Example: if it returns "Docs1"
				// for "Docs", NewUrl "/sites/a/Docs" becomes "/sites/a/Docs1".
				var url = _options.Target.InfoStore.GetLegalURLForItem(optionsCompo.TargetType, _options.Target, newPath, true, _options, optionsCompo, parentSite, deployToParent);
				// The URL is rewritten only when the legal form differs, in case or in length. The
				// prefix up to and including the last separator is kept.
				if (String.Compare(url, newPath, true) != 0 || url.Length != newPath.Length)
				{
					int index = optionsCompo.NewUrl.LastIndexOf(param);
					optionsCompo.NewUrl = optionsCompo.NewUrl.Substring(0, index + 1) + url;
				}
			}
		}

		/// <summary>
		/// Replaces the whole shared cache with the given list, keyed by source URL; a later
		/// duplicate key overwrites an earlier one. A null or empty list leaves the cache as it
		/// was.
		/// </summary>
		private void FillLrsDbSourceToTargetUrlCache(List<DeploymentListItem> list)
		{
			if (list == null) return;
			if (list.Count == 0) return;

			if (_lrsDbSourceToTargetUrlCache == null)
			    _lrsDbSourceToTargetUrlCache = new Dictionary<string, DeployItemHeplerTargetItem>();
			
            _lrsDbSourceToTargetUrlCache.Clear();
			foreach (DeploymentListItem item in list)
			{
				// A later entry with the same SourceUrl overwrites the earlier one. The parent URL
				// is stored in ParentGuid.
				_lrsDbSourceToTargetUrlCache[item.SourceUrl] = new DeployItemHeplerTargetItem
				{
                    Id = item.ItemId,
					Name = item.ItemName,
					URL = item.TargetUrl,
					ParentGuid = item.ParentUrl
				};
			}
		}
		
		/// <summary>
		/// This overload also rebuilds the item's tree nodes at the end.
		/// </summary>
		private void UpdateOptionsToUi(CompositeDeploymentOptions options)
		{
			UpdateOptionsToUi(options, true);
		}

		/// <summary>
		/// Copies one item's options into the radio buttons, checkboxes and edit panels. It returns
		/// at once while an option or GUI update is running, which stops the event handlers it
		/// triggers from writing half-set values back. Passing null disables the controls.
		/// </summary>
		private void UpdateOptionsToUi(CompositeDeploymentOptions options, bool updateNodes)
		{
			if (_updatingOption || _updatingGUI)
			{
				return;
			}
			// _updatingGUI is cleared near the end. Everything in between runs with the control
			// handlers returning early.
			_updatingGUI = true;

			if (options != null)
			{
				// The combo is refilled first so that SelectListTemplate further down can find the
				// template names.
				UpdateListCombobox();
			}

			checkBoxDeployHierarchy.Enabled = options != null && options.TargetType != typeof(IDoNotDeployOption);
			checkBoxDeployItems.Enabled = options != null && options.TargetType != typeof(IDoNotDeployOption);
			SetTargetTypeToRadioButtons(options == null ? null : options.TargetType);
			CompositeInfoItem currentItem = CurrentItem;
			// The Site button starts disabled. For a root item it is enabled only under a site or
			// virtual server target, when the item is not a non-document list, and when templates
			// of the labelled kind exist. For a child it is enabled only when the parent deploys
			// as a site, and for a folder only when the folder's list is document-library-based.
			radioButtonSite.Enabled = false;
			if (options != null && currentItem != null)
			{
				if (currentItem.Parent == null ||
					_options[currentItem.Parent] == null)
				{
					if (_options.Target is SPS2003Site ||
						_options.Target is SPS2003VirtualServer)
					{
						bool enableRadioButton = true;
						if (currentItem is SPS2003BaseList)
						{
							if (((SPS2003BaseList)currentItem).BaseType !=
								(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
							{
								enableRadioButton = false;
							}
						}
						// Radio button text is compared literally. The constructor changes "&Site"
						// to "Area" when the target sits under an area, and this check follows
						// that text.
						if (radioButtonSite.Text == "&Site" &&
							_infoStore.WssSiteTemplates.Count() == 0)
						{
							enableRadioButton = false;
						}
						else if (radioButtonSite.Text == "Area" &&
								 _infoStore.PortalSiteTemplates.Count() == 0)
						{
							enableRadioButton = false;
						}
						radioButtonSite.Enabled = enableRadioButton;
					}
				}
				else
				{
					if (_options[currentItem.Parent].TargetType.IsSubclassOf(
						       typeof(SPS2003Site)))
					{
						if (currentItem is SPS2003Folder)
						{
							if (((SPS2003Folder)currentItem).GetParentList().BaseType ==
							    (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
							{
								if (radioButtonSite.Text == "&Site" &&
									_infoStore.WssSiteTemplates.Count() > 0)
								{
									radioButtonSite.Enabled = true;
								}
								else if (radioButtonSite.Text == "Area" &&
										 _infoStore.PortalSiteTemplates.Count() > 0)
								{
									radioButtonSite.Enabled = true;
								}
							}
						}
						else
						{
						    if (radioButtonSite.Text == "&Site" &&
						        _infoStore.WssSiteTemplates.Count() > 0)
						    {
						        radioButtonSite.Enabled = true;
						    }
						    else if (radioButtonSite.Text == "Area" && _infoStore.PortalSiteTemplates.Count() > 0)
						    {
						        radioButtonSite.Enabled = true;
						    }
						}
					}
				}
			}
			// List is enabled only when the combo has entries and the item would end up inside a
			// site: either a root under a site target, or a child whose parent deploys as a site.
			radioButtonList.Enabled = (options != null && currentItem != null && comboBoxLists.Items.Count > 0 &&
									  (((currentItem.Parent == null ||
										 _options[currentItem.Parent] == null) &&
										_options.Target.GetType().IsSubclassOf(typeof(SPS2003Site))) ||
									   (currentItem.Parent != null &&
										_options[currentItem.Parent] != null &&
										_options[currentItem.Parent].TargetType.IsSubclassOf(typeof(SPS2003Site)))));
			// Folder is enabled for a root under a folder target and for any child with a deployed
			// parent. The block below narrows the second case.
			radioButtonFolder.Enabled = (options != null && currentItem != null &&
										(((currentItem.Parent == null ||
										   _options[currentItem.Parent] == null) &&
										  _options.Target is SPS2003Folder) ||
										 (currentItem.Parent != null &&
										  _options[currentItem.Parent] != null)));

			// _options is indexed with a possibly null Parent here. That indexer must accept a
			// null key, because the same pattern is used for root items throughout this class.
			radioButtonDoNotDeploy.Enabled = options != null && currentItem != null && _options[currentItem.Parent] != null;

			if (currentItem != null && currentItem.Parent != null && _options[currentItem.Parent] != null)
			{
				// Later checks override earlier ones. A parent site template without a default
				// library turns folders off. A source list then sets the result from its own base
				// type. A parent deploying as a list finally sets it from that template's folder
				// support.
				bool folderAreCreatable = radioButtonFolder.Enabled;
				CompositeDeploymentOptions parentOption = _options[currentItem.Parent];

				if (parentOption.TargetType.IsSubclassOf(typeof(SPS2003Site)) &&
					parentOption.Template != null &&
					parentOption.Template.HasDefaultDocLib() == false)
				{
					folderAreCreatable = false; // SPS2003Folders can't be created if there's no default doc library.
				}

				if (currentItem is SPS2003List)
				{
					folderAreCreatable = (((SPS2003List) currentItem).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary);
				}

				if (parentOption.TargetType == typeof(SPS2003List))
				{
					if (parentOption.ListTemplate is SPS2003ListTemplate)
					{
						folderAreCreatable =
							((SPS2003ListTemplate)parentOption.ListTemplate).CanSupportFolders;
					}
					else if (parentOption.ListTemplate is SPS2003SiteTemplateList)
					{
						folderAreCreatable =
							((SPS2003SiteTemplateList)parentOption.ListTemplate).CanSupportFolders;
					}
				}

				radioButtonFolder.Enabled = radioButtonFolder.Enabled && folderAreCreatable;
			}
			else if (currentItem != null)
			{
				if (currentItem.Parent == null ||
					_options[currentItem.Parent] == null)
				{
					if (_options.Target is SPS2003BaseList)
					{
						if (((SPS2003BaseList)Options.Target).CanSupportFolders == false)
						{
							radioButtonFolder.Enabled = false;
						}
					}
				}
			}


			// The site and list panels get the type and template even if they end up hidden.
			panelCreateNewSite.SetSiteType(options == null ? null : options.TargetType);
			panelCreateNewList.ListTemplate = options == null ? null : options.ListTemplate;

			// TargetType is dereferenced here, so non-null options must carry a target type.
			if (options != null && options.TargetType.IsSubclassOf(typeof(SPS2003BaseList)))
			{
				panelCreateNewList.Options = _options;
				panelCreateNewList.ItemOptions = options;

				if (options.Item.Parent != null && _options[options.Item.Parent] != null)
				{
					panelCreateNewList.ParentIsDeployed = true;
					panelCreateNewList.ParentUrl = _options[options.Item.Parent].NewUrl;
				}

                if (options.Item != null && options.Item.SourceItem != null && options.Item.SourceItem.InfoStore != null)
			    {
			        char separator = options.Item.SourceItem.InfoStore.UrlSeparator;
			        // ItemURL is the item's last URL segment, split on the source store's
			        // separator. Example: "/x/Docs" gives "Docs".
			        panelCreateNewList.ItemURL = options.Item.Url.Substring(options.Item.Url.LastIndexOf(separator) + 1);
			    }
			}

			if (options != null && options.TargetType == typeof(SPS2003Folder))
			{
				panelFolder.Options = _options;
				panelFolder.ItemOptions = options;

				if (options.Item.Parent != null && _options[options.Item.Parent] != null)
				{
					panelFolder.ParentIsDeployed = true;
					panelFolder.ParentUrl = _options[options.Item.Parent].NewUrl;
				}

                if (options.Item != null && options.Item.SourceItem != null && options.Item.SourceItem.InfoStore != null)
                {
                    char separator = options.Item.SourceItem.InfoStore.UrlSeparator;
                    panelFolder.ItemURL = options.Item.Url.Substring(options.Item.Url.LastIndexOf(separator) + 1);
                }
			}

			// Area and site titles and descriptions are reset, and Clear is called on the list and
			// folder panels, before the visible panel is filled below.
			ClearAllPanels();

			bool editTitle = false;
			// Four cases: no panel, the area panel, the list panel, or the site panel as the
			// default. A folder target lands in the first case, and the block after this chain
			// then shows the folder panel.
			if (options == null ||
				!(SPS2003Wss.IsOrParentOfType(options.TargetType) ||
				  SPS2003Area.IsOrParentOfType(options.TargetType) ||
				  options.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||
				  options.TargetType == typeof(SPS2003BaseList)))
			{
				panelCreateNewSite.Visible = false;
				panelCreateNewList.Visible = false;
				panelFolder.Visible = false;
				if (panelCreateNewArea != null)
				{
					panelCreateNewArea.Visible = false;
				}
			}
			else if (SPS2003Area.IsOrParentOfType(options.TargetType))
			{
				panelCreateNewSite.Visible = false;
				panelCreateNewList.Visible = false;
				panelFolder.Visible = false;

				if (panelCreateNewArea != null)
				{
					// An empty default title falls back to the item's display name, and an empty
					// description falls back to the source item's description.
					panelCreateNewArea.Title = string.IsNullOrEmpty(options.DefaultTitle)
												   ? options.Item.DisplayName
												   : options.DefaultTitle;
					panelCreateNewArea.Description = String.IsNullOrEmpty(options.Description)
														 ? options.Item.Description
														 : options.Description;
					panelCreateNewArea.Template = options.Template;
					panelCreateNewArea.Visible = true;
					editTitle = panelCreateNewArea.IsTitleTextBoxEnabled;
				}
			}
			else if (options.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||
					 options.TargetType == typeof(SPS2003BaseList))
			{
				panelCreateNewSite.Visible = false;
				panelFolder.Visible = false;
				if (panelCreateNewArea != null)
				{
					panelCreateNewArea.Visible = false;
				}
				
				panelCreateNewList.ListTemplate = options.ListTemplate;

				if (options.ListTemplate is SPS2003SiteTemplateList &&
					((SPS2003SiteTemplateList)options.ListTemplate).AutoCreated)
				{
					options.Title = ((SPS2003SiteTemplateList)options.ListTemplate).Title;
				}

				// A root list hangs under the wizard target's URL, and any other list hangs under
				// its parent's new URL.
				if (options.Item.Parent == null || _options[options.Item.Parent] == null)
				{
					panelCreateNewList.ParentUrl = _options.Target.Url;
				}
				else
				{
					panelCreateNewList.ParentUrl = _options[options.Item.Parent].NewUrl;
				}

				panelCreateNewList.Title = string.IsNullOrEmpty(options.DefaultTitle) ? options.Item.DisplayName : options.DefaultTitle;
				string description = string.IsNullOrEmpty(options.Description) ? string.Empty : options.Description;

				bool itemAutoCreated = false;
				if (options.ListTemplate != null)
				{
					if (options.ListTemplate is SPS2003SiteTemplateList &&
						((SPS2003SiteTemplateList)options.ListTemplate).AutoCreated)
					{
						description = ((SPS2003SiteTemplateList)options.ListTemplate).Description;
						itemAutoCreated = true;
					}
					else if (options.ListTemplate is SPS2003ListTemplate &&
							 ((SPS2003ListTemplate)options.ListTemplate).IsAutomaticallyCreated)
					{
						description = ((SPS2003ListTemplate)options.ListTemplate).Description;
						itemAutoCreated = true;
					}
				}

				panelCreateNewList.Description = description;
				// The relative URL can be edited only for new lists, not for existing template
				// lists.
				panelCreateNewList.IsRelativeUrl = options.IsRelativeUrl && !itemAutoCreated;
				panelCreateNewList.QuickLaunch = options.EnableQuickLaunch;
				panelCreateNewList.Visible = true;
				editTitle = panelCreateNewList.IsTitleTextBoxEnabled;
				panelCreateNewList.RelativeUrl = options.DefaultRelativeUrl;

                    bool updateSiteQuickLaunch = false;
                    bool.TryParse(ConfigurationManager.AppSettings["UpdateSiteQuickLaunch"], out updateSiteQuickLaunch);
                
				// When the source store is SPS2007 or SPS2010 and the UpdateSiteQuickLaunch app
				// setting parses as true, quick launch is turned off for lists. If the setting is
				// missing or invalid, TryParse gives false.
				if ((_options[currentItem].Item.InfoStore.InfoStoreType == InfoStoreType.SPS2007 || _options[currentItem].Item.InfoStore.InfoStoreType == InfoStoreType.SPS2010) && updateSiteQuickLaunch)
				{
					panelCreateNewList.EnableQuickLaunch = false;
				}
				else if (currentItem.Parent != null && _options[currentItem.Parent] != null &&
						 _options[currentItem.Parent].TargetType.IsSubclassOf(typeof(SPS2003Site)))
				{
					// The template id is compared against the meeting workspace id noted below.
					// Quick launch is turned off for lists placed in such a site and for lists
					// that already exist.
					panelCreateNewList.EnableQuickLaunch = _options[currentItem.Parent].Template.TemplateId != 2 && // 2 is meeting workspace
														   !itemAutoCreated;
				}
				else if (_options[currentItem.Parent] == null && _options.Target is SPS2003Site)
				{
					// A root list under a site target gets no quick launch when the target is a
					// meeting site or the list already exists. The null parent key goes through
					// the _options indexer here as well.
					panelCreateNewList.EnableQuickLaunch = !((SPS2003Site)_options.Target).IsMeetingSite &&
														   !itemAutoCreated;
				}
			}
			else
			{
				panelCreateNewList.Visible = false;
				if (panelCreateNewArea != null)
				{
					panelCreateNewArea.Visible = false;
				}
				
				panelCreateNewSite.Title = string.IsNullOrEmpty(options.DefaultTitle)
											   ? options.Item.DisplayName
											   : options.DefaultTitle;
				panelCreateNewSite.Description = string.IsNullOrEmpty(options.Description)
													 ? options.Item.Description
													 : options.Description;
				panelCreateNewSite.Language = options.Language;
				panelCreateNewSite.Template = options.Template;
				panelCreateNewSite.NewSiteUrl = options.NewUrl;
				panelCreateNewSite.OwnerUser = options.Owner;
				panelCreateNewSite.UseUniquePermissions = options.UseUniquePermissions;

				// Navigation fields are copied for every store type except SPS2007 and
				// SPS2013Online. UpdateOptions reads them back for all types except SPS2007.
				if (_infoStore.InfoStoreType != InfoStoreType.SPS2007 &&
					_infoStore.InfoStoreType != InfoStoreType.SPS2013Online)
				{
					panelCreateNewSite.InheritNavigation = options.InheritNavigation;
					panelCreateNewSite.OnQuickLaunch = options.OnQuickLaunch;
					panelCreateNewSite.OnTopNavigationBar = options.OnTopNavigationBar;
				}

				// When the wizard target has publishing features turned on, quick launch and top
				// navigation are unchecked and disabled, and the per-source rules below are
				// skipped.
				bool handlePublishingInfrastructure = false;
				if (_options.Target is SPS2003RootWss)
				{
					SPS2003RootWss ws = _options.Target as SPS2003RootWss;
					if (ws.IsPublishingInfrastructureActivated || ws.IsPublishingActivated)
					{
						handlePublishingInfrastructure = true;
						panelCreateNewSite.EnableQuickLaunch = false;
						panelCreateNewSite.OnQuickLaunch = false;
						panelCreateNewSite.EnableTopNavigationBar = false;
						panelCreateNewSite.OnTopNavigationBar = false;
					}
				}
				else if (_options.Target is SPS2003Wss)
				{
					SPS2003Wss ws = _options.Target as SPS2003Wss;
					if (ws.IsPublishingInfrastructureActivated || ws.IsPublishingActivated)
					{
						handlePublishingInfrastructure = true;
						panelCreateNewSite.EnableQuickLaunch = false;
						panelCreateNewSite.OnQuickLaunch = false;
						panelCreateNewSite.EnableTopNavigationBar = false;
						panelCreateNewSite.OnTopNavigationBar = false;
					}
				}
				if (!handlePublishingInfrastructure &&
					(_infoStore.InfoStoreType == InfoStoreType.SPS2007 ||
					 _infoStore.InfoStoreType == InfoStoreType.SPS2010 ||
					 _infoStore.InfoStoreType == InfoStoreType.SPS2013))
				{
					if (((SPS2003InfoStore) _options.Target.InfoStore).InfoStoreType == InfoStoreType.SPS2010
						|| ((SPS2003InfoStore) _options.Target.InfoStore).InfoStoreType == InfoStoreType.SPS2013
						|| ((SPS2003InfoStore)_options.Target.InfoStore).InfoStoreType == InfoStoreType.SPS2007)
					{
                        // Quick launch and top navigation follow the option flags for these store
                        // types before the source-specific rules below apply.
                        panelCreateNewSite.EnableQuickLaunch = OptionUpdateSiteQuickLaunch;
				        panelCreateNewSite.OnQuickLaunch = OptionUpdateSiteQuickLaunch;

                        panelCreateNewSite.EnableTopNavigationBar = OptionUpdateSiteTopNavigation;
                        panelCreateNewSite.OnTopNavigationBar = OptionUpdateSiteTopNavigation;
					}
					if (_options[currentItem].Item is SPS2003RootWss)
					{
						SPS2003RootWss ws = _options[currentItem].Item as SPS2003RootWss;
						if (ws.IsPublishingInfrastructureActivated || ws.IsPublishingActivated)
						{
							panelCreateNewSite.EnableQuickLaunch = false;
							panelCreateNewSite.OnQuickLaunch = false;
							panelCreateNewSite.EnableTopNavigationBar = false;
							panelCreateNewSite.OnTopNavigationBar = false;
						}
					}
					else if (_options[currentItem].Item is SPS2003Site)
					{
						SPS2003Site ws = _options[currentItem].Item as SPS2003Site;

						// Example: UpdateSiteQuickLaunch set to "true" turns quick launch off. A
						// value such as "yes" does not parse and leaves it as set above.
						bool updateSiteQuickLaunch = false;
						bool.TryParse(ConfigurationManager.AppSettings["UpdateSiteQuickLaunch"], out updateSiteQuickLaunch);
						
                        if (updateSiteQuickLaunch)
						{
							panelCreateNewSite.EnableQuickLaunch = false;
							panelCreateNewSite.OnQuickLaunch = false;
						}

						bool updateSiteTopNavigation = false;
						bool.TryParse(ConfigurationManager.AppSettings["UpdateSiteTopNavigation"], out updateSiteTopNavigation);
						if (updateSiteTopNavigation)
						{
							panelCreateNewSite.EnableTopNavigationBar = false;
							panelCreateNewSite.OnTopNavigationBar = false;
						}
						// For a publishing source site, each of the two settings not already
						// turned off by its app setting is turned off here. The result is that
						// both end up off whatever the settings say.
						if (ws.IsPublishingInfrastructureActivated || ws.IsPublishingActivated)
						{
							if (updateSiteQuickLaunch == false)
							{
								panelCreateNewSite.EnableQuickLaunch = false;
								panelCreateNewSite.OnQuickLaunch = false;
							}
							if (updateSiteTopNavigation == false)
							{
								panelCreateNewSite.EnableTopNavigationBar = false;
								panelCreateNewSite.OnTopNavigationBar = false;
							}
						}
					}
				}

				panelCreateNewSite.Visible = true;
				panelFolder.Visible = false;
				editTitle = panelCreateNewSite.IsTitleTextBoxEnabled;
			}

			// A folder target overrides the panel choice above and shows only the folder panel.
			if (options != null && options.TargetType == typeof(SPS2003Folder))
			{
				panelCreateNewSite.Visible = false;
				panelCreateNewList.Visible = false;
				if (panelCreateNewArea != null)
				{
					panelCreateNewArea.Visible = false;
				}
				panelFolder.Visible = true;
				if (options.Item.Parent == null || _options[options.Item.Parent] == null)
				{
					panelFolder.ParentUrl = _options.Target.Url;
				}
				else
				{
					panelFolder.ParentUrl = _options[options.Item.Parent].NewUrl;
				}
				panelFolder.Title = string.IsNullOrEmpty(options.DefaultTitle)
										? options.Item.DisplayName
										: options.DefaultTitle;
			}

			// editTitle comes from whichever panel ended up visible. In that case the saved
			// default title replaces the working title.
			if (editTitle && options.DefaultTitle != null)
			{
				options.Title = options.DefaultTitle;
			}

			if (options != null)
			{
				SelectListTemplate(options);

				// Flat deploy is only offered when children are deployed. For site and folder
				// targets Checked is not set here and comes from the options at the end.
				checkBoxFlatDeploy.Enabled = options.DeployChildren;

				if (options.TargetType == typeof(SPS2003DocumentLibrary) ||
					options.TargetType == typeof(SPS2003ImageLibrary))
				{
					checkBoxFlatDeploy.Enabled = options.DeployChildren;
					checkBoxFlatDeploy.Checked = (options.FlatDeploy && options.DeployChildren);
					comboBoxLists.Enabled = true;
				}
				else if (options.TargetType == typeof(SPS2003List))
				{
					bool canSupportFolders = false;
					if (options.ListTemplate is SPS2003ListTemplate)
					{
						canSupportFolders = ((SPS2003ListTemplate)options.ListTemplate).CanSupportFolders;
					}
					else if (options.ListTemplate is SPS2003SiteTemplateList)
					{
						canSupportFolders = ((SPS2003SiteTemplateList)options.ListTemplate).CanSupportFolders;
					}
					// Example: a list template without folder support disables the flat deploy box
					// and forces it checked, since such a list cannot hold the folder structure.
					checkBoxFlatDeploy.Enabled = canSupportFolders && options.DeployChildren;
					checkBoxFlatDeploy.Checked = (options.FlatDeploy || !canSupportFolders);
					comboBoxLists.Enabled = true;
				}
				else if (options.TargetType == typeof(IDoNotDeployOption))
				{
					checkBoxFlatDeploy.Enabled = false;
					comboBoxLists.Enabled = false;
				}
				else
				{
					comboBoxLists.Enabled = false;
				}
			}
			else
			{
				checkBoxFlatDeploy.Enabled = false;
				comboBoxLists.Enabled = false;
			}

			// Global settings override all per-item logic. With file deployment off, the items box
			// is cleared and locked, and with structure deployment off, so is flat deploy.
			if (_options.DeployFiles == false)
			{
				checkBoxDeployItems.Enabled = false;
				checkBoxDeployItems.Checked = false;
			}

			if (_options.DeployStructure == false)
			{
				checkBoxFlatDeploy.Enabled = false;
				checkBoxFlatDeploy.Checked = false;
			}

			// Enabled checkboxes are reset from the stored defaults. Disabled ones force their
			// current checked state into the options, so a disabled control cannot keep a stale
			// value.
			if (options != null)
			{
				if (checkBoxFlatDeploy.Enabled)
				{
					options.FlatDeploy = options.DefaultFlatDeploy;
				}
				else
				{
					options.FlatDeploy = checkBoxFlatDeploy.Checked;
				}

				if (checkBoxDeployItems.Enabled)
				{
					options.DeployDocuments = options.DefaultDeployChildren;
				}
				else
				{
					options.DeployDocuments = checkBoxDeployItems.Checked;
				}

				if (checkBoxDeployHierarchy.Enabled)
				{
					options.DeployChildren = options.DefaultDeployHierarchy;
				}
				else
				{
					// When the hierarchy checkbox is disabled, the default is what gets
					// overwritten here, not DeployChildren.
					options.DefaultDeployHierarchy = checkBoxDeployHierarchy.Checked;
				}
			}

			// The final checkbox states come from the options while the handlers are still muted.
			checkBoxDeployHierarchy.Checked = (options != null && options.DeployChildren);
			checkBoxDeployItems.Checked = (options != null && options.DeployDocuments);
			checkBoxFlatDeploy.Checked = (options != null && options.FlatDeploy);

			// The tree is refreshed only after the options have settled, so the nodes reflect the
			// values written above.
			if (options != null && updateNodes)
			{
				UpdateNodes(options.Item);
			}

			_updatingGUI = false;
			
			if ( treeViewHierarchy.SelectedNode != null )
			{
				treeViewHierarchy.SelectedNode.EnsureVisible();
			}
		}

		/// <summary>
		/// Selects the template in the combo. If that exact object is not listed, it matches by
		/// type and auto-created flag. For list templates it then falls back to the base type
		/// alone.
		/// </summary>
		private void SelectListTemplate(CompositeDeploymentOptions options)
		{
			if (options.ListTemplate != null)
			{
				// A template that is not in the table gives null, which clears the combo selection
				// and sends the search to the fallbacks below.
				comboBoxLists.SelectedItem = _listTemplateToName[options.ListTemplate];
			}

			if (comboBoxLists.SelectedItem == null)
			{
				if (options.ListTemplate is SPS2003SiteTemplateList)
				{
					foreach (DictionaryEntry entry in _listTemplateToName)
					{
						if (entry.Key is SPS2003SiteTemplateList)
						{
							SPS2003SiteTemplateList aList = (SPS2003SiteTemplateList)entry.Key;
							SPS2003SiteTemplateList aOptionsList = (SPS2003SiteTemplateList)options.ListTemplate;
							// Site template lists match on list type and on whether the list
							// already exists.
							if (aList.Type == aOptionsList.Type && aList.AutoCreated == aOptionsList.AutoCreated)
							{
								comboBoxLists.SelectedItem = entry.Value;
								return;
							}
						}
					}
				}
				else if(options.ListTemplate is SPS2003ListTemplate)
				{
					foreach (DictionaryEntry entry in _listTemplateToName)
					{
						if (entry.Key is SPS2003ListTemplate)
						{
							SPS2003ListTemplate aList = (SPS2003ListTemplate)entry.Key;
							SPS2003ListTemplate aOptionsList = (SPS2003ListTemplate)options.ListTemplate;
							// List templates match first on server template and existing flag. If
							// nothing matches, the base-type fallback below runs.
							if (aList.ServerTemplate == aOptionsList.ServerTemplate && aList.IsAutomaticallyCreated == aOptionsList.IsAutomaticallyCreated)
							{
								comboBoxLists.SelectedItem = entry.Value;
								break;
							}
						}
					}
					if (comboBoxLists.SelectedItem == null)
					{
						foreach (DictionaryEntry entry in _listTemplateToName)
						{
							// The first entry with the same base type wins. Hashtable enumeration
							// order is not insertion order, so which of several equal matches is
							// picked is not fixed.
							if (entry.Key is SPS2003ListTemplate &&
								((SPS2003ListTemplate)entry.Key).BaseType ==
								((SPS2003ListTemplate)options.ListTemplate).BaseType)
							{
								comboBoxLists.SelectedItem = entry.Value;
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps the checked radio button to a target type. Library templates become document or
		/// image library types, and other list templates become a plain list. If no button is
		/// checked, SPS2003File is returned.
		/// </summary>
		private Type GetTargetTypeFromRadioButtons()
		{
			if (radioButtonSite.Checked)
			{
				// An area target gives an area and a Wss target gives a Wss. Otherwise an item
				// under a deployed parent becomes a Wss, and a root item becomes a root Wss.
				bool hasParent = false;
				if (_currentOptions.Item.Parent != null &&
					_options[_currentOptions.Item.Parent] != null)
				{
					hasParent = true;
				}
				if (_options.Target is SPS2003Area)
				{
					 return typeof(SPS2003Area);
				}
				if (_options.Target is SPS2003Wss)
				{
					return typeof(SPS2003Wss);
				}
				if (hasParent)
				{
					return typeof(SPS2003Wss);
				}
				return typeof(SPS2003RootWss);
			}
			if (radioButtonFolder.Checked)
			{
				return typeof(SPS2003Folder);
			}
			if (radioButtonList.Checked)
			{
				object templateObject = null;
				if (comboBoxLists.SelectedItem != null)
				{
					templateObject = _nameToListTemplate[comboBoxLists.SelectedItem];
				}
				// Document and picture library server templates map to their library types. Any
				// other template, or no selection at all, gives a plain list.
				if (templateObject is SPS2003ListTemplate)
				{
					if (((SPS2003ListTemplate)templateObject).ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary)
					{
						return typeof(SPS2003DocumentLibrary);
					}
					if (((SPS2003ListTemplate)templateObject).ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary)
					{
						return typeof(SPS2003ImageLibrary);
					}
				}
				else  if (templateObject is SPS2003SiteTemplateList)
				{
					if (((SPS2003SiteTemplateList)templateObject).Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary)
					{
						return typeof(SPS2003DocumentLibrary);
					}
					if (((SPS2003SiteTemplateList)templateObject).Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.PictureLibrary)
					{
						return typeof(SPS2003ImageLibrary);
					}
				}
				return typeof(SPS2003List);
			}
			if (radioButtonDoNotDeploy.Checked)
			{
				return typeof(IDoNotDeployOption);
			}
			return typeof(SPS2003File);
		}

		/// <summary>
		/// Null checks cover the area panel, which exists only under areas.
		/// </summary>
		private void ClearAllPanels()
		{
			if (panelCreateNewArea != null)
			{
				panelCreateNewArea.Title = "";
				panelCreateNewArea.Description = "";
			}
			if (panelCreateNewList != null)
			{
				panelCreateNewList.Clear();
			}
			if (panelCreateNewSite != null)
			{
				panelCreateNewSite.Title = "";
				panelCreateNewSite.Description = "";
			}
			if (panelFolder != null)
			{
				panelFolder.Clear();
			}
		}

		private void SetTargetTypeToRadioButtons(Type targetType)
		{
			// Each button is set on its own. A type matching none of them, such as SPS2003File,
			// leaves them all unchecked. Site covers every SPS2003Site subclass.
			radioButtonSite.Checked = targetType != null && targetType.IsSubclassOf(typeof(SPS2003Site));
			radioButtonFolder.Checked = targetType == typeof(SPS2003Folder);
			radioButtonList.Checked =
				(targetType == typeof(SPS2003List) ||
				 targetType == typeof(SPS2003DocumentLibrary) ||
				 targetType == typeof(SPS2003ImageLibrary));
			radioButtonDoNotDeploy.Checked = targetType == typeof(IDoNotDeployOption);
		}

		internal void CollapseTreeView()
		{
			// Selecting each root in turn raises the select events, so options are saved and
			// loaded along the way. The last root is left selected.
			_currentNode = null;
			if (treeViewHierarchy.Nodes.Count > 0)
			{
				foreach (TreeNode rootNode in treeViewHierarchy.Nodes)
				{
					treeViewHierarchy.SelectedNode = rootNode;
					rootNode.Collapse();
				}
			}
		}

		/// <summary>
		/// Walks every node, the synthetic ones included, in depth-first pre-order and collects
		/// those currently expanded.
		/// </summary>
		internal List<TreeNode> GetExpandedTreeNodes()
		{
			List<TreeNode> expandedTreeNodes = new List<TreeNode>();
			foreach (TreeNode rootNode in treeViewHierarchy.Nodes)
			{
				GetNodeRecursive(rootNode,
								 expandedTreeNodes);
			}
			return expandedTreeNodes;
		}

		private static void GetNodeRecursive(TreeNode treeNode,
											 ICollection<TreeNode> expandedTreeNodes)
		{
			if (treeNode.IsExpanded)
			{
				expandedTreeNodes.Add(treeNode);
			}
			foreach (TreeNode subNode in treeNode.Nodes)
			{
				GetNodeRecursive(subNode,
								 expandedTreeNodes);
			}
		}

		/// <summary>
		/// When the selection was lost but _currentOptions is still set, its node is selected
		/// again. UpdateOptions needs CurrentItem to save the controls into the options.
		/// </summary>
		internal void UpdateCurrentOptions()
		{
			if (CurrentItem == null &&
				_currentOptions != null)
			{
				CompositeInfoItem item = _currentOptions.Item;
				if (item != null)
				{
					TreeNode node;
					if (_compositeToNode.TryGetValue(item,
													 out node))
					{
						treeViewHierarchy.SelectedNode = node;
					}
				}
			}

			UpdateOptions();
		}

		/// <summary>
		/// Null when nothing is selected or when a synthetic "Documents" or default library node is
		/// selected.
		/// </summary>
		public CompositeInfoItem CurrentItem
		{
			get
			{
				if (treeViewHierarchy.SelectedNode == null)
				{
					return null;
				}
				CompositeInfoItem item;
				if (_nodeToComposite.TryGetValue(treeViewHierarchy.SelectedNode,
												 out item))
				{
					return item;
				}
				return null;
			}
		}

		/// <summary>
		/// A null type uses the file icon, and a type missing from the table throws. The node is
		/// written only when the index actually changes.
		/// </summary>
		private void SetNodeImage(TreeNode node,
								  Type itemType)
		{
			int imageIndex;

			if (itemType == null)
			{
				if (!_typeToImageIndex.TryGetValue(typeof(SPS2003File), out imageIndex))
				{
					 throw new ArgumentException("itemType"); 
				}
			}
			else if (!_typeToImageIndex.TryGetValue(itemType, out imageIndex))
			{
				throw new ArgumentException("itemType");
			}

			if (node.ImageIndex != imageIndex)
			{
				node.ImageIndex = imageIndex;
				node.SelectedImageIndex = imageIndex;
			}
		}

		/// <summary>
		/// Breadth-first search that skips filtered and broken items. It returns true as soon as a
		/// non-composite data item is found at any depth.
		/// </summary>
		private static bool HasNonDocumentItems(CompositeInfoItem composite)
		{
			Queue<InfoItem> unchecked_items = new Queue<InfoItem>();
			unchecked_items.Enqueue(composite);
			while (unchecked_items.Count > 0)
			{
				InfoItem found_item = unchecked_items.Dequeue();
				if (found_item.IsFiltered || found_item.IsBroken)
				{
					continue;
				}
				// Composite children are queued, and the first non-composite data item found ends
				// the search.
				if (found_item is CompositeInfoItem)
				{
					foreach (InfoItem childItem in ((CompositeInfoItem)found_item).Children)
					{
						if (childItem.IsFiltered || childItem.IsBroken)
						{
							continue;
						}
						unchecked_items.Enqueue(childItem);
					}
				}
				else if (found_item.IsDataItem)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the whole tree for invalid settings and for URL clashes between siblings. The
		/// full-URL cache is cleared first, so URLs are computed from the current options.
		/// </summary>
		public ErrorAtControl ValidateHierarchy()
		{
			_fullUrlCache.Clear();
			return ValidateSubNodeHierarchy(treeViewHierarchy.Nodes,
			                                true);
		}

		/// <summary>
		/// Each non-excluded node is validated, then compared with every later sibling, then its
		/// children are checked. Collapsed nodes are expanded so their children exist. The first
		/// error wins and its node is selected.
		/// </summary>
		private ErrorAtControl ValidateSubNodeHierarchy(TreeNodeCollection nodes,
														bool checkRoot)
		{
			bool isExpanded = false;
			for (int nodeIndex = 0; nodeIndex < nodes.Count; nodeIndex++)
			{
				TreeNode currentNode = nodes[nodeIndex];
				// A node that is not deployed is skipped together with its whole subtree.
				if (IsDoNotDeploy(currentNode))
				{
					continue;
				}
				ErrorAtControl result = ValidateHierarchy(currentNode,
				                                          checkRoot);
				if (result.IsEmpty == false)
				{
					return result;
				}
				// Each sibling is compared with every later one. Example: 4 siblings give 6
				// comparisons.
				for (int otherNodeIndex = nodeIndex + 1;
				     otherNodeIndex < nodes.Count;
				     otherNodeIndex++)
				{
					TreeNode otherNode = nodes[otherNodeIndex];
					if ((object) currentNode == otherNode)
					{
						continue;
					}
					result = ValidateMatchingNodes(currentNode,
					                               otherNode);
					if (result.IsEmpty == false)
					{
						treeViewHierarchy.SelectedNode = otherNode;
						return result;
					}
				}

				// Expanding raises AfterExpand, which builds the child nodes that the recursive
				// check needs.
				if (currentNode.IsExpanded == false)
				{
					currentNode.Expand();
					isExpanded = true;
				}
				result = ValidateSubNodeHierarchy(currentNode.Nodes,
				                                  false);
				if (result.IsEmpty == false)
				{
					return result;
				}
				// isExpanded is never reset within the loop. Once one node has been expanded,
				// every later sibling is collapsed as well.
				if (isExpanded)
				{
					currentNode.Collapse();
				}
			}
			return ErrorAtControl.Empty;
		}

		/// <summary>
		/// Synthetic nodes have no item, so they count as deployed and their children are still
		/// walked.
		/// </summary>
		private bool IsDoNotDeploy(TreeNode node)
		{
			CompositeInfoItem item;
			if (_nodeToComposite.TryGetValue(node,
											 out item))
			{
				CompositeDeploymentOptions options = _options[item];
				if (options != null)
				{
					return options.TargetType == typeof(IDoNotDeployOption);
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// A pair is compared only when both items have options, a URL and a list template, and
		/// both are deployed. Pairs where either is missing any of these never clash here.
		/// </summary>
		private ErrorAtControl ValidateMatchingNodes(TreeNode node,
													 TreeNode otherNode)
		{
			CompositeInfoItem item;
			CompositeInfoItem otherItem;
			CompositeDeploymentOptions options;
			if (_nodeToComposite.TryGetValue(node,
											 out item))
			{
				if ((options = _options[item]) == null)
					return ErrorAtControl.Empty;
			}
			else
			{
				return ErrorAtControl.Empty;
			}
			if (options.NewUrl == null || 
				options.TargetType == typeof(IDoNotDeployOption) ||
				options.ListTemplate == null)
			{
				return ErrorAtControl.Empty;
			}
			CompositeDeploymentOptions otherOptions;
			if (_nodeToComposite.TryGetValue(otherNode, out otherItem))
			{
				if ((otherOptions = _options[otherItem]) == null )
					return ErrorAtControl.Empty;
			}
			else
			{
				return ErrorAtControl.Empty;
			}
			if (otherOptions.NewUrl == null || 
				otherOptions.TargetType == typeof(IDoNotDeployOption) ||
				otherOptions.ListTemplate == null)
			{
				return ErrorAtControl.Empty;
			}

			string parentUrl = string.Empty;
			string otherParentUrl = string.Empty;
			if (item.Parent != null &&
				_options[item.Parent] != null)
			{
				parentUrl = _options[item.Parent].NewUrl;
			}
			if (otherItem.Parent != null &&
				_options[otherItem.Parent] != null)
			{
				otherParentUrl = _options[otherItem.Parent].NewUrl;
			}
			// A root item or an item under an undeployed parent uses the wizard target's URL as
			// its parent URL.
			if (String.IsNullOrEmpty(parentUrl))
			{
				parentUrl = _options.Target.Url;
			}
			if (String.IsNullOrEmpty(otherParentUrl))
			{
				otherParentUrl = _options.Target.Url;
			}
			string fullUrl;
			// The cache keeps GetFullUrl from running again for the same item in every pair it
			// takes part in.
			if (_fullUrlCache.TryGetValue(item, out fullUrl) == false)
			{
				fullUrl = options.GetFullUrl(item,
				                             parentUrl);
				_fullUrlCache[item] = fullUrl;
			}
			string otherFullUrl;
			if (_fullUrlCache.TryGetValue(otherItem, out otherFullUrl) == false)
			{
				otherFullUrl = otherOptions.GetFullUrl(otherItem,
				                                       otherParentUrl);
				_fullUrlCache[otherItem] = otherFullUrl;
			}
			
			
			bool isAutoCreated = false;
			SPS2003ListTemplate listTemplate = options.ListTemplate as SPS2003ListTemplate;
			SPS2003SiteTemplateList siteTemplateList = options.ListTemplate as SPS2003SiteTemplateList;
			if (listTemplate != null)
			{
				isAutoCreated = listTemplate.IsAutomaticallyCreated;
			}
			else if (siteTemplateList != null)
			{
				isAutoCreated = siteTemplateList.AutoCreated;
			}
			
			// Two items that reuse the same existing list template are not a clash. Any other
			// case-insensitive match of full URLs is reported.
			if ( !( isAutoCreated && options.ListTemplate == otherOptions.ListTemplate)
				&& String.Compare(
				    otherFullUrl,
				    fullUrl,
				    StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				TreeNode existingNode;
				if (_compositeToNode.TryGetValue(otherItem, out existingNode))
				{
					treeViewHierarchy.SelectedNode = existingNode;
				}

				// The error is attached to the site panel's URL control whatever kind of item
				// clashed.
				return new ErrorAtControl("Another item with the same URL already exists",
				                          panelCreateNewSite.UrlControl);
			}
			return ErrorAtControl.Empty;
		}

		/// <summary>
		/// Validates one node by its target type: site rules, area rules or list rules. Nodes
		/// without an item, or without options, pass.
		/// </summary>
		private ErrorAtControl ValidateHierarchy(TreeNode node,
												 bool checkingRoot)
		{
			CompositeInfoItem item;
			if (_nodeToComposite.TryGetValue(node,
											 out item))
			{
				CompositeDeploymentOptions options = _options[item];

				if (options ==  null)
					return ErrorAtControl.Empty;

				if (SPS2003Wss.IsOrParentOfType(options.TargetType))
				{
					// For a root item with OptionDeployUseExistingContainers under a library or
					// folder target, target is set to null before it is passed to the site panel
					// check.
					CompositeInfoItem target = _options.Target;
					if (_options.Target is SPS2003DocumentLibrary ||
						_options.Target is SPS2003Folder)
					{
						if (_options.Items.Contains(item) && OptionDeployUseExistingContainers)
						{
							target = null;
						}
					}
					ErrorAtControl result = panelCreateNewSite.GetErrorMessageForParams(options.TargetType,
																						options.NewUrl,
																						target,
																						options.Title,
																						options.Template == null
																							? null
																							: options.Template.ToString(),
																						options.Owner == null
																							? null
																							: options.Owner.DisplayName,
																						options.Language == null
																							? null
																							: options.Language.ToString(),
																						checkingRoot,
																						false);
					if (result.IsEmpty == false)
					{
						treeViewHierarchy.SelectedNode = node;
						return result;
					}

					// Siblings are compared on lower-cased NewUrl, so each sibling composite needs
					// options with a non-null NewUrl.
					string currentUrl = options.NewUrl.ToLower();

					if (item.Parent != null && _options[item.Parent] != null)
					{
						InfoItem siblingItem = null;
						foreach (InfoItem child in item.Parent)
						{
							if (child.IsFiltered || child.IsBroken)
							{
								continue;
							}
							if (child is CompositeInfoItem && (child is SPS2003ListTemplate) == false)
							{

								CompositeDeploymentOptions childOptions = _options[(CompositeInfoItem)child];

								if (child != item && childOptions.NewUrl.ToLower() == currentUrl)
								{
									// A clashing site sibling leads to the "Duplicate site URL"
									// error below. A clashing area or list sibling is reported at
									// once on its own panel with that sibling selected. Other
									// clashing types are passed over.
									if (SPS2003Wss.IsOrParentOfType(childOptions.TargetType))
									{
										siblingItem = child;
										break;
									}
									TreeNode siblingNode;
									if (_compositeToNode.TryGetValue((CompositeInfoItem)child, out siblingNode))
									{
										CompositeDeploymentOptions siblingOptions = _options[(CompositeInfoItem)child];
										treeViewHierarchy.SelectedNode = siblingNode;
										if (SPS2003Area.IsOrParentOfType(siblingOptions.TargetType))
										{
											return new ErrorAtControl("Site with the URL already exist",panelCreateNewArea);
										}
										if (siblingOptions.TargetType != null &&
											(siblingOptions.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||
											 siblingOptions.TargetType == typeof(SPS2003BaseList)))
										{
											return new ErrorAtControl("Site with the URL already exist",panelCreateNewList);
										}
									}
								}
							}
						}

						TreeNode defaultDocsNode;

						// A site is also rejected when its last URL segment matches the name of
						// its parent's default library.
						if ((siblingItem == null)
							&& (_compositeToDefaultDocsNode.TryGetValue(item.Parent, out defaultDocsNode))
							&& (String.Compare(defaultDocsNode.Text,
								currentUrl.Substring(currentUrl.LastIndexOf('/') + 1),
								StringComparison.InvariantCultureIgnoreCase) == 0))
						{
							// the parent's default library has the same name as the site
							siblingItem = item;
						}

						// Example: parent default library node "Shared Documents" and a site URL
						// ending in "/shared documents" give "Duplicate site URL", with the site
						// itself selected.
						if (siblingItem != null)
						{
							TreeNode siblingNode;
							if (_compositeToNode.TryGetValue(siblingItem, out siblingNode))
							{
								treeViewHierarchy.SelectedNode = siblingNode;
							}
							return new ErrorAtControl("Duplicate site URL",
							                          panelCreateNewSite.UrlControl);
						}
					}
				}
				else if (SPS2003Area.IsOrParentOfType(options.TargetType))
				{
					// Area rules run only when the area panel exists.
					if (panelCreateNewArea != null)
					{
						ErrorAtControl errorControl = panelCreateNewArea.GetErrorMessageForParams(_options.Target,
																								  options.Title,
																								  options.Template == null ? null : options.Template.ToString());
						if (errorControl.IsEmpty == false)
						{
							treeViewHierarchy.SelectedNode = node;
							return errorControl;
						}
					}
				}
				else if (options.TargetType != null &&
					(options.TargetType.IsSubclassOf(
					     typeof(SPS2003BaseList)) ||
					 options.TargetType == typeof(SPS2003BaseList)))
				{
					// The last argument tells the list panel whether the item is a root or sits
					// under an undeployed parent.
					ErrorAtControl errorControl = panelCreateNewList.GetErrorMessageForParams(
						_options.Target,
						options.Item,
						options.Title,
						options.IsRelativeUrl,
						options.NewUrl,
						item.Parent == null ||
						_options[item.Parent] == null);
					if (errorControl.IsEmpty == false)
					{
						treeViewHierarchy.SelectedNode = node;
						return errorControl;
					}
				}
			}
			return ErrorAtControl.Empty;
		}

		public override void Start()
		{
		}

		/// <summary>
		/// Saves the selection's controls into its options, then validates the tree. On error it
		/// focuses the control tied to the error, shows the message and returns false.
		/// </summary>
		public override bool IsValid()
		{
			// Screen repaint is locked while validation expands and collapses nodes, and it is
			// unlocked before any message box is shown.
			User32Dll.LockWindowUpdate(Handle);
			UpdateCurrentOptions();
			ErrorAtControl error = ValidateHierarchy();
			User32Dll.LockWindowUpdate(IntPtr.Zero);
			if (error.IsEmpty == false)
			{
				error.Control.Focus();
				MessageBoxManager.Instance.Show(this, error.ErrorMessage, Branding.ProductName + " - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Setting this replaces the options object but does not rebuild the tree or attach
		/// option_Modified to the new options.
		/// </summary>
		public DeployItemsOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

		public bool OptionsChanged
		{
			get { return _optionsChanged; }
			set { _optionsChanged = value; }
		}

        /// <summary>
        /// Set to true in the constructor, and nothing else in this class changes it.
        /// </summary>
        public bool ContinueDeploy
		{
			get { return _continueDeploy; }
		}

        public bool NonDeployableItemsFound
        {
            get { return _nonDeployableItemsFound; }
        }

		/// <summary>
		/// Designer layout. All four radio buttons share one handler. groupBox2 holds the bad item
		/// labels and link near its bottom, while the edit panels added in the constructor overlay
		/// its upper part.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonDoNotDeploy = new System.Windows.Forms.RadioButton();
			this.radioButtonList = new System.Windows.Forms.RadioButton();
			this.comboBoxLists = new System.Windows.Forms.ComboBox();
			this.checkBoxFlatDeploy = new System.Windows.Forms.CheckBox();
			this.checkBoxDeployHierarchy = new System.Windows.Forms.CheckBox();
			this.checkBoxDeployItems = new System.Windows.Forms.CheckBox();
			this.radioButtonSite = new System.Windows.Forms.RadioButton();
			this.radioButtonFolder = new System.Windows.Forms.RadioButton();
			this.treeViewHierarchy = new System.Windows.Forms.TreeView();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lblNonDeployableItems = new System.Windows.Forms.Label();
            this.lblNonDeployableItemsContainer = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.radioButtonDoNotDeploy);
			this.groupBox1.Controls.Add(this.radioButtonList);
			this.groupBox1.Controls.Add(this.comboBoxLists);
			this.groupBox1.Controls.Add(this.checkBoxFlatDeploy);
			this.groupBox1.Controls.Add(this.checkBoxDeployHierarchy);
			this.groupBox1.Controls.Add(this.checkBoxDeployItems);
			this.groupBox1.Controls.Add(this.radioButtonSite);
			this.groupBox1.Controls.Add(this.radioButtonFolder);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(195, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(398, 88);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Set selected item parameters:";
			// 
			// radioButtonDoNotDeploy
			// 
            this.radioButtonDoNotDeploy.FlatStyle = FlatStyle.System;
            this.radioButtonDoNotDeploy.Location = new System.Drawing.Point(8, 17);
            this.radioButtonDoNotDeploy.Name = "radioButtonDoNotDeploy";
            this.radioButtonDoNotDeploy.Size = new System.Drawing.Size(120, 12);
            this.radioButtonDoNotDeploy.TabIndex = 0;
            this.radioButtonDoNotDeploy.Text = "Do n&ot deploy";
            this.radioButtonDoNotDeploy.CheckedChanged += new System.EventHandler(this.radioButtonDeployType_CheckedChanged);
			// 
			// radioButtonList
			// 
			this.radioButtonList.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonList.Location = new System.Drawing.Point(8, 53);
			this.radioButtonList.Name = "radioButtonList";
			this.radioButtonList.Size = new System.Drawing.Size(48, 12);
			this.radioButtonList.TabIndex = 2;
			this.radioButtonList.Text = "&List";
			this.radioButtonList.CheckedChanged += new System.EventHandler(this.radioButtonDeployType_CheckedChanged);
			// 
			// comboBoxLists
			// 
			this.comboBoxLists.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLists.Location = new System.Drawing.Point(72, 49);
			this.comboBoxLists.Name = "comboBoxLists";
			this.comboBoxLists.Size = new System.Drawing.Size(190, 21);
			this.comboBoxLists.Sorted = true;
			this.comboBoxLists.TabIndex = 3;
			this.comboBoxLists.SelectedIndexChanged += new System.EventHandler(this.comboBoxLists_SelectedIndexChanged);
			// 
			// checkBoxFlatDeploy
			// 
			this.checkBoxFlatDeploy.Enabled = false;
			this.checkBoxFlatDeploy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxFlatDeploy.Location = new System.Drawing.Point(270, 66);
			this.checkBoxFlatDeploy.Name = "checkBoxFlatDeploy";
			this.checkBoxFlatDeploy.Size = new System.Drawing.Size(135, 16);
			this.checkBoxFlatDeploy.TabIndex = 7;
			this.checkBoxFlatDeploy.Text = "Fl&at deploy";
			this.checkBoxFlatDeploy.CheckedChanged += new System.EventHandler(this.checkBoxFlatDeploy_CheckedChanged);
			// 
			// checkBoxDeployHierarchy
			// 
			this.checkBoxDeployHierarchy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDeployHierarchy.Location = new System.Drawing.Point(270, 18);
			this.checkBoxDeployHierarchy.Name = "checkBoxDeployHierarchy";
			this.checkBoxDeployHierarchy.Size = new System.Drawing.Size(135, 16);
			this.checkBoxDeployHierarchy.TabIndex = 5;
			this.checkBoxDeployHierarchy.Text = "Deploy &hierarchy";
			this.checkBoxDeployHierarchy.CheckedChanged += new System.EventHandler(this.checkBoxDeployHierarchy_CheckedChanged);
			// 
			// checkBoxDeployItems
			// 
			this.checkBoxDeployItems.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDeployItems.Location = new System.Drawing.Point(270, 42);
			this.checkBoxDeployItems.Name = "checkBoxDeployItems";
			this.checkBoxDeployItems.Size = new System.Drawing.Size(135, 16);
			this.checkBoxDeployItems.TabIndex = 6;
			this.checkBoxDeployItems.Text = "Deploy ite&ms";
			this.checkBoxDeployItems.CheckedChanged += new System.EventHandler(this.checkBoxDeployItems_CheckedChanged);
			// 
			// radioButtonSite
			// 
			this.radioButtonSite.Checked = true;
			this.radioButtonSite.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonSite.Location = new System.Drawing.Point(8, 71);
			this.radioButtonSite.Name = "radioButtonSite";
			this.radioButtonSite.Size = new System.Drawing.Size(64, 12);
			this.radioButtonSite.TabIndex = 4;
			this.radioButtonSite.TabStop = true;
			this.radioButtonSite.Text = "&Site";
			this.radioButtonSite.CheckedChanged += new System.EventHandler(this.radioButtonDeployType_CheckedChanged);
			// 
			// radioButtonFolder
			// 
			this.radioButtonFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonFolder.Location = new System.Drawing.Point(8, 35);
			this.radioButtonFolder.Name = "radioButtonFolder";
			this.radioButtonFolder.Size = new System.Drawing.Size(120, 12);
			this.radioButtonFolder.TabIndex = 1;
			this.radioButtonFolder.Text = "&Folder";
			this.radioButtonFolder.CheckedChanged += new System.EventHandler(this.radioButtonDeployType_CheckedChanged);
			// 
			// treeViewHierarchy
			// 
			this.treeViewHierarchy.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewHierarchy.HideSelection = false;
			this.treeViewHierarchy.Location = new System.Drawing.Point(3, 3);
			this.treeViewHierarchy.Name = "treeViewHierarchy";
			this.treeViewHierarchy.Size = new System.Drawing.Size(186, 316);
			this.treeViewHierarchy.TabIndex = 0;
			this.treeViewHierarchy.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewHierarchy_AfterExpand);
			this.treeViewHierarchy.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewHierarchy_BeforeSelect);
			this.treeViewHierarchy.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewHierarchy_AfterSelect);
			this.treeViewHierarchy.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewHierarchy_MouseUp);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.linkLabel1);
            this.groupBox2.Controls.Add(this.lblNonDeployableItems);
            this.groupBox2.Controls.Add(this.lblNonDeployableItemsContainer);
			this.groupBox2.Location = new System.Drawing.Point(195, 91);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(398, 227);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			// 
			// linkLabel1
			// 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(255, 190);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(113, 13);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Click Here for details...";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // lblNonDeployableItems
            // 
            this.lblNonDeployableItems.AutoSize = true;
            this.lblNonDeployableItems.ForeColor = System.Drawing.Color.Red;
            this.lblNonDeployableItems.Location = new System.Drawing.Point(6, 190);
            this.lblNonDeployableItems.Name = "lblNonDeployableItems";
            this.lblNonDeployableItems.Size = new System.Drawing.Size(0, 13);
            this.lblNonDeployableItems.TabIndex = 0;
            // 
            // lblNonDeployableItemsContainer
            // 
            this.lblNonDeployableItemsContainer.AutoSize = true;
            this.lblNonDeployableItemsContainer.ForeColor = System.Drawing.Color.Red;
            this.lblNonDeployableItemsContainer.Location = new System.Drawing.Point(6, 205);
            this.lblNonDeployableItemsContainer.Name = "lblNonDeployableItemsContainer";
            this.lblNonDeployableItemsContainer.Size = new System.Drawing.Size(0, 13);
            this.lblNonDeployableItemsContainer.TabIndex = 0;
			// 
			// DeployWizardPanelComposite
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(595, 322);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.treeViewHierarchy);
			this.Controls.Add(this.groupBox1);
			this.Name = "DeployWizardPanelComposite";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
        }

		private void treeViewHierarchy_AfterExpand(object sender,
												   TreeViewEventArgs e)
		{
			// Setting _currentNode during the rebuild lets ConcreteUpdateNodes recurse fully into
			// the node being expanded.
			_currentNode = e.Node;
			CompositeInfoItem item;
			if (_nodeToComposite.TryGetValue(e.Node,
											 out item))
			{
				ConcreteUpdateNodes(item);
			}
			// Clearing it makes later rebuilds outside an expand take the path where every child
			// is rebuilt.
			_currentNode = null;
		}

		private void radioButtonDeployType_CheckedChanged(object sender,
														  EventArgs e)
		{
			// A radio change raises events for both the unchecked and the newly checked button,
			// and only the checked one goes on.
			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			if (((RadioButton)sender).Checked == false)
			{
				return;
			}
			UpdateOptions();
			_optionsChanged = true;

            NotifyUserAboutNonDocumentItemsNotBeingDeployed(null, null);

            
			// Unless the item is now not deployed, its data-item entries are cleared and the item
			// is scanned again. The labels are then refreshed from the whole shared map.
			if (!radioButtonDoNotDeploy.Checked)
			{
				RemoveFromBadItemsList(CurrentItem);
				FindNonDeployableItems(CurrentItem);
				ShowNonDeployableItems(Options.AllBadItems, "Root Containers");
			}
		}

		/// <summary>
		/// Updates the bad item list when the list template changes. Moving off a document template
		/// clears the item's entries. Moving to a document template flags the data items below it.
		/// </summary>
		private void NotifyUserAboutNonDocumentItemsNotBeingDeployed(object oldTemplate, object newTemplate)
		{
			// Reselecting the same non-null template changes nothing.
			if (oldTemplate == newTemplate && oldTemplate != null)
			{
				return;
			}
			bool wasDocItem =
			oldTemplate is SPS2003ListTemplate &&
				((SPS2003ListTemplate) oldTemplate).BaseType ==
				(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary ||
				oldTemplate is SPS2003SiteTemplateList &&
				((SPS2003SiteTemplateList) oldTemplate).BaseType ==
				(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;

			bool isDocItem =
			newTemplate is SPS2003ListTemplate &&
				((SPS2003ListTemplate) newTemplate).BaseType ==
				(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary ||
				newTemplate is SPS2003SiteTemplateList &&
				((SPS2003SiteTemplateList) newTemplate).BaseType ==
				(int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;

			// Example: moving from a document-library-based template to a plain list template
			// removes the item's data-item entries.
			if (oldTemplate != null && wasDocItem && newTemplate != null && !isDocItem)
			{
				RemoveFromBadItemsList(CurrentItem);
			}

			// Both templates must be non-null before the item's data items are flagged.
			if (oldTemplate != null && newTemplate != null && isDocItem)
			{
				if (_currentOptions.TargetType == typeof(SPS2003DocumentLibrary) ||
					_currentOptions.TargetType == typeof(SPS2003ImageLibrary) ||
					_currentOptions.TargetType == typeof(SPS2003List))
				{
					if (checkBoxDeployItems.Checked &&
						_currentOptions.ListTemplate != null)
					{
						if ((_currentOptions.ListTemplate is SPS2003ListTemplate &&
							 ((SPS2003ListTemplate)_currentOptions.ListTemplate).BaseType ==
							 (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary
							 ||
							 _currentOptions.ListTemplate is SPS2003SiteTemplateList &&
							 ((SPS2003SiteTemplateList)_currentOptions.ListTemplate).BaseType ==
							 (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
							&&
							HasNonDocumentItems(CurrentItem))
						{
							AddNonDeployableItemsToBadItemsList(CurrentItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same breadth-first traversal as HasNonDocumentItems, but it collects every data item
		/// found instead of stopping at the first one. Duplicates are dropped.
		/// </summary>
		private static IEnumerable<InfoItem> GetNonDeployableDataItems(CompositeInfoItem compositeItem)
		{
			List<InfoItem> dataItems = new List<InfoItem>(0);
			Queue<InfoItem> unchecked_items = new Queue<InfoItem>(0);
			unchecked_items.Enqueue(compositeItem);
			while (unchecked_items.Count > 0)
			{
				InfoItem found_item = unchecked_items.Dequeue();
				if (found_item.IsFiltered || found_item.IsBroken)
				{
					continue;
				}
				if (found_item is CompositeInfoItem)
				{
					foreach (InfoItem childItem in ((CompositeInfoItem)found_item).Children)
					{
						if (childItem.IsFiltered || childItem.IsBroken)
						{
							continue;
						}
						unchecked_items.Enqueue(childItem);
					}
				}
				else if (found_item.IsDataItem)
				{
					if (!dataItems.Contains(found_item))
					{
						dataItems.Add(found_item);
					}
				}
			}
			return dataItems;
		}

    	/// <summary>
    	/// Adds each data item to the shared map and returns what it found. An item already in the
    	/// shared map keeps its older reason there, while the returned map always has the data-item
    	/// reason.
    	/// </summary>
    	private Dictionary<InfoItem, string> AddNonDeployableItemsToBadItemsList(CompositeInfoItem compositeItem)
		{
			Dictionary<InfoItem, string> foundItems = new Dictionary<InfoItem, string>();
			foreach (InfoItem item in GetNonDeployableDataItems(compositeItem))
			{
				if (!Options.AllBadItems.ContainsKey(item))
					Options.AllBadItems.Add(item, "Data items cannot be deployed into libraries");

				if (!foundItems.ContainsKey(item))
					foundItems.Add(item, "Data items cannot be deployed into libraries");

			}
			return foundItems;
		}

		/// <summary>
		/// Only direct non-composite children are added, and entries already present keep their
		/// reason.
		/// </summary>
		private void AddDoNotDeployableItemsToBadItemsList(CompositeInfoItem compositeItem)
		{
			foreach (InfoItem item in GetDoNotDeployItems(compositeItem))
			{
				if (Options.AllBadItems.ContainsKey(item) == false)
				{
					Options.AllBadItems.Add(item, "Do not deploy items");
				}
			}
		}

        /// <summary>
        /// Removes the data-item entries below compositeItem from Options.AllBadItems. It also
        /// removes any bad entry whose item has no deploy targets, but leaves other reasons in
        /// place.
        /// </summary>
        private void RemoveFromBadItemsList(CompositeInfoItem compositeItem)
        {
            if (compositeItem == null)
            {
                return;
            }

            Queue<InfoItem> unchecked_items = new Queue<InfoItem>(0);
            unchecked_items.Enqueue(compositeItem);
            while (unchecked_items.Count > 0)
            {
                InfoItem found_item = unchecked_items.Dequeue();
                if (found_item.IsFiltered || found_item.IsBroken)
                {
                    continue;
                }
                if (found_item is CompositeInfoItem)
                {
                    foreach (InfoItem childItem in ((CompositeInfoItem)found_item).Children)
                    {
                        if (childItem.IsFiltered || childItem.IsBroken)
                        {
                            continue;
                        }
                        unchecked_items.Enqueue(childItem);
                    }
                }
                else
                {
                    // Only non-composite items are ever removed here. Composite items that reach
                    // the map through other paths stay.
                    if (Options.AllBadItems.ContainsKey(found_item))
                    {
                        if (String.Compare(Options.AllBadItems[found_item],
                                          "Data items cannot be deployed into libraries") == 0 || found_item.HasDeployTargetsForAnyVersion == false )
                        {
                            Options.AllBadItems.Remove(found_item);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Direct children only, with no recursion. Non-composite children are collected whether or
		/// not they are data items.
		/// </summary>
		private static IEnumerable<InfoItem> GetDoNotDeployItems(CompositeInfoItem compositeItem)
		{
			List<InfoItem> doNotDeployItems = new List<InfoItem>(0);
			if (compositeItem == null)
			{
				return doNotDeployItems;
			}
			if (compositeItem.IsFiltered || compositeItem.IsBroken)
			{
				return doNotDeployItems;
			}
			foreach (InfoItem found_item in compositeItem.Children)
			{
				if (found_item.IsFiltered || found_item.IsBroken)
				{
					continue;
				}
				if ((found_item is CompositeInfoItem) == false)
				{
					if (!doNotDeployItems.Contains(found_item))
					{
						doNotDeployItems.Add(found_item);
					}
				}
			}

			return doNotDeployItems;
		}

		/// <summary>
		/// Only entries with the "Do not deploy items" reason are removed. Filtered or broken
		/// children are not skipped here.
		/// </summary>
		private void RemoveDoNotDeployItemsFromBadItemsList(CompositeInfoItem compositeItem)
		{
			if (compositeItem == null)
			{
				return;
			}
			foreach (InfoItem childItem in compositeItem.Children)
			{
				if ((childItem is CompositeInfoItem) == false)
				{
					if (Options.AllBadItems.ContainsKey(childItem))
					{
						if (String.Compare(Options.AllBadItems[childItem],
										"Do not deploy items") == 0)
						{
							Options.AllBadItems.Remove(childItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a template to the combo with an "Existing " or "New " prefix. A clashing name gets
		/// a counter, for example "New Tasks", then "New Tasks 1", then "New Tasks 2". Both lookup
		/// tables key on the final name.
		/// </summary>
		private void AddListTemplate(object listTemplate)
		{
			string name = String.Empty;
			if (listTemplate is SPS2003ListTemplate)
			{
				SPS2003ListTemplate list = listTemplate as SPS2003ListTemplate;
				name = list.IsAutomaticallyCreated ? "Existing " : "New ";
				if (String.IsNullOrEmpty(list.DisplayName))
				{
					name += list.Title;
				}
				else
				{
					name += list.DisplayName;
				}
			}
			else if (listTemplate is SPS2003SiteTemplateList)
			{
				SPS2003SiteTemplateList list = listTemplate as SPS2003SiteTemplateList;
				// Hidden site template lists never appear in the combo.
				if (list.IsHidden)
				{
					return;
				}
				name = list.AutoCreated ? "Existing " : "New ";
				// Existing site lists prefer Title and fall back to DisplayName. New ones prefer
				// DisplayName and fall back to Title.
				if (list.AutoCreated)
				{
					if (!String.IsNullOrEmpty(list.Title))
					{
						name += list.Title;
					}
					else
					{
						name += list.DisplayName;
					}
				}
				else if (String.IsNullOrEmpty(list.DisplayName))
				{
					name += list.Title;
				}
				else
				{
					name += list.DisplayName;
				}
			}

			int i = 1;
			string tempName = name;
			while (comboBoxLists.Items.Contains(tempName))
			{
				tempName = name + " " + (i++);
			}

			// The combo is Sorted, so entries are shown alphabetically rather than in the order
			// they were added.
			comboBoxLists.Items.Add(tempName);
			_nameToListTemplate[tempName] = listTemplate;
			_listTemplateToName[listTemplate] = tempName;
		}

		/// <summary>
		/// Rebuilds the combo and both tables for the selected item, with _updatingLists muting
		/// SelectedIndexChanged. A root under a site target gets the target's creatable lists. A
		/// child of a parent deploying as a site gets that template's lists. Any other case leaves
		/// the combo empty, which disables the List button.
		/// </summary>
		private void UpdateListCombobox()
		{
			CompositeInfoItem item = CurrentItem;
			_updatingLists = true;
			comboBoxLists.Items.Clear();
			_nameToListTemplate.Clear();
			_listTemplateToName.Clear();
			if (item != null)
			{
				if (item.Parent == null ||
					_options[item.Parent] == null)
				{
					if (_options.Target is SPS2003Site)
					{
						try
						{
							// -2 stays for items that are neither lists nor folders.
							int baseType = -2;
							if (item is SPS2003BaseList)
							{
								baseType = ((SPS2003BaseList) item).BaseType;
							}
							else if (item is SPS2003Folder)
							{
								baseType = ((SPS2003Folder) item).GetParentList().BaseType;
							}
							// A base type of -1 is mapped to -2 before asking for creatable lists,
							// as is done for items that are neither lists nor folders.
							if (baseType == -1)
							{
								baseType = -2;
							}
							foreach (SPS2003ListTemplate availableItem in ((SPS2003Site)_options.Target).GetCreatableLists(baseType))
							{
								AddListTemplate(availableItem);
							}
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.ERROR,
										  this,
										  "UpdateListCombobox(): Failed getting list of creatable lists in site {0}",
										  _options.Target.DisplayName,
										  e);
							if (_showWarning)
							{
								MessageBoxManager.Instance.Show(this.TopLevelControl, "ProblemRetrievingCreatableLists", _options.Target.DisplayName);
								_showWarning = false;
							}
						}
					}
				}
				else
				{
					if (_options[item.Parent].TargetType.IsSubclassOf(
						       typeof(SPS2003Site)))
					{
						List<Type> parentInterfaces =
							new List<Type>(_options[item.Parent].TargetType.GetInterfaces());
						// The flag passed on is whether the parent's target type implements
						// ISPS2003RootSite.
						bool isSubSite = parentInterfaces.Contains(typeof(ISPS2003RootSite));
						SPS2003SiteTemplate siteTemplate = _options[item.Parent].Template;
						Dictionary<Guid, SPS2003SiteTemplateList> addedLists = new Dictionary<Guid, SPS2003SiteTemplateList>();
						bool showWarning = false;
						try
						{
							// The base type passed is the list's own, the folder's parent list's,
							// or -1 for other items. The root branch uses -2 in that last case.
							foreach (SPS2003SiteTemplateList availableItem in siteTemplate.GetCreatableLists(isSubSite,
							                                                                                 item is SPS2003BaseList? ((SPS2003BaseList)item).BaseType : item is SPS2003Folder ? ((SPS2003Folder)item).GetParentList().BaseType : -1))
							{
								AddListTemplate(availableItem);
								if (!addedLists.ContainsKey(availableItem.FeatureId))
									addedLists.Add(availableItem.FeatureId, availableItem);
							}
							// Walks up from the wizard target to the nearest root site, whose list
							// templates are also offered.
							CompositeInfoItem parent = _options.Target;
							while (parent != null && !(parent is SPS2003RootWss))
							{
								parent = parent.Parent;
							}
							if (parent != null && parent is SPS2003RootWss)
								foreach (SPS2003ListTemplate availableItem in ((SPS2003Wss)parent).Children.OfType<SPS2003ListTemplate>())
								{
									// Root site list templates whose FeatureId was already added
									// from the site template are skipped, so they do not appear
									// twice.
									if (!addedLists.ContainsKey(availableItem.FeatureId))
										AddListTemplate(availableItem);
								}
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.ERROR,
										  this,
										  "UpdateListCombobox(): Failed getting list of creatable lists in site template {0}",
										  siteTemplate.Title,
										  e);
							showWarning = true;
						}
						// Auto-created lists are read in a separate try, so a failure in either
						// part only sets showWarning and the other part still runs.
						try
						{
							foreach(SPS2003SiteTemplateList availableItem in siteTemplate.GetAutocreatedLists(_options[item.Parent].TargetType.GetInterface("ISPS2003RootSite") != null,
																							  item is SPS2003BaseList ? ((SPS2003BaseList)item).BaseType : item is SPS2003Folder ? ((SPS2003Folder)item).GetParentList().BaseType : -1) )
							{
								AddListTemplate(availableItem);
							}
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.ERROR,
										  this,
										  "UpdateListCombobox(): Failed getting list of auto-created lists in site template {0}",
										  siteTemplate.Title,
										  e);
							showWarning = true;
						}
						if (showWarning && _showWarningSiteTemplates)
						{
							MessageBoxManager.Instance.Show(this, "ProblemRetrievingLists", siteTemplate.Title);
							_showWarningSiteTemplates = false;
						}
					}
				}
			}
			_updatingLists = false;
		}

		/// <summary>
		/// The controls are saved into the previously selected item's options, since CurrentItem
		/// still points at the old node here.
		/// </summary>
		private void treeViewHierarchy_BeforeSelect(object sender,
													TreeViewCancelEventArgs e)
		{
			UpdateOptions();
		}

		/// <summary>
		/// Loads the new item's options into the controls, except while the controls are being
		/// written.
		/// </summary>
		private void treeViewHierarchy_AfterSelect(object sender,
												   TreeViewEventArgs e)
		{
			if (_updatingGUI)
			{
				return;
			}
			CompositeInfoItem item = CurrentItem;
			if (item != null)
			{
				_currentOptions = _options[item];
			}
			else
			{
				_currentOptions = null;
			}
			UpdateOptionsToUi(_currentOptions, false);
		}

		/// <summary>
		/// Only a case-insensitive change of NewUrl sets _optionsChanged.
		/// </summary>
		private void OnPanelCreateNewListModified(object sender,
												  EventArgs e)
		{
			if (OptionDeployAsDeltaMigration) return;

			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			string oldUrl = _currentOptions.NewUrl;
			UpdateOptions();
			if (String.Compare(_currentOptions.NewUrl,
			                   oldUrl,
			                   true) != 0)
			{
				_optionsChanged = true;
			}
		}

		private void OnPanelCreateNewAreaModified(object sender,
												  EventArgs e)
		{
			if (OptionDeployAsDeltaMigration) return;

			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			SPS2003SiteTemplate oldTemplate = _currentOptions.Template;
			string oldUrl = _currentOptions.NewUrl;
			UpdateOptions();
			if (String.Compare(_currentOptions.NewUrl,
			                   oldUrl,
			                   true) != 0)
			{
				_optionsChanged = true;
			}

			// The sub-area template prompt is shown only when the template really changes and the
			// target is a site type.
			if ((_currentOptions.Template != oldTemplate) &&
				SPS2003Wss.IsOrParentOfType(_currentOptions.TargetType))
			{
				// Yes applies the new template to sub-areas as well. A second prompt then offers
				// to rebuild the suggested sub-items.
				DialogResult result = MessageBoxManager.Instance.Show(this, "Composite.SetTemplateToSubAreas");

				_currentOptions.SetTemplate(panelCreateNewArea.Template,
				                            result == DialogResult.Yes);

				if (MessageBoxManager.Instance.Show(this, "Composite.SuggestSubItems") == DialogResult.Yes)
				{
					_currentOptions.UpdateSubitems();
				}
				_optionsChanged = true;
			}

			// Warns when an area's new template has no default library.
			if (_currentOptions.TargetType == typeof(SPS2003Area) &&
				_currentOptions.Template != null &&
				_currentOptions.Template != oldTemplate &&
				_currentOptions.Template.HasDefaultDocLib() == false)
			{
				MessageBoxManager.Instance.Show(this, "Composite.AreaTemplateWithNoDocLib");
			}
		}

		private void OnPanelCreateNewSiteModified(object sender,
												  EventArgs e)
		{
			if (OptionDeployAsDeltaMigration) return;
			
			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			
			SPS2003SiteTemplate oldTemplate = _currentOptions.Template;
			bool oldUseUniquePermissions = _currentOptions.UseUniquePermissions;
			string oldUrl = _currentOptions.NewUrl;
			string oldTitle = _currentOptions.Title;
			
			UpdateOptions();

			// A change of URL or title, ignoring case, counts as a change.
			if (String.Compare(_currentOptions.NewUrl,
							   oldUrl,
							   true) != 0 ||
				String.Compare(oldTitle,
							   _currentOptions.Title,
							   true) != 0)
			{
				_optionsChanged = true;
			}

			if ((_currentOptions.Template != oldTemplate) &&
				SPS2003Wss.IsOrParentOfType(_currentOptions.TargetType))
			{
				// Yes on the first prompt applies the template to sub-sites. If sub-items are
				// rebuilt as well, that rebuild is recursive after Yes and one level after No.
				// Without a rebuild only the list templates are refreshed.
				DialogResult result = MessageBoxManager.Instance.Show(this, "Composite.SetTemplateToSubSites");

				_currentOptions.SetTemplate(panelCreateNewSite.Template,
				                            result == DialogResult.Yes);

				if (MessageBoxManager.Instance.Show(this, "Composite.SuggestSubItems") == DialogResult.Yes)
				{
					if (result != DialogResult.Yes)
					{
						_currentOptions.UpdateSubitems();
					}
					else
					{
						_currentOptions.RecursivelyUpdateAllSubItems(true);
					}

					// After the sub-items are rebuilt, all URLs are recomputed and the node is
					// collapsed and expanded again, so its tree is rebuilt from the new options.
					_updatingOption = true;
					UpdateAllOptionsURLs();
					_updatingOption = false;
					TreeNode topNode;
					if (_compositeToNode.TryGetValue(CurrentItem, out topNode))
					{
						topNode.Collapse();
						topNode.Expand();
					}
				}
				else
				{
					_currentOptions.RefreshListTemplates(); 
				}
				_optionsChanged = true;
			}

			// A permission change offers to copy the same choice to all sub-sites. The prompt text
			// depends on the new value.
			if ((_currentOptions.UseUniquePermissions !=
				 oldUseUniquePermissions) && 
				SPS2003Wss.IsOrParentOfType(_currentOptions.TargetType))
			{
				string resourceName = "Composite.SetInheritPermissionsToSubSites";
				if (_currentOptions.UseUniquePermissions)
				{
					resourceName = "Composite.SetUniquePermissionsToSubSites";
				}
				if (MessageBoxManager.Instance.Show(this, resourceName) == DialogResult.Yes)
				{
					_currentOptions.SetUseUniquePermissions(_currentOptions.UseUniquePermissions,
															true);
				}
				_optionsChanged = true;
			}

			// Warns when a site's new template has no usable default library, except for sources
			// whose generic store type is InfoStoreGenericType.SharePoint.
			if (SPS2003Wss.IsOrParentOfType(_currentOptions.TargetType) &&
				_currentOptions.Template != null &&
				_currentOptions.Template != oldTemplate &&
				GetSiteTemplateLib(_currentOptions.Template) == null &&
				InfoStoreUtility.GetInfoStoreGenericType(_currentOptions.Item.InfoStore) !=
				InfoStoreGenericType.SharePoint)
			{
				MessageBoxManager.Instance.Show(this,
												"Composite.SiteTemplateWithNoDocLib");
			}
		}

		/// <summary>
		/// Picks the visible, auto-created, document-based library that generic file deployment
		/// uses. A plain document library wins at once, and otherwise the first other match is
		/// used. The listed type numbers are never picked. A null template throws.
		/// </summary>
		private static SPS2003SiteTemplateList GetSiteTemplateLib(SPS2003SiteTemplate template)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}
			SPS2003SiteTemplateList candidate = null;
			foreach (SPS2003SiteTemplateList list in template.Lists)
			{
				if (list.IsHidden)
				{
					continue;
				}
				if (list.AutoCreated && list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
				{
					if (list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataConnectionLibrary ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataSources ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ListTemplateCatalog ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MasterPageCatalog ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPartCatalog ||
					    list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebTemplateCatalog)
					{
						continue; // we're not interested in these, we need a library for generic deployment
					}
					if (list.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary)
					{
						return list; // don't look any further - this will be the library we use for generic deployment of files
					}
					// The first other document-based match is kept as the fallback.
					if (candidate == null && list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
					{
						candidate = list;
					}
				}
			}
			if (candidate != null )
			{
				return candidate;
			}
			return null;
		}

		private void comboBoxLists_SelectedIndexChanged(object sender,
														EventArgs e)
		{
			if (_updatingLists || _updatingGUI || _currentOptions == null)
			{
				return;
			}
			
			// The old template is captured before UpdateOptions writes the new one, so the bad
			// item update can compare the two.
			object oldValue = _currentOptions.ListTemplate;
			if (comboBoxLists.SelectedItem != null)
			{
				panelCreateNewList.ListTemplate =
					_nameToListTemplate[comboBoxLists.SelectedItem];
			}
			UpdateOptions();
			_optionsChanged = true;
            NotifyUserAboutNonDocumentItemsNotBeingDeployed(oldValue, panelCreateNewList.ListTemplate);
            ShowNonDeployableItems(Options.AllBadItems, "Root Containers");
		}

		private void checkBoxDeployHierarchy_CheckedChanged(object sender,
															EventArgs e)
		{
			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			// For a list target, flat deploy is left as it is, since a list without folder support
			// keeps it forced on.
			if (checkBoxDeployHierarchy.Checked == false &&
				_currentOptions != null &&
				_currentOptions.TargetType != typeof(SPS2003List))
			{
				// Flat deploy is cleared under _updatingGUI so its own handler does not write
				// options a second time.
				_updatingGUI = true;
				checkBoxFlatDeploy.Checked = false;
				checkBoxFlatDeploy.Enabled = false;
				_updatingGUI = false;
			}

			UpdateOptions();
			_optionsChanged = true;
		}

		private void checkBoxDeployItems_CheckedChanged(object sender,
														EventArgs e)
		{
			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			if (checkBoxDeployItems.Checked == false &&
				_currentOptions != null &&
				_currentOptions.TargetType != typeof(SPS2003List))
			{
				_updatingGUI = true;
				checkBoxFlatDeploy.Checked = false;
				checkBoxFlatDeploy.Enabled = false;
				_updatingGUI = false;
			}

			UpdateOptions();

			// Unchecking adds the item's direct files with the "Do not deploy items" reason, and
			// checking removes only entries with that reason.
			if (checkBoxDeployItems.Checked == false)
			{
				AddDoNotDeployableItemsToBadItemsList(CurrentItem);
			}
            else
            {
                RemoveDoNotDeployItemsFromBadItemsList(CurrentItem);
            }			
			_optionsChanged = true;
		}

		private void checkBoxFlatDeploy_CheckedChanged(object sender,
													   EventArgs e)
		{
			if (_updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			UpdateOptions();
			_optionsChanged = true;
		}

		/// <summary>
		/// Pushes the on-screen controls into _currentOptions for the selected item. It does
		/// nothing during delta migration, while another update is running, or when nothing is
		/// selected. _updatingOption stays set while it writes, so option_Modified and nested
		/// UpdateOptionsToUi calls return early.
		/// </summary>
		private void UpdateOptions()
		{
			if (OptionDeployAsDeltaMigration) return;

			if (_updatingOption || _updatingGUI || CurrentItem == null || _currentOptions == null)
			{
				return;
			}
			_updatingOption = true;

			// Defaults are taken only from enabled checkboxes. The live values below come from
			// every checkbox.
			if (checkBoxFlatDeploy.Enabled)
			{
				_currentOptions.DefaultFlatDeploy = checkBoxFlatDeploy.Checked;
			}
			if (checkBoxDeployItems.Enabled)
			{
				_currentOptions.DefaultDeployChildren = checkBoxDeployItems.Checked;
			}
			if (checkBoxDeployHierarchy.Enabled)
			{
				_currentOptions.DefaultDeployHierarchy = checkBoxDeployHierarchy.Checked;
			}

			// Site targets take title, URL, template and other site settings from the site panel.
			// The default title is stored only when the title box is editable.
			if (SPS2003Wss.IsOrParentOfType(_currentOptions.TargetType))
			{
				if (panelCreateNewSite.IsTitleTextBoxEnabled)
				{
					_currentOptions.DefaultTitle = panelCreateNewSite.Title;
				}
				_currentOptions.Title = panelCreateNewSite.Title;
				_currentOptions.Description = panelCreateNewSite.Description;
				_currentOptions.NewUrl = panelCreateNewSite.NewSiteUrl;
				_currentOptions.Language = panelCreateNewSite.Language;
				_currentOptions.Owner = panelCreateNewSite.OwnerUser;
				_currentOptions.Template = panelCreateNewSite.Template;

				_currentOptions.UseUniquePermissions = panelCreateNewSite.UseUniquePermissions;

				if (_infoStore.InfoStoreType != InfoStoreType.SPS2007)
				{
					_currentOptions.InheritNavigation = panelCreateNewSite.InheritNavigation;
					_currentOptions.OnQuickLaunch = panelCreateNewSite.OnQuickLaunch;
					_currentOptions.OnTopNavigationBar = panelCreateNewSite.OnTopNavigationBar;	
				}
			
			}
			if (panelCreateNewArea != null && SPS2003Area.IsOrParentOfType(_currentOptions.TargetType))
			{
				if (panelCreateNewArea.IsTitleTextBoxEnabled)
				{
					_currentOptions.DefaultTitle = panelCreateNewArea.Title;
				}
				_currentOptions.Title = panelCreateNewArea.Title;
				_currentOptions.Description = panelCreateNewArea.Description;
				_currentOptions.Template = panelCreateNewArea.Template;
				
			}
			_currentOptions.DeployChildren = checkBoxDeployHierarchy.Checked;
			_currentOptions.DeployDocuments = checkBoxDeployItems.Checked;
			_currentOptions.FlatDeploy = checkBoxFlatDeploy.Checked;

			// With no template, autocreated stays true, which blocks the new-list branches below.
			bool autocreated = true;
			if (_currentOptions.ListTemplate != null && _currentOptions.ListTemplate is SPS2003SiteTemplateList)
			{
				autocreated = ((SPS2003SiteTemplateList)_currentOptions.ListTemplate).AutoCreated;
			}
			else if (_currentOptions.ListTemplate != null && _currentOptions.ListTemplate is SPS2003ListTemplate)
			{
				autocreated = ((SPS2003ListTemplate)_currentOptions.ListTemplate).IsAutomaticallyCreated;
			}
			// The target type is read only after autocreated has been taken from the old
			// ListTemplate. The code below compares the old template state with the newly selected
			// template.
			_currentOptions.TargetType = GetTargetTypeFromRadioButtons();
			if (_currentOptions.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||
				_currentOptions.TargetType == typeof(SPS2003BaseList))
			{
				_currentOptions.EnableQuickLaunch = panelCreateNewList.QuickLaunch;

				if (comboBoxLists.SelectedItem != null)
				{
					_currentOptions.ListTemplate =
						_nameToListTemplate[comboBoxLists.SelectedItem];
				}
				// The default title is taken from the panel only for a new list with a non-empty
				// title.
				if (panelCreateNewList.IsTitleTextBoxEnabled &&
					autocreated == false &&
					!String.IsNullOrEmpty(panelCreateNewList.Title))
				{
					_currentOptions.DefaultTitle = panelCreateNewList.Title;
				}
				if (!String.IsNullOrEmpty(panelCreateNewList.Title))
				{
					_currentOptions.Title = panelCreateNewList.Title;
				}
				bool containsAutoCreatedList = false;
				if (_currentOptions.ListTemplate != null && _currentOptions.ListTemplate is SPS2003SiteTemplateList)
				{
					containsAutoCreatedList = ((SPS2003SiteTemplateList)_currentOptions.ListTemplate).AutoCreated;
				}
				else if (_currentOptions.ListTemplate != null && _currentOptions.ListTemplate is SPS2003ListTemplate)
				{
					containsAutoCreatedList = ((SPS2003ListTemplate)_currentOptions.ListTemplate).IsAutomaticallyCreated;
				}

				// Description is taken only when both the old and new templates are new lists. An
				// empty one falls back to the site panel's, then to the area panel's.
				if (autocreated == false && containsAutoCreatedList == false)
				{
					_currentOptions.Description = panelCreateNewList.Description;
					if (String.IsNullOrEmpty(_currentOptions.Description))
					{
						if (panelCreateNewSite != null)
						{
							_currentOptions.Description = panelCreateNewSite.Description;
						}

						if (String.IsNullOrEmpty(_currentOptions.Description) &&
							panelCreateNewArea != null)
						{
							_currentOptions.Description = panelCreateNewArea.Description;
						}
					}
				}
				// IsRelativeUrl is not taken from the panel on the very first call, since the list
				// panel has not been filled for this item yet. The shared _isFirstTime flag is
				// cleared after one list-type update, whichever item that was.
				if (_isFirstTime == false && autocreated == false && containsAutoCreatedList == false)
				{
					_currentOptions.IsRelativeUrl = panelCreateNewList.IsRelativeUrl;
				}
				_isFirstTime = false;
				if (!String.IsNullOrEmpty(panelCreateNewList.RelativeUrl))
				{
					_currentOptions.DefaultRelativeUrl = panelCreateNewList.RelativeUrl;
				}
				// A URL typed into the site panel that differs from both the default relative URL
				// and the title is taken as a relative URL for the list.
				if (!String.IsNullOrEmpty(panelCreateNewSite.UrlControl.Text) &&
					String.Compare(panelCreateNewSite.UrlControl.Text, _currentOptions.DefaultRelativeUrl) != 0 &&
					String.Compare(panelCreateNewSite.UrlControl.Text, _currentOptions.DefaultTitle) != 0)
				{
					_currentOptions.DefaultRelativeUrl = panelCreateNewSite.UrlControl.Text;
					_currentOptions.IsRelativeUrl = true;
				}
			}
			else if (_currentOptions.TargetType == typeof(SPS2003Folder) ||
					 _currentOptions.TargetType == typeof(IDoNotDeployOption))
			{
				// For folders and items not deployed, the default title comes from the first
				// enabled title box among the list, area and site panels. A non-empty folder panel
				// title then replaces both titles.
				if (autocreated == false)
				{
					if (panelCreateNewList.IsTitleTextBoxEnabled)
					{
						if (!String.IsNullOrEmpty(panelCreateNewList.Title))
						{
							_currentOptions.DefaultTitle = panelCreateNewList.Title;
						}
					}
					else if (panelCreateNewArea != null && panelCreateNewArea.IsTitleTextBoxEnabled)
					{
						if (!String.IsNullOrEmpty(panelCreateNewArea.Title))
						{
							_currentOptions.DefaultTitle = panelCreateNewArea.Title;
						}
					}
					else if (panelCreateNewSite.IsTitleTextBoxEnabled &&
							 !String.IsNullOrEmpty(panelCreateNewSite.Title))
					{
						_currentOptions.DefaultTitle = panelCreateNewSite.Title;
					}
				}
				if (!String.IsNullOrEmpty(panelFolder.Title))
				{
					_currentOptions.DefaultTitle = _currentOptions.Title = panelFolder.Title;
				}
			}
			// The guard is dropped just for this call so the panels refresh from the values
			// written above. It is set again straight after, because NewUrl is derived from the
			// refreshed panels and must not cause another round trip.
			_updatingOption = false;
			UpdateOptionsToUi(_currentOptions);
			_updatingOption = true;
			if (_currentOptions.TargetType.IsSubclassOf(typeof(SPS2003BaseList)) ||	
				_currentOptions.TargetType == typeof(SPS2003BaseList))
			{
				// Example: ParentUrl "/sites/a" and RelativePath "Docs" give NewUrl
				// "/sites/a/Docs".
				_currentOptions.NewUrl = panelCreateNewList.ParentUrl + "/" + panelCreateNewList.RelativePath;
				_currentOptions.EnableQuickLaunch = panelCreateNewList.QuickLaunch;
			}

			if (_currentOptions.TargetType == typeof(SPS2003Folder))
			{
				_currentOptions.Title = panelFolder.Title;
				// The folder URL is built the same way from the folder panel, and its title is
				// taken from that panel too.
				_currentOptions.NewUrl = panelFolder.ParentUrl + "/" + panelFolder.RelativePath;
			}
			_updatingOption = false;
		}

		private void option_Modified(object sender,
									 CompositeDeploymentOptionsEventArgs e)
		{
			// Changes made by this panel's own writes are ignored, since it refreshes the tree and
			// controls itself.
			if (_updatingOption || _updatingGUI)
			{
				return;
			}

			UpdateNodes(e.Options.Item);
			// The controls are refreshed only when the changed options belong to the item
			// currently shown.
			if (e.Options.Item == CurrentItem)
			{
				UpdateOptionsToUi(e.Options);
			}
		}

		private void treeViewHierarchy_MouseUp(object sender, MouseEventArgs e)
		{
			// A right-click selects the node under the cursor, which raises the select events. It
			// then opens a one-entry menu at the click point, converted to panel coordinates, and
			// a new menu is built on each click.
			if (e.Button == MouseButtons.Right)
			{
				Point clickPoint = new Point(e.X, e.Y);
				TreeNode currentNode = treeViewHierarchy.GetNodeAt(clickPoint);
				if (currentNode == null)
				{
					return;
				}

				Point screenPoint = treeViewHierarchy.PointToScreen(clickPoint);
				Point panelPoint = PointToClient(screenPoint);

				treeViewHierarchy.SelectedNode = currentNode;

				ContextMenu treeViewContextMenu = new System.Windows.Forms.ContextMenu();

				treeViewContextMenu.MenuItems.Clear();
				MenuItem analyseMenuItem = new MenuItem("Analyze child Items");
				analyseMenuItem.Click += analyseMenu_Click;

				treeViewContextMenu.MenuItems.Add(analyseMenuItem);

				treeViewContextMenu.Show(this, panelPoint);
			}
		}

		private void analyseMenu_Click(object sender, EventArgs e)
		{
			// Recursion only collects items for this item's subtree, but the found items are still
			// added to the shared bad item map.
			if (CurrentItem == null)
			{
				return;
			}
			// The labels show only this subtree's results, with the item's display name as the
			// container.
			Dictionary<InfoItem, string> foundItems = FindNonDeployableItems(CurrentItem);
            ShowNonDeployableItems(foundItems, CurrentItem.DisplayName);
		}
	}
}
