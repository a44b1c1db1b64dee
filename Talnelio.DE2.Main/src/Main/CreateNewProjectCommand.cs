/*
 * Creates a project on disk and can open it afterwards. It makes sure the project folder exists
 * and copies a database skeleton, picked by the configured back end, to the project file path. It
 * then creates Log and Reports subfolders, fills them with viewer stylesheets and assets from the
 * executable's folder, and builds the InfoProject from the file with DEProject.CreateProject. When
 * loading is requested, it passes that project to OpenProjectCommand through ExecuteAsync and does
 * not check the result. Exceptions outside the per-file copies are logged and make the command
 * return false.
 */
using System;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.Main
{
    /// <summary>
    /// A command for creating a new project.
    /// </summary>
    public class CreateNewProjectCommand : Command
	{
		/// <summary>
		/// Defaults to true in the constructor, so an open follows creation unless the caller
		/// passes false.
		/// </summary>
		private readonly bool _loadAfterCreate;

		private readonly string _projectFullName;

		private readonly string _projectFullFolder;

		private readonly Type[] _sourceTypes;

        private readonly Type[] _targetTypes;

		/// <summary>
		/// Stays null until DEProject.CreateProject returns inside ConcreteExecute, so
		/// CurrentProject is null before execution or after a failure at or before that call.
		/// </summary>
		private InfoProject _currentProject;

        /// <summary>
        /// A command for creating a new project.
        /// </summary>
        /// <param name="projectFullName">Full path for the new project file</param>
        /// <param name="projectFullFolder">Path to the project files folder</param>
        /// <param name="sourceTypes"> Array of source types </param>
        /// <param name="targetTypes"> Array of target types </param>
        /// <param name="loadAfterCreate">Whether to also open the project after it is created</param>
		public CreateNewProjectCommand( string projectFullName, string projectFullFolder, Type[] sourceTypes, Type[] targetTypes, bool loadAfterCreate = true)
		{
			if (projectFullName == null)
			{
				throw new NullReferenceException("projectFullName");
			}
			if (projectFullFolder == null)
			{
				throw new NullReferenceException("projectFullFolder");
			}
			// Empty arrays are rejected the same way as null ones, so CreateProject always
			// receives at least one source type and one target type.
			if (sourceTypes == null || sourceTypes.Length == 0 )
			{
				throw new ArgumentException("sourceTypes");
			}
            if (targetTypes == null || targetTypes.Length == 0)
            {
                throw new ArgumentException("targetTypes");
            }
			_projectFullName = projectFullName;
			_projectFullFolder = projectFullFolder;
			_sourceTypes = sourceTypes;
            _targetTypes = targetTypes;
			_loadAfterCreate = loadAfterCreate;
		}

		/// <summary>
		/// Retrieve a description about the command and the results of its execution
		/// </summary>
		public override string Description
		{
			get
			{
				return "Create a new project";
			}
		}

		protected override bool ConcreteExecute()
		{
            try
            {
                if (!System.IO.Directory.Exists(_projectFullFolder))
                {
                    System.IO.Directory.CreateDirectory(_projectFullFolder);
                }
                string exeFilePath = Utils.GetExeFilePath();
                string skeletonFileName;
                // The same back-end value picks the skeleton file and is passed to CreateProject,
                // which keeps the copied file's format and the project's database handling in
                // agreement.
                DbBoundaryUtils.BackEndDbType dbType = DbBoundaryUtils.BackEndDbTypeFromConfiguration;
                if (dbType == DbBoundaryUtils.BackEndDbType.SqLite)
                {
                    skeletonFileName = "skeleton_Sqlite.tde";
                }
                else
                {
                    skeletonFileName = "skeleton_sqlCe.tde";
                }
                // The path is joined with backslashes, e.g. an executable folder "C:\App" with
                // SqLite gives "C:\App\Db\skeleton_Sqlite.tde".
                string source = exeFilePath + @"\Db\" + skeletonFileName;
                try
                {
                    // Overwrite is true, so an existing file at the project path is replaced by
                    // the fresh skeleton.
                    System.IO.File.Copy(source, _projectFullName, true);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, @"Failed to copy '{0}' to '{1}'.", source, _projectFullName, ex);
                }
                // CreateDirectory also returns the existing directory when it is already there,
                // and FullName gives the absolute path used as the copy target.
                string logDir = System.IO.Directory.CreateDirectory( _projectFullFolder + @"\Log").FullName;
                string reportsDir = System.IO.Directory.CreateDirectory(_projectFullFolder + @"\Reports").FullName;
                // Each asset is copied on its own, and ReplaceFile swallows its errors, so one
                // missing or locked asset does not stop the others or the project creation.
                ReplaceFile(exeFilePath + @"\Log\logviewer.xsl", logDir + @"\logviewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\reportViewer.xsl", reportsDir + @"\reportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\UserRolesReportViewer.xsl", reportsDir + @"\UserRolesReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\MigrationReportViewer.xsl", reportsDir + @"\MigrationReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\MigrationReportSummaryViewer.xsl", reportsDir + @"\MigrationReportSummaryViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\sortingIcon.png", reportsDir + @"\sortingIcon.png");
                ReplaceFile(exeFilePath + @"\Reports\UserPermissionsReportViewer.xsl", reportsDir + @"\UserPermissionsReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\DeploymentReportViewer.xsl", reportsDir + @"\DeploymentReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\DeploymentSummaryReportViewer.xsl", reportsDir + @"\DeploymentSummaryReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\SecurityDeployReport.css", reportsDir + @"\SecurityDeployReport.css");
                ReplaceFile(exeFilePath + @"\Reports\deployReportViewer.xsl", reportsDir + @"\deployReportViewer.xsl");
                ReplaceFile(exeFilePath + @"\Reports\ReportsStyles.css", reportsDir + @"\ReportsStyles.css");

                // The project is built from the copied file, so this runs only after the skeleton
                // copy has been attempted.
                _currentProject = DEProject.CreateProject(_projectFullName, _sourceTypes, _targetTypes, dbType);
                if (_loadAfterCreate)
                {
                    // The created project object is handed over directly, so the open reuses it
                    // instead of building another one from the file.
                    new OpenProjectCommand(_currentProject).ExecuteAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, @"Failed creating new project '{0}'.", _projectFullName, ex);
                return false;
            }
		}

        /// <summary>
        /// Copies source over target even when the target is read-only. File.Delete fails on a
        /// read-only file, so an existing target first gets the source's attributes without
        /// ReadOnly before it is deleted. After the copy, the same clearing runs again so a later
        /// call can replace the file. Every failure is swallowed.
        /// </summary>
        private static void ReplaceFile(string source, string target)
        {
            try
            {
                if (File.Exists(target))
                {
                    if ((File.GetAttributes(target)& FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(target, File.GetAttributes(source) & ~FileAttributes.ReadOnly);
                    }
                    File.Delete(target);
                }
                // No overwrite flag is needed because any existing target was deleted above.
                File.Copy(source, target);
                if ((File.GetAttributes(target) & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(target, File.GetAttributes(source) & ~FileAttributes.ReadOnly);
                }
            }
            catch
            {
            }
        }

		public string ProjectFullName
		{
			get
			{
				return _projectFullName;
			}
		}

		public string ProjectFullFolder
		{
			get
			{
				return _projectFullFolder;
			}
		}

		public Type[] SourceTypes
		{
			get
			{
				return _sourceTypes;
			}
		}

		public InfoProject CurrentProject
		{
			get
			{
				return _currentProject;
			}
		}
    }
}
