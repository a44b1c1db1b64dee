// SOAP client for SharePoint 2007's Lists web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers and 043 call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007ListsWs
{
    [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
    public partial class Lists : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Lists(string url, ICredentials credentials)
        {
            this.Url = url;
            this.Credentials = credentials;
        }

        public Lists(string url, bool useDefaultCredentials)
        {
            this.Url = url;
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName)
        {
            object[] results = this.Invoke("GetList", new object[] { listName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListAndView", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName)
        {
            object[] results = this.Invoke("GetListAndView", new object[] { listName, viewName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteList(string listName)
        {
            this.Invoke("DeleteList", new object[] { listName });
        }

        [SoapDocumentMethod(Ns + "AddList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddList(string listName, string description, int templateID)
        {
            object[] results = this.Invoke("AddList", new object[] { listName, description, templateID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "AddListFromFeature", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddListFromFeature(string listName, string description, Guid featureID, int templateID)
        {
            object[] results = this.Invoke("AddListFromFeature", new object[] { listName, description, featureID, templateID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            object[] results = this.Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection()
        {
            object[] results = this.Invoke("GetListCollection", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            object[] results = this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListItemChanges", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItemChanges(string listName, XmlNode viewFields, string since, XmlNode contains)
        {
            object[] results = this.Invoke("GetListItemChanges", new object[] { listName, viewFields, since, contains });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListItemChangesSinceToken", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItemChangesSinceToken(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string changeToken, XmlNode contains)
        {
            object[] results = this.Invoke("GetListItemChangesSinceToken", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            object[] results = this.Invoke("UpdateListItems", new object[] { listName, updates });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "AddDiscussionBoardItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddDiscussionBoardItem(string listName, byte[] message)
        {
            object[] results = this.Invoke("AddDiscussionBoardItem", new object[] { listName, message });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetVersionCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetVersionCollection(string strlistID, string strlistItemID, string strFieldName)
        {
            object[] results = this.Invoke("GetVersionCollection", new object[] { strlistID, strlistItemID, strFieldName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "AddAttachment", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment)
        {
            object[] results = this.Invoke("AddAttachment", new object[] { listName, listItemID, fileName, attachment });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetAttachmentCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAttachmentCollection(string listName, string listItemID)
        {
            object[] results = this.Invoke("GetAttachmentCollection", new object[] { listName, listItemID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteAttachment", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteAttachment(string listName, string listItemID, string url)
        {
            this.Invoke("DeleteAttachment", new object[] { listName, listItemID, url });
        }

        [SoapDocumentMethod(Ns + "CheckOutFile", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CheckOutFile(string pageUrl, string checkoutToLocal, string lastmodified)
        {
            object[] results = this.Invoke("CheckOutFile", new object[] { pageUrl, checkoutToLocal, lastmodified });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "UndoCheckOut", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool UndoCheckOut(string pageUrl)
        {
            object[] results = this.Invoke("UndoCheckOut", new object[] { pageUrl });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "CheckInFile", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CheckInFile(string pageUrl, string comment, string CheckinType)
        {
            object[] results = this.Invoke("CheckInFile", new object[] { pageUrl, comment, CheckinType });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListContentTypes", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListContentTypes(string listName, string contentTypeId)
        {
            object[] results = this.Invoke("GetListContentTypes", new object[] { listName, contentTypeId });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListContentType(string listName, string contentTypeId)
        {
            object[] results = this.Invoke("GetListContentType", new object[] { listName, contentTypeId });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "CreateContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CreateContentType(string listName, string displayName, string parentType, XmlNode fields, XmlNode contentTypeProperties, string addToView)
        {
            object[] results = this.Invoke("CreateContentType", new object[] { listName, displayName, parentType, fields, contentTypeProperties, addToView });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateContentType(string listName, string contentTypeId, XmlNode contentTypeProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string addToView)
        {
            object[] results = this.Invoke("UpdateContentType", new object[] { listName, contentTypeId, contentTypeProperties, newFields, updateFields, deleteFields, addToView });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode DeleteContentType(string listName, string contentTypeId)
        {
            object[] results = this.Invoke("DeleteContentType", new object[] { listName, contentTypeId });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateContentTypeXmlDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateContentTypeXmlDocument(string listName, string contentTypeId, XmlNode newDocument)
        {
            object[] results = this.Invoke("UpdateContentTypeXmlDocument", new object[] { listName, contentTypeId, newDocument });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateContentTypesXmlDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateContentTypesXmlDocument(string listName, XmlNode newDocument)
        {
            object[] results = this.Invoke("UpdateContentTypesXmlDocument", new object[] { listName, newDocument });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteContentTypeXmlDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode DeleteContentTypeXmlDocument(string listName, string contentTypeId, string documentUri)
        {
            object[] results = this.Invoke("DeleteContentTypeXmlDocument", new object[] { listName, contentTypeId, documentUri });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "ApplyContentTypeToList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode ApplyContentTypeToList(string webUrl, string contentTypeId, string listName)
        {
            object[] results = this.Invoke("ApplyContentTypeToList", new object[] { webUrl, contentTypeId, listName });
            return (XmlNode)results[0];
        }
    }
}
