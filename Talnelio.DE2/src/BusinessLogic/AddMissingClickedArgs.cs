/*
 * Event arguments that carry one flag, HideEmptyProperties, which only the constructor sets.
 */
#region

using System;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    public class AddMissingClickedArgs : EventArgs
    {
        public AddMissingClickedArgs(bool hideEmptyProperties)
        {
            HideEmptyProperties = hideEmptyProperties;
        }

        public bool HideEmptyProperties;
    }
}
