/*
 * Builds and rebuilds the steps of a wizard that deploys source items into a target composite
 * item, and applies the mappings those steps collect. The constructor starts option generation on
 * a thread-pool thread, waits for it, starts security mapping generation when security is
 * deployed, and picks the first step. SetupSteps later clears every step after the current one and
 * appends security, property mapping, value mapping and final steps according to DeployOptions and
 * the global Options. The nested generator classes run their work on the thread pool and expose
 * Wait methods backed by manual-reset handles and lock-guarded flags. List values recorded per
 * target property through the Set and Clear methods are applied by UpdatePropertiesValues, and
 * Terminating removes created property sets that no composite uses.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using System.Collections;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.Security;
using System.Linq;
using System.IO;
using Talnelio.Common.Commands;
using System.Data;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.Common.Collection;
using System.Threading;
using Talnelio.DE2.XmlStore;

namespace Talnelio.DE2.SPS2003.Wizards
{
    internal class DeployWizard : WizardManager
    {
        /// <summary>
        /// Per target property, the list values that UpdatePropertiesValues adds to the property's
        /// list and maps to themselves. SetPropertyMissingValues replaces a property's entry as a
        /// whole, and ClearPropertyMissingValues drops it.
        /// </summary>
        private readonly OneToListMap<InfoItemProperty, string> _targetPropToMissingValues = new OneToListMap<InfoItemProperty, string>();
        public SPS2003SourceHandler SourceHandler;
        public SecurityEntityMapping EntitiesMapping;
        public SecurityGroupsMapping GroupsMapping;
        public PermissionMapping PermissionMapping;
        internal DeployItemsOptions DeployOptions;

        private readonly CompositeInfoItem _targetItem;
        private readonly InfoItemCollection _sourceItems;
        private readonly InfoStore _sourceInfoStore;
        private readonly InfoStore _targetInfoStore;
        /// <summary>
        /// Property sets of the first source item's store, taken once in the constructor and handed
        /// to every property mapping step that SetupSteps creates.
        /// </summary>
        List<InfoItemPropertySet> _propertysets;
        public PropertyMapping PropertyMapping;
        /// <summary>
        /// Properties whose value mapping step is always shown. Entries from the configuration file
        /// carry the dummy description as their value; entries from AlwaysShowMapping carry null.
        /// Lookups rely on InfoItemProperty equality and hashing.
        /// </summary>
        private readonly Dictionary<InfoItemProperty, object> _propertiesToShowMapping = new Dictionary<InfoItemProperty, object>();
        /// <summary>
        /// Value mapping steps created by SetupValueMappings. ClearUnneededSteps removes them from
        /// the wizard and empties this list, and UpdatePropertiesValues reads each step's property
        /// and value mapping.
        /// </summary>
        private readonly List<DeployWizardStepValueMapping> _allValueMappings = new List<DeployWizardStepValueMapping>();
        /// <summary>
        /// Per target property, the list values that UpdatePropertiesValues deletes from the
        /// property's list before any missing values are added.
        /// </summary>
        private readonly OneToListMap<InfoItemProperty, string> _targetPropToRemovedValues = new OneToListMap<InfoItemProperty, string>();


        /// <summary>
        /// sourceItems must hold at least one item, because First() throws on an empty collection.
        /// The constructor blocks until deploy option creation has finished, so it returns only
        /// after DeployOptions holds its generated options.
        /// </summary>
        public DeployWizard(InfoItemCollection sourceItems, CompositeInfoItem targetItem, SecurityEntityMapping entitiesMapping, PermissionMapping permissionMapping, SecurityGroupsMapping groupsMapping, Dictionary<InfoItem, string> allBadItems)
            : base("Deploy Wizard")
        {
            // All change flags start raised; these are plain properties that other code reads and
            // writes.
            IsCompositeFirstTime = true;
            DeploySecurityChanged = true;
            DeployStructureChanged = true;
            DeployFilesChanged = true;
            AutoSize = true;

            _sourceItems = sourceItems;
            _targetItem = targetItem;

            // The first source item's store supplies the property sets used by the mapping steps
            // and the configuration-driven list of properties to show.
            InfoItem sourceItem = _sourceItems.First();
            InfoStore infoStore = sourceItem.InfoStore;
            PropertiesInfoStore clpropInfoStore = new PropertiesInfoStore(infoStore);
            InfoItemPropertySetCollection propSets = infoStore.PropertySets;
            _propertysets = propSets.ToList();
            FillDictionaryWithPropertiesFromConfigurationFile();

            // Option creation is queued on a thread-pool thread here; the results in DeployOptions
            // must not be read until WaitForDeployItemsOptions below returns.
            DeployOptions = new DeployItemsOptions(_sourceItems, _targetItem, allBadItems);
            OptionsMappingGenerator = new GenerateCompositeOptions(DeployOptions);
            OptionsMappingGenerator.GenerateDeployItemsOptions();
            _targetInfoStore = targetItem.InfoStore;
            // The source store is taken from the same first item, this time by index.
            _sourceInfoStore = ((List<InfoItem>)_sourceItems)[0].InfoStore;

            WizardStep step;

            //An hack for having the embedded image
            try
            {
                // The image is looked up as a manifest resource by its full name. A missing
                // resource gives null and leaves SideImage unset, and any error while decoding it
                // is swallowed so the wizard still opens.
                using (Stream dwImageStream = global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Talnelio.DE2.SPS2003.Wizards.DeployWizard.DeployWizard.jpg"))
                {
                    if (dwImageStream != null)
                    {
                        SideImage = global::System.Drawing.Image.FromStream(dwImageStream);
                    }
                }
            }
            catch
            {
            }

            EntitiesMapping = entitiesMapping;
            GroupsMapping = groupsMapping;
            PermissionMapping = permissionMapping;

            // DeploySecurity is read only after option creation has finished.
            OptionsMappingGenerator.WaitForDeployItemsOptions();
            // When security is off at this point, SecurityMappingsGenerator stays null until
            // SetupSteps creates it.
            if (DeployOptions.DeploySecurity)
            {
                // SecurityMappingsGenerator is created here, or in SetupSteps when security is
                // enabled later.
                SecurityMappingsGenerator = new GenerateSecurityMappings(entitiesMapping, permissionMapping, groupsMapping, sourceItems, targetItem);

                if (Talnelio.Common.Options.OptionSecurityAutoMapping)
                {
                    // the generation runs in a different thread, so it can happen parallel to waits for user input.
                    SecurityMappingsGenerator.GenerateEntityMapping();
                }
            }

            // A security-only migration skips the introduction step: updateValue forces structure,
            // files and security on and selects incremental security-only handling before the
            // composite step is built.
            if (Talnelio.Common.Options.IsSecurityOnlyMigration)
            {
                updateValue();
                step = new DeployWizardStepComposite(this);
            }
            else
            {
                step = new DeployWizardStepIntroduction(this, sourceItems, targetItem);
            }

            FirstStep = step;

            // The Finish button is visible from the start but is left disabled here.
            WizardForm.ShowFinishButton(true);
            WizardForm.EnableFinishButton(false);
        }

        /// <summary>
        /// Writes both the per-run DeployOptions and the process-wide Options, so the security-only
        /// choice also reaches every later reader of those global options, including SetupSteps,
        /// which then skips rebuilding children property sets and mappings.
        /// </summary>
        private void updateValue()
        {
            DeployOptions.DeployStructure = true;
            DeployOptions.DeployFiles = true;
            DeployOptions.DeploySecurity = true;
            DeployOptions.HandleExisting = DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationSecurityOnly;
            Talnelio.Common.Options.OptionDeploySecurity = true;
            Talnelio.Common.Options.OptionIncrementalSkipNewItems = true;
            Talnelio.Common.Options.OptionDeployUseExistingContainers = true;
            Talnelio.Common.Options.OptionHandleExistingItem = HandleExistingItem.IncrementalMigrationSecurityOnly;

        }


        /// <summary>
        /// Reads a semicolon-separated list of property names from the app setting and records each
        /// one as a Text property whose description is the dummy marker. For example a value of
        /// "Status;Owner" adds two entries, and SetupValueMappings later matches them by name,
        /// ignoring case, against each value mapping's target property. An empty segment, as from a
        /// trailing ';', becomes an entry with an empty name.
        /// </summary>
        private void FillDictionaryWithPropertiesFromConfigurationFile()
        {
            // An empty value adds nothing; so does an absent one (Mono's save of the program's config, after a
            // connection stores its credential type, drops the empty value).
            String propertiesToShowValueMapping = System.Configuration.ConfigurationManager.AppSettings["PropertyToShowValueMapping"];
            if (!string.IsNullOrEmpty(propertiesToShowValueMapping))
            {
                string[] splittedProperties = propertiesToShowValueMapping.Split(new char[] { ';' });
                foreach (string propertyToAdd in splittedProperties)
                {
                    // The dummy description marks configuration entries; the name-based fallback
                    // in SetupValueMappings accepts only entries that carry it.
                    InfoItemProperty propertyToAddToList = new InfoItemProperty(propertyToAdd, "TZ_DummyPropertyFromConfigFile", PropertyType.Text);
                    // A repeated name is added once, as far as InfoItemProperty equality treats
                    // the two instances as equal.
                    if (!_propertiesToShowMapping.Keys.Contains(propertyToAddToList))
                    {
                        _propertiesToShowMapping[propertyToAddToList] = "TZ_DummyPropertyFromConfigFile";
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the base termination. Each property set that DeployOptions recorded as
        /// created is removed from the target store when no composite uses it for its children, and
        /// a single information entry lists the removals followed by the target URL.
        /// </summary>
        protected override void Terminating()
        {
            base.Terminating();

            StringBuilder message = new StringBuilder();

            int numberOfCreatedPropSets = DeployOptions.CreatedPropertySets.Count;
            for (int i = 0; i < numberOfCreatedPropSets; i++)
            {
                InfoItemPropertySet propSet = DeployOptions.CreatedPropertySets[i];
                // A created set stays in the store while any composite still uses it as a children
                // property set.
                if (!_targetInfoStore.GetCompositesUsingChildrenPropertySet(propSet).Any())
                {
                    _targetInfoStore.RemovePropertySet(propSet);
                    message.AppendLine(string.Format("Deleting property set '{0}' that was created but not used", propSet.Name));
                }
            }

            message.AppendLine(string.Format("Deployment process to target '{0}' completed.", DeployOptions.Target.Url));

            Log.WriteLine(LogLevel.Information, this, message.ToString());
        }


        /// <summary>
        /// The created step objects are not stored here; they reach the wizard only through the
        /// wizard reference each constructor receives, in the order created: progress, security
        /// report when security is deployed, then finish.
        /// </summary>
        public void SetupFinalSteps()
        {
            Log.WriteLine(LogLevel.Debug, this, "Setting up progress, security report and finish steps.");

            new DeployWizardStepProgress(this, _targetItem);

            if (DeployOptions.DeploySecurity)
            {
                new DeployWizardStepSecurityReport(this, _targetInfoStore);
            }
            new DeployWizardStepFinish(this);
        }

        /// <summary>
        /// Removes every value mapping step from the wizard and forgets them, then removes every
        /// progress, security report and finish step. Matching steps are collected first and
        /// removed in a second loop, so Steps is not changed while it is being enumerated.
        /// </summary>
        public void ClearUnneededSteps()
        {
            foreach (DeployWizardStepValueMapping step in _allValueMappings)
            {
                RemoveStep(step);
            }

            _allValueMappings.Clear();

            List<WizardStep> stepsToRemove = new List<WizardStep>();


            foreach (WizardStep step in Steps)
            {
                if (step is DeployWizardStepSecurityReport || step is DeployWizardStepProgress || step is DeployWizardStepFinish)
                {
                    stepsToRemove.Add(step);
                }
            }

            foreach (WizardStep step in stepsToRemove)
            {
                RemoveStep(step);
            }
        }

        public void RemoveUnneededStepsForSecurityOnlyMigration()
        {
        }

        /// <summary>
        /// Adds value mapping steps only when at least one participating item is not a composite,
        /// or is a composite deployed as a folder, list, image library or document library. For
        /// each value mapping detail a step is shown when the property is registered to be shown or
        /// the dialog option calls for it; otherwise the initial mapping is copied straight into
        /// the value mapping without user input.
        /// </summary>
        public void SetupValueMappings()
        {
            // See if any of the items is a folder, list or docLib. 
            // Value Mapping is only used for these. 

            bool needToShowValueMappingSteps = false;



            #region 1 Determine if we need to add value mapping steps for this migration

            // The first qualifying item ends the scan; for example a single plain document among
            // many sites is enough to go on to part 2.
            foreach (InfoItem item in DeployOptions.GetItemsParticipatingAccordingToOptions(_sourceItems, false))
            {
                if (!(item is CompositeInfoItem))
                {
                    needToShowValueMappingSteps = true;
                    break;
                }

                // A composite with no options, or one deployed as any other type, does not qualify
                // on its own.
                CompositeDeploymentOptions itemOptions = DeployOptions[item as CompositeInfoItem];
                if (itemOptions != null && (itemOptions.TargetType == typeof(SPS2003Folder) || itemOptions.TargetType == typeof(SPS2003List) || itemOptions.TargetType == typeof(SPS2003ImageLibrary) || itemOptions.TargetType == typeof(SPS2003DocumentLibrary)))
                {
                    needToShowValueMappingSteps = true;
                    break;
                }
            }

            if (!needToShowValueMappingSteps)
            {
                return;
            }

            #endregion

            #region 2 Add the value mapping steps if needs be,depending on options and info collected along the way

            foreach (DeployItemsOptions.ValueMappingDetails vmd in DeployOptions.GetValueMappingDetails(EntitiesMapping, GroupsMapping))
            {
                bool displayStep = false;

                // Properties registered through AlwaysShowMapping or the configuration file are
                // shown whatever the dialog option says.
                if (_propertiesToShowMapping.ContainsKey(vmd.TargetProperty))
                {
                    displayStep = true;
                }
                else if (Talnelio.Common.Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.Always)
                {
                    displayStep = true;
                }
                else if (Talnelio.Common.Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.AnyUnmapped)
                {
                    // AnyUnmapped shows the step whenever the detail carries at least one source
                    // value.
                    if (vmd.SourceValues.Count > 0)
                    {
                        displayStep = true;
                    }

                }
                else if (Talnelio.Common.Options.OptionDeployShowMappingDialogs == ShowMappingDialogs.DefaultUnmapped)
                {
                    // DefaultUnmapped shows the step only when the value mapping has no default
                    // value.
                    if (vmd.ValueMapping.DefaultValue == null)
                    {
                        displayStep = true;
                    }
                }

                // Fallback match: a configuration entry whose name equals the target property's
                // name ignoring case, or any entry named Tz_UserTypeProperty, which forces the
                // step for every Text or HTML target property.
                if (!displayStep && _propertiesToShowMapping.Keys.Any(oldProperty =>
                        (string.Compare(oldProperty.Name, vmd.TargetProperty.Name, true) == 0 && oldProperty.Description == "TZ_DummyPropertyFromConfigFile") ||
                        ((vmd.TargetProperty.PropertyType == PropertyType.Text || vmd.TargetProperty.PropertyType == PropertyType.HTML) && oldProperty.Name == "Tz_UserTypeProperty")))
                {
                    displayStep = true;
                }

                if (displayStep)
                {
                    Log.WriteLine(LogLevel.Debug, this, "Setting up value mapping step for property '{0}' of property set '{1}'.", vmd.TargetProperty.Name, vmd.TargetProperty.InfoItemPropertySet.Name);
                    DeployWizardStepValueMapping valueMappingStep = new DeployWizardStepValueMapping(this, vmd.ValueMapping, vmd.TargetProperty, vmd.Target, vmd.SourceValues, vmd.TargetValues, vmd.InitialMapping, _targetItem.InfoStore.InfoProject.ProjectFolder);
                    _allValueMappings.Add(valueMappingStep);
                }
                else
                {
                    // Without a step the initial mapping is applied directly. For Text targets
                    // keys are lower-cased, so source values "Open" and "OPEN" both land on the
                    // key "open" and the later one's value wins.
                    foreach (KeyValuePair<string, string> kvp in vmd.InitialMapping)
                    {
                        string key = kvp.Key;
                        string value = kvp.Value;
                        if (vmd.TargetProperty.PropertyType == PropertyType.Text)
                        {
                            vmd.ValueMapping[key.ToLower()] = value;
                        }
                        else
                        {
                            vmd.ValueMapping[key] = value;
                        }
                    }
                }
            }

            #endregion
        }


        /// <summary>
        /// Removes every step except the first, then adds the items step and, when deployComposite
        /// is true, the composite step. Returns false only when the composite step reports that
        /// deployment was cancelled.
        /// </summary>
        public bool SetupDeploymentSteps(bool deployComposite)
        {
            while (CountSteps > 1) RemoveStep(1);
            new DeployWizardStepItems(this, DeployOptions, deployComposite);
            if (deployComposite)
            {


                DeployWizardStepComposite p = new DeployWizardStepComposite(this);
                return p.CancelDeployItemsWizard ? false : true;
            }
            return true;

        }

        /// <summary>
        /// Removes every step whose StepIndex is greater than the current step's, keeping the
        /// current step and all before it; CurrentStep must be set. Collecting first keeps Steps
        /// unchanged while it is enumerated.
        /// </summary>
        public void ClearAllNextSteps()
        {


            List<WizardStep> steps = new List<WizardStep>();

            foreach (WizardStep step in Steps)
            {
                if (step.StepIndex > CurrentStep.StepIndex)
                {
                    steps.Add(step);
                }
            }

            foreach (WizardStep step in steps)
            {
                RemoveStep(step);
            }
        }

        /// <summary>
        /// Decides which groups, entities and roles mapping steps to add, or permission steps for a
        /// file-system target, from the security dialog option and from the mappings filled by
        /// SecurityMappingsGenerator. It waits on the generator before reading group and permission
        /// results, so the generator must exist whenever DeploySecurity is true.
        /// </summary>
        public void SetupSecuritySteps()
        {




            Log.WriteLine(LogLevel.Debug, this, "Setting up security steps for deployment.");

            // If deploy security is set to FALSE, we don't need to add any of the steps! 

            if (DeployOptions.DeploySecurity == false)
            {
                return;
            }

            bool showEntitiesMappings = false;
            bool showGroupsMappings = false;
            bool showRoleMappings = false;

            #region 1. Get all the entities and roles for mapping

            // When no items with ACLs participate, no security mapping step is added at all.
            InfoItemCollection colItems = DeployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);
            if (colItems.Count == 0)
            {
                return;
            }
            // Always shows all three kinds of mapping step without inspecting any mapping.
            if (Talnelio.Common.Options.OptionSecurityShowMappingDialogs == ShowMappingDialogs.Always)
            {
                showEntitiesMappings = true;
                showGroupsMappings = true;
                showRoleMappings = true;
            }
            else if (Talnelio.Common.Options.OptionSecurityShowMappingDialogs == ShowMappingDialogs.AnyUnmapped)
            {
                // Entities
                SecurityEntityCollection sourceEntities = EntitiesMapping.SourceSecurity.GetMappingEntities(colItems, true);
                // AnyUnmapped: groups are shown when source groups exist and some source item is
                // deployed as an SPS2003RootWss, or, with automatic mapping of unmapped groups
                // turned off, when any source group is still unmapped. Showing groups forces the
                // entities step; otherwise entities are shown only when some source user is
                // unmapped.
                if (sourceEntities.Count > 0)
                {
                    IEnumerable<Group> sourceGroups = sourceEntities.GetOfType<Group>();

                    bool isAnySiteInCollectionsItemList = false;
                    foreach (InfoItem item in _sourceItems)
                    {
                        if (item is CompositeInfoItem && DeployOptions[item as CompositeInfoItem] != null && DeployOptions[item as CompositeInfoItem].TargetType == typeof(SPS2003RootWss))
                        {
                            isAnySiteInCollectionsItemList = true;
                            break;
                        }
                    }

                    if (isAnySiteInCollectionsItemList && sourceGroups.Any())
                    {
                        showGroupsMappings = true;
                    }
                    else
                    {
                        if (Talnelio.Common.Options.OptionAutoMapUnmappedGroups == false)
                        {
                            // The wait keeps GroupsMapping from being read while the background
                            // group suggestion is still filling it.
                            SecurityMappingsGenerator.WaitForGroupMapping();
                            showGroupsMappings = sourceGroups.AsParallel().Any(sourceGroup => !GroupsMapping.IsMapped(sourceGroup));
                        }
                    }

                    if (showGroupsMappings)
                    {
                        showEntitiesMappings = true;
                    }
                    else
                    {
                        showEntitiesMappings = sourceEntities.GetOfType<User>().AsParallel().Any(sourceUser => !(EntitiesMapping.IsMapped(sourceUser)));
                    }
                }

                // Roles
                SecurityRoleCollection sourceRoles = GroupsMapping.SourceSecurity.GetRoles(colItems);
                // A role counts as unmapped when the permission mapping yields no target for it;
                // the wait lets the background permission run finish first.
                if (sourceRoles != null && sourceRoles.Count > 0)
                {
                    SecurityMappingsGenerator.WaitForPermissionMapping();
                    showRoleMappings = sourceRoles.AsParallel().Any(sourceRole => !(PermissionMapping[sourceRole].Any()));
                }
            }

            // Checked separately from the chain above: with DefaultUnmapped only the entities step
            // can be requested, and only when the store's default user has no mapping.
            if (Talnelio.Common.Options.OptionSecurityShowMappingDialogs == ShowMappingDialogs.DefaultUnmapped)
            {
                // Entities
                if (!EntitiesMapping.IsMapped(InfoStoreSecurity.DefaultUser))
                {
                    showEntitiesMappings = true;
                }
            }

            #endregion

            // Group steps apply only to targets that are not file systems and need groups
            // available for mapping. A source store that is a file system, by generic or by
            // concrete type, also gets no group step.
            if (_targetInfoStore.InfoStoreType != InfoStoreType.FileSystem)
            {
                InfoStoreGenericType sourceStoreType = InfoStoreUtility.GetInfoStoreGenericType(_sourceInfoStore);

                if (!GroupsMapping.SourceSecurity.AreThereAnyGroupsForMapping(colItems, false, false))
                {
                    showGroupsMappings = false;
                }

                if (showGroupsMappings && sourceStoreType != InfoStoreGenericType.FileSystem && _sourceInfoStore.InfoStoreType != InfoStoreType.FileSystem)
                {

                    DeployWizardStepGroupsMapping wizard = new DeployWizardStepGroupsMapping(this, _sourceItems, _targetItem, _targetItem.InfoStore.InfoProject.ProjectFolder);

                    // Each mapping step is seeded with the mapping XML held in the generated
                    // options.
                    wizard.ImportMapping(OptionsMappingGenerator.Options.GroupsMappingXml);
                }
            }

            if (showEntitiesMappings)
            {
                DeployWizardStepEntitiesMapping wizard = new DeployWizardStepEntitiesMapping(this, _sourceItems, _targetItem, _targetItem.InfoStore.InfoProject.ProjectFolder);

                wizard.ImportMapping(OptionsMappingGenerator.Options.EntitiesMappingXml);
            }
            // A file-system target gets per-site permission steps whatever showRoleMappings says;
            // other targets get per-site role steps only when showRoleMappings is set.
            if (_targetInfoStore.InfoStoreType == InfoStoreType.FileSystem)
            {
                SetupPermissionMappingSteps();
            }
            else if (showRoleMappings)
            {

                SetupRolesMappingSteps();
            }
        }

        /// <summary>
        /// Waits for the permission run, adopts its mapping, and marks entries as unused when their
        /// source item neither participates nor has a participating descendant. Returns the
        /// distinct source URLs of entries still in use, in first-seen order, and only after
        /// building that list drops entries that have neither a source role nor a target.
        /// </summary>
        List<string> GetSourceSitesWithUniquePermissions()
        {

            SecurityMappingsGenerator.WaitForPermissionMapping();
            // The wizard's PermissionMapping is replaced by the generator's instance, so later
            // reads and UpdatePermissionMapping use the same object.
            PermissionMapping = SecurityMappingsGenerator.PermissionMapping;

            // Get all sites with unique permissions....
            List<string> sitesWithUniquePermissions = new List<string>();

            // When the current site is being edited, we need all sites that will participate in this edit
            // Note that this changes with the options we are using, so if i change the options, i need to re-calculate
            // these possible changes... 
            InfoItemCollection itemsParticipating = DeployOptions.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);

            foreach (PermissionMappingEntry entry in PermissionMapping)
            {
                // The entry named "General", compared ignoring case, is never looked up and so is
                // never disabled here.
                if (string.Compare(entry.SourceItemUrl, "General", true) != 0)
                {
                    InfoItem item = _sourceInfoStore[entry.SourceItemUrl];

                    bool anySubItemIsParticipating = AnySubItemIsParticipating(item as CompositeInfoItem, itemsParticipating);
                    // An entry whose URL resolves to no item keeps its current UseInDeployProcess
                    // value.
                    if (item != null && !itemsParticipating.Contains(item) && !anySubItemIsParticipating)
                    {
                        entry.UseInDeployProcess = false;
                    }
                }
            }

            foreach (PermissionMappingEntry entry in PermissionMapping)
            {

                if (entry.UseInDeployProcess)
                {

                    if (!sitesWithUniquePermissions.Contains(entry.SourceItemUrl))
                    {
                        sitesWithUniquePermissions.Add(entry.SourceItemUrl);
                    }
                }
            }

            // Iterating a copy lets entries be removed from PermissionMapping inside the loop.
            List<PermissionMappingEntry> entriesToRemove = new List<PermissionMappingEntry>(PermissionMapping);
            foreach (PermissionMappingEntry entry in entriesToRemove)
            {
                // Meaning when the entry was generated, the xml file was broken...
                if (entry.SourceRole == null && entry.Target == null)
                {
                    PermissionMapping.Remove(entry);
                }
            }

            return sitesWithUniquePermissions;
        }

        /// <summary>
        /// Returns true when any participating item lists site among its ancestors. An empty or
        /// null collection gives false without querying; otherwise the ancestor check runs through
        /// PLINQ, so Ancestors is read from several threads at once.
        /// </summary>
        static bool AnySubItemIsParticipating(InfoItem site, ICollection<InfoItem> itemsParticipating)
        {
            if (itemsParticipating == null || itemsParticipating.Count == 0)
            {
                return false;
            }

            return itemsParticipating.AsParallel().Any(item => item.Ancestors.Contains(site));
        }

        /// <summary>
        /// Adds one roles mapping step per site URL returned, each seeded with the roles mapping
        /// XML from the generated options.
        /// </summary>
        private void SetupRolesMappingSteps()
        {
            Log.WriteLine(LogLevel.Debug, this, "Setting up roles mapping steps.");
            List<string> sites = GetSourceSitesWithUniquePermissions();
            for (int i = 0; i < sites.Count; i++)
            {
                DeployWizardStepRolesMapping wizard = new DeployWizardStepRolesMapping(this, _sourceItems, _targetItem, sites[i], _targetItem.InfoStore.InfoProject.ProjectFolder);


                wizard.ImportMapping(OptionsMappingGenerator.Options.RolesMappingXml);
            }
        }

        /// <summary>
        /// Adds one permission mapping step per site URL for a file-system target; unlike the other
        /// mapping steps these receive no imported XML.
        /// </summary>
        private void SetupPermissionMappingSteps()
        {
            Log.WriteLine(LogLevel.Debug, this, "Setting up permission mapping steps.");
            List<string> sites = GetSourceSitesWithUniquePermissions();
            for (int i = 0; i < sites.Count; i++)
            {
                DeployWizardStepPermissionMapping wizard = new DeployWizardStepPermissionMapping(this, _sourceItems, _targetItem, sites[i]);
            }
        }

        /// <summary>
        /// Does nothing unless needToRecreateSteps is true. With security deployed it makes sure a
        /// generator exists, gives it the current options and restarts the group and permission
        /// runs before any step reads their results. It then rebuilds the steps after the current
        /// one: security steps, then, unless the run is security-only, refreshed children property
        /// sets and mappings, then one property mapping step for each mapping the options do not
        /// hide.
        /// </summary>
        public void SetupSteps(bool needToRecreateSteps)
        {


            if (needToRecreateSteps)
            {




                if (DeployOptions.DeploySecurity)
                {

                    // The generator is still null here when security was off during construction
                    // and has been turned on since.
                    if (SecurityMappingsGenerator == null)
                    {
                        SecurityMappingsGenerator = new GenerateSecurityMappings(EntitiesMapping, PermissionMapping, GroupsMapping, _sourceItems, _targetItem);
                        if (Talnelio.Common.Options.OptionSecurityAutoMapping)
                        {
                            SecurityMappingsGenerator.GenerateEntityMapping();
                        }
                    }
                    // Options must be assigned before the group run starts, because the group
                    // worker reads it on its thread.
                    SecurityMappingsGenerator.Options = DeployOptions;
                    SecurityMappingsGenerator.GenerateGroupMapping();
                    SecurityMappingsGenerator.GeneratePermissionMapping();
                }

                // Clearing the later steps first keeps repeated calls from piling up duplicate
                // steps.
                ClearAllNextSteps();

                // Security steps must be taken before THE CHILDREN PROPERTY SEST updates. 
                SetupSecuritySteps();

                {
                    if (DeployOptions.HandleExisting != DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationSecurityOnly)
                    {
                        // A security-only migration keeps the existing children property sets and
                        // mappings as they are.
                        DeployOptions.UpdateChildrenPropertySets();
                        DeployOptions.CreateMappings();
                    }
                    if (DeployOptions.Mappings.Any())
                    {
                        int numOfStepsAdded = 0;
                        bool wasAnyStepAdded = false;

                        // Missing properties are added to the target sets before the hide
                        // decision, because the hide rules look at missing and unmapped
                        // properties.
                        UpdateMappingWithMissingProperties();
                        foreach (PropertyMapping mapping in DeployOptions.Mappings)
                        {
                            // The store lookup runs only when the target is a folder, and the cast
                            // then needs the target store to be an SPS2003InfoStore.
                            bool useListType = _targetItem is SPS2003Folder && (((SPS2003InfoStore)_targetInfoStore).ExistsInSPS2003(_targetItem) || _targetItem is SPS2003BaseList && ((SPS2003BaseList)_targetItem).IsAutomaticallyCreated);
                            

                            // A hidden mapping is handed straight to the target store's mappers
                            // instead of getting a step.
                            if (HidePropertyMappingStep(mapping, DeployOptions.Items))
                            {
                                _targetInfoStore.AddPropertiesMapper(mapping);
                            }
                            else
                            {
                                wasAnyStepAdded = true;
                                numOfStepsAdded++;
                                Log.WriteLine(LogLevel.Debug, this, "Setting up property mapping step for PropertySet '{0}'.", mapping.TargetSet.Name);
                                WizardStep step = new DeployWizardStepPropertyMapping(this, mapping, _sourceItems, _targetItem, _propertysets, useListType);
                                step.Description = GetDescrition(mapping);

                            }
                        }

                        // When every mapping was hidden, value mapping and final steps are added
                        // now; when any step was added, they are not added here. With no mappings
                        // at all, only the final steps are added.
                        if (!wasAnyStepAdded)
                        {
                            SetupValueMappings();
                            SetupFinalSteps();
                            return;
                        }

                    }
                    else
                    {
                        SetupFinalSteps();
                    }
                }


            }
        }

        /// <summary>
        /// Works in two passes. The first computes, for every mapping, the missing source
        /// properties that survive the exclusion options. The second, for each mapping whose
        /// options allow it, reuses target properties already created earlier in this call for the
        /// same target set, creates target properties for the rest, and updates the mapping and all
        /// mappers. setToMatching carries the created pairs across mappings that share a target
        /// set, so the same property is not created twice.
        /// </summary>
        private void UpdateMappingWithMissingProperties()
        {
            Dictionary<InfoItemPropertySet, Hashtable> setToMatching = new Dictionary<InfoItemPropertySet, Hashtable>();

            Dictionary<PropertyMapping, List<InfoItemProperty>> mappingToMissingProperties = new Dictionary<PropertyMapping, List<InfoItemProperty>>();

            foreach (PropertyMapping mapping in DeployOptions.Mappings)
            {
                // In the first pass options come only from a composite first source item; anything
                // else leaves itemOptions null and no exclusions apply.
                InfoItemCollection sourceItemsForMapping = DeployOptions.MappingToSourceItems[mapping] as InfoItemCollection;
                CompositeDeploymentOptions itemOptions = null;
                if (sourceItemsForMapping != null && sourceItemsForMapping[0] is CompositeInfoItem)
                {
                    itemOptions = DeployOptions[sourceItemsForMapping[0] as CompositeInfoItem];
                }

                List<InfoItemProperty> missingPropertiesToAdd = GetMissingPropertiesToAdd(mapping, itemOptions);

                mappingToMissingProperties[mapping] = missingPropertiesToAdd;

            }




            foreach (PropertyMapping mapping in DeployOptions.Mappings)
            {
                InfoItemCollection sourceItemsForMapping = DeployOptions.MappingToSourceItems[mapping] as InfoItemCollection;
                CompositeDeploymentOptions itemOptions = null;
                if (sourceItemsForMapping != null && sourceItemsForMapping[0] is CompositeInfoItem)
                {
                    itemOptions = DeployOptions[sourceItemsForMapping[0] as CompositeInfoItem];


                }
                else if (sourceItemsForMapping != null && sourceItemsForMapping[0] != null && sourceItemsForMapping[0].Parent != null)
                {
                    // In the second pass a non-composite first item falls back to its parent's
                    // options.
                    itemOptions = DeployOptions[sourceItemsForMapping[0].Parent];
                }


                if (itemOptions != null)
                {
                    // The mapping is skipped unless its options or the global Utils setting allow
                    // adding missing properties.
                    if (!itemOptions.AddMissingProperties && !Utils.AutoAddMissingProperties)
                    {
                        continue;
                    }
                    // Excluded properties are removed from the mapping itself only when the first
                    // source item is a composite.
                    if (sourceItemsForMapping[0] is CompositeInfoItem && itemOptions.ExcludeSomeMissingProperties)
                    {
                        ExcludePropertiesFromMapping(mapping, itemOptions);
                    }

                    List<InfoItemProperty> propertyToAdd;
                    if (!mappingToMissingProperties.TryGetValue(mapping, out propertyToAdd))
                    {
                        propertyToAdd = new List<InfoItemProperty>();
                    }


                    List<KeyValuePair<InfoItemProperty, InfoItemProperty>> propertiesToAddToMappingTable = new List<KeyValuePair<InfoItemProperty, InfoItemProperty>>();



                    Hashtable matching;

                    // A missing property counts as already available when a key matched earlier
                    // for this target set is similar to it, or when it scores 6 or more against
                    // that key's target. For example, if an earlier mapping to the same set
                    // created a target for "Owner", a later mapping missing a similar "Owner"
                    // reuses that target.
                    if (setToMatching.TryGetValue(mapping.TargetSet, out matching))
                    {
                        List<InfoItemProperty> props = new List<InfoItemProperty>(matching.Count);
                        props.AddRange(matching.Keys.Cast<InfoItemProperty>());

                        // Iterate missing properties for this mapping
                        foreach (InfoItemProperty toAdd in propertyToAdd.ToArray())
                        {
                            bool foundSimilar = false;

                            // Iterate all the target properties that are mapped manually
                            foreach (InfoItemProperty toCheck in props)
                            {
                                if (toCheck.IsSimilar(toAdd) || toAdd.MatchesProperty((InfoItemProperty)matching[toCheck]) >= 6)
                                {
                                    // missing property is found similar to this one...
                                    InfoItemProperty existingProperty = matching[toCheck] as InfoItemProperty;
                                    if (existingProperty != null)
                                    {
                                        propertiesToAddToMappingTable.Add(new KeyValuePair<InfoItemProperty, InfoItemProperty>(toAdd, existingProperty));
                                    }
                                    foundSimilar = true;
                                    break;
                                }
                            }

                            if (foundSimilar)
                            {
                                // Looping over propertyToAdd.ToArray() allows matched properties
                                // to be removed from the list during the loop.
                                propertyToAdd.Remove(toAdd);
                            }
                        }
                    }



                    Hashtable newMatching;
                    InfoItemProperty[] newProperties;
                    // New target properties are ordered after the set's current highest Order, so
                    // the target set must hold at least one property for Max to have a value.
                    DeployWizardStepPropertyMapping.CreateNewProperties(propertyToAdd, mapping, _targetItem, _sourceItems, this, mapping.TargetSet.Properties.Max(p => p.Order), out newMatching, out newProperties);

                    if (matching == null)
                        matching = new Hashtable();

                    // Newly created pairs join the per-set record so later mappings to the same
                    // set can reuse them.
                    foreach (DictionaryEntry kvp in newMatching)
                    {
                        matching.Add(kvp.Key, kvp.Value);
                    }

                    // Reused pairs go both into the per-set record and into newMatching, so the
                    // update below maps them as well.
                    foreach (KeyValuePair<InfoItemProperty, InfoItemProperty> kvp in propertiesToAddToMappingTable)
                    {
                        matching.Add(kvp.Key, kvp.Value);
                        newMatching.Add(kvp.Key, kvp.Value);
                    }

                    setToMatching[mapping.TargetSet] = matching;

                    DeployWizardStepPropertyMapping.AddMissingPropertiesToTargetPropertySetAndUpdateMappers(mapping, newMatching, newProperties, DeployOptions.Mappings);
                    // Marks the mapping as produced by the rule engine, which
                    // HidePropertyMappingStep takes into account.
                    mapping.CreatedByRuleEngine = true;

                    // When the target is a folder whose parent list is in SPS and this mapping
                    // targets the folder's first children property set, that set is assigned to
                    // the parent list through a command.
                    if ((_targetItem is SPS2003Folder && ((SPS2003Folder)_targetItem).GetParentList().IsInSps && mapping.TargetSet == _targetItem.ChildrenPropertySets[0]))
                    {
                        new AssignColumnSetToListCommand(mapping.TargetSet, ((SPS2003Folder)_targetItem).GetParentList()).Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Filters mapping.GetMissingProperties() by excluded display names, compared lower-cased,
        /// and by excluded property types parsed from strings. For SPS2003 properties the type read
        /// from XML is compared instead of PropertyType. An unparseable type name is logged and
        /// ignored; an error while checking one property's type keeps that property.
        /// </summary>
        private List<InfoItemProperty> GetMissingPropertiesToAdd(PropertyMapping mapping, CompositeDeploymentOptions itemOptions)
        {
            List<string> excludedProperties;
            if (itemOptions != null && itemOptions.ExcludedMissingProperties != null)
            {
                excludedProperties = new List<string>(itemOptions.ExcludedMissingProperties.Count);
                foreach (string excludedProperty in itemOptions.ExcludedMissingProperties)
                {
                    excludedProperties.Add(excludedProperty.ToLower());
                }
            }
            else
            {
                excludedProperties = new List<string>(0);
            }

            List<PropertyType> excludedPropertyTypes;
            if (itemOptions != null && itemOptions.ExcludedTypesMissingProperties != null)
            {
                excludedPropertyTypes = new List<PropertyType>(itemOptions.ExcludedTypesMissingProperties.Count);
                foreach (string type in itemOptions.ExcludedTypesMissingProperties)
                {
                    try
                    {
                        // Parsing ignores case, so "text" matches PropertyType.Text.
                        PropertyType propType = (PropertyType)Enum.Parse(typeof(PropertyType), type, true);
                        excludedPropertyTypes.Add(propType);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warning, this, "Unable to cast excluded property type '{0}'.", type, ex);
                    }
                }
            }
            else
            {
                excludedPropertyTypes = new List<PropertyType>(0);
            }

            List<InfoItemProperty> missingPropertiesToAdd = new List<InfoItemProperty>();
            foreach (InfoItemProperty missing in mapping.GetMissingProperties())
            {
                if (excludedProperties.Contains(missing.DisplayName.ToLower()))
                {
                    continue;
                }

                try
                {
                    PropertyType propType = missing.PropertyType;
                    if (missing is SPS2003InfoItemProperty)
                    {
                        propType = ((SPS2003InfoItemProperty)missing).PropertyTypeFromXml;
                    }

                    if (excludedPropertyTypes.Contains(propType))
                    {
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Failed filtering properties based on type.", ex);
                }

                missingPropertiesToAdd.Add(missing);
            }
            return missingPropertiesToAdd;
        }


        /// <summary>
        /// Removes every mapped pair for a source property that is currently missing and is
        /// excluded by display name or, for SPS2003 properties, by XML type. Unlike
        /// GetMissingPropertiesToAdd, an unparseable type name here is not caught and propagates to
        /// the caller.
        /// </summary>
        private static void ExcludePropertiesFromMapping(PropertyMapping mapping, CompositeDeploymentOptions itemOptions)
        {
            List<InfoItemProperty> missingProperties = new List<InfoItemProperty>(mapping.GetMissingProperties());
            if (itemOptions.ExcludedMissingProperties != null)
            {
                foreach (string excludedProperty in itemOptions.ExcludedMissingProperties)
                {
                    InfoItemProperty prop = mapping.SourceSet.GetPropertyByDisplayName(excludedProperty);
                    if (prop != null && mapping.IsPropertyMapped(prop) && missingProperties.Contains(prop))
                    {
                        foreach (InfoItemProperty target in mapping.GetTargetsOf(prop))
                        {
                            mapping.Remove(prop, target);
                        }
                    }
                }
            }

            if (itemOptions.ExcludedTypesMissingProperties != null)
            {
                foreach (InfoItemProperty prop in mapping.SourceSet)
                {
                    SPS2003InfoItemProperty sps2003Prop = prop as SPS2003InfoItemProperty;
                    if (sps2003Prop != null && mapping.IsPropertyMapped(sps2003Prop) && missingProperties.Contains(prop))
                    {
                        bool remove = false;
                        foreach (string type in itemOptions.ExcludedTypesMissingProperties)
                        {
                            PropertyType propType = (PropertyType)Enum.Parse(typeof(PropertyType), type, true);
                            if (sps2003Prop.PropertyTypeFromXml == propType)
                            {
                                remove = true;
                                break;
                            }
                        }
                        if (remove)
                        {
                            foreach (InfoItemProperty target in mapping.GetTargetsOf(prop))
                            {
                                mapping.Remove(prop, target);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Builds the two-line step description. Each side's set type name loses everything from
        /// "Column Set" or "Property Set" onward and is shown in parentheses when anything remains.
        /// For example "List Column Set" becomes " (List)", while a type name that starts with
        /// "Property Set" leaves just "Source: " followed by the set name.
        /// </summary>
        private static string GetDescrition(PropertyMapping mapping)
        {
            InfoStore sourceInfoStore = mapping.SourceSet.InfoStore;
            InfoStore targetInfoStore = mapping.TargetSet.InfoStore;

            string sourceStoreName = sourceInfoStore.PropertySetTypeName(mapping.SourceSet.CompositeType);
            string targetStoreName = targetInfoStore.PropertySetTypeName(mapping.TargetSet.CompositeType);

            if (sourceStoreName.Contains("Column Set"))
            {
                sourceStoreName = sourceStoreName.Substring(0, sourceStoreName.IndexOf("Column Set"));
                sourceStoreName = sourceStoreName.Trim();
            }
            if (targetStoreName.Contains("Column Set"))
            {
                targetStoreName = targetStoreName.Substring(0, targetStoreName.IndexOf("Column Set"));
                targetStoreName = targetStoreName.Trim();
            }
            if (sourceStoreName.Contains("Property Set"))
            {
                sourceStoreName = sourceStoreName.Substring(0, sourceStoreName.IndexOf("Property Set"));
                sourceStoreName = sourceStoreName.Trim();
            }
            if (targetStoreName.Contains("Property Set"))
            {
                targetStoreName = targetStoreName.Substring(0, targetStoreName.IndexOf("Property Set"));
                targetStoreName = targetStoreName.Trim();
            }

            string sourceText = string.Empty;
            if (!string.IsNullOrEmpty(sourceStoreName))
            {
                sourceText = string.Format(" ({0})", sourceStoreName);
            }

            string targetText = string.Empty;
            if (!string.IsNullOrEmpty(targetStoreName))
            {
                targetText = string.Format(" ({0})", targetStoreName);
            }

            // The set names come from GetShortenedName, so names from SQL stores are shortened.
            string sourceUrl = GetShortenedName(mapping, InfoStoreLocation.Source);
            string targetUrl = GetShortenedName(mapping, InfoStoreLocation.Target);

            return string.Format("Source{0}: {1}\nTarget{2}: {3}", sourceText, sourceUrl, targetText, targetUrl);
        }

        /// <summary>
        /// Returns the set name for the chosen side; for a store of the SQL generic type it is
        /// passed through TextUtils.GetShortUrl with a length of 55.
        /// </summary>
        private static string GetShortenedName(PropertyMapping mapping, InfoStoreLocation location)
        {
            InfoItemPropertySet set;
            InfoStore store;

            if (location == InfoStoreLocation.Source)
            {
                store = mapping.SourceSet.InfoStore;
                set = mapping.SourceSet;
            }
            else
            {
                store = mapping.TargetSet.InfoStore;
                set = mapping.TargetSet;
            }

            string name = set.Name;
            if (InfoStoreUtility.GetInfoStoreGenericType(store) == InfoStoreGenericType.Sql)
            {
                name = TextUtils.GetShortUrl(set.Name, 55);
            }
            return name;
        }

        /// <summary>
        /// Returns true when the step is hidden. ShowAlways wins outright. Hiding otherwise needs
        /// HideAlways, or HideIfProvidedByRuleEngine for a rule-engine mapping when the interaction
        /// level is not FullRuleEngine; even then the missing-properties and unmapped exceptions
        /// bring the step back. For example HideAlways with ExceptionShowIfUnmapped shows a mapping
        /// that has one unmapped property.
        /// </summary>
        private static bool HidePropertyMappingStep(PropertyMapping mapping, InfoItemCollection sourceItems)
        {
            PropertyMappingDialogs flags = Talnelio.Common.Options.OptionPropertyMappingDialogs;

            if ((flags & PropertyMappingDialogs.ShowAlways) > 0)
            {
                return false;
            }

            // A true showDialog here means the step is a candidate for hiding, subject to the
            // exceptions below.
            bool showDialog = false;
            if ((flags & PropertyMappingDialogs.HideAlways) > 0)
            {
                showDialog = true;
            }
            else if (mapping.CreatedByRuleEngine && (flags & PropertyMappingDialogs.HideIfProvidedByRuleEngine) > 0 && Talnelio.Common.Options.OptionRuleEngineInteractionLevel != RuleEngineInteractionLevel.FullRuleEngine)
            {
                showDialog = true;
            }

            if (!showDialog)
            {
                return false;
            }

            if ((flags & PropertyMappingDialogs.ExceptionShowIfMissingProperties) > 0 && mapping.HasMissingProperties(sourceItems))

                return false;
            if ((flags & PropertyMappingDialogs.ExceptionShowIfUnmapped) > 0 && !mapping.AllMapped)
            {

                return false;
            }

            return true;
        }

        /// <summary>
        /// Raises the Added modification on each given property, in list order.
        /// </summary>
        internal void CreateModifyPropertiesCommands(List<InfoItemProperty> modifiedProperties)
        {
            foreach (InfoItemProperty origianlProperty in modifiedProperties)
            {
                origianlProperty.RaiseModified(InfoItemPropertyModificationType.Added);
            }
        }

        /// <summary>
        /// The three Update methods hand the wizard's current mapping object to the target store's
        /// security object and log the update at debug level.
        /// </summary>
        public void UpdateSecurityEntityMapping()
        {
            _targetInfoStore.InfoStoreSecurity.UpdateSecurityEntityMapping(EntitiesMapping);
            Log.WriteLine(LogLevel.Debug, this, "Security entities mapping updated.");
        }

        public void UpdatePermissionMapping()
        {
            _targetInfoStore.InfoStoreSecurity.UpdatePermissionMapping(PermissionMapping);
            Log.WriteLine(LogLevel.Debug, this, "Permissions mapping updated.");
        }

        public void UpdateGroupMapping()
        {
            _targetInfoStore.InfoStoreSecurity.UpdateGroupMapping(GroupsMapping);
            Log.WriteLine(LogLevel.Debug, this, "Groups mapping updated.");

        }

        /// <summary>
        /// For each value mapping step, normalizes the target property's list, deletes the recorded
        /// removed values, then adds the recorded missing values and maps each one to itself.
        /// Returns the distinct properties touched; a recorded removed value always counts as a
        /// change, even when it was not in the list.
        /// </summary>
        public List<InfoItemProperty> UpdatePropertiesValues()
        {
            
            List<InfoItemProperty> modifiedProperties = new List<InfoItemProperty>();
            foreach (DeployWizardStepValueMapping Property in _allValueMappings)
            {
                InfoItemProperty targetProperty = Property.Property;
                PropertyValueMapping valueMapping = Property.ValueMapping;

                // Non-text properties without a list get an empty one, while Text and HTML
                // properties have their list set to null.
                if (targetProperty.ListValues == null && targetProperty.PropertyType != PropertyType.Text && targetProperty.PropertyType != PropertyType.HTML)
                {
                    targetProperty.ListValues = new List<string>();
                }
                else if (targetProperty.PropertyType == PropertyType.Text || targetProperty.PropertyType == PropertyType.HTML)
                {
                    targetProperty.ListValues = null;
                }

                // Missing values handling.
                var missingValues = _targetPropToMissingValues.GetValuesCollection(targetProperty);
                foreach (string missingValueStr in _targetPropToRemovedValues.GetValuesCollection(targetProperty))
                {
                    string toBeRemoved = missingValueStr;

                    // This exact string is replaced by the empty string before the list is
                    // searched.
                    if (toBeRemoved == "{D3A98B62-323C-4130-AA18-2CA791C9E57C}")
                        toBeRemoved = string.Empty;

                    if (targetProperty.ListValues.Contains(toBeRemoved))
                    {
                        targetProperty.ListValues.Remove(toBeRemoved);
                    }
                    if (!modifiedProperties.Contains(targetProperty))
                    {
                        modifiedProperties.Add(targetProperty);
                    }
                }

                foreach (string missingValueStr in missingValues)
                {
                    string val = missingValueStr;

                    if (val == "{D3A98B62-323C-4130-AA18-2CA791C9E57C}")
                        val = string.Empty;

                    bool wereValuesAdded = false;
                    // With no list, as for Text and HTML, AddListValue is called for every value
                    // and the property counts as modified each time.
                    if (targetProperty.ListValues != null)
                    {
                        if (!targetProperty.ListValues.Contains(val))
                        {
                            targetProperty.AddListValue(val);
                            wereValuesAdded = true;
                        }
                    }
                    else
                    {
                        targetProperty.AddListValue(val);
                        wereValuesAdded = true;
                    }

                    if (wereValuesAdded)
                    {
                        if (!modifiedProperties.Contains(targetProperty))
                        {
                            modifiedProperties.Add(targetProperty);
                        }
                    }
                    // Each missing value maps to itself; for example a value "Draft" added to the
                    // list becomes the mapped value for the source value "Draft".
                    valueMapping[val] = val;




                }


            }

            return modifiedProperties;
        }

        /// <summary>
        /// Marks newProperty as always shown only when oldProperty was already registered, so the
        /// rule follows a property that is replaced. The null value sets these entries apart from
        /// configuration entries, whose value is the dummy marker.
        /// </summary>
        public void AlwaysShowMapping(InfoItemProperty oldProperty, InfoItemProperty newProperty)
        {
            if (_propertiesToShowMapping.ContainsKey(oldProperty))
            {
                _propertiesToShowMapping[newProperty] = null;
            }
        }
        /// <summary>
        /// Registers the property unconditionally; a repeated call only rewrites the null value.
        /// </summary>
        public void AlwaysShowMapping(InfoItemProperty property)
        {
            _propertiesToShowMapping[property] = null;
        }

        /// <summary>
        /// Replaces, rather than extends, the missing values recorded for the property.
        /// </summary>
        public void SetPropertyMissingValues(InfoItemProperty property, List<string> missingValues)
        {
            _targetPropToMissingValues.RemoveKey(property);
            _targetPropToMissingValues.AddValueRange(property, missingValues);
        }

        public void ClearPropertyMissingValues(InfoItemProperty property)
        {
            _targetPropToMissingValues.RemoveKey(property);
        }

        /// <summary>
        /// Replaces, rather than extends, the removed values recorded for the property.
        /// </summary>
        public void SetPropertyRemovedValues(InfoItemProperty property, List<string> missingValues)
        {
            _targetPropToRemovedValues.RemoveKey(property);
            _targetPropToRemovedValues.AddValueRange(property, missingValues);
        }

        public void ClearPropertyRemovedValues(InfoItemProperty property)
        {
            _targetPropToRemovedValues.RemoveKey(property);
        }

        #region Classes, properties etc ...

        /// <summary>
        /// Both properties pass straight through to PermissionMapping, which must already be set.
        /// </summary>
        public bool IsStrict
        {
            get { return PermissionMapping.IsStrict; }
            set { PermissionMapping.IsStrict = value; }
        }

        public bool BreakInheritance
        {
            get { return PermissionMapping.BreakInheritance; }
            set { PermissionMapping.BreakInheritance = value; }
        }

        /// <summary>
        /// Raised in the constructor; the methods in this class do not read them.
        /// </summary>
        public bool IsCompositeFirstTime { get; set; }
        public bool OldSecurityValue { get; set; }
        public bool DeployFilesChanged { get; set; }
        public bool DeployStructureChanged { get; set; }
        public bool DeploySecurityChanged { get; set; }

        #region Generate Property and Value Mapping And OPtion Generate Options and Security mapping

        /// <summary>
        /// Null until security deployment is enabled, either in the constructor or later in
        /// SetupSteps.
        /// </summary>
        public GenerateSecurityMappings SecurityMappingsGenerator { get; private set; }
        public GenerateCompositeOptions OptionsMappingGenerator { get; private set; }

        #region GenerateSecurityMapping

        /// <summary>
        /// Runs the entity, group and permission suggestions on thread-pool threads. Each kind has
        /// an in-progress flag guarded by lock(this) and a manual-reset handle; each Wait method
        /// blocks only while its flag is raised. The group and permission starters reset their
        /// handle under the same lock before queuing a new run.
        /// </summary>
        public class GenerateSecurityMappings
        {
            /// <summary>
            /// Each flag is raised from the moment a run is requested until its worker finishes,
            /// and is read and written only under lock(this).
            /// </summary>
            bool _isGeneratingEntityMapping;
            bool _isGeneratingGroupMapping;
            bool _isGeneratingPermissionMapping;
            private readonly InfoItemCollection _sourceItems;
            private readonly InfoItem _targetItem;
            public SecurityEntityMapping EntityMapping { get; private set; }
            public PermissionMapping PermissionMapping { get; private set; }
            public SecurityGroupsMapping GroupsMapping { get; private set; }
            public DeployItemsOptions Options { get; set; }
            /// <summary>
            /// Manual-reset handles stay signalled after a run ends until the next run of the same
            /// mapping is queued.
            /// </summary>
            private readonly EventWaitHandle _waitEntityMappingHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            private readonly EventWaitHandle _waitGroupMappingHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            private readonly EventWaitHandle _waitPermissionMappingHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

            public GenerateSecurityMappings(SecurityEntityMapping entityMapping, PermissionMapping permissionMapping, SecurityGroupsMapping groupsMapping, InfoItemCollection sourceItems, InfoItem targetItem)
            {
                EntityMapping = entityMapping;
                PermissionMapping = permissionMapping;
                GroupsMapping = groupsMapping;
                _sourceItems = sourceItems;
                _targetItem = targetItem;

            }

            /// <summary>
            /// Thread-pool entry point for entity suggestions. A failure is logged at debug level,
            /// after which the handle is set and the flag cleared.
            /// </summary>
            public void GenerateEntityMapping(object obj)
            {
                Log.WriteLine(LogLevel.Debug, this, "Generating suggestion for entity mapping");
                try
                {
                    EntityMapping.GenerateSuggestion(_sourceItems, _targetItem);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Debug, this, "Failed generating suggestion for entity mapping", e);
                }

                // The handle is set before the flag is cleared, so a waiter that saw the flag
                // raised is released.
                _waitEntityMappingHandle.Set();
                lock (this)
                {
                    _isGeneratingEntityMapping = false;
                }
            }

            /// <summary>
            /// The flag is raised before queuing, so a WaitForEntityMapping call right after this
            /// returns treats the run as in progress.
            /// </summary>
            public void GenerateEntityMapping()
            {

                lock (this)
                {
                    _isGeneratingEntityMapping = true;
                }
                ThreadPool.QueueUserWorkItem(GenerateEntityMapping);
            }

            public void WaitForEntityMapping()
            {
                if (IsGeneratingEntityMapping)
                {
                    _waitEntityMappingHandle.WaitOne();
                }
            }

            public void GenerateGroupMapping(object obj)
            {
                Log.WriteLine(LogLevel.Debug, this, "Generating suggestion for group mapping");
                try
                {

                    // With no source items the run ends at once; the finally block still sets the
                    // handle and clears the flag.
                    if (_sourceItems.Count == 0)
                        return;
                    InfoStoreSecurity infoStoreSecurity = _sourceItems[0].InfoStore.InfoStoreSecurity;
                    // Options must have been assigned before this run; SetupSteps does so just
                    // before starting it.
                    InfoItemCollection itemsWithACLParticipating = Options.GetItemsWithACLParticipatingAccordingToOptions(_sourceItems);

                    GroupCollection sourceGroups = infoStoreSecurity.GetMappingGroups(itemsWithACLParticipating, true);
                    GroupCollection targetGroups = Options.GetTargetGroups();
                    GroupsMapping.GenerateSuggestion(sourceGroups, targetGroups);







                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Debug, this, "Failed generating suggestion for group mapping", e);
                }
                finally
                {
                    _waitGroupMappingHandle.Set();
                    lock (this)
                    {
                        _isGeneratingGroupMapping = false;
                    }
                }
            }

            public void GenerateGroupMapping()
            {

                lock (this)
                {
                    // Resetting under the same lock as raising the flag keeps a waiter from
                    // finding the flag raised while the previous run's handle is still signalled.
                    _waitGroupMappingHandle.Reset();
                    _isGeneratingGroupMapping = true;
                }
                ThreadPool.QueueUserWorkItem(GenerateGroupMapping);
            }

            public void WaitForGroupMapping()
            {
                if (IsGeneratingGroupMapping)
                {
                    _waitGroupMappingHandle.WaitOne();
                }
            }

            /// <summary>
            /// Thread-pool entry point for permission suggestions; the finally block releases
            /// waiters even when generation fails.
            /// </summary>
            public void GeneratePermissionMapping(object obj)
            {
                Log.WriteLine(LogLevel.Debug, this, "Generating permission mapping for deployment into target '{0}'", _targetItem.Url);
                try
                {
                    PermissionMapping.GenerateSuggestion(_targetItem, _sourceItems, Options);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Debug, this, "Failed generating suggestion for permission mapping", e);
                }
                finally
                {
                    _waitPermissionMappingHandle.Set();
                    lock (this) { _isGeneratingPermissionMapping = false; }
                }
            }

            public void GeneratePermissionMapping()
            {

                lock (this)
                {
                    _waitPermissionMappingHandle.Reset();
                    _isGeneratingPermissionMapping = true;
                }
                ThreadPool.QueueUserWorkItem(GeneratePermissionMapping);
            }

            public void WaitForPermissionMapping()
            {
                if (IsGeneratingPermissionMapping)
                {
                    _waitPermissionMappingHandle.WaitOne();
                }
            }

            /// <summary>
            /// Read under lock(this) so the value written by the worker thread is the one observed.
            /// </summary>
            private bool IsGeneratingEntityMapping
            {
                get
                {
                    lock (this) { return _isGeneratingEntityMapping; }
                }
            }

            private bool IsGeneratingGroupMapping
            {
                get
                {
                    lock (this) { return _isGeneratingGroupMapping; }
                }
            }
            private bool IsGeneratingPermissionMapping
            {
                get
                {
                    lock (this) { return _isGeneratingPermissionMapping; }
                }
            }
        }
        #endregion


        #region Generate Deploy Items Options
        /// <summary>
        /// Runs DeployItemsOptions.CreateOptions on a thread-pool thread. WaitForDeployItemsOptions
        /// blocks until that run finishes, or returns at once when no run is flagged.
        /// </summary>
        public class GenerateCompositeOptions
        {
            private bool _isCreatingOptions;
            private readonly EventWaitHandle _waitOptionsHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            public DeployItemsOptions Options { get; private set; }
            public GenerateCompositeOptions(DeployItemsOptions options)
            {
                Options = options;
            }

            /// <summary>
            /// Failures are logged; the finally block sets the handle and clears the flag, so
            /// waiters are released even when option creation fails.
            /// </summary>
            public void GenerateDeployItemsOptions(object obj)
            {
                try
                {
                    Options.CreateOptions();
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Debug, this, "Failed generating Deploy Items Options ", e);
                }
                finally
                {
                    _waitOptionsHandle.Set();
                    lock (this) { _isCreatingOptions = false; }
                }
            }
            public void GenerateDeployItemsOptions()
            {

                // The flag is raised before queuing, so the constructor's wait right after this
                // call blocks instead of returning early.
                IsCreatingOptions = true;


                ThreadPool.QueueUserWorkItem(GenerateDeployItemsOptions);
            }

            public void WaitForDeployItemsOptions()
            {
                if (IsCreatingOptions)
                {
                    _waitOptionsHandle.WaitOne();
                }
            }
            /// <summary>
            /// The setter locks on this object; the getter reads the field directly.
            /// </summary>
            public bool IsCreatingOptions
            {
                get
                {
                    return _isCreatingOptions;
                }
                set
                {
                    lock (this)
                    {
                        _isCreatingOptions = value;
                    }
                }
            }
        }
        #endregion


        #endregion

        #endregion

    }


}
