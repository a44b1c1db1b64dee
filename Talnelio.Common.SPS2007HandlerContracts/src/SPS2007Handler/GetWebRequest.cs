using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Request for getting web information.
    /// </summary>
    [MessageContract]
    public class GetWebRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetWebRequest"/> class.
        /// </summary>
        public GetWebRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetWebRequest"/> class.
        /// </summary>
        /// <param name="webUrl">The Url.</param>
        public GetWebRequest(string webUrl)
        {
            // Sets the Url of the required site.
            Url = webUrl;
        }

        /// <summary>
        /// Url of the required site (web).
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string Url;
    }
}
