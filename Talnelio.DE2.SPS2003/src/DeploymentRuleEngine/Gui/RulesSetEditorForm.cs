/*
 * Lets the user edit deployment rule sets: it loads them from the configured folders, lists them
 * in the toolbar combo, shows the chosen set's details and rules, and writes changed sets back to
 * their files. GetRulesSets fills four lookups that must stay in step: the list, the set-by-path
 * map, the set-by-name map and the set-to-path map. Every add or remove below updates all four
 * together. Picking a set in the combo runs DisplayRulesSet, which binds the rules grid through
 * RefreshRulesList and sets button states through RefreshRulesButtons. Each edit goes through
 * RulesSetModified, which queues the set until Apply or OK runs SaveModifications. New and copied
 * sets are written to disk at once and recorded as created in this session, so Cancel can delete
 * their files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003.Properties;
using Talnelio.Common.Windows.WinFormDirtyTracker;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
    public partial class RulesSetEditorForm : Form
    {
        #region Private fields

        #region Tracking pending modifications

        /// <summary>
        /// Set of rule sets which were created or modified, but whose changes were not saved to the disk yet.
        /// </summary>
        private readonly HashSet<DeploymentRulesSet> _modifiedRulesSets = new HashSet<DeploymentRulesSet>();

        /// <summary>
        /// Tracks the file names for rule sets which were created in this session of the RuleSet Editor, until they
        /// are saved to disk.
        /// </summary>
        private readonly HashSet<string> _createdRuleSetFiles = new HashSet<string>();

        #endregion

        #region Tracking loaded rule sets

        /// <summary>
        /// Rule sets which were created, but not yet saved to disk will be mapped by their file name, so we'll know who to blame
        /// if the user cancels the RuleSet Editor.
        /// </summary>
        private readonly Dictionary<string, DeploymentRulesSet> _newRulesSetsByPath =
            new Dictionary<string, DeploymentRulesSet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tracks the rule sets, which were loaded from their files, mapped by their full path.
        /// </summary>
        private readonly Dictionary<string, DeploymentRulesSet> _loadedRulesSetsByPath =
            new Dictionary<string, DeploymentRulesSet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tracks the rule sets, which were loaded from their files, mapped by their display name.
        /// </summary>
        private readonly Dictionary<string, DeploymentRulesSet> _loadedRulesSetsByName =
            new Dictionary<string, DeploymentRulesSet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tracks the rule sets, which were loaded from their files, mapped by their access to file location.
        /// </summary>
        private readonly Dictionary<DeploymentRulesSet, string> _rulesSetsToLocation = new Dictionary<DeploymentRulesSet, string>();

        /// <summary>
        /// Ordered list that feeds the combo. It holds the same sets as _loadedRulesSetsByName,
        /// _loadedRulesSetsByPath and _rulesSetsToLocation, and the add and remove code keeps all
        /// four in step.
        /// </summary>
        private readonly List<DeploymentRulesSet> _allRulesSets = new List<DeploymentRulesSet>();

        /// <summary>
        /// Name the displayed set had when it was shown. The name box writes straight into
        /// DisplayName, so deleting the set uses this value to find its key in
        /// _loadedRulesSetsByName.
        /// </summary>
        private string _originalRulesSetName;

        #endregion

        /// <summary>
        /// Maps a store type to the location of the rule set ticked as selected for it. It is
        /// rebuilt from Options.OptionSelectedRuleSets in DisplayRulesSet and in the checkbox
        /// handler, and stays null until a set is first displayed.
        /// </summary>
        private Dictionary<InfoStoreType, string> _selectedRulesSet;

        /// <summary>
        /// Set shown in the details and grid. Null means nothing is shown, and most handlers then
        /// return without doing anything.
        /// </summary>
        private DeploymentRulesSet _currentRulesSet;

        /// <summary>
        /// Rule whose RuleModified and RuleModificationAccepted events this form handles. Both
        /// handlers must be detached before the field is replaced so the old rule stops calling
        /// back.
        /// </summary>
        private DeploymentRule _currentRule;

        /// <summary>
        /// _manager supplies the InfoStore project that gives the project folder for path handling.
        /// The store type of _sourceManager's InfoStore decides which set GetRuleSetToDisplay picks
        /// first.
        /// </summary>
        private readonly InfoStoreVisualManager _manager;
        private readonly InfoStoreVisualManager _sourceManager;
        /// <summary>
        /// Last set displayed through the combo. The combo handler switches back to it when its
        /// name has been blanked.
        /// </summary>
        private DeploymentRulesSet _previousRuleSet;
        /// <summary>
        /// Built at the end of the constructor and then marked clean, so the values the initial
        /// display puts into the controls do not count as edits.
        /// </summary>
        private readonly DirtyTracker _dirtyTracker;

        /// <summary>
        /// Name of the set when it was displayed. IsValidRuleSetName writes it back into the name
        /// box when the user types a name that another set already uses.
        /// </summary>
        private string _currentRuleSetDisplayName;

        /// <summary>
        /// Set by RefreshRulesButtons. True means the set can't be edited: the checkbox toggle and
        /// double-click edit then do nothing, and the rule panel gets the flag when it shows a
        /// rule.
        /// </summary>
        private bool _ruleSetIsDisabled;

        /// <summary>
        /// Last scroll value reported by the Scroll event. The checkbox toggle uses it as the first
        /// displayed row so the grid doesn't jump.
        /// </summary>
        private int _ruleIndex;
        #endregion

        /// <summary>
        /// Steps run in a fixed order: window placement, controls, loading the sets, filling the
        /// combo, choosing the set to show, and only then the dirty tracker.
        /// </summary>
        public RulesSetEditorForm(InfoStoreVisualManager manager, InfoStoreVisualManager sourceManager)
        {
            // With no saved position the form centres on its parent; otherwise the saved editor
            // location is restored.
            if (Options.OptionRuleSetEditorLocation == null)
            {
                StartPosition = FormStartPosition.CenterParent;
            }
            else
            {
                Options.RestoreFormLocation(this, Options.OptionRuleSetEditorLocation);
            }
            InitializeComponent();

            _manager = manager;
            _sourceManager = sourceManager;

            // Must run before RefreshRulesSets, because the combo is filled from _allRulesSets.
            // Setting the combo's selection there already raises the selection handler and
            // displays a set.
            GetRulesSets(RuleEngineOptions.RulesSetsLocations);
            RefreshRulesSets();

            // First choice is the set that matches the source store's type. Only when there is
            // none does the last selected set from Options get a chance. If neither is found, the
            // combo keeps what RefreshRulesSets picked.
            DeploymentRulesSet ruleSetToDisplay = GetRuleSetToDisplay();
            string lastRuleSet = Options.LastSelectedRuleSet;

            if (ruleSetToDisplay == null && !string.IsNullOrEmpty(lastRuleSet))
            {
                // The stored value goes through DeploymentRulesSet.ResolvePath with the project
                // before the lookup, because _loadedRulesSetsByPath is keyed by the full file
                // paths found while loading (ignoring case).
                lastRuleSet = DeploymentRulesSet.ResolvePath(lastRuleSet, _manager.InfoStore.InfoProject);
                if (_loadedRulesSetsByPath.TryGetValue(lastRuleSet, out ruleSetToDisplay))
                    toolStripComboBoxRuleSet.SelectedItem = ruleSetToDisplay;
            }
            else if (ruleSetToDisplay != null)
            {
                toolStripComboBoxRuleSet.SelectedItem = ruleSetToDisplay;
            }

            // Constructed after all the selection events above have filled the controls, so
            // MarkAsClean treats that state as the baseline.
            _dirtyTracker = new DirtyTracker(Controls);
            _dirtyTracker.MarkAsClean();
        }

        /// <summary>
        /// Clears every lookup and detaches the two rule handlers from _currentRule, because the
        /// rule holds references to this form through them for as long as it lives.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _modifiedRulesSets.Clear();
                _createdRuleSetFiles.Clear();
                _newRulesSetsByPath.Clear();
                _loadedRulesSetsByPath.Clear();
                _loadedRulesSetsByName.Clear();
                _rulesSetsToLocation.Clear();
                _allRulesSets.Clear();
                if (_selectedRulesSet != null)
                    _selectedRulesSet.Clear();
                if (_currentRule != null)
                {
                    _currentRule.RuleModified -= _currentRule_RuleModified;
                    _currentRule.RuleModificationAccepted -= _currentRule_RuleModificationAccepted;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the combo items from _allRulesSets. Clearing the items leaves no selection, so
        /// whenever the list has items the first branch below makes a new selection. That selection
        /// raises toolStripComboBoxRuleSet_SelectedIndexChanged, which displays the set.
        /// </summary>
        private void RefreshRulesSets()
        {
            //Save the selected item and update the list of rulesets
            int index = toolStripComboBoxRuleSet.SelectedIndex;
            toolStripComboBoxRuleSet.ComboBox.Items.Clear();
            toolStripComboBoxRuleSet.ComboBox.Items.AddRange(_allRulesSets.ToArray());
            // The items are the rule set objects themselves, so the combo needs DisplayMember to
            // show their DisplayName.
            if (toolStripComboBoxRuleSet.ComboBox.DisplayMember != "DisplayName")
                toolStripComboBoxRuleSet.ComboBox.DisplayMember = "DisplayName";
            //Refresh currently selected item
            if (toolStripComboBoxRuleSet.Items.Count > 0 && toolStripComboBoxRuleSet.SelectedIndex == -1)
            {
                // First tries to select the set with the same display name as the current set
                // (ignoring case). This match also needs a current rule. Without a match it goes
                // back to the old index, but only when that index is above 0 and still in range.
                // Example: old index 3 with three items left gives index 0.
                bool isSelected = false;
                if (_currentRulesSet != null)
                {
                    for (int i = 0; i < toolStripComboBoxRuleSet.Items.Count; i++)
                    {
                        var ruleSet = toolStripComboBoxRuleSet.Items[i] as DeploymentRulesSet;
                        if (ruleSet != null && _currentRule != null && String.Compare(ruleSet.DisplayName, _currentRulesSet.DisplayName, true) == 0)
                        {
                            toolStripComboBoxRuleSet.SelectedIndex = i;
                            isSelected = true;
                            break;
                        }
                    }
                }
                if (!isSelected)
                {
                    if (index > 0 && index < toolStripComboBoxRuleSet.Items.Count)
                        toolStripComboBoxRuleSet.SelectedIndex = index;
                    else
                        toolStripComboBoxRuleSet.SelectedIndex = 0;
                }
            }
            else
            {
                // An empty list raises no selection event, so the details and buttons are cleared
                // here by hand.
                DisplayRulesSet(null);
                RefreshRulesButtons();
            }
        }

        /// <summary>
        /// Picks the set to show first for the source store's type. SPScript stores are treated as
        /// FileSystem. For each set of that type, the file path is compared with the location
        /// ticked as selected for the type. An exact match wins at once; otherwise the first set of
        /// that type is returned. It returns null when there is no source store or no set of that
        /// type.
        /// </summary>
        private DeploymentRulesSet GetRuleSetToDisplay()
        {
            DeploymentRulesSet defaultRuleSet = null;

            if (_sourceManager != null && _sourceManager.InfoStore != null)
            {
                InfoStoreType storeType = _sourceManager.InfoStore.InfoStoreType;
                if (storeType == InfoStoreType.SPScript)
                {
                    storeType = InfoStoreType.FileSystem;
                }

                string currentLocation = string.Empty;
                string location;
                // When nothing is selected for the type, currentLocation stays empty, no path can
                // match, and only the first-of-type fallback applies.
                if (_selectedRulesSet != null && _selectedRulesSet.TryGetValue(storeType, out location))
                {
                    currentLocation = location;
                }

                foreach (var ruleSet in _allRulesSets)
                {
                    if (ruleSet.StoreType == storeType)
                    {
                        // Paths under the executable folder are rewritten to the keyword form that
                        // stored selections use. Example: exe folder C:\App and file
                        // C:\App\Rules\a.xml; Substring(len + 1) keeps Rules\a.xml, giving the
                        // keyword, a backslash, then Rules\a.xml.
                        if (_rulesSetsToLocation.TryGetValue(ruleSet, out location) &&
                            location.StartsWith(Talnelio.Common.Utils.GetExeFilePath(), true, System.Globalization.CultureInfo.CurrentCulture))
                        {
                            location = DeploymentRulesSet.DeployerLocationKeyword + "\\" +
                                       location.Substring(Talnelio.Common.Utils.GetExeFilePath().Length + 1);
                        }

                        if (String.Compare(location, currentLocation, true) == 0)
                        {
                            defaultRuleSet = ruleSet;
                            break;
                        }
                        if (defaultRuleSet == null)
                        {
                            defaultRuleSet = ruleSet;
                        }
                    }
                }
            }
            return defaultRuleSet;
        }

        /// <summary>
        /// Clears the lookups and reloads every set from the given folders. Two kinds of set are
        /// reused rather than read again from disk, so their in-memory edits survive: the current
        /// set, and sets created in this session (found by path). When two sets share a path or a
        /// display name, the first one loaded wins.
        /// </summary>
        private void GetRulesSets(IEnumerable<string> folders)
        {
            if (folders == null)
                return;

            string currentRuleSetPath = null;
            // The current set's path is read before the maps are cleared, so the same object can
            // be kept when its file turns up again.
            if (_currentRulesSet != null)
                currentRuleSetPath = _rulesSetsToLocation[_currentRulesSet];

            _allRulesSets.Clear();
            _loadedRulesSetsByName.Clear();
            _loadedRulesSetsByPath.Clear();
            _allRulesSets.Clear();
            _rulesSetsToLocation.Clear();

            string projectFolder;
            // Folder entries are resolved against the project folder, or against the executable
            // folder when no project is open.
            if (_manager.InfoStore.InfoProject == null)
                projectFolder = Talnelio.Common.Utils.GetExeFilePath();
            else
                projectFolder = _manager.InfoStore.InfoProject.ProjectFolder;

            // FindBadPaths maps each rejected folder entry to a reason. Those entries are skipped
            // below and listed in one message afterwards.
            Dictionary<string, string> badPaths = Utils.FindBadPaths(projectFolder, folders);

            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder))
                    continue;
                if (badPaths.ContainsKey(folder))
                    continue;

                var rulesDirInfo = Utils.GetRuleSetDirectory(folder, projectFolder);

                // load all rule sets we can find
                if (rulesDirInfo.Exists)
                {
                    // Only the top level of each folder is searched, and only for files with the
                    // rule set extension.
                    List<FileInfo> rulesFileInfos =
                            rulesDirInfo.EnumerateFiles("*." + DeploymentRulesSet.RulesSetFileExtension,
                                                        SearchOption.TopDirectoryOnly).ToList();

                    // copy the list so we can safely iterate... if there's custom rule set specified outside the default folders, force load it
                    List<FileInfo> rulesFileInfo = new List<FileInfo>();
                    rulesFileInfo.AddRange(rulesFileInfos);
                    bool fileExistInExistingRulesSetList = false;
                    foreach (FileInfo ruleSetFile in rulesFileInfos)
                    {
                        if (Options.LastSelectedRuleSet != null && string.Compare(ruleSetFile.FullName, Options.LastSelectedRuleSet, true) == 0)
                            fileExistInExistingRulesSetList = true;
                    }
                    if (!fileExistInExistingRulesSetList && !string.IsNullOrEmpty(Options.LastSelectedRuleSet))
                    {
                        FileInfo ruleSetFile = new FileInfo(Options.LastSelectedRuleSet);
                        if (ruleSetFile.Exists)
                            rulesFileInfo.Add(ruleSetFile);
                    }

                    foreach (FileInfo ruleSetFile in rulesFileInfo)
                    {
                        // A file that fails to load is skipped silently, so one bad file doesn't
                        // stop the rest from loading.
                        try
                        {
                            DeploymentRulesSet ruleSet;

                            // Order of sources: the current set object, then a set created in this
                            // session at that path; an already loaded path is skipped; otherwise
                            // the file is read. A result that is not a DeploymentRulesSet is
                            // skipped.
                            if (currentRuleSetPath != null && string.Compare(ruleSetFile.FullName, currentRuleSetPath, true) == 0)
                                ruleSet = _currentRulesSet;
                            else if (_newRulesSetsByPath.ContainsKey(ruleSetFile.FullName))
                                ruleSet =  _newRulesSetsByPath[ruleSetFile.FullName];
                            else if (_loadedRulesSetsByPath.ContainsKey(ruleSetFile.FullName))
                                continue;
                            else
                            {
                                ruleSet = RulesSet.LoadFromFile(ruleSetFile.FullName, typeof (DeploymentRulesSet),
                                                                DeploymentRulesSet.DefaultKnownTypes) as
                                          DeploymentRulesSet;
                                if (ruleSet == null)
                                    continue;
                            }

                            // A set whose display name is already taken is dropped. Example: two
                            // folders that each hold a set named "Default" give only the one from
                            // the folder listed first.
                            if (_loadedRulesSetsByName.ContainsKey(ruleSet.DisplayName))
                                continue;

                            _allRulesSets.Add(ruleSet);
                            _rulesSetsToLocation.Add(ruleSet, ruleSetFile.FullName);
                            _loadedRulesSetsByPath.Add(ruleSetFile.FullName, ruleSet);
                            _loadedRulesSetsByName.Add(ruleSet.DisplayName, ruleSet);
                        }
                        catch (Exception)
                        {
                            // the file is probably an invalid RuleSet Xml file.
                        }
                    }
                }
            }

            // Lists at most ten rejected paths. ctr 0 to 9 add one line each, ctr 10 adds "...",
            // and ctr 11 ends the loop.
            if (badPaths.Keys.Count > 0)
            {
                StringBuilder pathsList =
                    new StringBuilder("The following paths were not considered when loading rule sets:\n");
                int ctr = 0;
                foreach (KeyValuePair<string, string> pair in badPaths)
                {
                    if (ctr < 10)
                        pathsList.Append("  '" + pair.Key + "' - " + pair.Value + "\n");
                    else if (ctr == 10)
                        pathsList.Append("...");
                    else
                        break;
                    ctr++;
                }

                // Not shown when MessageBoxManager has a saved No result for this key.
                if (MessageBoxManager.Instance.GetSavedResult("RuleEngine.PathsToRemove") != System.Windows.Forms.DialogResult.No)
                {
                    MessageBoxManager.Instance.Show(this,
                                                    "RuleEngine.PathsToRemove",
                                                    pathsList.ToString(),
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error,
                                                    MessageBoxDefaultButton.Button1);
                }
            }

            // Sets created this session whose files were not found in any scanned folder are still
            // added, unless their path or display name is already taken.
            foreach (KeyValuePair<string, DeploymentRulesSet> pair in _newRulesSetsByPath)
            {
                string path = pair.Key;
                if (_loadedRulesSetsByPath.ContainsKey(path))
                    continue;

                var ruleSet = pair.Value;
                if (ruleSet == null)
                    continue;

                if (_loadedRulesSetsByName.ContainsKey(ruleSet.DisplayName))
                    continue;

                _allRulesSets.Add(ruleSet);
                _rulesSetsToLocation.Add(ruleSet, path);
                _loadedRulesSetsByPath.Add(path, ruleSet);
                _loadedRulesSetsByName.Add(ruleSet.DisplayName, ruleSet);
            }
        }

        /// <summary>
        /// Makes the given set current and fills the details box. Built-in sets get their name,
        /// type, advanced settings and delete controls disabled. Null clears and disables those
        /// controls. Either way the grid is rebound at the end.
        /// </summary>
        private void DisplayRulesSet(DeploymentRulesSet rulesSet)
        {
            _currentRulesSet = rulesSet;
            if (_currentRulesSet != null)
            {
                checkBoxIsSelectedRuleSets.Enabled = true;
                _currentRuleSetDisplayName = rulesSet.DisplayName;
                textBoxRulesSetName.Text = _currentRulesSet.DisplayName;
                _originalRulesSetName = _currentRulesSet.DisplayName;
                // The store type name SPS2013Online appears in the type list as SPOnline;
                // comboBoxRulesSetType_SelectedIndexChanged maps it back the other way.
                comboBoxRulesSetType.Text = _currentRulesSet.StoreType.ToString().Replace("SPS2013Online", "SPOnline");
                textBoxRulesSetName.Enabled = !_currentRulesSet.IsBuiltIn;
                comboBoxRulesSetType.Enabled = !_currentRulesSet.IsBuiltIn;
                buttonAdvancedSettings.Enabled = !_currentRulesSet.IsBuiltIn;
                toolStripButtonDeleteRuleSet.Enabled = !_currentRulesSet.IsBuiltIn;

                // Reread from Options each time, so the checkbox shows the saved selection rather
                // than an older copy.
                _selectedRulesSet = RuleSetConverter.ConvertToInfoStoreDictionary(Options.OptionSelectedRuleSets);

                string otherPath;

                if (_rulesSetsToLocation.TryGetValue(_currentRulesSet, out otherPath))
                {
                    // Same keyword rewrite as in GetRuleSetToDisplay, but here the StartsWith
                    // check is case-sensitive. The box is ticked when this location is selected
                    // for any store type. Changing Checked raises
                    // checkBoxIsSelectedRuleSets_CheckedChanged, which writes the map back to
                    // Options. A set with no known path leaves the checkbox as it was.
                    if (otherPath.StartsWith(Talnelio.Common.Utils.GetExeFilePath()))
                    {
                        otherPath = DeploymentRulesSet.DeployerLocationKeyword + "\\" +
                                    otherPath.Substring(Talnelio.Common.Utils.GetExeFilePath().Length + 1);
                    }
                    if (_selectedRulesSet.ContainsValue(otherPath))
                        checkBoxIsSelectedRuleSets.Checked = true;
                    else
                        checkBoxIsSelectedRuleSets.Checked = false;


                }
            }
            else
            {
                _currentRuleSetDisplayName = null;
                textBoxRulesSetName.Text = string.Empty;
                _originalRulesSetName = string.Empty;
                comboBoxRulesSetType.Text = string.Empty;
                textBoxRulesSetName.Enabled = false;
                comboBoxRulesSetType.Enabled = false;
                checkBoxIsSelectedRuleSets.Enabled = false;
                toolStripButtonDeleteRuleSet.Enabled = false;
                buttonAdvancedSettings.Enabled = false;
            }
            RefreshRulesList();
        }

        /// <summary>
        /// Before switching, the name of the set being left is checked. An invalid name puts the
        /// old selection back; that assignment raises this handler again.
        /// </summary>
        private void toolStripComboBoxRuleSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            RulesSet rulesSet = toolStripComboBoxRuleSet.SelectedItem as RulesSet;
            var deploymentRulesSet = rulesSet as DeploymentRulesSet;
            if (deploymentRulesSet == null)
            {
                deploymentRulesSetBindingSource.DataSource = null;
                return;
            }
            // IsValidRuleSetName also trims the current set's name in place.
            if (!IsValidRuleSetName())
            {
                toolStripComboBoxRuleSet.SelectedItem = _currentRulesSet;
                return;
            }
            // When the set shown before this one still has a blank name, the combo goes back to it
            // and the user is told to name it.
            if (_previousRuleSet != null && _previousRuleSet != toolStripComboBoxRuleSet.SelectedItem &&
                toolStripComboBoxRuleSet.Items.Contains(_previousRuleSet) &&
                string.IsNullOrEmpty(_previousRuleSet.DisplayName.Trim()))
            {
                toolStripComboBoxRuleSet.SelectedItem = _previousRuleSet;
                MessageBoxManager.Instance.Show(this,
                                                "RuleEngine.YouMustEnterANameForTheRulesSet");
                return;
            }
            DisplayRulesSet(deploymentRulesSet);
            // Recorded only after a successful display, so the checks above always refer to the
            // last set actually shown.
            _previousRuleSet = _currentRulesSet;
        }

        private void toolStripButtonNewRulesSet_Click(object sender, EventArgs e)
        {
            // The current set's name must be valid first, because the new set will take its place
            // on screen.
            if (!IsValidRuleSetName())
                return;

            string projectFolder;
            if (_manager.InfoStore.InfoProject != null)
            {
                projectFolder = _manager.InfoStore.InfoProject.ProjectFolder;
            }
            else
            {
                projectFolder = Talnelio.Common.Utils.GetExeFilePath();
            }

            // The dialog is given the loaded names and paths.
            using (NewDeploymentRulesSetForm form = new NewDeploymentRulesSetForm(projectFolder, _loadedRulesSetsByName, _loadedRulesSetsByPath.Keys))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;

                DeploymentRulesSet newRulesSet = new DeploymentRulesSet(form.RulesSetName);
                newRulesSet.StoreType = form.RulesSetType;

                var fileInfo = new FileInfo(form.RulesSetFilename);

                // Adds the new file's folder to RulesSetsLocations unless it equals one of the
                // existing usable folders (ignoring case). If Options can't be written, the folder
                // is not saved but the set is still created.
                if (form.AddLocation)
                {
                    var directoryInfo = fileInfo.Directory;
                    if (directoryInfo != null)
                    {
                        bool alreadyInList = false;

                        Dictionary<string, string> badPaths = Utils.FindBadPaths(projectFolder, RuleEngineOptions.RulesSetsLocations);

                        foreach (string folder in RuleEngineOptions.RulesSetsLocations)
                        {
                            if (string.IsNullOrEmpty(folder))
                                continue;
                            if (badPaths.ContainsKey(folder))
                                continue;
                            var rulesDirInfo = Utils.GetRuleSetDirectory(folder, projectFolder);
                            if (String.Compare(directoryInfo.FullName, rulesDirInfo.FullName, true) == 0)
                            {
                                alreadyInList = true;
                                break;
                            }
                        }

                        if (!alreadyInList)
                        {
                            List<string> folders = new List<string>(RuleEngineOptions.RulesSetsLocations);
                            folders.Add(directoryInfo.FullName);
                            try
                            {
                                RuleEngineOptions.RulesSetsLocations = folders;
                            }
                            catch (UnauthorizedAccessException)
                            {
                            }
                        }
                    }
                }

                // The file is written before the dialog closes, so the set exists on disk even if
                // the editor is later cancelled; Cancel deletes files in _createdRuleSetFiles.
                newRulesSet.SaveToFile(fileInfo.FullName);
                DeploymentRulesSet ruleSet;
                // A loaded set with the same path or the same display name is replaced: its file
                // is deleted and it is removed from every lookup. Example: a new set "Docs" at
                // path A while a loaded "Docs" lives at path B deletes B.
                if (_loadedRulesSetsByPath.TryGetValue(fileInfo.FullName, out ruleSet) ||
                    _loadedRulesSetsByName.TryGetValue(newRulesSet.DisplayName, out ruleSet))
                {
                    string path = _rulesSetsToLocation[ruleSet];
                    //delete old one; we are replacing it, knowing its file was either deleted already, or it will be overridden
                    if (!string.IsNullOrEmpty(path))
                        File.Delete(path);
                    _allRulesSets.Remove(ruleSet);
                    _rulesSetsToLocation.Remove(ruleSet);
                    _loadedRulesSetsByPath.Remove(path);
                    _loadedRulesSetsByName.Remove(ruleSet.DisplayName);
                    _modifiedRulesSets.Remove(ruleSet);
                }
                _allRulesSets.Add(newRulesSet);
                _rulesSetsToLocation.Add(newRulesSet, fileInfo.FullName);
                _loadedRulesSetsByPath.Add(fileInfo.FullName, newRulesSet);
                _loadedRulesSetsByName.Add(newRulesSet.DisplayName, newRulesSet);
                _modifiedRulesSets.Add(newRulesSet);
                // Recording the path here lets Cancel delete the file, and _newRulesSetsByPath
                // lets GetRulesSets reuse this object instead of reading the file back.
                if (!_createdRuleSetFiles.Contains(fileInfo.FullName))
                {
                    _createdRuleSetFiles.Add(fileInfo.FullName);
                    _newRulesSetsByPath[fileInfo.FullName] = newRulesSet;
                }

                RefreshRulesSets();
                if (toolStripComboBoxRuleSet.Items.Count > 0)
                {
                    // Selecting the item raises the combo handler, which displays the new set.
                    toolStripComboBoxRuleSet.SelectedItem = newRulesSet;
                }
                RulesSetModified(newRulesSet);
            }
        }

        /// <summary>
        /// Writes every keystroke straight into the set's DisplayName and marks it modified. Text
        /// equal to the name returns early; this is the case when DisplayRulesSet fills the box, so
        /// displaying a set doesn't mark it changed. OK is disabled while the text is blank after
        /// trimming.
        /// </summary>
        private void textBoxRulesSetName_TextChanged(object sender, EventArgs e)
        {
            if (_currentRulesSet == null || _currentRulesSet.DisplayName == textBoxRulesSetName.Text)
                return;
            if (textBoxRulesSetName.Text.Trim().Equals(""))
                buttonOK.Enabled = false;
            else
                buttonOK.Enabled = true;
            _currentRulesSet.DisplayName = textBoxRulesSetName.Text;
            RulesSetModified(_currentRulesSet);
        }

        private void comboBoxRulesSetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_currentRulesSet == null)
                return;

            // Reverses the SPOnline display name to SPS2013Online before parsing the enum,
            // ignoring case.
            InfoStoreType selectedStoreType =
                (InfoStoreType)Enum.Parse(typeof(InfoStoreType), comboBoxRulesSetType.Text.Replace("SPOnline", "SPS2013Online"), true);

            // Returns when the type is unchanged, which covers DisplayRulesSet filling the box and
            // the revert below.
            if (_currentRulesSet.StoreType == selectedStoreType)
                return;

            // A type change needs confirmation. On refusal the old type's name is put back into
            // the box.
            if (MessageBoxManager.Instance.Show(this,
                "RuleEngine.ChangeRulesSetType") != DialogResult.Yes)
            {
                comboBoxRulesSetType.Text = _currentRulesSet.StoreType.ToString();
                return;
            }

            _currentRulesSet.StoreType = selectedStoreType;
            RulesSetModified(_currentRulesSet);
        }

        /// <summary>
        /// Writes every queued set to its file, then empties the queue and the session-created
        /// list, so a later Cancel no longer deletes those files. An invalid current name returns
        /// before anything is written. Sets with no known path are not written but still leave the
        /// queue.
        /// </summary>
        private void SaveModifications()
        {
            if (_currentRulesSet != null)
            {
                if (!IsValidRuleSetName())
                    return;

                string path;

                if (_rulesSetsToLocation.TryGetValue(_currentRulesSet, out path))
                {
                    try
                    {
                        // Remembers the current set's path for the next time the editor opens. If
                        // that value can't be written, a message appears only when the tracker
                        // sees unsaved control changes. If the tracker is still null, the method
                        // returns and writes no set.
                        Options.LastSelectedRuleSet = path;
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        if (_dirtyTracker == null)
                            return;

                        if (_dirtyTracker.IsDirty)
                        {
                            MessageBoxManager.Instance.Show(this,
                                                            "RuleEngine.NoWritePermissions",
                                                            uae.Message + "\nContact your system administrator to obtain required permission.");
                        }
                    }
                }
            }
            foreach (DeploymentRulesSet ruleSet in _modifiedRulesSets)
            {
                string path;
                if (_rulesSetsToLocation.TryGetValue(ruleSet, out path))
                    ruleSet.SaveToFile(path);
            }

            _modifiedRulesSets.Clear();
            _createdRuleSetFiles.Clear();
        }

        //Apply the modifications
        private void buttonApply_Click(object sender, EventArgs e)
        {
            // After saving, the combo is rebuilt and Apply is disabled until RulesSetModified
            // enables it again.
            if (!IsValidRuleSetName())
                return;

            SaveModifications();
            RefreshRulesSets();
            buttonApply.Enabled = false;
        }

        /// <summary>
        /// Trims the current set's name in place. It returns false for a blank name or for a name
        /// shared with another set. The count includes the current set, so a result above one means
        /// a clash. Example: current "Docs " and another "docs" give "Docs" with count 2, and the
        /// box goes back to the old name, which TextChanged then writes back into the set.
        /// </summary>
        public bool IsValidRuleSetName()
        {
            // With no current set there is nothing to check.
            if (_currentRulesSet == null)
                return true;

            string trimmedName = _currentRulesSet.DisplayName.Trim();
            _currentRulesSet.DisplayName = trimmedName;

            if (string.IsNullOrEmpty(_currentRulesSet.DisplayName))
            {
                MessageBoxManager.Instance.Show(this,
                                "RuleEngine.YouMustEnterANameForTheRulesSet");
                return false;
            }

            if (_allRulesSets.Count(drs => String.Compare(trimmedName, drs.DisplayName, true) == 0) > 1)
            {
                textBoxRulesSetName.Text = _currentRuleSetDisplayName;
                MessageBoxManager.Instance.Show(this,
                                "RuleEngine.ARulesSetWithThatNameAlreadyExist");

                return false;
            }
            return true;
        }

        private void RulesSelector_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The window position is saved however the form closes. Sets are saved only for an OK
            // result with a valid name; an invalid name doesn't stop the close, and in that case
            // nothing is saved.
            Options.OptionRuleSetEditorLocation = new WindowLocation(WindowState, Bounds);
            if (DialogResult == DialogResult.OK && IsValidRuleSetName())
                SaveModifications();
        }

        private void deploymentRulesSetDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //For enable/disable and any other thing we need to mark the rules-set as changed, regardless existence of the current rule
            if (_currentRulesSet == null)
                return;
            RulesSetModified(_currentRulesSet);
        }

        /// <summary>
        /// Removes the current set from every lookup and deletes its file. The name key is
        /// _originalRulesSetName because DisplayName may have been edited since the set was shown.
        /// </summary>
        private void toolStripButtonDeleteRuleSet_Click(object sender, EventArgs e)
        {
            if (_currentRulesSet == null)
                return;

            if (MessageBoxManager.Instance.Show(this,
                                                "RuleEngine.AreYouSureYouWantToDelete",
                                                _currentRulesSet.DisplayName) != DialogResult.Yes)
            {
                return;
            }

            string path = _rulesSetsToLocation[_currentRulesSet];
            _allRulesSets.Remove(_currentRulesSet);
            _loadedRulesSetsByName.Remove(_originalRulesSetName);
            _loadedRulesSetsByPath.Remove(path);
            _rulesSetsToLocation.Remove(_currentRulesSet);
            _modifiedRulesSets.Remove(_currentRulesSet);
            // A set created this session is also removed from the session lists, so Cancel won't
            // try to delete its file again.
            if (_createdRuleSetFiles.Contains(path))
            {
                _newRulesSetsByPath.Remove(path);
                _createdRuleSetFiles.Remove(path);
            }
            // A failed delete only shows a message; the set has already left every lookup in
            // memory.
            try
            {
                if (!string.IsNullOrEmpty(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                MessageBoxManager.Instance.Show(this,
                                                "RuleEngine.FailedDeletingFile",
                                                path, ex.Message);
            }
            // Clears the details first; RefreshRulesSets then selects another set if any are left.
            DisplayRulesSet(null);
            RefreshRulesSets();
        }

        //Control Show/Hide buttons and enable/disable them
        private void RefreshRulesButtons()
        {
            // Read-only sets (none shown, built-in, or no write access) get every rule button
            // disabled and their grid checkbox columns made read-only.
            if (RuleSetIsReadOnly())
            {
                toolStripButtonDeleteRuleSet.Enabled = false;
                toolStripButtonNewRule.Enabled = false;
                toolStripButtonEditRule.Enabled = false;
                toolStripButtonDeleteRule.Enabled = false;
                toolStripButtonUp.Enabled = false;
                toolStripButtonDown.Enabled = false;
                toolStripButtonCopyRule.Enabled = false;
                if (_currentRulesSet != null)
                {
                    deploymentRulesSetDataGridView.Columns["dataGridViewColumnEnabled"].ReadOnly = true;
                    deploymentRulesSetDataGridView.Columns["dataGridViewColumnValid"].ReadOnly = true;
                    deploymentRulesSetDataGridView.Columns["dataGridViewColumnComplete"].ReadOnly = true;
                }
                comboBoxRulesSetType.Enabled = false;
                if (_currentRulesSet == null)
                    comboBoxRulesSetType.SelectedItem = null;
                textBoxRulesSetName.Enabled = false;
                // Set here, and cleared only below once a row is selected, so with no selected row
                // it keeps its previous value.
                _ruleSetIsDisabled = true;
                if (_currentRulesSet == null)
                    rulePanel1.DisplayRule(null);
                return;
            }

            toolStripButtonCopyRule.Enabled = true;
            toolStripButtonNewRule.Enabled = true;
            toolStripButtonDeleteRuleSet.Enabled = !_currentRulesSet.IsBuiltIn;
            // With no row selected, only New and Copy stay enabled and the rule panel is cleared.
            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
            {
                toolStripButtonEditRule.Enabled = false;
                toolStripButtonDeleteRule.Enabled = false;
                toolStripButtonUp.Enabled = false;
                toolStripButtonDown.Enabled = false;
                rulePanel1.DisplayRule(null);
                return;
            }
            _ruleSetIsDisabled = false;
            toolStripButtonDeleteRule.Enabled = true;
            toolStripButtonEditRule.Enabled = true;
            deploymentRulesSetDataGridView.Columns["dataGridViewColumnEnabled"].ReadOnly = false;
            // Up and Down follow the selected row's position. Example with five rows: row 0
            // enables only Down, row 4 enables only Up, and rows 1 to 3 enable both. A single row
            // enables neither.
            if (deploymentRulesSetDataGridView.Rows.Count == 1)
            {
                toolStripButtonUp.Enabled = false;
                toolStripButtonDown.Enabled = false;
                return;
            }
            //Disable Up/Down buttons
            DataGridViewRow selectedRow = deploymentRulesSetDataGridView.SelectedRows[0];
            if (selectedRow.Index == 0)
            {
                toolStripButtonUp.Enabled = false;
                toolStripButtonDown.Enabled = true;
            }
            else if (selectedRow.Index == deploymentRulesSetDataGridView.Rows.Count - 1)
            {
                toolStripButtonUp.Enabled = true;
                toolStripButtonDown.Enabled = false;
            }
            else
            {
                toolStripButtonUp.Enabled = true;
                toolStripButtonDown.Enabled = true;
            }
        }

        /// <summary>
        /// Built-in or missing sets count as read-only. For the rest, opening the file for writing
        /// tests for permission: File.OpenWrite opens or creates the file without truncating it.
        /// Only UnauthorizedAccessException counts as read-only; any other exception reaches the
        /// caller.
        /// </summary>
        private bool RuleSetIsReadOnly()
        {
            if (_currentRulesSet == null)
                return true;
            if (_currentRulesSet.IsBuiltIn)
                return true;

            string path;
            _rulesSetsToLocation.TryGetValue(_currentRulesSet, out path);
            if (path != string.Empty)
            {
                try
                {
                    using (File.OpenWrite(path))
                    {
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return true;
                }
                return false;
            }
            // Reached only when the stored path equals string.Empty.
            return true;
        }

        /// <summary>
        /// Updates the buttons, then moves the rule subscriptions to the newly selected row's rule
        /// and shows it in the panel with the current read-only flag. When no row is selected, the
        /// previous rule keeps its subscriptions.
        /// </summary>
        private void deploymentRulesSetDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (_currentRulesSet == null)
                return;

            RefreshRulesButtons();
            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;

            DataGridViewRow selectedRow = deploymentRulesSetDataGridView.SelectedRows[0];
            if (_currentRule != null)
            {
                _currentRule.RuleModified -= _currentRule_RuleModified;
                _currentRule.RuleModificationAccepted -= _currentRule_RuleModificationAccepted;
            }
            _currentRule = selectedRow.DataBoundItem as DeploymentRule;
            if (_currentRule != null)
            {
                rulePanel1.DisplayRule(_currentRule, _ruleSetIsDisabled);
                _currentRule.RuleModified += _currentRule_RuleModified;
                _currentRule.RuleModificationAccepted += _currentRule_RuleModificationAccepted;
            }
        }

        /// <summary>
        /// A click on the checkbox column flips the value by hand. It then reselects the clicked
        /// row and restores the scroll position from _ruleIndex. The value change raises
        /// CellValueChanged, which marks the set modified.
        /// </summary>
        private void deploymentRulesSetDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            //Check or Uncheck rule
            if (!_ruleSetIsDisabled && e.ColumnIndex == 0 && e.RowIndex > -1)
            {
                int storedIndex = _ruleIndex;
                deploymentRulesSetDataGridView.SelectedCells[0].Value = !(Boolean)deploymentRulesSetDataGridView.SelectedCells[0].Value;
                deploymentRulesSetDataGridView.Rows[e.RowIndex].Selected = true;
                deploymentRulesSetDataGridView.FirstDisplayedScrollingRowIndex = storedIndex;
            }
        }

        private void deploymentRulesSetDataGridView_Scroll(object sender, ScrollEventArgs e)
        {
            // Keeps the newest scroll value for the checkbox toggle.
            _ruleIndex = e.NewValue;
        }

        #region Modification tracking

        /// <summary>
        /// Both rule events mark the set modified and rebind the grid, so the grid shows the rule's
        /// changed values.
        /// </summary>
        private void _currentRule_RuleModificationAccepted(object sender, EventArgs e)
        {
            RulesSetModified(_currentRulesSet);
            RefreshRulesList();
        }

        private void _currentRule_RuleModified(object sender, EventArgs e)
        {
            RefreshRulesList();
            RulesSetModified(_currentRulesSet);
        }
        #endregion

        //Move rule up
        private void toolStripButtonUp_Click(object sender, EventArgs e)
        {
            // Depends on Up being disabled for the first row; the rule at oldIdx moves to oldIdx -
            // 1. Example: a rule at 3 goes to 2, and row 2 is then selected and scrolled into
            // view. The grid rows follow AllRules order because RefreshRulesList binds a copy of
            // that list.
            if (_currentRulesSet == null)
                return;

            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;
            DeploymentRule rule = deploymentRulesSetDataGridView.SelectedRows[0].DataBoundItem as DeploymentRule;
            int oldIdx = _currentRulesSet.AllRules.IndexOf(rule);
            _currentRulesSet.MoveRule(rule, oldIdx, oldIdx - 1);
            RefreshRulesList();
            RulesSetModified(_currentRulesSet);
            deploymentRulesSetDataGridView.ClearSelection();
            deploymentRulesSetDataGridView.Rows[oldIdx - 1].Selected = true;
            deploymentRulesSetDataGridView.FirstDisplayedScrollingRowIndex = oldIdx - 1;
        }
        //Move rule down

        private void toolStripButtonDown_Click(object sender, EventArgs e)
        {
            // Mirror of Up; the rule at oldIdx moves to oldIdx + 1. Depends on Down being disabled
            // for the last row.
            if (_currentRulesSet == null)
                return;

            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;

            DeploymentRule rule = deploymentRulesSetDataGridView.SelectedRows[0].DataBoundItem as DeploymentRule;
            int oldIdx = _currentRulesSet.AllRules.IndexOf(rule);
            _currentRulesSet.MoveRule(rule, oldIdx, oldIdx + 1);
            RefreshRulesList();
            RulesSetModified(_currentRulesSet);
            deploymentRulesSetDataGridView.ClearSelection();
            deploymentRulesSetDataGridView.Rows[oldIdx + 1].Selected = true;
            deploymentRulesSetDataGridView.FirstDisplayedScrollingRowIndex = oldIdx + 1;
        }

        //Delete rule
        private void toolStripButtonDeleteRule_Click(object sender, EventArgs e)
        {
            // Shares DeleteRule with the Delete key handler in the grid.
            DeleteRule();
        }

        //Edit rule if edit button clicked
        private void toolStripButtonEditRule_Click(object sender, EventArgs e)
        {
            // During the modal edit, the rule panel's listeners and this form's RuleModified
            // handler are detached, so changes made in the editor don't refresh the grid one by
            // one. A confirmed edit then refreshes once and marks the set once.
            // RuleModificationAccepted stays attached the whole time.
            if (_currentRulesSet == null)
                return;

            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;
            using (RuleEditor form = new RuleEditor(deploymentRulesSetDataGridView.SelectedRows[0].DataBoundItem as DeploymentRule))
            {
                rulePanel1.StopListeningToRuleEvents();
                _currentRule.RuleModified -= _currentRule_RuleModified;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    deploymentRulesSetDataGridView.Refresh();
                    RefreshRulesList();
                    RulesSetModified(_currentRulesSet);
                }
                rulePanel1.StartListeningToRuleEvents();
                _currentRule.RuleModified += _currentRule_RuleModified;
            }
        }

        //Remember that there is unsaved modifications
        private void RulesSetModified(DeploymentRulesSet rulesSet)
        {
            //buttons control
            if (!_modifiedRulesSets.Contains(rulesSet))
                _modifiedRulesSets.Add(rulesSet);
            // Adding to the HashSet is harmless when the set is already queued, and the Apply
            // check only avoids setting a property that is already true.
            if (!buttonApply.Enabled)
                buttonApply.Enabled = true;
        }

        private void toolStripButtonNewRule_Click(object sender, EventArgs e)
        {
            // The new rule is added inside BeginEdit; EndEdit runs when the editor is confirmed
            // and CancelEdit otherwise. The set is marked modified whichever button closed the
            // editor.
            if (_currentRulesSet == null)
                return;

            _currentRulesSet.BeginEdit();

            DeploymentRule rule = new DeploymentRule(Messages.NewRule, Messages.NewRuleDescription, true);
            _currentRulesSet.AddRule(rule);

            using (RuleEditor form = new RuleEditor(rule))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    _currentRulesSet.EndEdit();
                }
                else
                {
                    _currentRulesSet.CancelEdit();
                }

                RefreshRulesList();
                RulesSetModified(_currentRulesSet);
            }
        }

        //Exit without saving? delete all new rule set files which were created in this session
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Runs before the form closes with a Cancel result, including through Escape, because
            // the button is the form's CancelButton. Files already written by Apply were removed
            // from this list by SaveModifications and are kept.
            if (_createdRuleSetFiles.Count > 0)
            {
                foreach (var ruleSetFile in _createdRuleSetFiles)
                {
                    File.Delete(ruleSetFile);
                }
            }
            _createdRuleSetFiles.Clear();
        }

        //Current rules list
        private void RefreshRulesList()
        {
            // Binds the grid to a new BindingList over a copy of AllRules. Edits to rule objects
            // reach the set, but the set's order and membership change only through its own
            // methods. The selected row index is kept across the rebind: it is restored if still
            // in range, or moved to the last row when there are fewer rows than that index.
            // Example: index 4 with two rows left selects row 1.
            if (_currentRulesSet == null)
            {
                deploymentRulesSetBindingSource.DataSource = null;
                return;
            }

            int currentIdx = -1;

            if (deploymentRulesSetDataGridView.SelectedRows.Count > 0)
                currentIdx = deploymentRulesSetDataGridView.SelectedRows[0].Index;
            for (int i = 0; i < deploymentRulesSetDataGridView.Rows.Count; i++)
            {
                deploymentRulesSetDataGridView.Rows[i].Selected = false;
            }
            List<DeploymentRule> rules = _currentRulesSet.AllRules.Cast<DeploymentRule>().ToList();
            deploymentRulesSetBindingSource.DataSource = new BindingList<DeploymentRule>(rules);
            if (currentIdx > -1 && deploymentRulesSetDataGridView.Rows.Count > currentIdx)
                //if there are less number of rule rows than what is selected, select the last row).
                deploymentRulesSetDataGridView.Rows[currentIdx].Selected = true;
            else if (currentIdx > -1 && deploymentRulesSetDataGridView.Rows.Count < currentIdx &&
                     deploymentRulesSetDataGridView.Rows.Count > 0)
            {
                deploymentRulesSetDataGridView.Rows[deploymentRulesSetDataGridView.Rows.Count - 1].Selected = true;
            }
            // Called again after selection is restored, because the selection events during
            // rebinding ran before it was set.
            RefreshRulesButtons();
        }

        //Edit rule if cell double-clicked
        private void deploymentRulesSetDataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (_currentRulesSet == null)
                return;

            if (_ruleSetIsDisabled)
                return;
            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;
            if (e.RowIndex < 0)
                return;

            using (RuleEditor form = new RuleEditor(deploymentRulesSetDataGridView.Rows[e.RowIndex].DataBoundItem as DeploymentRule))
            {
                rulePanel1.StopListeningToRuleEvents();
                _currentRule.RuleModified -= _currentRule_RuleModified;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    deploymentRulesSetDataGridView.Refresh();
                    RefreshRulesList();
                    RulesSetModified(_currentRulesSet);
                }
                rulePanel1.StartListeningToRuleEvents();
                _currentRule.RuleModified += _currentRule_RuleModified;
            }
        }

        //Copy selected rule
        private void toolStripButtonCopy_Click(object sender, EventArgs e)
        {
            // Clones the selected rule and adds " - Copy" to its title; "Archive" becomes "Archive
            // - Copy". The clone becomes the current rule and gets the handlers. It is added
            // inside BeginEdit at the end of the list, so the last row is selected. Confirming the
            // editor ends the edit and marks the set; otherwise CancelEdit runs and the grid is
            // rebound.
            if (_currentRulesSet == null)
                return;

            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;

            DeploymentRule correctSelectedRule = deploymentRulesSetDataGridView.SelectedRows[0].DataBoundItem as DeploymentRule;
            if (_currentRule != null)
            {
                _currentRule.RuleModified -= _currentRule_RuleModified;
                _currentRule.RuleModificationAccepted -= _currentRule_RuleModificationAccepted;
            }
            DeploymentRule ruleToCopy = (DeploymentRule)correctSelectedRule.Clone();
            ruleToCopy.Title = ruleToCopy.Title + " - Copy";
            _currentRule = ruleToCopy;
            rulePanel1.DisplayRule(_currentRule, _ruleSetIsDisabled);
            _currentRule.RuleModified += _currentRule_RuleModified;
            _currentRule.RuleModificationAccepted += _currentRule_RuleModificationAccepted;

            _currentRulesSet.BeginEdit();
            _currentRulesSet.AddRule(ruleToCopy);
            RefreshRulesList();
            deploymentRulesSetDataGridView.ClearSelection();
            deploymentRulesSetDataGridView.Rows[deploymentRulesSetDataGridView.Rows.Count - 1].Selected = true;
            using (RuleEditor form = new RuleEditor(ruleToCopy))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    _currentRulesSet.EndEdit();
                    RefreshRulesList();
                    RulesSetModified(_currentRulesSet);

                }
                else
                {
                    _currentRulesSet.CancelEdit();
                    RefreshRulesList();
                }
            }
        }

        //Copy Rules Set
        private void toolStripButtonCopyRuleSet_Click(object sender, EventArgs e)
        {
            // Clones the current set as a non-built-in set. The user picks a folder and file name
            // under the executable's Rules folder; the file name without its extension becomes the
            // display name. The copy is saved at once and tracked as created this session.
            if (_currentRulesSet == null)
                return;

            if (!IsValidRuleSetName())
                return;

            DeploymentRulesSet ruleSetToCopy = (DeploymentRulesSet)_currentRulesSet.Clone();

            var initialDisplayName = _currentRulesSet.DisplayName + " - Copy";

            // Builds an unused seed name for the dialog. Example: when "Docs - Copy" exists it
            // tries "Docs - Copy 2", then "Docs - Copy 3". The clone still carries the original
            // name here.
            var counter = 2;
            while (_loadedRulesSetsByName.ContainsKey(initialDisplayName) )
            {
                initialDisplayName = ruleSetToCopy.DisplayName + " - Copy " + counter++;
            }

            ruleSetToCopy.DisplayName = initialDisplayName;
            ruleSetToCopy.IsBuiltIn = false;

            DirectoryInfo rulesSetLocationRoot = new DirectoryInfo(Talnelio.Common.Utils.GetExeFilePath() + "\\" + "Rules");

            string enteredLocation;
            string fileInfo;

            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.OverwritePrompt = false;
                saveFileDialog.FileName = initialDisplayName;
                saveFileDialog.InitialDirectory = rulesSetLocationRoot.FullName;
                saveFileDialog.Filter = "RuleSet Xml Files (*.xml)| *.xml;";

                var dialogButton = saveFileDialog.ShowDialog(this);

                if (dialogButton == DialogResult.Cancel)
                {
                    return;
                }

                // The dialog's path is split at the last backslash into folder and file name. Then
                // text from the last dot on is dropped for the display name, so C:\X\My Set.xml
                // gives "My Set".
                enteredLocation = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf('\\'));
                fileInfo = saveFileDialog.FileName.Substring(enteredLocation.Length + 1);
            }
            ruleSetToCopy.DisplayName = fileInfo.Remove(fileInfo.LastIndexOf('.'));

            // A name clash (trimmed, ignoring case) with a built-in set stops the copy. With any
            // other set, the user must confirm; that set is then removed from every lookup and its
            // file deleted. A lookup miss on the exact name stops the copy.
            foreach (var key in _loadedRulesSetsByName.Keys)
            {
                

                if (String.Compare(key.Trim(), ruleSetToCopy.DisplayName.Trim(), true) == 0)
                {
                    if (_loadedRulesSetsByName[key].IsBuiltIn)
                    {
                        MessageBoxManager.Instance.Show(this,
                            "Failed creating the copy of RuleSet." + Environment.NewLine +
                            "Please provide the Ruleset name different than default RuleSet name.", 
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        return;
                    }

                    if (MessageBoxManager.Instance.Show(this,
                               "RuleEngine.ARulesSetWithThatNameAlreadyExist") != DialogResult.Yes)
                    {
                        return;
                    }

                    DeploymentRulesSet ruleSet;

                    if (_loadedRulesSetsByName.TryGetValue(ruleSetToCopy.DisplayName, out ruleSet))
                    {

                        string path = _rulesSetsToLocation[ruleSet];
                        _allRulesSets.Remove(ruleSet);
                        _loadedRulesSetsByName.Remove(ruleSet.DisplayName);
                        _loadedRulesSetsByPath.Remove(path);
                        _rulesSetsToLocation.Remove(ruleSet);
                        _modifiedRulesSets.Remove(ruleSet);
                        if (_createdRuleSetFiles.Contains(path))
                        {
                            _newRulesSetsByPath.Remove(path);
                            _createdRuleSetFiles.Remove(path);
                        }
                        try
                        {
                            if (!string.IsNullOrEmpty(path))
                                File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            MessageBoxManager.Instance.Show(this,
                                                            "RuleEngine.FailedDeletingFile",
                                                            path, ex.Message);
                        }
                    }
                    else
                    {
                        return;
                    }

                    // Needed because the matching entry was just removed from
                    // _loadedRulesSetsByName, and moving on through its Keys in the foreach would
                    // throw.
                    break;
                }
                
            }


            // The saved path is built from the display name in the chosen folder, not taken from
            // the dialog: FileUtil turns the name into a valid file name, and GetUnusedFileName
            // gets the plain name and a numbered pattern.
            string safeFileName = FileUtil.GetValidFileSystemName(ruleSetToCopy.DisplayName);
            string fileName = FileUtil.GetUnusedFileName(enteredLocation, safeFileName + "." + DeploymentRulesSet.RulesSetFileExtension,
                                                         safeFileName + " {0}." + DeploymentRulesSet.RulesSetFileExtension);
            string pathToCopy = System.IO.Path.Combine(enteredLocation, fileName);
            ruleSetToCopy.SaveToFile(pathToCopy);

            _allRulesSets.Add(ruleSetToCopy);
            _rulesSetsToLocation.Add(ruleSetToCopy, pathToCopy);
            _loadedRulesSetsByPath.Add(pathToCopy, ruleSetToCopy);
            _loadedRulesSetsByName.Add(ruleSetToCopy.DisplayName, ruleSetToCopy);
            _modifiedRulesSets.Add(ruleSetToCopy);
            // Recorded like a new set, so Cancel deletes the file and GetRulesSets reuses this
            // object.
            _createdRuleSetFiles.Add(pathToCopy);
            _newRulesSetsByPath[pathToCopy] = ruleSetToCopy;

            RefreshRulesSets();
            if (toolStripComboBoxRuleSet.Items.Count > 0)
            {
                toolStripComboBoxRuleSet.SelectedItem = ruleSetToCopy;
            }
            RulesSetModified(ruleSetToCopy);
        }

        //Delete selected rule
        private void DeleteRule()
        {
            // After removing the rule, the same index is selected, which is now the next rule. If
            // that index is past the end, the last row is selected; if the list is empty, the
            // selection is cleared. Example: deleting row 4 of 5 leaves 4 rows and selects row 3.
            if (_currentRulesSet == null)
                return;

            if (deploymentRulesSetDataGridView.SelectedRows.Count == 0)
                return;

            DeploymentRule rule = deploymentRulesSetDataGridView.SelectedRows[0].DataBoundItem as DeploymentRule;
            int currentIdx = _currentRulesSet.AllRules.IndexOf(rule);

            if (MessageBoxManager.Instance.Show(this,
                                "RuleEngine.AreYouSureYouWantToDelete", rule.Title) != DialogResult.Yes)
                return;

            if (rule != null)
                _currentRulesSet.RemoveRule(rule);

            RefreshRulesList();
            if (currentIdx < deploymentRulesSetDataGridView.Rows.Count)
                deploymentRulesSetDataGridView.Rows[currentIdx].Selected = true;
            else if (deploymentRulesSetDataGridView.Rows.Count > 0)
                deploymentRulesSetDataGridView.Rows[deploymentRulesSetDataGridView.Rows.Count - 1].Selected = true;
            else
                deploymentRulesSetDataGridView.ClearSelection();

            RulesSetModified(_currentRulesSet);
        }

        // Apply or Clear selected rule set
        private void checkBoxIsSelectedRuleSets_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilds the map from Options, then writes it back. Ticking stores this set's full
            // path for its store type, replacing any other set chosen for that type. Unticking
            // removes the entry only when the stored location resolves to this set's path, so
            // another set's selection is left alone. Without write access to Options, the change
            // is not saved.
            if (_currentRulesSet == null)
                return;
            _selectedRulesSet = RuleSetConverter.ConvertToInfoStoreDictionary(Options.OptionSelectedRuleSets);
            var location = string.Empty;
            _rulesSetsToLocation.TryGetValue(_currentRulesSet, out location);
            if (checkBoxIsSelectedRuleSets.Checked)
            {
                _selectedRulesSet[_currentRulesSet.StoreType] = location;
            }
            else
            {
                string existingLocation;
                _selectedRulesSet.TryGetValue(_currentRulesSet.StoreType, out existingLocation);
                if (!string.IsNullOrEmpty(existingLocation))
                {
                    existingLocation = DeploymentRulesSet.ResolvePath(existingLocation);
                }

                if (!string.IsNullOrEmpty(existingLocation))
                {
                    if (existingLocation.CompareTo(DeploymentRulesSet.ResolvePath(location)) == 0)
                    {
                        _selectedRulesSet.Remove(_currentRulesSet.StoreType);
                    }
                }
            }
            try
            {
                Options.OptionSelectedRuleSets = RuleSetConverter.ConvertToStringDictionary(_selectedRulesSet);
            }
            catch (UnauthorizedAccessException)
            {

            }
        }

        //Handle delete click on the rule set rules list
        private void deploymentRulesSetDataGridView_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the built-in flag is checked here; the write-access test in RuleSetIsReadOnly
            // is not applied to the Delete key.
            if ((_currentRulesSet != null) && !_currentRulesSet.IsBuiltIn)
            {
                if (e.KeyData == Keys.Delete)
                {
                    DeleteRule();
                }
            }
        }

        /// <summary>
        /// A change in row count can change which of Up and Down apply, so button states are
        /// recomputed.
        /// </summary>
        private void deploymentRulesSetDataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            RefreshRulesButtons();
        }

        private void deploymentRulesSetDataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            RefreshRulesButtons();
        }

        /// <summary>
        /// Render the advanced settings dialog for the current rule set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAdvancedSettings_Click(object sender, EventArgs e)
        {
            // Only reachable with a set shown, because DisplayRulesSet disables the button when
            // none is current and for built-in sets. A confirmed dialog copies its five values
            // into the set and queues it for saving.
            using (var advancedSettings = new RuleSetAdvancedSettings(_currentRulesSet))
            {
                if (advancedSettings.ShowDialog(this) == DialogResult.OK)
                {
                    _currentRulesSet.DeployVersions = advancedSettings.DeployVersions;
                    _currentRulesSet.ExistingItemsHandling = advancedSettings.ExistingItemsHandling;
                    _currentRulesSet.EntitiesMappingXml = advancedSettings.EntitiesMappingXml;
                    _currentRulesSet.GroupsMappingXml = advancedSettings.GroupsMappingXml;
                    _currentRulesSet.RolesMappingXml = advancedSettings.RolesMappingXml;
                    RulesSetModified(_currentRulesSet);
                }
            }
        }
    }
}
