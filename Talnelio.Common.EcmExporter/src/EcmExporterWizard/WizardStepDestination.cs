/*
 * Validates the export destination chosen on a wizard page and builds an XML specification of the
 * export from the wizard's parameters. When the user presses Next, AllowMovingNext normalizes and
 * checks the folder, may create it, saves it to Options and to the wizard's Parameters, and then
 * calls SaveDefinitionSpecs, which stores the specification on the exporter as Base64 text. When
 * the panel raises SaveDefSpecs, the same builder writes the specification to the file named in
 * the event instead. The exporter comes from the owning ExporterWizard, and the panel, this step
 * and the specification builder all share it.
 */
namespace Talnelio.Common.EcmExporterWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.MessageBoxes;
    using Talnelio.Common.Windows.Wizard;
    using Directory = Pri.LongPath.Directory;
    using DirectoryInfo = Pri.LongPath.DirectoryInfo;

    public class WizardStepDestination : WizardStep 
    {
        private string _destinationFolder;
        /// <summary>
        /// Taken from the owning ExporterWizard in the constructor, so the step only works inside
        /// that wizard type; it supplies the name used in message titles and receives
        /// ExportSpecData.
        /// </summary>
        private readonly IEcmXmlStoreExporter exporter;

        #region Constructors

        public WizardStepDestination(WizardManager manager)
            : base(manager)
        {
            exporter = ((ExporterWizard) manager).Exporter;
            Panel = new WizardPanelDestination(exporter);
            
            ((WizardPanelDestination) Panel).SaveDefSpecs += DestinationSaveDefSpecs;
            Title = "Location";
            Description = "Please select the destination folder for the exported data:";
            Type = PageType.Interior;
            SetButtonValues(true, true, true, false);
        }

        #endregion Constructors

        #region Instance Methods

        /// <summary>
        /// The stored destination is pushed into the panel before base.Loading and the panel's own
        /// Loading run, so a folder chosen on an earlier visit reappears; an empty stored value
        /// leaves the panel's current text alone.
        /// </summary>
        protected override void Loading()
        {
            if (!String.IsNullOrEmpty(((ExporterWizard)Manager).Parameters.DestinationFolder))
            {
                ((WizardPanelDestination)Panel).DestinationFolder = ((ExporterWizard)Manager).Parameters.DestinationFolder;
            }
            base.Loading();
            ((WizardPanelDestination) Panel).Loading();
        }

        public override Boolean AllowMovingBack()
        {
            return true;
        }

        /// <summary>
        /// Does far more than answer a question: it validates, may create directories, persists
        /// options, renames the wizard window and produces the specification. Every false return
        /// shows a message first and keeps the user on this page.
        /// </summary>
        public override Boolean AllowMovingNext()
        {
            var panel = ((WizardPanelDestination)Panel);
            string title = Manager.Title;
            
            DestinationFolder = panel.DestinationFolder;
            // Only one trailing backslash is removed, so later joins with Constants.Slash and the
            // prefix comparisons below see the folder without a separator at the end.
            if (DestinationFolder.EndsWith("\\")) 
            {
                DestinationFolder = DestinationFolder.Remove(DestinationFolder.Length - 1, 1);
            }

            DestinationFolder = DirUtil.RemoveTrailingSpaceofFolderNames(DestinationFolder);

            #region Set destination file name

            // On a re-export the output goes into a subfolder formed from
            // Constants.ReportFolderFormat; if that name is taken, digits are appended until
            // Directory.Exists reports a free name, and that folder is created at once.
            if (Options.IsReExport)
            {
                DestinationFolder += Constants.ReportFolderFormat;

                // directory already exist. need to add number to directory name
                if (Directory.Exists(DestinationFolder))
                {
                    int suffixNumber = 0;

                    // add numbers to the end of the sting till program find a not used number.
                    do
                    {
                        suffixNumber++;
                        DestinationFolder += suffixNumber.ToString();
                    } while (Directory.Exists(DestinationFolder));
                }

                Directory.CreateDirectory(DestinationFolder);
            }

            // desDic is the full path of the report file, used for the length check and later
            // passed to SaveDefinitionSpecs, which cuts it back to its folder.
            string desDic = DestinationFolder;

            desDic = desDic + Constants.Slash + exporter.Name + Constants.ReportFileFormat;

            // Counts the whole report path, not just the folder. Example: a 140-character folder
            // plus the slash, the exporter name and the report file format comes to more than 150
            // and is rejected, while a short folder with the same name passes.
            if (desDic.Length > 150)
            {
                // display error massage to the user
                MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "The destination folder structure is too long {0} characters.\r\nPlease choose a new and shorter destination folder.", desDic.Length);
                return false;
            }

            #endregion

            bool badDestination = false;
            try
            {
                var destinationDirectory = new DirectoryInfo(DestinationFolder);

                // For a partial migration, a destination that is a prefix of the previous report
                // location is refused, so the new export is never the old location or one of its
                // parents; StartsWith here is case-sensitive.
                if (exporter.IsPartialMigration && exporter.PreviousRePortLoacation.StartsWith(DestinationFolder))
                {
                    MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "Please use a different destination folder.", destinationDirectory.Parent.FullName);
                    return false;
                }

                // DirectoryInfo resolves relative input against the current directory, so text
                // that does not begin with its own resolved root is rejected. Example: "Exports"
                // resolves under "C:\" but does not start with "C:\", so badDestination is set;
                // the comparison ignores case.
                if (!DestinationFolder.StartsWith(destinationDirectory.Root.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    badDestination = true;
                }
                // A drive root has no parent, so only non-root destinations need an existing
                // parent folder; a missing parent stops the step instead of creating a whole
                // chain.
                if (destinationDirectory.Parent != null)
                {
                    if (!destinationDirectory.Parent.Exists)
                    {
                        MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "The destination folder\r\n{0}\r\ndoes not exists.", destinationDirectory.Parent.FullName);
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception while parsing or inspecting the path, such as invalid characters,
                // is reported with the same invalid-path message below.
                badDestination = true;
            }
            if (badDestination)
            {
                MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "The path of the destination folder is not valid{0}\r\nPlease select another folder.", String.Empty);
                return false;
            }

            // Exactly one of three cases applies: the folder is missing and may be created, it
            // holds a Report.xml somewhere in its subtree, or it exists without one and is only
            // warned about if it is not empty.
            if (!Directory.Exists(DestinationFolder))
            {
                if (MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "The destination folder does not exist.\r\n\r\nWould you like to create a new folder now?") != DialogResult.Yes)
                {
                    return false;
                }
                try
                {
                    Directory.CreateDirectory(DestinationFolder);
                }
                catch
                {
                    MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "You do not have permissions to create a new folder.\r\n\r\nPlease select another folder.");
                    return false;
                }
            }
            else if (Directory.GetFiles(DestinationFolder, "Report.xml", SearchOption.AllDirectories).Length > 0)
            {
                // Directory contains a previous report.xml
                if (MessageBoxManager.Instance.Show(panel, "The selected data directory\r\ncontains a previous {0} data report.\r\n\r\nChoose OK to overwrite the output of the previous report\r\nor Cancel to select a different directory.", exporter.Name + " Exporter", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    // Choosing Cancel opens a folder browser; a picked folder only replaces the
                    // panel text and the method still returns false, so the new choice goes
                    // through all these checks when the user presses Next again.
                    using (var dialog = new FolderBrowserDialog())
                    {
                        if (dialog.ShowDialog() != DialogResult.OK)
                        {
                            return false;
                        }
                        panel.DestinationFolder = dialog.SelectedPath;
                    }
                    return false;
                }
            }
            else
            {
                // Any file or subfolder counts, so even an empty subfolder triggers the overwrite
                // warning.
                if (Directory.GetFileSystemEntries(DestinationFolder).Length > 0)
                {
                    if (MessageBoxManager.Instance.Show(panel, "The selected directory contains some files.\r\n\r\nDo you really want to continue and possibly overwrite these files?", exporter.Name + " Exporter", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                try
                {
                    Directory.CreateDirectory(DestinationFolder);
                }
                catch
                {
                    MessageBoxManager.Instance.Show(exporter.Name + " Exporter", panel, "You do not have permissions to create a new folder.\r\n\r\nPlease select another folder.");
                    return false;
                }
            }

            // The validated folder is saved in the persisted options so it can be offered on later
            // runs, and in Parameters for the export itself and for Loading when the page is shown
            // again.
            Options.Instance.DestinationFolder = DestinationFolder;
            Options.Instance.Save();

            // Takes the last path segment for the window caption. Example: "C:\Exports\Run5"
            // becomes "Run5", giving the caption "Run5 Exporter Wizard".
            string folderName = new DirectoryInfo(Path.GetFileName(DestinationFolder)).Name;

            Manager.WizardForm.Text = title.Replace(title, folderName) + " Exporter Wizard";
            ((ExporterWizard)Manager).Parameters.DestinationFolder = DestinationFolder;

            // No file name is passed, so the specification is kept in memory on the exporter
            // rather than written to disk.
            SaveDefinitionSpecs(((ExporterWizard)_manager).Parameters, ((ExporterWizard)_manager).AutoDownloadItems, desDic, string.Empty);
            return true;
        }

        /// <summary>
        /// The wizard can never finish from this page; it must move on to a later step.
        /// </summary>
        public override Boolean AllowMovingDone()
        {
            return false;
        }

        #endregion Instance Methods

        #region Instance Properties

        public String DestinationFolder
        {
            get { return _destinationFolder; }
            private set { _destinationFolder = value; }
        }

        #endregion Instance Properties

        /// <summary>
        /// The trailing backslash is stripped before building, and DestinationFolder is updated
        /// only when one was present; the event's file name selects the write-to-file branch of
        /// SaveDefinitionSpecs, unless it is empty.
        /// </summary>
        void DestinationSaveDefSpecs(object sender, EventArgsString e)
        {
            var des = ((WizardPanelDestination)Panel).DestinationFolder;
            if (des.EndsWith("\\"))
            {
                des = des.Remove(des.Length - 1, 1);
                DestinationFolder = des;
            }

            SaveDefinitionSpecs(((ExporterWizard)_manager).Parameters, ((ExporterWizard)_manager).AutoDownloadItems, des, e.Filename);
        }

        /// <summary>
        /// Builds one XmlDocument with the credentials, folders, filters, options and destination,
        /// then either saves it to filename or stores it Base64 encoded in exporter.ExportSpecData.
        /// </summary>
        private void SaveDefinitionSpecs(ExportParams parametrs, bool forAuto, String destinationFolder, String filename)
        {
            var hasFilename = (!String.IsNullOrEmpty(filename));
            if (!hasFilename)
            {
                // Without a file name the last backslash segment is dropped, for example
                // "C:\Exports\Run5\Report" becomes "C:\Exports\Run5". This runs before the try
                // block, so a path with no backslash makes Substring throw
                // ArgumentOutOfRangeException unwrapped.
                destinationFolder = destinationFolder.Substring(0, destinationFolder.LastIndexOf("\\"));
            }

            try
            {
                var xmlDocument = new XmlDocument();

                // XML declaration
                var declaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                xmlDocument.AppendChild(declaration);

                // create and add the root element
                var root = xmlDocument.CreateElement("SpecificationFolderFormat2");
                root.SetAttribute("UserName", parametrs.UserName);
                root.SetAttribute("Password", parametrs.Password);
                root.SetAttribute("Connection", parametrs.Connection);
                // The exporter type follows the wizard's AutoDownloadItems flag.
                root.SetAttribute("ExporterType", forAuto ? "StartPointAnalysisAutomation" : "StartPointAnalysisWizard");
                root.SetAttribute("Remarks", "StartPointAnalysisAutomation");
                xmlDocument.AppendChild(root);

                XmlNode remarks = xmlDocument.CreateElement("Remarks");
                remarks.InnerText = destinationFolder;
                root.AppendChild(remarks);
                XmlNode comment = xmlDocument.CreateComment("Root folder path");
                root.AppendChild(comment);

                // create and add the destinations', locations' and filters' nodes
                var items = xmlDocument.CreateElement("ExtractItems");
                // Folders covered by a recursive ancestor in the same selection are left out, so
                // each subtree is listed once.
                foreach (var item in GetAllFolders(parametrs.FoldersToExport))
                {
                    var itemPath = xmlDocument.CreateElement("Path");
                    itemPath.InnerText = item.Path;
                    if (!String.IsNullOrEmpty(item.Id))
                    {
                        XmlAttribute idAttr = xmlDocument.CreateAttribute("Id");
                        idAttr.Value = item.Id;
                        itemPath.Attributes.Append(idAttr);
                    }
                    // bool.ToString writes "True" or "False".
                    XmlAttribute attr = xmlDocument.CreateAttribute("IncludeSubfolders");
                    attr.Value = item.Recursive.ToString();
                    itemPath.Attributes.Append(attr);
                    items.AppendChild(itemPath);
                }
                root.AppendChild(items);

                comment = xmlDocument.CreateComment("Custom options");
                root.AppendChild(comment);

                var customeOption = xmlDocument.CreateElement("CustomOption");
                var customeOptionDocument = new XmlDocument();
                object customOptionsAfterEncryptedData = ((ICustomOptions)parametrs.CustomParams).GetPasswordEncryptedCustomOptions();
                customeOptionDocument.LoadXml(Utils.SerializeToXml(customOptionsAfterEncryptedData));
                // LastChild of the serialized options document is its root element, and only its
                // inner XML is copied, so CustomOption holds the option fields directly without
                // the serializer's own root.
                customeOption.InnerXml = customeOptionDocument.LastChild.InnerXml;

                // The current time is converted with the date-time node from the custom options;
                // it is only used by the date filter added below.
                var timeNow = Utils.CovertDateTimeToServerTimeZone(customeOptionDocument.LastChild.SelectSingleNode(Constants.DtEp), DateTime.Now);

                var filters = xmlDocument.CreateElement("Filters");
                // When Filters is null the Filters element stays empty and no date filter is
                // added, even without a file name.
                if (parametrs.Filters != null)
                {
                    // The filters are copied into a new list, so adding the date filter never
                    // changes parametrs.Filters.
                    var lst = new List<PropertyValuePair>(parametrs.Filters);

                    // Only for the in-memory specification, a "Date Last Modified greater than
                    // now" filter is appended, so only items changed after this moment match.
                    if (!hasFilename)
                    {
                        lst.Add(new PropertyValuePair(new Property("Date Last Modified", "udcx_DateLastModified", PropertyType.DateTime),
                        new FilterValue(ConditionOperator.GT, timeNow.ToString("yyyy-MM-dd HH:mm:ss"))));
                    }
                    // ToFilterXml returns the children of its own Filters root, so they sit
                    // directly inside this Filters element without a second Filters level.
                    filters.InnerXml = ToFilterXml(lst);
                }
                root.AppendChild(filters);

                var oringFilter = xmlDocument.CreateElement("OringFilter");
                oringFilter.InnerXml = parametrs.OringFilter.ToString();
                root.AppendChild(oringFilter);

                var crawlMode = xmlDocument.CreateElement("CrawlMode");
                crawlMode.InnerXml = "Snapshot";
                root.AppendChild(crawlMode);

                var destination = xmlDocument.CreateElement("Destination");
                // The folder was stored without its trailing separator, so one backslash is put
                // back here.
                destination.InnerText = destinationFolder + "\\";
                root.AppendChild(destination);

                // Locations and the Value block with its three children are always written empty.
                var locations = xmlDocument.CreateElement("Locations");
                root.AppendChild(locations);

                var locationValue = xmlDocument.CreateElement("Value");
                var csvValue = xmlDocument.CreateElement("CsvValue");
                locationValue.AppendChild(csvValue);
                var dsnValue = xmlDocument.CreateElement("DsnValue");
                locationValue.AppendChild(dsnValue);
                var description = xmlDocument.CreateElement("Description");
                locationValue.AppendChild(description);
                root.AppendChild(locationValue);

                // CustomOption is appended last, after all the fixed elements.
                root.AppendChild(customeOption);

                // write out the document to the file
                if (hasFilename)
                {
                    // A null encoding makes XmlTextWriter write UTF-8; the output is indented and
                    // an existing file is overwritten.
                    using (XmlTextWriter writer = new XmlTextWriter(filename, null))
                    {
                        writer.Formatting = Formatting.Indented;
                        xmlDocument.Save(writer);
                    }
                }
                else
                {
                    using (var stringWriter = new StringWriter())
                    using (var xmlTextWriter = XmlWriter.Create(stringWriter))
                    {
                        xmlDocument.WriteTo(xmlTextWriter);
                        xmlTextWriter.Flush();

                        // The text built in the StringWriter is encoded as UTF-8 bytes and stored
                        // as Base64.
                        var bytes = Encoding.UTF8.GetBytes(stringWriter.GetStringBuilder().ToString());
                        exporter.ExportSpecData = Convert.ToBase64String(bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or writing is rethrown as ApplicationException, with
                // the original exception kept as the inner exception.
                throw new ApplicationException("Error while saving report", ex);
            }
        }




        /// <summary>
        /// Runs lazily and yields folders in source order. Example: with A marked recursive and its
        /// child B also selected, only A is yielded; if A is not recursive, both are.
        /// </summary>
        private static IEnumerable<Folder> GetAllFolders(Folder[] source)
        {
            foreach (Folder item in source)
            {
                Boolean alreadyParent = false;
                Folder parentItem = item.Parent;
                // Walks every ancestor and stops at the first one that is both in source and
                // recursive; an ancestor that is in source but not recursive does not hide the
                // folder. Array.IndexOf compares with Equals.
                while ((parentItem != null) && (!alreadyParent))
                {
                    if (Array.IndexOf(source, parentItem) > -1)
                    {
                        if (parentItem.Recursive)
                            alreadyParent = true;
                    }
                    parentItem = parentItem.Parent;
                }
                if (!alreadyParent)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Turns an operator into the text written to the ConditionOperator attribute; any operator
        /// not listed gives an empty string.
        /// </summary>
        public static String GetConditionOperators(ConditionOperator condition)
        {
            switch (condition)
            {
                case ConditionOperator.Contains:
                    return "Contains";
                case ConditionOperator.Between:
                    return "Between";
                case ConditionOperator.EQ:
                    return "=";
                case ConditionOperator.GT:
                    return ">";
                case ConditionOperator.LT:
                    return "<";
                case ConditionOperator.NEQ:
                    return "<>";
                case ConditionOperator.Like:
                    return "Like";
                case ConditionOperator.UnLike:
                    return "Not Like";
                case ConditionOperator.CSVInclusion:
                    return "CSVInclusion";
                case ConditionOperator.CSVExclusion:
                    return "CSVExclusion";
                default:
                    return "";
            }
        }
        
        /// <summary>
        /// Builds the filters in a scratch document and returns only the inner XML of its root, so
        /// the caller can place them in its own element.
        /// </summary>
        private static String ToFilterXml(IEnumerable<PropertyValuePair> filters)
        {
            var xmlDocument = new XmlDocument();
            var root = xmlDocument.CreateElement("Filters");
            xmlDocument.AppendChild(root);

            if (filters != null)
            {
                foreach (var filterItem in filters)
                {
                    var filterElement = xmlDocument.CreateElement("Filter");
                    filterElement.SetAttribute("PropertyID", filterItem.Property.Id);
                    filterElement.SetAttribute("PropertyName", filterItem.Property.Title);
                    filterElement.SetAttribute("PropertyType", filterItem.Property.PropertyType.ToString());

                    // Every filter value is cast to FilterValue, so a pair holding any other value
                    // type throws InvalidCastException here.
                    var filter = (FilterValue)filterItem.Value;
                    filterElement.SetAttribute("ConditionOperator", GetConditionOperators(filter.Condition));

                    var values = xmlDocument.CreateElement("Values");

                    for (int i = 0; i < filter.Values.Length; i++)
                    {
                        var value = xmlDocument.CreateElement("Value");
                        // Each value is parsed with DateTime.Parse under the current culture and
                        // rewritten as "yyyy-MM-dd HH:mm:ss". A value that is not a date throws
                        // FormatException, which SaveDefinitionSpecs wraps in its
                        // ApplicationException.
                        value.InnerText = DateTime.Parse(filter.Values[i].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                        values.AppendChild(value);
                    }
                    filterElement.AppendChild(values);
                    root.AppendChild(filterElement);
                }
            }
            return root.InnerXml;
        }

    }
}
