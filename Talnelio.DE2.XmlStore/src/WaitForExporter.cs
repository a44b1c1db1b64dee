/*
 * Shows a small modal wait window while an external exporter program runs, and closes it when that
 * program ends. Loading the form starts a background worker. The worker creates a temporary
 * results file, gets the window handle of the manager's current form and launches the exporter
 * tool with both, plus an optional spec. It then waits for the process to exit and records success
 * as exit code 0. When the worker completes, the form closes. Cancel kills the process to end the
 * wait early, and dragging the window is blocked while _allowMove is false.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Interop.WinApi;
using Talnelio.DE2.XmlStore.MessageBoxes;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// Waits for an exporter process to end while keeping the message processing of the parent.
	/// </summary>
	public class WaitForExporter : System.Windows.Forms.Form
	{
        private readonly string _genericExporterTool;
        private readonly string _exporterSpec;
        private bool _exporterSucceed;
        private string _resultsFile;
        private readonly string _title;
        private readonly InfoStoreVisualManager _manager;
        /// <summary>
        /// Created once with the form. RunExporter starts it and the Cancel handler kills it, so
        /// both work on this same instance.
        /// </summary>
        private readonly Process _process = new Process();
		private bool _allowMove = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private ProgressBar progressBar1;
        private Button cmdCancelExporter;


		public WaitForExporter(string title, InfoStoreVisualManager manager, string genericExporterTool, string exporterSpec)
		{
			InitializeComponent();

            Text = Branding.ProductName;

            _title = title;
            _manager = manager;
            _genericExporterTool = genericExporterTool;
            _exporterSpec = exporterSpec;
		}

		/// <summary>
		/// On WM_MOVING, lParam points to the rectangle Windows is about to use. Writing the
		/// current bounds back into it keeps the window where it is.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (!_allowMove && m.Msg == (int)WindowsMessages.WM_MOVING )
			{
				RECT r = (RECT)m.GetLParam(typeof (RECT));
				r.left = Left;
				r.top = Top;
				r.right = Right;
				r.bottom  = Bottom;

				Marshal.StructureToPtr(r, m.LParam, true);
			}
			base.WndProc (ref m);
		}

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            RunExporter();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker was started from the UI thread, so this runs there. Closing the form ends
            // the caller's ShowDialog, after which it can read ResultsFile and ExporterSucceed.
            Close();
        }

        /// <summary>
        /// Runs the exporter.
        /// </summary>
        private void RunExporter()
        {
            // GetTempFileName creates an empty file and returns its path. The exporter gets this
            // path through -r, and callers read it back through ResultsFile.
            _resultsFile = System.IO.Path.GetTempFileName();

            IntPtr hWnd = GetCurrentFormHandle();
            ProcessStartInfo startInfo;
            if (string.IsNullOrEmpty(_exporterSpec))
            {
                // Without a spec, the tool gets only the results path and the parent window
                // handle. For example: -r "C:\Temp\tmp1A.tmp" -p "1234".
                startInfo = new ProcessStartInfo(_genericExporterTool,
                                                      string.Format("-r \"{0}\" -p \"{1}\"", _resultsFile, hWnd));
            }
            else
            {
                // Quotes inside the spec become \" so the spec stays one quoted argument. For
                // example, a"b is passed as -s "a\"b".
                startInfo = new ProcessStartInfo(_genericExporterTool,
                                                      string.Format("-r \"{0}\" -p \"{1}\" -s \"{2}\"", _resultsFile, hWnd, _exporterSpec.Replace("\"", "\\\"")));
            }
            

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = false;
            // The tool runs with its own folder as the working directory, so relative paths it
            // uses resolve next to it.
            startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(_genericExporterTool);
            _process.StartInfo = startInfo;

            // WaitForExit blocks only the worker thread; Cancel kills the process to end the wait.
            // The exporter ends with 0 only when its export succeeded.
            if (_process.Start())
            {
                _process.WaitForExit();
                _exporterSucceed = _process.ExitCode == 0;
            }
            else
            {
                // This runs when Start returns false. The message box text includes the store's
                // GetExporterError.
                Log.WriteLine(LogLevel.Error, this, "Could not create {0} exporter", _title);

                MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm
                            , "Could not create " + _title + " Exporter:\r\n"
                            + ((XmlInfoStore)_manager.InfoStore).GetExporterError
                            , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                _exporterSucceed = false;
            }
        }

        /// <summary>
        /// Gets the handle to current form, ensuring that the thread doesn't hang waiting 
        /// for a message from the exporter. If it does, we won't see the wait screen.
        /// </summary>
        /// <returns></returns>
        private delegate IntPtr DelegateGetHandle();
        /// <summary>
        /// When called off the current form's thread, this re-invokes itself on that thread. It
        /// then does the same for this form's thread. Handle is read only on the thread that owns
        /// the control.
        /// </summary>
        private IntPtr GetCurrentFormHandle()
        {
            if (_manager.VisualContainer.CurrentForm.InvokeRequired)
            {
                return (IntPtr)_manager.VisualContainer.CurrentForm.Invoke(
                    new DelegateGetHandle(GetCurrentFormHandle));
            }
            else
            {
                if (InvokeRequired)
                {
                    return (IntPtr)Invoke(new DelegateGetHandle(GetCurrentFormHandle));
                }
                else
                {
                    return _manager.VisualContainer.CurrentForm.Handle;
                }
            }
        }

        public string ResultsFile
        {
            get { return _resultsFile; }
            set { _resultsFile = value; }
        }

        public bool ExporterSucceed
        {
            get { return _exporterSucceed; }
            set { _exporterSucceed = value; }
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.cmdCancelExporter = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(260, 37);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please wait for the Exporter to finish its work before continue.";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 49);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(260, 15);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // cmdCancelExporter
            // 
            this.cmdCancelExporter.Location = new System.Drawing.Point(197, 79);
            this.cmdCancelExporter.Name = "cmdCancelExporter";
            this.cmdCancelExporter.Size = new System.Drawing.Size(75, 23);
            this.cmdCancelExporter.TabIndex = 2;
            this.cmdCancelExporter.Text = "&Cancel";
            this.cmdCancelExporter.UseVisualStyleBackColor = true;
            this.cmdCancelExporter.Click += new System.EventHandler(this.cmdCancelExporter_Click);
            // 
            // WaitForExporter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 114);
            this.ControlBox = false;
            this.Controls.Add(this.cmdCancelExporter);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForExporter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WaitForExporter";
            this.Load += new System.EventHandler(this.WaitForExporter_Load);
            this.ResumeLayout(false);

		}
		#endregion

        private void WaitForExporter_Load(object sender, EventArgs e)
        {
            // The process is started by the worker, not by the constructor, so it runs only once
            // the dialog is loading.
            backgroundWorker1.RunWorkerAsync();
        }

        private void cmdCancelExporter_Click(object sender, EventArgs e)
        {
            // Killing the process makes WaitForExit return in the worker, which then completes and
            // closes the form. Any exception from HasExited or Kill is ignored.
            try
            {
                if (_process != null)
                {
                    if (!_process.HasExited)
                    {
                        _process.Kill();
                    }
                }
            }
            catch
            {}
        }
	}
}
