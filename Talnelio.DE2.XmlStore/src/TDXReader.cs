/*
 * Reads an exported XML package (a TDX file plus any sibling .stdx files) into an in-memory tree
 * of folders, files and data items under one XmlRootFolder. ConcreteReadAll first validates the
 * file against a schema and checks that its ecm type matches the store. It then loads in a fixed
 * order: properties, property sets, views, templates, the root, security, folders, files and data
 * items, then each .stdx file, and finally gives a default property set to composites that have
 * none. Each stage fills lookup dictionaries (properties by id, sets by name, views, templates,
 * folders by href) that later stages read, so the order cannot change. Per-item failures are
 * logged and reported while loading goes on; some whole-stage failures end the import with a null
 * result and others only add a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Web;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.LongPath;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.LinkResolver.Common;
using Group = Talnelio.Common.Security.Group;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.XmlStore.MessageBoxes;
using Talnelio.DE2.XmlStore.Forms;
using Talnelio.DE2.XmlStore.PropertiesMerge;
using Talnelio.DE2.XmlStore.Security;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// An <see cref="TDXReader"/> implements the <see cref="BaseReader"/> interface to read information
    /// from an XML file which was exported by an <see cref="TDXWriter"/> object.
    /// The file contains a set of documents, so that it can be opened by a store
    /// object (<see cref="InfoStore"/>) and used to update the data in the store.
    /// </summary>
    public class TDXReader : BaseReader
    {
        /// <summary>
        /// Path of the TDX file. Its directory is the base for the FileStore path, for relative
        /// template, file and attachment paths, and for the search for .stdx files.
        /// </summary>
        private readonly string _specFileUrl;
        /// <summary>
        /// Name given to the XmlRootFolder that ConcreteReadAll builds and returns as the only
        /// root.
        /// </summary>
        private readonly string _rootName;
        /// <summary>
        /// When true, every property set gets the five extracted-metadata properties. Each file
        /// whose physical file exists also goes through AddAnalyzedProperties, which throws if this
        /// flag is false.
        /// </summary>
        private readonly bool _analyze;

        /// <summary>
        /// Created in ConcreteReadAll after templates and before security and folders. LoadFolders
        /// hangs the top-level folders from it, and AssignDefaultPropertySetToEmptyComposites walks
        /// the tree starting here.
        /// </summary>
        private XmlRootFolder _root;
        /// <summary>
        /// Captured from CommandManager.ThreadCommand at the start of ConcreteReadAll. When it is
        /// null, or does not need a progress indicator, every progress update and stop check in
        /// this class is skipped.
        /// </summary>
        private Command _currentCommand;

        /// <summary>
        /// Ids of the extracted-metadata properties that LoadPropertySets adds to every set only
        /// when _analyze is true.
        /// </summary>
        private const string Title = "tzTitle";
        private const string Subject = "tzSubject";
        private const string Description = "tzDescription";
        private const string Keywords = "tzKeywords";
        private const string Author = "tzAuthor";
        /// <summary>
        /// Id of the hidden "Property Set" property added to every property set. LoadItemProperties
        /// sets it to the item's property set name as its last step.
        /// </summary>
        private const string PropertySetPropName = "{101A19A5-63B6-495e-B3A3-98C73E269219}";

        /// <summary>
        /// Replaced in LoadPropertyCollection by LoadXmlFileForm.MergePropertiesList. Each entry
        /// names a target property whose value is built by joining its source properties' values.
        /// LoadItemProperties reads it again to find each target's separator.
        /// </summary>
        private List<PropertyMerge> _mergePropertiesList = new List<PropertyMerge>();

        /// <summary>
        /// Instantiates an <see cref="TDXReader"/> for a <see cref="String"/>, so that
        /// <see cref="IRootExtractableInfoItem"/> objects read by <see cref="TDXReader"/>
        /// contain information from a XML file specific by the <b>fileUrl</b> parameter. The
        /// first <see cref="XmlRootFolder"/> node defined in the file will be assigned the
        /// URL address <b>rootName</b>.
        /// </summary>
        /// <param name="store">The store to which the object should be associated.</param>
        /// <param name="fileUrl">A file in XML format which should be read.</param>
        /// <param name="rootName"></param>
        /// <param name="analyze"></param>
        /// <exception cref="ArgumentException">When the file given by <i>fileUrl</i> does not exist.</exception>
        public TDXReader(InfoStore store, string rootName, string fileUrl, bool analyze)
            : base(store)
        {
            // The constructor only stores its arguments and checks that the file exists; nothing
            // is read until ConcreteReadAll runs.
            _rootName = rootName;
            _specFileUrl = fileUrl;
            _analyze = analyze;

            // An exception thrown by the existence check itself, for example on a malformed path,
            // is turned into the same ArgumentException as a missing file, so callers get one
            // failure type for an unusable path.
            try
            {
                if (!LongPathFile.Exists(fileUrl))
                    throw new ArgumentException("fileUrl");
            }
            catch
            {
                throw new ArgumentException("fileUrl");
            }
            // Sends this reader's log output to a separate file named after the store title plus "
            // Import Log.xml".
            Log.SetSeparateLogFile(GetType().FullName, InfoStore.Title + " Import Log.xml");
        }

        /// <summary>
        /// Will read information from the file URL specific in the instantiation
        /// of the class.
        /// </summary>
        /// <returns>The information items which are contained in the XML file and will update the store
        /// associated with the <see cref="TDXReader"/> object.</returns>
        protected override IRootCompositeInfoItem[] ConcreteReadAll()
        {
            // Every stage runs inside this try. A stage that rethrows lands in the outer catch,
            // which reports the failure and returns null. Callers therefore get either a
            // one-element array holding the root or null, and null also means that the user
            // stopped the import or the ecm type did not match.
            try
            {
                // Progress fraction from 0 to 1. This method adds small fixed steps to it. The
                // load methods get a copy, so their own increments show on the indicator but do
                // not change this variable.
                double psiPos = 0;

                _currentCommand = CommandManager.ThreadCommand;
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                {
                    psiPos += 0.05f;
                    // A stop request seen here, or at any later stage boundary, ends the import
                    // with null and no report entry.
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                    _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading file...");
                }

                // Throws when the file fails the schema or the schema file cannot be opened. The
                // outer catch then reports "Failed importing data" and returns null.
                ValidateTDXFile(_specFileUrl);

                XPathDocument xPathDoc;
                // Setting XmlResolver to null keeps external entities and DTDs from being fetched
                // while parsing. XPathDocument loads the whole tree into memory, so the reader can
                // be disposed right after.
                using (XmlTextReader tdxReader = new XmlTextReader(_specFileUrl) { XmlResolver = null })
                    xPathDoc = new XPathDocument(tdxReader);

                XPathNavigator nav = xPathDoc.CreateNavigator();

                // The ecm element is optional. When it is missing, only an SPS2001 store accepts
                // the file (see the condition below).
                XPathNavigator ecm = nav.SelectSingleNode("/exportData/ecm");
                string ecmType = string.Empty;
                if (ecm != null)
                {
                    try
                    {
                        ecmType = ecm.GetAttribute("type", "");
                    }
                    catch (Exception ex)
                    {
                        // Failing to read the type attribute ends the import with null after only
                        // a debug log line.
                        Log.WriteLine(LogLevel.DBG, LogName, @"Failed reading type of ecm from TDX", ex);
                        return null;
                    }
                }
                // Removing spaces lets a type written with spaces still match the store type's
                // enum name. For example, "Foo Bar" in the file matches a store type named FooBar.
                var normalEcmType = ecmType.Replace(" ", string.Empty);
                var theCurrentEcmType = InfoStore.InfoStoreType.ToString();
                // The && pairs bind before the ||. The import is rejected when ecm exists and
                // neither the raw nor the space-stripped type equals the store type, or when ecm
                // is missing and the store is not SPS2001.
                if ((ecm != null) && ecmType.CompareTo(theCurrentEcmType) != 0 && normalEcmType.CompareTo(theCurrentEcmType) != 0 ||
                    (ecm == null) && InfoStore.InfoStoreType != InfoStoreType.SPS2001)
                {
                    // Rejection shows the "WrongTdx" message box on the project's current form and
                    // returns null without an execution-report entry.
                    MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm,
                                                    "WrongTdx");
                    return null;
                }

                // The exportData element. It is passed to LoadFolders as the root folder's
                // navigator, so top-level folders are found at /exportData/folders/folder.
                XPathNavigator tdxNode = nav.SelectSingleNode(@"/exportData");

                // These defaults reach the root folder whenever an attribute is missing or fails
                // to read: empty strings, and fullDownload true.
                string connectionUrl = "";
                string userName = "";
                var password = "";
                bool fullDownload = true;
                var customOptions = "";
                string exportSpec = "";
                var tdxPath = Path.GetDirectoryName(_specFileUrl);

                // All four attributes are read in one try. If fullDownload is not a valid boolean,
                // bool.Parse throws before the password is read, so the password stays empty and
                // the error is only logged.
                try
                {
                    connectionUrl = tdxNode.GetAttribute("connection", "");
                    userName = tdxNode.GetAttribute("username", "");
                    if (tdxNode.GetAttribute("fullDownload", "") != string.Empty)
                        fullDownload = bool.Parse(tdxNode.GetAttribute("fullDownload", ""));
                    // The password attribute is stored encrypted and decrypted with the _key and
                    // _iv fields. A decryption failure only logs, and the password stays empty.
                    password = Utils.DecryptString(tdxNode.GetAttribute("password", ""), _key, _iv);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERR, LogName, @"Failed loading username/password/fullDownload/connection from TDX", ex);
                }

                try
                {
                    // GetAttribute returns an empty string for a missing attribute, so
                    // customOptions stays empty unless the file carries a value.
                    if (tdxNode.GetAttribute("customOptions", "") != string.Empty)
                        customOptions = tdxNode.GetAttribute("customOptions", "");
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERR, LogName, @"Failed loading CustomOptionsData from TDX", ex);
                    customOptions = "";
                }

                try
                {
                    // exportSpec is read the same way as customOptions; both are passed unchanged
                    // to the XmlRootFolder constructor.
                    if (tdxNode.GetAttribute("exportSpec", "") != string.Empty)
                        exportSpec = tdxNode.GetAttribute("exportSpec", "");
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERR, LogName, @"Failed loading ExportSpecData from TDX", ex);
                    exportSpec = "";
                }

                // property collection
                ExecutionReport?.AddEntry("Loading Properties");
                // Property definitions are required: every later stage looks properties up by id,
                // so a failure here is rethrown and aborts the import.
                try
                {
                    LoadPropertyCollection(nav);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed loading all properties");

                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading properties", ex);
                    throw;
                }
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // property sets
                Log.WriteLine(LogLevel.ERR, LogName, "Loading PropertySets.");
                // CheckPropertySets only reports. LoadPropertySets needs the _nameToProperty map
                // filled by the previous stage.
                try
                {
                    CheckPropertySets(nav);

                    LoadPropertySets(nav, psiPos);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed loading all property sets");
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading property sets", ex);
                    throw;
                }

                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // views first because they are referenced by the folders
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Views.");
                try
                {
                    // Views must exist before folders: LoadFolderViews looks up each folder's view
                    // references in _nameToView.
                    LoadViews(nav, psiPos);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed loading all views");
                    Log.WriteLine(LogLevel.ERR, this, "ConcreteReadAll: FAILED loading views", ex);
                    throw;
                }

                Log.WriteLine(LogLevel.ERR, LogName, "Views Loaded Completed");

                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // templates first because they are referenced by the folders
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Templates.");
                try
                {
                    // Templates are likewise loaded before folders for LoadFolderTemplates.
                    // tdxPath is the base for relative template paths.
                    LoadTemplates(nav, psiPos, tdxPath);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed loading all templates");
                    Log.WriteLine(LogLevel.ERR, this, "ConcreteReadAll: FAILED loading templates", ex);
                    throw;
                }
                Log.WriteLine(LogLevel.ERR, LogName, "Template Loaded Completed");
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // rootPath starts as the TDX directory, the same value as tdxPath. The .stdx loop
                // below reassigns it for each separate file.
                var rootPath = Path.GetDirectoryName(_specFileUrl);
                // For example, a TDX in directory D gives D plus the store's UrlSeparator plus
                // "FileStore" as the root folder's file store path.
                var fileStorePath = rootPath + InfoStore.UrlSeparator + "FileStore";

                // root
                _root = new XmlRootFolder(_rootName, (XmlInfoStore)InfoStore, fileStorePath,
                    connectionUrl, userName, password, fullDownload, customOptions, exportSpec);

                // security
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Securities.");
                ExecutionReport?.AddEntry("Loading Securities");
                try
                {
                    // Security failures are only warnings: the import goes on, and items whose
                    // permissions reference missing entries get whatever SetSecurityInfo can
                    // resolve.
                    LoadSecurity(nav, psiPos);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING, "Failed loading all security definitions");
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all security definitions", ex);
                }
                Log.WriteLine(LogLevel.ERR, LogName, "Security Loaded Completed");
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // The process working directory is switched to the TDX directory while folders,
                // files and data items load, so relative paths handed to the file system resolve
                // there. It is put back just before the successful return.
                var currentDir = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(rootPath);

                // folders
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                {
                    // This increment changes this method's own psiPos, so the files, data items
                    // and .stdx stages start their progress from here.
                    psiPos += 0.05f;

                    _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading folders...");
                }
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Folders.");
                ExecutionReport?.AddEntry("Loading Folders");
                try
                {
                    // Folder failures abort the import, because files and data items find their
                    // parent folder through _hrefToFolder, which this stage fills.
                    LoadFolders(_root, tdxNode);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed loading all folders");
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all folders", ex);
                    throw;
                }
                Log.WriteLine(LogLevel.ERR, LogName, "Folder Loaded Completed");
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // files
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Files.");
                ExecutionReport?.AddEntry("Loading Files");
                try
                {
                    // A failure while loading files only adds a warning; items already added stay
                    // in the tree.
                    LoadFiles(nav, psiPos, rootPath);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING, "Failed loading all files");
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all files", ex);
                }
                Log.WriteLine(LogLevel.ERR, LogName, "Files Loaded Completed");
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // data items
                Log.WriteLine(LogLevel.ERR, LogName, "Loading Data Items.");
                ExecutionReport?.AddEntry("Loading Data Items");
                try
                {
                    // Data items come after files and, like files, need the folder map. Their
                    // failure is only a warning.
                    LoadDataItems(nav, psiPos, rootPath);
                }
                catch (Exception ex)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING, "Failed loading all data items");
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all data items", ex);
                }
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return null;

                // One validator for the separate-file schema is built here and reused for every
                // .stdx file in the loop below.
                XmlValidator xmlValidator = null;
                using (FileStream fs = LongPathFile.Open(Utils.GetExeFilePath() + "\\XML Schema\\separateFile.xsd",
                                                         FileMode.Open, FileAccess.Read))
                {
                    xmlValidator = new XmlValidator(fs);
                }

                // now check if there are .stdx file and check if each document in that file includes the folderRef attribute
                // of items we have folders by that time
                Log.WriteLine(LogLevel.ERR, LogName, "Processing Stdx files.");

                // Each .stdx file in the TDX directory is validated and loaded in its own try, so
                // one bad file is skipped with a warning and the others still load. GetFiles gives
                // no particular order.
                foreach (var stdxFileName in Directory.GetFiles(tdxPath, "*.stdx"))
                {
                    try
                    {
                        ValidateSTDXFile(xmlValidator, stdxFileName);
                        XPathDocument xPathDocInner;
                        using (XmlTextReader stdxReader = new XmlTextReader(stdxFileName) { XmlResolver = null })
                            xPathDocInner = new XPathDocument(stdxReader);
                        var navInner = xPathDocInner.CreateNavigator();
                        // Relative physical paths in a .stdx file are resolved against that file's
                        // own absolute directory.
                        rootPath = Path.GetDirectoryName(Path.GetFullPath(stdxFileName));
                        try
                        {
                            // Documents in a .stdx file reference folders built from the main TDX
                            // through their folderRef attribute, which is why this loop runs after
                            // all folders exist.
                            LoadFiles(navInner, psiPos, rootPath);
                        }
                        catch (Exception ex)
                        {
                            ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                      "Failed loading all files from separate file {0}", stdxFileName);
                            Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all files from separate file {0}",
                                          stdxFileName, ex);
                        }

                        if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                            if (_currentCommand.CurrentSubIndicator.StopSignaled)
                                return null;

                        // data items
                        try
                        {
                            // Parent links between data items are resolved within a single
                            // LoadDataItems call, so a parentItemId that points into a different
                            // file is not linked.
                            LoadDataItems(navInner, psiPos, rootPath);
                        }
                        catch (Exception ex)
                        {
                            ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                      "Failed loading all data items from separate file {0}", stdxFileName);
                            Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading all data items from separate file {0}",
                                          stdxFileName, ex);
                        }
                        if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                            if (_currentCommand.CurrentSubIndicator.StopSignaled)
                                return null;

                    }
                    catch (Exception ex)
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING, "Failed loading separate file {0}", stdxFileName);
                        Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading separate file {0}",
                                      stdxFileName, ex);
                    }
                }

                // Runs after every item has been added, because files and data items add their own
                // property sets to their folder's ChildrenPropertySets. Only composites left with
                // none get the default.
                AssignDefaultPropertySetToEmptyComposites();

                // Restores the working directory saved before the folders stage; it is reached
                // only when loading finishes.
                Directory.SetCurrentDirectory(currentDir);
                Log.WriteLine(LogLevel.ERR, LogName, "Finished reading TDX/STDX data.");

                return new IRootCompositeInfoItem[] { _root };
            }
            catch (Exception ex)
            {
                ExecutionReport?.AddEntry(ExecutionReportEntryType.ERROR, "Failed importing data");
                Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed importing data", ex);
                return null;
            }
        }

        /// <summary>
        /// Counts property sets whose forFolder attribute is "False" or "false". A set with no
        /// forFolder attribute does not count. A count of zero is only reported as possibly
        /// incorrect data, and any exception is turned into a warning.
        /// </summary>
        private void CheckPropertySets(XPathNavigator nav)
        {
            try
            {
                if (nav.Select("/exportData/propertySets/propertySet[@forFolder=\"False\" or @forFolder=\"false\"]")
                       .Count == 0)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION, "The TDX might be incorrect");
                    Log.WriteLine(LogLevel.ERR, LogName,
                                  "The TDX might be incorrect. All the property sets have True for forFolder attribute.");
                }
            }
            catch (Exception ex)
            {
                ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING, "Failed checking property sets");
                Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed checking property sets", ex);
            }
        }

        /// <summary>
        /// Opens the schema chosen by ExportDataSchemaFileName and validates the whole file before
        /// it is parsed for import. A missing schema file or a failed validation throws, and
        /// ConcreteReadAll turns that into a null result.
        /// </summary>
        private void ValidateTDXFile(string fileToValidate)
        {
            using (FileStream fs = LongPathFile.Open(ExportDataSchemaFileName, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = new XmlTextReader(fileToValidate) { XmlResolver = null })
                {
                    Log.WriteLine(LogLevel.ERR, LogName, "Validate of TDX file: {0}", _specFileUrl);

                    // The validator is built from the open schema stream inside the using block,
                    // before the stream is closed.
                    XmlValidator xmlValidator = new XmlValidator(fs);
                    if (!xmlValidator.ValidateXml(reader))
                    {
                        Log.WriteLine(LogLevel.ERR, LogName, "Failed during validation of TDX file: {0}", _specFileUrl);
                        throw new Exception("Failed during validation of TDX file");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the validator built once in ConcreteReadAll. A failure throws, and the .stdx loop
        /// catches it and skips only that file.
        /// </summary>
        private void ValidateSTDXFile(XmlValidator xmlValidator, string fileToValidate)
        {
            XmlReader reader = new XmlTextReader(fileToValidate) { XmlResolver = null };
            if (!xmlValidator.ValidateXml(reader))
            {
                Log.WriteLine(LogLevel.ERR, LogName, "Failed during validation of STDX file: {0}", fileToValidate);
                throw new Exception("Failed during validation of STDX file");
            }
        }

        /// <summary>
        /// Builds an XmlView for each /exportData/views/view element and stores it in _nameToView
        /// under its id. Any exception, such as a missing RowLimit, an unknown SortOrder or a
        /// duplicate id, is swallowed and that view is dropped with no log or report entry.
        /// </summary>
        private void LoadViews(XPathNavigator xPathNav, double psiPos)
        {
            if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
            {
                // psiPos is a value parameter, so this step moves the indicator without changing
                // the caller's position.
                psiPos += 0.05f;

                _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading views...");
            }

            XPathNodeIterator viewIter = xPathNav.Select(@"/exportData/views/view");
            while (viewIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;

                XPathNavigator currentItem = viewIter.Current;
                try
                {
                    var viewName = currentItem.GetAttribute("name", "");
                    var viewId = currentItem.GetAttribute("id", "");
                    var groupBy = currentItem.GetAttribute("GroupColumnID", "");
                    var groupBy2 = currentItem.GetAttribute("GroupColumnID2", "");
                    var sortBy = currentItem.GetAttribute("SortColumnID", "");
                    var sortBy2 = currentItem.GetAttribute("SortColumnID2", "");
                    // RowLimit is required: Int32.Parse throws on a missing or non-numeric value,
                    // and the view is skipped.
                    var rowLimit = Int32.Parse(currentItem.GetAttribute("RowLimit", ""));

                    // Enum.Parse matches the attribute against the SortOrder member names and is
                    // case-sensitive. An empty attribute throws, and the view is skipped.
                    SortOrder sortOrder =
                        (SortOrder)Enum.Parse(typeof(SortOrder), currentItem.GetAttribute("SortOrder", ""));

                    XmlView xmlView = new XmlView(viewName, viewId)
                    {
                        GroupByProperty = groupBy,
                        GroupByProperty2 = groupBy2,
                        SortByProperty = sortBy,
                        SortByProperty2 = sortBy2,
                        SortOrder = sortOrder,
                        RowLimit = rowLimit
                    };


                    // The property references are found by querying the whole document for the
                    // view with this id, not by reading below currentItem.
                    XPathNodeIterator viewProperties =
                        xPathNav.Select(
                                   $"/exportData/views/view[@id='{viewId}']/properties/propertyRef");

                    while (viewProperties.MoveNext())
                    {
                        var propertyId = viewProperties.Current.GetAttribute("id", "");
                        // propertyRef elements with an empty or missing id are ignored; the others
                        // keep their document order in ViewProperties.
                        if (!string.IsNullOrEmpty(propertyId))
                            xmlView.ViewProperties.Add(propertyId);
                    }


                    // Add throws when the id is already present, so with duplicate ids the first
                    // view wins and later ones are dropped by the catch below.
                    _nameToView.Add(viewId, xmlView);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Builds an XmlTemplate for each /exportData/templates/template element and stores it in
        /// _nameToTemplate by id. Title, id, physical path and description are URL-decoded.
        /// Templates without an id or a title are skipped with an information entry.
        /// </summary>
        private void LoadTemplates(XPathNavigator xPathNav, double psiPos, string rootPath)
        {
            if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
            {
                psiPos += 0.05f;
                _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading templates...");
            }


            XPathNodeIterator viewIter = xPathNav.Select(@"/exportData/templates/template");
            while (viewIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;

                XPathNavigator currentItem = viewIter.Current;
                string templateTitle = null;
                string templateId = null;
                try
                {
                    // Both values are read before any checks so that the catch below can name the
                    // template in its report.
                    templateTitle = HttpUtility.UrlDecode(currentItem.GetAttribute("title", ""));
                    templateId = HttpUtility.UrlDecode(currentItem.GetAttribute("id", ""));
                    if (String.IsNullOrEmpty(templateId))
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION,
                                                  "Cannot load template without an Id");
                        Log.WriteLine(LogLevel.ERR, LogName, "Cannot load template without an Id");
                        continue;
                    }

                    if (String.IsNullOrEmpty(templateTitle))
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION,
                                                  "Template '{0}' doesn't have a title",
                                                  templateId);
                        Log.WriteLine(LogLevel.ERR, LogName, "Template '{0}' doesn't have a title.",
                                      templateId);
                        continue;
                    }

                    var physicalPath = HttpUtility.UrlDecode(currentItem.GetAttribute("physicalPath", ""));
                    var templateDescription = HttpUtility.UrlDecode(currentItem.GetAttribute("description", ""));
                    XmlTemplate xmlTemplate;

                    try
                    {
                        // Path.Combine returns physicalPath unchanged when it is already absolute.
                        // For example, base "C:\exp" and "Templates\a.dotx" give
                        // "C:\exp\Templates\a.dotx". If no file exists there, the template keeps
                        // the original path and only an information entry is written.
                        var newPhysicalPath = Path.Combine(rootPath, physicalPath);
                        if (LongPathFile.Exists(newPhysicalPath))
                            physicalPath = newPhysicalPath;
                        else
                        {
                            ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION,
                                                      "Extracted template '{0}' not found",
                                                      templateTitle);
                            Log.WriteLine(LogLevel.ERR, LogName,
                                          "Extracted template '{0}' was not found in file '{1}'", templateTitle, newPhysicalPath);
                        }
                    }
                    catch { }

                    xmlTemplate = new XmlTemplate(templateId, templateTitle, physicalPath);
                    if (!String.IsNullOrEmpty(templateDescription))
                        xmlTemplate.Description = templateDescription;

                    // A duplicate template id makes Add throw. The catch below reports it, and the
                    // first template with that id stays.
                    _nameToTemplate.Add(templateId, xmlTemplate);
                }
                catch (Exception ex)
                {
                    // Builds a label such as "'Report' (ID: 7)", or "'Unknown'" when the failure
                    // came before the title was read.
                    var embracedTemplateTitle = "'" + (templateTitle ?? "Unknown") + "'";
                    embracedTemplateTitle += (templateId == null ? "" : " (ID: " + templateId + ")");
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION, "Failed loading template {0}. See logs for details",
                                              embracedTemplateTitle);
                    Log.WriteLine(LogLevel.ERR, LogName, "Failed loading template {0}.",
                                  embracedTemplateTitle, ex);
                }
            }
        }

        /// <summary>
        /// Breadth-first walk of the whole tree from _root. Each dequeued composite first queues
        /// its composite children and then gets InfoStore.DefaultDocumentPropertySet if its
        /// ChildrenPropertySets is empty. Leaf items are never queued.
        /// </summary>
        private void AssignDefaultPropertySetToEmptyComposites()
        {
            Queue<CompositeInfoItem> identifiedComposites = new Queue<CompositeInfoItem>();
            identifiedComposites.Enqueue(_root);

            while (identifiedComposites.Count > 0)
            {
                CompositeInfoItem currentComposite = identifiedComposites.Dequeue();
                foreach (CompositeInfoItem composite in currentComposite.Children.OfType<CompositeInfoItem>())
                    identifiedComposites.Enqueue(composite);


                if (currentComposite.ChildrenPropertySets.Count == 0)
                    currentComposite.ChildrenPropertySets.Add(InfoStore.DefaultDocumentPropertySet);
            }
        }

        /// <summary>
        /// A static field that each successful property load points at this reader's
        /// _nameToProperty dictionary. It therefore holds property definitions by id, and later
        /// additions such as merge targets show through it.
        /// </summary>
        public static Dictionary<string, InfoItemProperty> _nametoPropertySet = new Dictionary<string, InfoItemProperty>();
        /// <summary>
        /// Reads every /exportData/properties/property into an InfoItemProperty stored by id in
        /// _nameToProperty. It then adds one LongText target property per merge entry from
        /// LoadXmlFileForm. A bad property is reported and skipped, and a stop request returns
        /// before the merge step.
        /// </summary>
        private void LoadPropertyCollection(XPathNavigator nav)
        {
            //properties
            var propertyListIter = nav.Select(@"/exportData/properties/property");
            while (propertyListIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;
                XPathNavigator currentItem = propertyListIter.Current;
                string id = null;
                string title = null;
                try
                {
                    id = currentItem.GetAttribute("id", "");
                    title = currentItem.GetAttribute("title", "");
                    string typeString = currentItem.GetAttribute("type", "");

                    bool required;
                    // TryParse leaves the flag false when the attribute is missing or not a
                    // boolean, so such properties count as neither required nor restricted.
                    bool.TryParse(currentItem.GetAttribute("required", ""), out required);

                    bool restricted;
                    bool.TryParse(currentItem.GetAttribute("restricted", ""), out restricted);

                    PropertyType type = PropertyType.Text;
                    try
                    {
                        // "RichText" is not a PropertyType member; it becomes Note and receives
                        // the rich-text extra data below.
                        if (typeString == "RichText")
                            type = PropertyType.Note;
                        else
                            type = (PropertyType)Enum.Parse(typeof(PropertyType), typeString);
                    }
                    catch (Exception ex)
                    {
                        string embracedTitle = title ?? "Unknown";
                        embracedTitle += (id == null ? "" : "(" + id + ")");
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION, "Property '{0}' has an unknown type ('{1}'): Converting to ShortText", embracedTitle,
                            typeString);
                        Log.WriteLine(LogLevel.ERR, LogName,
                                      "Property '{0}' has an unknown type ('{1}'): Converting to ShortText",
                                      embracedTitle, typeString, ex);
                        // An empty or unknown type string makes Enum.Parse throw, and the property
                        // falls back to ShortText with an information entry instead of being
                        // dropped.
                        type = PropertyType.ShortText;
                    }

                    bool hasChoices = false;
                    List<string> values = null;
                    string defaultValue = currentItem.GetAttribute("default", "");
                    // Only Choice and MultipleChoice properties read choices/choice. If there are
                    // none, values stays null and the constructor gets an empty list, because
                    // hasChoices is true.
                    if ((type == PropertyType.Choice) || (type == PropertyType.MultipleChoice))
                    {
                        hasChoices = true;
                        XPathNodeIterator choices = currentItem.Select("choices/choice");
                        if (choices.Count > 0)
                        {
                            values = new List<string>();
                            while (choices.MoveNext())
                            {
                                values.Add(choices.Current.Value);
                            }
                        }
                    }

                    // A duplicate id throws into the catch below, so the first definition with
                    // that id is kept. A missing id reads as an empty string and is stored under
                    // that key.
                    if (_nameToProperty.ContainsKey(id))
                        throw new DEUnexpectedException(
                            string.Format("Property named '{0}' defined more than once in <properties> section", id));

                    // The required and restricted flags are passed inverted. Recurrence and
                    // RecurrenceData properties get true in the two flag positions before the
                    // default value.
                    InfoItemProperty infoItemProperty = new InfoItemProperty(
                        id,
                        title,
                        "",
                        type,
                        true,
                        true,
                        true,
                        hasChoices,
                        values ?? (hasChoices ? new List<string>() : null),
                        !restricted,
                        !required,
                        type == PropertyType.Recurrence || type == PropertyType.RecurrenceData,
                        type == PropertyType.Recurrence || type == PropertyType.RecurrenceData, defaultValue);

                    if (typeString == "RichText")
                    {
                        infoItemProperty.SetExtraData("RichText", bool.TrueString);
                        infoItemProperty.SetExtraData("PropertyNoteTextType", "RichText");
                        infoItemProperty.SetExtraData("RichTextMode", "FullHtml");
                    }

                    // User and UserMulti properties accept groups only when allowsGroups parses as
                    // true; a missing attribute makes them users-only. UserMulti also allows
                    // multiple values.
                    if ((infoItemProperty.PropertyType == PropertyType.User) || (infoItemProperty.PropertyType == PropertyType.UserMulti))
                    {
                        if (infoItemProperty.PropertyType == PropertyType.UserMulti)
                            infoItemProperty.AllowMultipleValues = true;

                        bool allowsGroups;
                        bool.TryParse(currentItem.GetAttribute("allowsGroups", ""), out allowsGroups);

                        infoItemProperty.IsUsersOnlyProperty = !allowsGroups;
                    }

                    // Every Number property is created with zero decimals.
                    if (infoItemProperty.PropertyType == PropertyType.Number)
                        infoItemProperty.SetExtraData("Decimals", "0");
                    _nameToProperty.Add(id, infoItemProperty);
                    _nametoPropertySet = _nameToProperty;
                }
                catch (Exception ex)
                {
                    var embracedTitle = title ?? "Unknown";
                    embracedTitle += (id == null ? "" : "(" + id + ")");
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading property {0}",
                                              embracedTitle);

                    Log.WriteLine(LogLevel.ERR, LogName,
                                  "ConcreteReadAll: Failed loading property {0}",
                                  embracedTitle, ex);
                }
            }

            // The merge list comes from a static on the load form and can be null or empty, in
            // which case no target properties are created.
            _mergePropertiesList = LoadXmlFileForm.MergePropertiesList;
            try
            {
                Log.WriteLine(LogLevel.ERR, LogName, "LoadPropertyCollection(): Copy or Merge properties process has been started.");
                if (_mergePropertiesList != null && _mergePropertiesList.Count > 0)
                {
                    foreach (PropertyMerge currentPropertyMerger in _mergePropertiesList)
                    {
                        List<KeyValuePair<string, InfoItemProperty>> listPropertiesForCurrentMergeProperty = currentPropertyMerger.SourcePropertiesList;
                        // The target name is used as the new property's id and, through
                        // valueSeparator, as its title and description.
                        var targetProperty = currentPropertyMerger.NewPropertyName;

                        string valueSeparator = currentPropertyMerger.NewPropertyName;

                        // A target name already handled by an earlier merge entry is skipped with
                        // a warning, so each target keeps the sources of its first entry.
                        if (_customPropertiesForMerge.Contains(targetProperty))
                        {
                            Log.WriteLine(LogLevel.WRN, LogName, "LoadPropertyCollection(): Duplicate target property name '{0}' found.", targetProperty);
                            continue;
                        }

                        // Each source key is paired with its target. LoadPropertySets uses these
                        // pairs to add the target to every set that holds at least one of its
                        // sources.
                        foreach (KeyValuePair<string, InfoItemProperty> currentProperty in listPropertiesForCurrentMergeProperty)
                            _customSourceToTargetPropertyForMerge.Add(SourcePropertyKeyWithTargetPropertyName.NewInstance(currentProperty.Key, targetProperty));

                        // Target to source keys, in merge-entry order. LoadItemProperties joins
                        // the source values in this order to build the target's value.
                        _customTargetToSourcePropertiesForMerge.Add(targetProperty, listPropertiesForCurrentMergeProperty.Select(i => i.Key).ToList());

                        _customPropertiesForMerge.Add(targetProperty);
                        InfoItemProperty newCustomProperty = new InfoItemProperty(targetProperty, valueSeparator, valueSeparator, PropertyType.LongText, true, false, false, false, null, false, true, false, false);
                        // If the XML already defined a property with this id, Add throws. Since
                        // the whole loop shares one try, the remaining merge entries are then
                        // skipped as well, with only a debug log line.
                        _nameToProperty.Add(targetProperty, newCustomProperty);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.DBG, LogName, "LoadPropertyCollection(): Could not merge properties.", ex);
            }
        }

        /// <summary>
        /// Loads security in dependency order: permissions, users, groups, group memberships, then
        /// roles that reference permissions. Each element is loaded in its own try, so a bad entry
        /// is reported and the rest continue.
        /// </summary>
        private void LoadSecurity(XPathNavigator nav, double psiPos)
        {
            if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
            {
                psiPos += 0.05f;
                _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading permissions and roles...");
            }
            Log.WriteLine(LogLevel.ERR, LogName, "Loading permissions.");
            ExecutionReport?.AddEntry("Loading permissions");

            //permissions
            XPathNodeIterator permissionIter = nav.Select(@"/exportData/permissions/permission");
            while (permissionIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;

                string permissionTitle = null;
                try
                {
                    XPathNavigator currentItem = permissionIter.Current;


                    string permissionId = currentItem.GetAttribute("id", "");

                    permissionTitle = currentItem.GetAttribute("name", "");

                    string description = currentItem.GetAttribute("description", "");

                    // The mask must be an unsigned 64-bit number. A missing or invalid mask makes
                    // Parse throw, and the permission is skipped with a warning.
                    ulong permissionValue = ulong.Parse(currentItem.GetAttribute("mask", ""));
                    InfoStore.InfoStoreSecurity.AddPermission(typeof(InfoItem),
                                                              new SecurityPermission(permissionId, permissionTitle,
                                                                                     permissionValue, description, true));
                }
                catch (Exception ex)
                {
                    var embracedTitle = permissionTitle ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading permission {0}",
                                              embracedTitle);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading permissions {0}", embracedTitle, ex);
                }
            }

            // entities
            Log.WriteLine(LogLevel.ERR, LogName, "Loading users.");
            ExecutionReport?.AddEntry("Loading users");

            XPathNodeIterator entityIter = nav.Select(@"/exportData/entities/user");
            while (entityIter.MoveNext())
            {
                string loginName = null;
                string fullName = null;
                string eMail = null;
                try
                {
                    XPathNavigator currentItem = entityIter.Current;
                    if (currentItem == null)
                        continue;

                    string uid = currentItem.GetAttribute("id", "");

                    loginName = currentItem.GetAttribute("loginName", "");

                    fullName = currentItem.GetAttribute("fullName", "");

                    eMail = currentItem.GetAttribute("eMail", "");
                    // A user without a full name gets the login name as full name.
                    if (string.IsNullOrEmpty(fullName))
                        fullName = loginName;
                    InfoStore.InfoStoreSecurity.AddEntity(new User(loginName, fullName, uid, eMail));
                }
                catch (Exception ex)
                {
                    string embracedLoginName = fullName ?? "Unknown";
                    embracedLoginName += (loginName == null ? "" : "(" + loginName + ")");
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading entity {0}",
                                              embracedLoginName);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading entity {0}",
                                  embracedLoginName, ex);
                }
            }

            Log.WriteLine(LogLevel.ERR, LogName, "Loading groups.");
            ExecutionReport?.AddEntry("Loading groups");

            // create the groups first
            XPathNodeIterator groupIter = nav.Select(@"/exportData/entities/group");
            // First pass over the groups: every group is created before any membership is read, so
            // a groupRef can point to a group that appears later in the file.
            while (groupIter.MoveNext())
            {
                string displayName = null;
                try
                {
                    XPathNavigator currentItem = groupIter.Current;
                    if (currentItem == null)
                        continue;

                    string uid = currentItem.GetAttribute("id", "");

                    displayName = currentItem.GetAttribute("displayName", "");

                    string description = currentItem.GetAttribute("description", "");
                    // The display name is passed as both of the first two Group arguments.
                    Group g = new Group(displayName, displayName, description, uid);

                    InfoStore.InfoStoreSecurity.AddEntity(g);
                }
                catch (Exception ex)
                {
                    var embracedDisplayName = displayName ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading group {0}",
                                              embracedDisplayName);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading group {0}",
                                  embracedDisplayName, ex);
                }
            }

            // groups membership
            Log.WriteLine(LogLevel.ERR, LogName, "Loading group members.");
            ExecutionReport?.AddEntry("Loading groups members");
            // The earlier iterator is used up, so the group elements are selected again for the
            // membership pass.
            groupIter = nav.Select(@"/exportData/entities/group");
            while (groupIter.MoveNext())
            {
                string gName = null;
                try
                {
                    XPathNavigator currentItem = groupIter.Current;
                    gName = currentItem.GetAttribute("displayName", "");

                    string uid = currentItem.GetAttribute("id", "");
                    // Groups are found by uid. When the entity is missing, or is not a Group
                    // because its creation failed above, a warning is written and the group's
                    // members are skipped.
                    Group g = InfoStore.InfoStoreSecurity.GetEntityByUid(uid) as Group;
                    if (g == null)
                    {
                        string reportText = gName ?? "Unknown";
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                  "Failed loading group {0} members",
                                                  reportText);
                        Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading group {0} members",
                                      reportText);
                        continue;
                    }

                    // userRef ids that match no loaded entity are skipped silently; only
                    // exceptions are reported.
                    XPathNodeIterator valueIter = currentItem.Select("userRef");
                    while (valueIter.MoveNext())
                    {
                        string userNameOnInnerLoop = null;
                        SecurityEntity securityEntity = null;
                        try
                        {
                            userNameOnInnerLoop = valueIter.Current.GetAttribute("id", "");

                            securityEntity = InfoStore.InfoStoreSecurity.GetEntityByUid(
                                userNameOnInnerLoop);

                            if (securityEntity != null)
                                g.AddEntity(securityEntity);
                        }
                        catch (Exception ex)
                        {
                            var embracedTitle = securityEntity?.ToString() ?? userNameOnInnerLoop ?? "Unknown";
                            ExecutionReport?.AddEntry(
                                ExecutionReportEntryType.WARNING,
                                "Failed loading member {0} in group {1}",
                                embracedTitle, gName);
                            Log.WriteLine(LogLevel.ERR, LogName,
                                          "ConcreteReadAll: Failed loading member {0} in group {1}",
                                          embracedTitle, gName, ex);
                        }
                    }

                    // groupRef adds other groups as members, resolved by uid the same way as
                    // users.
                    XPathNodeIterator gValueIter = currentItem.Select("groupRef");
                    while (gValueIter.MoveNext())
                    {
                        string groupNameOnInnerLoop = null;
                        SecurityEntity securityEntity = null;
                        try
                        {
                            groupNameOnInnerLoop = gValueIter.Current.GetAttribute("id", "");

                            securityEntity = InfoStore.InfoStoreSecurity.GetEntityByUid(
                                groupNameOnInnerLoop);
                            if (securityEntity != null)
                                g.AddEntity(securityEntity);
                        }
                        catch (Exception ex)
                        {
                            var embracedTitle = securityEntity?.ToString() ?? groupNameOnInnerLoop ?? "Unknown";
                            ExecutionReport?.AddEntry(
                                ExecutionReportEntryType.WARNING,
                                "Failed loading member {0} in group {1}",
                                embracedTitle, gName);
                            Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading member {0} in group {1}",
                                          embracedTitle, gName, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var embracedDisplayName = gName ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading group {0}",
                                              embracedDisplayName);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading group {0}",
                                  embracedDisplayName, ex);
                }
            }

            // roles
            Log.WriteLine(LogLevel.ERR, LogName, "Loading roles.");
            ExecutionReport?.AddEntry("Loading roles");
            XPathNodeIterator roleIter = nav.Select(@"/exportData/roles/role");
            while (roleIter.MoveNext())
            {
                string name = null;
                try
                {
                    XPathNavigator currentItem = roleIter.Current;

                    string uid = currentItem.GetAttribute("id", "");

                    name = currentItem.GetAttribute("name", "");

                    string description = currentItem.GetAttribute("description", "");
                    SecurityPermissionCollection permissions = new SecurityPermissionCollection();
                    // Permission references are resolved by id through GetPermissionByName.
                    // Unknown ids are dropped silently, so a role can end up with fewer
                    // permissions than the file lists.
                    XPathNodeIterator permissionNodes = currentItem.Select("permissions/permissionRef");
                    while (permissionNodes.MoveNext())
                    {
                        string permissionIndex = permissionNodes.Current.GetAttribute("id", "");
                        SecurityPermission permission =
                            InfoStore.InfoStoreSecurity.GetPermissionByName(
                                typeof(InfoItem), permissionIndex);
                        if (permission != null)
                            permissions.Add(permission);
                    }

                    // The role uid is passed as the first argument and the name is set as
                    // DisplayName. The role is registered for InfoItem alongside the permissions
                    // above.
                    SecurityRole role = new SecurityRole(uid, description, permissions.ToArray())
                    {
                        DisplayName = name
                    };
                    InfoStore.InfoStoreSecurity.AddRole(typeof(InfoItem), role);
                }
                catch (Exception ex)
                {
                    string embracedTitle = name ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading role {0}",
                                              embracedTitle);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading role {0}", embracedTitle, ex);
                }
            }
        }

        /// <summary>
        /// Builds an InfoItemPropertySet for each /exportData/propertySets/propertySet and stores
        /// it by trimmed name in _nameToPropertySet. Each set gets the href property, clones of the
        /// referenced properties and any merge targets. It also gets the hidden property-set
        /// property, transformation destination properties and, when analysing, the
        /// extracted-metadata properties.
        /// </summary>
        private void LoadPropertySets(XPathNavigator nav, double psiPos)
        {
            //property sets
            if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
            {
                psiPos += 0.05f;
                _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading property sets...");
            }


            var propertySetIter = nav.Select(@"/exportData/propertySets/propertySet");
            while (propertySetIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;

                XPathNavigator currentItem = propertySetIter.Current;
                string name = null;
                try
                {
                    name = currentItem.GetAttribute("name", "");
                    // Names are trimmed here, and references from folders and items are trimmed
                    // too, so " Docs " and "Docs" refer to the same set.
                    name = name.Trim();

                    string description = currentItem.GetAttribute("description", "");

                    string forFolderString = currentItem.GetAttribute("forFolder", "");

                    bool forFolder = false;

                    // A missing forFolder attribute means false; a value that is not a boolean
                    // throws, and the whole set is skipped.
                    if (!string.IsNullOrEmpty(forFolderString))
                        forFolder = bool.Parse(forFolderString);

                    // A name the store already knows throws into the outer catch, and that set is
                    // skipped with a warning.
                    if (InfoStore.PropertySets[name] != null)
                        throw new DEUnexpectedException(
                            string.Format("Property set named '{0}' defined more than once", name));

                    InfoItemPropertySet propertySet = new InfoItemPropertySet(name, description, InfoStore, false, forFolder);
                    _nameToPropertySet.Add(name, propertySet);

                    // Every set starts with a clone of the href property so that
                    // SetInfoItemHrefProperty normally finds it in place.
                    propertySet.Add(XmlInfoStore.hRefProperty.Clone());

                    string query = @"properties/property";

                    // SPS2001 exports list property references directly under the set element
                    // instead of under a properties element.
                    if (InfoStore.InfoStoreType == InfoStoreType.SPS2001)
                        query = @"property";
                    XPathNodeIterator nodeIter = currentItem.Select(query);
                    while (nodeIter.MoveNext())
                    {
                        string propertyId = null;
                        XPathNavigator node = nodeIter.Current;
                        try
                        {
                            propertyId = node.GetAttribute("id", "");

                            bool isDisplayName = false;
                            string isDisplayNameString = node.GetAttribute("isDisplayName", "");
                            if (!string.IsNullOrEmpty(isDisplayNameString))
                                isDisplayName = Boolean.Parse(isDisplayNameString);

                            InfoItemProperty infoItemProperty;
                            // Each reference must name a property from the properties section. An
                            // unknown id is reported and skipped, and the rest of the set still
                            // loads.
                            if (!_nameToProperty.TryGetValue(propertyId, out infoItemProperty))
                                throw new DEUnexpectedException(
                                    string.Format("Property '{0}' appearing in property set '{1}' was not defined in the <properties> section",
                                                  propertyId, propertySet.Name));

                            // Each set gets its own clone, and DisplayNameProperty points at that
                            // clone, not at the shared definition in _nameToProperty.
                            InfoItemProperty clonedInfoItemProperty = infoItemProperty.Clone();
                            propertySet.Add(clonedInfoItemProperty);

                            if (isDisplayName)
                                propertySet.DisplayNameProperty = clonedInfoItemProperty;
                        }
                        catch (Exception ex)
                        {
                            var embracedTitle = propertyId ?? "Unknown";
                            ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                      "Failed loading property {0} in property set {1}",
                                                      embracedTitle, name);

                            Log.WriteLine(LogLevel.ERR, LogName,
                                          "ConcreteReadAll: Failed loading property {0} in property set {1}",
                                          embracedTitle, name, ex);
                        }
                    }

                    // for each option in custom options insert the new created property
                    foreach (var currentSourceToTarget in _customSourceToTargetPropertyForMerge.Where(sourceToTarget => propertySet.ContainsKey(sourceToTarget.SourcePropertyKey) && !propertySet.ContainsKey(sourceToTarget.TargetPropertyName)))
                    {
                        // A merge target is added once to a set that holds at least one of its
                        // sources and does not hold the target already. Its definition comes from
                        // _nameToProperty, where LoadPropertyCollection placed it.
                        InfoItemProperty newProperty;
                        if (_nameToProperty.TryGetValue(currentSourceToTarget.TargetPropertyName, out newProperty))
                        {
                            InfoItemProperty clonedInfoItemProperty = newProperty.Clone();
                            propertySet.Add(clonedInfoItemProperty);
                        }
                    }

                    // The hidden "Property Set" property. LoadItemProperties fills it with the
                    // item's set name after all other properties are assigned.
                    InfoItemProperty pnameProp = new InfoItemProperty(
                        PropertySetPropName,
                        @"Property Set",
                        @"The property set used for the item",
                        PropertyType.Text, false,
                        false,
                        false,
                        false,
                        null,
                        false,
                        true,
                        true,
                        false, "");

                    propertySet.Add(pnameProp);

                    // Adds one MultipleChoice property per transformation destination column, only
                    // when metadata transformation is turned on.
                    AddMetadataTransformationProperties(propertySet);

                    // The five extracted-metadata text properties are added only in analyse mode.
                    if (_analyze)
                    {
                        propertySet.Add(new InfoItemProperty(Title, @"Extracted Title", "",
                                                             PropertyType.Text, false, false, false, false,
                                                             null, false, true, true, false, null));
                        propertySet.Add(new InfoItemProperty(Subject, @"Extracted Subject",
                                                             "", PropertyType.Text, false, false, false,
                                                             false,
                                                             null, false, true, true, false, null));
                        propertySet.Add(new InfoItemProperty(Description, @"Extracted Description",
                                                             "", PropertyType.Text, false, false, false,
                                                             false,
                                                             null, false, true, true, false, null));
                        propertySet.Add(new InfoItemProperty(Keywords, @"Extracted Keywords", "",
                                                             PropertyType.Text, false, false, false, false,
                                                             null, false, true, true, false, null));
                        propertySet.Add(new InfoItemProperty(Author, @"Extracted Author", "",
                                                             PropertyType.Text, false, false, false, false,
                                                             null, false, true, true, false, null));
                    }
                }
                catch (Exception ex)
                {
                    var embracedTitle = name ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading property set {0}",
                                              embracedTitle);
                    Log.WriteLine(LogLevel.ERR, LogName, "ConcreteReadAll: Failed loading property set {0}",
                                  embracedTitle, ex);
                }
            }
        }

        /// <summary>
        /// Writes the item id read from the file into the Uid of the item's source generator, when
        /// that generator is one of the two CalneNia types checked below. An empty id or a null or
        /// other generator leaves the item unchanged.
        /// </summary>
        private static void SetItemUniqueValue(InfoItem item, string itemUniqueValue)
        {
            if (string.IsNullOrEmpty(itemUniqueValue))
                return;

            if (item.SourceXml != null)
            {
                if (item.SourceXml is CalneNia.XmlItemSourceXmlGenerator)
                    ((CalneNia.XmlItemSourceXmlGenerator)item.SourceXml).Uid = itemUniqueValue;
                else if (item.SourceXml is CalneNia.XmlFileSourceXmlGenerator)
                    ((CalneNia.XmlFileSourceXmlGenerator)item.SourceXml).Uid = itemUniqueValue;
            }
        }

        /// <summary>
        /// Same pattern as SetItemUniqueValue, but sets SourceUid. Callers pass the item's
        /// UrlForReports.
        /// </summary>
        private static void SetItemUniqueValueForDelta(InfoItem item, string itemUniqueValue)
        {
            if (string.IsNullOrEmpty(itemUniqueValue))
                return;
            if (item.SourceXml != null)
            {
                if (item.SourceXml is CalneNia.XmlItemSourceXmlGenerator)
                    ((CalneNia.XmlItemSourceXmlGenerator)item.SourceXml).SourceUid = itemUniqueValue;
                else if (item.SourceXml is CalneNia.XmlFileSourceXmlGenerator)
                    ((CalneNia.XmlFileSourceXmlGenerator)item.SourceXml).SourceUid = itemUniqueValue;
            }
        }

        /// <summary>
        /// Folder counterpart of SetItemUniqueValueForDelta; only
        /// CalneNia.XmlFolderSourceXmlGenerator instances are updated.
        /// </summary>
        private static void SetFolderUniqueValueForDelta(InfoItem folder, string itemUniqueValue)
        {
            if (string.IsNullOrEmpty(itemUniqueValue))
                return;
            if (folder.SourceXml != null)
            {
                if (folder.SourceXml is CalneNia.XmlFolderSourceXmlGenerator)
                    ((CalneNia.XmlFolderSourceXmlGenerator)folder.SourceXml).SourceUid = itemUniqueValue;

            }
        }

        /// <summary>
        /// Sets the item's "href" property to the exported href. It skips a null href and adds a
        /// clone of the shared href property when the item's set lacks one.
        /// </summary>
        private static void SetInfoItemHrefProperty(InfoItem item, string href)
        {
            if (href == null)
                return;
            InfoItemProperty hrefProperty = item.PropertySet["href"];

            if (hrefProperty == null)
            {
                hrefProperty = XmlInfoStore.hRefProperty.Clone();
                item.PropertySet.Add(hrefProperty);
            }

            // The value is set with the first flag true, unlike most assignments during loading.
            item.SetPropertyValue(hrefProperty, href, true, false);
        }

        /// <summary>
        /// Recursively creates folders under parentFolder from the child folder elements of nav.
        /// Each folder is registered in _hrefToFolder by its lowercase href, then gets security,
        /// property sets, properties, views and templates before its own children are loaded. A
        /// failing folder is reported and its whole subtree is skipped.
        /// </summary>
        private void LoadFolders(XmlFolder parentFolder, XPathNavigator nav)
        {
            var folderQuery = "folders/folder";
            // SPS2001 nests child folders directly as folder elements; only the root level uses
            // folders/folder.
            if (InfoStore.InfoStoreType == InfoStoreType.SPS2001 && !(parentFolder is XmlRootFolder))
                folderQuery = "folder";
            XPathNodeIterator folderNavIter = nav.Select(folderQuery);
            while (folderNavIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;

                string folderName = null;
                try
                {
                    XPathNavigator folderNav = folderNavIter.Current;
                    // A folder without a name attribute throws and is skipped along with its
                    // subtree.
                    if (String.IsNullOrEmpty(folderNav.GetAttribute("name", "")))
                        throw new DEUnexpectedException("Name attribute note set for folder");

                    folderName = HttpUtility.UrlDecode(folderNav.GetAttribute("name", ""));

                    string propertySetName = HttpUtility.UrlDecode(folderNav.GetAttribute("propertySet", ""));
                    InfoItemPropertySet propertySet = InfoStore.PropertySets[propertySetName];

                    // Leading and trailing blanks become underscores, and a name already used by a
                    // sibling gets a number appended (see GetValidAvailableName).
                    folderName = GetValidAvailableName(parentFolder, folderName, null);
                    string inheritSecurityString = folderNav.GetAttribute("inheritSecurity", "");
                    bool inheritSecurity = false;
                    if (!string.IsNullOrEmpty(inheritSecurityString))
                        inheritSecurity = bool.Parse(inheritSecurityString);

                    XPathNavigator permissionsNav = folderNav.SelectSingleNode("permissions");
                    // The folder URL is made unique across the whole import and stripped of
                    // illegal characters, so it can differ from the folder name.
                    string folderPath = GetFolderUrl(folderName, parentFolder);
                    XmlFolder folder = new XmlFolder(InfoStore, parentFolder, folderName, folderPath, null,
                                                     propertySet);

                    string utcOffsetString = folderNav.GetAttribute("UtcOffset", "");
                    TimeSpan timeSpan;

                    // UtcOffset is applied only when TimeSpan.TryParse accepts it, for example
                    // "02:00:00". An invalid value is ignored and not reported.
                    if (!string.IsNullOrEmpty(utcOffsetString) && TimeSpan.TryParse(utcOffsetString, out timeSpan))
                    {
                        folder.UtcOffset = timeSpan;
                    }

                    string href = HttpUtility.UrlDecode(folderNav.GetAttribute("href", ""));
                    // Keys are lowercase so that GetFolder matches regardless of case. A later
                    // folder with the same href replaces the earlier one in the map.
                    _hrefToFolder[href.ToLower()] = folder;

                    SetInfoItemHrefProperty(folder, href);

                    // Explicit security is applied when the folder does not inherit, or when it
                    // sits directly under the root, where there is no folder to inherit from.
                    if (!inheritSecurity || parentFolder == null || parentFolder is XmlRootFolder)
                        ((XmlInfoStoreSecurity)InfoStore.InfoStoreSecurity).SetSecurityInfo(folder, permissionsNav);

                    // sets
                    folder.ChildrenPropertySets = GetFolderPropertySets(folderNav);
                    // Runs after ChildrenPropertySets is assigned; the folder's own properties are
                    // read against the folder's PropertySet.
                    LoadItemProperties(folder, folderNav);

                    LoadFolderViews(folder, folderNav);
                    LoadFolderTemplates(folder, folderNav);

                    // The folder's UrlForReports becomes the source uid for delta tracking.
                    SetFolderUniqueValueForDelta(folder, folder.UrlForReports);

                    // Recurses with this folder's navigator, so children are read from inside the
                    // folder element.
                    LoadFolders(folder, folderNav);

                }
                catch (Exception ex)
                {
                    var embracedFolderName = folderName ?? "Unknown";
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed loading folder {0} in parent folder {1}",
                                              embracedFolderName, parentFolder);
                    Log.WriteLine(LogLevel.ERR, LogName,
                                  "ConcreteReadAll: Failed loading folder {0} in parent folder {1}",
                                  embracedFolderName, parentFolder, ex);
                }
            }
        }

        /// <summary>
        /// Attaches views from _nameToView to the folder by each views/view element's id. An
        /// unknown id makes the dictionary indexer throw, and that view is reported as a warning
        /// and skipped.
        /// </summary>
        private void LoadFolderViews(XmlFolder folder, XPathNavigator itemNav)
        {
            XPathNodeIterator itemViewRefsIter = itemNav.Select(@"views/view");

            while (itemViewRefsIter.MoveNext())
            {
                try
                {
                    XPathNavigator viewNav = itemViewRefsIter.Current;
                    if (viewNav == null)
                        continue;

                    var viewName = viewNav.GetAttribute("id", "");
                    XmlView xmlView = _nameToView[viewName];
                    if (xmlView != null)
                        folder.Views.Add(xmlView);
                }
                catch (Exception ex)
                {
                    try
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                  "Failed adding view to folder {0}",
                                                  folder.Url);
                        Log.WriteLine(LogLevel.ERR, this, "LoadFolderViews: FAILED adding view to folder {0}",
                                      folder.Url, ex);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Attaches templates to the folder by each templates/template element's ref attribute.
        /// Unknown refs are skipped silently, because TryGetValue is used instead of the indexer.
        /// </summary>
        private void LoadFolderTemplates(XmlFolder folder, XPathNavigator itemNav)
        {
            XPathNodeIterator itemViewRefsIter = itemNav.Select(@"templates/template");

            while (itemViewRefsIter.MoveNext())
            {
                try
                {
                    XPathNavigator viewNav = itemViewRefsIter.Current;
                    if (viewNav == null)
                        continue;

                    var viewName = viewNav.GetAttribute("ref", "");
                    XmlTemplate xmlTemplate;
                    if (_nameToTemplate.TryGetValue(viewName, out xmlTemplate) && xmlTemplate != null)
                        folder.Templates.Add(xmlTemplate);
                }
                catch (Exception ex)
                {
                    try
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                  "Failed adding template to folder {0}",
                                                  folder.Url);
                        Log.WriteLine(LogLevel.ERR, this, "LoadFolderTemplates: FAILED adding template to folder {0}",
                                      folder.Url, ex);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Replaces each of the characters \ / : * ? " &lt; &gt; | in the folder name with an
        /// underscore and prefixes the parent URL. It then appends " 1", " 2" and so on until the
        /// URL is unused. For example, a second "Docs" under the same parent becomes "…Docs 1".
        /// Comparison is case-insensitive, and the result is recorded as used.
        /// </summary>
        private string GetFolderUrl(string folderName, XmlFolder parentFolder)
        {
            // remove invalid characters from folder name
            string baseFolderUrl;
            string fixedFolderName = folderName;
            int index;
            string folderNameWithIndex;
            const string illegalChars = "\\/:*?\"<>|";
            for (int i = 0; i < illegalChars.Length; i++)
            {
                char illegalChar = illegalChars[i];
                fixedFolderName = fixedFolderName.Replace(illegalChar, '_');
            }

            if (parentFolder != null)
                baseFolderUrl = parentFolder.Url + InfoStore.UrlSeparator + fixedFolderName;
            else
                baseFolderUrl = fixedFolderName;

            index = 1;
            folderNameWithIndex = baseFolderUrl;
            while (_usedFoldersUrls.Contains(folderNameWithIndex))
                folderNameWithIndex = String.Format(baseFolderUrl + " {0}", index++);

            _usedFoldersUrls.Add(folderNameWithIndex);
            return folderNameWithIndex;
        }

        private InfoItemPropertySetCollection GetFolderPropertySets(XPathNavigator folderNav)
        {
            XPathNodeIterator propSetRefsIter = folderNav.Select(@"propertySets/propertySet/@ref");
            InfoItemPropertySetCollection propertySets = new InfoItemPropertySetCollection();
            while (propSetRefsIter.MoveNext())
            {
                //double check for extra whiteespace
                if (propSetRefsIter.Current != null)
                {
                    var propertySetMame = propSetRefsIter.Current.Value;
                    propertySetMame = propertySetMame.Trim();
                    InfoItemPropertySet infoItemPropertySet;
                    if (!_nameToPropertySet.TryGetValue(propertySetMame, out infoItemPropertySet))
                        throw new NullReferenceException("propertySetMame");

                    propertySets.Add(infoItemPropertySet);
                }
            }
            return propertySets;
        }

        //Dictionaries for case when a property is defined before the versionComments
        private readonly Dictionary<string, string> _nameToVersionComment = new Dictionary<string, string>();
        /// <summary>
        /// Files seen before any version comment was known for their name, waiting to receive the
        /// first comment that appears for that name.
        /// </summary>
        private readonly Dictionary<string, List<XmlFile>> _nameToCollectedItems = new Dictionary<string, List<XmlFile>>();
        //Same for Html version comments
        private readonly Dictionary<string, string> _nameToVersionCommentHtml = new Dictionary<string, string>();
        /// <summary>
        /// HTML counterpart of the two maps above, filled and drained by LoadItemProperties.
        /// </summary>
        private readonly Dictionary<string, List<InfoItem>> _nameToCollectedItemsHtml = new Dictionary<string, List<InfoItem>>();

        /// <summary>
        /// When the exporter supports unique version comments, each file takes its own comment from
        /// one of four attribute spellings. Otherwise comments are shared by name: the first
        /// non-empty comment for a name is given to every earlier file with that name and to every
        /// later one. For example, "a.doc" version 1 without a comment waits, then version 2 with
        /// "fixed" sets both.
        /// </summary>
        private void GetVersionComments(XPathNavigator currentItem, XmlFile file)
        {
            var name = HttpUtility.UrlDecode(currentItem.GetAttribute("name", ""));
            if (((XmlInfoStore)_infoStore).ExporterSupportsUniqueVersionComments)
            {
                var theVersionComments = currentItem.GetAttribute("versionComments", "");
                if (string.IsNullOrEmpty(theVersionComments))
                    theVersionComments = currentItem.GetAttribute("VersionComments", "");
                if (string.IsNullOrEmpty(theVersionComments))
                    theVersionComments = currentItem.GetAttribute("versionComment", "");
                if (string.IsNullOrEmpty(theVersionComments))
                    theVersionComments = currentItem.GetAttribute("VersionComment", "");

                file.VersionComments = theVersionComments;
                return;
            }
            // Once a comment is known for a name, later files with that name get it even if they
            // carry a different comment of their own.
            if (_nameToVersionComment.ContainsKey(name))//if versionComments can be a property assign it to all items with the same name
            {
                file.VersionComments = _nameToVersionComment[name];
            }
            else
            {
                var versionComments = currentItem.GetAttribute("versionComments", "");
                if (string.IsNullOrEmpty(versionComments))
                    versionComments = currentItem.GetAttribute("VersionComments", "");
                if (string.IsNullOrEmpty(versionComments))
                    versionComments = currentItem.GetAttribute("versionComment", "");
                if (string.IsNullOrEmpty(versionComments))
                    versionComments = currentItem.GetAttribute("VersionComment", "");
                if (!string.IsNullOrEmpty(versionComments))
                {
                    _nameToVersionComment[name] = versionComments;
                    file.VersionComments = versionComments;
                    if (_nameToCollectedItems.ContainsKey(name))
                    {
                        foreach (XmlFile TheFile in _nameToCollectedItems[name])
                        {
                            TheFile.VersionComments = versionComments;
                        }
                        _nameToCollectedItems.Remove(name);
                    }
                }
                else
                {
                    if (!_nameToCollectedItems.ContainsKey(name))
                        _nameToCollectedItems[name] = new List<XmlFile>();
                    _nameToCollectedItems[name].Add(file);
                }
            }
        }

        /// <summary>
        /// Creates an XmlFile for each /exportData/documents/document under the folder named by
        /// folderRef. It sets version comments, attachments, properties, href, ids and security,
        /// then resolves and checks the physical file. Documents whose folder cannot be found are
        /// logged and skipped; other failures are reported per document.
        /// </summary>
        private void LoadFiles(XPathNavigator nav, double psiPos, string rootPath)
        {
            XPathNodeIterator docIter = nav.Select(@"/exportData/documents/document");

            // Each document's share of the remaining progress; the +1 keeps an empty document list
            // from dividing by zero. For example, psiPos 0.3 with 6 documents gives 0.7 / 7 = 0.1
            // per document, ending at 0.9.
            double psiFileContrib = (1 - psiPos) / (docIter.Count + 1);

            while (docIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                {
                    if (_currentCommand.RequiresProgressStatusIndicator)
                        if (_currentCommand.CurrentSubIndicator.StopSignaled)
                            return;

                    psiPos += psiFileContrib;

                    _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading files...");
                }


                XPathNavigator currentItem = docIter.Current;

                try
                {

                    string folderRef = string.Empty;
                    string physicalPath = HttpUtility.UrlDecode(currentItem.GetAttribute("physicalPath", ""));

                    string name = HttpUtility.UrlDecode(currentItem.GetAttribute("name", ""));
                    try
                    {
                        folderRef = HttpUtility.UrlDecode(currentItem.GetAttribute("folderRef", ""));
                    }
                    catch { }

                    string href = HttpUtility.UrlDecode(currentItem.GetAttribute("href", ""));

                    string itemId = string.Empty;

                    // The attribute that holds the item id is named by the store's
                    // ItemIdPropertyName; when that name is empty, no id is read.
                    if (!string.IsNullOrEmpty(_infoStore.ItemIdPropertyName))
                        itemId = HttpUtility.UrlDecode(currentItem.GetAttribute(_infoStore.ItemIdPropertyName, ""));

                    // A missing version is treated as version "1".
                    string fileVersion = currentItem.GetAttribute("version", "");
                    if (fileVersion == string.Empty)
                        fileVersion = "1";
                    string itemPropertySetName = currentItem.GetAttribute("propertySet", "");
                    itemPropertySetName = itemPropertySetName.Trim();
                    string inheritSecurityString = currentItem.GetAttribute("inheritSecurity", "");
                    bool inheritSecurity = false;
                    if (!string.IsNullOrEmpty(inheritSecurityString))
                        inheritSecurity = bool.Parse(inheritSecurityString);

                    XPathNavigator permissionsNav = currentItem.SelectSingleNode("permissions");

                    InfoItemPropertySet itemPropertySet;
                    // An unknown or empty property set name falls back to the first children
                    // property set of the target folder.
                    if (!_nameToPropertySet.TryGetValue(itemPropertySetName, out itemPropertySet))
                        itemPropertySet = GetFolder(folderRef).ChildrenPropertySets[0];
                    // Forward slashes in the name become backslashes before the item URL is built.
                    name = name.Replace('/', '\\');

                    string physicalPathForVersion = null;
                    // Because fileVersion was defaulted above, this always carries the version
                    // string into the XmlFile constructor.
                    if (!string.IsNullOrEmpty(fileVersion))
                        physicalPathForVersion = fileVersion;

                    var thefolder = GetFolder(folderRef);
                    // A missing parent folder is only logged, not reported, and the document is
                    // skipped.
                    if (thefolder == null)
                    {

                        var warningMessage = String.Format("Could not find parent folder for item '{0}'", name);
                        Log.WriteLine(LogLevel.ERR, LogName, "Warning: " + warningMessage);
                        continue;
                    }

                    //only add the property set if there is no property set already
                    if (!thefolder.ChildrenPropertySets.Contains(itemPropertySet))
                        thefolder.ChildrenPropertySets.Add(itemPropertySet);

                    // convert physical path if contains the root path
                    try
                    {
                        // Path.Combine returns an absolute physicalPath unchanged. A relative path
                        // is replaced only when the combined file exists; otherwise the raw value
                        // is kept and checked below.
                        var newPhysicalPath = Path.Combine(rootPath, physicalPath);
                        if (LongPathFile.Exists(newPhysicalPath))
                            physicalPath = newPhysicalPath;
                    }
                    catch { }

                    // The item URL is the folder URL, the store separator and the name. Unlike
                    // data items and folders, files do not get a de-duplicated name.
                    XmlFile file = new XmlFile(thefolder,
                                               thefolder.Url + _infoStore.UrlSeparator +
                                               name,
                                               name, physicalPath,
                                               itemPropertySet, physicalPathForVersion);

                    // Version comments are set before properties because LoadItemProperties copies
                    // item.VersionComments into the version-comment property.
                    GetVersionComments(currentItem, file);
                    LoadItemAttachments(file, currentItem, rootPath);
                    LoadItemProperties(file, currentItem);

                    SetInfoItemHrefProperty(file, href);

                    SetItemUniqueValue(file, itemId);
                    SetItemUniqueValueForDelta(file, file.UrlForReports);

                    // Explicit security applies unless the file inherits from a folder below the
                    // root.
                    if (!inheritSecurity || thefolder == null || thefolder is XmlRootFolder)
                        ((XmlInfoStoreSecurity)_infoStore.InfoStoreSecurity).SetSecurityInfo(file, permissionsNav);

                    Log.WriteLine(LogLevel.DBG, LogName, "Handling file '{0}'",
                                  physicalPath);
                    // A blank physical path skips the existence check and leaves the file without
                    // a physical file; a path that does not exist is reported as an information
                    // entry.
                    if ((physicalPath != null) && (physicalPath.Trim().Length > 0))
                    {
                        if (!LongPathFile.Exists(physicalPath))
                        {
                            ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION, "Extracted file not found for " + file.Url);
                            Log.WriteLine(LogLevel.ERR, LogName, "Extracted file not found: " + physicalPath + " for source file " + file.Url);
                        }
                        else
                        {
                            file.PhysicalPath = physicalPath;

                            if (_analyze)
                            {
                                try
                                {
                                    AddAnalyzedProperties(file);
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.ERR, LogName, "Exception while analyzing file " + file.PhysicalPath, ex);
                                    ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION, "Failed analyzing file '{0}' ('{1}')", file.Url,
                                                              file.PhysicalPath);
                                }
                            }
                        }
                    }

                    // With a full download, every file's presence on disk is logged at STA level
                    // with its open-command URL.
                    if (((XmlRootFolder)file.RootItem).FullDownload)
                    {
                        var fileExists = LongPathFile.Exists(file.PhysicalPath);
                        Log.WriteLine(LogLevel.STA, LogName, "File '{0}' {1} at '{2}' (Url: '{3}')",
                                      file.Name, fileExists ? "exists" : "is missing", file.UrlForOpenCommand, file.Url);
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Before writing the failing node's XML, this reader's log is pointed at a
                        // file named after the store title plus " Import Errors.xml".
                        Log.SetSeparateLogFile(GetType().FullName, InfoStore.Title + " Import Errors.xml");
                        Log.WriteLine(LogLevel.ERR, LogName, "Error creating file for node:\n{0}",
                                      currentItem.OuterXml, ex);
                    }
                    catch { }
                    try
                    {
                        // Builds a report tag such as "'a.doc' at 'Docs'", or "'a.doc' at root"
                        // when folderRef is empty.
                        string name = currentItem.GetAttribute("name", "");
                        string folderRef = currentItem.GetAttribute("folderRef", "");
                        string tag;
                        if (name != null && folderRef != null)
                        {
                            tag = "'" + name + "' at ";
                            if (folderRef.Length > 0)
                                tag = tag + "'" + folderRef + "'";
                            else
                                tag += "root";
                        }
                        else
                            tag = currentItem.OuterXml.Substring(0, 250);
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                  "Error creating file: " + tag);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns a sibling-unique name. An empty name becomes a single space. Leading and
        /// trailing blanks each become one underscore per blank, so " " gives "_" and "  x " gives
        /// "__x_". Then 1, 2, … is appended while a child with that name and version exists: "Doc",
        /// "Doc1", "Doc2".
        /// </summary>
        private static string GetValidAvailableName(CompositeInfoItem parent, string name, string version)
        {
            if (String.IsNullOrEmpty(name))
                name = " ";

            // handle leading whitespace (which InfoProject.ValidateName will trim)
            if (name != name.TrimStart())
            {
                string trimmedName = name.TrimStart();
                name = new string('_', name.Length - trimmedName.Length) + trimmedName;
            }

            // handle trailing whitespace
            if (name != name.TrimEnd())
            {
                string trimmedName = name.TrimEnd();
                name = trimmedName + new string('_', name.Length - trimmedName.Length);
            }

            string validName = name;

            // The final true argument is passed to every lookup in the loop; the search stops at
            // the first name with no match.
            var infoItem = parent.GetChildByNameAndVersion(name, version, true);
            var counter = 0;
            while (infoItem != null)
            {
                counter++;
                validName = name + counter;
                infoItem = parent.GetChildByNameAndVersion(validName, version, true);
            }
            return validName;
        }

        /// <summary>
        /// Creates an XmlItem, or an XmlRecurrenceItem when supportRecurring is true, for each
        /// /exportData/dataItems/dataItem under its folder. Items are keyed by uid plus folderRef.
        /// After all items are read, items naming a parentItemId are linked to that parent, so a
        /// parent may appear after its child in the file.
        /// </summary>
        private void LoadDataItems(XPathNavigator nav, double psiPos, string rootPath)
        {
            XPathNodeIterator itemIter = nav.Select(@"/exportData/dataItems/dataItem");

            // Same progress share as in LoadFiles: the remaining range divided by the item count
            // plus one.
            double psiItemContrib = (1 - psiPos) / (itemIter.Count + 1);

            // Child key to parent key. A key is uid + folderRef + "|#|", so uid "5" in folder
            // "/Lists/Tasks" gives "5/Lists/Tasks|#|", and equal uids in different folders do not
            // collide.
            Dictionary<string, string> inMemoryParents = new Dictionary<string, string>();
            Dictionary<string, XmlItem> inMemoryItems = new Dictionary<string, XmlItem>();

            while (itemIter.MoveNext())
            {
                if (_currentCommand != null && _currentCommand.RequiresProgressStatusIndicator)
                {
                    psiPos += psiItemContrib;

                    if (_currentCommand.CurrentSubIndicator.StopSignaled)
                        return;
                    _currentCommand.CurrentSubIndicator.Update(psiPos, "Reading data items...");
                }

                XPathNavigator currentItem = itemIter.Current;
                try
                {
                    string folderRef = HttpUtility.UrlDecode(currentItem.GetAttribute("folderRef", ""));

                    string name = HttpUtility.UrlDecode(currentItem.GetAttribute("name", ""));

                    string ecmid = HttpUtility.UrlDecode(currentItem.GetAttribute("uid", ""));
                    // Items without a uid get no key, so they can neither be found as a parent nor
                    // be linked to one.
                    if (!string.IsNullOrEmpty(ecmid))
                        ecmid = ecmid + folderRef + "|#|";

                    string itemId = string.Empty;

                    if (!string.IsNullOrEmpty(_infoStore.ItemIdPropertyName))
                        itemId = HttpUtility.UrlDecode(currentItem.GetAttribute(_infoStore.ItemIdPropertyName, ""));

                    string itemPropertySetName = currentItem.GetAttribute("propertySet", "");
                    itemPropertySetName = itemPropertySetName.Trim();

                    string itemVersion = currentItem.GetAttribute("version", "");

                    if (String.IsNullOrEmpty(itemVersion))
                        itemVersion = "1";

                    string parentItemId = currentItem.GetAttribute("parentItemId", "");

                    // The parent key is built with the child's own folderRef, so a parent in a
                    // different folder is never found.
                    if (!string.IsNullOrEmpty(parentItemId))
                        parentItemId = parentItemId + folderRef + "|#|";

                    string href = HttpUtility.UrlDecode(currentItem.GetAttribute("href", ""));

                    // Data items read inheritSec, while folders and files read inheritSecurity.
                    string inheritSecurityString = currentItem.GetAttribute("inheritSec", "");
                    bool inheritSecurity = false;
                    if (!string.IsNullOrEmpty(inheritSecurityString))
                        inheritSecurity = bool.Parse(inheritSecurityString);

                    bool isRecurring = false;
                    // A supportRecurring value that is not a boolean is treated as false instead
                    // of failing the item.
                    try
                    {
                        var isRecurringString = currentItem.GetAttribute("supportRecurring", "");
                        if (!string.IsNullOrEmpty(isRecurringString))
                            isRecurring = bool.Parse(isRecurringString);
                    }
                    catch
                    {
                        isRecurring = false;
                    }

                    XPathNavigator permissionsNav = currentItem.SelectSingleNode("permissions");

                    InfoItemPropertySet itemPropertySet;
                    // Unlike files, a data item with an unknown property set fails and is
                    // reported; it gets no folder fallback.
                    if (!_nameToPropertySet.TryGetValue(itemPropertySetName, out itemPropertySet))
                        throw new DEUnexpectedException("itemPropertySetName");

                    string itemVersionInfo = null;

                    if (!string.IsNullOrEmpty(itemVersion))
                        itemVersionInfo = itemVersion;

                    XmlFolder folder = GetFolder(folderRef);
                    if (folder == null)
                    {
                        var parentFolderErrorMessage = string.Format("Could not find parent folder for item '{0}'", name);
                        Log.WriteLine(LogLevel.ERR, LogName, "Warning: " + parentFolderErrorMessage);
                        continue;
                    }
                    //only add the property set if there is no property set already
                    if (!folder.ChildrenPropertySets.Contains(itemPropertySet))
                        folder.ChildrenPropertySets.Add(itemPropertySet);

                    //remember the original parent id 
                    if (!string.IsNullOrEmpty(parentItemId))
                        inMemoryParents.Add(ecmid, parentItemId);

                    // Recording the parent link above uses Add, so a second item with the same key
                    // throws and fails. The name is then made unique among the folder's children
                    // of the same version.
                    name = GetValidAvailableName(folder, name, itemVersionInfo);
                    XmlItem theItem;
                    if (isRecurring)
                        theItem = new XmlRecurrenceItem(folder, folder.Url + _infoStore.UrlSeparator + name, name, itemPropertySet, itemVersionInfo, null);
                    else
                    {
                        theItem = new XmlItem(folder, folder.Url + _infoStore.UrlSeparator + name, name,
                                                             itemPropertySet, itemVersionInfo, null);
                    }

                    //remember the new item so we could assign it to the parent later
                    if (!string.IsNullOrEmpty(ecmid))
                        inMemoryItems[ecmid] = theItem;

                    LoadItemAttachments(theItem, currentItem, rootPath);
                    LoadItemProperties(theItem, currentItem);

                    // Explicit security applies unless the item inherits from a folder below the
                    // root.
                    if (!inheritSecurity || folder == null || folder is XmlRootFolder)
                        ((XmlInfoStoreSecurity)InfoStore.InfoStoreSecurity).SetSecurityInfo(theItem, permissionsNav);

                    SetInfoItemHrefProperty(theItem, href);
                    SetItemUniqueValue(theItem, itemId);
                }
                catch (Exception ex)
                {
                    // Builds a report tag naming the failing item and its folder, or "root" when
                    // folderRef is empty.
                    string name = currentItem.GetAttribute("name", "");
                    string folderRef = currentItem.GetAttribute("folderRef", "");
                    string tag;
                    if (name != null && folderRef != null)
                    {
                        tag = "'" + name + "' at ";
                        if (folderRef.Length > 0)
                            tag = tag + "'" + folderRef + "'";
                        else
                            tag += "root";
                    }
                    else
                        tag = currentItem.OuterXml.Substring(0, 250);
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                              "Failed creating item: " + tag);
                    Log.WriteLine(LogLevel.ERR, LogName, "Error creating item for node:\n{0}",
                                  currentItem.OuterXml, ex);
                }
            }


            //assign the parent
            foreach (var itemParent in inMemoryParents)
            {
                // Links are made only when both keys resolve to items created in this call; others
                // are dropped silently.
                XmlItem item;
                inMemoryItems.TryGetValue(itemParent.Key, out item);
                XmlItem parentItem;
                inMemoryItems.TryGetValue(itemParent.Value, out parentItem);
                if (item != null && parentItem != null)
                {
                    item.ParentItem = parentItem;
                }
            }
        }

        /// <summary>
        /// Load item attachments.
        /// </summary>
        private void LoadItemAttachments(XmlItem item, XPathNavigator itemNav, string rootPath)
        {
            // Adds one FileDetails per attachment element, with title, id and a physical path
            // combined with rootPath; SPS2001 lists attachment elements directly. If decoding or
            // combining throws, the path stays at its last value (null or the decoded relative
            // path), and the attachment is still added.
            XPathNavigator attachmentsNav;
            var attachmentsQuery = @"attachments/attachment";
            if (InfoStore.InfoStoreType == InfoStoreType.SPS2001)
                attachmentsQuery = @"attachment";
            XPathNodeIterator attachmentsNavIter = itemNav.Select(attachmentsQuery);

            if (attachmentsNavIter.Count == 0)
                return;

            while (attachmentsNavIter.MoveNext())
            {
                attachmentsNav = attachmentsNavIter.Current;
                if (attachmentsNav != null)
                {
                    var attName = attachmentsNav.GetAttribute("title", "");
                    var attId = attachmentsNav.GetAttribute("id", "");
                    string physicalPath = null;
                    try
                    {
                        physicalPath = HttpUtility.UrlDecode(attachmentsNav.GetAttribute("physicalPath", ""));
                        physicalPath = Path.Combine(rootPath, physicalPath);
                    }
                    catch { }
                    item.AddAttachment(new FileDetails(attName, physicalPath, attId));
                }
            }
        }

        /// <summary>
        /// Finds all the properties of a specific item in the file.
        /// </summary>
        private void LoadItemProperties(InfoItem item, XPathNavigator itemNav)
        {
            // Assigns each property value in the item's XML to the item, converting by property
            // type. It then runs transformation values and merge targets, reports placeholder
            // users, applies shared HTML version comments, raises one modified event and finally
            // sets the hidden property-set property. Each property failure is reported separately
            // and does not stop the others.
            var propertiesQuery = @"properties/property";
            if (InfoStore.InfoStoreType == InfoStoreType.SPS2001)
                propertiesQuery = @"property";
            XPathNodeIterator propertiesIter = itemNav.Select(propertiesQuery);

            XmlInfoStore xmlInfoStore = (XmlInfoStore)_infoStore;
            bool wasNotesHTMLSet = false;
            // Entity uid to a list of property names such as " 'Owner', 'Editor',", filled when a
            // user value has to be created as a placeholder entity.
            Dictionary<string, string> missingGuids = new Dictionary<string, string>();

            while (propertiesIter.MoveNext())
            {
                XPathNavigator itemProp = propertiesIter.Current;
                string propName = itemProp.GetAttribute("ref", "");
                // NUL characters in exported values are turned back into carriage returns.
                string value = itemProp.Value.Replace('\0', '\r');

                // Without unique version comments, HTML version comments are shared by name. The
                // first non-empty one sets this item's HTML and plain comment properties, and
                // those of every earlier item collected for that name, and is remembered for later
                // items.
                if (!xmlInfoStore.ExporterSupportsUniqueVersionComments && string.Compare(propName, xmlInfoStore.VersionCommentsHTMLPropName, true) == 0)
                {
                    wasNotesHTMLSet = true;
                    if (!string.IsNullOrEmpty(value))
                    {
                        _nameToVersionCommentHtml[item.Name] = value;
                        if (_nameToCollectedItemsHtml.ContainsKey(item.Name))
                        {
                            InfoItemProperty versionCommentsHTMLProp = item.PropertySet[xmlInfoStore.VersionCommentsHTMLPropName];
                            SetItemPropertyValue(item, versionCommentsHTMLProp, value, true);
                            InfoItemProperty versionCommentsProp = item.PropertySet[xmlInfoStore.VersionCommentsPropName];
                            SetItemPropertyValue(item, versionCommentsProp, item.VersionComments, true);
                            foreach (InfoItem collectedItem in _nameToCollectedItemsHtml[item.Name])
                            {
                                InfoItemProperty collectedHtmlProp = collectedItem.PropertySet[xmlInfoStore.VersionCommentsHTMLPropName];
                                if (collectedHtmlProp != null)
                                    SetItemPropertyValue(collectedItem, collectedHtmlProp, value, true);
                                InfoItemProperty collectedProp = collectedItem.PropertySet[xmlInfoStore.VersionCommentsPropName];
                                if (collectedProp != null)
                                    SetItemPropertyValue(collectedItem, collectedProp, collectedItem.VersionComments, true);
                            }
                            _nameToCollectedItemsHtml.Remove(item.Name);
                        }
                    }
                }

                try
                {
                    // Properties not in the item's property set are skipped without a report.
                    var propertyDefinition = item.PropertySet[propName];
                    if (propertyDefinition == null)
                        continue;

                    object valueToSet = null;

                    var itemRecurrence = item as XmlRecurrenceItem;
                    // Recurrence and RecurrenceData values apply only to XmlRecurrenceItem
                    // instances; on other items they are ignored. A non-boolean Recurrence value
                    // throws and is reported.
                    if (propertyDefinition.PropertyType == PropertyType.Recurrence)
                    {
                        if (itemRecurrence != null)
                        {
                            itemRecurrence.IsRecurring = bool.Parse(value);
                            SetItemPropertyValue(item, propertyDefinition, bool.Parse(value), false);
                        }
                        continue;
                    }

                    if (propertyDefinition.PropertyType == PropertyType.RecurrenceData)
                    {
                        if (itemRecurrence != null)
                        {
                            itemRecurrence.RecurrenceData = value;
                            SetItemPropertyValue(item, propertyDefinition, value, false);
                        }
                        continue;
                    }


                    if ((propertyDefinition.PropertyType != PropertyType.Choice) &&
                        (propertyDefinition.PropertyType != PropertyType.MultipleChoice))
                    {
                        // User values hold entity uids. GetOrCreateEntity resolves each one,
                        // creating a placeholder user when it is unknown, and the property is set
                        // to the entity's name instead of its uid.
                        if ((value != null) && ((propertyDefinition.PropertyType == PropertyType.User) || (propertyDefinition.PropertyType == PropertyType.UserMulti)))
                        {
                            if (propertyDefinition.PropertyType == PropertyType.UserMulti)
                            {
                                List<string> usersList = new List<string>();
                                // UserMulti values come from val children. Empty ones are dropped,
                                // and names already in the list are not added twice.
                                XPathNodeIterator valuesIter = itemProp.Select("val");
                                List<string> idList = new List<string>(valuesIter.Count);

                                if (valuesIter.Count > 0)
                                {
                                    while (valuesIter.MoveNext())
                                    {
                                        string valueItem = valuesIter.Current.Value.Replace('\0', '\r');
                                        if (!string.IsNullOrEmpty(valueItem))
                                            idList.Add(valueItem);
                                    }
                                }

                                if (idList.Count > 0)
                                {
                                    foreach (var id in idList)
                                    {
                                        string name;

                                        if (string.IsNullOrEmpty(id))
                                            continue;
                                        var securityEntity = GetOrCreateEntity(id, propName, item);
                                        if (securityEntity != null)
                                        {
                                            name = securityEntity.Name;
                                            if (!usersList.Contains(securityEntity.Name))
                                                usersList.Add(name);
                                        }

                                        // dummy user - let's notify
                                        if (securityEntity.IsDummyUser == false)
                                            continue;

                                        // gone here - it is a dummy user!
                                        if (!missingGuids.Keys.Contains(securityEntity.Uid))
                                            missingGuids[securityEntity.Uid] = string.Format(" '{0}',", propName);
                                        else
                                            missingGuids[securityEntity.Uid] = missingGuids[securityEntity.Uid] + string.Format(" '{0}',", propName);

                                    }
                                }

                                valueToSet = usersList.ToArray();
                            }
                            else
                            {
                                // A single user property takes its uid from the element's text.
                                var securityEntity = GetOrCreateEntity(value, propName, item);

                                // was a dummy user - let's notify
                                if (securityEntity.IsDummyUser == true)
                                {
                                    // gone here - it is a dummy user!
                                    if (!missingGuids.Keys.Contains(securityEntity.Uid))
                                        missingGuids[securityEntity.Uid] = string.Format(" '{0}',", propName);
                                    else
                                        missingGuids[securityEntity.Uid] = missingGuids[securityEntity.Uid] + string.Format(" '{0}',", propName);

                                }

                                if (securityEntity == null)
                                    continue;
                                // The entity's Name is preferred; DisplayName is used only when
                                // Name is empty.
                                if (string.IsNullOrEmpty(securityEntity.Name))
                                    valueToSet = securityEntity.DisplayName;
                                else
                                    valueToSet = securityEntity.Name;

                            }
                        }
                        else
                        {
                            if (propertyDefinition.SystemType == typeof(DateTime))
                            {
                                // An empty date value becomes the current local time.
                                if (string.IsNullOrEmpty(value))
                                    value = DateTime.Now.ToString();
                                if (value != "")
                                {
                                    DateTime parsedDateTime;
                                    // The exact pattern (day-month-year, then time with
                                    // single-digit seconds allowed) is tried with the current
                                    // culture first, then general parsing. If both fail,
                                    // Utils.Convert gets the raw text.
                                    var canParseExactDateTime = DateTime.TryParseExact(value, "dd-MM-yyyy HH\\:mm\\:s", CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces,
                                                                                       out parsedDateTime);
                                    if (!canParseExactDateTime)
                                        canParseExactDateTime = DateTime.TryParse(value, out parsedDateTime);

                                    if (canParseExactDateTime)
                                        valueToSet = parsedDateTime;
                                    else
                                    {
                                        valueToSet = Talnelio.Common.Utils.Convert(value, propertyDefinition.SystemType);
                                    }
                                }
                            }
                            else if (value != "")
                                valueToSet = Talnelio.Common.Utils.Convert(value, propertyDefinition.SystemType);
                        }
                    }
                    else
                    {
                        // Choice values come from val children, or from the element text when
                        // there are none. Only string-typed properties take them: MultipleChoice
                        // gets the whole list and Choice gets the first value.
                        List<string> valueList = new List<string>();
                        XPathNodeIterator valuesIter = itemProp.Select("val");

                        if (valuesIter.Count > 0)
                        {
                            while (valuesIter.MoveNext())
                            {
                                var valueItem = valuesIter.Current.Value.Replace('\0', '\r');
                                if (!string.IsNullOrEmpty(valueItem))
                                    valueList.Add(valueItem);
                            }
                        }
                        else
                        {
                            var valueItem = itemProp.Value.Replace('\0', '\r');
                            if (!string.IsNullOrEmpty(valueItem))
                                valueList.Add(valueItem);
                        }
                        if ((propertyDefinition.SystemType == typeof(string)) || (propertyDefinition.SystemType == typeof(string[])))
                        {
                            if (valueList.Count > 0)
                            {

                                if (propertyDefinition.PropertyType == PropertyType.MultipleChoice)
                                    valueToSet = valueList.ToArray();
                                else
                                    valueToSet = valueList[0];
                            }
                            else
                                valueToSet = null;
                        }
                    }

                    // Only non-null values are assigned, with the value marked as already
                    // resolved.
                    if (valueToSet != null)
                        SetItemPropertyValue(item, propertyDefinition, valueToSet, false, true);
                }
                catch (Exception ex)
                {
                    try
                    {
                        ExecutionReport?.AddEntry(ExecutionReportEntryType.WARNING,
                                                  "Failed assigning value {0} to property {1} for item '{2}'",
                                                  value, propName, item.Url);
                        Log.WriteLine(LogLevel.ERR, LogName, "LoadItemProperties: Failed assigning value {2} to property {1} for item {0}", item.Url, propName, value, ex);
                    }
                    catch { }
                }
            }

            try
            {
                // Runs after every XML property is set, so the transformation compares rows
                // against the item's final values. Its failures are only debug-logged.
                AddMetadataTransformationPropertySetValue(item);
            }
            catch (Exception ex)
            {
                Log.DebugWrite("TDXReader", ex, "Failed to add metadata transformation property");
            }

            // Each merge target in the item's set gets the source values joined with the first
            // character of its ValueSeparator. For example, with ";" and sources "x", null and
            // "z", the result is ";x;z", which becomes "x;z". If no source has a value, the string
            // stays empty and nothing is set.
            foreach (var customPropertyName in _customPropertiesForMerge)
            {
                InfoItemProperty customOptionInfoItemProperty = item.PropertySet[customPropertyName];

                if (customOptionInfoItemProperty != null)
                {
                    var valueSeparator = _mergePropertiesList.FirstOrDefault(i => i.NewPropertyName == customPropertyName).ValueSeparator.Substring(0, 1);
                    var newValueToSet = String.Empty;
                    foreach (var sourcePropertyName in _customTargetToSourcePropertiesForMerge[customPropertyName])
                    {
                        if (item.Properties[sourcePropertyName] != null)
                            newValueToSet = newValueToSet + valueSeparator + item.Properties[sourcePropertyName]?.ToString();
                    }

                    if (newValueToSet.StartsWith(valueSeparator))
                        SetItemPropertyValue(item, customOptionInfoItemProperty, newValueToSet.Remove(0, 1).Trim(), false);
                }
            }

            // One information entry for all placeholder users of this item. For " 'Owner',
            // 'Editor',", the trailing comma is trimmed and the split gives two parts, so the text
            // says "properties".
            if (missingGuids.Count > 0)
            {
                var reportText = "Security entity ";
                foreach (var entity in missingGuids)
                {
                    reportText += string.Format("'{0}' in {1}{2};", entity.Key,
                                                entity.Value.TrimEnd(',').Split(',').Length > 1 ? "properties" : "property",
                                                entity.Value.TrimEnd(','));
                }
                reportText += string.Format(" was not found for item '{0}' (Version {1})", item.Url, item.Version);

                ExecutionReport?.AddEntry(ExecutionReportEntryType.INFORMATION,
                                          reportText);
                Log.WriteLine(LogLevel.ERR, LogName, string.Format("{0} - security entity was created.", reportText));
            }

            // Items that carried no HTML version-comment property take the one remembered for
            // their name, or wait in _nameToCollectedItemsHtml until one arrives. Composite items
            // are excluded.
            if (!xmlInfoStore.ExporterSupportsUniqueVersionComments && !wasNotesHTMLSet && !(item is CompositeInfoItem))
            {
                if (_nameToVersionCommentHtml.ContainsKey(item.Name))
                {
                    InfoItemProperty versionCommentsHTMLProp = item.PropertySet[xmlInfoStore.VersionCommentsHTMLPropName];
                    SetItemPropertyValue(item, versionCommentsHTMLProp,
                                         _nameToVersionCommentHtml[item.Name], true);
                    InfoItemProperty versionCommentsProp = item.PropertySet[xmlInfoStore.VersionCommentsPropName];
                    SetItemPropertyValue(item, versionCommentsProp, item.VersionComments, true);
                }
                else
                {
                    if (!_nameToCollectedItemsHtml.ContainsKey(item.Name))
                        _nameToCollectedItemsHtml[item.Name] = new List<InfoItem>();
                    _nameToCollectedItemsHtml[item.Name].Add(item);
                }
            }

            // Most assignments above pass false for the event flag, so the item is marked modified
            // once here.
            item.RaiseModified();

            //Reassign the property set property value after all other properties where assigned to the item
            try
            {
                // Set last so that the hidden property reflects the item's property set after all
                // other values are assigned. Failures are ignored.
                var propertySetProperty = item.PropertySet[PropertySetPropName];
                if (propertySetProperty != null)
                {
                    item.SetPropertyValue(propertySetProperty, item.PropertySet.Name, true, false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the entity with this uid. If there is none, a User is added with the uid as its
        /// first three arguments and IsDummyUser set, and the entity returned by AddEntity is used.
        /// </summary>
        private SecurityEntity GetOrCreateEntity(string entityUid, string propertyName, InfoItem item)
        {
            SecurityEntity securityEntity = _infoStore.InfoStoreSecurity.GetEntityByUid(entityUid);
            if (securityEntity != null)
                return securityEntity;

            securityEntity = InfoStore.InfoStoreSecurity.AddEntity(new User(entityUid, entityUid, entityUid) { IsDummyUser = true });
            return securityEntity;
        }

        /// <summary>
        /// Sets an item property to a specific value. Handles properties which define a list
        /// of possible values to see if the specific value is part of this list and therefore
        /// is considered as a valid value to assign to the property. If the value assigned is not
        /// a member of the value set of the property (<see cref="InfoItemProperty.IsLegalValue"/>), then the store
        /// is notified of illegal values using the <see cref="InfoStore.IllegalPropertyListValueSet"/>
        /// event.
        /// </summary>
        private void SetItemPropertyValue(InfoItem item, InfoItemProperty property, object value, bool raiseModifiedEvent, bool isValueResolved = false)
        {
            if (item == null)
                throw new NullReferenceException("item");
            if (property == null)
                throw new NullReferenceException("property");

            if ((property.PropertyType != PropertyType.Choice) && (property.PropertyType != PropertyType.MultipleChoice))
            {
                item.SetPropertyValue(property, value, raiseModifiedEvent, isValueResolved);
                return;
            }

            // An array value is cast to string[], and any other value becomes one string. For
            // example, "Red" is checked as ["Red"].
            string[] values = value as Array != null ? (string[])value : new string[] { value.ToString() };

            if (InfoItemProperty.IsLegalValue(property, values))
            {
                item.SetPropertyValue(property, value, raiseModifiedEvent, false);
                return;
            }

            _infoStore.SetIllegalPropertyListValue(item, property, values);
        }

        /// <summary>
        /// An empty or blank href means the store's first root. Otherwise the lowercase href is
        /// looked up as given, then with "/" appended, so "Sites/Docs" also finds a folder
        /// registered as "sites/docs/". It returns null when neither matches.
        /// </summary>
        public XmlFolder GetFolder(string href)
        {
            if ((href == null) || (href.Trim().Length == 0))
                return (XmlFolder)_infoStore.Roots[0];

            XmlFolder folder;
            if (_hrefToFolder.TryGetValue(href.ToLower(), out folder))
                return folder;

            if (_hrefToFolder.TryGetValue(href.ToLower() + "/", out folder))
                return folder;

            return null;
        }

        /// <summary>
        /// Checks that the analysis of items was requested, which is the case when
        /// the <i>analyze</i> parameter is true.
        /// </summary>
        /// <param name="file"></param>
        /// <exception cref="DEUnexpectedException"><i>analyze</i> was false when called.</exception>
        private void AddAnalyzedProperties(XmlFile file)
        {
            if (!_analyze)
                throw new DEUnexpectedException("analyze");
        }

        /// <summary>
        /// Empty: retrying a read does nothing for this reader.
        /// </summary>
        protected override void ConcreteRetryReadingItem(IEnumerable<CompositeInfoItem> composite)
        {
        }

        /// <summary>
        /// The schema lives in the "XML Schema" folder next to the executable: exportData.xsd, or
        /// exportDataSPS2001.xsd for SPS2001 stores.
        /// </summary>
        private string ExportDataSchemaFileName
        {
            get
            {
                var exportDataSchemaFileName = Utils.GetExeFilePath() + "\\XML Schema\\exportData.xsd";
                if (InfoStore.InfoStoreType == InfoStoreType.SPS2001)
                    exportDataSchemaFileName = Utils.GetExeFilePath() + "\\XML Schema\\exportDataSPS2001.xsd";

                return exportDataSchemaFileName;
            }
        }

        /// <summary>
        /// For every transformation table, each column not starting with "$" becomes a
        /// MultipleChoice property named after the column. The column's id is a GUID created once
        /// and kept in _metadataTransformerNewPropertyMap, so the same destination has the same id
        /// in every property set.
        /// </summary>
        private void AddMetadataTransformationProperties(InfoItemPropertySet propertySet)
        {
            // Add destination properties from metadata transformation data
            if (!FormMetadataTransformationMappingsBrowser.UseTransformation)
            {
                return;
            }

            foreach (var fileAndDataTablePair in FormMetadataTransformationMappingsBrowser.TransformationData)
            {
                var dataTable = fileAndDataTablePair.Value;
                var destColumns = dataTable.Columns.Cast<System.Data.DataColumn>()
                    .Where(x => !x.ColumnName.StartsWith("$"))
                    .Select(x => x.ColumnName)
                    .ToList();

                foreach (var destName in destColumns)
                {
                    string newPropertyGuid;
                    if (_metadataTransformerNewPropertyMap.ContainsKey(destName))
                    {
                        newPropertyGuid = _metadataTransformerNewPropertyMap[destName];
                    }
                    else
                    {
                        newPropertyGuid = Guid.NewGuid().ToString();
                        _metadataTransformerNewPropertyMap.Add(destName, newPropertyGuid);
                    }

                    var newProperty = new InfoItemProperty(
                        newPropertyGuid,
                        destName,
                        destName + ": Created from metadata transformation",
                        PropertyType.MultipleChoice,
                        true,
                        true,
                        true,
                        true,
                        new System.Collections.Generic.List<string>(),
                        true,
                        true,
                        false,
                        false,
                        ""
                    );

                    propertySet.Add(newProperty);
                }
            }
        }

        /// <summary>
        /// Destination column name to the GUID used as that destination property's id; shared by
        /// AddMetadataTransformationProperties and AddMetadataTransformationPropertySetValue.
        /// </summary>
        private readonly Dictionary<string, string> _metadataTransformerNewPropertyMap = new Dictionary<string, string>();

        /// <summary>
        /// For each transformation table, first applies the default value mapping: a value starting
        /// with "**" is used as literal text after the prefix, and any other value names an item
        /// property to copy. Then every row whose "$" columns all equal the item's values, ignoring
        /// case, writes its destination columns. Choice values are joined with ";" for the
        /// comparison, and a later matching row overwrites an earlier one.
        /// </summary>
        private void AddMetadataTransformationPropertySetValue(InfoItem item)
        {
            // Add destination properties values from metadata transformation data
            if (!FormMetadataTransformationMappingsBrowser.UseTransformation)
            {
                return;
            }

            foreach (var fileAndDataTablePair in FormMetadataTransformationMappingsBrowser.TransformationData)
            {
                var fileName = fileAndDataTablePair.Key;
                var dataTable = fileAndDataTablePair.Value;

                try
                {
                    var srcColumnList = dataTable.Columns.Cast<System.Data.DataColumn>()
                                                 .Where(x => x.ColumnName.StartsWith("$"))
                                                 .Select(x => x.ColumnName.Substring(1))
                                                 .ToList();

                    var destColumnList = dataTable.Columns.Cast<System.Data.DataColumn>()
                        .Where(x => !x.ColumnName.StartsWith("$"))
                        .Select(x=>x.ColumnName)
                        .ToList();

                    // Set default values
                    foreach (KeyValuePair<string, string> destNameValuePair in FormMetadataTransformationMappingsBrowser.DefaultValueMapping[fileName])
                    {
                        var destPropertyValue = destNameValuePair.Value.StartsWith("**") ?
                            (object)destNameValuePair.Value.Substring(2) : (object)item.Properties[destNameValuePair.Value];

                        var destPropertyGuid = _metadataTransformerNewPropertyMap[destNameValuePair.Key];

                        InfoItemProperty destProperty = item.PropertySet[destPropertyGuid];

                        SetItemPropertyValue(item, destProperty, destPropertyValue, false);
                    }

                    foreach (System.Data.DataRow row in dataTable.Rows)
                    {
                        bool rowMatch = true;
                        foreach (var colName in srcColumnList)
                        {
                            InfoItemProperty srcProperty = item.PropertySet[colName];
                            object srcPropValue = item.Properties[colName];

                            string srcValue = row["$" + colName]?.ToString();
                            var srcPropItemValue = "";

                            if (srcProperty.PropertyType == PropertyType.Choice || srcProperty.PropertyType == PropertyType.MultipleChoice)
                            {
                                // A choice value that is an array is joined with ";" so that it
                                // can match a row written as "A;B".
                                string[] propValueArray = srcPropValue is Array ? (string[])srcPropValue : new string[] { srcPropValue.ToString() };
                                srcPropItemValue = string.Join(";", propValueArray);
                            }
                            else
                            {
                                srcPropItemValue = item.Properties[colName]?.ToString() ?? string.Empty;
                            }

                            if (!string.Equals(srcValue, srcPropItemValue, StringComparison.OrdinalIgnoreCase))
                            {
                                rowMatch = false;
                                break;
                            }
                        }

                        if (rowMatch)
                        {
                            foreach (var colName in destColumnList)
                            {
                                var destValue = row[colName];
                                var newPropertyGuid = _metadataTransformerNewPropertyMap[colName];

                                InfoItemProperty destProperty = item.PropertySet[newPropertyGuid];

                                // Destination properties that accept added values get the cell
                                // split on ";" with each part trimmed; "A; B" becomes ["A", "B"].
                                if (destProperty.CanAddValues)
                                {
                                    destValue = destValue.ToString().Split(';').Select(x => x.Trim()).ToArray();
                                }

                                SetItemPropertyValue(item, destProperty, destValue, false);


                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.DebugWrite("TDXReader", ex, "Failed to apply transformation for file: {0}", fileName);
                    // The exception is rethrown after logging; LoadItemProperties catches it and
                    // only debug-logs it.
                    throw;
                }
            }
        }

        #region SPS Import

        /// <summary>
        /// Key bytes that ConcreteReadAll passes to Utils.DecryptString, together with _iv, to
        /// decrypt the password attribute.
        /// </summary>
        private readonly byte[] _key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");

        private readonly byte[] _iv = Encoding.ASCII.GetBytes("IV__PLACEHOLDER_");

        /// <summary>
        /// Merge target names already created, in merge-list order; LoadItemProperties builds a
        /// value for each target the item's set contains.
        /// </summary>
        private readonly List<string> _customPropertiesForMerge = new List<string>();
        /// <summary>
        /// Source key and target pairs, used by LoadPropertySets to decide which sets receive a
        /// merge target.
        /// </summary>
        private readonly List<SourcePropertyKeyWithTargetPropertyName> _customSourceToTargetPropertyForMerge = new List<SourcePropertyKeyWithTargetPropertyName>();
        /// <summary>
        /// Merge target to its source keys, in the order their values are joined.
        /// </summary>
        private readonly Dictionary<string, List<string>> _customTargetToSourcePropertiesForMerge = new Dictionary<string, List<string>>();

        /// <summary>
        /// Every folder URL handed out by GetFolderUrl, compared without regard to case, so URLs
        /// that differ only in case still get a numeric suffix.
        /// </summary>
        private readonly HashSet<string> _usedFoldersUrls = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Property sets by trimmed name, filled by LoadPropertySets and read by folders, files and
        /// data items.
        /// </summary>
        private readonly Dictionary<string, InfoItemPropertySet> _nameToPropertySet = new Dictionary<string, InfoItemPropertySet>();
        /// <summary>
        /// Property definitions by id from the properties section, plus merge targets. Property
        /// sets add clones of these, never the shared instances.
        /// </summary>
        private readonly Dictionary<string, InfoItemProperty> _nameToProperty = new Dictionary<string, InfoItemProperty>();
        /// <summary>
        /// Folders by lowercase decoded href, filled by LoadFolders and read by GetFolder.
        /// </summary>
        private readonly Dictionary<string, XmlFolder> _hrefToFolder = new Dictionary<string, XmlFolder>();

        /// <summary>
        /// Views by id, filled by LoadViews before folders reference them.
        /// </summary>
        private readonly Dictionary<string, XmlView> _nameToView = new Dictionary<string, XmlView>();
        /// <summary>
        /// Templates by id, filled by LoadTemplates before folders reference them.
        /// </summary>
        private readonly Dictionary<string, XmlTemplate> _nameToTemplate = new Dictionary<string, XmlTemplate>();

        #endregion SPS Import
    }
}
