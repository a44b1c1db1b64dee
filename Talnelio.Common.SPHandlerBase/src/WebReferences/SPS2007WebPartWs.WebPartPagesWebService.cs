// SOAP client for SharePoint 2007's WebPartPagesWebService web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007WebPartWs
{
    [WebServiceBinding(Name = "WebPartPagesWebServiceSoap", Namespace = Ns)]
    public partial class WebPartPagesWebService : SoapHttpClientProtocol
    {
        private const string Ns = "http://microsoft.com/sharepoint/webpartpages";

        public WebPartPagesWebService(string url, ICredentials credentials)
        {
            this.Url = url;
            this.Credentials = credentials;
        }

        [SoapDocumentMethod(Ns + "GetWebPartPageDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartPageDocument(string documentName)
        {
            object[] results = this.Invoke("GetWebPartPageDocument", new object[] { documentName });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartPage", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartPage(string documentName, SPWebServiceBehavior behavior)
        {
            object[] results = this.Invoke("GetWebPartPage", new object[] { documentName, behavior });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "RenderWebPartForEdit", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RenderWebPartForEdit(string webPartXml)
        {
            object[] results = this.Invoke("RenderWebPartForEdit", new object[] { webPartXml });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetXmlDataFromDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetXmlDataFromDataSource(string queryXml)
        {
            object[] results = this.Invoke("GetXmlDataFromDataSource", new object[] { queryXml });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetFormCapabilityFromDataSourceControl", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetFormCapabilityFromDataSourceControl(string dscXml)
        {
            object[] results = this.Invoke("GetFormCapabilityFromDataSourceControl", new object[] { dscXml });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetDataFromDataSourceControl", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetDataFromDataSourceControl(string dscXml, string contextUrl)
        {
            object[] results = this.Invoke("GetDataFromDataSourceControl", new object[] { dscXml, contextUrl });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "FetchLegalWorkflowActions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string FetchLegalWorkflowActions()
        {
            object[] results = this.Invoke("FetchLegalWorkflowActions", new object[] {  });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "ValidateWorkflowMarkupAndCreateSupportObjects", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ValidateWorkflowMarkupAndCreateSupportObjects(string workflowMarkupText, string rulesText, string configBlob, string flag)
        {
            object[] results = this.Invoke("ValidateWorkflowMarkupAndCreateSupportObjects", new object[] { workflowMarkupText, rulesText, configBlob, flag });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "AssociateWorkflowMarkup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AssociateWorkflowMarkup(string configUrl, string configVersion)
        {
            object[] results = this.Invoke("AssociateWorkflowMarkup", new object[] { configUrl, configVersion });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "RemoveWorkflowAssociation", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RemoveWorkflowAssociation(string configUrl, string configVersion)
        {
            object[] results = this.Invoke("RemoveWorkflowAssociation", new object[] { configUrl, configVersion });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "ConvertWebPartFormat", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ConvertWebPartFormat(string inputFormat, FormatConversionOption formatConversionOption)
        {
            object[] results = this.Invoke("ConvertWebPartFormat", new object[] { inputFormat, formatConversionOption });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetAssemblyMetaData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetAssemblyMetaData(string assemblyName, string baseTypes)
        {
            object[] results = this.Invoke("GetAssemblyMetaData", new object[] { assemblyName, baseTypes });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetBindingResourceData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetBindingResourceData(string ResourceName)
        {
            object[] results = this.Invoke("GetBindingResourceData", new object[] { ResourceName });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "ExecuteProxyUpdates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ExecuteProxyUpdates(string updateData)
        {
            object[] results = this.Invoke("ExecuteProxyUpdates", new object[] { updateData });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "AddWebPartToZone", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid AddWebPartToZone(string pageUrl, string webPartXml, Storage storage, string zoneId, int zoneIndex)
        {
            object[] results = this.Invoke("AddWebPartToZone", new object[] { pageUrl, webPartXml, storage, zoneId, zoneIndex });
            return (Guid)results[0];
        }

        [SoapDocumentMethod(Ns + "AddWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid AddWebPart(string pageUrl, string webPartXml, Storage storage)
        {
            object[] results = this.Invoke("AddWebPart", new object[] { pageUrl, webPartXml, storage });
            return (Guid)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPart(string pageurl, Guid storageKey, Storage storage)
        {
            object[] results = this.Invoke("GetWebPart", new object[] { pageurl, storageKey, storage });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPart2", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPart2(string pageurl, Guid storageKey, Storage storage, SPWebServiceBehavior behavior)
        {
            object[] results = this.Invoke("GetWebPart2", new object[] { pageurl, storageKey, storage, behavior });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetCustomControlList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetCustomControlList()
        {
            object[] results = this.Invoke("GetCustomControlList", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetSafeAssemblyInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetSafeAssemblyInfo()
        {
            object[] results = this.Invoke("GetSafeAssemblyInfo", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartProperties", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetWebPartProperties(string pageUrl, Storage storage)
        {
            object[] results = this.Invoke("GetWebPartProperties", new object[] { pageUrl, storage });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartProperties2", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetWebPartProperties2(string pageUrl, Storage storage, SPWebServiceBehavior behavior)
        {
            object[] results = this.Invoke("GetWebPartProperties2", new object[] { pageUrl, storage, behavior });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "SaveWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveWebPart(string pageUrl, Guid storageKey, string webPartXml, Storage storage)
        {
            this.Invoke("SaveWebPart", new object[] { pageUrl, storageKey, webPartXml, storage });
        }

        [SoapDocumentMethod(Ns + "SaveWebPart2", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveWebPart2(string pageUrl, Guid storageKey, string webPartXml, Storage storage, bool allowTypeChange)
        {
            this.Invoke("SaveWebPart2", new object[] { pageUrl, storageKey, webPartXml, storage, allowTypeChange });
        }

        [SoapDocumentMethod(Ns + "DeleteWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteWebPart(string pageUrl, Guid storageKey, Storage storage)
        {
            this.Invoke("DeleteWebPart", new object[] { pageUrl, storageKey, storage });
        }

        [SoapDocumentMethod(Ns + "GetWebPartPageConnectionInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartPageConnectionInfo(string sourcePageUrl, string sourcePageContents, string providerPartID, string lcid)
        {
            object[] results = this.Invoke("GetWebPartPageConnectionInfo", new object[] { sourcePageUrl, sourcePageContents, providerPartID, lcid });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartCrossPageCompatibility", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartCrossPageCompatibility(string sourcePageUrl, string sourcePageContents, string targetPageUrl, string targetPageContents, string providerPartID, string lcid)
        {
            object[] results = this.Invoke("GetWebPartCrossPageCompatibility", new object[] { sourcePageUrl, sourcePageContents, targetPageUrl, targetPageContents, providerPartID, lcid });
            return (string)results[0];
        }
    }
}
