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

        /// <summary>
        /// The virtual server (web application) with the id, or null.
        /// </summary>
        public VirtualServer GetVirtualServeById(Guid id)
        {
            return Find(vs => vs.Id == id);
        }
    }
}
