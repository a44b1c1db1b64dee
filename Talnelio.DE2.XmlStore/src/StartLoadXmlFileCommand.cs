/*
 * Asks the user for a root name and location through LoadXmlFileForm, checks them, and then starts
 * LoadXmlFileCommand asynchronously. When that command finishes, the project is saved, and if
 * automatic list splitting is on, the first root's children are split once the save completes. The
 * form keeps being shown until the input passes every check or the user cancels. The optional root
 * name and export path prefill the form and are also returned by GetParameters.
 */
using System;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
using Talnelio.DE2.GUI;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;
using System.Threading;
using Talnelio.DE2.XmlStore.MessageBoxes;
using System.Collections;
using Talnelio.Common.IoC;
using Talnelio.DE2.BusinessLogic.Interfaces;

namespace Talnelio.DE2.XmlStore
{
    public class StartLoadXmlFileCommand : InfoStoreVisualManagerCommandBase
    {
        private readonly string _exportPath;
        private readonly string _rootName;
        
        public StartLoadXmlFileCommand()
        {          
        }

        public StartLoadXmlFileCommand(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {        
        }

        public StartLoadXmlFileCommand(InfoStoreVisualManager manager, InfoItem infoItem, string rootName, string exportPath)
            : base(manager, infoItem)
        {
            _rootName = rootName;
            _exportPath = exportPath;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                return "Loading " + InfoStore.Title + " data";
            }
        }


        protected override bool ConcreteEnabled
        {
            get
            {
                if (InfoStore == null || InfoStore.InfoProject == null)
                {
                    return false;
                }

                // Loading is offered only while the project is ready and the store has no roots.
                return InfoStore.InfoProject.IsReady && InfoStore.Roots.Count == 0;
            }
        }

        protected override bool ConcreteExecute()
        {
            _progressStatusIndicator.Update(0, "Loading " + InfoStore.Title + " data");
            //כאן מופיע פאנל שמיבקש את שם המקור ואת הנתיב
            LoadXmlFileForm loadBackupDataForm = new LoadXmlFileForm(InfoStore.InfoProject.VisualContainer.CurrentForm, InfoStore.Title, _rootName, _exportPath);
            //use to load location for conversion
            bool flagTryAgain = false;
            // Here flagTryAgain is true only after the input has passed every check; each failed
            // check sets it back to false and the form is shown again.
            do
            {
                string exportSpecDir = Path.Combine(InfoStore.InfoProject.ProjectFolder, "SpecificationFiles");
                //remove this file..
                if (File.Exists(Path.Combine(exportSpecDir, "RootDeploySourceTargetInfo.xml")))
                {
                    // Any previous RootDeploySourceTargetInfo.xml is deleted before each prompt,
                    // so an earlier load's file cannot be reused.
                    File.Delete(Path.Combine(exportSpecDir, "RootDeploySourceTargetInfo.xml"));
                }

                // The delta-migration option is reset to false every time the form is shown.
                Talnelio.Common.Options.OptionDeployAsDeltaMigration = false;
                if (loadBackupDataForm.ShowDialog() == DialogResult.Cancel)
                {
                    // Cancel leaves flagTryAgain false, so nothing is loaded.
                    break;
                }

                flagTryAgain = true;

                if (!Validation.IsValidPathLength(loadBackupDataForm.RootLocation))
                {
                    //Instead of show full message box, high level message box - static class
                    MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "PathTooLong");

                    flagTryAgain = false;
                    // In a do-while loop, continue jumps to the condition; since flagTryAgain is
                    // false, the form is shown again.
                    continue;
                }

                foreach (XmlRootFolder existingRoot in ((XmlInfoStore)_manager.InfoStore).Roots)
                {
                    string messageString = string.Empty;
                    // A root is refused if either its name or its location matches an existing
                    // root.
                    if (existingRoot.Name == loadBackupDataForm.RootName || existingRoot.Url == loadBackupDataForm.RootLocation)
                    {
                        messageString = "ItemAlreadyExist";
                        //Instead of show full message box, high level message box - static class
                        MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, messageString, existingRoot.Name + " [" + existingRoot.Url + "]");
                        flagTryAgain = false;
                        break;
                    }

                    // The added backslash stops sibling names from matching: "C:\Data2" does not
                    // start with "C:\Data\", while "C:\Data\Sub" does and is reported as lying
                    // inside an existing root. The comparison ignores case.
                    if (loadBackupDataForm.RootLocation.StartsWith(existingRoot.Url + "\\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        messageString = "AlreadyContainsParentFolder";
                        //Instead of show full message box, high level message box - static class
                        MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, messageString, existingRoot.Name + " [" + existingRoot.Url + "]");
                        flagTryAgain = false;
                        break;
                    }

                    // This is the reverse check: an existing root that lies inside the newly
                    // chosen location.
                    if (existingRoot.Url.StartsWith(loadBackupDataForm.RootLocation + "\\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        messageString = "AlreadyContainsChildFolder";
                        //Instead of show full message box, high level message box - static class
                        MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, messageString, existingRoot.Name + " [" + existingRoot.Url + "]");
                        flagTryAgain = false;
                        break;
                    }
                }
            } while (!flagTryAgain);


            if (flagTryAgain)
            {
                LoadXmlFileCommand cmd = new LoadXmlFileCommand((XmlInfoStore)_manager.InfoStore, loadBackupDataForm.RootName, loadBackupDataForm.RootLocation, loadBackupDataForm.Analyze);
                cmd.Executed += new EventHandler<CommandExecutedEventArgs>(cmd_Executed);
                DateTime startTime = DateTime.Now;
                TimeSpan ts = new TimeSpan();
                // The load command is enabled only while the store is ready. Readiness is polled
                // every 500 ms for about two seconds, roughly four checks, and "TargetBusy" is
                // shown if it never becomes ready.
                while (ts.TotalSeconds < 2)
                {
                    if (cmd.Enabled)
                    {
                        // The load runs asynchronously; saving and splitting happen later in
                        // cmd_Executed.
                        cmd.ExecuteAsync();
                        loadBackupDataForm.Dispose();
                        return true;
                    }
                    Thread.Sleep(500);
                    ts = DateTime.Now - startTime;
                }
                MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "TargetBusy");
            }
            loadBackupDataForm.Dispose();
            return true;
        }

        /// <summary>
        /// Each handler unsubscribes itself first, so it runs only once for the command it was
        /// attached to.
        /// </summary>
        private void cmd_Executed(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= cmd_Executed;

            bool save = false;

            if (_manager.InfoStore != null)
            {
                save = true;
            }

            if (save)
            {
                //Save the project
                SaveProjectCommand saveCmd = new SaveProjectCommand(_manager.InfoStore.InfoProject);
                if (saveCmd.Enabled)
                {
                    if (Options.OptionAutoSplitList)
                        saveCmd.Executed += new EventHandler<CommandExecutedEventArgs>(SaveCmd_Executed);
                    saveCmd.ExecuteAsync();
                }
            }
        }

        private void SaveCmd_Executed(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= SaveCmd_Executed;
            // Splits the children of the store's first root using the configured split value, with
            // the executor resolved from the IoC container.
            Container.Current.Resolve<ISplitForTargetExecutor>().Execute((_manager.InfoStore.FirstRoot as XmlRootFolder).Children, Options.OptionAutoSplitListValue);
        }
        /// <summary>
        /// Getters the parameters.
        /// </summary>
        /// <returns></returns>
        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();
            parameters.AddRange(base.GetParameters());
            // The export path and then the root name are appended after the base parameters.
            parameters.Add(_exportPath);
            parameters.Add(_rootName);
            return parameters;
        }

    }
}
