/*
 * Runs a batch rename dialog over the documents and folders below a root item, with find and
 * replace terms taken from the text boxes, from a mapping file, or from both. The List Items
 * button walks the tree on the UI thread to collect matches. A background worker then turns each
 * match into a grid row that holds its proposed new name and a problem flag. Other workers either
 * re-derive names or run a rename command over the checked rows, with progress shown in the shared
 * bar. The rows live in one binding list, and the grid is bound to a filtered copy of it. After a
 * rename or truncation finishes, the form closes through FormClosing, which uses the messageKey
 * field to pick the prompt it shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;
using System.Linq;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.SPS2003
{
    public partial class FindReplaceForm : Form
    {
        delegate void SelectProblematicItemsOnlyDelegate();
        /// <summary>
        /// Holds every row found by the last search, hidden ones included; the grid never binds to
        /// this list directly, only to a copy of its visible rows.
        /// </summary>
        private readonly BindingList<FindReplaceDataItem> _bindingList = new BindingList<FindReplaceDataItem>();
        private readonly InfoItem _rootItem;
        /// <summary>
        /// Items collected by FindItems; it stays null until the first search.
        /// </summary>
        private HashSet<InfoItem> _items;
        /// <summary>
        /// Maps each item to the name the rename command should give it; its count is also the
        /// denominator for rename progress.
        /// </summary>
        private readonly Dictionary<InfoItem, string> _infoItemsToNameCheckedItems = new Dictionary<InfoItem, string>();
        private readonly OneToListMap<string, string> _newNameToItems = new OneToListMap<string, string>();
        /// <summary>
        /// Counts ItemRenamed events during a rename or truncation run, to compute the progress
        /// percentage.
        /// </summary>
        private int _itemRenamedCounter;
        private readonly SPS2003InfoStore _infoStore;
        private SPS2003InfoStoreVisualManager _manager;
        /// <summary>
        /// Non-null only while a rename or truncation worker is executing, which is how the Cancel
        /// button and FormClosing tell "stop" apart from "exit".
        /// </summary>
        private RenameSPS2003ItemsCommand _renameItemsCmd;
        /// <summary>
        /// Set by the Cancel button once the user confirms, so FormClosing lets the close go ahead
        /// without asking again.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Set when the user declines the Cancel prompt; FormClosing then cancels the close that
        /// the button's DialogResult triggers, and clears the flag.
        /// </summary>
        private bool _cancelClicked;
        /// <summary>
        /// Prompt key for the next FormClosing; an empty value makes FormClosing choose between the
        /// exit and stop prompts.
        /// </summary>
        private string messageKey;
        private readonly string _findandReplaceFilePath;


        #region public methods

        /// <summary>
        /// Creates the dialog for the given info store and root item.
        /// </summary>
        /// <param name="infoStore"></param>
        /// <param name="rootItem"></param>
        public FindReplaceForm(SPS2003InfoStore infoStore, InfoItem rootItem)
        {
            InitializeComponent();
            // Setting the index fires SelectedIndexChanged, which runs RefreshDataGridView on the
            // still empty list, so no store lookup happens yet.
            comboBox_SelectItem.SelectedIndex = 0;
            Icon = Branding.WindowsIcon;
            dataItemBindingSource.DataSource = _bindingList;
            // The Add To Mapping button writes to this file under the project's Reports folder;
            // the Browse tab can point at any other mapping file.
            _findandReplaceFilePath = infoStore.InfoProject.ProjectFolder + "\\Reports\\Find_Replace.xml";
            _rootItem = rootItem;
            _infoStore = infoStore;
            _manager = new SPS2003InfoStoreVisualManager(infoStore);
        }
        #endregion
        #region Private methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                // Disposes the visual manager that the constructor created, then drops the
                // reference.
                _manager.Dispose();
                _manager = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Toggles every input that could start a second operation while a worker runs; the grid
        /// and the Cancel button are handled separately.
        /// </summary>
        private void DisableEnableButtons(bool enable)
        {
            button_Find.Enabled = enable;
            button_Rename.Enabled = enable;
            button_InverseSelection.Enabled = enable;
            buttonTruncateLongFilename.Enabled = enable;

            textBox_Find.Enabled = enable;
            textBox_Replace.Enabled = enable;
            checkBox_MatchCase.Enabled = enable;
            checkBox_ReplaceName.Enabled = enable;
            checkBox_ReplaceSuffix.Enabled = enable;
            chkBox_Document.Enabled = enable;
            chkBox_Folder.Enabled = enable;
            comboBox_SelectItem.Enabled = enable;
        }

        /// <summary>
        /// Returns true when any entry applies to the item's kind and its Find text occurs in the
        /// name (sites are compared by Title). Plain entries try an exact substring first and,
        /// without MatchCase, a lowercased one. An empty Find matches every name, because
        /// string.Contains returns true for an empty string.
        /// </summary>
        private static bool ItemContainsString(InfoItem item, List<FindAndReplace> findReplaceList)
        {
            string ItemName = "";
            if (item is SPS2003Site)
                ItemName = ((SPS2003Site)item).Title;
            else
                ItemName = item.Name;
            foreach (FindAndReplace findAndReplace in findReplaceList)
            {
                // IsDocument on an entry limits it to document files (true) or to everything else
                // (false). A null value leaves the comparison false, so the HasValue test is what
                // lets such an entry apply to both kinds.
                if ((item is SPS2003File && ((SPS2003File)item).IsDocument) == findAndReplace.IsDocument
                    || !findAndReplace.IsDocument.HasValue)
                {
                    if (!findAndReplace.IsRegex)
                    {
                        if (ItemName.Contains(findAndReplace.Find)
                            || (!findAndReplace.MatchCase && ItemName.ToLower().Contains(findAndReplace.Find.ToLower())))
                            return true;
                    }
                    else
                    {
                        // A pattern that Regex rejects is skipped, so the other entries can still
                        // match.
                        try
                        {
                            if (findAndReplace.MatchCase ?
                                Regex.IsMatch(ItemName, findAndReplace.Find) :
                                Regex.IsMatch(ItemName, findAndReplace.Find, RegexOptions.IgnoreCase))
                                return true;
                        }
                        catch (Exception)
                        {
                            //Ignore
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Breadth-first walk from the root, adding matching folders and document files to the set.
        /// Lists that are not document libraries, catalogs, list templates, and items that are
        /// broken, deleted or filtered are skipped. Their children are skipped with them. When the
        /// mapping file cannot be read, a dialog is shown and the set stays empty.
        /// </summary>
        private void FindItems(InfoItem root, HashSet<InfoItem> items)
        {
            Queue<CompositeInfoItem> queue = new Queue<CompositeInfoItem>();
            string errorMessage = "";
            List<FindAndReplace> findAndReplaceList = GetFindAndReplaceList(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowInvalidMapFileAlertDialogue(errorMessage);
                return;
            }
            // A non-composite root has no children to queue, so it is tested directly.
            if (root is CompositeInfoItem)
                queue.Enqueue(((CompositeInfoItem)root));
            else if (ItemContainsString(root, findAndReplaceList))
                items.Add(root);

            while (queue.Count > 0)
            {
                CompositeInfoItem item = queue.Dequeue();
                if (!item.IsBroken && !item.IsDeleted && !item.IsFiltered && !(item is SPS2003ListTemplate))
                {
                    if (item is SPS2003BaseList && (((SPS2003BaseList)item).BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary || ((SPS2003BaseList)item).IsCatalog))
                        continue;

                    // Lists are composite folders too; they are always traversed but never offered
                    // for renaming themselves.
                    if (item is SPS2003Folder && !(item is SPS2003BaseList) && ItemContainsString(item, findAndReplaceList))
                        items.Add(item);
                    foreach (InfoItem child in item.Children)
                    {
                        if (!child.IsBroken && !child.IsDeleted && !child.IsFiltered && !(child is SPS2003ListTemplate))
                        {
                            if (child is SPS2003BaseList && (((SPS2003BaseList)child).BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary || ((SPS2003BaseList)child).IsCatalog))
                                continue;
                            // Leaf children are treated as SPS2003File, and only those marked as
                            // documents are tested.
                            if (child is CompositeInfoItem)
                                queue.Enqueue(((CompositeInfoItem)child));
                            else if (((SPS2003File)child).IsDocument && ItemContainsString(child, findAndReplaceList))
                                items.Add(child);
                        }
                    }
                }
            }
        }
        private void ShowInvalidMapFileAlertDialogue(string errorMessage)
        {
            MessageBoxManager.Instance.Show(this, "FindReplace.InvalidFileFormat", errorMessage);
            return;
        }

        /// <summary>
        /// Updates the Selected/Total labels
        /// </summary>
        private void UpdateSelectedLabel()
        {
            UpdateSelectedLabel(_bindingList.Count(item => item.Checked));
        }
        private void UpdateSelectedLabel(int selectedItems)
        {
            Updatelabels(selectedItems);
            dataItemDataGridView.Refresh();
        }
        /// <summary>
        /// Re-derives new names on a worker thread; it does nothing when the Find box is empty, so
        /// mapping-file-only sessions are not refreshed here.
        /// </summary>
        private void DisplayListItems()
        {
            if (string.IsNullOrEmpty(textBox_Find.Text))
                return;

            DisableEnableButtons(false);
            // The grid is unbound while the worker replaces rows, and it is rebound in
            // displayItemBGWorker_RunWorkerCompleted.
            dataItemBindingSource.DataSource = null;
            progressBar1.Value = 0;
            progressBar1.Visible = true;
            progressBar1.Maximum = 100;

            displayItemBGWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Rebuilds visibility and check state for every row from the filter combo and the
        /// Document/Folder boxes. Any checks the user set by hand are lost in the process. With
        /// checkUpdateProblematic true, the problem flag is recomputed through CheckItem; otherwise
        /// the flag cached on the row is used.
        /// </summary>
        private void RefreshDataGridView(bool checkUpdateProblematic)
        {
            for (int i = 0; i < _bindingList.Count; i++)
            {
                _bindingList[i].IsVisible = false;
                _bindingList[i].Checked = false;
                bool checkProblemaicItem = _bindingList[i].IsProblamatic;
                // Anything that is not a document file, sites and lists included, counts as a
                // folder for the Document/Folder filters.
                bool checkIsDocument = _bindingList[i].InfoItem is SPS2003File && ((SPS2003File)_bindingList[i].InfoItem).IsDocument;
                if (comboBox_SelectItem.SelectedItem.Equals("Problematic Items"))
                {
                    checkProblemaicItem = checkUpdateProblematic ? !string.IsNullOrEmpty(_infoStore.CheckItem(_bindingList[i].InfoItem)) : checkProblemaicItem;
                    // In Problematic mode a row needs a problem report, plus either a composite
                    // item or a deploy source, and it must not be a list template.
                    if (checkProblemaicItem
                        && (_bindingList[i].InfoItem is CompositeInfoItem || _bindingList[i].InfoItem.DeploySource != null)
                        && !(_bindingList[i].InfoItem is SPS2003ListTemplate))
                    {
                        if (checkIsDocument && chkBox_Document.Checked)
                        {
                            _bindingList[i].Checked = true;
                            _bindingList[i].IsVisible = true;
                        }
                        if (!checkIsDocument && chkBox_Folder.Checked)
                        {
                            _bindingList[i].Checked = true;
                            _bindingList[i].IsVisible = true;
                        }
                    }
                }
                else
                {
                    if (checkIsDocument && chkBox_Document.Checked)
                    {
                        _bindingList[i].Checked = true;
                        _bindingList[i].IsVisible = true;
                    }
                    if (!checkIsDocument && chkBox_Folder.Checked)
                    {
                        _bindingList[i].Checked = true;
                        _bindingList[i].IsVisible = true;
                    }
                }
                _bindingList[i].IsProblamatic = checkProblemaicItem;
            }
            // Binds a new list of the visible rows, so later changes to _bindingList need another
            // rebinding before the grid shows them.
            dataItemBindingSource.DataSource = _bindingList.Where(s => s.IsVisible).ToList();
            UpdateSelectedLabel();
        }
        /// <summary>
        /// Recomputes each row's new name from the current terms and checkboxes, and keeps the
        /// row's check state. It returns false only when the mapping file fails to load. When
        /// called from the worker, it reports progress from the index before the step, so 4 rows
        /// report 0, 25, 50 and 75.
        /// </summary>
        private bool RefreshItemsName(bool isBackGroundThread)
        {
            string errorMessage = "";
            List<FindAndReplace> findAndReplaceList = GetFindAndReplaceList(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowInvalidMapFileAlertDialogue(errorMessage);
                return false;
            }
            if (_bindingList == null || _bindingList.Count.Equals(0))
                return true;

            for (int i = 0; i < _bindingList.Count; i++)
            {
                string newName = _infoStore.GetNewName(_bindingList[i].InfoItem, findAndReplaceList, checkBox_ReplaceName.Checked, checkBox_ReplaceSuffix.Checked);
                FindReplaceDataItem dataItem = new FindReplaceDataItem(_bindingList[i].InfoItem, newName);
                dataItem.Checked = _bindingList[i].Checked;
                // A row is replaced, not edited, when its name would change or its proposed name
                // differs from the one shown; replacing the row makes the binding list raise a
                // change.
                if (string.Compare(dataItem.OldName, dataItem.NewName) != 0 ||
                    string.Compare(_bindingList[i].NewName, dataItem.NewName) != 0)
                {
                    _bindingList.RemoveAt(i);
                    _bindingList.Insert(i, dataItem);
                }
                if (isBackGroundThread)
                    displayItemBGWorker.ReportProgress((100 * i) / _bindingList.Count);
            }
            return true;
        }

        private void Updatelabels(int selected)
        {
            label_SelectedItems.Text = "Selected: " + selected;
            // The total counts only visible rows, not everything that was found.
            label_TotalItems.Text = "Total: " + _bindingList.Count(s => s.IsVisible);
        }

        /// <summary>
        /// Builds the ordered term list: the single-input entry, when its Find box is non-empty,
        /// then the mapping file entries. If loading fails or neither source yields an entry, a
        /// catch-all entry with an empty Find is appended. Because an empty Find matches any name,
        /// a search with no terms lists every eligible item.
        /// </summary>
        private List<FindAndReplace> GetFindAndReplaceList(out string errorMessage)
        {
            errorMessage = "";
            List<FindAndReplace> findAndReplaceList = new List<FindAndReplace>();
            if (!string.IsNullOrEmpty(textBox_Find.Text))
                findAndReplaceList.Add(new FindAndReplace { Find = textBox_Find.Text, Replace = textBox_Replace.Text, MatchCase = checkBox_MatchCase.Checked, IsRegex = false });
            findAndReplaceList.AddRange(_infoStore.RefreshFindAndReplaceMappingFromFile(ref errorMessage, txtBox_FindReplaceFilePath.Text));
            if (!string.IsNullOrEmpty(errorMessage) || findAndReplaceList.Count() == 0)
            {
                findAndReplaceList.Add(new FindAndReplace { Find = "", Replace = textBox_Replace.Text, MatchCase = checkBox_MatchCase.Checked, IsRegex = false });
            }
            return findAndReplaceList;
        }


        #endregion

        #region Event Handlers

        private void button_Find_Click(object sender, EventArgs e)
        {
            // Resets the list, filters and combo; if their values change, their handlers refresh
            // the now empty list. The tree walk then runs synchronously before the worker builds
            // the rows.
            DisableEnableButtons(false);
            dataItemBindingSource.DataSource = null;
            _bindingList.Clear();
            _newNameToItems.Clear();
            chkBox_Document.Checked = true;
            chkBox_Folder.Checked = true;
            comboBox_SelectItem.SelectedIndex = 0;
            if (_items == null)
                _items = new HashSet<InfoItem>();
            _items.Clear();
            FindItems(_rootItem, _items);
            progressBar1.Value = 0;
            progressBar1.Visible = true;
            progressBar1.Maximum = 100;
            backgroundWorker1.RunWorkerAsync();
        }

        private void button_InverseSelection_Click(object sender, EventArgs e)
        {
            // Commits any pending checkbox edit, so the flip starts from what the user sees.
            dataItemDataGridView.EndEdit();
            foreach (FindReplaceDataItem dataItem in _bindingList.Where(s => s.IsVisible))
            {
                dataItem.Checked = !dataItem.Checked;
            }
            UpdateSelectedLabel();
            // Name re-derivation runs only when the Find box has text; the grid is then rebound
            // when that worker completes.
            DisplayListItems();
        }

        private void button_Rename_Click(object sender, EventArgs e)
        {
            DisableEnableButtons(false);
            // Names are refreshed synchronously so that the rename uses the current terms, even if
            // the grid shows older ones.
            if (!RefreshItemsName(false))
            {
                DisableEnableButtons(true);
                return;
            }
            _infoItemsToNameCheckedItems.Clear();
            dataItemDataGridView.EndEdit();
            // Keeps check states from changing while the dictionary is passed to the rename
            // worker; PromptForNextOperation re-enables the grid.
            dataItemDataGridView.Enabled = false;
            StringBuilder notCheckedConflictName = new StringBuilder();
            for (int i = 0; i < _bindingList.Count; i++)
            {
                if (_bindingList[i].Checked)
                {
                    // The comparison is case-sensitive, so a change only in letter case still
                    // counts as a rename.
                    if (string.Compare(_bindingList[i].NewName, _bindingList[i].OldName, false) != 0)
                        _infoItemsToNameCheckedItems[_bindingList[i].InfoItem] = _bindingList[i].NewName;
                    else
                    {
                        notCheckedConflictName.Append(", ");
                        notCheckedConflictName.Append(_bindingList[i].OldName);
                    }
                }
            }
            // The builder adds a separator before each name, so ", A, B" is trimmed to "A, B" for
            // the dialog.
            string notCheckedConflictNameString = notCheckedConflictName.ToString().Trim(new char[] { ',', ' ' });
            // When nothing was collected or some checked names are unchanged, the user confirms or
            // stops. Answering yes continues with whatever was collected, even an empty set.
            if (_infoItemsToNameCheckedItems.Count == 0 || !string.IsNullOrEmpty(notCheckedConflictNameString))
            {

                DialogResult dr;
                if (_infoItemsToNameCheckedItems.Count == 0 && string.IsNullOrEmpty(notCheckedConflictNameString))
                    dr = MessageBoxManager.Instance.Show(this, "FindReplace.NoneChecked");  //The check'ed names must have changed
                else if ((_infoItemsToNameCheckedItems.Count == 0) && !string.IsNullOrEmpty(notCheckedConflictNameString))
                    dr = MessageBoxManager.Instance.Show(this, "FindReplace.CannotRename", notCheckedConflictNameString);  //Can't rename because name conflict
                else
                    dr = MessageBoxManager.Instance.Show(this, "FindReplace.SomeCannotRename", notCheckedConflictNameString);
                //Can't rename and may result in partial renaming of items with name conflict
                if (dr == DialogResult.No)
                {
                    DisableEnableButtons(true);
                    dataItemDataGridView.Enabled = true;
                    return;
                }
            }
            else
            {
                // When auto-truncation applies to a kind being renamed, the user confirms the
                // limit taken from the first item's store and parent.
                if ((Talnelio.Common.Options.OptionAutoTruncateLongFiles && chkBox_Document.Checked) || (Talnelio.Common.Options.OptionAutoTruncateLongFolders && chkBox_Folder.Checked))
                {
                    var firstItem = _infoItemsToNameCheckedItems.First().Key;
                    int maxNameLen = firstItem.InfoStore.GetMaxNameLen(firstItem.GetType(), firstItem.Parent);
                    DialogResult dr = MessageBoxManager.Instance.Show(this, "FindReplace.ContinueRenameWithTruncation", maxNameLen);
                    // Clears any leftover prompt key so the closing prompt falls back to its
                    // default choice.
                    messageKey = string.Empty;
                    if (dr == DialogResult.No)
                    {
                        DisableEnableButtons(true);
                        dataItemDataGridView.Enabled = true;
                        return;
                    }
                }
            }
            progressBar1.Visible = true;
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            _itemRenamedCounter = 0;
            // While the command runs, the Cancel button acts as Stop; PromptForNextOperation
            // restores its text.
            button_Cancel.Text = "&Stop";
            backgroundWorker2.RunWorkerAsync();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // This local hides the field of the same name, so the choice here does not affect the
            // prompt FormClosing shows.
            string messageKey;
            if (_renameItemsCmd == null)
                messageKey = "CancelFindReplace";
            else
                messageKey = "StopFindReplace";
            // Declining leaves _cancelClicked set, so FormClosing cancels the close that a button
            // with a Cancel DialogResult raises on a modal form.
            if (MessageBoxManager.Instance.Show(this, messageKey) == DialogResult.No)
            {
                _cancelClicked = true;
                return;
            }
            // While a rename runs, the user's yes only signals the command to stop; the form stays
            // open until the worker finishes.
            if (_renameItemsCmd != null && _renameItemsCmd.RequiresProgressStatusIndicator)
            {
                _renameItemsCmd.CurrentSubIndicator.SignalStop();
                return;
            }
            else
            {
                if (backgroundWorker1.IsBusy)
                    backgroundWorker1.CancelAsync();
            }
            // Tells FormClosing that the user has already confirmed, so it closes without a second
            // prompt.
            _closing = true;
            Close();
        }

        private void FindReplaceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Order matters here: a declined Cancel click vetoes the close first, then an already
            // confirmed close passes through, and only then is the user prompted.
            if (!_cancelClicked)
            {
                if (_closing)
                    return;
                if (string.IsNullOrEmpty(messageKey))
                {
                    if (_renameItemsCmd == null)
                        messageKey = "ExitFindReplace";
                    else
                        messageKey = "StopFindReplace";
                }
                DialogResult dr = MessageBoxManager.Instance.Show(this, messageKey);
                // The key is used once, so the next close falls back to exit or stop.
                messageKey = string.Empty;
                if (dr == DialogResult.No)
                    e.Cancel = true;
                else
                {
                    // Confirming during a rename signals the command to stop; otherwise a running
                    // search worker is asked to cancel.
                    if (_renameItemsCmd != null && _renameItemsCmd.RequiresProgressStatusIndicator)
                        _renameItemsCmd.CurrentSubIndicator.SignalStop();
                    else
                    {
                        if (backgroundWorker1.IsBusy)
                            backgroundWorker1.CancelAsync();
                    }
                }
            }
            else
            {
                e.Cancel = true;
                _cancelClicked = false;
            }
        }

        /// <summary>
        /// Truncates checked names longer than the configured maximum, running the same rename
        /// command on the truncation worker. Files are truncated only when the file option is on
        /// and folders only when the folder option is on. With a maximum of 10, a 15-character file
        /// name is queued, and its row is replaced to show the shorter name.
        /// </summary>
        private void buttonTruncateLongFilename_Click(object sender, EventArgs e)
        {
            if (!RefreshItemsName(false)) return;

            _infoItemsToNameCheckedItems.Clear();
            dataItemDataGridView.EndEdit();
            int checkedCount = _bindingList.Count(x => x.Checked);
            // Checked rows with both truncate options off cannot produce any work, so the user is
            // told and nothing runs.
            if (_bindingList.Any(x => x.Checked) && !Talnelio.Common.Options.OptionAutoTruncateLongFiles && !Talnelio.Common.Options.OptionAutoTruncateLongFolders)
            {
                MessageBoxManager.Instance.Show(this, "FindReplace.TruncateOptionUnchecked");
                return;
            }

            #region voilates open/close principle
            for (int i = 0; i < _bindingList.Count; i++)
            {
                if (_bindingList[i].Checked)
                {
                    InfoItem item = _bindingList[i].InfoItem;
                    if (Talnelio.Common.Options.OptionAutoTruncateLongFiles && item is SPS2003File && _bindingList[i].OldName.Length > Talnelio.Common.Options.OptionMaxFileOrFolderNameLength)
                    {
                        _infoItemsToNameCheckedItems[item] = FileUtil.TruncateFilename(_bindingList[i].OldName, Talnelio.Common.Options.OptionMaxFileOrFolderNameLength, false);
                        FindReplaceDataItem dataItem = new FindReplaceDataItem(item, _infoItemsToNameCheckedItems[item]);
                        dataItem.Checked = _bindingList[i].Checked;
                        if (string.Compare(dataItem.OldName, dataItem.NewName) != 0 ||
                            string.Compare(_bindingList[i].NewName, dataItem.NewName) != 0)
                        {
                            _bindingList.RemoveAt(i);
                            _bindingList.Insert(i, dataItem);
                        }
                    }
                    else if (Talnelio.Common.Options.OptionAutoTruncateLongFolders && item is SPS2003Folder && _bindingList[i].OldName.Length > Talnelio.Common.Options.OptionMaxFileOrFolderNameLength)
                    {
                        // Folder truncations go into the dictionary only; their grid rows keep the
                        // old proposed name.
                        _infoItemsToNameCheckedItems[item] = FileUtil.TruncateFilename(_bindingList[i].OldName, Talnelio.Common.Options.OptionMaxFileOrFolderNameLength, true);
                    }
                }
            }
            #endregion

            // The prompt is shown only when nothing is checked and nothing was queued; in every
            // other case the worker runs.
            if ((checkedCount == 0 && _infoItemsToNameCheckedItems.Count == 0) && MessageBoxManager.Instance.Show(this, "FindReplace.NoneTruncateFileChecked") == DialogResult.No)
                return;

            DisableEnableButtons(false);
            progressBar1.Visible = true;
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            _itemRenamedCounter = 0;
            button_Cancel.Text = "&Stop";
            bgwTruncateLongFilename.RunWorkerAsync();
        }

        private void checkBox_ReplaceName_CheckedChanged(object sender, EventArgs e)
        {
            // The replace text is used only if the name or the extension is being replaced, so the
            // box is enabled only while one of them is checked.
            if (checkBox_ReplaceName.Checked || checkBox_ReplaceSuffix.Checked)
                textBox_Replace.Enabled = true;
            else
                textBox_Replace.Enabled = false;
        }

        private void checkBox_ReplaceSuffix_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_ReplaceName.Checked || checkBox_ReplaceSuffix.Checked)
                textBox_Replace.Enabled = true;
            else
                textBox_Replace.Enabled = false;
        }

        private void comboBox_SelectItem_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching between All and Problematic re-checks every item against the store, since
            // problems may have changed since the search.
            RefreshDataGridView(true);
        }

        private void chkBox_Document_CheckedChanged(object sender, EventArgs e)
        {
            // Kind filters reuse the cached problem flags, to avoid another store check per row.
            RefreshDataGridView(false);
        }

        private void chkBox_Folder_CheckedChanged(object sender, EventArgs e)
        {
            RefreshDataGridView(false);
        }

        private void btn_BrowseFileReplaceMapFile_Click(object sender, EventArgs e)
        {
            if (openFindReplaceFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtBox_FindReplaceFilePath.Text = openFindReplaceFileDialog.FileName;
            }
        }
        #endregion
        /// <summary>
        /// Builds one checked row per found item, with its new name and problem flag. The error
        /// text is not checked here because FindItems already returned an empty set on the same
        /// failure. The counter goes up before each report, so 3 items report 33, 66 and 100. Rows
        /// added before a cancel stay in the list.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            int i = 0;
            if (_items.Count > 0)
            {
                string errorMessage;
                List<FindAndReplace> findAndReplaceList = GetFindAndReplaceList(out errorMessage);
                foreach (InfoItem item in _items)
                {
                    string newName = _infoStore.GetNewName(item, findAndReplaceList, checkBox_ReplaceName.Checked, checkBox_ReplaceSuffix.Checked);
                    FindReplaceDataItem dataItem = new FindReplaceDataItem(item, newName);
                    dataItem.Checked = true;
                    dataItem.IsProblamatic = !string.IsNullOrEmpty(_infoStore.CheckItem(item));
                    _bindingList.Add(dataItem);


                    i++;
                    backgroundWorker1.ReportProgress((100 * i) / _items.Count);

                    if (backgroundWorker1.CancellationPending)
                        return;
                }
            }
        }

        void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            // The grid and the total show only rows whose IsVisible flag is set.
            dataItemBindingSource.DataSource = _bindingList.Where(s => s.IsVisible).ToList();

            label_TotalItems.Text = "Total: " + _bindingList.Count(s => s.IsVisible);
            if (_items.Count == 0)
                MessageBoxManager.Instance.Show(this, "NoItemsFound");
            UpdateSelectedLabel();

            DisableEnableButtons(true);
        }

        void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            // The field is set for the duration of Execute, so Cancel and FormClosing can reach
            // the command's stop signal; it is cleared again right after.
            _renameItemsCmd = new RenameSPS2003ItemsCommand(_infoItemsToNameCheckedItems, _infoStore.InfoProject.ProjectFolder);
            _renameItemsCmd.ItemRenamed += cmd_ItemRenamed;
            _renameItemsCmd.Execute();
            _renameItemsCmd.ItemRenamed -= cmd_ItemRenamed;
            _renameItemsCmd = null;
        }
        /// <summary>
        /// Raised once per renamed item; 2 of 8 items gives 25 percent. ReportProgress hands the
        /// value to the UI thread.
        /// </summary>
        void cmd_ItemRenamed(object sender, EventArgs e)
        {
            _itemRenamedCounter++;
            backgroundWorker2.ReportProgress((100 * _itemRenamedCounter) / _infoItemsToNameCheckedItems.Count);
        }
        void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both rename workers end by closing the form through the "continue" prompt.
            PromptForNextOperation();
        }

        void backgroundWorker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        void bgwTruncateLongFilename_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        void bgwTruncateLongFilename_DoWork(object sender, DoWorkEventArgs e)
        {
            _renameItemsCmd = new RenameSPS2003ItemsCommand(_infoItemsToNameCheckedItems, _infoStore.InfoProject.ProjectFolder);
            _renameItemsCmd.ItemRenamed += cmd_LongFilenameTruncated;
            _renameItemsCmd.Execute();
            _renameItemsCmd.ItemRenamed -= cmd_LongFilenameTruncated;
            _renameItemsCmd = null;
        }
        void cmd_LongFilenameTruncated(object sender, EventArgs e)
        {
            _itemRenamedCounter++;
            // The same percentage as a rename, but reported through the truncation worker.
            bgwTruncateLongFilename.ReportProgress((100 * _itemRenamedCounter) / _infoItemsToNameCheckedItems.Count);
        }
        void bgwTruncateLongFilename_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PromptForNextOperation();
        }

        /// <summary>
        /// Ends the edit as soon as a checkbox cell turns dirty, so the bound Checked value and the
        /// Selected count update with each click rather than when the cell loses focus.
        /// </summary>
        void DataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            dataItemDataGridView.EndEdit();

            UpdateSelectedLabel();
        }

        void displayItemBGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RefreshItemsName(true);
        }

        void displayItemBGWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        void displayItemBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            // Rebinding happens only for a non-empty list; otherwise the grid stays unbound from
            // DisplayListItems.
            if (_bindingList != null)
            {
                if (!_bindingList.Count.Equals(0))
                {
                    dataItemBindingSource.DataSource = _bindingList.Where(s => s.IsVisible).ToList();
                    label_TotalItems.Text = "Total: " + _bindingList.Count(s => s.IsVisible);
                    if (_items.Count == 0)
                        MessageBoxManager.Instance.Show(this, "NoItemsFound");
                }
            }
            UpdateSelectedLabel();
            DisableEnableButtons(true);
        }

        /// <summary>
        /// Restores the controls and closes with the "PromptToContinue" key; if the user declines
        /// in FormClosing, the form stays open for another operation.
        /// </summary>
        void PromptForNextOperation()
        {
            DisableEnableButtons(true);

            dataItemDataGridView.Enabled = true;

            progressBar1.Visible = false;
            button_Cancel.Text = "&Cancel";

            messageKey = "PromptToContinue";
            Close();
        }

        /// <summary>
        /// Adds the single-input pair as a new entry in the project's mapping file, creating the
        /// file with FindReplaceList, Document and Folder elements when it is missing. A Find text
        /// that already occurs in any Find element is rejected. Any load, parse or save exception
        /// is reported in a message box instead of being thrown.
        /// </summary>
        private void button_add_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(textBox_Find.Text) || string.IsNullOrWhiteSpace(textBox_Replace.Text))
                {
                    MessageBox.Show("Either Find or Replace field has no value.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                XmlDocument doc = new XmlDocument();
                if (!System.IO.File.Exists(_findandReplaceFilePath))
                {
                    XmlElement root = doc.CreateElement("FindReplaceList");
                    doc.AppendChild(root);
                    XmlElement findReplaceDoc = doc.CreateElement("Document");
                    root.AppendChild(findReplaceDoc);
                    XmlElement findReplaceFolder = doc.CreateElement("Folder");
                    root.AppendChild(findReplaceFolder);
                    doc.Save(_findandReplaceFilePath);
                }
                else
                {
                    doc.Load(_findandReplaceFilePath);

                    if (doc.SelectNodes("//Find").Cast<XmlNode>().Any(node => node.InnerText == textBox_Find.Text))
                    {
                        MessageBox.Show("Find value already exists in the mapping file.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                }

                XmlNode xmlNode;
                // Both boxes checked places the entry under the root; Folder alone places it under
                // Folder; anything else, including neither box checked, places it under Document.
                if (chkBox_Folder.Checked && chkBox_Document.Checked)
                    xmlNode = doc.SelectSingleNode("//FindReplaceList");
                else if (chkBox_Folder.Checked)
                    xmlNode = doc.SelectSingleNode("//Folder");
                else
                    xmlNode = doc.SelectSingleNode("//Document");

                XmlElement findReplace = doc.CreateElement("FindReplace");
                findReplace.SetAttribute("RegEx", "false");
                // bool.ToString writes "True" or "False" here, while the RegEx attribute is
                // written as lowercase "false".
                findReplace.SetAttribute("MatchCase", checkBox_MatchCase.Checked.ToString());
                xmlNode.AppendChild(findReplace);

                XmlElement find = doc.CreateElement("Find");
                find.InnerText = textBox_Find.Text;
                findReplace.AppendChild(find);

                XmlElement replace = doc.CreateElement("Replace");
                replace.InnerText = textBox_Replace.Text;
                findReplace.AppendChild(replace);

                doc.Save(_findandReplaceFilePath);

                MessageBox.Show("Successfuly added a find and replace entry.", "Success!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while adding a find and replace entry.\n" + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
