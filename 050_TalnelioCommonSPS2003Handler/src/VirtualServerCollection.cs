using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class VirtualServerCollection : List<VirtualServer>
    {
        public VirtualServerCollection(IEnumerable<VirtualServer> virtualServers)
            : base(virtualServers)
        {
        }

        public VirtualServerCollection(int capacity)
            : base(capacity)
        {
        }

        public VirtualServerCollection()
        {
        }
    }
}
