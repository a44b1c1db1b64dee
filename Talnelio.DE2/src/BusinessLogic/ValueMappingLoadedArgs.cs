/*
 * Event arguments carrying one public dictionary from PropertyPair to string.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    public class ValueMappingLoadedArgs : EventArgs
    {
        public Dictionary<PropertyPair, string> ValueMappingFiles;
    }
}
