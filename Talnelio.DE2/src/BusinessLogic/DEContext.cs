/*
 * Holds the one current project in static state and raises an event after each change, with a null
 * sender. OpenProject sets the project and then raises ProjectOpened with it, and CloseProject
 * clears it and then raises ProjectClosed, so handlers always see CurrentProject already updated.
 */
using System;

namespace Talnelio.DE2.BusinessLogic
{
    public static class DEContext
    {
        /// <summary>
        /// Only OpenProject and CloseProject can change it.
        /// </summary>
        public static InfoProject CurrentProject
        {
            get;
            private set;
        }

        /// <summary>
        /// Opening a new project while one is open simply replaces it. ProjectClosed is not raised
        /// for the old one.
        /// </summary>
        public static void OpenProject(InfoProject project)
        {
            CurrentProject = project;
            RaiseProjectOpened();
        }

        public static void CloseProject()
        {
            CurrentProject = null;
            RaiseProjectClosed();
        }

        public static event EventHandler<ProjectOpenedEventArgs> ProjectOpened;

        private static void RaiseProjectOpened()
        {
            // Copying the delegate first means a handler list emptied by another thread after the
            // null check is not invoked as null.
            EventHandler<ProjectOpenedEventArgs> handler = ProjectOpened;
            if (handler != null)
            {
                lock (handler)
                {
                    handler(null, new ProjectOpenedEventArgs(CurrentProject));
                }
            }
        }

        public static event EventHandler ProjectClosed;

        private static void RaiseProjectClosed()
        {
            EventHandler handler = ProjectClosed;
            if (handler != null)
            {
                lock (handler)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }
    }

    public class ProjectOpenedEventArgs : EventArgs
    {
        public ProjectOpenedEventArgs(InfoProject project)
        {
            Project = project;
        }

        public InfoProject Project
        {
            get;
            private set;
        }
    }
}
