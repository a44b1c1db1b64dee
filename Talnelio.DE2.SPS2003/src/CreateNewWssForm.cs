/*
 * A fixed dialog that gathers settings for a new WSS site, or shows those of an existing one,
 * through one embedded CreateNewSitePanel. A constructor picks the site type from the parent,
 * passes it to the panel and fills in defaults or the site's current values. The read-only
 * properties pass the panel's values through once the dialog closes. Closing with OK runs the
 * panel's validation first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.Common.Security;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.SPS2003
{
	public class CreateNewWssForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private CreateNewSitePanel panelCreateSite;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private readonly CompositeInfoItem _target;
		private readonly Type _siteType;

		public CreateNewWssForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// A virtual server parent gets a root site type, and any other parent gets an ordinary
		/// site type.
		/// </summary>
		public CreateNewWssForm(CompositeInfoItem target)
		{
			if (target == null)
				throw new NullReferenceException("target");

			_target = target;
			if (target is SPS2003VirtualServer)
				_siteType = typeof(SPS2003RootWss);
			else
				_siteType = typeof(SPS2003Wss);

			InitializeComponent();
			panelCreateSite.SetDetails(_target, _siteType);
			panelCreateSite.Title = "New Site";
			// The default URL is the parent URL, then "sites" plus a separator for a virtual
			// server only, then the title; with Url "U" and separator "/" on a virtual server this
			// gives "U/sites/New Site".
			panelCreateSite.NewSiteUrl = target.Url + target.InfoStore.UrlSeparator + (target is SPS2003VirtualServer ? "sites" + target.InfoStore.UrlSeparator : "") + panelCreateSite.Title;
		}

		/// <summary>
		/// Opens an existing site for editing: the panel is set up against the site's parent,
		/// loaded with the site, and given its three navigation flags.
		/// </summary>
		public CreateNewWssForm(SPS2003Wss wss)
		{
			if (wss == null)
				throw new NullReferenceException("wss");
			_target = wss.Parent;
			if (_target is SPS2003VirtualServer)
				_siteType = typeof(SPS2003RootWss);
			else
				_siteType = typeof(SPS2003Wss);

			InitializeComponent();
			panelCreateSite.SetDetails(_target, _siteType);

			panelCreateSite.SetSite(wss);
			panelCreateSite.InheritNavigation = wss.InheritNavigation;
            panelCreateSite.OnQuickLaunch = wss.OnQuickLaunch;
            panelCreateSite.OnTopNavigationBar = wss.OnTopNavigationBar;
			this.Text = "Edit new site";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Validation runs only when the dialog is closing with OK. On the first error it focuses
		/// the control at fault, reports the message and cancels the close.
		/// </summary>
		void CreateNewWssForm_Closing(object sender, CancelEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;

			ErrorAtControl validation = panelCreateSite.GetErrorMessageForParams(true, true);
			if (!validation.Equals(ErrorAtControl.Empty))
			{
				validation.Control.Focus();
				MessageBoxManager.Instance.Show(this, validation.ErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}

		}
		private void OnPanelCreateSiteModified(object sender, EventArgs e)
		{
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateNewWssForm));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panelCreateSite = new CreateNewSitePanel();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(128, 209);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 20;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(224, 209);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 30;
			this.buttonCancel.Text = "Cancel";
			// 
			// panelCreateSite
			// 
			this.panelCreateSite.Description = "";
			this.panelCreateSite.Language = null;
			this.panelCreateSite.Location = new System.Drawing.Point(0, 0);
			this.panelCreateSite.Name = "panelCreateSite";
			this.panelCreateSite.NewSiteUrl = "";
			this.panelCreateSite.OwnerUser = null;
			this.panelCreateSite.Size = new System.Drawing.Size(420, 198);
			this.panelCreateSite.TabIndex = 10;
			this.panelCreateSite.Template = null;
			this.panelCreateSite.Title = "";
			this.panelCreateSite.UseUniquePermissions = false;
			this.panelCreateSite.Modified += new System.EventHandler(this.OnPanelCreateSiteModified);
			// 
			// CreateNewWssForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(420, 241);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.panelCreateSite);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateNewWssForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New WSS Site";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CreateNewWssForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		public string Title { get { return panelCreateSite.Title; } }
		public string Description { get { return panelCreateSite.Description; } }
		public bool UseUniquePermissions { get { return panelCreateSite.UseUniquePermissions; } }
		public ADUser OwnerUser { get { return panelCreateSite.OwnerUser; } }
		public SPS2003Language Language { get { return panelCreateSite.Language; } }
		public SPS2003SiteTemplate Template { get { return panelCreateSite.Template; } }
		/// <summary>
		/// When the panel reports no URL name, the title is added to the end of the panel's
		/// NewSiteUrl and written back into the panel before the value is returned.
		/// </summary>
		public string NewSiteUrl
		{
			get
			{
				if (!panelCreateSite.HasUrlName())
				{
					panelCreateSite.NewSiteUrl += panelCreateSite.Title;
				}
				return panelCreateSite.NewSiteUrl;

			}
		}

		public bool InheritNavigation
		{
			get { return panelCreateSite.InheritNavigation; }
			set { panelCreateSite.InheritNavigation = value; }
		}
		public bool OnQuickLaunch
		{
			get { return panelCreateSite.OnQuickLaunch; }
			set { panelCreateSite.OnQuickLaunch = value; }
		}

		public bool OnTopNavigationBar
		{
			get { return panelCreateSite.OnTopNavigationBar; }
			set { panelCreateSite.OnTopNavigationBar = value; }
		}

	}
}
