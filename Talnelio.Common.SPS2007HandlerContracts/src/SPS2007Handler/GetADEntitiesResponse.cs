using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Read AD entities response.
    /// </summary>
    [System.ServiceModel.MessageContract]
    public class GetADEntitiesResponse
    {
        /// <summary>
        /// AD entities.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public List<ADEntity> ADEntities;

        /// <summary>
        /// AD status messages.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public List<ADStatusMessage> ADStatusMessages;

        /// <summary>
        /// Indicates whether the fetching activity has completed.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public bool FetchCompleted;
    }
}
