using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// An item the source handler has deployed, with the number of items the deployment holds.
    /// </summary>
    public class SPS2003ItemDeployedEventArgs : EventArgs
    {
        public SPS2003ItemDeployedEventArgs(InfoItem item, int totalItems)
        {
            Sps2003Item = item;
            TotalItems = totalItems;
        }

        public InfoItem Sps2003Item { get; private set; }

        public int TotalItems { get; private set; }
    }
}
