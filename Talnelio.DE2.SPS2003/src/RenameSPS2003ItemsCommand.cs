/*
 * Renames a batch of items, one `RenameSPS2003ItemCommand` per entry, and appends CSV rows to a
 * dated report under `ProjectPath\Reports`. Lists are renamed only when the store reports they do
 * not exist; non-list folders and files are always renamed; any other item is only logged.
 * `ItemRenamed` fires after every entry, renamed or not. `GetReportFilePath` picks the report
 * file, moving to a numbered file when the current one is over 5 MB or cannot be written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using System.Text;

namespace Talnelio.DE2.SPS2003
{
    public class RenameSPS2003ItemsCommand : Command
    {
        private readonly Dictionary<InfoItem, string> _itemsToNames;

        private readonly string ProjectPath;

        public RenameSPS2003ItemsCommand(Dictionary<InfoItem, string> infoItemsToNames, string projectPath)
        {
            this._itemsToNames = infoItemsToNames;
            this.ProjectPath = projectPath;
        }
        public event EventHandler ItemRenamed;

        private void RaiseItemRenamed()
        {
            if (ItemRenamed != null)
            {
                ItemRenamed(this, EventArgs.Empty);
            }
        }

        public override bool CanExecuteAsync => true;

        protected override bool ConcreteExecute()
        {
            if (_itemsToNames.Count > 0)
            {
                StringBuilder sbLogReport = new StringBuilder();

                foreach (var pair in this._itemsToNames)
                {
                    // A stop signal ends the loop, but rows gathered so far are still written
                    // below.
                    if (RequiresProgressStatusIndicator)
                    {
                        if (CurrentSubIndicator.StopSignaled)
                            break;
                    }
                    var infoItem = pair.Key;
                    var value = pair.Value;
                    // Each row has the form "url","old name","new name",time, with the names
                    // inserted as-is and the time unquoted.
                    sbLogReport.Append("\"" + infoItem.Url + "\",\"" + infoItem.Name + "\",\"" + value + "\"," + DateTime.Now.ToLongTimeString() + Environment.NewLine);
                    if (infoItem is SPS2003BaseList && !infoItem.InfoStore.ItemExists(infoItem))
                    {
                        new RenameSPS2003ItemCommand(infoItem, value).Execute();
                    }
                    else if ((infoItem is SPS2003Folder && (infoItem is SPS2003BaseList == false)) ||
                             infoItem is SPS2003File)
                    {
                        new RenameSPS2003ItemCommand(infoItem, value).Execute();
                    }

                    this.RaiseItemRenamed();
                }
                // All rows go out in one append after the loop, starting the file search at
                // postfix 0.
                File.AppendAllText(this.GetReportFilePath(0), sbLogReport.ToString());
            }


            return true;
        }

        public string GetReportFilePath(int postfixForFileName)
        {
            // Postfix 0 gives RenameReport_MM_dd_yyyy.csv, and postfix 2 gives
            // RenameReport_MM_dd_yyyy_2.csv.
            string fileName = "RenameReport_" + DateTime.Today.ToString("MM_dd_yyyy") + (postfixForFileName == 0 ? "" : "_" + postfixForFileName) + ".csv";
            // The Reports folder is not created here; `File.AppendAllText` throws if it is
            // missing.
            var reportFilePath = Path.Combine(ProjectPath, @"Reports\" + fileName);

            if (!File.Exists(reportFilePath))
            {
                // A new file gets the header row at once, so the returned path always exists.
                File.AppendAllText(reportFilePath, "Url,Old Name,New Name,Time" + Environment.NewLine);
            }
            else
            {
                // Incremented before any recursion, so a full or locked file leads to the next
                // number: 0, then 1, then 2.
                postfixForFileName++;
                //to avoid multiwriting (an performance) to file with size more then 5MB create the new one
                var fi = new FileInfo(reportFilePath);
                // The limit is 5 × 1048576 = 5,242,880 bytes; a larger file sends the search to
                // the next postfix.
                if ((fi.Length) > 5 * 1048576)
                {
                    Log.WriteLine(LogLevel.Information, this, $"File size for \"{reportFilePath}\" greater then 5MB.Thus creating new file.");
                    reportFilePath = GetReportFilePath(postfixForFileName);
                }
                else
                {
                    try
                    {
                        // Appending empty text checks that the file can be opened for writing
                        // without changing it.
                        File.AppendAllText(reportFilePath, "");
                    }
                    catch (Exception ex)
                    {
                        // Once the postfix exceeds 100, the write error is rethrown instead of
                        // trying another file.
                        if (postfixForFileName > 100)
                            throw;

                        Log.WriteLine(LogLevel.Information, this, $"File \"{reportFilePath}\" might be in use by another process.Thus trying to create new file.", ex);
                        reportFilePath = GetReportFilePath(postfixForFileName);
                    }
                }
            }
            return reportFilePath;
        }
    }
}
