namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents the result of the save command
    /// </summary>
    public struct SaveProjectConfiguration
    {
        /// <summary>
        /// The project that will be saved
        /// </summary>
        public InfoProject Project;

        /// <summary>
        /// Defines if the project must be saved as
        /// (use the projectName and projectPath)
        /// </summary>
        public bool SaveAs;

        /// <summary>
        /// Defines the path (if the project will be saved as)
        /// </summary>
        public string ProjectPath;

        /// <summary>
        /// Defines the name (id the project will be saved as)
        /// </summary>
        public string ProjectName;

        public SaveProjectConfiguration(InfoProject project)
            : this(project, null, null)
        {
        }

        /// <summary>
        /// Supplying a path marks the save as "save as". Without a path, the folder and file path
        /// come from the project itself.
        /// </summary>
        public SaveProjectConfiguration(InfoProject project, string projectPath, string projectName)
        {
            Project = project;
            SaveAs = false;
            if (projectPath != null)
            {
                ProjectPath = projectPath;
                SaveAs = true;
            }
            else
            {
                ProjectPath = project.ProjectFolder;
            }

            if (projectPath != null)
            {
                ProjectName = projectName;
                SaveAs = true;
            }
            else
            {
                ProjectName = project.ProjectFilePath;
            }
        }
    }
}
