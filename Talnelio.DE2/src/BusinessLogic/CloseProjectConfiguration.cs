#region

using System;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents the result of the close a project
    /// </summary>
    public struct CloseProjectConfiguration
    {
        /// <summary>
        /// The project that will be closed
        /// </summary>
        public InfoProject Project;

        /// <summary>
        /// If we must save the project since operation
        /// </summary>
        public Boolean SaveProject;

        /// <summary>
        /// By default the project is closed without saving.
        /// </summary>
        public CloseProjectConfiguration(InfoProject project)
            : this(project, false)
        {
        }

        public CloseProjectConfiguration(InfoProject project, Boolean saveProject)
        {
            Project = project;
            SaveProject = saveProject;
        }
    }
}
