/*
 * Creates a migration project without a dialog, for a source store given by name and a fixed
 * SharePoint Online target. Execution first checks that both store types are licensed. It then
 * runs CreateNewProjectCommand with the folder taken from the project path, records the new
 * project's target store name in Options and logs the loaded assemblies. The static IsEnabled
 * check refuses creation while a project is being opened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.DE2.Main;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic;
using System.IO;
using Talnelio.Common.Branding;
using Talnelio.DE2.MessageBoxes;

namespace Talnelio.DE2
{
    public class CreateAutoNewProjectCommand : Command
    {
        /// <summary>
        /// Full path of the project file; its directory becomes the project folder.
        /// </summary>
        private string _projectPath;
        /// <summary>
        /// Store name that DEProject.GetInfoStoreType turns into the source store type.
        /// </summary>
        private string _source;

        public CreateAutoNewProjectCommand(string projectPath, string source)
            : base()
        {
            _projectPath = projectPath;
            _source = source;

        }

        public override string Description
        {
            get { return "Create a new auto migration project"; }
        }

        /// <summary>
        /// True only when GetRunningCommands finds no running StartOpenProjectCommand or
        /// OpenProjectCommand; being static, it can be read without an instance.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return CommandManager.GetRunningCommands(typeof(StartOpenProjectCommand), typeof(OpenProjectCommand)).Length == 0;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                return IsEnabled;
            }
        }

        protected override bool ConcreteExecute()
        {
            List<Type> sourceTypes = DEProject.GetAllLicensedStoreTypes(InfoStoreLocation.Source);
            List<Type> targetTypes = DEProject.GetAllLicensedStoreTypes(InfoStoreLocation.Target); 
            Type sourceType = DEProject.GetInfoStoreType(_source);

            // Both checks must pass: a missing source licence or a missing SPS2013OnlineInfoStore
            // target licence logs an error and returns false before anything is created.
            if (sourceTypes.Contains(sourceType) == false || !targetTypes.Contains(typeof(SPS2013OnlineInfoStore)))
            {
                Log.WriteLine(Talnelio.Common.LogLevel.Error, this, "License not available for mentioned ecm or online target");
                return false;
            }
            
            CreateNewProjectCommand createProject;
            try
            {
                 // Example: a project path of Projects\Alpha\alpha.proj gives Projects\Alpha as
                 // the folder; source and target are each passed as one-element type arrays.
                 createProject = new CreateNewProjectCommand(_projectPath, Path.GetDirectoryName(_projectPath), new Type[] { sourceType }, new Type[] { typeof(SPS2013OnlineInfoStore) }, false);
                createProject.Execute();
                Options.TargetInfostore = createProject.CurrentProject.GetTargetInfostoreName();

                
            }
            catch (SystemException e)
            {
                // Only this message prefix is handled, by showing the FileLocked box and returning
                // false; every other SystemException is rethrown.
                if (e.Message.StartsWith("The database file may be corrupted."))
                {
                    MessageBoxManager.Instance.Show(MainForm.Instance, "FileLocked", new string[] { });
                    return false;
                }
                //very strange scenario - could only be if the user tampered with the database
                throw;
            }
            Talnelio.Common.Utils.LogAllAssemblies();
            return true;
        }
    } //end class CreateAutoNewProjectCommand
} //end namespace Talnelio.DE2
