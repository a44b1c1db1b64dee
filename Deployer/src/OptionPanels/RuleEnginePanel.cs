/*
 * Backs an options panel where the user edits rule-set folder locations, one per line, and picks
 * one rule set per store type from a checkbox list view grouped by store type. The constructor
 * calls ReadSettings, which fills the text box and `_ruleSetPaths` through LoadLocations and then
 * rebuilds the list through LoadRulesSets, with checks taken from the saved selection. The Update
 * button and SaveSettings go through SetRuleSetsPaths, which copies the cleaned lines into
 * `_ruleSetPaths`, raises `_ruleSetsPathsModified` and rescans with UpdateRulesSets. That rescan
 * keeps existing check marks by file path. Each check change is written to
 * `Talnelio.Common.Options.OptionSelectedRuleSets` at once, while the locations are stored only on
 * save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DE2.OptionPanels
{
	/// <summary>
	/// ReadSettings, SaveSettings, ResetSettings and UpdateRulesSets are the public entry points;
	/// every other method is reached from them or from control events.
	/// </summary>
	public class RuleEnginePanel : UserControl, IOptionPanel
	{
		/// <summary>
		/// Gate for UpdateRulesSets, which returns without rescanning while this is false; it is
		/// set only through SetRuleSetsPaths.
		/// </summary>
		private bool _ruleSetsPathsModified;
		/// <summary>
		/// Captured once at construction and null when there is no main form or current project; a
		/// null prefix concatenates as empty, so a project-keyword location then resolves to its
		/// remainder alone.
		/// </summary>
		private readonly string _projectFolder;
		/// <summary>
		/// Rule sets parsed in the latest scan, keyed by full file path; each scan clears it first
		/// and uses it to load a file only once when two location lines reach the same folder.
		/// </summary>
		private readonly Dictionary<string, DeploymentRulesSet> _loadedRulesSetsByPath = new Dictionary<string, DeploymentRulesSet>();
		/// <summary>
		/// Snapshot of the location lines, refilled by SetRuleSetsPaths and LoadLocations;
		/// SaveSettingsOfOptionForm assigns this list to RuleEngineOptions.RulesSetsLocations.
		/// </summary>
		private readonly List<string> _ruleSetPaths = new List<string>();
		private readonly Talnelio.Common.Windows.WinFormDirtyTracker.DirtyTracker _dirtyTracker;

		#region UI

		private System.ComponentModel.IContainer components = null;
		private TextBox textBoxRulesSetLocations;
		private Label ruleEngineOptionLabel1;
		private Label label1;
		private Button buttonAddLocation;
		private Button btnUpdate;
		private ListView listViewRulesSets;
		private ColumnHeader columnHeaderTitle;
		private Label ruleEngineOptionLabel4;
		private Label label2;
		private FolderBrowserDialog folderBrowserDialog;
		private Label label3;

		#endregion

		/// <summary>
		/// InitializeComponent must run before ReadSettings, because ReadSettings fills the text
		/// box and list view that it creates.
		/// </summary>
		public RuleEnginePanel()
		{
			InitializeComponent();
			_projectFolder = MainForm.Instance != null && MainForm.Instance.CurrentProject != null
				? MainForm.Instance.CurrentProject.ProjectFolder
				: null;
			ReadSettings();
		}

		/// <summary>
		/// Reopens the folder browser until the user cancels, picks a folder already listed (the
		/// method returns), or picks a readable folder (it is appended); an unreadable choice shows
		/// a message and the loop opens the dialog again.
		/// </summary>
		private void buttonAddLocation_Click(object sender, EventArgs e)
		{
			var result = true;
			while (result)
			{
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					var directory = new DirectoryInfo(folderBrowserDialog.SelectedPath);

					// if the directory already exists in the list, then don't add it to the list
					foreach (var line in textBoxRulesSetLocations.Lines)
					{
						try
						{
							if (string.IsNullOrEmpty(line)) continue;

							// Each existing line is resolved to a real directory so that
							// keyword-prefixed entries compare correctly; trailing backslashes are
							// dropped and case is ignored, so "C:\Rules\" matches "c:\rules".
							var dir = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils.GetRuleSetDirectory(line, MainForm.Instance.CurrentProject.ProjectFolder);
							if (string.Equals(directory.FullName.TrimEnd('\\'), dir.FullName.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
							{
								return;
							}
						}
						catch
						{
							// ignore any weird transitional issue that does not want to resolve the path
						}
					}

					try
					{
						directory.GetFileSystemInfos();	// do a fake query to check access permissions
					}
					catch (UnauthorizedAccessException)
					{
                        MessageBoxManager.Instance.Show(this,"RuleEngine.NoPermissions");
						// continue goes back to the top of the loop and reopens the dialog for
						// another choice.
						continue;
					}

					// The leading CRLF leaves a blank first line when the box was empty; scans
					// skip blank lines and ClearEmptyLinesFromLocations removes them.
					textBoxRulesSetLocations.Text += "\r\n" + directory.FullName;
					result = false;
				}
				else
				{
					result = false;
				}
			}
		}

		/// <summary>
		/// Rescans every location and rebuilds the list and groups from scratch, carrying check
		/// marks over by file path; nothing happens unless SetRuleSetsPaths raised the modified
		/// flag.
		/// </summary>
		public void UpdateRulesSets()
		{
			if (!_ruleSetsPathsModified) return;

			// updates the rules sets lists
			var groupsByStore = new Dictionary<InfoStoreType, ListViewGroup>();

			var checkedFiles = new List<string>();
			// Checks are remembered by the Tag path before the list is cleared, so the same files
			// come back checked after the rescan; a file that is no longer found loses its check.
			foreach (ListViewItem li in listViewRulesSets.CheckedItems) { checkedFiles.Add(li.Tag.ToString()); }

			listViewRulesSets.Items.Clear();
			listViewRulesSets.Groups.Clear();
			_loadedRulesSetsByPath.Clear();

			// Map from bad location line to reason; these lines are logged here, skipped in the
			// scan below and listed in a dialog at the end.
			var badPathsToReasons = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils.FindBadPaths(_projectFolder, textBoxRulesSetLocations.Lines);
			if (badPathsToReasons.Count > 0)
			{
				var sb = new StringBuilder(badPathsToReasons.Count * 256);
				foreach (var kvp in badPathsToReasons)
				{
					sb.AppendLine(kvp.Key + ": " + kvp.Value);
				}
				Log.WriteLine(LogLevel.Warning, this, "Some locations are invalid:\r\n" + sb);
			}

			foreach (var line in textBoxRulesSetLocations.Lines)
			{
                try
                {
					if (string.IsNullOrEmpty(line) || badPathsToReasons.ContainsKey(line)) { continue; }
					var currentDir = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils.GetRuleSetDirectory(line, _projectFolder);
					if (!currentDir.Exists) continue;
					// Only files with the rule-set extension directly inside the folder are read;
					// subfolders are not searched.
					foreach (var file in currentDir.EnumerateFiles("*." + DeploymentRulesSet.RulesSetFileExtension, SearchOption.TopDirectoryOnly))
					{
						try
						{
							// A file reached through two location lines is loaded and listed once,
							// under the first line that finds it.
							if (_loadedRulesSetsByPath.ContainsKey(file.FullName))
								continue;
							
							// A file that loads as another RulesSet type yields null through 'as'
							// and is skipped; an exception while loading skips only that file, via
							// the catch below.
							var rulesSet = RulesSet.LoadFromFile(file.FullName, typeof (DeploymentRulesSet), DeploymentRulesSet.DefaultKnownTypes) as DeploymentRulesSet;
							if (rulesSet == null) continue;

							// The text carries the full path here, whereas LoadRulesSets shows
							// only the display name and puts the path in a tooltip.
							var item = new ListViewItem(String.Format("{0} ({1})", rulesSet.DisplayName, file.FullName));
							item.Tag = file.FullName;
							if (checkedFiles.Contains(file.FullName))
							{
								item.Checked = true;
							}

							ListViewGroup group;
							// One group per store type, created on that type's first rule set; its
							// Tag holds the InfoStoreType that the check handlers read back.
							if (!groupsByStore.TryGetValue(rulesSet.StoreType, out group))
							{
								group = new ListViewGroup(rulesSet.StoreType.ToString());
								group.Tag = rulesSet.StoreType;
								listViewRulesSets.Groups.Add(group);
								groupsByStore.Add(rulesSet.StoreType, group);
							}

							item.Group = group;
							listViewRulesSets.Items.Add(item);

							_loadedRulesSetsByPath.Add(file.FullName, rulesSet); // keep the rule-set, it may be useful later
						}
						catch
						{
							// skip bad rules-sets
						}
					}
				}
                catch (Exception ex)
                {
                    // A failing location is logged and the loop goes on with the next line.
                    Log.WriteLine(LogLevel.Warning, this, "Failed handling rules-set location: {0}", line, ex);
                }
			}

			// At most ten bad paths are listed; with twelve, entries at i = 0 to 9 are appended,
			// then at i = 10 "..." is added and the loop stops.
			if (badPathsToReasons.Keys.Count > 0)
			{
				var sb = new StringBuilder("The following paths were not considered when loading rule sets:\n");

				int i = 0;
				foreach (var kvp in badPathsToReasons)
				{
					if (i < 10)
					{
						sb.AppendFormat("  '{0}' - {1}\n", kvp.Key, kvp.Value);
					}
					else if (i == 10)
					{
						sb.Append("...");
						break;
					}

					++i;
				}

				if (MessageBoxManager.Instance.GetSavedResult("RuleEngine.PathsToRemove") != DialogResult.None)
				{
					MessageBoxManager.Instance.Show(this,"RuleEngine.PathsToRemove", sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

        /// <summary>
        /// Forces a rescan with the current lines, then warns about previously selected rule sets
        /// that are no longer checked.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Force the update of rulesets
            SetRuleSetsPaths(true);

            var selectedStores = new Dictionary<InfoStoreType, string>();
            // Store type to path, built from checked items; because ItemCheck keeps one check per
            // group, each store gets at most one path.
            foreach (ListViewItem li in listViewRulesSets.CheckedItems) { selectedStores[(InfoStoreType)li.Group.Tag] = li.Tag.ToString(); }
            NotifyUserAboutObseleteRuleSets(selectedStores);
        }

        /// <summary>
        /// Empty lines are removed first so `_ruleSetPaths` holds only real entries, and the flag
        /// is set before UpdateRulesSets because that method returns early while it is false.
        /// </summary>
        private void SetRuleSetsPaths(bool pathsModified)
        {
            ClearEmptyLinesFromLocations();

            // Clear and copy the the current paths
            _ruleSetPaths.Clear();
            _ruleSetPaths.AddRange(textBoxRulesSetLocations.Lines);

            _ruleSetsPathsModified = pathsModified;
            UpdateRulesSets();
        }

        private void ClearEmptyLinesFromLocations()
        {
            string[] notEmptyLocations = textBoxRulesSetLocations.Lines.Where(path => !String.IsNullOrEmpty(path)).ToArray();
            textBoxRulesSetLocations.Lines = notEmptyLocations;
        }

        /// <summary>
        /// Compares the selection saved in options with the checked paths and lists each saved
        /// path, Generic excepted, whose file still exists but is no longer checked under any store
        /// type.
        /// </summary>
        private void NotifyUserAboutObseleteRuleSets(
            IDictionary<InfoStoreType, string> currentlySelectedRulesSets)
        {
            // Check what rule sets previously have changed/removed
            List<string> removedRulesSets = new List<string>();
            foreach (var previouslySelectedRuleSets in RuleSetConverter.ConvertToInfoStoreDictionary(Talnelio.Common.Options.OptionSelectedRuleSets))
            {
                string previouslySelectedRuleSetsPath = DeploymentRulesSet.ResolvePath(previouslySelectedRuleSets.Value, MainForm.Instance?.CurrentProject);
                var previouslySelectedType = previouslySelectedRuleSets.Key;

                // Only generic gives null instead of empty dictionary; a rule set whose file is not there is passed over
                if (previouslySelectedType == InfoStoreType.Generic || currentlySelectedRulesSets == null || !File.Exists(previouslySelectedRuleSetsPath))
                {
                    continue;
                }

                // Try find the previously selected rule set (a File System one also stands for HyperWave)
                if (!currentlySelectedRulesSets.Values.Contains(previouslySelectedRuleSetsPath) && !removedRulesSets.Contains(previouslySelectedRuleSetsPath))
                {
                    removedRulesSets.Add(previouslySelectedRuleSetsPath);
                }
            }

            // Create a dialog if the user has removed previously selected rule sets
            if (removedRulesSets.Count > 0)
            {
                StringBuilder sb = new StringBuilder("The following (previously selected) rule sets were removed:");
                foreach (var removedRulesSet in removedRulesSets)
                {
                    sb.AppendFormat("\n {0}", removedRulesSet);
                }

                // One warning lists every removed path on its own line.
                MessageBoxManager.Instance.Show(this,sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the list from the current location lines and checks, for each store type, the
        /// file whose path matches the given selection; unlike UpdateRulesSets it ignores the
        /// modified flag and any earlier checks.
        /// </summary>
        public void LoadRulesSets(Dictionary<string, string> ruleSet)
		{
			// convert auto-generated InfoStore strings to InfoStoreType
			var storeSelections = RuleSetConverter.ConvertToInfoStoreDictionary(ruleSet);

			var groupsByStore = new Dictionary<InfoStoreType, ListViewGroup>();

			// Bad paths are computed from the text box as it stands, before the list is cleared.
			var badPathsToReasons = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils.FindBadPaths(_projectFolder, textBoxRulesSetLocations.Lines);

			// updates the rules sets lists
			listViewRulesSets.Items.Clear();
			listViewRulesSets.Groups.Clear();
			_loadedRulesSetsByPath.Clear();
			listViewRulesSets.ShowItemToolTips = true;

			foreach (var location in textBoxRulesSetLocations.Lines)
			{
                try
                {
					if (string.IsNullOrEmpty(location) || badPathsToReasons.ContainsKey(location)) continue;

					DirectoryInfo currentDir;

					// Keyword prefixes are matched ignoring case: the deployer keyword is replaced
					// by the executable's path, the project keyword by the project folder, and any
					// other line is used as a literal path.
					if (location.StartsWith(DeploymentRulesSet.DeployerLocationKeyword, true, System.Globalization.CultureInfo.CurrentCulture))
						currentDir = new DirectoryInfo(Talnelio.Common.Utils.GetExeFilePath() + location.Substring(DeploymentRulesSet.DeployerLocationKeyword.Length));
					else if (location.StartsWith(DeploymentRulesSet.ProjectLocationKeyword, true, System.Globalization.CultureInfo.CurrentCulture))
						currentDir = new DirectoryInfo(_projectFolder + location.Substring(DeploymentRulesSet.ProjectLocationKeyword.Length));
					else
						currentDir = new DirectoryInfo(location);

					if (!currentDir.Exists) continue;

					foreach (var file in currentDir.EnumerateFiles("*." + DeploymentRulesSet.RulesSetFileExtension, SearchOption.TopDirectoryOnly))
					{
						try
						{
							if (_loadedRulesSetsByPath.ContainsKey(file.FullName))
								continue;

							var rulesSet = RulesSet.LoadFromFile(file.FullName, typeof (DeploymentRulesSet), DeploymentRulesSet.DefaultKnownTypes) as DeploymentRulesSet;
							if (rulesSet == null) continue;

							var item = new ListViewItem(rulesSet.DisplayName);
							item.Tag = file.FullName;

							ListViewGroup group;

							// if the dictionary contains the type of the rule set, try to find what rule set is stored
							if (storeSelections.ContainsKey(rulesSet.StoreType))
							{
								string ruleName = storeSelections[rulesSet.StoreType];

								ruleName = DeploymentRulesSet.ResolvePath(ruleName, MainForm.Instance.CurrentProject);

								// replace the deployer location keyword with the folder where the exe is located
								if (ruleName.StartsWith(DeploymentRulesSet.DeployerLocationKeyword, true, System.Globalization.CultureInfo.CurrentCulture))
								{
									ruleName = Talnelio.Common.Utils.GetExeFilePath() + ruleName.Substring(DeploymentRulesSet.DeployerLocationKeyword.Length);
								}
								else if (ruleName.StartsWith(DeploymentRulesSet.ProjectLocationKeyword, true, System.Globalization.CultureInfo.CurrentCulture))
								{
									ruleName = _projectFolder + ruleName.Substring(DeploymentRulesSet.ProjectLocationKeyword.Length);
								}

								// insentive compare the prospect rule set with the file in our store list
								if (String.Compare(ruleName, file.FullName, true) == 0)
								{
									item.Checked = true;
								}
							}

							if (!groupsByStore.TryGetValue(rulesSet.StoreType, out group))
							{
								group = new ListViewGroup(rulesSet.StoreType.ToString());
								group.Tag = rulesSet.StoreType;
								listViewRulesSets.Groups.Add(group);
								groupsByStore.Add(rulesSet.StoreType, group);
							}

							item.Group = group;
							listViewRulesSets.Items.Add(item);

							// The item text shows only the display name, so the full path is given
							// here; ShowItemToolTips was turned on above.
							item.ToolTipText = file.FullName;

							_loadedRulesSetsByPath.Add(file.FullName, rulesSet); // keep the rule-set, it may be useful later
						}
						catch
						{
							// skip bad rules-sets
						}
					}
				}
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Failed handling rules-set location: {0}", location, ex);
                }
			}

			if (badPathsToReasons.Keys.Count > 0)
			{
				var sb = new StringBuilder("The following paths were not considered when loading rule sets:\n");

				int i = 0;
				foreach (var kvp in badPathsToReasons)
				{
					if (i < 10)
					{
						sb.AppendFormat("  '{0}' - {1}\n", kvp.Key, kvp.Value);
					}
					else if (i == 10)
					{
						sb.Append("...");
						break;
					}

					++i;
				}

                if (MessageBoxManager.Instance.GetSavedResult("RuleEngine.PathsToRemove") != DialogResult.None)
				{
					MessageBoxManager.Instance.Show(this,"RuleEngine.PathsToRemove", sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Sets the text box and `_ruleSetPaths` from the same list but neither raises the modified
		/// flag nor rescans; callers such as ReadSettings and ResetSettings call LoadRulesSets
		/// next.
		/// </summary>
		private void LoadLocations(List<string> lines)
		{
			textBoxRulesSetLocations.Clear();
			textBoxRulesSetLocations.Lines = lines.ToArray();

			// Also update this internal state
			_ruleSetPaths.Clear();
			_ruleSetPaths.AddRange(lines);
		}

		private void listViewRulesSets_ItemCheck(object sender, ItemCheckEventArgs ice)
		{
			// ItemCheck fires before the state changes; unchecking needs no work, while checking
			// clears every other checked item in the same group, so each store type keeps at most
			// one selection.
			if (ice.NewValue == CheckState.Unchecked) return;

			var newItem = listViewRulesSets.Items[ice.Index];
			if (newItem.Group == null) return;

			foreach(ListViewItem item in newItem.Group.Items)
			{
				// Index -1 marks an item no longer in the list view, which is passed over.
				if (item != newItem && item.Index != -1 && item.Checked)
				{
					item.Checked = false;
				}
			}
		}

		/// <summary>
		/// ItemChecked fires after the change; the full store-to-path map is rebuilt from all
		/// checked items and written to options immediately, not only on save.
		/// </summary>
		private void listViewRulesSets_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			var selectedStores = new Dictionary<InfoStoreType, string>();
			foreach (ListViewItem li in listViewRulesSets.CheckedItems) { selectedStores[(InfoStoreType)li.Group.Tag] = li.Tag.ToString(); }

			try
			{
				Talnelio.Common.Options.OptionSelectedRuleSets = RuleSetConverter.ConvertToStringDictionary(selectedStores);
			}
			catch(UnauthorizedAccessException)
			{
				// ignore permission exception so that the user can look at the screen with read-only permission
			}
		}

		/// <summary>
		/// Rescans with the current lines before persisting, so the saved selection matches the
		/// rebuilt list; it returns true even when a write was refused.
		/// </summary>
		public bool SaveSettings()
		{
            SetRuleSetsPaths(true);

			SaveSettingsOfOptionForm();

			return true;
		}

		/// <summary>
		/// Saves the locations, warns about dropped selections against the still-saved old
		/// selection, and only then overwrites that selection.
		/// </summary>
		private void SaveSettingsOfOptionForm()
		{
			try
			{
				// the paths are already validated so save it straight away
				RuleEngineOptions.RulesSetsLocations = _ruleSetPaths;
			}
			catch (UnauthorizedAccessException)
			{
				// ignore permission exception so that the user can look at the screen with read-only permission
			}

			var selectedStores = new Dictionary<InfoStoreType, string>();
			foreach (ListViewItem li in listViewRulesSets.CheckedItems) { selectedStores[(InfoStoreType)li.Group.Tag] = li.Tag.ToString(); }
			NotifyUserAboutObseleteRuleSets(selectedStores);

			try
			{
				// save the new selected rules sets
				Talnelio.Common.Options.OptionSelectedRuleSets = RuleSetConverter.ConvertToStringDictionary(selectedStores);
			}
			catch (UnauthorizedAccessException exc)
			{
				if (_dirtyTracker == null)
					return;	// this is not reliable because the exception can happen when the access permissions are only modified since the user must restart the program

				if (_dirtyTracker.IsDirty)
				{
					MessageBoxManager.Instance.Show(this,"RuleEngine.NoWritePermissions", exc.Message + "\nContact your system administrator to obtain required permission.");
				}
				// ignore permission exception so that the user can look at the screen with read-only permission
			}
		}

		public void ReadSettings()
		{
			// Stored locations must be loaded first, because LoadRulesSets scans the lines now in
			// the text box.
			LoadLocations(RuleEngineOptions.RulesSetsLocations);

			LoadRulesSets(Talnelio.Common.Options.OptionSelectedRuleSets);
		}

		/// <summary>
		/// Replaces the locations with the single default folder under the deployer keyword and
		/// checks a default rule-set file for each store named below; nothing is persisted here
		/// except through ItemChecked or a later SaveSettings.
		/// </summary>
		public void ResetSettings()
		{
			var locations = new List<string>() { DeploymentRulesSet.DeployerLocationKeyword + "\\Rules" };

			LoadLocations(locations);

			// Keys are store-type names as strings, converted by RuleSetConverter in
			// LoadRulesSets; 20 is only the starting capacity and the dictionary grows to hold
			// every entry set below.
			var selectedStores = new Dictionary<string,string>(20);
			selectedStores["SPS2007"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\MOSSRuleSet.xml";
			selectedStores["Confluence"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\ConfluenceRuleSet.xml";
			selectedStores["AquaLogic"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\ALRuleSet.xml";
			selectedStores["Exchange"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\ExRuleSet.xml";
			selectedStores["SPRemote"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPRemoteRuleSet.xml";
			selectedStores["Documentum"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\DocumentumRuleSet.xml";
			selectedStores["DocuShare"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\DocuShareRuleSet.xml";
			selectedStores["eRoom"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\eRRuleSet.xml";
			selectedStores["Google"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\GoogleRuleSet.xml";
			selectedStores["FileSystem"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\FSRuleSet.xml";
			// HyperWave uses the same file as FileSystem, so whichever of the two groups lists
			// that file gets it checked.
			selectedStores["HyperWave"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\FSRuleSet.xml";
			selectedStores["HummingbirdDM"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\HummingbirdDMRuleSet.xml";
			selectedStores["LiveLink"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\LLRuleSet.xml";
			selectedStores["LotusNotes"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\LNRuleSet.xml";
			selectedStores["OracleWCI"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\OracleWCIRuleSet.xml";
			selectedStores["SPS2003"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPS2003RuleSet.xml";
			selectedStores["SPS2010"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPS2010RuleSet.xml";
			selectedStores["SPS2013"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPS2013RuleSet.xml";
			selectedStores["SPS2016"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPS2016RuleSet.xml";
			selectedStores["SPS2019"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPS2019RuleSet.xml";
			selectedStores["SPS2013Online"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\SPOnlineRuleSet.xml";
			selectedStores["Google"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\GoogleRuleSet.xml";
			selectedStores["FileNet"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\FileNetRuleSet.xml";
			selectedStores["HCP"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\HCPRuleSet.xml";
			selectedStores["HPEContent"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\HPEContentRuleSet.xml";
			selectedStores["ContentServer"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\ContentServerRuleSet.xml";
			selectedStores["DocumentumCloud"] = DeploymentRulesSet.DeployerLocationKeyword + "\\Rules\\DocumentumCloudRuleSet.xml";

			LoadRulesSets(selectedStores);
		}

		#region ComponentModel

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// `components` holds only designer-created components; child controls are disposed
			// through base.Dispose.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxRulesSetLocations = new System.Windows.Forms.TextBox();
			this.ruleEngineOptionLabel1 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonAddLocation = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.listViewRulesSets = new System.Windows.Forms.ListView();
			this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
			this.ruleEngineOptionLabel4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxRulesSetLocations
			// 
			this.textBoxRulesSetLocations.AcceptsReturn = true;
			this.textBoxRulesSetLocations.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.textBoxRulesSetLocations.Location = new System.Drawing.Point(6, 43);
			this.textBoxRulesSetLocations.Multiline = true;
			this.textBoxRulesSetLocations.Name = "textBoxRulesSetLocations";
			this.textBoxRulesSetLocations.Size = new System.Drawing.Size(316, 52);
			this.textBoxRulesSetLocations.TabIndex = 3;
			// 
			// ruleEngineOptionLabel1
			// 
			this.ruleEngineOptionLabel1.Location = new System.Drawing.Point(3, 1);
			this.ruleEngineOptionLabel1.Name = "ruleEngineOptionLabel1";
			this.ruleEngineOptionLabel1.Size = new System.Drawing.Size(110, 18);
			this.ruleEngineOptionLabel1.TabIndex = 0;
			this.ruleEngineOptionLabel1.Text = "Rule Sets File Paths";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Location = new System.Drawing.Point(111, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(295, 2);
			this.label1.TabIndex = 1;
			this.label1.Text = "label1";
			// 
			// buttonAddLocation
			// 
			this.buttonAddLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAddLocation.Location = new System.Drawing.Point(331, 43);
			this.buttonAddLocation.Name = "buttonAddLocation";
			this.buttonAddLocation.Size = new System.Drawing.Size(75, 23);
			this.buttonAddLocation.TabIndex = 4;
			this.buttonAddLocation.Text = "Add";
			this.buttonAddLocation.UseVisualStyleBackColor = true;
			this.buttonAddLocation.Click += new System.EventHandler(this.buttonAddLocation_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUpdate.Location = new System.Drawing.Point(331, 72);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 23);
			this.btnUpdate.TabIndex = 5;
			this.btnUpdate.Text = "Update";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// listViewRulesSets
			// 
			this.listViewRulesSets.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewRulesSets.CheckBoxes = true;
			this.listViewRulesSets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeaderTitle});
			this.listViewRulesSets.Location = new System.Drawing.Point(6, 124);
			this.listViewRulesSets.Name = "listViewRulesSets";
			this.listViewRulesSets.Size = new System.Drawing.Size(400, 212);
			this.listViewRulesSets.TabIndex = 8;
			this.listViewRulesSets.UseCompatibleStateImageBehavior = false;
			this.listViewRulesSets.View = System.Windows.Forms.View.Details;
			this.listViewRulesSets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewRulesSets_ItemCheck);
			this.listViewRulesSets.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewRulesSets_ItemChecked);
			// 
			// columnHeaderTitle
			// 
			this.columnHeaderTitle.Text = "Title";
			this.columnHeaderTitle.Width = 296;
			// 
			// ruleEngineOptionLabel4
			// 
			this.ruleEngineOptionLabel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ruleEngineOptionLabel4.AutoSize = true;
			this.ruleEngineOptionLabel4.Location = new System.Drawing.Point(3, 106);
			this.ruleEngineOptionLabel4.Name = "ruleEngineOptionLabel4";
			this.ruleEngineOptionLabel4.Size = new System.Drawing.Size(183, 13);
			this.ruleEngineOptionLabel4.TabIndex = 6;
			this.ruleEngineOptionLabel4.Text = "Select rule set to use for each system";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label2.Location = new System.Drawing.Point(191, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(215, 2);
			this.label2.TabIndex = 7;
			this.label2.Text = "label1";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 27);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(171, 13);
			this.label3.TabIndex = 26;
			this.label3.Text = "Type each location on its own line.";
			// 
			// RuleEnginePanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.listViewRulesSets);
			this.Controls.Add(this.ruleEngineOptionLabel4);
			this.Controls.Add(this.buttonAddLocation);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxRulesSetLocations);
			this.Controls.Add(this.ruleEngineOptionLabel1);
			this.Name = "RuleEnginePanel";
			this.Size = new System.Drawing.Size(409, 342);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#endregion
	}
}
