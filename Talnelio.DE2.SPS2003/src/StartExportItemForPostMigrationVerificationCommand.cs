/*
 * Writes CSV files for checking a migration: one row for each file or folder made by the info
 * store's executed CreateSPS2003FileCommand and CreateSPS2003FolderCommand. ConcreteExecute runs
 * ExtractItemToCSV on a background task while a modal ProgressForm blocks the caller, and the
 * form's Canceled event cancels the token the worker checks. Items are grouped by target list name
 * and source property set name. The first item of a group creates a timestamped CSV under
 * "Migration Verification" with a two-line header and caches an append-mode writer for that group.
 * Each row holds name, source URL, target parent URL, item type, ACL text and the values of the
 * mapped target properties, and the worker closes the form when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class StartExportItemForPostMigrationVerificationCommand : Command
    {
        /// <summary>
        /// These four property names, checked against p.Name, are left out of the property columns
        /// in both the header and every row.
        /// </summary>
        public const string NamePropertyName = "D996E646-5C05-45b7-B24A-9AFAF5B21503";
        public const string UrlPropertyName = "64452C44-8646-4241-9A30-50EDD23D0AD8";
        public const string VersionPropertyName = "BBE2DB75-EF8C-4dae-BC86-CDD8D1F22A76";
        public const string UrlForOpenCommandPropertyName = "D9AF6170-5778-48d0-BA10-6107893A7FC5";
        /// <summary>
        /// Subfolder of the project folder that receives one folder per target list.
        /// </summary>
        public const string PostMigrationFilesFolderName = "Migration Verification";

        private InfoStore _infostore;
        private ProgressForm _progressForm;
        /// <summary>
        /// Shared between OnCanceled on the form's side and ExtractItemToCSV on the worker's side.
        /// </summary>
        private CancellationTokenSource _tc;
        private bool _isFinished;
        /// <summary>
        /// Keyed by list name plus "::-" plus property set name; each writer is opened in append
        /// mode once and stays open until the export ends or is cancelled.
        /// </summary>
        Dictionary<string, StreamWriter> _listtoPropertySetFileWriter;
        public StartExportItemForPostMigrationVerificationCommand(InfoStore infostore)
        {
            _infostore = infostore;
            _listtoPropertySetFileWriter = new Dictionary<string, StreamWriter>();
        }

        public override String Description
        {
            get
            {
                return this._isFinished ? "Exported items for post migration verification" : "Exporting items for post migration verification";
            }
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        protected override Boolean ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                // With no command history there is nothing to export, so the command is disabled.
                if (_infostore == null || _infostore.ExecutedCommands == null || _infostore.ExecutedCommands.Count == 0)
                    return false;
                // Enabled as soon as any SharePoint 2003 file or folder creation appears among the
                // executed commands.
                if (_infostore.ExecutedCommands.Any(x => x is CreateSPS2003FileCommand || x is CreateSPS2003FolderCommand))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// determine whether the document libraray contains the exportable item(exclude the item already in SPS2003).
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool IsContainExportableItem(InfoItem item)
        {
            // Anything other than a document library never counts as holding exportable items.
            if (!(item is SPS2003DocumentLibrary))
                return false;

            // True when at least one direct child, its subtree included, is absent from SPS2003.
            // For example, a library holding a new file with IsInSps false gives true, but a new
            // folder whose child file has IsInSps true counts as existing and gives false.
            if ((item as CompositeInfoItem) != null &&
                (item as CompositeInfoItem).Children.AsParallel().Any(c => !ExistsInSPS2003(c, checkDescendants: true)))
                return true;

            return false;
        }

        /// <summary>
        /// Determine whether the item exists in SPS2003.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="checkDescendants"></param>
        /// <returns></returns>
        private bool ExistsInSPS2003(InfoItem item, bool checkDescendants)
        {
            // Items that are neither SPS2003Folder nor SPS2003File start as not existing.
            bool returnValue = false;
            if (item is SPS2003Folder)
                returnValue = (item as SPS2003Folder).IsInSps;
            else if (item is SPS2003File)
                returnValue = (item as SPS2003File).IsInSps;

            // Stops here when the item itself is in SPS, when descendants are not wanted, or when
            // it has no children to examine.
            if (returnValue || !checkDescendants || !(item is CompositeInfoItem))
                return returnValue;

            // Recurses through the subtree, so an item counts as existing if any descendant at any
            // depth is in SPS; PLINQ checks children in parallel and Any stops at the first hit.
            return (item as CompositeInfoItem).Children.AsParallel().Any(c => ExistsInSPS2003(c, checkDescendants: true));
        }
        /// <summary>
        /// Generate the export items
        /// </summary>
        protected override Boolean ConcreteExecute()
        {
            // Created on the calling thread before the worker starts, because the worker reports
            // progress to this form and closes it.
            _progressForm = new ProgressForm();
            _progressForm.Canceled += OnCanceled;

            _tc = new CancellationTokenSource();
            CancellationToken ct = _tc.Token;
            // The same token is given to StartNew, so a cancel that arrives before the task starts
            // keeps it from running at all.
            var t = Task.Factory.StartNew(() => ExtractItemToCSV(ct), ct);

            // Blocks until the form closes, normally when the worker calls PerformOkButtonClick
            // after writing all rows.
            _progressForm.ShowDialog();
            _progressForm.Canceled -= OnCanceled;
            _progressForm.Dispose();
            // Set whatever the outcome, so Description switches to the past-tense text once the
            // dialog closes.
            _isFinished = true;
            // An item whose row could not be written fails the export with its error.
            return Exception == null;
        }

        private void OnCanceled(object sender, EventArgs e)
        {
            // Only requests cancellation; the worker checks the token after writing each row and
            // stops there.
            _tc.Cancel();
        }
        /// <summary>
        /// export the project items with migration information to CSV file
        /// </summary>
        private void ExtractItemToCSV(CancellationToken ct)
        {
            if (!Directory.Exists(Path.Combine(_infostore.InfoProject.ProjectFolder, PostMigrationFilesFolderName)))
            {
                Directory.CreateDirectory(Path.Combine(_infostore.InfoProject.ProjectFolder, PostMigrationFilesFolderName));
            }

            // The progress maximum counts every create command. The counter below also rises for
            // items skipped for having no deploy source, so with three commands where the second
            // has no source, progress is reported at 1 and 3.
            int commandNum = _infostore.ExecutedCommands.Where(cmd => cmd is CreateSPS2003FolderCommand ||
                                                    cmd is CreateSPS2003FileCommand).Count();
            _progressForm.StartProgress("Exporting", commandNum);
            var count = 0;
            foreach (Command cmd in _infostore.ExecutedCommands)
            {
                if (cmd is CreateSPS2003FileCommand || cmd is CreateSPS2003FolderCommand)
                {
                    count++;
                    //get the current InfoItem
                    InfoItem infoItem;
                    // The item that the command created in the target is the one exported.
                    if (cmd is CreateSPS2003FileCommand)
                        infoItem = (cmd as CreateSPS2003FileCommand).NewFile;
                    else
                        infoItem = (cmd as CreateSPS2003FolderCommand).NewFolder;
                        
                    // Items with no deploy source get no row but have already been counted for
                    // progress.
                    if (infoItem.DeploySource != null)
                    {
                        //get the parent SPS2003List of current infoItem
                        var spslist = (infoItem.Parent as SPS2003Folder).GetParentList();

                        // Target side of the default mapping from the source property set to the
                        // list's child property set; the same sequence drives both the header and
                        // every row, so the columns line up.
                        var targetProperties = _infostore.CreateDefaultPropertyMapping(infoItem.DeploySource.PropertySet, spslist.ChildrenPropertySet)
                            .Pairs.Select(x => x.Target);
                        string listname = spslist.Name;
                        string propertysetname = infoItem.DeploySource.PropertySet.Name;
                        try
                        {
                            // For example, list "Documents" with property set "Contract" gives the
                            // key "Documents::-Contract", so each such pair gets its own CSV file.
                            string listKey = listname + "::-" + propertysetname;

                            if (!_listtoPropertySetFileWriter.ContainsKey(listKey))
                            {
                                // The list name is sanitized before it is used as a folder name.
                                if (!Directory.Exists(Path.Combine(_infostore.InfoProject.ProjectFolder, PostMigrationFilesFolderName, GetValidFileSystemName(listname))))
                                {
                                    Directory.CreateDirectory(Path.Combine(_infostore.InfoProject.ProjectFolder, PostMigrationFilesFolderName, GetValidFileSystemName(listname)));
                                }
                                // The file name is the sanitized property set name plus a
                                // timestamp to the second, so a later export adds a new file
                                // rather than overwriting an earlier one.
                                string outputCsvPath = Path.Combine(_infostore.InfoProject.ProjectFolder, PostMigrationFilesFolderName, GetValidFileSystemName(listname), GetValidFileSystemName(propertysetname)
                                     + "_" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".csv");

                                // The header is written through a short-lived writer that is
                                // disposed at once; the cached writer below reopens the file in
                                // append mode, so rows land after the header.
                                using (StreamWriter fileWriter = File.CreateText(outputCsvPath))
                                {
                                    // The first header line names the site URL and list; the
                                    // second holds five fixed columns and then one column per kept
                                    // property.
                                    string headerline = "\"" + spslist.GetParentSite().Url + "\",\"" + listname +  "\"\n";
                                    headerline += "\"Name\",\"Source URL\",\"Target Parent URL\",\"SP Item Type\",\"ACL\"";
                                    foreach (var p in targetProperties)
                                    {
                                        // This filter must stay identical to the one in the row
                                        // loop, or header and data columns shift apart.
                                        if (p.IsHidden ||
                                            p.PropertyType == PropertyType.OriginalSourceUrl ||
                                            p.PropertyType == PropertyType.SourceUrl ||
                                            p.PropertyType == PropertyType.TargetUrl ||
                                            p.Name == NamePropertyName ||
                                            p.Name == UrlPropertyName ||
                                            p.Name == UrlForOpenCommandPropertyName ||
                                            p.Name == VersionPropertyName)
                                            continue;
                                        // Double quotes are removed because each column name is
                                        // itself wrapped in double quotes.
                                        string propertyName = p.Name.Replace("\"", "");
                                        headerline += (",\"" + propertyName + "\"");
                                    }
                                    fileWriter.WriteLine(headerline);
                                }
                                // Cached so later items of the same list and property set append
                                // to this file.
                                _listtoPropertySetFileWriter.Add(listKey, new StreamWriter(outputCsvPath, true));
                            }

                            StreamWriter sw = _listtoPropertySetFileWriter[listKey];
                            
                            _progressForm.UpdateProgress(infoItem.Name, count);
                           
                            //write item info
                            string itemType = infoItem is CompositeInfoItem ? "Folder" : "File";
                            // Fixed columns in header order: name, original source URL from the
                            // "_tzSourceUrl" property, target parent URL, and "Folder" or "File"
                            // depending on whether the item is composite.
                            string itemBasicInfo = string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
                                infoItem.Name,
                                infoItem.Properties["_tzSourceUrl"],
                                infoItem.Parent.Url,
                                itemType);
                            //write the acl info
                            AccessControlList acl = infoItem.InfoStore.InfoStoreSecurity.GetReadOnlyPermissions(infoItem);
                            string acldata = GetACLString(acl);
                            itemBasicInfo += ",\"" + acldata + "\"";
                            //write info
                            foreach (InfoItemProperty p in targetProperties)
                            {
                                if (p.IsHidden ||
                                            p.PropertyType == PropertyType.OriginalSourceUrl ||
                                            p.PropertyType == PropertyType.SourceUrl ||
                                            p.PropertyType == PropertyType.TargetUrl ||
                                            p.Name == NamePropertyName ||
                                            p.Name == UrlPropertyName ||
                                            p.Name == UrlForOpenCommandPropertyName ||
                                            p.Name == VersionPropertyName)
                                    continue;
                                // A property with no value on the item is written as an empty
                                // quoted column.
                                string propertyValue = "";
                                
                                object p2 = infoItem.Properties.GetPropertyValueByName(p.Name);
                                if (p2 != null)
                                {
                                    if (p2 is DateTime)
                                    {
                                        var dt = (DateTime)p2;
                                        // Month/day/year with the 12-hour "hh", so 14:05:09 is
                                        // written as 02:05:09.
                                        propertyValue = dt.ToString("MM/dd/yyyy hh:mm:ss");
                                    }
                                    else
                                        propertyValue = p2.ToString();
                                }
                                if (propertyValue != null)
                                {
                                    // Correct link to Target
                                    if (p.PropertyType == PropertyType.HyperLink)
                                    {
                                        var q = propertyValue;
                                        // The original link is kept in q, and the out parameter
                                        // overwrites propertyValue with the link resolved for the
                                        // target store.
                                        LinkResolverServiceClient.TryGetMatchingTargetItemUrl(q, infoItem.DeploySource.InfoStore.InfoStoreType.ToString(), out propertyValue);
                                    }

                                    if (p.PropertyType == PropertyType.Text
                                        || p.PropertyType == PropertyType.Note
                                        || p.PropertyType == PropertyType.HTML)
                                    {
                                        // Line breaks and double quotes are stripped from text,
                                        // note and HTML values so each row stays on one line and
                                        // its quoting holds; Environment.NewLine goes first, then
                                        // any lone "\n" or "\r".
                                        propertyValue = propertyValue.Replace(Environment.NewLine, string.Empty);
                                        propertyValue = propertyValue.Replace("\n", string.Empty);
                                        propertyValue = propertyValue.Replace("\r", string.Empty);
                                        propertyValue = propertyValue.Replace("\"", string.Empty);
                                    }
                                }
                                itemBasicInfo += ",\"" + propertyValue + "\"";
                            }
                            // The row goes to the shared writer for its list and property set.
                            sw.WriteLine(itemBasicInfo);

                            //check is the process is canceled
                            if (ct.IsCancellationRequested)
                            {
                                // On cancel, every cached writer is closed so the rows written so
                                // far are flushed, and the worker returns without finishing the
                                // progress or closing the form.
                                foreach (var writer in _listtoPropertySetFileWriter.Values)
                                {
                                    writer.Close();
                                }
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The item gets no row; the export goes on with the next item and then
                            // fails with this error.
                            Exception = ex;
                        }
                    }
                }
            }
            // Closing the writers flushes the remaining rows. Clicking OK then closes the progress
            // form, which lets ConcreteExecute go on past ShowDialog.
            foreach (var writer in _listtoPropertySetFileWriter.Values)
            {
                writer.Close();
            }
            _progressForm.FinishProgress();
            _progressForm.PerformOkButtonClick();
        }

        private string GetACLString(AccessControlList acl)
        {
            // Collects one Acl per user or group entry; its ToString is the text exported in the
            // ACL column.
            var returnValue = new SecurityExportModel();
            // An inheriting ACL adds no entries, so its exported text is whatever an empty
            // SecurityExportModel produces. An entry of rights masks (SharePoint 2003) has no role,
            // so its Acl has none.
            if (!acl.InheritFromParent)
                foreach (var s in acl.Entries)
                {
                    // SPUser entries export their login name and SPGroup entries their group name;
                    // entries of any other entity type are left out.
                    var entity = s.Entity;
                    var user = entity as Talnelio.Common.SPS2003Handler.Security.SPUser;
                    if (user != null)
                        returnValue.Add(new Acl { Identity = user.LoginName, Role = s.Role?.Name });
                    else
                    {
                        var group = entity as Talnelio.Common.SPS2003Handler.Security.SPGroup;
                        if (group != null)
                            returnValue.Add(new Acl {Identity = @group.Name, Role = s.Role?.Name});
                    }
                }
            return returnValue.ToString();
        }

        /// <summary>
        /// Makes a name usable as a file or folder name: a null name returns null, every listed
        /// character, invalid path character and separator becomes '_', and the characters in
        /// StringSplits.PeriodAndSpace are trimmed from both ends. For example, "Q1: Sales/Plan"
        /// becomes "Q1_ Sales_Plan".
        /// </summary>
        public static string GetValidFileSystemName(string name)
        {
            if (name == null)
                return null;

            string invalidChars = "\\/:*?\"<>|";
            for (int i = 0; i < invalidChars.Length; i++)
            {
                char c = invalidChars[i];
                name = name.Replace(c, '_');
            }

            //handle other invalid chars
            foreach (char c in Path.GetInvalidPathChars())
                name = name.Replace(c, '_');

            //handle special chars for path
            name = name.Replace(Path.AltDirectorySeparatorChar, '_');
            name = name.Replace(Path.DirectorySeparatorChar, '_');
            // On Windows this is ';', which the earlier replacements do not cover.
            name = name.Replace(Path.PathSeparator, '_');
            name = name.Replace(Path.VolumeSeparatorChar, '_');

            name = name.Trim(StringSplits.PeriodAndSpace);
            return name;
        }
    }
}
