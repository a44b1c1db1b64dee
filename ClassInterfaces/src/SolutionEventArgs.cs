/*
 * Immutable event arguments carrying a solution's old and new names, set once in the constructor
 * and exposed through read-only properties.
 */
#region Namespaces

using System;

#endregion

namespace ClassInterfaces
{
    public class SolutionEventArgs : EventArgs
    {
        private readonly string _oldName;
        private readonly string _newName;

        public SolutionEventArgs(string oldName, string newName)
        {
            _oldName = oldName;
            _newName = newName;
        }

        public string OldName
        {
            get { return _oldName; }
        }
        public string NewName
        {
            get { return _newName; }
        }
    }
}
