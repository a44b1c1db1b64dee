// SOAP client for SharePoint's SiteData web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs
{
    [WebServiceBinding(Name = "SiteDataSoap", Namespace = Ns)]
    public partial class SiteData : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public SiteData(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "SiteData");
            this.Credentials = credentials;
        }

        public SiteData(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "SiteData");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetListCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetListCollection(out _sList[] vLists)
        {
            object[] results = this.Invoke("GetListCollection", new object[] {  });
            vLists = (_sList[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetURLSegments", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool GetURLSegments(string strURL, out string strWebID, out string strBucketID, out string strListID, out string strItemID)
        {
            object[] results = this.Invoke("GetURLSegments", new object[] { strURL });
            strWebID = (string)results[1];
            strBucketID = (string)results[2];
            strListID = (string)results[3];
            strItemID = (string)results[4];
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "EnumerateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint EnumerateFolder(string strFolderUrl, out _sFPUrl[] vUrls)
        {
            object[] results = this.Invoke("EnumerateFolder", new object[] { strFolderUrl });
            vUrls = (_sFPUrl[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetAttachments", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetAttachments(string strListName, string strItemId, out string[] vAttachments)
        {
            object[] results = this.Invoke("GetAttachments", new object[] { strListName, strItemId });
            vAttachments = (string[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetListItems(string strListName, string strQuery, string strViewFields, uint uRowLimit)
        {
            object[] results = this.Invoke("GetListItems", new object[] { strListName, strQuery, strViewFields, uRowLimit });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetList(string strListName, out _sListMetadata sListMetadata, out _sProperty[] vProperties)
        {
            object[] results = this.Invoke("GetList", new object[] { strListName });
            sListMetadata = (_sListMetadata)results[1];
            vProperties = (_sProperty[])results[2];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetWeb(out _sWebMetadata sWebMetadata, out _sWebWithTime[] vWebs, out _sListWithTime[] vLists, out _sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups)
        {
            object[] results = this.Invoke("GetWeb", new object[] {  });
            sWebMetadata = (_sWebMetadata)results[1];
            vWebs = (_sWebWithTime[])results[2];
            vLists = (_sListWithTime[])results[3];
            vFPUrls = (_sFPUrl[])results[4];
            strRoles = (string)results[5];
            vRolesUsers = (string[])results[6];
            vRolesGroups = (string[])results[7];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetSite(out _sSiteMetadata sSiteMetadata, out _sWebWithTime[] vWebs, out string strUsers, out string strGroups, out string[] vGroups)
        {
            object[] results = this.Invoke("GetSite", new object[] {  });
            sSiteMetadata = (_sSiteMetadata)results[1];
            vWebs = (_sWebWithTime[])results[2];
            strUsers = (string)results[3];
            strGroups = (string)results[4];
            vGroups = (string[])results[5];
            return (uint)results[0];
        }

        [SoapDocumentMethod(Ns + "GetSiteAndWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetSiteAndWeb(string strUrl, out string strSite, out string strWeb)
        {
            object[] results = this.Invoke("GetSiteAndWeb", new object[] { strUrl });
            strSite = (string)results[1];
            strWeb = (string)results[2];
            return (uint)results[0];
        }
    }
}
