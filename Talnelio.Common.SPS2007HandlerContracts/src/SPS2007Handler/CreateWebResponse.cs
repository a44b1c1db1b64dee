namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Represents the create web response class.
    /// </summary>
    [System.ServiceModel.MessageContract]
    public class CreateWebResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateWebResponse"/> class.
        /// </summary>
        public CreateWebResponse()
        {
        }

        /// <summary>
        /// Site (web) metadata.
        /// </summary>
        /// <value>The web.</value>
        [System.ServiceModel.MessageBodyMember]
        public TSPWeb Web;
    }
}
