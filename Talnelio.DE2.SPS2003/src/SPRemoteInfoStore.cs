/*
 * Remote SharePoint 2010 variant of the 2010 info store. It keeps the base behaviour but marks its
 * network configuration as SPRemote, returns the remote reader, committer and visual manager, and
 * reports no content type support.
 */
using System;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.Helper_classes;

namespace Talnelio.DE2.SPS2003
{
    public class SPRemoteInfoStore : SPS2010InfoStore
    {
        public SPRemoteInfoStore()
            : this(InfoStoreType.SPRemote)
        {
        }

        /// <summary>
        /// Lets derived stores pass their own store type through to the base.
        /// </summary>
        protected SPRemoteInfoStore(InfoStoreType type)
            : base(type)
        {
        }

        /// <summary>
        /// Reads Source when no project is attached or the store is on the source side, and Target
        /// otherwise.
        /// </summary>
        public override string Title
        {
            get
            { return String.Format("{0} SharePoint 2010 Remote", _infoProject == null || Location == InfoStoreLocation.Source ? "Source" : "Target"); }
        }

        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password) { SharePointType = SharePointType.SPRemote };
        }

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new SPRemoteInfoStoreVisualManager(this);
        }

        public override IReader CreateReader()
        {
            return new SPRemoteReader(this);
        }

        protected override ICommitter CreateCommitter()
        {
            return new SPRemoteCommitter(this);
        }

        public override bool SupportsContentTypes { get { return false; } }
    }
}
