/*
 * Event arguments naming a project, the property that changed and its old and new values, held in
 * public fields. ProjectInfoData's own raises pass null for both values.
 */
using System;

namespace ClassInterfaces
{
    public class ProjectInfoDataEventArgs : EventArgs
    {
        public ProjectInfoData _project;
        public string _propertyName;
        public object _oldValue;
        public object _newValue;

        public ProjectInfoDataEventArgs(ProjectInfoData project, 
                                        string propertyName, 
                                        object oldValue, 
                                        object newValue)
        {
            _project      = project;
            _propertyName = propertyName;
            _oldValue     = oldValue;
            _newValue     = newValue; 
        }
    }
}
