/*
 * Provides two deploy-wizard steps that let the user map source groups and source roles onto
 * target ones. Each step wraps a panel and reads and writes mapping state kept on the DeployWizard
 * manager, through properties that cast the manager. On moving forward, a step saves its panel's
 * mapping to an XML file if that file does not exist yet. The file sits under the global mapping
 * path or under the project folder's Mappings directory, depending on the options. ImportMapping
 * reloads the file when delta migration or normal global mapping deploy is enabled.
 */
using System;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.Wizards;
using Talnelio.DE2.SPS2003.MessageBoxes;
using System.Windows.Forms;
using Talnelio.Common;
using System.IO;

namespace Talnelio.DE2.SPS2003.Wizards
{
	/// <summary>
	/// Wizard page for mapping source groups, sharing its GroupsMapping with the DeployWizard
	/// manager.
	/// </summary>
	public class DeployWizardStepGroupsMapping : WizardStep
	{
		private DeployWizardPanelGroupsMapping _panel;
        string ProjectFolderPath;

		/// <summary>
		/// The panel is built from the GroupsMapping property, which reads the value copied from
		/// the generator just above, so WaitForGroupMapping and that copy must come before the
		/// panel is created.
		/// </summary>
		public DeployWizardStepGroupsMapping(WizardManager manager,InfoItemCollection sourceItems, InfoItem targetItem,string projectFolder) : base( manager )
		{
            ProjectFolderPath = projectFolder;
            ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)manager).SecurityMappingsGenerator.WaitForGroupMapping();
            ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)manager).GroupsMapping = ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)manager).SecurityMappingsGenerator.GroupsMapping;
            
            _panel = new DeployWizardPanelGroupsMapping(GroupsMapping, sourceItems, targetItem, ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)manager).DeployOptions);
			Panel = _panel;
			Type = PageType.Standard;
			Title = "Map Source Groups";
			Description = "";

			SetButtonValues( true, true, true, false, RaiseButtonEvent.Raise );
		}

		public override bool AllowMovingBack()
		{
			return true;
		}

        
        /// <summary>
        /// Always lets the user advance; the mapping file is written only when it is missing, so an
        /// existing file is never overwritten here.
        /// </summary>
        public override bool AllowMovingNext()
        {

            string mappingFile = GetMappingFile();
            if (!File.Exists(mappingFile))
            {
                this.ExportMapping(mappingFile, this._panel);
            }
            
            return true;
        }

        private void ExportMapping(string filename, DeployWizardPanelGroupsMapping panel)
        {

            panel.SaveMapping(filename, 0);

        }

        #region Setup Parameters Importing and Exporting
        /// <summary>
        /// Import mapping from file if delta or global mapping deploy is set
        /// </summary>
        public bool ImportMapping()
        {
            // Returns true only when one of the two options is set and the file exists; the
            // wizard's GroupsMapping is then replaced by the mapping the panel loaded, otherwise
            // nothing changes.
            string mappingFile = GetMappingFile();
            bool fileExists = File.Exists(mappingFile);
            if ((Options.OptionDeployAsDeltaMigration || Options.OptionUseNormalGlobalMappingDeploy) && fileExists)
            {

                _panel.ImportMapping(mappingFile);
                GroupsMapping = _panel.Mapping;
                return true;

            }
            return false;
        }

        #endregion
        /// <summary>
        /// Also creates the target directory as a side effect. For example, with projectFolder
        /// "C:\Proj" and neither global option set, the result is C:\Proj\Mappings\GroupsMappings
        /// joined with the validated form of "Map Source Groups.xml". The directory choice tests
        /// OptionUseGlobalMappingDelta, while ImportMapping tests OptionDeployAsDeltaMigration.
        /// </summary>
        private string GetMappingFile()
        {
            string basepath;

            if (Options.OptionUseGlobalMappingDelta || Options.OptionUseNormalGlobalMappingDeploy)
            {
                basepath = Path.Combine(Options.OptionGlobalMappingPath, @"GroupsMappings");
            }
            else
            {
                basepath = Path.Combine(ProjectFolderPath, "Mappings", "GroupsMappings");
                
            }

            if (!Directory.Exists(basepath))
            {
                Directory.CreateDirectory(basepath);
            }

            string validname = FileUtil.GetValidFileSystemName("Map Source Groups.xml");
            return Path.Combine(basepath, validname);
        }


        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Pass-through to the manager, so every step and the wizard see the same mapping object.
        /// </summary>
        public SecurityGroupsMapping GroupsMapping
		{
			get
			{
				return ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).GroupsMapping;
			}

			set
			{
				
				((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).GroupsMapping = value;
			}
		}

        /// <summary>
        /// import Mapping from xml file
        /// </summary>
        public void ImportMapping(string groupsMappingXml)
        {
            // Falls back to the given file only when no saved mapping was loaded. In that case the
            // wizard's GroupsMapping is taken from the panel after the import.
            if (!ImportMapping())
            {
                this._panel.ImportMapping(groupsMappingXml);
                GroupsMapping = _panel.Mapping;
            }
        }
    }

	/// <summary>
	/// Wizard page for mapping source roles to target roles for one source item URL; its entries in
	/// the shared PermissionMapping are keyed by that URL.
	/// </summary>
	public class DeployWizardStepRolesMapping : WizardStep
	{
        string ProjectFolderPath;
		private DeployWizardPanelRolesMapping _panel;
		private string _sourceItemURL;


        public DeployWizardStepRolesMapping(WizardManager manager, InfoItemCollection sourceItems, InfoItem targetItem, string sourceItemURL, string projectFolder) : base(manager)
        {
            ProjectFolderPath = projectFolder;
            _panel = new DeployWizardPanelRolesMapping(PermissionMapping, sourceItems, targetItem, ((DeployWizard)manager).DeployOptions, ((DeployWizard)manager).IsFinishedButtonClicked, sourceItemURL);
            _sourceItemURL = sourceItemURL;
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Map Source Roles to Target Roles";
            string prefix = (string.Compare(sourceItemURL,"General",true) == 0 ? string.Empty : "Source roles originating from: ");
            Description = prefix + sourceItemURL;

            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }



		/// <summary>
		/// Replaces this URL's entries in the shared mapping with Clone copies of the panel's
		/// entries, so edits survive going back. Unlike moving next, this path does not show the
		/// unmapped-roles prompt and does not copy IsStrict or BreakInheritance.
		/// </summary>
		public override bool AllowMovingBack()
		{
			PermissionMapping.Clear( _sourceItemURL );

			foreach ( PermissionMappingEntry pme in _panel.Mapping )
			{
				PermissionMappingEntry pmecopy = (PermissionMappingEntry)pme.Clone();
				PermissionMapping.Add( pmecopy );
			}

			return true;
		}

		public override bool AllowMovingNext()
		{
            // The file is exported before the unmapped check, so it can be written even when the
            // step then refuses to advance.
            string mappingFile = GetMappingFile();
            if (!File.Exists(mappingFile))
            {
                this.ExportMapping(mappingFile, this._panel);
            }
			// Blocks only when roles are unmapped, the warning option is on, and the user answers
			// No; short-circuiting means the message box appears only if the first two conditions
			// hold.
			if ( ! _panel.AllRolesMappedToRoles && 
				Options.OptionShowWarningUnmappedRoles &&
                        MessageBoxManager.Instance.Show(_panel, "RolesMapping.UnmappedRoles") == DialogResult.No)
                        
			{
				return false;
			}

			// These settings reach the manager only when moving forward.
			IsStrict = _panel.IsStrict;
			BreakInheritance = _panel.BreakInheritance;

			// Clearing by URL first keeps entries for other source items intact and prevents
			// duplicate entries for this one.
			PermissionMapping.Clear( _sourceItemURL );

			foreach ( PermissionMappingEntry pme in _panel.Mapping )
			{
				PermissionMappingEntry pmecopy = (PermissionMappingEntry)pme.Clone();
				PermissionMapping.Add( pmecopy );
			}

			return true;
		}
		public void ExportMapping(string filename, DeployWizardPanelRolesMapping panel)
		{
		    panel.SaveMapping(0, filename);
		}

        /// <summary>
        /// Falls back to the given file when no saved mapping was loaded. Unlike the groups step,
        /// the fallback leaves the manager's PermissionMapping unchanged; only the panel holds the
        /// imported mapping.
        /// </summary>
        internal void ImportMapping(string filename)
        {
            if (!ImportMapping())
            {
                this._panel.ImportMapping(filename);
            }
        }

        #region Setup Parameters Importing and Exporting
        /// <summary>
        /// Import mapping from file if delta or global mapping deploy is set
        /// </summary>
        public bool ImportMapping()
        {
            string mappingFile = GetMappingFile();
            bool fileExists = File.Exists(mappingFile);
            if ((Options.OptionDeployAsDeltaMigration || Options.OptionUseNormalGlobalMappingDeploy) && fileExists)
            {

                _panel.ImportMapping(mappingFile);
                // The manager's whole PermissionMapping is replaced by a clone of the panel's
                // mapping, not only the entries for this URL.
                PermissionMapping = (PermissionMapping)_panel.Mapping.Clone();
                return true;

            }
            return false;
        }

        #endregion
        private string GetMappingFile()
        {
            string basepath;
            
            if (Options.OptionUseGlobalMappingDelta || Options.OptionUseNormalGlobalMappingDeploy)
            {
                basepath = Path.Combine(Options.OptionGlobalMappingPath, @"RolesMappings");
              }
            else
            {
                basepath = Path.Combine(ProjectFolderPath, "Mappings", "RolesMappings");
            }
           
            if (!Directory.Exists(basepath))
            {
                Directory.CreateDirectory(basepath);
            }
            // Each source item gets its own file named after its URL, for example "General.xml"
            // for "General", after GetValidFileSystemName adjusts the name.
            string validname = FileUtil.GetValidFileSystemName( _sourceItemURL + ".xml");
            return Path.Combine(basepath, validname);
        }
        public override bool AllowMovingDone()
        {
            return false;
        }
    /// <summary>
    /// Pass-through to the manager; the setter casts the value to the BusinessLogic
    /// PermissionMapping type before storing it.
    /// </summary>
    public PermissionMapping PermissionMapping
		{
			get
			{
				return ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).PermissionMapping;
			}

			set
			{
				
				((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).PermissionMapping = (Talnelio.DE2.BusinessLogic.Security.PermissionMapping)value;
			}
		}

		/// <summary>
		/// Stored on the manager so the choice outlives this step; set from the panel only in
		/// AllowMovingNext.
		/// </summary>
		public bool IsStrict
		{
			get
			{
				return ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).IsStrict;
			}

			set
			{
				
				((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).IsStrict = value;
			}
		}

		/// <summary>
		/// Same sharing as IsStrict: read from and written to the manager.
		/// </summary>
		public bool BreakInheritance
		{
			get
			{
				return ((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).BreakInheritance;
			}
			set
			{
				
				((Talnelio.DE2.SPS2003.Wizards.DeployWizard)base._manager).BreakInheritance = value;
			}
		}
	}
}
