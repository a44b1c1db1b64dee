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
        public TSPWeb Web;

        /// <summary>
        /// Xml with roles that exisit in the site.
        /// </summary>
        public string RolesXml;
        /// <summary>
        /// These two lists and the members above carry no body or header attribute, so how they are
        /// sent depends on the message contract defaults.
        /// </summary>
        public List<string> RolesUsersXmlCollection;
        public List<string> RolesGroupsXmlCollection;
    }
}
