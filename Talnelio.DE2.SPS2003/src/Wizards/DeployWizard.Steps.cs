/*
 * These classes are the pages of a deploy wizard. Each one builds its panel, sets its title, page
 * type and buttons, and decides in AllowMovingBack, AllowMovingNext and AllowMovingDone whether
 * navigation goes ahead. The steps keep no shared data of their own. Their properties read and
 * write the DeployWizard manager's DeployOptions, mappings and change flags, so one page's choices
 * reach the others. The Introduction step records which of files, structure and security changed.
 * The Composite step consumes and resets those flags, removes property sets it created earlier and
 * asks the manager to rebuild the later steps.
 */
using System.Collections.Generic;
using Talnelio.Common.Windows.Wizard;

using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Page where the user defines the deployment structure. It validates the per-target composite
    /// options and triggers the rebuild of later steps.
    /// </summary>
    public class DeployWizardStepComposite : WizardStep
    {
        private readonly DeployWizardPanelComposite _panel;

        /// <summary>
        /// Waits on the options generator before reading its Options, then stores them in the
        /// manager's DeployOptions through the Options setter.
        /// </summary>
        public DeployWizardStepComposite(WizardManager manager)
            : base(manager)
        {
            ((DeployWizard)manager).OptionsMappingGenerator.WaitForDeployItemsOptions();

            Options = ((DeployWizard)manager).OptionsMappingGenerator.Options;
            _panel = new DeployWizardPanelComposite(Options);
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Define Deployment Structure";
            Description = "";
            // Security-only migrations turn off the second button flag; other runs use the same
            // values as the other standard pages.
            if (Talnelio.Common.Options.IsSecurityOnlyMigration)
                SetButtonValues(true, false, true, false, RaiseButtonEvent.Raise);
            else
                SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }

        /// <summary>
        /// Reading this property has a side effect. When non-deployable items were found and the
        /// user did not choose to continue, it terminates the wizard and returns true; in every
        /// other case it returns false.
        /// </summary>
        public bool CancelDeployItemsWizard
        {
            get
            {
                if (_panel.NonDeployableItemsFound)
                {
                    if (!_panel.ContinueDeploy)
                    {
                        TerminateDeployWizard();
                        // Both conditions were already checked above, so this expression is true
                        // here.
                        return _panel.NonDeployableItemsFound && !_panel.ContinueDeploy;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Calls RemoveStep for each index from 0 while i stays below the current step count, then
        /// terminates the manager.
        /// </summary>
        private void TerminateDeployWizard()
        {
            for (int i = 0; i < Manager.Steps.Count; i++)
                Manager.RemoveStep(i);
            Manager.Terminate();
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        /// <summary>
        /// Commits the panel's options to the manager, validates them when files are deployed, and
        /// then rebuilds the later steps on the first pass or after any change. Returning false
        /// keeps the user on this page.
        /// </summary>
        public override bool AllowMovingNext()
        {
            // Delta and auto migrations force the global option to reuse existing containers.
            if (Talnelio.Common.Options.OptionDeployAsDeltaMigration || Talnelio.Common.Options.OptionAutoMigration)
                Talnelio.Common.Options.OptionDeployUseExistingContainers = true;
            
            // The update below runs with the tree collapsed. The nodes that were expanded before
            // are re-expanded afterwards, so the user's view of the tree is kept.
            List<TreeNode> expandedNodes = _panel.GetExpandedTreeNodes();

            _panel.CollapseTreeView();
            _panel.UpdateCurrentOptions();
            foreach (TreeNode node in expandedNodes)
                node.Expand();
            expandedNodes.Clear();

            // Writes the panel's options back to the manager's DeployOptions.
            Options = _panel.Options;

            if (Options.DeployFiles)
            {
                bool templatesWithNoDocLib = false;
                foreach (CompositeDeploymentOptions cdo in Options.Options.Values)
                {
                    // When a target is or derives from SPS2003Wss and its template has no
                    // auto-created document library, the flag is set and the scan stops. Entries
                    // after it are then not checked for a missing list template.
                    if (SPS2003Wss.IsOrParentOfType(cdo.TargetType) && !HasDocumentLibraries(cdo.Template))
                    {
                        templatesWithNoDocLib = true;
                        break;
                    }
                    // The type name is compared case-insensitively. A list target without a chosen
                    // list template blocks navigation with an error.
                    if (cdo.TargetType != null && String.Compare(cdo.TargetType.Name, "SPS2003List", true) == 0 && cdo.ListTemplate == null)
                    {
                        MessageBoxes.MessageBoxManager.Instance.Show(
                            _panel,
                            String.Format("Select template for list '{0}'.", cdo.Title),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Stop
                        );
                        return false;
                    }
                }
                if (templatesWithNoDocLib)
                {
                    // The user may proceed with such templates; answering No keeps the wizard on
                    // this page.
                    if (MessageBoxes.MessageBoxManager.Instance.Show(_panel, "Composite.TemplatesWithNoDocLib") == DialogResult.No)
                        return false;
                }
            }

            // Only the first pass through this page records the security choice as the manager's
            // OldSecurityValue.
            bool isCompositeFirstTime = ((DeployWizard)Manager).IsCompositeFirstTime;
            if (isCompositeFirstTime)
                ((DeployWizard)Manager).OldSecurityValue = Options.DeploySecurity;

            // These flags are set by the Introduction step. Any set flag is consumed here and
            // marks the panel options as changed, which forces the rebuild below.
            bool needToRecraeteSteps = ((DeployWizard)Manager).DeploySecurityChanged;
            bool needToRecreateDeploymentDescriptorsSteps = ((DeployWizard)Manager).DeployFilesChanged;
            bool needToRecreateDeploymentStructureSteps = ((DeployWizard)Manager).DeployStructureChanged;
            if (needToRecraeteSteps || needToRecreateDeploymentDescriptorsSteps || needToRecreateDeploymentStructureSteps)
            {
                ((DeployWizard)Manager).DeploySecurityChanged = false;
                ((DeployWizard)Manager).DeployFilesChanged = false;
                ((DeployWizard)Manager).DeployStructureChanged = false;
                _panel.OptionsChanged = true;
            }
            // On later passes with changed options, property sets created by an earlier pass are
            // removed from their info stores before the steps are rebuilt.
            if (!isCompositeFirstTime && _panel.OptionsChanged)
            {
                foreach (InfoItemPropertySet propSet in Options.CreatedPropertySets)
                    propSet.InfoStore.RemovePropertySet(propSet);
                Options.CreatedPropertySets.Clear();
            }

            ((DeployWizard)_manager).SetupSteps((isCompositeFirstTime || _panel.OptionsChanged));
            ((DeployWizard)Manager).IsCompositeFirstTime = false;
            // SetupSteps above got true on the first pass or after a change. These resets make a
            // later Next without changes pass false.
            _panel.OptionsChanged = false;
            _panel.HideNonDeployableItemsForm();
            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Returns true as soon as one auto-created list has the document library base type. A
        /// template with no lists yields false.
        /// </summary>
        private static bool HasDocumentLibraries(SPS2003SiteTemplate template)
        {
            foreach (SPS2003SiteTemplateList list in template.Lists)
            {
                if (list.AutoCreated && list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Holds no value of its own; it reads and writes the manager's DeployOptions.
        /// </summary>
        internal DeployItemsOptions Options
        {
            get { return ((DeployWizard)_manager).DeployOptions; }
            set { ((DeployWizard)_manager).DeployOptions = value; }
        }
    }

    /// <summary>
    /// Page for mapping source users and groups. The entity mapping can be saved to an XML file and
    /// loaded from it.
    /// </summary>
    public class DeployWizardStepEntitiesMapping : WizardStep
    {
        readonly DeployWizardPanelEntitiesMapping _panel;
        /// <summary>
        /// Root for the project-local mapping folder, used when no global-mapping option is on.
        /// </summary>
        private string ProjectFolderPath;

        public DeployWizardStepEntitiesMapping(WizardManager manager,
                                               InfoItemCollection sourceItems,
                                               InfoItem targetItem,
                                               string projectFolder)
            : base(manager)
        {
            // The generator's wait call runs before its EntityMapping is copied into the manager.
            // The panel then receives EntitiesMapping and GroupsMapping read back from the
            // manager.
            ProjectFolderPath = projectFolder;
            ((DeployWizard)manager).SecurityMappingsGenerator.WaitForEntityMapping();
            ((DeployWizard)manager).EntitiesMapping = ((DeployWizard)manager).SecurityMappingsGenerator.EntityMapping;
            _panel = new DeployWizardPanelEntitiesMapping(EntitiesMapping,
                                                          GroupsMapping,
                                                          sourceItems,
                                                          targetItem,
                                                          ((DeployWizard)manager).DeployOptions);
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Map Source Users and Groups";
            Description = "";
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }

        protected override void Loading()
        {
            _panel.Loading();
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        /// <summary>
        /// Saves the current mapping only when the mapping file does not exist yet, so an existing
        /// file is never overwritten here. Always allows moving on.
        /// </summary>
        public override bool AllowMovingNext()
        {
            var mappingFilePath2 = GetMappingFile();
            if (!File.Exists(mappingFilePath2))
            {
                ExportEntitiesMapping(mappingFilePath2, _panel);
            }

            return true;
        }

        /// <summary>
        /// Delegates to the panel's SaveMapping with a leading 0 argument.
        /// </summary>
        public void ExportEntitiesMapping(string filename, DeployWizardPanelEntitiesMapping panel)
        {
            panel.SaveMapping(0, filename);
        }

        /// <summary>
        /// Imports from the mapping file only when delta migration or normal global mapping deploy
        /// is on and the file exists. It then replaces the manager's EntitiesMapping with the
        /// panel's result and returns true; otherwise it returns false and changes nothing.
        /// </summary>
        public bool ImportMapping()
        {
            var mappingFilePath = GetMappingFile();
            var useMapping = System.IO.File.Exists(mappingFilePath);

            // This checks OptionDeployAsDeltaMigration, while GetMappingFile checks
            // OptionUseGlobalMappingDelta. The two options decide different things.
            if ((Talnelio.Common.Options.OptionDeployAsDeltaMigration || Talnelio.Common.Options.OptionUseNormalGlobalMappingDeploy) && useMapping)
            {
                _panel.ImportMapping(mappingFilePath, false, false);
                EntitiesMapping = _panel.Mapping;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the mapping folder: the global mapping path when either global-mapping option is
        /// on, else the project folder. For example, a ProjectFolderPath of C:\Proj gives
        /// C:\Proj\Mappings\EntitiesMappings.
        /// </summary>
        private string GetMappingFile()
        {
            string folder;
            if (Talnelio.Common.Options.OptionUseGlobalMappingDelta || Talnelio.Common.Options.OptionUseNormalGlobalMappingDeploy)
            {
                folder = Path.Combine(Talnelio.Common.Options.OptionGlobalMappingPath, "EntitiesMappings");
            }
            else
            {
                folder = Path.Combine(ProjectFolderPath, "Mappings", "EntitiesMappings");
            }
            // The folder is created even when the caller only reads, so the ImportMapping and
            // AllowMovingNext paths both leave it on disk.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The file name is derived from a fixed page title, so every call returns the same
            // path for a given folder.
            var httpEncodedWizardName = Talnelio.Common.FileUtil.GetValidFileSystemName("Map Source Users and Groups.xml");
            return Path.Combine(folder, httpEncodedWizardName);
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Proxies the manager's GroupsMapping, which the panel receives at construction.
        /// </summary>
        public SecurityGroupsMapping GroupsMapping
        {
            get { return ((DeployWizard)_manager).GroupsMapping; }
            set { ((DeployWizard)_manager).GroupsMapping = value; }
        }

        public SecurityEntityMapping EntitiesMapping
        {
            get { return ((DeployWizard)_manager).EntitiesMapping; }
            set { ((DeployWizard)_manager).EntitiesMapping = value; }
        }

        /// <summary>
        /// When the file-based import does not happen, passes the argument to the panel's
        /// ImportMapping with both flags true instead.
        /// </summary>
        public void ImportMapping(string entitiesMappingXml)
        {
            if (!ImportMapping())
            {
                _panel.ImportMapping(entitiesMappingXml, true, true);
            }
        }
    }

    /// <summary>
    /// Final page of the wizard; only the Done action is permitted.
    /// </summary>
    public class DeployWizardStepFinish : WizardStep
    {
        public DeployWizardStepFinish(WizardManager manager)
            : base(manager)
        {
            Panel = new DeployWizardPanelFinish();
            Type = PageType.Final;
            Title = "Finished";
            Description = "";
            SetButtonValues(false, false, false, true, RaiseButtonEvent.Raise);
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            return false;
        }

        public override bool AllowMovingDone()
        {
            return true;
        }
    }

    /// <summary>
    /// First page, where the user chooses whether to deploy files, structure and security. It
    /// tracks changes to these choices so the later steps are rebuilt only when needed.
    /// </summary>
    public class DeployWizardStepIntroduction : WizardStep
    {
        private readonly DeployWizardPanelIntroduction _panel;
        private readonly InfoItemCollection _sourceItems;
        private readonly CompositeInfoItem _targetItem;
        /// <summary>
        /// These last committed values are compared against the new choices on each later Next.
        /// </summary>
        private bool _oldDeployFilesValue;
        private bool _oldDeployStructureValue;
        private bool _oldDeploySecurityValue;
        private bool _isFirstTime = true;
        private bool _needToRecreateSteps = true;

        public DeployWizardStepIntroduction(WizardManager manager, InfoItemCollection sourceItems, CompositeInfoItem targetItem)
            : base(manager)
        {
            _panel = new DeployWizardPanelIntroduction(targetItem);
            Panel = _panel;
            _sourceItems = sourceItems;
            _targetItem = targetItem;
            Type = PageType.Introduction;
            Title = "Introduction";
            Description = "Introduction to the Deploy Wizard...";
            SetButtonValues(true, false, true, false, RaiseButtonEvent.Raise);
        }

        public override bool AllowMovingBack()
        {
            return false;
        }

        /// <summary>
        /// Copies the three checkboxes into DeployOptions, then decides whether the later steps
        /// must be rebuilt. For example, first Next with files on, structure on and security off
        /// records those values and rebuilds. If the user comes back, unticks files and presses
        /// Next, only DeployFilesChanged becomes true and SetupDeploymentSteps runs again.
        /// </summary>
        public override bool AllowMovingNext()
        {
            DeployFiles = _panel.DeployFiles;
            DeployStructure = _panel.DeployStructure;
            DeploySecurity = _panel.DeploySecurity;

            if (_isFirstTime)
            {
                _oldDeployFilesValue = DeployFiles;
                _oldDeployStructureValue = DeployStructure;
                _oldDeploySecurityValue = DeploySecurity;
                _needToRecreateSteps = true;
                _isFirstTime = false;
            }
            else
            {
                _needToRecreateSteps =
                    _oldDeployFilesValue != DeployFiles ||
                    _oldDeployStructureValue != DeployStructure ||
                    _oldDeploySecurityValue != DeploySecurity;

                // The manager's flags are assigned only when something changed, so an unchanged
                // pass leaves them as the Composite step last reset them.
                if (_needToRecreateSteps)
                {
                    ((DeployWizard)_manager).DeployFilesChanged = _oldDeployFilesValue != DeployFiles;
                    ((DeployWizard)_manager).DeployStructureChanged = _oldDeployStructureValue != DeployStructure;
                    ((DeployWizard)_manager).DeploySecurityChanged = _oldDeploySecurityValue != DeploySecurity;

                    _oldDeployFilesValue = DeployFiles;
                    _oldDeployStructureValue = DeployStructure;
                    _oldDeploySecurityValue = DeploySecurity;
                }
            }

            // With no rebuild needed it returns true without calling SetupDeploymentSteps;
            // otherwise the rebuild's result decides navigation.
            return !_needToRecreateSteps || ((DeployWizard)_manager).SetupDeploymentSteps(DeployStructure);
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Sets up the panel from the current options before the base initialization. With files on
        /// and structure off, files stays checked but disabled, and structure is unchecked and
        /// disabled; the reverse case mirrors this. Later rules override the earlier ones.
        /// </summary>
        protected override void Initialize()
        {
            if (DeployFiles)
            {
                _panel.DeployFiles = true;
                _panel.DeployFilesEnabled = true;

                if (!DeployStructure)
                {
                    _panel.DeployFilesEnabled = false;
                    _panel.DeployStructure = false;
                    _panel.DeployStructureEnabled = false;
                }
            }

            if (DeployStructure)
            {
                _panel.DeployStructure = true;
                _panel.DeployStructureEnabled = true;

                if (!DeployFiles)
                {
                    _panel.DeployStructureEnabled = false;
                    _panel.DeployFiles = false;
                    _panel.DeployFilesEnabled = false;
                }
            }

            // Targets other than a folder or a list always deploy structure, and the user cannot
            // untick it.
            if (!(_targetItem is SPS2003Folder) && !(_targetItem is SPS2003List))
            {
                _panel.DeployStructure = true;
                _panel.DeployStructureEnabled = false;
            }
        
            // Security is disabled when the global option is off or the options disallow it.
            if (!Talnelio.Common.Options.OptionDeploySecurity || !AllowDeploySecurity)
            {
                _panel.DeploySecurity = false;
                _panel.DeploySecurityEnabled = false;
            }

            // A single SPS2003Area among the sources disables security deployment.
            foreach (InfoItem item in _sourceItems)
            {
                if (item is SPS2003Area)
                {
                    _panel.DeploySecurity = false;
                    _panel.DeploySecurityEnabled = false;
                    break;
                }
            }

            base.Initialize();
        }

        /// <summary>
        /// These properties hold no values of their own; they proxy the manager's DeployOptions.
        /// </summary>
        public bool DeployFiles
        {
            get { return ((DeployWizard)_manager).DeployOptions.DeployFiles; }
            set { ((DeployWizard)_manager).DeployOptions.DeployFiles = value; }
        }

        public bool DeployStructure
        {
            get { return ((DeployWizard)_manager).DeployOptions.DeployStructure; }
            set { ((DeployWizard)_manager).DeployOptions.DeployStructure = value; }
        }

        public bool DeploySecurity
        {
            get { return ((DeployWizard)_manager).DeployOptions.DeploySecurity; }
            set { ((DeployWizard)_manager).DeployOptions.DeploySecurity = value; }
        }

        public bool AllowDeploySecurity
        {
            get { return ((DeployWizard)_manager).DeployOptions.AllowDeploySecurity; }
            set { ((DeployWizard)_manager).DeployOptions.AllowDeploySecurity = value; }
        }
    }

    /// <summary>
    /// Global settings page. It rebuilds the later steps itself only when not deploying a
    /// composite; in the composite case the Composite step calls SetupSteps.
    /// </summary>
    class DeployWizardStepItems : WizardStep
    {
        private readonly DeployWizardPanelItems _panel;
        private readonly bool _deployComposite;
        private bool _isFirstTime = true;

        public DeployWizardStepItems(WizardManager manager, DeployItemsOptions options, bool deployComposite)
            : base(manager)
        {
            _deployComposite = deployComposite;
            _panel = new DeployWizardPanelItems(options);
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Global Settings";
            Description = "";
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            if (!_deployComposite)
            {
                ((DeployWizard)_manager).SetupSteps(_isFirstTime);
                // Only the first Next passes true to SetupSteps.
                _isFirstTime = false;
            }
            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }
    }

    /// <summary>
    /// Page that maps source roles to SharePoint groups for one source URL.
    /// </summary>
    public class DeployWizardStepPermissionMapping : WizardStep
    {
        readonly DeployWizardPanelPermissionMapping _panel;
        private readonly string _sourceItemURL;

        public DeployWizardStepPermissionMapping(WizardManager manager, InfoItemCollection sourceItems, InfoItem targetItem, string sourceItemURL)
            : base(manager)
        {
            _panel = new DeployWizardPanelPermissionMapping(PermissionMapping, sourceItems, targetItem, false, true, sourceItemURL);
            _sourceItemURL = sourceItemURL;
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Map Source Roles to SharePoint Groups";
            // A URL of "General" (case-insensitive) shows just the URL as the description; any
            // other URL gets the prefix.
            string desc = string.Compare(sourceItemURL, "General", true) == 0 ? string.Empty : "Source roles originating from: ";
            Description = desc + sourceItemURL;
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }

        /// <summary>
        /// Going back stores the panel's mapping without validation, so edits are kept when the
        /// user returns. Clearing the entries for this source URL first keeps repeated visits from
        /// adding them again.
        /// </summary>
        public override bool AllowMovingBack()
        {
            PermissionMapping.Clear(_sourceItemURL);
            foreach (PermissionMappingEntry item in _panel.Mapping)
            {
                // Adds the results of Clone() to the shared mapping rather than the panel's own
                // entry objects.
                PermissionMappingEntry itemClone = (PermissionMappingEntry)item.Clone();
                PermissionMapping.Add(itemClone);
            }
        
            return true;
        }

        /// <summary>
        /// Roles not mapped to permissions block navigation outright. Roles not mapped to groups
        /// only prompt the user, and answering No stays on the page.
        /// </summary>
        public override bool AllowMovingNext()
        {
            if (!_panel.AllRolesMappedToPermissions)
            {
                MessageBoxes.MessageBoxManager.Instance.Show(_panel, "PermissionsMapping.UnmappedRolesPermissions");
                return false;
            }

            if (!_panel.AllRolesMappedToGroups)
            {
                if (MessageBoxes.MessageBoxManager.Instance.Show(_panel, "PermissionsMapping.UnmappedRolesGroups") == DialogResult.No)
                {
                    return false;
                }
            }

            // Each successful Next overwrites the manager's single IsStrict and BreakInheritance
            // values.
            IsStrict = _panel.IsStrict;
            BreakInheritance = _panel.BreakInheritance;

            PermissionMapping.Clear(_sourceItemURL);
            foreach (PermissionMappingEntry item in _panel.Mapping)
            {
                PermissionMappingEntry itemClone = (PermissionMappingEntry)item.Clone();
                PermissionMapping.Add(itemClone);
            }

            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Proxies the manager's PermissionMapping, which all entries are written into.
        /// </summary>
        public PermissionMapping PermissionMapping
        {
            get { return ((DeployWizard)_manager).PermissionMapping; }
            set { ((DeployWizard)_manager).PermissionMapping = value; }
        }

        public bool IsStrict
        {
            get { return ((DeployWizard)_manager).IsStrict; }
            set { ((DeployWizard)_manager).IsStrict = value; }
        }

        public bool BreakInheritance
        {
            get { return ((DeployWizard)_manager).BreakInheritance; }
            set { ((DeployWizard)_manager).BreakInheritance = value; }
        }
    }
}
