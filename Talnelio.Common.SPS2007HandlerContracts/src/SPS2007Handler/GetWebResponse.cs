using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Web information response.
    /// </summary>
    [System.ServiceModel.MessageContract]
    public class GetWebResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetWebResponse"/> class.
        /// </summary>
        public GetWebResponse()
        {
        }

        /// <summary>
        /// Site (web) metadata.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public TSPWeb Web;

        /// <summary>
        /// Xml with roles that exisit in the site.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public string RolesXml;
        /// <summary>
        /// These two lists and the members above are sent as message body members.
        /// </summary>
        [System.ServiceModel.MessageBodyMember]
        public List<string> RolesUsersXmlCollection;
        [System.ServiceModel.MessageBodyMember]
        public List<string> RolesGroupsXmlCollection;
    }
}
