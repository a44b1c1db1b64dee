/*
 * Runs a one-off refresh of the project's users and groups on a background worker as soon as the
 * form is built, then shows the counts in a grid and a link to an HTML report. The worker reads
 * the last sync time from SecurityInfo.xml in the project folder and asks the directory service
 * for the delta since then. It applies deletions before additions to the info store's security
 * data and records each name in the shared report details. It then writes the new sync time back
 * and builds the report. Progress callbacks drive the bar and status label, and the completion
 * handler fills the grid on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Security;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Talnelio.DE2.BusinessLogic.Reports;

namespace Talnelio.DE2.SPS2003
{
    public class RefreshUsersForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set true only after the sync file has been saved, and copied into the report details; a
        /// missing sync file or an exception leaves it false.
        /// </summary>
        private bool success = false;
        /// <summary>
        /// Filled by the worker thread and read by the completion handler, which runs only after
        /// DoWork has returned, so the two never touch it at the same time.
        /// </summary>
        private RefreshUserAndGroupReportDetails _reportDetails;
        private readonly InfoStore _infoStore;
        private IContainer components;
        private Button buttonCancel;
        private BackgroundWorker backgroundWorker1;
        private ProgressBar progressBar1;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn colEntityType;
        private DataGridViewTextBoxColumn colAdded;
        private DataGridViewTextBoxColumn colRemoved;
        private DataGridViewTextBoxColumn colRestored;
        private Label labelMessage;
        private Label FilePathNameLabel;
        private LinkLabel FilePathLinkLabel;
        /// <summary>
        /// Source name passed to the log when the completion handler writes the worker's result.
        /// </summary>
        private string LogName = "RefreshUserForm";

        /// <summary>
        /// The refresh starts here with no user action, so _reportDetails and _infoStore must be
        /// assigned before RunWorkerAsync, because DoWork reads both at once.
        /// </summary>
        public RefreshUsersForm(InfoStore infoStore)
        {
            InitializeComponent();  
            _reportDetails = new RefreshUserAndGroupReportDetails();
            Icon = Branding.WindowsIcon;
            _infoStore = infoStore;
            this.progressBar1.Visible = true;
            backgroundWorker1.RunWorkerAsync();
            this.dataGridView1.Visible = false;
        }

        /// <summary>
        /// Reports progress 10, 50, 70 and 100 against a bar maximum of 120, so a finished delta
        /// shows about 83% until the completion handler sets 120. Every exit path still writes a
        /// report of whatever _reportDetails holds, even when no sync file exists.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            var infostatusMessage = string.Format("Getting Users and Groups from service ..");
            int iPos = 0;

            // -1 is not a percentage; the progress handler takes it to mean switch the bar to
            // marquee while the first step runs.
            this.backgroundWorker1.ReportProgress(-1);
            _reportDetails.StartTime = DateTime.Now;

            try
            {
                using (var reader = _infoStore.CreateReader() as SPSReader)
                {
                    this.backgroundWorker1.ReportProgress(10, infostatusMessage);
                    var projectDirectory = _infoStore.InfoProject.ProjectFolder;
                    var filename = "SecurityInfo.xml";
                    var fullPath = Path.Combine(projectDirectory, filename);
                    // Overwritten from the file below; this value is used only if the file exists.
                    var syncdate = DateTime.Now;

                    if (File.Exists(fullPath))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(fullPath);
                        var lastsyncNode = xmlDoc.SelectSingleNode("/Data/LastSyncDateTime");
                        // Parsed with the current culture, which matches the DateTime.ToString
                        // format written back at the end of a run, then converted to UTC before
                        // the service call.
                        syncdate = Convert.ToDateTime(lastsyncNode.InnerText);
                        syncdate = syncdate.ToUniversalTime();

                        var siteUrl = ((SPS2003VirtualServer)_infoStore.FirstRoot).ServerName;
                        var newSyncTime = DateTime.Now;

                        infostatusMessage = string.Format("Getting  Users and Groups delta, Lastsync : {0}", syncdate);
                        this.backgroundWorker1.ReportProgress(50, infostatusMessage);
                        var usersAndGroups = O365ADServiceClient.ReadFromService(x => x.GetDeltaEntities(siteUrl, syncdate), true).ToList();

                        infostatusMessage = string.Format("Successfully retrived Users and Groups delta");
                        this.backgroundWorker1.ReportProgress(70, infostatusMessage);

                        // Entities flagged IsDeleted go down the removal path and every other
                        // entity goes down the add path, so each entity of the delta is handled
                        // exactly once.
                        var removedEntities = usersAndGroups.Where(x => x.IsDeleted).ToList();
                        var modEntities = ConvertToDeployerEntityObject(usersAndGroups.Except(removedEntities).ToList());
                        //need to process removed entities first
                        foreach (var iProvider in ConvertToDeployerEntityObject(removedEntities))
                        {
                            var securityEntity = iProvider as Talnelio.Common.Security.SecurityEntity;
                            if (securityEntity != null)
                            {
                                try
                                {
                                    _infoStore.InfoStoreSecurity.RemoveEntity(securityEntity);
                                    // The Sid is kept in DeletedUsers so that a later delta which
                                    // returns it can be counted as restored rather than added. If
                                    // RemoveEntity throws, the Sid is not recorded and the name is
                                    // not counted.
                                    _infoStore.InfoStoreSecurity.DeletedUsers.Add(iProvider.Sid);
                                                                      
                                    if (iProvider.IsGroup)
                                    {
                                        _reportDetails.DeletedGroups.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                    }
                                    else
                                    {   
                                        _reportDetails.DeletedUsers.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                    }
                                }
                                catch
                                {
                                    Log.WriteLine(LogLevel.Warning, "Could not remove security entity.");
                                }
                            }
                        }
                        foreach (var iProvider in modEntities)
                        {
                            // A Sid removed earlier and now back, for example one deleted in the
                            // previous run, is taken off DeletedUsers and counted as restored. In
                            // both cases the entity is still passed to AddEntity below.
                            if (_infoStore.InfoStoreSecurity.DeletedUsers.Contains(iProvider.Sid))
                            {
                                _infoStore.InfoStoreSecurity.DeletedUsers.Remove(iProvider.Sid);
                                if (iProvider.IsGroup)
                                {
                                    _reportDetails.RestoredGroups.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                }
                                else
                                {
                                    _reportDetails.RestoredUsers.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                }
                            }
                            else
                            {
                                if (iProvider.IsGroup)
                                {
                                    _reportDetails.AddedGroups.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                }
                                else
                                {
                                    _reportDetails.AddedUsers.Add(iProvider.Name + " (" + iProvider.DisplayName + ")");
                                }
                            }

                            var securityEntity = iProvider as Talnelio.Common.Security.SecurityEntity;
                            if (securityEntity != null)
                            {
                                try
                                {
                                    _infoStore.InfoStoreSecurity.AddEntity(securityEntity);
                                }
                                catch
                                {
                                    Log.WriteLine(LogLevel.Warning, "Could not add security entity.");
                                }
                            }
                        }

                        // The new sync time is taken before the delta query, so changes made during
                        // this run are included in the next delta.
                        lastsyncNode.InnerText = newSyncTime.ToString();

                        // The file is saved only after every entity has been processed, so an
                        // exception thrown earlier leaves the old sync time in place.
                        xmlDoc.Save(fullPath);
                        success = true;
                        _reportDetails.success = this.success;
                        _reportDetails.EndTime = DateTime.Now;

                        infostatusMessage = "User refresh Completed ..";
                        this.backgroundWorker1.ReportProgress(100, infostatusMessage);

                        // This text becomes the worker result that the completion handler logs;
                        // the counts are the sizes of the six lists in _reportDetails.
                        e.Result = string.Format("ACL Refresh Update: \nAdded User: {0} \nRemoved User: {1} \nRestored User: {2} \nAdded Group: {3} \nRemoved Group: {4} \nRestored Group: {5}",
                                                 _reportDetails.AddedUsers.Count,
                                                 _reportDetails.DeletedUsers.Count,
                                                 _reportDetails.RestoredUsers.Count,
                                                 _reportDetails.AddedGroups.Count,
                                                 _reportDetails.DeletedGroups.Count,
                                                 _reportDetails.RestoredGroups.Count);
                    }
                    else
                    {
                        e.Result = string.Format("Could not refresh User and group Last sync date not found.");
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure in reading, querying or saving ends up here as text, and the counts
                // gathered up to that point still go into the report.
                e.Result = exc.Message + "\r\nLine: " + iPos.ToString();
            }

            string reportsDestination = Path.Combine(this._infoStore.InfoProject.ProjectFolder, "Reports");
            if (!Directory.Exists(reportsDestination))
            {
                try
                {
                    Directory.CreateDirectory(reportsDestination);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating Reports subdirectory", ex);
                    // Returning here skips the report, so the link label stays empty.
                    return;
                }
            }
            RefreshUserAndGroupReport rpt = new RefreshUserAndGroupReport(reportsDestination);
            rpt.CreateUserAndGroupRefreshReport(this._reportDetails);
            // DoWork runs off the UI thread, so the label is set through Invoke. The text is the
            // report path that the double-click handler opens.
            if (FilePathLinkLabel.InvokeRequired)
            {
                FilePathLinkLabel.Invoke((MethodInvoker)delegate {
                    FilePathLinkLabel.Text = rpt?._htmlACLRefreshReport;
                });
            }
        }

        /// <summary>
        /// Maps each service entity to a group or a user object, keeping list order. The ADGroup
        /// constructor takes Name before DisplayName, but the ADUser constructor takes DisplayName
        /// before Name, so the argument order must follow each constructor.
        /// </summary>
        private static List<IADSecurityEntity> ConvertToDeployerEntityObject(List<DeltaSecurityEntity> UsersAndGroups)
        {
            return UsersAndGroups.ConvertAll(ent =>
            {
                IADSecurityEntity iProvider;
                if (ent.IsGroup)
                {
                    iProvider = new ADGroup(ent.Name,
                                            ent.DisplayName,
                                            ent.Description,
                                            ent.Sid,
                                            ent.Email,
                                            true);
                }
                else
                {
                    iProvider = new ADUser(ent.DisplayName,
                                            ent.Name,
                                            ent.Sid,
                                            ent.Email,
                                            true);
                }
                return iProvider;
            });
        }

        /// <summary>
        /// Runs on the UI thread. -1 selects marquee; any other value sets a continuous bar to that
        /// percentage, and the label changes only when a message was passed.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == -1)
            {
                this.progressBar1.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                this.progressBar1.Style = ProgressBarStyle.Continuous;
                this.progressBar1.Value = e.ProgressPercentage;

                if (e.UserState != null)
                {
                    this.labelMessage.Text = e.UserState.ToString();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread once DoWork has returned, whatever the outcome. It forces the bar
        /// to its maximum of 120 and adds one Users row and one Groups row in Added, Removed and
        /// Restored column order.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.Value = 120;

            dataGridView1.Rows.Add(new object[] { "Users", _reportDetails.AddedUsers.Count, _reportDetails.DeletedUsers.Count, _reportDetails.RestoredUsers.Count });
            dataGridView1.Rows.Add(new object[] { "Groups", _reportDetails.AddedGroups.Count, _reportDetails.DeletedGroups.Count, _reportDetails.RestoredGroups.Count });
            dataGridView1.Visible = true;
            // Result is null if the worker returned early after failing to create the Reports
            // folder, and cannot be read if the worker threw.
            if (e.Error != null)
            {
                Log.WriteLine(LogLevel.Warning, LogName, e.Error.Message);
            }
            else if (e.Result != null)
            {
                // The summary is logged at Warning level even on success.
                Log.WriteLine(LogLevel.Warning, LogName, e.Result.ToString());
            }
        }

        /// <summary>
        /// Also attached to Click, so a single click opens Explorer at the report path shown in the
        /// label.
        /// </summary>
        private void FilePathLinkLabel_DoubleClick(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer", this.FilePathLinkLabel.Text);
        }

        /// <summary>
        /// Disposes the designer components container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bar maximum is 120 to match the value set on completion. The grid is disabled, so it
        /// only displays the two rows. The Close button is the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.colEntityType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colAdded = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRemoved = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRestored = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.labelMessage = new System.Windows.Forms.Label();
            this.FilePathNameLabel = new System.Windows.Forms.Label();
            this.FilePathLinkLabel = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(333, 144);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(12, 40);
            this.progressBar1.Maximum = 120;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(396, 12);
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colEntityType,
            this.colAdded,
            this.colRemoved,
            this.colRestored});
            this.dataGridView1.Enabled = false;
            this.dataGridView1.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.dataGridView1.Location = new System.Drawing.Point(12, 105);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(310, 67);
            this.dataGridView1.TabIndex = 6;
            // 
            // colEntityType
            // 
            this.colEntityType.HeaderText = "";
            this.colEntityType.Name = "colEntityType";
            // 
            // colAdded
            // 
            this.colAdded.HeaderText = "Added";
            this.colAdded.Name = "colAdded";
            // 
            // colRemoved
            // 
            this.colRemoved.HeaderText = "Removed";
            this.colRemoved.Name = "colRemoved";
            // 
            // colRestored
            // 
            this.colRestored.HeaderText = "Restored";
            this.colRestored.Name = "colRestored";
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(15, 78);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(0, 13);
            this.labelMessage.TabIndex = 7;
            // 
            // FilePathNameLabel
            // 
            this.FilePathNameLabel.AutoSize = true;
            this.FilePathNameLabel.Location = new System.Drawing.Point(9, 190);
            this.FilePathNameLabel.Name = "FilePathNameLabel";
            this.FilePathNameLabel.Size = new System.Drawing.Size(86, 13);
            this.FilePathNameLabel.TabIndex = 8;
            this.FilePathNameLabel.Text = "Report File Path:";
            // 
            // FilePathLinkLabel
            // 
            this.FilePathLinkLabel.AutoSize = true;
            this.FilePathLinkLabel.Location = new System.Drawing.Point(94, 190);
            this.FilePathLinkLabel.MaximumSize = new System.Drawing.Size(325, 0);
            this.FilePathLinkLabel.Name = "FilePathLinkLabel";
            this.FilePathLinkLabel.Size = new System.Drawing.Size(0, 13);
            this.FilePathLinkLabel.TabIndex = 9;
            this.FilePathLinkLabel.Click += new System.EventHandler(this.FilePathLinkLabel_DoubleClick);
            this.FilePathLinkLabel.DoubleClick += new System.EventHandler(this.FilePathLinkLabel_DoubleClick);
            // 
            // RefreshUsersForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(420, 231);
            this.Controls.Add(this.FilePathLinkLabel);
            this.Controls.Add(this.FilePathNameLabel);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RefreshUsersForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Refresh Users & Groups";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
