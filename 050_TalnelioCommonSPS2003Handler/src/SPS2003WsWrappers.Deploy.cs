using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>The Lists web service's call that makes a list.</summary>
    public partial class SPS2003ListsWsWrapper
    {
        /// <summary>Makes a list of the server template in the web; returns its schema (its List element with its Fields).</summary>
        public XmlNode AddList(string serviceUrl, string listName, string description, int templateID)
        {
            return Call(serviceUrl, "AddList", listName, description, templateID);
        }

        private partial class ListsSoapClient
        {
            [SoapDocumentMethod(Ns + "AddList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode AddList(string listName, string description, int templateID) { return Send("AddList", new object[] { listName, description, templateID }); }
        }
    }
}
