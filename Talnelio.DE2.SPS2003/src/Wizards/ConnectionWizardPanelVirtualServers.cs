/*
 * Shows the virtual servers or web applications found on the source as a checkbox list, so the
 * user can pick which ones to connect and correct a server's URL. AddVirtualServer fills the list,
 * possibly from a worker thread, and pre-checks the items that match the reader's stored servers.
 * Check changes set each server's Enabled flag, and a deferred call refreshes the count label and
 * raises SelectionChanged. Clicking Update writes the edited URL into the server and tests it with
 * a TCP connection on a BackgroundWorker; the completion handler greys out and unchecks the item
 * if the connection fails. The item-to-server dictionary is the state that every handler shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardPanelVirtualServers : WizardPanel
    {
        private Button buttonReverseVirtualerversSelection;
        private Label labelSelectedVirtualServersCount;
        private GroupBox groupBox1;
        private Button buttonUpdateVirtualServer;
        private TextBox textBoxVirtualServerUrl;
        private ComboBox cmboVirtualServerUrl;
        private TextBox textBoxVirtualServerName;
        private Label label3;
        private Label label1;
        private ListView listViewVirtualServers;
        private ColumnHeader columnHeaderName;
        private BackgroundWorker backgroundWorker1;
        private ColumnHeader columnHeaderUrl;

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Maps each list row to the server it shows, by item reference; every lookup from a row
        /// back to its server goes through here.
        /// </summary>
        private readonly Dictionary<ListViewItem, VirtualServer> _listViewItemToVirtualServer = new Dictionary<ListViewItem, VirtualServer>();
        /// <summary>
        /// Receives every server passed to AddVirtualServer; the check handler, Reverse Selection
        /// and the edit fields act only on servers found here.
        /// </summary>
        private readonly List<VirtualServer> _validVirtualServers = new List<VirtualServer>();
        private readonly SPSReader _reader;
        private readonly WizardManager _manager;
        /// <summary>
        /// True only while AddVirtualServer is building and checking a new row;
        /// OnVirtualServerItemCheck reads it to skip the already-connected prompt.
        /// </summary>
        private bool _initializingVirtualServerControl = false;
        private bool _isAnyVirtualServerModified = false;
        /// <summary>
        /// Row last shown in the edit group, set by UpdateDisplay and read when Update is clicked.
        /// </summary>
        private ListViewItem _selectedVirtualServerLvi;
        /// <summary>
        /// Snapshot of the checked servers, rebuilt each time SelectedVirtualServers is read.
        /// </summary>
        private VirtualServerCollection _selectedVirtualServers;
        readonly string _labelSelectedVirtualServerText;
        private readonly string _itemTypeText;

        public ConnectionWizardPanelVirtualServers(SPSReader reader, WizardManager WizardManager)
        {
            InitializeComponent();
            _reader = reader;
            _manager = WizardManager;
            cmboVirtualServerUrl.Visible = true;
            textBoxVirtualServerUrl.Visible = false;
            // The same noun is used for the count label prefix, the group box caption and the
            // already-connected message.
            var itemTypeText = _reader.InfoStore.InfoStoreType == InfoStoreType.WebApplication ? "Virtual Server" : "Web Application";
            _labelSelectedVirtualServerText = $"Selected {itemTypeText}: ";
            _itemTypeText = itemTypeText;
            groupBox1.Text = "Edit selected " + itemTypeText;
        }

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Empties the row map and the list when the step starts; the valid-server list is left as
        /// it is.
        /// </summary>
        public override void Start()
        {
            _listViewItemToVirtualServer.Clear();
            listViewVirtualServers.Items.Clear();
        }

        public override bool IsValid()
        {
            // The wizard can move on only while at least one row is checked.
            return NumberOfVirtualServersChecked > 0;
        }

        private void GenerateSelectedVirtualServers()
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the snapshot is complete by the time the
                // SelectedVirtualServers getter reads it.
                Invoke((MethodInvoker)GenerateSelectedVirtualServers);
                return;
            }

            // The dictionary size is an upper bound on how many rows can be checked, so it serves
            // as the capacity.
            VirtualServerCollection selectedVirtualServers = new VirtualServerCollection(_listViewItemToVirtualServer.Count);

            foreach (KeyValuePair<ListViewItem,VirtualServer> pair in _listViewItemToVirtualServer)
            {
                if (pair.Key.Checked)
                {
                    selectedVirtualServers.Add(pair.Value);
                }
            }

            _selectedVirtualServers = selectedVirtualServers;
        }

        public VirtualServerCollection SelectedVirtualServers
        {
            get
            {
                GenerateSelectedVirtualServers();
                return _selectedVirtualServers;
            }
        }

        public int SelectedVirtualServersCount
        {
            get
            {
                return NumberOfVirtualServersChecked;
            }
        }

        public void SetNoVirtualServers()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)SetNoVirtualServers);
                return;
            }

            labelSelectedVirtualServersCount.ForeColor = Color.Red;
            labelSelectedVirtualServersCount.Text = @"No virtual servers were found.";
        }

        public void ClearVirtualServersListView()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)ClearVirtualServersListView);
                return;
            }

            listViewVirtualServers.Items.Clear();
        }

        /// <summary>
        /// The map is emptied before regenerating, so the snapshot that follows is an empty
        /// collection.
        /// </summary>
        public void ClearVirtualServers()
        {
            _listViewItemToVirtualServer.Clear();
            ClearVirtualServersListView();
            GenerateSelectedVirtualServers();
        }

        public void AddVirtualServer(VirtualServer vs)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the add on the UI thread and returns straight away, so a
                // loader thread is not blocked while it feeds rows.
                BeginInvoke((Action<VirtualServer>)AddVirtualServer, vs);
                return;
            }
            _initializingVirtualServerControl = true;
            ListViewItem lvi = new ListViewItem(new string[] { vs.Name, vs.Url });
            _listViewItemToVirtualServer.Add(lvi, vs);
            _validVirtualServers.Add(vs);
            if (vs.IsBroken)
            {
                lvi.ForeColor = Color.Gray;
            }

            // Pre-checks a row when its name matches one of the reader's stored servers, ignoring
            // case; a stored "Portal" checks a row named "PORTAL".
            if (_reader.VirtualServers != null)
            {
                foreach (VirtualServer virtualServer in _reader.VirtualServers)
                {
                    if (String.Compare(virtualServer.Name, lvi.Text, true) == 0)
                    {
                        lvi.Checked = true;
                    }
                }

            }

            // With the SPO Migration API supported, every added row starts checked whatever the
            // name match gave.
            if (_reader.InfoStore.IsSpoMigrationApiSupported)
            {
                lvi.Checked = true;
            }
            listViewVirtualServers.Items.Add(lvi);
            _initializingVirtualServerControl = false;
        }

        private void InitializeComponent()
        {
            buttonReverseVirtualerversSelection = new System.Windows.Forms.Button();
            labelSelectedVirtualServersCount = new System.Windows.Forms.Label();
            groupBox1 = new System.Windows.Forms.GroupBox();
            buttonUpdateVirtualServer = new System.Windows.Forms.Button();
            cmboVirtualServerUrl = new System.Windows.Forms.ComboBox();
            textBoxVirtualServerUrl = new System.Windows.Forms.TextBox();
            textBoxVirtualServerName = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            listViewVirtualServers = new System.Windows.Forms.ListView();
            columnHeaderName = new System.Windows.Forms.ColumnHeader();
            columnHeaderUrl = new System.Windows.Forms.ColumnHeader();
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // buttonReverseVirtualerversSelection
            // 
            buttonReverseVirtualerversSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonReverseVirtualerversSelection.FlatStyle = FlatStyle.System;
            buttonReverseVirtualerversSelection.Location = new System.Drawing.Point(371, 155);
            buttonReverseVirtualerversSelection.Name = "buttonReverseVirtualerversSelection";
            buttonReverseVirtualerversSelection.Size = new System.Drawing.Size(104, 23);
            buttonReverseVirtualerversSelection.TabIndex = 26;
            buttonReverseVirtualerversSelection.Text = @"Reverse Selection";
            buttonReverseVirtualerversSelection.Click += new System.EventHandler(buttonReverseVirtualerversSelection_Click);
            // 
            // labelSelectedVirtualServersCount
            // 
            labelSelectedVirtualServersCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            labelSelectedVirtualServersCount.Location = new System.Drawing.Point(7, 155);
            labelSelectedVirtualServersCount.Name = "labelSelectedVirtualServersCount";
            labelSelectedVirtualServersCount.Size = new System.Drawing.Size(192, 23);
            labelSelectedVirtualServersCount.TabIndex = 23;
            labelSelectedVirtualServersCount.Text = @"Selected Virtual Servers: 0";
            labelSelectedVirtualServersCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Controls.Add(buttonUpdateVirtualServer);
            groupBox1.Controls.Add(cmboVirtualServerUrl);
            groupBox1.Controls.Add(textBoxVirtualServerUrl);
            groupBox1.Controls.Add(textBoxVirtualServerName);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label1);
            groupBox1.FlatStyle = FlatStyle.System;
            groupBox1.Location = new System.Drawing.Point(7, 177);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(468, 88);
            groupBox1.TabIndex = 25;
            groupBox1.TabStop = false;
            groupBox1.Text = @"Edit selected Virtual Server";
            // 
            // buttonUpdateVirtualServer
            // 
            buttonUpdateVirtualServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonUpdateVirtualServer.Enabled = false;
            buttonUpdateVirtualServer.FlatStyle = FlatStyle.System;
            buttonUpdateVirtualServer.Location = new System.Drawing.Point(386, 59);
            buttonUpdateVirtualServer.Name = "buttonUpdateVirtualServer";
            buttonUpdateVirtualServer.Size = new System.Drawing.Size(75, 23);
            buttonUpdateVirtualServer.TabIndex = 24;
            buttonUpdateVirtualServer.Text = "Update";
            buttonUpdateVirtualServer.Click += new System.EventHandler(buttonUpdateVirtualServer_Click);
            // 
            // cmboVirtualServerUrl
            // 
            cmboVirtualServerUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            cmboVirtualServerUrl.Location = new System.Drawing.Point(56, 48);
            cmboVirtualServerUrl.Name = "cmboVirtualServerUrl";
            cmboVirtualServerUrl.Size = new System.Drawing.Size(316, 21);
            cmboVirtualServerUrl.TabIndex = 25;
            // 
            // textBoxVirtualServerUrl
            // 
            textBoxVirtualServerUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            textBoxVirtualServerUrl.Location = new System.Drawing.Point(56, 48);
            textBoxVirtualServerUrl.Name = "textBoxVirtualServerUrl";
            textBoxVirtualServerUrl.Size = new System.Drawing.Size(316, 20);
            textBoxVirtualServerUrl.TabIndex = 25;
            // 
            // textBoxVirtualServerName
            // 
            textBoxVirtualServerName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            textBoxVirtualServerName.Location = new System.Drawing.Point(56, 24);
            textBoxVirtualServerName.Name = "textBoxVirtualServerName";
            textBoxVirtualServerName.ReadOnly = true;
            textBoxVirtualServerName.Size = new System.Drawing.Size(316, 20);
            textBoxVirtualServerName.TabIndex = 22;
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(16, 50);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(32, 16);
            label3.TabIndex = 1;
            label3.Text = @"URL:";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(16, 26);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(40, 16);
            label1.TabIndex = 0;
            label1.Text = @"Name:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // listViewVirtualServers
            // 
            listViewVirtualServers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            listViewVirtualServers.CheckBoxes = true;
            listViewVirtualServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeaderName, columnHeaderUrl });
            listViewVirtualServers.FullRowSelect = true;
            listViewVirtualServers.HideSelection = false;
            listViewVirtualServers.Location = new System.Drawing.Point(8, 8);
            listViewVirtualServers.MultiSelect = false;
            listViewVirtualServers.Name = "listViewVirtualServers";
            listViewVirtualServers.Size = new System.Drawing.Size(467, 141);
            listViewVirtualServers.Sorting = SortOrder.Ascending;
            listViewVirtualServers.TabIndex = 24;
            listViewVirtualServers.UseCompatibleStateImageBehavior = false;
            listViewVirtualServers.View = System.Windows.Forms.View.Details;
            listViewVirtualServers.ItemCheck += new ItemCheckEventHandler(OnVirtualServerItemCheck);
            listViewVirtualServers.SelectedIndexChanged += new System.EventHandler(listViewVirtualServers_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            columnHeaderName.Text = @"Name";
            columnHeaderName.Width = 200;
            // 
            // columnHeaderUrl
            // 
            columnHeaderUrl.Text = @"URL";
            columnHeaderUrl.Width = 268;
            // 
            // backgroundWorker1
            // 
            backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            // 
            // ConnectionWizardPanelVirtualServers
            // 
            ClientSize = new System.Drawing.Size(480, 269);
            Controls.Add(buttonReverseVirtualerversSelection);
            Controls.Add(labelSelectedVirtualServersCount);
            Controls.Add(groupBox1);
            Controls.Add(listViewVirtualServers);
            Name = "ConnectionWizardPanelVirtualServers";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);

        }

        /// <summary>
        /// Keeps a server's Enabled flag in step with its checkbox. Broken servers cannot be
        /// checked. A server outside the valid list gets a message and is reset when a user tries
        /// to check it.
        /// </summary>
        private void OnVirtualServerItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!(sender is ListView))
            {
                return;
            }
            ListViewItem lvi = ((ListView)sender).Items[e.Index];
            VirtualServer virtualServer = _listViewItemToVirtualServer[lvi];
            if (virtualServer == null)
            {
                return;
            }
            if (virtualServer.IsBroken)
            {
                e.NewValue = CheckState.Unchecked;
                return;
            }

            // Outside AddVirtualServer, a server missing from the valid list may only be
            // unchecked; a check attempt shows the message and is reverted.
            if (!_validVirtualServers.Contains(virtualServer) && !_initializingVirtualServerControl)
            {
                if (e.NewValue != CheckState.Unchecked)
                {
                    MessageBox.Show(string.Format(_itemTypeText + " [{0}] is already connected", virtualServer.Name));
                    e.NewValue = CheckState.Unchecked;
                }
                return;
            }
            // Enabled is true only for CheckState.Checked; both Unchecked and Indeterminate
            // disable the server.
            bool isVirtualServerEnabled =
                ((e.NewValue != CheckState.Unchecked) && (e.NewValue != CheckState.Indeterminate));
            virtualServer.Enabled = isVirtualServerEnabled;
            // ItemCheck fires before the ListView applies the new state, so counting CheckedItems
            // now would give the old number; the refresh is queued to run afterwards.
            this.BeginInvoke((MethodInvoker)UpdateNumberOfVirtualServersChecked);
        }

        /// <summary>
        /// Writes the checked count into the label, raises SelectionChanged and re-enables Next on
        /// the current step.
        /// </summary>
        private void UpdateNumberOfVirtualServersChecked()
        {
            labelSelectedVirtualServersCount.Text = _labelSelectedVirtualServerText +
                                                    NumberOfVirtualServersChecked.ToString();
            RaiseSelectionChanged();

            _manager.CurrentStep.NextEnabled = true;
            // With the SPO Migration API and not on-premise-as-online, this panel moves the wizard
            // itself: it goes forward if the Next flag is set, otherwise back, and then clears the
            // flag it acted on.
            if (_reader.InfoStore.IsSpoMigrationApiSupported && !_reader.InfoStore.IsOnPremiseAsOnline)
            {
                if (_manager.isNextButtonClicked == true)
                {
                    _manager.ProceedToNextStep();
                    _manager.isNextButtonClicked = false;
                }
                else
                {
                    _manager.ReturnToPreviousStep();
                    _manager.isBackButtonClicked = false;
                }
            }
        }

        private void listViewVirtualServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Flips the checkbox of each row whose server is in the valid list; every flip goes
        /// through OnVirtualServerItemCheck.
        /// </summary>
        private void buttonReverseVirtualerversSelection_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<ListViewItem, VirtualServer> pair in _listViewItemToVirtualServer)
            {
                ListViewItem listViewItem = pair.Key;
                VirtualServer virtualServer = pair.Value;
                if (_validVirtualServers.Contains(virtualServer))
                {
                    listViewItem.Checked = !listViewItem.Checked;
                }
            }
        }

        private void buttonUpdateVirtualServer_Click(object sender, EventArgs e)
        {
            UpdateSelectedVirtualServer();
        }

        /// <summary>
        /// Saves the URL typed for the selected row and starts a background connection test. In
        /// WebApplication mode the combo box is always read; otherwise whichever URL control is
        /// visible is used.
        /// </summary>
        private void UpdateSelectedVirtualServer()
        {
            if (_selectedVirtualServerLvi != null)
            {
                VirtualServer virtualServer = _listViewItemToVirtualServer[_selectedVirtualServerLvi];

                string vsUrl;
                if (_reader.InfoStore.InfoStoreType == InfoStoreType.WebApplication)
                {
                    vsUrl = cmboVirtualServerUrl.Text.Trim();
                }
                else
                {
                    vsUrl = cmboVirtualServerUrl.Visible
                                ? cmboVirtualServerUrl.Text.Trim()
                                : textBoxVirtualServerUrl.Text.Trim();
                }

                if ((virtualServer != null) && (virtualServer.Url != null) && (virtualServer.Url.Trim() != vsUrl))
                {
                    virtualServer.Url = vsUrl;
                    _selectedVirtualServerLvi.SubItems[1].Text = virtualServer.Url;
                    if (!_isAnyVirtualServerModified)
                    {
                        _isAnyVirtualServerModified = true;
                    }
                    RaiseUpdateVirtualServerStarted();
                    // The server object goes to DoWork as its argument; the started event comes
                    // first, so listeners see it before any result.
                    backgroundWorker1.RunWorkerAsync(virtualServer);
                }
            }
        }

        public event EventHandler UpdateVirtualServerStarted;

        protected void RaiseUpdateVirtualServerStarted()
        {
            if (UpdateVirtualServerStarted != null)
            {
                UpdateVirtualServerStarted(this, EventArgs.Empty);
            }
        }

        public event EventHandler UpdateVirtualServerFinished;

        protected void RaiseUpdateVirtualServerFinished()
        {
            if (UpdateVirtualServerFinished != null)
            {
                UpdateVirtualServerFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Marshals to the UI thread with a synchronous Invoke, because CheckedItems has to be read
        /// there and the count is returned to the caller.
        /// </summary>
        private int GetNumberOfVirtualServersChecked()
        {
            if (InvokeRequired)
            {
                return (int)Invoke((Talnelio.Common.Func<int>)GetNumberOfVirtualServersChecked);
            }
            return listViewVirtualServers.CheckedItems.Count;
        }

        public int NumberOfVirtualServersChecked
        {
            get
            {
                return GetNumberOfVirtualServersChecked();
            }
        }

        /// <summary>
        /// Loads the selected row into the edit group, or clears and disables the group when
        /// nothing is selected. The list allows one selection only, so SelectedItems[0] is the
        /// whole selection.
        /// </summary>
        public void UpdateDisplay()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)UpdateDisplay);
                return;
            }

            cmboVirtualServerUrl.Enabled = true;
            textBoxVirtualServerUrl.Enabled = true;

            if (listViewVirtualServers.SelectedItems.Count == 0)
            {
                buttonUpdateVirtualServer.Enabled = false;
                cmboVirtualServerUrl.Enabled = false;
                cmboVirtualServerUrl.Text = string.Empty;
                textBoxVirtualServerUrl.Enabled = false;
                textBoxVirtualServerUrl.Text = string.Empty;
                textBoxVirtualServerName.Text = string.Empty;
                return;
            }

            _selectedVirtualServerLvi = listViewVirtualServers.SelectedItems[0];
            VirtualServer virtualServer = _listViewItemToVirtualServer[_selectedVirtualServerLvi];
            bool isValidVirtualServer = _validVirtualServers.Contains(virtualServer);
            buttonUpdateVirtualServer.Enabled = isValidVirtualServer;
            textBoxVirtualServerName.Text = virtualServer.Name;
            cmboVirtualServerUrl.Text = virtualServer.Url;
            textBoxVirtualServerUrl.Text = virtualServer.Url;
            // Both URL controls and the Update button can be edited only when the server is in the
            // valid list.
            textBoxVirtualServerUrl.Enabled = cmboVirtualServerUrl.Enabled = isValidVirtualServer;
            if (cmboVirtualServerUrl.Enabled)
            {
                // The combo's drop-down list is rebuilt from this server's alternate URLs every
                // time a row is selected.
                cmboVirtualServerUrl.Items.Clear();
                if (virtualServer.AlternateUrls != null)
                {
                    foreach (string alternateUrl in virtualServer.AlternateUrls)
                    {
                        cmboVirtualServerUrl.Items.Add(alternateUrl);
                    }
                }
            }
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            VirtualServer virtualServer = (VirtualServer)e.Argument;
            try
            {
                Uri uri = new Uri(virtualServer.Url);
                virtualServer.IsBroken = !NetworkValidation.CanCreateTcpConnection(uri.Host, uri.Port);
            }
            catch (UriFormatException)
            {
                virtualServer.IsBroken = true;
            }
            // Finds the row by reference identity and returns it as the result, so the completion
            // handler can update that row.
            foreach (KeyValuePair<ListViewItem, VirtualServer> pair in _listViewItemToVirtualServer)
            {
                if (ReferenceEquals(pair.Value, virtualServer))
                {
                    e.Result = pair.Key;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on the thread that started the worker, here the UI thread. A broken server is
        /// unchecked, greyed out and recounted, then reported with a message; a working one is
        /// shown in black again. The finished event follows in both cases.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ListViewItem lvi = e.Result as ListViewItem;
            if (lvi == null)
            {
                return;
            }
            VirtualServer virtualServer = _listViewItemToVirtualServer[lvi];
            if (virtualServer.IsBroken)
            {
                lvi.Checked = false;
                lvi.ForeColor = Color.Gray;
                labelSelectedVirtualServersCount.Text = _labelSelectedVirtualServerText +
                                                        NumberOfVirtualServersChecked.ToString();
                RaiseSelectionChanged();
            }
            else
            {
                lvi.ForeColor = Color.Black;
            }
            if (virtualServer.IsBroken)
            {
                MessageBoxManager.Instance.Show(this, "Connection.FailedEstablishTCP", _itemTypeText);
            }
            RaiseUpdateVirtualServerFinished();
        }
    }
}
