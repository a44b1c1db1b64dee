/*
 * A Windows Forms panel that gathers the settings for a site to be created under a virtual server
 * or a parent site: URL pieces, title, description, owner, language, template, unique permissions
 * and navigation flags. A constructor or SetDetails fixes the target and its virtual server,
 * SetSite can bind a site that already exists in the model, and SetSiteType then rebuilds the
 * controls through UpdatePanel. UpdatePanel fills the language list, splits the site URL with
 * GetUrlParts and lays out the URL controls, while a language change repopulates the template
 * list. Most control handlers end in RaiseModified, which stays silent while the _updating flag
 * marks a programmatic refresh. The GetErrorMessageForParams overloads apply the input rules in a
 * fixed order and return the first failure paired with the control to focus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;


using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using System.Windows.Forms.Design;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// The child controls hold most of the user input; the fields below keep the target, the chosen
	/// site type, the site being edited and the URL parts parsed from its address.
	/// </summary>
	public class CreateNewSitePanel : Panel
	{
		private System.ComponentModel.Container components = null;
		private Label labelUrl;
		private Label labelTitle;
		private Label labelDescription;
		private Label labelOwner;
		private Label labelLanguage;
		private Label labelTemplate;
		private TextBox textBoxUrlName;
		private TextBox textBoxTitle;
		private TextBox textBoxDescription;
		private ComboBox comboBoxLanguage;
		private ComboBox comboBoxTemplate;
		private ComboBox comboBoxUrlPath;
		private Label labelSiteUrl;
		private TextBox textBoxOwner;
		private Button buttonSelectOwner;
		private CheckBox checkBoxUseUniquePermissions;
		private CheckBox checkBoxQuickLaunchNavigation;
		private CheckBox checkBoxTopLinkBarNavigation;
		private CheckBox checkBoxInheritNavagation;
		/// <summary>
		/// Written by GetUrlParts (through UpdateUrlControls) and read by GetUrlText when
		/// NewSiteUrl is built, with trailing slashes already trimmed.
		/// </summary>
		private string _serverUrl;
		/// <summary>
		/// Set from the parsed URL in UpdateUrlControls and replaced by the user's choice in
		/// OnUrlPathSelection; null or an Exclusion prefix changes how GetUrlText builds the
		/// address.
		/// </summary>
		private Prefix _includePath;
		/// <summary>
		/// Only assigned for SPS2003Site or SPS2003VirtualServer targets; any other target leaves
		/// the previous value, which may be null.
		/// </summary>
		private CompositeInfoItem _target;
		/// <summary>
		/// Null disables the whole panel in UpdatePanel; SetSiteType only stores strict subclasses
		/// of SPS2003Site.
		/// </summary>
		private Type _siteType;
		private SPS2003Site _site;
		private SPS2003VirtualServer _virtualServer;
		/// <summary>
		/// Last combo index handled by OnLanguageSelected; starting at -1 makes the first real
		/// selection rebuild the templates.
		/// </summary>
		private int _languageIndex = -1;
		/// <summary>
		/// Maps language combo positions to language objects; filled once, in insertion order, when
		/// the combo is still empty, and read by the Language property and GetLanguageIndex.
		/// </summary>
		private readonly Dictionary<int, SPS2003Language> _indexToLanguage = new Dictionary<int, SPS2003Language>();
		/// <summary>
		/// When false, UpdateTemplatesCombo skips templates that have no auto-created document
		/// library.
		/// </summary>
		private readonly bool _displaySitesWithNoLists = true;

		/// <summary>
		/// True while code, not the user, changes controls, so RaiseModified does not fire
		/// Modified.
		/// </summary>
		private bool _updating;
		private ADUser _owner;
		

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		


		/// <summary>
		/// Positions and widths set here are starting values: UpdateUrlControls later moves and
		/// resizes the site URL label, the URL path combo and the URL name box, and
		/// OnUrlPathSelection changes the name box MaxLength.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelUrl = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelDescription = new System.Windows.Forms.Label();
			this.labelOwner = new System.Windows.Forms.Label();
			this.labelLanguage = new System.Windows.Forms.Label();
			this.labelTemplate = new System.Windows.Forms.Label();
			this.textBoxUrlName = new System.Windows.Forms.TextBox();
			this.textBoxTitle = new System.Windows.Forms.TextBox();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
			this.comboBoxTemplate = new System.Windows.Forms.ComboBox();
			this.comboBoxUrlPath = new System.Windows.Forms.ComboBox();
			this.labelSiteUrl = new System.Windows.Forms.Label();
			this.checkBoxUseUniquePermissions = new System.Windows.Forms.CheckBox();
			this.textBoxOwner = new System.Windows.Forms.TextBox();
			this.buttonSelectOwner = new System.Windows.Forms.Button();
			this.checkBoxQuickLaunchNavigation = new System.Windows.Forms.CheckBox();
			this.checkBoxTopLinkBarNavigation = new System.Windows.Forms.CheckBox();
			this.checkBoxInheritNavagation = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelUrl
			// 
			this.labelUrl.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelUrl.Location = new System.Drawing.Point(0, 59);
			this.labelUrl.Name = "labelUrl";
			this.labelUrl.Size = new System.Drawing.Size(32, 13);
			this.labelUrl.TabIndex = 0;
			this.labelUrl.Text = "&URL:";
			this.labelUrl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelTitle
			// 
			this.labelTitle.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTitle.AutoSize = true;
			this.labelTitle.Location = new System.Drawing.Point(0, 86);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(30, 13);
			this.labelTitle.TabIndex = 4;
			this.labelTitle.Text = "&Title:";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelDescription
			// 
			this.labelDescription.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelDescription.AutoSize = true;
			this.labelDescription.Location = new System.Drawing.Point(1, 108);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(63, 13);
			this.labelDescription.TabIndex = 6;
			this.labelDescription.Text = "&Description:";
			this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelOwner
			// 
			this.labelOwner.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelOwner.AutoSize = true;
			this.labelOwner.Location = new System.Drawing.Point(0, 177);
			this.labelOwner.Name = "labelOwner";
			this.labelOwner.Size = new System.Drawing.Size(41, 13);
			this.labelOwner.TabIndex = 8;
			this.labelOwner.Text = "&Owner:";
			this.labelOwner.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelLanguage
			// 
			this.labelLanguage.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelLanguage.AutoSize = true;
			this.labelLanguage.Location = new System.Drawing.Point(227, 110);
			this.labelLanguage.Name = "labelLanguage";
			this.labelLanguage.Size = new System.Drawing.Size(58, 13);
			this.labelLanguage.TabIndex = 14;
			this.labelLanguage.Text = "Lan&guage:";
			this.labelLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelTemplate
			// 
			this.labelTemplate.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTemplate.AutoSize = true;
			this.labelTemplate.Location = new System.Drawing.Point(227, 86);
			this.labelTemplate.Name = "labelTemplate";
			this.labelTemplate.Size = new System.Drawing.Size(54, 13);
			this.labelTemplate.TabIndex = 12;
			this.labelTemplate.Text = "Tem&plate:";
			this.labelTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxUrlName
			// 
			this.textBoxUrlName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.textBoxUrlName.Location = new System.Drawing.Point(230, 56);
			this.textBoxUrlName.MaxLength = 128;
			this.textBoxUrlName.Name = "textBoxUrlName";
			this.textBoxUrlName.Size = new System.Drawing.Size(10, 20);
			this.textBoxUrlName.TabIndex = 3;
			this.textBoxUrlName.Validating += new System.ComponentModel.CancelEventHandler(this.OnUrlNameValidating);
			// 
			// textBoxTitle
			// 
			this.textBoxTitle.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.textBoxTitle.Location = new System.Drawing.Point(67, 81);
			this.textBoxTitle.MaxLength = 255;
			this.textBoxTitle.Name = "textBoxTitle";
			this.textBoxTitle.Size = new System.Drawing.Size(151, 20);
			this.textBoxTitle.TabIndex = 5;
			this.textBoxTitle.Validating += new System.ComponentModel.CancelEventHandler(this.OnTitleValidating);
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.AcceptsReturn = true;
			this.textBoxDescription.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.textBoxDescription.Location = new System.Drawing.Point(67, 107);
			this.textBoxDescription.Multiline = true;
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Size = new System.Drawing.Size(151, 60);
			this.textBoxDescription.TabIndex = 7;
			this.textBoxDescription.Validating += new System.ComponentModel.CancelEventHandler(this.OnDescriptionValidating);
			// 
			// comboBoxLanguage
			// 
			this.comboBoxLanguage.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLanguage.Location = new System.Drawing.Point(287, 107);
			this.comboBoxLanguage.Name = "comboBoxLanguage";
			this.comboBoxLanguage.Size = new System.Drawing.Size(92, 21);
			this.comboBoxLanguage.TabIndex = 15;
			this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.OnLanguageSelected);
			// 
			// comboBoxTemplate
			// 
			this.comboBoxTemplate.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTemplate.DropDownWidth = 200;
			this.comboBoxTemplate.Location = new System.Drawing.Point(287, 82);
			this.comboBoxTemplate.Name = "comboBoxTemplate";
			this.comboBoxTemplate.Size = new System.Drawing.Size(92, 21);
			this.comboBoxTemplate.TabIndex = 13;
			this.comboBoxTemplate.DropDown += AdjustWidthComboBoxTemplate_DropDown;
			this.comboBoxTemplate.SelectedIndexChanged += new System.EventHandler(this.OnTemplateSelected);
			// 
			// comboBoxUrlPath
			// 
			this.comboBoxUrlPath.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxUrlPath.DisplayMember = "Name";
			this.comboBoxUrlPath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxUrlPath.Location = new System.Drawing.Point(129, 56);
			this.comboBoxUrlPath.MaxDropDownItems = 10;
			this.comboBoxUrlPath.Name = "comboBoxUrlPath";
			this.comboBoxUrlPath.Size = new System.Drawing.Size(88, 21);
			this.comboBoxUrlPath.Sorted = true;
			this.comboBoxUrlPath.TabIndex = 2;
			this.comboBoxUrlPath.SelectedIndexChanged += new System.EventHandler(this.OnUrlPathSelection);
			// 
			// labelSiteUrl
			// 
			this.labelSiteUrl.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelSiteUrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.labelSiteUrl.Location = new System.Drawing.Point(64, 59);
			this.labelSiteUrl.Name = "labelSiteUrl";
			this.labelSiteUrl.Size = new System.Drawing.Size(315, 16);
			this.labelSiteUrl.TabIndex = 1;
			// 
			// checkBoxUseUniquePermissions
			// 
			this.checkBoxUseUniquePermissions.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkBoxUseUniquePermissions.AutoSize = true;
			this.checkBoxUseUniquePermissions.Location = new System.Drawing.Point(10, 197);
			this.checkBoxUseUniquePermissions.Name = "checkBoxUseUniquePermissions";
			this.checkBoxUseUniquePermissions.Size = new System.Drawing.Size(137, 17);
			this.checkBoxUseUniquePermissions.TabIndex = 11;
			this.checkBoxUseUniquePermissions.Text = "Use unique permissions";
			this.checkBoxUseUniquePermissions.CheckedChanged += new System.EventHandler(this.checkBoxUseUniquePermissions_CheckedChanged);
			// 
			// textBoxOwner
			// 
			this.textBoxOwner.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.textBoxOwner.Enabled = false;
			this.textBoxOwner.Location = new System.Drawing.Point(67, 174);
			this.textBoxOwner.Name = "textBoxOwner";
			this.textBoxOwner.Size = new System.Drawing.Size(109, 20);
			this.textBoxOwner.TabIndex = 9;
			// 
			// buttonSelectOwner
			// 
			this.buttonSelectOwner.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonSelectOwner.Location = new System.Drawing.Point(184, 174);
			this.buttonSelectOwner.Name = "buttonSelectOwner";
			this.buttonSelectOwner.Size = new System.Drawing.Size(34, 20);
			this.buttonSelectOwner.TabIndex = 10;
			this.buttonSelectOwner.Text = "...";
			this.buttonSelectOwner.UseVisualStyleBackColor = true;
			this.buttonSelectOwner.Click += new System.EventHandler(this.button1_Click);
			// 
			// checkBoxQuickLaunchNavigation
			// 
			this.checkBoxQuickLaunchNavigation.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkBoxQuickLaunchNavigation.AutoSize = true;
			this.checkBoxQuickLaunchNavigation.Checked = true;
			this.checkBoxQuickLaunchNavigation.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxQuickLaunchNavigation.Location = new System.Drawing.Point(230, 132);
			this.checkBoxQuickLaunchNavigation.Name = "checkBoxQuickLaunchNavigation";
			this.checkBoxQuickLaunchNavigation.Size = new System.Drawing.Size(141, 17);
			this.checkBoxQuickLaunchNavigation.TabIndex = 16;
			this.checkBoxQuickLaunchNavigation.Text = "Quick launch navigation";
			this.checkBoxQuickLaunchNavigation.CheckedChanged += new System.EventHandler(this.checkBoxQuickLaunchNavigation_CheckedChanged);
			// 
			// checkBoxTopLinkBarNavigation
			// 
			this.checkBoxTopLinkBarNavigation.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkBoxTopLinkBarNavigation.AutoSize = true;
			this.checkBoxTopLinkBarNavigation.Checked = true;
			this.checkBoxTopLinkBarNavigation.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxTopLinkBarNavigation.Location = new System.Drawing.Point(231, 152);
			this.checkBoxTopLinkBarNavigation.Name = "checkBoxTopLinkBarNavigation";
			this.checkBoxTopLinkBarNavigation.Size = new System.Drawing.Size(134, 17);
			this.checkBoxTopLinkBarNavigation.TabIndex = 17;
			this.checkBoxTopLinkBarNavigation.Text = "Top link bar navigation";
			this.checkBoxTopLinkBarNavigation.CheckedChanged += new System.EventHandler(this.checkBoxTopLinkBarNavigation_CheckedChanged);
			// 
			// checkBoxInheritNavagation
			// 
			this.checkBoxInheritNavagation.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkBoxInheritNavagation.AutoSize = true;
			this.checkBoxInheritNavagation.Checked = true;
			this.checkBoxInheritNavagation.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxInheritNavagation.Location = new System.Drawing.Point(235, 170);
			this.checkBoxInheritNavagation.Name = "checkBoxInheritNavagation";
			this.checkBoxInheritNavagation.Size = new System.Drawing.Size(163, 17);
			this.checkBoxInheritNavagation.TabIndex = 18;
			this.checkBoxInheritNavagation.Text = "Inherit navigation from parent";
			this.checkBoxInheritNavagation.CheckedChanged += new System.EventHandler(this.checkBoxInheritNavagation_CheckedChanged);
			// 
			// CreateNewSitePanel
			// 
			this.ClientSize = new System.Drawing.Size(414, 289);
			this.Controls.Add(this.checkBoxQuickLaunchNavigation);
			this.Controls.Add(this.buttonSelectOwner);
			this.Controls.Add(this.checkBoxTopLinkBarNavigation);
			this.Controls.Add(this.textBoxOwner);
			this.Controls.Add(this.checkBoxInheritNavagation);
			this.Controls.Add(this.checkBoxUseUniquePermissions);
			this.Controls.Add(this.textBoxDescription);
			this.Controls.Add(this.textBoxTitle);
			this.Controls.Add(this.textBoxUrlName);
			this.Controls.Add(this.labelSiteUrl);
			this.Controls.Add(this.comboBoxUrlPath);
			this.Controls.Add(this.comboBoxTemplate);
			this.Controls.Add(this.comboBoxLanguage);
			this.Controls.Add(this.labelTemplate);
			this.Controls.Add(this.labelLanguage);
			this.Controls.Add(this.labelOwner);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelUrl);
			this.Name = "CreateNewSitePanel";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region Constructors

		
		/// <summary>
		/// Initializes a new instance of the <see cref="CreateNewSitePanel"/> class.
		/// </summary>
		public CreateNewSitePanel()
		{
			// Leaves target, virtual server and site type null, so the panel shows its designer
			// state until SetDetails is called.
			InitializeComponent();
		}

		/// <summary>
		/// A new panel it for creating SPS 2003 sites instead of <see cref="New2003PortalSiteControl"/> and
		/// <see cref="New2003WssSiteControl"/>
		/// </summary>
		public CreateNewSitePanel(CompositeInfoItem target)
			: this(target, null)
		{
		}

		/// <summary>
		/// Shows templates without document libraries by default.
		/// </summary>
		public CreateNewSitePanel(CompositeInfoItem target, Type siteType)
			: this(target, siteType, true)
		{
		}

		/// <summary>
		/// Another constructor used to pass to the control whether or not we display sites with no uploaded lists
		/// </summary>
		/// <param name="target"></param>
		/// <param name="siteType"></param>
		/// <param name="displayBlankSites"></param>
		public CreateNewSitePanel(CompositeInfoItem target, Type siteType, bool displayBlankSites)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			// Other item types are accepted but leave _target null, which later turns off the
			// target-dependent checks.
			if (target is SPS2003Site || target is SPS2003VirtualServer)
			{
				_target = target;
			}

			if (target is SPS2003VirtualServer) 
			{
				_virtualServer = (SPS2003VirtualServer)target;
			}
			else
			{
				// For a non-server target the root item is cast, so a root that is not an
				// SPS2003VirtualServer throws InvalidCastException here.
				_virtualServer = (SPS2003VirtualServer)target.RootItem;
			}
			
			_displaySitesWithNoLists = displayBlankSites;

			// Controls must exist before SetSiteType, because UpdatePanel reads and writes them;
			// forcing the update makes it run even when siteType is null and equals the initial
			// _siteType.
			InitializeComponent();
			SetSiteType(siteType, true);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Same target handling as the three-argument constructor, but keeps the existing controls
		/// and the _displaySitesWithNoLists setting.
		/// </summary>
		public void SetDetails(CompositeInfoItem target, Type siteType)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			if (target is SPS2003Site || target is SPS2003VirtualServer)
			{
				_target = target;
			}

			if (target is SPS2003VirtualServer)
			{
				_virtualServer = (SPS2003VirtualServer)target;
			}
			else
			{
				_virtualServer = (SPS2003VirtualServer)target.RootItem;
			}

			// Forced so the panel refreshes for the new target even if the site type did not
			// change.
			SetSiteType(siteType, true);
		}

		public void SetSite(SPS2003Site site)
		{
			bool force = false;
			// The refresh is forced only when a different site object arrives; passing the same
			// site again refreshes only if its type changed.
			if (!ReferenceEquals(_site, site))
			{
				_site = site;
				force = true;
			}

			// A null site clears _site but does not refresh the panel, so fields keep their values
			// until the next SetSiteType call.
			if (site != null)
			{
				if (!ReferenceEquals(_virtualServer, site.RootItem))
				{
					_virtualServer = (SPS2003VirtualServer)site.RootItem;
				}
				// The site's own runtime type drives the layout, for example SPS2003RootWss versus
				// SPS2003Wss.
				SetSiteType(site.GetType(), force);
			}
		}

		public void SetSiteType(Type siteType)
		{
			SetSiteType(siteType, false);
		}

		public void SetSiteType(Type siteType, bool forceUpdate)
		{
			// Same type without force is a no-op, which keeps repeated calls from resetting user
			// input.
			if (siteType == _siteType && !forceUpdate)
			{
				return;
			}

			// check template type
			if (siteType != null && siteType.IsSubclassOf(typeof(SPS2003Site)))
			{
				_siteType = siteType;
			}
			else
			{
				_siteType = null;
			}

			// Wraps the rebuild so selection changes made by UpdatePanel do not reach Modified
			// listeners.
			_updating = true;
			UpdatePanel();
			_updating = false;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Update all controls according to site type
		/// </summary>
		private void UpdatePanel()
		{
			// Each return path below sets the cursor back to Default.
			Cursor.Current = Cursors.WaitCursor;
			// With no bound site the user fields are wiped; with a site they are filled from it
			// further down.
			if (_site == null)
			{
				comboBoxUrlPath.SelectedItem = null;
				textBoxUrlName.Text = "";
				textBoxTitle.Text = "";
				textBoxDescription.Text = "";
				labelSiteUrl.Text = "";
				comboBoxLanguage.SelectedItem = null;
				comboBoxTemplate.SelectedItem = null;
			}
		
			if (_siteType == null)
			{
				Enabled = false;
				Cursor.Current = Cursors.Default;
				return;
			}
			Enabled = true;

			// The owner can be chosen only for a root WSS that is new or whose site still has an
			// empty Guid.
			buttonSelectOwner.Enabled = (_siteType == typeof (SPS2003RootWss) && _site == null) ||
			                            (_siteType == typeof (SPS2003RootWss) && _site != null && _site.Guid == Guid.Empty);

			// Exact type match, so subclasses of SPS2003Wss do not enable this box.
			checkBoxUseUniquePermissions.Enabled = _siteType == typeof (SPS2003Wss);

			// Navigation options are hidden for root sites and for targets in a Repository2010
			// store.
			if ((_siteType == typeof(SPS2003RootWss) || 
                (_target != null && _target.InfoStore.InfoStoreType == InfoStoreType.Repository2010)))
			{
				checkBoxInheritNavagation.Visible = checkBoxQuickLaunchNavigation.Visible = checkBoxTopLinkBarNavigation.Visible = false;
			} else
			{
			    checkBoxInheritNavagation.Visible = checkBoxQuickLaunchNavigation.Visible = checkBoxTopLinkBarNavigation.Visible = true;

			    // Under a site target, the target is cast to SPS2003Wss; if it or its root site
			    // has publishing infrastructure activated, quick launch and top link bar are
			    // unchecked and locked.
			    if (_target != null && !(_target is SPS2003VirtualServer))
			    {
                    SPS2003Site parent = ((SPS2003Wss)_target).GetRootSite() as SPS2003Site;
			        if (((SPS2003Site) _target).IsPublishingInfrastructureActivated || (parent != null && parent.IsPublishingInfrastructureActivated ))
			        {
			            checkBoxQuickLaunchNavigation.Enabled = false;
			            checkBoxQuickLaunchNavigation.Checked = false;

			            checkBoxTopLinkBarNavigation.Enabled = false;
			            checkBoxTopLinkBarNavigation.Checked = false;
			        }
			    }
			}
			

			// Area types stop here: they get no URL, language or template handling.
			if (SPS2003Area.IsOrParentOfType(_siteType))
			{
				Cursor.Current = Cursors.Default;
				return;
			}

			UpdateUrlControls(_site == null ? null : _site.Url);

			bool hasEngLanguage = false;
			string englishLanguageName = string.Empty;
			comboBoxLanguage.Enabled = true;
			// The language list is loaded from the virtual server's info store only once; later
			// refreshes just rescan the map to find the English entry.
			if (comboBoxLanguage.Items.Count == 0)
			{
				foreach (SPS2003Language language in ((SPS2003InfoStore)_virtualServer.InfoStore).LanguageCollection)
				{
					if (language.LanguageId == 0x409)
					{
						hasEngLanguage = true;
						englishLanguageName = language.Name;
					}

					// Add returns the new item's position, which becomes the key used by the
					// Language getter.
					int i = comboBoxLanguage.Items.Add(language.Name);
					_indexToLanguage.Add(i, language);
				}
			}
			else
			{
				foreach (SPS2003Language language in _indexToLanguage.Values)
				{
					if (language.LanguageId == 0x409)
					{
						hasEngLanguage = true;
						englishLanguageName = language.Name;
					}
				}
			}

			// For a new site the English entry is preferred, else the first language; the
			// selection fires OnLanguageSelected, which rebuilds the templates before the first
			// one is picked below.
			if (_site == null)
			{
				if (!hasEngLanguage)
				{
					comboBoxLanguage.SelectedItem = comboBoxLanguage.Items.Count > 0 ? comboBoxLanguage.Items[0] : null;
				}
				else
				{
					comboBoxLanguage.SelectedItem = englishLanguageName;
				}

				comboBoxTemplate.SelectedItem = comboBoxTemplate.Items.Count > 0 ? comboBoxTemplate.Items[0] : null;
			}
			else
			{
				// Language goes first because its setter rebuilds the template list; Template only
				// picks the site's template if it survived that filtering.
				Language = _site.Language;
				Template = _site.Template;
				Title = _site.Title;
				Description = _site.Description;
				// Owners whose directory entity is not an ADUser are not shown.
				if (_site.Owner != null && _site.Owner.AdEntity is ADUser)
				{
					OwnerUser = _site.Owner.AdEntity as ADUser;
				}
				// A site with a Guid already exists, so its URL name is locked; path, template,
				// language and permissions are always locked for a bound site.
				textBoxUrlName.Enabled = _site.Guid == Guid.Empty ? true : false;
				comboBoxUrlPath.Enabled = false;
				comboBoxTemplate.Enabled = false;
				comboBoxLanguage.Enabled = false;
				// The box shows the inverse of the site's InheritSecurity flag.
				checkBoxUseUniquePermissions.Checked = !_site.InheritSecurity;
				checkBoxUseUniquePermissions.Enabled = false;
				checkBoxTopLinkBarNavigation.Enabled = checkBoxQuickLaunchNavigation.Enabled =  _site.Guid == Guid.Empty ? true : false;
			}

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Update all controls related to url related data
		/// </summary>
		private void UpdateUrlControls(string url)
		{
			// Areas have no URL controls to update.
			if (SPS2003Area.IsOrParentOfType(_siteType))
			{
				return;
			}

			if (url == null)
			{
				labelSiteUrl.Text = "";
				comboBoxUrlPath.SelectedItem = null;
				textBoxUrlName.Text = "";
				return;
			}

			string name;
			// Writes straight into _serverUrl and _includePath; targetURL is null, so a non-root
			// name is just the last URL segment.
			GetUrlParts(_siteType, url, out _serverUrl, out _includePath, out name, null);
			// The name is normalised for the store's server version before trailing slashes are
			// trimmed.
			if (!string.IsNullOrEmpty(name) && _target != null) name = SPSUtils.GetValidSPSSiteName(name, _target.InfoStore.ServerVersionNumber);
			if (!string.IsNullOrEmpty(name))
			{
				name = name.TrimEnd(StringSplits.Slash);
			}

			if (_siteType == typeof(SPS2003RootWss))
			{
				// The path list is built once per panel; later calls only realign _includePath
				// with an existing list item.
				if (comboBoxUrlPath.Items.Count == 0 && _virtualServer != null)
				{
					// A server without included paths offers only the prefix parsed from the URL.
					if (_virtualServer.IncludedPaths.Length == 0 && _includePath != null)
					{
						comboBoxUrlPath.Items.Add(_includePath);
					}
					else
					{
						foreach (Prefix path in _virtualServer.IncludedPaths)
						{

							if (path.PrefixType == PrefixType.WildcardInclusion)
							{
								comboBoxUrlPath.Items.Add(path);
							}
							else
							{
								bool exists = false;
								string url1 = _virtualServer.Url.TrimEnd(StringSplits.Slash) + path.Name.TrimEnd(StringSplits.Slash);
								foreach (InfoItem item in _virtualServer.Children)
								{
									if (item is SPS2003GlobalSiteTemplate)
									{
										continue;
									}
									if (string.Compare(item.Url, url1, true) == 0)
									{
										exists = true;
										break;
									}

								}
								if (!exists)
								{
									comboBoxUrlPath.Items.Add(path);
								}
							}
						}
					}
				}
				else
				{
					// GetUrlParts may have built a fresh Prefix, so it is swapped for the list
					// item with the same name, letting the SelectedItem assignment below select an
					// object that is in the list.
					if (_includePath != null)
					{
						int index = comboBoxUrlPath.FindStringExact(_includePath.Name);
						if (index != -1)
						{
							Prefix foundPath = comboBoxUrlPath.Items[index] as Prefix;
							if (!ReferenceEquals(_includePath, foundPath))
							{
								_includePath = foundPath;
							}
						}
					}
				}
				SetLabelSiteUrlText(_serverUrl);
				comboBoxUrlPath.SelectedItem = _includePath;
				if (!string.IsNullOrEmpty(name))
				{
					textBoxUrlName.Text = name;
				}
				string urlOffset = "";
				foreach (Prefix path in _virtualServer.IncludedPaths)
				{
					if (path.Name.Length > urlOffset.Length)
					{
						urlOffset = path.Name;
					}
				}
				urlOffset = "/" + urlOffset.Trim(StringSplits.Slash) + "/";
				int currentLeft = labelSiteUrl.Left;
				int limitLeft = labelTemplate.Left;
				string text = labelSiteUrl.Text;
				int width = GetStringWidth(labelSiteUrl, text) + 5;
				while ((currentLeft + width) > limitLeft)
				{
					text = text.Substring(0, text.Length - 5) + ".../";
					width = GetStringWidth(labelSiteUrl, text) + 5;
				}
				labelSiteUrl.Text = text;
				labelSiteUrl.Width = width;
				// The path combo starts 5 pixels right of the label while its right edge stays
				// put: with an old right edge of 217 and a label ending at 150 it moves to 155 and
				// becomes 62 wide.
				comboBoxUrlPath.Location = new Point(labelSiteUrl.Bounds.Right + 5, comboBoxUrlPath.Location.Y);
				comboBoxUrlPath.Width = comboBoxUrlPath.Bounds.Right - (labelSiteUrl.Bounds.Right + 5);
				comboBoxUrlPath.Visible = comboBoxUrlPath.Enabled = true;
				// An Exclusion path needs no name, so the name box is hidden; otherwise it fills
				// the space up to the template combo's right edge.
				if (comboBoxUrlPath.SelectedItem is Prefix && ((Prefix)comboBoxUrlPath.SelectedItem).PrefixType == PrefixType.Exclusion)
				{
					textBoxUrlName.Visible = false;
				}
				else
				{
					textBoxUrlName.Visible = true;
					textBoxUrlName.Left = comboBoxUrlPath.Bounds.Right + 5;
					textBoxUrlName.Width = comboBoxTemplate.Bounds.Right - textBoxUrlName.Left;
				}
			}
			else if (_siteType == typeof(SPS2003Wss))
			{
				// A subsite shows its parent URL with one trailing slash and never uses the path
				// combo.
				SetLabelSiteUrlText(_serverUrl.TrimEnd(StringSplits.Slash) + "/");
				comboBoxUrlPath.SelectedItem = _includePath;
				// Without a name in the URL, one is derived from the current title, which needs a
				// non-null _target.
				textBoxUrlName.Text = string.IsNullOrEmpty(name) ? SPSUtils.GetValidSPSSiteName(textBoxTitle.Text, _target.InfoStore.ServerVersionNumber) : name;

				comboBoxUrlPath.Visible = comboBoxUrlPath.Enabled = false;
				if (comboBoxUrlPath.SelectedItem is Prefix && ((Prefix)comboBoxUrlPath.SelectedItem).PrefixType == PrefixType.Exclusion)
				{
					textBoxUrlName.Visible = false;
				}
				else
				{
					textBoxUrlName.Visible = true;
					textBoxUrlName.Left = labelSiteUrl.Bounds.Right + 5;
					textBoxUrlName.Width = comboBoxTemplate.Bounds.Right - textBoxUrlName.Left;
				}
			}
		}

		/// <summary>
		/// Each pass cuts five trailing characters and appends four, so the text loses one
		/// character per pass until the label, plus 5 pixels padding, ends left of the template
		/// label: a 40-character URL becomes 39 characters ending in .../ after one pass.
		/// </summary>
		private void SetLabelSiteUrlText(string text)
		{
			int currentLeft = labelSiteUrl.Left;
			int limitLeft = labelTemplate.Left;
			int width = GetStringWidth(labelSiteUrl, text) + 5;
			while ((currentLeft + width) > limitLeft)
			{
				text = text.Substring(0, text.Length - 5) + ".../";
				width = GetStringWidth(labelSiteUrl, text) + 5;
			}

			labelSiteUrl.Text = text;
			labelSiteUrl.Width = width;
		}

		/// <summary>
		/// Splits a site URL into server, included path and site name; an empty URL yields empty
		/// strings and a null prefix.
		/// </summary>
		public void GetUrlParts(Type siteType, string url, out string server, out Prefix prefix, out string name, string targetURL)
		{
			if (string.IsNullOrEmpty(url))
			{
				server = string.Empty;
				prefix = null;
				name = string.Empty;
				return;
			}

			string relativeUrl;
			if (siteType == typeof(SPS2003RootWss))
			{
				Match match = Regex.Match((url), @"(http[s]?://[^/]+/)(.*/)?(.*?$)", RegexOptions.IgnoreCase);
				if (match.Groups.Count == 4)
				{
					server = match.Groups[1].Value;
					relativeUrl = match.Groups[2].Value;
					name = match.Groups[3].Value;
				}
				else if (match.Groups.Count == 3)
				{
					server = match.Groups[1].Value;
					relativeUrl = "";
					name = match.Groups[2].Value;
				}
				else
				{
					match = Regex.Match(url, @"(http[s]?://[^/]+)", RegexOptions.IgnoreCase);
					if (match.Success)
					{
						server = match.Groups[1].Value;
						relativeUrl = string.Empty;
						name = string.Empty;
					}
					else
					{
						throw new ApplicationException(string.Format("Failed analyzing root site url {0}", url));
					}
				}
			}
			else
			{
				Match match = Regex.Match(url, @"(http[s]?://.+/)([^/]*)");
				if (match.Groups.Count != 3)
				{
					throw new ApplicationException(string.Format("Failed analyzing site url {0}", url));
				}

				server = match.Groups[1].Value;
				relativeUrl = null;
				name = match.Groups[2].Value;

				if (!string.IsNullOrEmpty(targetURL))
				{
					int targetLength = targetURL.TrimEnd('/').Length;
					int serverLength = server.TrimEnd('/').Length;
					if (targetLength != serverLength)
					{
						string offset = url.Substring(targetLength).TrimEnd('/').TrimStart('/');
						name = offset;
					}
				}
			}

			// Callers get the server without a trailing slash.
			server = server.TrimEnd(StringSplits.Slash);

			// search for included path

			prefix = null;
			if (!string.IsNullOrEmpty(relativeUrl))
			{
				relativeUrl = relativeUrl.Trim(StringSplits.Slash);
			}
			// Matches the relative part against included path names case-insensitively, ignoring
			// slashes; in the subsite branch relativeUrl is null, so no path matches and prefix
			// stays null.
			foreach (Prefix path in _virtualServer.IncludedPaths)
			{
				if (string.Compare(path.Name.Trim(StringSplits.Slash), relativeUrl, true) == 0)
				{
					prefix = path;
					break;
				}
			}

			// An unknown relative path is still given a wildcard prefix named sites/ so the URL
			// can be represented.
			if (!string.IsNullOrEmpty(relativeUrl) && prefix == null)
			{
				prefix = new Prefix();
				prefix.Name = "sites/";
				prefix.PrefixType = PrefixType.WildcardInclusion;
			}
		}

		/// <summary>
		/// Measures with the control's own font and truncates the width to whole pixels.
		/// </summary>
		private static int GetStringWidth(Control ctrl, string str)
		{
			int width;
			using (Graphics gctrl = ctrl.CreateGraphics())
			{
				width = (int)gctrl.MeasureString(str, ctrl.Font).Width;
			}
			return width;
		}

		#region Templates combo

		/// <summary>
		/// Remembers the selected template's name so the same template can be reselected after the
		/// list is rebuilt.
		/// </summary>
		private void UpdateTemplatesCombo()
		{
			string templateName = string.Empty;
			SPS2003SiteTemplate template1 = comboBoxTemplate.SelectedItem as SPS2003SiteTemplate;
			if (template1 != null)
			{
				templateName = template1.Name;
			}

			comboBoxTemplate.Items.Clear();
			// Without a site type or language the list stays empty.
			if (_siteType == null || Language == null)
			{
				return;
			}

			List<SPS2003SiteTemplate> templates;

			// WSS types start from the store's WSS templates and, for a Wss target whose root site
			// is a Wss, add that root's custom templates; other types use the portal templates.
			if (SPS2003Wss.IsOrParentOfType(_siteType))
			{
				templates = new List<SPS2003SiteTemplate>(((SPS2003InfoStore)_virtualServer.InfoStore).WssSiteTemplates);
				if (_target is SPS2003Wss)
				{
					ISPS2003RootSite parent = ((SPS2003Wss)_target).GetRootSite();
					if (parent is SPS2003Wss)
					{
						templates.AddRange(((SPS2003RootWss)parent).CustomSiteTemplates);
					}
				}
			}
			else
			{
				templates = new List<SPS2003SiteTemplate>(((SPS2003InfoStore)_virtualServer.InfoStore).PortalSiteTemplates);
			}

			comboBoxTemplate.DisplayMember = "Title";

			// Templates with these names are never offered.
			List<string> excludedTemplates = new List<string> { "SPSPERS#10", "SPSPERS#2", "SPSPERS#6", "SPSPERS#7", "SPSPERS#8", "SPSPERS#9", "GROUP#0" };

			int selectedIndex = 0;

			foreach (SPS2003SiteTemplate template in templates)
			{
				if (template.IsHidden)
				    continue;

				if (!_displaySitesWithNoLists && !HasDocumentLibraries(template))
				{
					continue;
				}

				if (template.LanguageID != Language.LanguageId)
				{
					continue;
				}

				if (excludedTemplates.Contains(template.Name))
				{
					continue;
				}

				// Under a server target these three names are left out.
				if (_target is SPS2003VirtualServer &&
					(template.Name == "BLANKINTERNET#2" || template.Name == "CMSPUBLISHING#0" || template.Name == "EDISC#1"))
				{
					continue;
				}

				if (_target != null &&
					!(_target is SPS2003VirtualServer) &&
					_target.InfoStore.InfoStoreType == InfoStoreType.RepositoryOnline &&
					template.Name == "PRODUCTCATALOG#0")
				{

					continue;
				}

				// These two names appear under a site target only when that site's template name
				// is EDISC#0.
				if (_target != null &&
					!(_target is SPS2003VirtualServer) &&
					(template.Name == "EDISC#0" || template.Name == "EDISC#1"))
				{
					if (((SPS2003Site)_target).TemplateName != "EDISC#0")
					{
						continue;
					}
				}

				comboBoxTemplate.Items.Add(template);

				if (template.Name.Equals(templateName))
				{
					selectedIndex = comboBoxTemplate.Items.Count - 1;
				}
			}

			// Falls back to the first entry when the earlier template is no longer listed.
			if (comboBoxTemplate.Items.Count > 0)
			{
			    comboBoxTemplate.SelectedIndex = selectedIndex;
			}

			// Raises Modified after the rebuild, subject to _updating like any other change.
			OnTemplateSelected(this, EventArgs.Empty);
		}

		/// <summary>
		/// True as soon as one auto-created list has the document library list type.
		/// </summary>
		private static bool HasDocumentLibraries(SPS2003SiteTemplate template)
		{
			foreach (SPS2003SiteTemplateList list in template.Lists)
			{
				if (list.AutoCreated && list.Type == (int)SPListTemplateType.DocumentLibrary)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		private string GetUrlText()
		{
			if (string.IsNullOrEmpty(_serverUrl))
			{
				return string.Empty;
			}

			UriBuilder builder = new UriBuilder(_serverUrl);
			string urlPath = _includePath == null ? "" : _includePath.Name;

			if (!string.IsNullOrEmpty(urlPath) && !urlPath.EndsWith("/"))
			{
				urlPath += "/";
			}

			if (!string.IsNullOrEmpty(urlPath))
			{
				if (!string.IsNullOrEmpty(builder.Path) && builder.Path.StartsWith("/"))
				{
					builder.Path = urlPath.TrimStart(StringSplits.Slash);
				}
				else
				{
					builder.Path = urlPath;
				}
			}
			else if (!string.IsNullOrEmpty(builder.Path))
			{
				builder.Path = builder.Path.TrimEnd(StringSplits.Slash) + "/";
			}

			// An Exclusion path is itself the site address, so the typed name is added only for no
			// path or a wildcard path.
			if (_includePath == null || _includePath.PrefixType == PrefixType.WildcardInclusion)
			{
				builder.Path += textBoxUrlName.Text;
			}
			return builder.Uri.ToString();
		}

		private static string GetUrlText(SPS2003VirtualServer server, CompositeInfoItem target, Prefix prefix, string name)
		{
			char separator = server.InfoStore.UrlSeparator;
			string part = "";
			if (target is SPS2003VirtualServer && prefix != null)
			{
				part = prefix.Name;
			}

			string result;
			if (target is SPS2003VirtualServer)
			{
				result = server.Url.TrimEnd(separator) + separator + part.TrimStart(separator) + name.Trim(separator);
			}
			else
			{
				result = target.Url.TrimEnd(separator) + target.InfoStore.UrlSeparator + name.Trim(separator);
			}

			return result;
		}

		/// <summary>
		/// Gathers the current control values; template and language are passed as the selected
		/// items' ToString text and the owner as its Name.
		/// </summary>
		internal ErrorAtControl GetErrorMessageForParams(bool checingRootNode, bool creatingSiteFromDeployer)
		{
		    Prefix prefix = comboBoxUrlPath.SelectedItem as Prefix;
			return GetErrorMessageForParams(_siteType, prefix, textBoxUrlName.Text, _target, 
				textBoxTitle.Text, comboBoxTemplate.SelectedItem == null? null: comboBoxTemplate.SelectedItem.ToString(), _owner == null ? null : _owner.Name,
				comboBoxLanguage.SelectedItem == null ? null : comboBoxLanguage.SelectedItem.ToString(),
				 checingRootNode, creatingSiteFromDeployer);
		}

	/// <summary>
	/// Used without the panel's own inputs: the URL is split against target.Url, so the name can
	/// hold several segments, and target must not be null.
	/// </summary>
	public ErrorAtControl GetErrorMessageForParams(Type siteType, string url, CompositeInfoItem target, string title,
												 string template, string owner, string language, bool checkingRoot, bool creatingSiteFromDeployer)
		{
			string serverUrl;
			Prefix prefix;
			string name;
			GetUrlParts(siteType, url, out serverUrl, out prefix, out name, target.Url);
			return GetErrorMessageForParams(siteType, prefix, name, target, title, template, owner, language, checkingRoot, creatingSiteFromDeployer);
		}

		/// <summary>
		/// Checks run in order and the first failure is returned with the control to focus;
		/// ErrorAtControl.Empty means every check passed.
		/// </summary>
		private ErrorAtControl GetErrorMessageForParams(Type siteType, Prefix prefix, string name, CompositeInfoItem target, string title,
												 string template, string owner, string language, bool checkingRoot, bool creatingSiteFromDeployer)
		{
			// A site that already exists can only have its title edited, so only the title is
			// checked.
			if (_site != null && _site.Guid != Guid.Empty)
			{
				if (string.IsNullOrEmpty(title.Trim()))
				{
					return new ErrorAtControl("Title not specified", textBoxTitle);
				}
				return ErrorAtControl.Empty;
			}

			// Non-WSS types, and a missing type, need none of the checks below.
			if (siteType == null || !SPS2003Wss.IsOrParentOfType(siteType))
			{
				return ErrorAtControl.Empty;
			}

			if (string.IsNullOrEmpty(name.Trim()))
			{
				return new ErrorAtControl("URL is not specified.", textBoxUrlName);
			}

			List<string> validationNames = new List<string>();
			// Each slash-separated segment is checked for the invalid characters of the target's
			// store type; an Exclusion path skips this check.
			validationNames.AddRange(name.Split(StringSplits.Slash));
			if (validationNames.Count <= 1)
			{
				validationNames.Clear();
				validationNames.Add(name);
			}

			foreach (string targetName in validationNames)
			{
				if (targetName.IndexOfAny((InfoStoreUtility.IsInfoStoreTypeOnlineOr2016(target.InfoStore.InfoStoreType)) ? Constants.SPS2016UrlNameInvalidChars : Constants.SPSUrlNameInvalidChars) != -1)
				{
					if (prefix == null || prefix.PrefixType != PrefixType.Exclusion)
					{
						return new ErrorAtControl("Invalid URL", textBoxUrlName);
					}
				}
			}

			// URL length and duplicate checks run only when the caller asks for them and a target
			// is given.
			if (target != null && checkingRoot)
			{
				string url = GetUrlText(_virtualServer, target, prefix, name.Trim());
				if (creatingSiteFromDeployer)
				{
					int maxLen = SPS2003InfoStore.GetMaxInternalCompleteUrlLen(siteType, target.InfoStore.GetType());
					if (url.Length > maxLen) return new ErrorAtControl("URL must not exceed " + 260 + " characters (with system path such as '/default.aspx' added to Url).", textBoxUrlName);
				}
				if (!Options.OptionDeployAsDeltaMigration)
				{
					// Deleted children and the bound site itself are skipped; the URL comparison
					// ignores case.
					foreach (InfoItem item in target)
					{
						if (!item.IsDeleted && string.Compare(item.Url.Trim(), url, true) == 0 && !ReferenceEquals(item, _site))
						{
							return new ErrorAtControl("Another item with the same URL already exists", textBoxUrlName);
						}
					}
				}
			}
			if (string.IsNullOrEmpty(title.Trim()))
			{
				return new ErrorAtControl("Title not specified", textBoxTitle);
			}
			if (string.IsNullOrEmpty(template))
			{
				return new ErrorAtControl("Template not specified", comboBoxTemplate);
			}
			// Root sites also need a path and an owner.
			if (siteType == typeof(SPS2003RootWss))
			{
				if (prefix == null)
				{
					return new ErrorAtControl("Path not specified", comboBoxUrlPath);
				}
				if (string.IsNullOrEmpty(owner))
				{
					return new ErrorAtControl("Owner not specified", textBoxOwner);
				}
			}
			if (string.IsNullOrEmpty(language))
			{
				return new ErrorAtControl("Language not specified", comboBoxLanguage);
			}

			// A name like report.aspx yields aspx, compared case-insensitively with the root
			// server's blocked extensions; a name starting with a dot is not checked.
			int index = name.LastIndexOf('.');
			if (index > 0)
			{
				string extension = name.Substring(index + 1);
				foreach (string blockedExtension in ((SPS2003VirtualServer)target.RootItem).BlockedExtensions)
				{
					if (string.Compare(extension, blockedExtension, true) == 0)
					{
						return new ErrorAtControl("Invalid URL. The specified extension is blocked.", textBoxUrlName);
					}
				}
			}

			return ErrorAtControl.Empty;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Called when prefix selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUrlPathSelection(object sender, EventArgs e)
		{
			// Stores the choice even when it is not a Prefix, in which case _includePath becomes
			// null.
			_includePath = comboBoxUrlPath.SelectedItem as Prefix;

			if (_siteType != null && _siteType == typeof(SPS2003RootWss) && _includePath != null) 
			{
				//exclusion has selected an not wildcard inclusion
				if (_includePath.PrefixType == PrefixType.Exclusion)
				{
					textBoxUrlName.Visible = false;
				} 
				else
				{
					textBoxUrlName.Visible = true;
					// Leaves room for the path and two separators within 128 characters: path
					// sites/ gives 128 - 5 - 2 = 121.
					textBoxUrlName.MaxLength = 128 - _includePath.Name.Trim(StringSplits.Slash).Length - 2;
					// Re-normalises an already typed name against the new path and the store's
					// server version.
					if (!string.IsNullOrEmpty(textBoxUrlName.Text)) textBoxUrlName.Text = SPSUtils.GetValidSPSSiteName(textBoxUrlName.Text, _includePath.Name.Trim(StringSplits.Slash), _siteType == typeof(SPS2003RootWss), _target.InfoStore.ServerVersionNumber);
				}
			}

			RaiseModified();
		}

		/// <summary>
		/// Called after URL was changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUrlNameValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_target == null) return;
			string originalName = textBoxUrlName.Text;
			// The caret position starts as the text length.
			int currentPosition = Math.Max(textBoxUrlName.Text.Length, 0);

			string correctedName = SPSUtils.GetValidSPSSiteName(originalName, _target.InfoStore.ServerVersionNumber);
			// Because currentPosition equals the original length, a correction that shortens the
			// name keeps the original text; any other correction is applied and the caret moves to
			// its end.
			if (originalName.Length > correctedName.Length && currentPosition == originalName.Length)
			{
				correctedName = originalName;
			}
			else
			{
				currentPosition = Math.Max(0, currentPosition - originalName.Length + correctedName.Length);
			}

			textBoxUrlName.Text = correctedName;
			textBoxUrlName.SelectionStart = Math.Min(textBoxUrlName.Text.Length, currentPosition);
			RaiseModified();
		}

		/// <summary>
		/// Language was selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLanguageSelected(object sender, EventArgs e)
		{
			// Reacts only to a change from the last handled index, so reselecting the same
			// language leaves the template list alone.
			if (_languageIndex != comboBoxLanguage.SelectedIndex)
			{
				_languageIndex = comboBoxLanguage.SelectedIndex;
				UpdateTemplatesCombo();
				RaiseModified();
			}
		}

		/// <summary>
        /// Template was selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTemplateSelected(object sender, EventArgs e)
		{
			RaiseModified();
		}

		/// <summary>
		/// Called after user changed title
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RaiseModified();
		}

		/// <summary>
		/// Called after user changed description
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDescriptionValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RaiseModified();
		}

		/// <summary>
		/// Called after user checkt/unchecked use unique permissions
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void checkBoxUseUniquePermissions_CheckedChanged(object sender, EventArgs e)
		{
			RaiseModified();
		}

		/// <summary>
		/// Called after user checkt/unchecked use inherit navigation option
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void checkBoxInheritNavagation_CheckedChanged(object sender, System.EventArgs e)
		{
			RaiseModified();
		}

		private void checkBoxQuickLaunchNavigation_CheckedChanged(object sender, System.EventArgs e)
		{
			RaiseModified();
		}

		private void checkBoxTopLinkBarNavigation_CheckedChanged(object sender, System.EventArgs e)
		{
			RaiseModified();
		}

		/// <summary>
		/// Raises modified event for the container
		/// </summary>
		private void RaiseModified()
		{
			// Silent during programmatic updates and when nobody subscribes.
			if (!_updating && Modified != null)
			{
				Modified(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets/Sets title of the new site
		/// </summary>
		public string Title
		{
			get { return textBoxTitle.Text; }
			set { textBoxTitle.Text = value; }
		}

		/// <summary>
		/// Gets/Sets description of the new site
		/// </summary>
		public string Description
		{
			get { return textBoxDescription.Text; }
			set { textBoxDescription.Text = value; }
		}

		/// <summary>
		/// Gets/Sets whether or not use unique permissions
		/// </summary>
		public bool UseUniquePermissions
		{
			get { return checkBoxUseUniquePermissions.Checked; }
			set { checkBoxUseUniquePermissions.Checked = value; }
		}

		/// <summary>
		/// Gets whether title textbox is enabled or not
		/// </summary>
		public bool IsTitleTextBoxEnabled
		{
			get { return textBoxTitle.Enabled; }
		}

		/// <summary>
		/// Gets/Sets site owner
		/// </summary>
		public ADUser OwnerUser
		{
			get { return _owner; }
			set
			{
				// Setting the same user again is a no-op; this setter does not raise Modified.
				if (ReferenceEquals(value, _owner))
				{
					return;
				}
				_owner = value;
				if (_owner != null)
				{
					textBoxOwner.Text = _owner.Name;
				}
				else
				{
					textBoxOwner.Text = string.Empty;
				}
			}
		}


		/// <summary>
		/// Gets/Sets new site language
		/// </summary>
		public SPS2003Language Language
		{
			get
			{
				SPS2003Language result;
				// Returns null when nothing is selected or the index has no mapped language.
				_indexToLanguage.TryGetValue(comboBoxLanguage.SelectedIndex, out result);
				return result;
			}
			set
			{
				// Null, unknown languages (matched by LanguageId) and the already selected one are
				// ignored, so the template list is rebuilt only on a real change.
				if (value == null)
				{
					return;
				}
				int index = GetLanguageIndex(value);
				if (index == -1)
				{
					return;
				}
				if (comboBoxLanguage.SelectedIndex == index)
				{
					return;
				}
				comboBoxLanguage.SelectedIndex = index;
				UpdateTemplatesCombo();
			}
		}

		/// <summary>
		/// Gets index of the language by language ID
		/// </summary>
		/// <param name="language">Language</param>
		/// <returns>The 0-based index or -1 if not found</returns>
		private int GetLanguageIndex(SPS2003Language language)
		{
			// Returns the first position whose language has the same id.
			foreach (KeyValuePair<int, SPS2003Language> pair in _indexToLanguage)
			{
				if (pair.Value.LanguageId == language.LanguageId)
				{
					return pair.Key;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets/Sets new site template
		/// </summary>
		public SPS2003SiteTemplate Template
		{
			get { return (SPS2003SiteTemplate)comboBoxTemplate.SelectedItem; }
			set
			{
				// Only a template already present in the filtered list can be selected.
				if (value == null || !comboBoxTemplate.Items.Contains(value))
				{
					return;
				}
				if (ReferenceEquals(comboBoxTemplate.SelectedItem, value))
				{
					return;
				}
				comboBoxTemplate.SelectedItem = value;
			}
		}

		/// <summary>
		/// Gets/Sets url of new site
		/// </summary>
		public string NewSiteUrl
		{
			get { return GetUrlText(); }
			set
			{
				// Controls are updated without events; Modified fires once, and only if the URL
				// rebuilt from the controls differs from the value given.
				_updating = true;
				UpdateUrlControls(value);
				_updating = false;

				if (value == NewSiteUrl)
				{
					return;
				}

				RaiseModified();
			} 
		}

		/// <summary>
		/// Returns control that provides possibilities to enter url name
		/// </summary>
		public Control UrlControl
		{
			// Lets the container focus the name box, for example after a validation error.
			get { return textBoxUrlName; }
		}

		/// <summary>
		/// Gets whether or not secondary page should be placed on quick launch
		/// </summary>
		public bool OnQuickLaunch
		{
			get { return checkBoxQuickLaunchNavigation.Checked; }
			set
			{ checkBoxQuickLaunchNavigation.Checked = value; }
		}

		/// <summary>
		/// Gets whether or not secondary page should be placed in horrizontal navigation panel
		/// </summary>
		public bool OnTopNavigationBar
		{
			get { return checkBoxTopLinkBarNavigation.Checked; }
			set
			{ checkBoxTopLinkBarNavigation.Checked = value; }
		}

        /// <summary>
        /// Gets whether or not secondary page will inherit left navigation from parent page
        /// </summary>
		public bool InheritNavigation
		{
            get 
            {
                return checkBoxInheritNavagation.Checked;
            }
			set { checkBoxInheritNavagation.Checked = value; }
		}

		#endregion

		#region New site panel enable/disable navigation options

		/// <summary>
		/// Quick launch option enabled
		/// </summary>
		public bool EnableQuickLaunch
		{
			set
			{
				// Disabling also unchecks the option; enabling does not check it again.
				if (!value)
				{
					OnQuickLaunch = false;
				}
				checkBoxQuickLaunchNavigation.Enabled = value;
			}
		}

		/// <summary>
		/// Top navigation bar enabled
		/// </summary>
		public bool EnableTopNavigationBar
		{
			set
			{
				// Disabling also unchecks the option; enabling does not check it again.
				if (!value)
				{
					OnTopNavigationBar = false;
				}
				checkBoxTopLinkBarNavigation.Enabled = value;
			}
		}

		#endregion

		/// <summary>
		/// Gets whether or not Url name provided by user is not empty string
		/// </summary>
		/// <returns>Gets whether or not Url name provided by user is not empty string</returns>
		public bool HasUrlName()
		{
			return !string.IsNullOrEmpty(textBoxUrlName.Text);
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// The dialog uses the target's info store security, so _target must be set; cancelling
			// or a null selection keeps the current owner.
			using (SelectOwnerForm f = new SelectOwnerForm(_target.InfoStore.InfoStoreSecurity))
			{
				if (f.ShowDialog(this) == DialogResult.OK)
				{
					if (f.SelectedEntity != null)
					{
						_owner = f.SelectedEntity;
						textBoxOwner.Text = _owner.Name;
						this.RaiseModified();
					}
				}
			}
		}

		/// <summary>
		/// Raised through RaiseModified after user edits to any field.
		/// </summary>
		public event EventHandler Modified;

		private void AdjustWidthComboBoxTemplate_DropDown(object sender, EventArgs e)
		{
			ComboBox senderComboBox = (ComboBox)sender;
			// The drop-down only widens: it grows to the widest template title and never shrinks
			// below its current width, which starts at 200.
			int width = senderComboBox.DropDownWidth;
			Graphics g = senderComboBox.CreateGraphics();
			Font font = senderComboBox.Font;
			foreach (SPS2003SiteTemplate template in ((ComboBox)sender).Items)
			{
				int vertScrollBarWidth = (int)g.MeasureString(template.Title, font).Width;
				if (width < vertScrollBarWidth)
					width = vertScrollBarWidth;
			}
			senderComboBox.DropDownWidth = width;
		}
	}
}
