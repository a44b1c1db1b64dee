/*
 * Event arguments carrying a modification type string and the affected root, held in public
 * mutable fields.
 */
using System;

namespace ClassInterfaces
{
    public class InfoStoreModifiedEventArgs : EventArgs
    {
        public string _modType;
        public IInfoStoreRoot _root;

        public InfoStoreModifiedEventArgs(string modType, IInfoStoreRoot root)
        {
            _modType = modType;
            _root = root;
        }
    }
}
