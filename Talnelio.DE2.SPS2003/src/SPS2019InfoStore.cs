/*
 * Describes a SharePoint 2019 info store by reusing the 2016 store, including its name cleaning,
 * reader and committer. It changes only the title, the SP2019 server type set on the network
 * configuration, and the visual manager it creates.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2019InfoStore : SPS2016InfoStore
    {
        public SPS2019InfoStore() : this(InfoStoreType.SPS2019)
        {
        }

        protected SPS2019InfoStore(InfoStoreType type) : base(type)
        {
        }

        public override string Title
        {
            get
            {
                return string.Format("{0} SharePoint 2019",
                    _infoProject == null || Location == InfoStoreLocation.Source ? "Source" : "Target");
            }
        }

        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password) { SharePointType = SharePointType.SP2019 };
        }

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new SPS2019InfoStoreVisualManager(this);
        }
    }
}
