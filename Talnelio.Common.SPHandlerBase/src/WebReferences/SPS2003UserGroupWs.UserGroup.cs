// SOAP client for SharePoint's UserGroup web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs
{
    [WebServiceBinding(Name = "UserGroupSoap", Namespace = Ns)]
    public partial class UserGroup : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/directory/";

        public UserGroup(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "UserGroup");
            this.Credentials = credentials;
        }

        public UserGroup(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "UserGroup");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetUserLoginFromEmail", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserLoginFromEmail(XmlNode emailXml)
        {
            object[] results = this.Invoke("GetUserLoginFromEmail", new object[] { emailXml });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "RemoveRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveRole(string roleName)
        {
            this.Invoke("RemoveRole", new object[] { roleName });
        }

        [SoapDocumentMethod(Ns + "UpdateRoleInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void UpdateRoleInfo(string oldRoleName, string roleName, string description, int permissionMask)
        {
            this.Invoke("UpdateRoleInfo", new object[] { oldRoleName, roleName, description, permissionMask });
        }

        [SoapDocumentMethod(Ns + "AddRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddRole(string roleName, string description, int permissionMask)
        {
            this.Invoke("AddRole", new object[] { roleName, description, permissionMask });
        }

        [SoapDocumentMethod(Ns + "GetRoleInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetRoleInfo(string roleName)
        {
            object[] results = this.Invoke("GetRoleInfo", new object[] { roleName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetRoleCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetRoleCollection(XmlNode roleNamesXml)
        {
            object[] results = this.Invoke("GetRoleCollection", new object[] { roleNamesXml });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetRoleCollectionFromUser", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetRoleCollectionFromUser(string userLoginName)
        {
            object[] results = this.Invoke("GetRoleCollectionFromUser", new object[] { userLoginName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetRoleCollectionFromGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetRoleCollectionFromGroup(string groupName)
        {
            object[] results = this.Invoke("GetRoleCollectionFromGroup", new object[] { groupName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetRoleCollectionFromWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetRoleCollectionFromWeb()
        {
            object[] results = this.Invoke("GetRoleCollectionFromWeb", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "RemoveGroupFromRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveGroupFromRole(string roleName, string groupName)
        {
            this.Invoke("RemoveGroupFromRole", new object[] { roleName, groupName });
        }

        [SoapDocumentMethod(Ns + "RemoveGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveGroup(string groupName)
        {
            this.Invoke("RemoveGroup", new object[] { groupName });
        }

        [SoapDocumentMethod(Ns + "UpdateGroupInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void UpdateGroupInfo(string oldGroupName, string groupName, string ownerIdentifier, string ownerType, string description)
        {
            this.Invoke("UpdateGroupInfo", new object[] { oldGroupName, groupName, ownerIdentifier, ownerType, description });
        }

        [SoapDocumentMethod(Ns + "AddGroupToRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddGroupToRole(string roleName, string groupName)
        {
            this.Invoke("AddGroupToRole", new object[] { roleName, groupName });
        }

        [SoapDocumentMethod(Ns + "AddGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddGroup(string groupName, string ownerIdentifier, string ownerType, string defaultUserLoginName, string description)
        {
            this.Invoke("AddGroup", new object[] { groupName, ownerIdentifier, ownerType, defaultUserLoginName, description });
        }

        [SoapDocumentMethod(Ns + "GetGroupInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupInfo(string groupName)
        {
            object[] results = this.Invoke("GetGroupInfo", new object[] { groupName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetGroupCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupCollection(XmlNode groupNamesXml)
        {
            object[] results = this.Invoke("GetGroupCollection", new object[] { groupNamesXml });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetGroupCollectionFromUser", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupCollectionFromUser(string userLoginName)
        {
            object[] results = this.Invoke("GetGroupCollectionFromUser", new object[] { userLoginName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetGroupCollectionFromRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupCollectionFromRole(string roleName)
        {
            object[] results = this.Invoke("GetGroupCollectionFromRole", new object[] { roleName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetGroupCollectionFromWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupCollectionFromWeb()
        {
            object[] results = this.Invoke("GetGroupCollectionFromWeb", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetGroupCollectionFromSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetGroupCollectionFromSite()
        {
            object[] results = this.Invoke("GetGroupCollectionFromSite", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "RemoveUserCollectionFromRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserCollectionFromRole(string roleName, XmlNode userLoginNamesXml)
        {
            this.Invoke("RemoveUserCollectionFromRole", new object[] { roleName, userLoginNamesXml });
        }

        [SoapDocumentMethod(Ns + "RemoveUserFromRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserFromRole(string roleName, string userLoginName)
        {
            this.Invoke("RemoveUserFromRole", new object[] { roleName, userLoginName });
        }

        [SoapDocumentMethod(Ns + "RemoveUserCollectionFromGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserCollectionFromGroup(string groupName, XmlNode userLoginNamesXml)
        {
            this.Invoke("RemoveUserCollectionFromGroup", new object[] { groupName, userLoginNamesXml });
        }

        [SoapDocumentMethod(Ns + "RemoveUserFromGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserFromGroup(string groupName, string userLoginName)
        {
            this.Invoke("RemoveUserFromGroup", new object[] { groupName, userLoginName });
        }

        [SoapDocumentMethod(Ns + "RemoveUserFromWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserFromWeb(string userLoginName)
        {
            this.Invoke("RemoveUserFromWeb", new object[] { userLoginName });
        }

        [SoapDocumentMethod(Ns + "RemoveUserCollectionFromSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserCollectionFromSite(XmlNode userLoginNamesXml)
        {
            this.Invoke("RemoveUserCollectionFromSite", new object[] { userLoginNamesXml });
        }

        [SoapDocumentMethod(Ns + "RemoveUserFromSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveUserFromSite(string userLoginName)
        {
            this.Invoke("RemoveUserFromSite", new object[] { userLoginName });
        }

        [SoapDocumentMethod(Ns + "UpdateUserInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void UpdateUserInfo(string userLoginName, string userName, string userEmail, string userNotes)
        {
            this.Invoke("UpdateUserInfo", new object[] { userLoginName, userName, userEmail, userNotes });
        }

        [SoapDocumentMethod(Ns + "AddUserCollectionToRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddUserCollectionToRole(string roleName, XmlNode usersInfoXml)
        {
            this.Invoke("AddUserCollectionToRole", new object[] { roleName, usersInfoXml });
        }

        [SoapDocumentMethod(Ns + "AddUserToRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddUserToRole(string roleName, string userName, string userLoginName, string userEmail)
        {
            this.Invoke("AddUserToRole", new object[] { roleName, userName, userLoginName, userEmail });
        }

        [SoapDocumentMethod(Ns + "AddUserCollectionToGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddUserCollectionToGroup(string groupName, XmlNode usersInfoXml)
        {
            this.Invoke("AddUserCollectionToGroup", new object[] { groupName, usersInfoXml });
        }

        [SoapDocumentMethod(Ns + "AddUserToGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddUserToGroup(string groupName, string userName, string userLoginName, string userEmail)
        {
            this.Invoke("AddUserToGroup", new object[] { groupName, userName, userLoginName, userEmail });
        }

        [SoapDocumentMethod(Ns + "GetUserInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserInfo(string userLoginName)
        {
            object[] results = this.Invoke("GetUserInfo", new object[] { userLoginName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetUserCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollection(XmlNode userLoginNamesXml)
        {
            object[] results = this.Invoke("GetUserCollection", new object[] { userLoginNamesXml });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetUserCollectionFromRole", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollectionFromRole(string roleName)
        {
            object[] results = this.Invoke("GetUserCollectionFromRole", new object[] { roleName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetUserCollectionFromGroup", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollectionFromGroup(string groupName)
        {
            object[] results = this.Invoke("GetUserCollectionFromGroup", new object[] { groupName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetAllUserCollectionFromWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAllUserCollectionFromWeb()
        {
            object[] results = this.Invoke("GetAllUserCollectionFromWeb", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetUserCollectionFromWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollectionFromWeb()
        {
            object[] results = this.Invoke("GetUserCollectionFromWeb", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetUserCollectionFromSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollectionFromSite()
        {
            object[] results = this.Invoke("GetUserCollectionFromSite", new object[] {  });
            return (XmlNode)results[0];
        }
    }
}
