#region

using System;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents the result of the creation
    /// </summary>
    public struct CreateProjectConfiguration
    {
        /// <summary>
        /// Defines the path of the project
        /// </summary>
        public string ProjectPath;

        /// <summary>
        /// Defines the name of the project
        /// </summary>
        public string ProjectName;

        /// <summary>
        /// Defines the kind of stores that accepts 
        /// the created project (only for source stores)
        /// </summary>
        public Type[] SourceInfoStoresTypes;

        /// <summary>
        /// Defines the kind of stores that accepts 
        /// the created project (only for target stores)
        /// </summary>
        public Type[] TargetInfoStoresTypes;

        /// <summary>
        /// Just stores the arguments. The type arrays are kept as given, without copying.
        /// </summary>
        public CreateProjectConfiguration(string projectPath, string projectName, Type[] sourceInfoStoresTypes,
                                          Type[] targetInfoStoresTypes)
        {
            ProjectPath = projectPath;
            ProjectName = projectName;
            SourceInfoStoresTypes = sourceInfoStoresTypes;
            TargetInfoStoresTypes = targetInfoStoresTypes;
        }
    }
}
