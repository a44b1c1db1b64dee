/*
 * Defines the abstract base for SharePoint site handlers. It stores an execution report and a
 * directory user collection given at construction, signs in to a site through one of several
 * authentication paths, and declares the web, security, list and template operations each concrete
 * handler must supply. A few shared helpers are built on those abstract calls.
 * GetPropertiesFromNode turns a list's Fields XML into a PropertyCollection, using GetSiteUsers
 * and GetLookupPropertyValueChoices to fill in choices. IsUserResolved matches a user against
 * resolved principals and rewrites its id and login. CheckPermissions may overwrite the network
 * configuration's global credentials with the account the browser login actually used.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.MSOHandler;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.OnlineCommonUtils.AuthenticationWs;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.SP2013Online.Utils;
using Site = Talnelio.Common.SPS2003Handler.Site;
using ListTemplateCollection = Talnelio.Common.SPS2003Handler.ListTemplateCollection;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public abstract class ApiHandlerBase
    {
        /// <summary>
        /// Log source name that CheckPermissions writes its messages under; it is a public instance
        /// field, so a subclass can set its own.
        /// </summary>
        public string MANAGERLOG = "ApiHandlerBase";
        /// <summary>
        /// Directory users handed in at construction and kept for subclasses, alongside the
        /// execution report.
        /// </summary>
        public ADSecurityEntityCollection globalADUserList;
        public readonly IExecutionReport ExecutionReport;

        public ApiHandlerBase(IExecutionReport executionReport, ADSecurityEntityCollection globalUsers)
        {
            this.ExecutionReport = executionReport;
            globalADUserList = globalUsers;
        }

        /// <summary>
        /// Signs in to the configured site rather than checking rights: it picks an authentication
        /// mode, tries the matching login, and falls back to a browser login when a forms or
        /// federated login fails. It returns false only when the cookie lookup or the browser login
        /// throws; the other paths that finish return true.
        /// </summary>
        public virtual bool CheckPermissions(SPS2003NetworkConfiguration networkConfiguration)
        {
            var web = networkConfiguration.SPSServerDomainName;
            var tDomain = networkConfiguration.TargetCredentials.Domain;
            var tUserName = networkConfiguration.TargetCredentials.UserName;
            var tPassword = networkConfiguration.TargetCredentials.Password;
            // An empty password skips the server probe and goes straight to the browser login;
            // otherwise AuthenticationManager asks the site's authentication service, which
            // answers FBA, Forms or Windows.
            var mode = string.IsNullOrEmpty(tPassword)
                ? SPAuthenticationMode.WBA
                : AuthenticationManager.GetAuthenticationMode(web, tUserName, tPassword);
            var cookieAcuthenticated = false;
            // The cookie option takes precedence over the detected mode, so none of the forms,
            // federated or NTLM branches runs when it is set.
            if (Options.OptionUseIECookieBasedAuthentication)
            {
                Log.WriteLine(MANAGERLOG, "Connecting to the site '{0}' in Internet Explorer cookie authentication mode.", web);
                try
                {
                    // The returned container is discarded: the call only has to succeed, and any
                    // exception is treated as no cookie being available.
                    Admin.GetAuthenticationCookieContainder(web);
                    cookieAcuthenticated = true;
                }
                catch (Exception ex)
                {
                    Log.WriteLine(MANAGERLOG,
                                                     "Could not find authentication cookie for site '{0}' in Internet Explorer cookie cache." +
                                                     "Please make sure you are logged in to the site from Internet Explorer. Refer to the guide for more details.",
                                                     web, ex);
                    // Returns at once, so a missing cookie never falls through to the browser
                    // login below.
                    return false;
                }
            }
            else if (mode == SPAuthenticationMode.FBA && !string.IsNullOrEmpty(tUserName))
            {
                Log.WriteLine(MANAGERLOG, "Connecting to the site '{0}' in form based authentication mode.", web);
                try
                {
                    Admin.FedFBAuthLogin(web, tUserName, tPassword);
                }
                catch (Exception ex)
                {
                    var message = string.Format("Failed to log in to Site Collection '{0}' with provided credential in form based authentication mode.", web);
                    Log.WriteLine(MANAGERLOG, message, ex);
                    // Dropping to WBA hands the attempt to the browser login at the end instead of
                    // failing here.
                    mode = SPAuthenticationMode.WBA;
                }
            }
            else if (mode == SPAuthenticationMode.Forms && !string.IsNullOrEmpty(tUserName))
            {
                // Forms from AuthenticationManager means the forms service refused the
                // credentials, so this branch retries them as a federated claims login.
                Log.WriteLine(MANAGERLOG, "Connecting to the site '{0}' in federated authentication mode.", web);
                string Username = tUserName;
                try
                {
                    if (!Username.Contains("@"))
                    {
                        Username = string.Format("{0}@{1}", tUserName, tDomain);
                    }
                    Admin.FedAuthLogin(web, Username, tPassword);
                }
                catch (FileNotFoundException ex)
                {
                    var message = string.Format("Connection to Site Collection '{0}' failed in federation authentication mode. Please make sure that the \"Windows Identity Foundation\" prerequisite is installed.\r\nMore information at http://www.microsoft.com/download/en/details.aspx?id=17331", web);
                    Log.WriteLine(MANAGERLOG, message, ex);
                    mode = SPAuthenticationMode.WBA;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to log in to Site Collection '{0}' with provided credential in federated authentication mode.", web);
                    Log.WriteLine(MANAGERLOG, message, ex);
                    mode = SPAuthenticationMode.WBA;
                }
            }
            else if (mode == SPAuthenticationMode.Windows)
            {
                // Windows mode, which is also the probe's answer on any failure, only caches NTLM
                // credentials here; no login is tried and the method goes on to return true.
                Admin.AddNTLMCredentialsToCache(web, tUserName, tPassword, tDomain);
            }
            // Reached for an empty password or after a failed FBA or federated login; after a
            // successful cookie lookup, the flag keeps the browser login from running.
            if (mode == SPAuthenticationMode.WBA && !cookieAcuthenticated)
            {
                Log.WriteLine(MANAGERLOG, "Connecting to the site '{0}' through WebBrowser.", web);
                try
                {
                    string username = tUserName;
                    // Same UPN rule as in the federated branch.
                    if (!username.Contains("@"))
                    {
                        username = string.Format("{0}@{1}", tUserName, tDomain);
                    }
                    var loggedInUser = Admin.FedClaimWebAuthLogin(web, username, tPassword, ExecutionReport);
                    var currentUser = networkConfiguration.GlobalCredentials.UserName;
                    Log.WriteLine(LogLevel.Info, "SPRemoteContentsManager.Helper", "Verifying if GlobalCredential has current Logged In user information. Currently Logged In user is {0}", loggedInUser);
                    if (string.IsNullOrEmpty(currentUser) || !(loggedInUser.StartsWith(currentUser)))
                    {
                        string message = $"GlobalCredential user information was different from current user. User in GlobalCredential is: {currentUser}";
                        Log.WriteLine(LogLevel.Info, "SPRemoteContentsManager.Helper", message);
                        // Global credentials become the browser's user with an empty password, so
                        // later steps act as the account that actually signed in.
                        networkConfiguration.SetGlobalCredentials(loggedInUser, string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("Failed to log in to Site Collection '{0}' with provided credential.", web);
                    Log.WriteLine(MANAGERLOG, message, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// These virtual XML readers return null, and MeetingWorkspaceHandler does nothing, unless
        /// a subclass overrides them; every abstract member below must be implemented by each
        /// concrete handler.
        /// </summary>
        public virtual XmlNode GetUserCollectionXmlFromGroup(Site site, string groupName)
        {
            return null;
        }

        public virtual XmlNode GetListCollection(Site site)
        {
            return null;
        }

        public abstract string WebUrlFromPageUrl(string pageUrl);
        public abstract Dictionary<string, string> GetWebCollection(string siteUrl);
        public abstract List<Guid> GetActivatedFeatures(string siteUrl);
        public abstract Dictionary<string, object> GetWebBasicDetail(string siteUrl);

        public abstract SPUserCollection GetSiteUsers(Site site);
        public abstract SPGroupCollection GetSiteGroups(Site site, bool isPartial);
        public abstract SPGroup GetGroupInfo(Site site, string groupName);
        public abstract SPUserCollection GetUserCollectionFromGroup(Site site, string groupName);
        public abstract SPUser GetUserDetail(string site, string loginName);
        /// <summary>
        /// Looks the id up as both a user and a group and prefers the user, so a group comes back
        /// only when no user has that id, and null when neither matches.
        /// </summary>
        public virtual ISPSecurityEntity GetMemberById(Site site, string memberid)
        {
            SPUser user = site.GetUserById(memberid);
            SPGroup group = site.GetGroupById(memberid);
            ISPSecurityEntity userEntity = user;
            return userEntity ?? group;
        }
        public abstract void AddUserToSite(Site site, SPUser user, SPPrincipalType pType);
        public abstract void AddUsersToGroup(Site site, Dictionary<string, SPUser> usersToAdd, SPGroup currentGroup);
        public abstract void RemoveUsersFromGroup(Site site, Dictionary<string, SPUser> usersToAdd, SPGroup currentGroup);
        public abstract void RemoveGroup(string siteUrl, string strGroupName);
        public abstract SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite);
        public abstract List<SPRoleDefinition> GetRoleDefinitionsForSite(Site site);
        public abstract void RemoveRoleDefinition(Site site, string roleName);
        public abstract void AddRoleDef(Site site, SPRoleDefinition roleDef);
        public abstract void AddRoleDef(string siteUrl, string roleName, string description, ulong permMask);
        public abstract void UpdateRoleDefinition(Site site, SPRoleDefinition roleDef, string newName);
        public abstract void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName);
        public abstract void RemoveUserCollectionfromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName);
        public abstract void AddGroupToRole(Site site, SPGroup group, string roleName);
        public abstract void RemoveGroupFromRole(Site site, SPGroup group, string roleName);
        public virtual void MeetingWorkspaceHandler(Site site, bool lite)
        {
        }

        #region List
        public abstract SPWeb GetWeb(Site site, bool lite, bool readNavigation);
        public abstract SPListCollection GetListsLite(Site site, bool showHiddenLists, string itemUrl);
        public abstract SPList GetList(SPList partialList, int[] listTemplateIds);
        public abstract GetContentTypesResponse GetAllListContentTypes(GetListContentTypesRequest request);
        public abstract List<Dictionary<string, object>> GetListItemsProperties(string siteUrl, Guid listId, string folderRelativeUrl, List<CAMLFilterParamter> queryFilters, Condition filterMainCondition, List<string> viewFields);
        public abstract Item GetListItem(Item item);
        public abstract XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId);
        public virtual XmlNode GetListCollections(Site site)
        {
            return null;
        }

        public abstract string[] GetLookupPropertyValueChoices(SPList list, string lookupListGuidStr, string lookupShowField, string webId, bool allowNone);
        public abstract string[] GetLookupPropertyValueChoices(string siteUrl, string lookupListGuidStr, string lookupShowField, string webId, bool allowNone);
        public abstract FileDetailsCollection GetAttachmentCollection(ListItem item);
        public abstract MSOList ReadList(string siteUrl, string listId);
        public abstract XmlNode GetListXml(string siteUrl, string listName);
        public abstract bool IsListExist(string siteUrl, string strListName);
        public abstract bool UpdateListProperties(string xml, string listVersion);
        public abstract string UpdateList(string siteUrl, string strListName, XmlNode strListPropXML,
                                          XmlNode strNewFieldsXML, XmlNode strUpdateFieldsXML,
                                          XmlNode strDeleteFieldsXML, string listVersion);
        public abstract bool DeleteList(SPList list);
        public abstract bool RemoveListItem(Item item);
        public abstract ListTemplateCollection GetSiteListTemplates(Site site);
        public abstract SPWebTemplateCollection GetSiteCustomWebTemplates(Site site, uint lcid);
        public abstract SPHandlerViewCollection GetListViews(SPList partialList);
        #endregion List
        /// <summary>
        /// Tries the user against every principal and reports whether any matched; a match doesn't
        /// stop the loop, so when several match, the last one's id and account name are what remain
        /// on the user.
        /// </summary>
        public virtual bool IsUserResolved(SPUser user, RSPrincipalInfo[] principalsInfo)
        {

            var result = false;
            foreach (var ensuredUser in principalsInfo)
            {
                var actlogin = string.Empty;
                if (ensuredUser.AccountName.StartsWith("i:0#.w") || ensuredUser.AccountName.StartsWith("i:0#.f"))
                {
                    var i = ensuredUser.AccountName.IndexOf('|');
                    actlogin = ensuredUser.AccountName.Substring(i + 1);
                }
                if ((ensuredUser.IsResolved && string.Compare(ensuredUser.AccountName, user.LoginName, true, CultureInfo.InvariantCulture) == 0)
                    || (string.Compare(actlogin, user.LoginName, true, CultureInfo.InvariantCulture) == 0)
                    || (string.Compare(ensuredUser.AccountName, user.LoginName.Replace(".onmicrosoft", string.Empty), true, CultureInfo.InvariantCulture) == 0))
                {
                    //changing the user ID as migrated user
                    user.SpsId = ensuredUser.UserInfoId.ToString();
                    result = true;

                    // When the matching principal carries a claims prefix, the user's login
                    // becomes that full claims name, e.g. "corp\jdoe" becomes "i:0#.w|corp\jdoe".
                    if (!string.IsNullOrEmpty(actlogin))
                    {
                        user.LoginName = ensuredUser.AccountName;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Changes the passed list in place; a list with any other template keeps its base type.
        /// </summary>
        public void FixListBaseType(SPList listToCreate)
        {
            // Meeting Workspace list has to be Generic type.
            if (listToCreate.ServerTemplate == (int)MSOHandler.SPListTemplateType.DiscussionBoard)
            {
                listToCreate.BaseType = Talnelio.Common.SPS2003Handler.SPBaseType.GenericList;
            }

        }

        /// <summary>
        /// Gives the PublishingPageLayout property a fixed set of page-layout choices when the list
        /// has that property and its choices are null or empty; a list without the property is left
        /// alone.
        /// </summary>
        public virtual void UpdateAdvancedListProperties(SPList newList)
        {
            var choiceProp = newList.Properties.GetPropertyByName("PublishingPageLayout");
            if (choiceProp != null)
            {
                var choices = new List<string>
                {
                    "EnterpriseWiki.aspx,Basic Page",
                    "ProjectPage.aspx",
                    "CatalogWelcome.aspx",
                    "BlankWebPartPage.aspx",
                    "PageFromDocLayout.aspx",
                    "CatalogArticle.aspx",
                    "ErrorLayout.aspx",
                    "ArticleLeft.aspx",
                    "ArticleRight.aspx",
                    "RedirectPageLayout.aspx",
                    "WelcomeSplash.aspx",
                    "WelcomeLinks.aspx",
                    "ArticleLinks.aspx", };
                if (choices.Count > 0)
                {
                    if (choiceProp.Choices == null || choiceProp.Choices.Length == 0)
                        //do not override the choices if they are already set.
                        choiceProp.Choices = choices.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds one Property per child of the list's Fields node, filling in choices for user and
        /// lookup fields and flagging survey questions; a field that fails to convert is logged and
        /// left out, and the remaining fields are still read.
        /// </summary>
        public PropertyCollection GetPropertiesFromNode(string siteUrl, uint lcid, XmlNode xmlList)
        {

            // Fields is looked up first without a namespace and then in the SharePoint SOAP
            // namespace, so XML in either form is accepted; with neither, an empty collection is
            // returned before the list ID is read.
            XmlNode xmlFields = xmlList.SelectSingleNode("Fields") ?? xmlList.SelectSingleNode("ns:Fields", XmlNamespaceContants.SharePointSoap);
            if (xmlFields == null)
            {
                return new PropertyCollection(0);
            }
            XmlNodeList fieldsNodeList = xmlFields.ChildNodes;

            // This parse sits outside the per-field try, so an ID the Guid constructor rejects
            // throws to the caller instead of being logged.
            Guid listId = new Guid(SPSRemoteUtils.GetNodeAttr(xmlList, "ID"));
            var listUrl = SPSRemoteUtils.GetNodeAttr(xmlList, "RootFolder");
            PropertyCollection properties = new PropertyCollection();
            // Stays null until the first user field, so a list with no user fields never calls
            // GetSiteUsers.
            string[] siteUsers = null;
            for (int i = 0; i < fieldsNodeList.Count; i++)
            {
                Property prop = new Property();
                XmlNode xmlField = fieldsNodeList[i];
                prop.SetName(SPSRemoteUtils.GetNodeAttr(xmlField, "Name"), listId);
                try
                {
                    // A null result means the converter skipped this field, and it is dropped
                    // without a log entry.
                    prop = SPSRemoteUtils.FieldNodeToProperty(xmlField, prop, lcid, false);
                    if (prop == null)
                    {
                        continue;
                    }
                    // A user field's legal values are the site's users, by the login names its values give them (as
                    // 016 gives them), and the system account in both spellings the Deployer names it for an author or
                    // editor it doesn't map (059 InfoItem), read once for the list.
                    if (prop.Type == PropertyType.User)
                    {
                        prop.Choices = siteUsers = siteUsers ?? GetSiteUsers(new Site(Guid.Empty, null, siteUrl)).Select(user => user.Name).Concat(new[] { @"SharePoint\System", @"SHAREPOINT\System" }).ToArray();
                    }
                    if (prop.Type == PropertyType.Lookup || prop.Type == PropertyType.LookupMulti)
                    {
                        // Fields with a JoinColName keep the converted property with no choices
                        // loaded; only plain lookups get a dropdown.
                        if (string.IsNullOrEmpty(SPSRemoteUtils.GetNodeAttr(xmlField, "JoinColName")))
                        {
                            string l = SPSRemoteUtils.GetNodeAttr(xmlField, "List");
                            string s = SPSRemoteUtils.GetNodeAttr(xmlField, "ShowField");
                            string w = SPSRemoteUtils.GetNodeAttr(xmlField, "WebId");

                            if (l != null && s != null)
                            {
                                // None is allowed only for an optional single-value lookup, so a
                                // required field or a multi-value lookup gets no empty choice.
                                bool allowNone = !prop.Required && !(prop.Type == PropertyType.LookupMulti);
                                // "Self" names the list being read, so it is swapped for this
                                // list's own id before the choices are fetched.
                                if (string.Compare(l, "Self", true, CultureInfo.InvariantCulture) == 0)
                                {
                                    l = listId.ToString();
                                }

                                prop.Choices = GetLookupPropertyValueChoices(siteUrl, l, s, w, allowNone);
                                prop.ChoiceFormat = ChoiceFormatsEnum.Dropdown;
                            }
                            else
                            {
                                Log.WriteLine("SPRemoteHandler", "Lookup type Property '{0}' is ambiguous. List URL: '{1}'", prop.Name, listUrl);
                                // Without both a target list and a display field, the choices
                                // can't be loaded, so the field is downgraded to plain text.
                                prop.Type = PropertyType.Text;
                            }
                        }
                    }
                    // Base type 4 is SharePoint's survey list; the attribute is read again for
                    // every field, and a missing value converts to 0.
                    if (Convert.ToInt32(SPSRemoteUtils.GetNodeAttr(xmlList, "BaseType")) == 4)
                    {
                        if (xmlField.Attributes != null && xmlField.Attributes["SourceID"] != null)
                        {
                            // Checking if they are Survey Questions...
                            string sourceID = xmlField.Attributes["SourceID"].Value;
                            // A field whose SourceID equals the list id in braces, compared
                            // without case, belongs to the survey itself and counts as a question;
                            // other fields are left unchanged.
                            if (string.Compare(sourceID, "{" + listId + "}", true) == 0)
                                prop.IsSurveyQuestion = true;
                        }
                    }
                    properties.Add(prop);
                }
                catch (Exception ex)
                {
                    // prop here is the named but unconverted property, because a throwing
                    // conversion never reassigns it; the field is skipped and the loop goes on.
                    Log.WriteLine("SPRemoteHandler", "Error getting property '{0}' of List '{1}'", prop == null ? "<null property>" : prop.Name, listUrl, ex);
                }
            }
            
            return properties;
        }
    }
}
