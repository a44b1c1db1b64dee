/*
 * Same shape as ProjectInfoDataEventArgs, but the project is held as IProjectInfo rather than the
 * concrete class; ProjectInfoData.Removed uses this type.
 */
using System;

namespace ClassInterfaces
{
    public class ProjectInfoEventArgs : EventArgs
    {
        public IProjectInfo _project;
        public string _propertyName;
        public object _oldValue;
        public object _newValue;

        public ProjectInfoEventArgs(IProjectInfo project, 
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
