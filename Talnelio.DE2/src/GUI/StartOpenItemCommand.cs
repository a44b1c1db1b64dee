/*
 * Opens the first selected item's URL, which may be a network URL, a file or a folder. The enabled
 * check accepts a valid URL only for items that still exist in their store, and otherwise it
 * requires the path to exist on disk. Execution checks the target again, shows a message if it
 * cannot be reached, and otherwise launches it on a new thread. GetDefaultBrowser is a separate
 * static helper that asks the Windows shell which program opens .html files and caches the answer.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LongPath;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// A command for executing external files. For example: shared folders or
    /// links to documents.
    /// </summary>
    public class StartOpenItemCommand : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// Passes the URL from ConcreteExecute to the worker thread that StartProcess runs on.
        /// </summary>
        private string _newProcessArg = "";

        public StartOpenItemCommand()
        {
        }

        public StartOpenItemCommand(InfoStoreVisualManager manager, InfoItem infoItems) : base(manager, infoItems)
        {
        }

        public override string Description
        {
            get { return "Open Item"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                if (_infoItem == null)
                    return false;

                InfoItem infoItem = FirstItem;
                // Property and property-set items have nothing to open, and an item without an
                // open URL is never enabled.
                if (infoItem is PropertyItem || infoItem is PropertySetItem || string.IsNullOrEmpty(infoItem.UrlForOpenCommand))
                    return false;

                string url = infoItem.UrlForOpenCommand;
                bool doesntExist = !infoItem.InfoStore.ItemExists(infoItem);
                if (NetworkValidation.IsValidUrl(url) && doesntExist == false)
                    return true;

                bool fileExists = false;
                bool dirExists = false;
                // Each existence check is wrapped separately, so an exception from a malformed
                // path counts as "not found" and does not break the enabled query.
                try
                {
                    fileExists = LongPathFile.Exists(url);
                }
                catch
                {
                }
                try
                {
                    dirExists = LongPathDirectory.Exists(url);
                }
                catch
                {
                }

                return fileExists || dirExists;
            }
        }

        protected override bool ConcreteExecute()
        {
            _newProcessArg = FirstItem.UrlForOpenCommand;

            string url = FirstItem.UrlForOpenCommand;

            // Checked again at execution time because the file or folder may have disappeared
            // since the enabled check ran. Here a valid network URL is enough, without the store
            // existence check.
            if (!(NetworkValidation.IsValidUrl(url) || LongPathFile.Exists(url) || LongPathDirectory.Exists(url)))
            {
                MessageBoxManager.Instance.Show(null, "FileInaccesible", _newProcessArg);
                return true;
            }

            // Launching on a separate thread keeps the UI thread free while the external program
            // starts.
            new Thread(StartProcess).Start();
            return true;
        }

        // Cache the default browser value as there is no need to look it up every
        // time the Open command is used
        private static string _cachedDefaultBrowser;

        /// <summary>
        /// Binds to the ANSI version of the shell's FindExecutable, which writes the associated
        /// executable's path into the buffer.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "FindExecutableA", CharSet = CharSet.Ansi)]
        private static extern int FindExecutableToBuffer(string lpFile, string lpDirectory, StringBuilder lpResult);

        public static string GetDefaultBrowser()
        {
            if (_cachedDefaultBrowser != null)
            {
                return _cachedDefaultBrowser;
            }

            int result;
            const int sizebuffer = 256;
            // Buffer of 256 characters for the native call to write into. The result is trimmed before
            // it is cached.
            StringBuilder defaultBrowser = new StringBuilder(sizebuffer);
            // FindExecutable needs a real file, so a uniquely named temporary .html file is
            // created and deleted right after the lookup.
            string workingFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            try
            {
                using (var sw = new StreamWriter(workingFile))
                {
                    sw.WriteLine("<html></html>");
                    sw.Close();
                }

                result = FindExecutableToBuffer(workingFile, "", defaultBrowser);
                File.Delete(workingFile);
            }
            catch
            {
                // On an exception the method returns null without caching, so the next call tries
                // again.
                return null;
            }

            // FindExecutable returns a value greater than 32 on success. Smaller values mean an
            // error, and the method returns null without caching.
            if (result <= 32)
            {
                return null;
            }

            _cachedDefaultBrowser = defaultBrowser.ToString().Trim();
            return _cachedDefaultBrowser;
        }

        /// <summary>
        /// Runs on the worker thread and reads the URL stored by ConcreteExecute.
        /// </summary>
        private void StartProcess()
        {
            Utils.ExecuteFile(_newProcessArg);
        }
    }
}
