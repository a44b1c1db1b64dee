using System;

namespace Talnelio.Common
{
    /// <summary>
    /// Argument for providing progress within EventHandler
    /// </summary>
    public class ProgressStatusEventArgs : EventArgs
    {
        private string status;
        private double progress;

        /// <summary>
        /// Create new instance of ProgressStatusEventArgs
        /// </summary>
        public ProgressStatusEventArgs(double progress, string status)
        {
            // The setters only store values; no range check is made here, unlike
            // ProgressStatusIndicator.
            this.Status = status;
            this.Progress = progress;
        }

        /// <summary>
        /// Status/details of the current operation progress 
        /// </summary>
        public string Status
        {
            get { return status; }
            // Protected setters let derived argument types set values while callers only read
            // them.
            protected set { status = value; }
        }

        /// <summary>
        /// Progress 0-1.0
        /// </summary>
        public double Progress
        {
            get { return progress; }
            protected set { progress = value; }
        }
    }
}
