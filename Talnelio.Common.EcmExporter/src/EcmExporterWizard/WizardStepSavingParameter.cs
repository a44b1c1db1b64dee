/*
 * Validates the destination folder when the wizard is finished, then writes the export files for
 * each source-to-target pair and the global security mapping files. AllowMovingDone runs the
 * checks, may create or empty the folder, and stores it in ExporterSettings. It then calls
 * SaveExportSettings and SaveMapping in that order, and any false result keeps the wizard open.
 * SaveExportSettings uses SaveXmlParams, GenerateAutomigrationFile and FlatFolders for each pair,
 * and shares the _destinationFolder field with AllowMovingDone. Directory, File and DirectoryInfo
 * without a namespace come from Pri.LongPath; System.IO types are always written out in full.
 */
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.Windows.Wizard;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporterWizard {
    /// <inheritdoc />
    public class WizardStepSavingParameter : WizardStep {
        /// <summary>
        /// Normalized destination path. AllowMovingDone sets it, and SaveExportSettings replaces it
        /// only when it strips a trailing suffix.
        /// </summary>
        private string _destinationFolder;
        /// <summary>
        /// Taken from the wizard at construction. Its Name starts every message box caption here
        /// and is part of the length-checked project path.
        /// </summary>
        private readonly IEcmXmlStoreExporter _exporter;

        /// <summary>
        ///  Construcotr of <see cref="WizardStepSavingParameter"/>.
        /// </summary>
        /// <param name="manager"><see cref="WizardManager"/>.</param>
        public WizardStepSavingParameter(WizardManager manager)
            : base(manager) {
            // The manager must be an ExporterWizard, or this cast throws. Every later cast of the
            // manager relies on the same rule.
            _exporter = ((ExporterWizard)manager).Exporter;

            this.Panel = new WizardPanelSavingParameter(_exporter);
            this.Title = bi.arm(28114);
            base.Type = PageType.Inner;
            this.Description = bi.arm(28098);
            base.SetButtonValues(false, true, true, true, RaiseButtonEvent.Back);
        }

        /// <inheritdoc />
        protected override void Loading() {
            // A saved destination replaces the panel's value only when it is non-empty. Base
            // loading runs before the panel's own Loading.
            if (!string.IsNullOrEmpty(((ExporterWizard)base.Manager).Parameters.DestinationFolder))
                ((WizardPanelSavingParameter)base.Panel).DestinationFolder = ((ExporterWizard)base.Manager).Parameters.DestinationFolder;
            base.Loading();
            ((WizardPanelSavingParameter)base.Panel).Loading();
        }

        /// <inheritdoc />
        public override bool AllowMovingBack() {
            // The step can only be left backward or by finishing, since AllowMovingNext refuses.
            return true;
        }

        /// <inheritdoc />
        public override bool AllowMovingNext() {
            return false;
        }

        /// <inheritdoc />
        public override bool AllowMovingDone() {
            // This is more than a check: it shows dialogs, can create or delete folders and writes
            // files. It returns true only after every save has succeeded.
            var panel = (WizardPanelSavingParameter)base.Panel;
            _destinationFolder = panel.DestinationFolder;

            // The last character is dropped when the path ends with this suffix, so appending the
            // suffix below does not double it.
            if (_destinationFolder.EndsWith(bi.arm(19025)))
                _destinationFolder = _destinationFolder.Remove(_destinationFolder.Length - 1, 1);



            // The normalized result is the path that all later checks, folder operations and
            // settings use.
            _destinationFolder = DirUtil.RemoveTrailingSpaceofFolderNames(_destinationFolder);
            // The limit covers folder, suffix, exporter name and a closing string. For example, a
            // 140-character folder and a 12-character exporter name already reach 152, so the user
            // sees the length and stays on this step.
            var projectPath = _destinationFolder + bi.arm(19025) + _exporter.Name + bi.arm(19601);
            if (projectPath.Length > 150) {
                MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(20340), projectPath.Length);
                return false;
            }

            // Two cases set this flag: the path does not start with its own root, or building
            // DirectoryInfo throws.
            var accessDenied = false;
            try {
                var destinationFolderInfo = new DirectoryInfo(_destinationFolder);
                // A relative path is resolved against the current directory, so its root is not
                // its prefix and it is rejected. The comparison ignores case, so "c:\" matches
                // "C:\".
                if (!_destinationFolder.StartsWith(destinationFolderInfo.Root.FullName, StringComparison.InvariantCultureIgnoreCase))
                    accessDenied = true;

                // Only the last folder level is ever created, so the parent must already exist. A
                // drive root has no parent and skips this check.
                if (destinationFolderInfo.Parent != null && destinationFolderInfo.Parent.Exists == false) {
                    MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(28265), destinationFolderInfo.Parent.FullName);
                    return false;
                }
            } catch {
                // Any exception here, for example from characters a path cannot hold, counts as a
                // path that cannot be used.
                accessDenied = true;
            }

            if (accessDenied) {
                MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(20331), string.Empty);
                return false;
            }

            // For a missing folder the user decides: Yes creates it, No leaves the wizard on this
            // step.
            if (!Directory.Exists(_destinationFolder)) {
                if (MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(28255)) == DialogResult.Yes) {
                    try {
                        Directory.CreateDirectory(_destinationFolder);
                    } catch {
                        MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(28600));
                        return false;
                    }
                } else {
                    return false;
                }
            } else {

                // System.IO.DirectoryInfo is used here for the file scan and listing.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(_destinationFolder);
                try {
                    // The search runs through all subfolders. Any match always returns false:
                    // after OK the folder browser only puts its choice into the panel, and the
                    // user must press Done again so the new path is checked from the start.
                    if (dirInfo.GetFiles(bi.arm(28591), System.IO.SearchOption.AllDirectories).Length > 0) {
                        DialogResult dr = MessageBoxManager.Instance.Show(panel, bi.arm(28561), _exporter.Name + bi.arm(28616),
                                                         MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (dr == DialogResult.OK) {
                            FolderBrowserDialog fbd = new FolderBrowserDialog();
                            if (fbd.ShowDialog() == DialogResult.OK) {
                                panel.DestinationFolder = fbd.SelectedPath;
                            }

                        }
                        return false;
                    } else if (dirInfo.GetFileSystemInfos().Length > 0) {

                        DialogResult res = MessageBoxManager.Instance.Show(panel, bi.arm(28476), _exporter.Name + bi.arm(18547),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (res == DialogResult.Yes) {
                            try {
                                Directory.Delete(_destinationFolder, true);
                            } catch { }
                        } else {
                            return false;
                        }
                    }
                } catch (Exception ex) {
                    // Errors from the scan or the delete are only logged, and the code still goes
                    // on to create the folder.
                    Log.WriteLine(LogLevel.Low, this, bi.arm(27931), ex);
                }


                // This recreates the folder after the recursive delete above.
                try {
                    Directory.CreateDirectory(_destinationFolder);
                } catch {
                    MessageBoxManager.Instance.Show(_exporter.Name + bi.arm(18547), panel, bi.arm(28600));
                    return false;
                }
            }
            // The folder is saved to settings before any export file is written, so it stays saved
            // even when a later save fails.
            ExporterSettings.DestinationFolder = _destinationFolder;
            ExporterSettings.Save();
            // Export settings are written before the security mappings. A failure in either keeps
            // the wizard open.
            if (!SaveExportSettings())
                return false;

            if (!SaveMapping())
                return false;
            return true;
        }


        /// <summary>
        /// Writes, for each source-to-target pair, an XML parameter file and a two-row
        /// comma-separated file under the destination. Mapping files are written once per target
        /// list under the global mapping folder. Any exception is logged and gives false, and files
        /// already written for earlier pairs stay on disk.
        /// </summary>
        private bool SaveExportSettings() {
            try {

                // This reads the panel's current text, not _destinationFolder. The field is
                // replaced only when the suffix is stripped here.
                string destinationFolder = ((WizardPanelSavingParameter)this.Panel).DestinationFolder;
                if (destinationFolder.EndsWith(bi.arm(19025))) {
                    destinationFolder = destinationFolder.Remove(destinationFolder.Length - 1, 1);
                    _destinationFolder = destinationFolder;
                }

                var globalMappingFolder = ((WizardPanelSavingParameter)this.Panel).GlobalMappingFolder;

                // Holds the target lists whose mapping files are already written, so pairs that
                // share a list write them only once.
                var exportedItems = new List<SpItem>();

                foreach (var pair in ((ExporterWizard)_manager).SourceTargetMapping) {
                    // The subfolder name joins the first source folder's name and the target's
                    // name. An empty Source array makes FirstOrDefault return null, the Name
                    // access throws, and the method returns false.
                    var sourceFolder = pair.Source.FirstOrDefault().Name + bi.arm(26898) + pair.Target.Name;

                    var destination = System.IO.Path.Combine(destinationFolder, sourceFolder);
                    var exportLocation = bi.arm(28031);
                    var settingsFolder = bi.arm(28007);
                    var dataFolder = bi.arm(28013);
                    // Three paths under the pair's subfolder are built, but only the data folder
                    // is created here. The settings path only ends up inside the record returned
                    // by GenerateAutomigrationFile.
                    var exportLocationPath = System.IO.Path.Combine(@destination, exportLocation);
                    var dataFolderPath = System.IO.Path.Combine(@destination, dataFolder);
                    var settingsFolderPath = System.IO.Path.Combine(@destination, settingsFolder);

                    if (!Directory.Exists(dataFolderPath))
                        Directory.CreateDirectory(dataFolderPath);
                    var xmlFileName = System.IO.Path.Combine(dataFolderPath, sourceFolder + bi.arm(27990));
                    var iniFilePath = System.IO.Path.Combine(settingsFolderPath, sourceFolder + bi.arm(27995));

                    // The export location path becomes the filter text in the XML file. An error
                    // in SaveXmlParams comes back as an ApplicationException and is caught below.
                    SaveXmlParams(((ExporterWizard)_manager).Parameters, ((ExporterWizard)_manager).AutoDownloadItems, exportLocationPath, xmlFileName, pair.Source);

                    var exporterName = ((ExporterWizard)_manager).Exporter.Name;
                    var customOptions = ((ExporterWizard)_manager).Parameters.CustomParams;



                    // Reflection looks for a public instance field, not a property, with this name
                    // on the custom parameters. When the field exists, its formatted value is
                    // added to the system name, which is trimmed at its end before use.
                    var usernameProperty = customOptions.GetType().GetField(bi.arm(27996), BindingFlags.Public | BindingFlags.Instance);
                    if (usernameProperty != null)
                        exporterName += string.Format(bi.arm(27969), usernameProperty.GetValue(customOptions));

                    var autoMigrationParam = GenerateAutomigrationFile(exporterName.TrimEnd(), pair.Source,
                        exportLocationPath, iniFilePath, xmlFileName, pair.Target.SiteUrl, pair.Target.Url);
                    var fileORileInfo = string.Empty;
                    var fileContent = string.Empty;
                    // Each public property of the record gives one column: its DisplayName goes in
                    // the header row and its value in the data row. A property without
                    // DisplayNameAttribute makes the [0] index throw, and the method returns
                    // false.
                    var properties = autoMigrationParam.GetType().GetProperties();
                    for (var i = 0; i < properties.Length; i++) {
                        var pi = properties[i];
                        var displayName = ((DisplayNameAttribute)pi.GetCustomAttributes(typeof(DisplayNameAttribute), false)[0]).DisplayName;
                        fileORileInfo += displayName + bi.arm(16910);
                        var value = pi.GetValue(autoMigrationParam, null);
                        // A null value still adds an empty field, so the data row keeps the same
                        // number of columns as the header.
                        if (value != null)
                            fileContent += string.Format(bi.arm(27978), value);
                        else
                            fileContent += string.Empty + bi.arm(16910);
                    }

                    // Trailing commas are removed from both rows after the loop.
                    fileORileInfo = fileORileInfo.TrimEnd(',');
                    fileContent = fileContent.TrimEnd(',');

                    // The file sits next to the XML file with only its extension changed, and
                    // holds the header row, a separator and then the value row.
                    File.WriteAllText(System.IO.Path.ChangeExtension(xmlFileName, bi.arm(27983)), fileORileInfo + bi.arm(25264) + fileContent);

                    // A folder target is replaced by its parent list, so all property and value
                    // mappings are grouped by list.
                    var importListName = pair.Target as SpFolder != null ? ((SpFolder)pair.Target).GetParentList() : pair.Target;
                    if (!exportedItems.Contains(importListName)) {
                        #region Property Mapping
                        var propertyPair = ((ExporterWizard)_manager).PropertyMapping[importListName];

                        //Check if foler exist or not exist create
                        var projectProperationFolder = System.IO.Path.Combine(globalMappingFolder, bi.arm(25270));

                        if (!Directory.Exists(projectProperationFolder))
                            Directory.CreateDirectory(projectProperationFolder);

                        // Mapping files go into a folder named by the list's GUID, so lists with
                        // the same title do not overwrite each other.
                        var folderProperationPath = System.IO.Path.Combine(projectProperationFolder, importListName.GUID.ToString());
                        if (!Directory.Exists(folderProperationPath))
                            Directory.CreateDirectory(folderProperationPath);

                        //Save XML
                        if (propertyPair != null && propertyPair.Count > 0)
                            PropertyPair.Save(System.IO.Path.Combine(folderProperationPath, bi.arm(18299)), pair.Target, propertyPair);
                        #endregion

                        #region Value Mapping
                        var mappingRoot = ((ExporterWizard)_manager).ValueMapping;
                        // A value mapping is chosen when its key contains the list name as a
                        // substring and at least one entry targets that exact name. A list named
                        // "Docs" therefore also matches the key "MyDocs". The ?. operator leaves
                        // null when there is no value mapping, and the null check below then skips
                        // the loop.
                        var valueMappings = mappingRoot?.Where(a => a.Key.Contains(importListName.Name) && a.Value.Any(b => b.Target == importListName.Name));

                        if (valueMappings != null) {
                            foreach (var valueMapping in valueMappings)
                                ValuePair.Save(System.IO.Path.Combine(folderProperationPath, valueMapping.Key + bi.arm(26896)), valueMapping.Value);
                        }
                        #endregion

                        exportedItems.Add(importListName);
                    }
                }
            } catch (Exception ex) {
                // The first failure stops the loop over pairs.
                Log.WriteLine(LogLevel.Low, this, bi.arm(25255), ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Saving the params used for exporting.
        /// </summary>
        /// <param name="exportParams">The export params.</param>
        /// <param name="autoDownloadItems">The auto download items flag.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="pathFile">The path of the file.</param>
        /// <param name="srcFolders">The source folders.</param>
        private void SaveXmlParams(ExportParams exportParams, bool autoDownloadItems, string filter, string pathFile, Talnelio.Common.EcmExporter.Folder[] srcFolders) {
            // The document has a declaration, a root element whose attributes hold credentials and
            // flags, the filter text, one condition per folder after flattening, empty placeholder
            // elements and the serialized custom options. Any failure is wrapped in an
            // ApplicationException.
            try {
                var xmlDoc = new XmlDocument();
                var declaration = xmlDoc.CreateXmlDeclaration(bi.arm(22314), bi.arm(22318), null);
                xmlDoc.AppendChild(declaration);
                var parameters = xmlDoc.CreateElement(bi.arm(22272));
                parameters.SetAttribute(bi.arm(22288), exportParams.UserName);
                parameters.SetAttribute(bi.arm(22281), exportParams.Password);
                parameters.SetAttribute(bi.arm(22297), exportParams.Connection);
                // The boolean is stored as one of two fixed strings, not through ToString.
                parameters.SetAttribute(bi.arm(22390), autoDownloadItems ? bi.arm(22382) : bi.arm(22372));
                var filterNode = xmlDoc.CreateElement(bi.arm(22004));
                var filterComment = xmlDoc.CreateComment(bi.arm(21740));
                var filterCondition = xmlDoc.CreateElement(bi.arm(21905));

                filterNode.InnerText = filter;

                parameters.SetAttribute(bi.arm(21597), bi.arm(22382));
                parameters.AppendChild(filterNode);
                // The root is attached to the document before its remaining children, which are
                // added in the order they appear here.
                xmlDoc.AppendChild(parameters);
                parameters.AppendChild(filterComment);
                // Folders covered by a recursive selected ancestor are left out. Each condition
                // holds the path as text, an id attribute only when the id is non-empty, and the
                // Recursive flag as "True" or "False".
                foreach (var folder in FlatFolders(srcFolders)) {
                    var condition = xmlDoc.CreateElement(bi.arm(28509));
                    condition.InnerText = folder.Path;
                    if (!string.IsNullOrEmpty(folder.Id)) {
                        var attr = xmlDoc.CreateAttribute(bi.arm(28486));
                        attr.Value = folder.Id;
                        condition.Attributes.Append(attr);
                    }

                    var recursiveAttr = xmlDoc.CreateAttribute(bi.arm(28495));
                    recursiveAttr.Value = folder.Recursive.ToString();
                    condition.Attributes.Append(recursiveAttr);
                    filterCondition.AppendChild(condition);
                }
                parameters.AppendChild(filterCondition);

                var conditionComment = xmlDoc.CreateComment(bi.arm(22364));
                parameters.AppendChild(conditionComment);

                var rootPath = xmlDoc.CreateElement(bi.arm(27829));
                parameters.AppendChild(rootPath);

                var oringFilter = xmlDoc.CreateElement(bi.arm(27669));
                // InnerXml parses this text as markup, so OringFilter.ToString must give a
                // well-formed fragment or the whole save fails.
                oringFilter.InnerXml = exportParams.OringFilter.ToString();
                parameters.AppendChild(oringFilter);

                var ecmSystem = xmlDoc.CreateElement(bi.arm(27649));
                ecmSystem.InnerXml = bi.arm(16940);
                parameters.AppendChild(ecmSystem);

                var srcFolderPath = xmlDoc.CreateElement(bi.arm(21576));
                srcFolderPath.InnerText = filter + bi.arm(22003);
                parameters.AppendChild(srcFolderPath);

                var automigration = xmlDoc.CreateElement(bi.arm(21942));
                parameters.AppendChild(automigration);

                // This element gets three empty child elements.
                var sourceId = xmlDoc.CreateElement(bi.arm(21891));
                var Ecm = xmlDoc.CreateElement(bi.arm(21900));
                sourceId.AppendChild(Ecm);
                var srcID = xmlDoc.CreateElement(bi.arm(21930));
                sourceId.AppendChild(srcID);
                var storageLocation = xmlDoc.CreateElement(bi.arm(22363));
                sourceId.AppendChild(storageLocation);
                parameters.AppendChild(sourceId);

                var customOptions = xmlDoc.CreateElement(bi.arm(22355));
                var xmlSaveOptions = new XmlDocument();
                // The options object is serialized with Utils.SerializeToXml and parsed again.
                // LastChild is the root element even after an XML declaration, and its inner
                // markup is copied into the options element.
                var optionsObject = ((ICustomOptions)exportParams.CustomParams).GetPasswordEncryptedCustomOptions();

                xmlSaveOptions.LoadXml(Utils.SerializeToXml(optionsObject));
                customOptions.InnerXml = xmlSaveOptions.LastChild.InnerXml;
                parameters.AppendChild(customOptions);

                // XmlTextWriter with a null encoding writes UTF-8, and the output is indented.
                using (var writer = new XmlTextWriter(pathFile, null)) {
                    writer.Formatting = Formatting.Indented;
                    xmlDoc.Save(writer);
                }
            } catch (Exception ex) {
                throw new ApplicationException(bi.arm(21994), ex);
            }
        }
        /// <summary>
        /// Writes the four security mapping files into four subfolders of the global mapping folder
        /// and creates any missing subfolder first. The value, entity, group and role files go into
        /// the first, second, third and fourth folder built below. An exception stops the remaining
        /// saves, is logged and gives false.
        /// </summary>
        private bool SaveMapping() {

            try {
                var globalMappingFolder = ((WizardPanelSavingParameter)this.Panel).GlobalMappingFolder;

                var userPolicyDestFile = System.IO.Path.Combine(globalMappingFolder, bi.arm(23081));
                var groupUserDestFile = System.IO.Path.Combine(globalMappingFolder, bi.arm(23067));
                var roleDestFile = System.IO.Path.Combine(globalMappingFolder, bi.arm(23048));
                var securityFolderPath = System.IO.Path.Combine(globalMappingFolder, bi.arm(23163));

                var valueMappingFile = System.IO.Path.Combine(userPolicyDestFile, bi.arm(23141));
                var entityMappingFile = System.IO.Path.Combine(groupUserDestFile, bi.arm(23472));
                var groupMappingFile = System.IO.Path.Combine(roleDestFile, bi.arm(23122));
                var roleMappingFile = System.IO.Path.Combine(securityFolderPath, bi.arm(23108));

                foreach (var folder in new List<string> {
                    userPolicyDestFile,
                    groupUserDestFile,
                    roleDestFile,
                    securityFolderPath
                }) {
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                }

                // The saves run in a fixed order: value, group, entity, role. A failure leaves the
                // earlier files written and the later ones missing.
                var securityMapping = ((ExporterWizard)_manager).SecurityMapping;

                securityMapping.ValueMapping.Save(valueMappingFile);
                securityMapping.GroupMapping.Save(groupMappingFile);
                securityMapping.EntityMapping.Save(entityMappingFile);
                securityMapping.RoleMapping.Save(roleMappingFile);

            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Low, this, bi.arm(25319), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the record whose properties SaveExportSettings writes as columns.
        /// SaveExportSettings passes the settings-file path as projectPath and the XML file path as
        /// specificationTemplatePath. The path and id lists get a separator after every entry,
        /// including the last: folders A and B give A, separator, B, separator. A null id adds
        /// nothing but its separator.
        /// </summary>
        private AutoMigrationParam GenerateAutomigrationFile(string system, Folder[] sourcePath, string exportLocation, string projectPath, string specificationTemplatePath, string siteCollUrl, string targetUrl) {
            var sourceId = string.Empty;
            var sourcePathStr = string.Empty;
            foreach (var f in FlatFolders(sourcePath)) {
                sourcePathStr += f.Path + bi.arm(25283);
                sourceId += f.Id + bi.arm(25283);
            }

            // The boolean panel options are stored as "True" or "False" text, and
            // IsAlreadyExported is always "False".
            var automigrationParam = new AutoMigrationParam() {
                ECMSystem = system,
                ProjectPath = projectPath,
                ExportLocation = exportLocation,
                SourcePath = sourcePathStr,
                SpecificationTemplatePath = specificationTemplatePath,

                SourceID = sourceId,
                UsingMigrationAPI = ((WizardPanelSavingParameter)Panel).UseMigrationAPI.ToString(),
                Verification = ((WizardPanelSavingParameter)Panel).Verification.ToString(),
                IsAlreadyExported = false.ToString(),
                TargetUrl = targetUrl,
                SiteCollectionUrl = siteCollUrl,
                Schedule = ((WizardPanelSavingParameter)Panel).ScheduleDateTime,
            };

            return automigrationParam;
        }

        /// <summary>
        /// Yields the folders that no recursive selected ancestor already covers, walking each
        /// folder's whole Parent chain. For example, with A (recursive), its child A/B and C
        /// selected, only A and C are yielded. If A is not recursive, A/B is kept as well.
        /// Iteration is lazy and keeps the input order.
        /// </summary>
        private static IEnumerable<Folder> FlatFolders(Folder[] folders) {
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < folders.Length; i++) {
                var folder = folders[i];
                var parent = folder.Parent;
                var isChild = false;
                while (parent != null) {
                    // Array.IndexOf tests membership with Equals. The walk stops at the first
                    // ancestor that covers the folder.
                    if (Array.IndexOf(folders, parent) != -1 && parent.Recursive) {
                        isChild = true;
                        if (isChild)
                            break;
                    }

                    parent = parent.Parent;
                }

                if (isChild)
                    continue;

                yield return folder;
            }
        }

        /// <summary>
        /// Maps each listed condition operator to its text. Any other enum value gets the default
        /// text.
        /// </summary>
        private static string ConditionOperator(ConditionOperator co) {
            switch (co) {
                case Talnelio.Common.EcmExporter.ConditionOperator.Contains:
                return bi.arm(19679);

                case Talnelio.Common.EcmExporter.ConditionOperator.Between:
                return bi.arm(19585);

                case Talnelio.Common.EcmExporter.ConditionOperator.EQ:
                return bi.arm(27766);

                case Talnelio.Common.EcmExporter.ConditionOperator.GT:
                return bi.arm(27769);

                case Talnelio.Common.EcmExporter.ConditionOperator.LT:
                return bi.arm(27754);

                case Talnelio.Common.EcmExporter.ConditionOperator.NEQ:
                return bi.arm(27735);

                case Talnelio.Common.EcmExporter.ConditionOperator.Like:
                return bi.arm(19707);

                case Talnelio.Common.EcmExporter.ConditionOperator.UnLike:
                return bi.arm(27718);

                case Talnelio.Common.EcmExporter.ConditionOperator.CSVInclusion:
                return bi.arm(19514);

                case Talnelio.Common.EcmExporter.ConditionOperator.CSVExclusion:
                return bi.arm(19652);

                default:
                return bi.arm(28080);
            }
        }
        /// <summary>
        /// Builds one element per filter pair with id, title, type and operator attributes, plus a
        /// child that holds each value through ToString. Only the inner markup is returned, not the
        /// wrapper element, so a null or empty filter gives an empty string. A pair whose Value is
        /// not a FilterValue throws at the cast.
        /// </summary>
        private static string FilterToXml(IEnumerable<PropertyValuePair> filter) {
            var doc = new XmlDocument();
            var filterNode = doc.CreateElement(bi.arm(27829));
            doc.AppendChild(filterNode);
            if (filter != null) {
                foreach (var pair in filter) {
                    var filterProp = doc.CreateElement(bi.arm(28060));
                    filterProp.SetAttribute(bi.arm(28044), pair.Property.Id);
                    filterProp.SetAttribute(bi.arm(28073), pair.Property.Title);
                    filterProp.SetAttribute(bi.arm(17590), pair.Property.PropertyType.ToString());

                    var filterValue = (FilterValue)pair.Value;
                    filterProp.SetAttribute(bi.arm(28039), ConditionOperator(filterValue.Condition));
                    var filterValues = doc.CreateElement(bi.arm(28070));
                    for (int i = 0; i < filterValue.Values.Length; i++) {
                        var val = doc.CreateElement(bi.arm(28058));
                        val.InnerText = filterValue.Values[i].ToString();
                        filterValues.AppendChild(val);
                    }

                    filterProp.AppendChild(filterValues);
                    filterNode.AppendChild(filterProp);
                }
            }

            return filterNode.InnerXml;
        }
    }
}
