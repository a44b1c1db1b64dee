/*
 * Adjusts list content types on SharePoint through the client object model and resolves Active
 * Directory domain information for the remote service. Each content-type method opens an
 * authenticated ClientContext for the site and loads the list and its content types in batched
 * queries. It then queues changes (field link Hidden and Required flags, or the root folder's
 * content type order) and commits them with a further ExecuteQueryWithIncrementalRetry. The domain
 * methods run inside UserImpersonation when a user name and password are available, and they fall
 * back to the local computer's domain controller information when no domain is given or it cannot
 * be resolved. Content-type failures are logged and swallowed, while domain controller and AD
 * reachability failures are logged and rethrown as FaultException<ExceptionDetail> for service
 * callers.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Talnelio.Common;
using Talnelio.Common.ActiveDirectory;
using Talnelio.Common.Net3;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.O365.SandboxedContracts;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.SP2013Online.Utils;
using Field = Microsoft.SharePoint.Client.Field;
using File = System.IO.File;
using List = Microsoft.SharePoint.Client.List;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using Web = Microsoft.SharePoint.Client.Web;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Copies Hidden and Required from each SPFieldData onto the field link of the named
        /// content type in the list identified by strListName. Fields that are read-only, or hidden
        /// members of the "_Hidden" group, are left unchanged.
        /// </summary>
        private static void UpdatePropertyOfDefaultField(string siteUrl, string strListName, string contentTypeName, IEnumerable<SPFieldData> listFields)
        {
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException("listParentUrl");
                }
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                if (clientContext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                // strListName must parse as a Guid. Any other value makes new Guid throw
                // FormatException, which the outer catch logs.
                List list = clientContext.Web.Lists.GetById(new Guid(strListName));
                clientContext.Load(list);
                clientContext.ExecuteQueryWithIncrementalRetry();
                Microsoft.SharePoint.Client.ContentType contentType = list.ContentTypes.GetByName(contentTypeName);
                FieldCollection fieldCollection = contentType.Fields;
                FieldLinkCollection fieldLinkCollection = contentType.FieldLinks;
                // The content type, its Fields and its FieldLinks are loaded together, so one
                // round trip fetches everything the loop below reads.
                clientContext.Load(contentType);
                clientContext.Load(fieldCollection);
                clientContext.Load(fieldLinkCollection);
                clientContext.ExecuteQueryWithIncrementalRetry();
                // The collections are copied into lists so the LINQ lookups below run in memory
                // against the loaded data and issue no further queries.
                List<Field> allFields = new List<Field>();
                List<FieldLink> allFieldLinks = new List<FieldLink>();
                foreach (Field field in fieldCollection)
                {
                    allFields.Add(field);
                }
                foreach (FieldLink fieldLink in fieldLinkCollection)
                {
                    allFieldLinks.Add(fieldLink);
                }

                foreach (var listField in listFields)
                {
                    // Spaces are encoded the way SharePoint stores them in internal names, so "Due
                    // Date" becomes "Due_x0020_Date". A field also matches when its Title equals
                    // this encoded name.
                    string internalName = listField.InternalName;
                    if (listField.InternalName.Contains(" "))
                    {
                        internalName = internalName.Replace(" ", "_x0020_");
                    }
                    if (allFields.Any(field => field.InternalName == internalName
                                                || field.Title == internalName))
                    {
                        var fieldObj = allFields.FirstOrDefault(field => field.InternalName == internalName
                                                || field.Title == internalName);
                        if (fieldObj != null)
                        {
                            try
                            {
                                // The field link is found by the matched field's StaticName, but
                                // the eligibility test below looks the field up again by the
                                // SPFieldData Title.
                                var fieldName = fieldObj.StaticName;
                                // If no field has that Title, readField is null and the next check
                                // throws. The empty catch below swallows the exception and the
                                // loop moves on to the next field.
                                var readField = allFields.FirstOrDefault(field => field.Title == listField.Title);
                                // A field qualifies when it is writable. A field in the "_Hidden"
                                // group must also not be hidden. For example, a read-only field is
                                // skipped, and a "_Hidden" group field with Hidden=true is
                                // skipped.
                                if ((!readField.Group.Equals("_Hidden") && !readField.ReadOnlyField)
                                    || ((readField.Group.Equals("_Hidden") && !readField.ReadOnlyField && !readField.Hidden)))
                                {
                                    if (allFieldLinks.Any(fieldLink => fieldLink.Name == fieldName))
                                    {
                                        var fl = allFieldLinks.FirstOrDefault(fieldLink => fieldLink.Name == fieldName);
                                        fl.Hidden = listField.Hidden;
                                        fl.Required = listField.Required;
                                        // Update(false) saves only this content type. Each changed
                                        // link gets its own query, so a failure on a later field
                                        // leaves the earlier updates already committed.
                                        contentType.Update(false);
                                        clientContext.ExecuteQueryWithIncrementalRetry();

                                    }
                                }
                            }
                            catch
                            {

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-field block, such as a bad list id or a missing web,
                // are only logged, and the caller gets no signal that nothing changed.
                Logging.LogWriteLine("Failed to update property of fields in content type: '{0}' for site: '{1}' list: '{2}'", contentTypeName, siteUrl, strListName, ex);
            }
        }

        /// <summary>
        /// Arrange some content types order
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listId"></param>
        /// <param name="orderOfContentType"></param>
        public void ArrangeContentTypeOrder(string siteUrl,
            Guid listId, List<string> orderOfContentType, Dictionary<string, string> renamedCT)
        {
            // Declared outside the try so the catch can put the list title in the log message when
            // it is available.
            List list = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException("siteUrl");
                }
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                if (clientContext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                list = clientContext.Web.Lists.GetById(listId);
                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", listId));
                }
                clientContext.Load(list);
                ContentTypeCollection ctc = list.ContentTypes;
                clientContext.Load(ctc);
                clientContext.ExecuteQueryWithIncrementalRetry();
                // The root folder is not loaded. It is only written to, and the client model
                // queues the property set without needing its current values.
                Microsoft.SharePoint.Client.Folder rootFolder = list.RootFolder;
                List<ContentTypeId> inOrder = new List<ContentTypeId>();
                // Each requested name is first mapped through renamedCT (old name to new name), so
                // an order written with original names still matches. Names not found are dropped.
                // Example: order ["A","B"], renamedCT {"B":"B2"} and a list holding A and B2 gives
                // [A.Id, B2.Id].
                for (int i = 0; i < (orderOfContentType.Count); i++)
                {
                    string contentTypeName = orderOfContentType[i];
                    if (renamedCT != null && renamedCT.Count > 0)
                    {
                        string renamedContentTypeName;
                        if (renamedCT.TryGetValue(contentTypeName, out renamedContentTypeName))
                        {
                            contentTypeName = renamedContentTypeName;
                        }
                    }
                    // Matching is by exact, case-sensitive Name against the content types loaded
                    // above.
                    Microsoft.SharePoint.Client.ContentType contentType = ctc.FirstOrDefault(ct => ct.Name == contentTypeName); 
                    if (contentType != null)
                    {
                        inOrder.Add(contentType.Id);
                    }
                }
                // The collected ids become the folder's unique content type order and are
                // committed by the single query that follows.
                rootFolder.UniqueContentTypeOrder = inOrder;
                rootFolder.Update();
                clientContext.ExecuteQueryWithIncrementalRetry();

            }
            catch (Exception ex)
            {
                // list is assigned before any query runs, so its Title may not be loaded when an
                // early query fails; the fallback message covers a null list or an unloaded Title.
                if (list != null && list.IsPropertyAvailable("Title"))
                {
                    Logging.LogWriteLine("Failed to order fields in content type for list: '{0}'", list.Title, ex);
                }
                else
                {
                    Logging.LogWriteLine("Failed to order fields in content type for list.", ex);
                }
            }
        }

        /// <summary>
        /// Get Cached Domain List
        /// </summary>
        /// <param name="domainList"></param>
        /// <returns></returns>
        public string[] GetCachedDomainsList(string[] domainList)
        {
            // Delegates directly to ADServices and adds no caching or filtering here.
            return ADServices.GetCachedDomainsList(domainList);
        }

        /// <summary>
        /// Get TrustedDomain List for SharePoint target.
        /// </summary>
        /// <param name="readDomainRequest"></param>
        /// <returns></returns>
        public ReadDomainListResponse GetTrustedDomainListForSharePoint(ReadDomainListRequest readDomainRequest)
        {
            // Impersonates using the global credentials and the request's DomainName only when
            // both the user name and the password are set. Otherwise the lookup runs as the
            // service's own identity.
            using (var userImpersonation = new UserImpersonation())
            {
                if (!string.IsNullOrEmpty(NetworkConfig.GlobalCredentials.UserName) && !string.IsNullOrEmpty(NetworkConfig.GlobalCredentials.Password))
                {
                    userImpersonation.ImpersonateUser(readDomainRequest.DomainName, NetworkConfig.GlobalCredentials.UserName, NetworkConfig.GlobalCredentials.Password);
                }

                // GetValidDomainName opens its own nested impersonation and may fall back to the
                // local computer's domain, so the trusts read can belong to a different domain
                // than the one requested.
                var domainList = ADReadManager.GetTrustedDomains(GetValidDomainName(readDomainRequest));
                if (domainList == null)
                {
                    // A null result gives a response whose DomainList is left unset instead of an
                    // error.
                    return new ReadDomainListResponse();
                }

                var sb = new StringBuilder();
                foreach (var domain in domainList)
                {
                    // Only the domain key and its trust type are logged, one line per domain.
                    sb.AppendLine("Domain: " + domain.Key + " Trust Type: " + domain.Value.TrustType);
                }

                SPSContentsManagerBase.LogWriteLine("Eligible trusted domains read from target: '{0}'", sb.ToString());

                return new ReadDomainListResponse { DomainList = domainList.Values };
            }
        }

        /// <summary>
        /// GetValidDomainName
        /// </summary>
        /// <param name="readDomainRequest"></param>
        /// <returns></returns>
        private string GetValidDomainName(ReadDomainListRequest readDomainRequest)
        {
            // The request's name is checked against the current forest first, and a
            // case-insensitive match returns the request's own spelling. Next, Domain.GetDomain is
            // tried, which returns the name as the directory reports it. If both fail, or
            // DomainName is empty, the local computer's domain is used.
            if (!string.IsNullOrEmpty(readDomainRequest.DomainName))
            {
                using (var userImpersonation = new UserImpersonation())
                {
                    var userName = readDomainRequest.UserName;
                    var password = readDomainRequest.Password;
                    // Request credentials are preferred, each filled from the global credentials
                    // when empty. For example, a request user with a blank password is paired with
                    // the global password.
                    if (string.IsNullOrEmpty(userName))
                    {
                        userName = NetworkConfig.GlobalCredentials.UserName;
                    }
                    if (string.IsNullOrEmpty(password))
                    {
                        password = NetworkConfig.GlobalCredentials.Password;
                    }
                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        userImpersonation.ImpersonateUser(readDomainRequest.DomainName, userName, password);
                    }

                    // Errors here are ignored so the next resolution step can still run.
                    try
                    {
                        var domains = Forest.GetCurrentForest()
                            .Domains;
                        foreach (Domain domain in domains)
                        {
                            if (string.Compare(domain.Name, readDomainRequest.DomainName,
                                StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                return readDomainRequest.DomainName;
                            }
                        }
                    }
                    catch
                    {
                        //ignore it
                    }

                    try
                    {
                        var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain,
                        readDomainRequest.DomainName));

                        return domain.Name;
                    }
                    catch
                    {
                        //ignore it
                    }
                }
            }
            // This call can throw FaultException when the local domain controller lookup fails, so
            // this method is not exception-free.
            return GetDomainControllerInfoOfLocalComputer().DomainName;
        }

        /// <summary>
        /// Get Valid Domain Name For Domain
        /// </summary>
        /// <param name="inDomainName"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public string GetValidNameForDomain(string inDomainName, string userName, string password)
        {
            return ADServices.GetValidNameForDomain(inDomainName, userName, password);
        }

        /// <summary>
        /// Tries "localhost" first, then retries with Environment.MachineName after any exception.
        /// A failure of the retry is handled by the outer catch.
        /// </summary>
        public DomainControllerInfo GetDomainControllerInfoOfLocalComputer()
        {
            try
            {
                SPSContentsManagerBase.LogWriteLine("Trying to get Domain Controller Info from Local Computer");

                string machineName = "localhost";
                DomainControllerInfo dci;

                try
                {
                    dci = ADReadManager.GetDomainControllerInfo(machineName);
                }
                catch (Exception ex)
                {
                    SPSContentsManagerBase.LogWriteLine(
                        "Failed to retrieve DCI with ComputerName '{0}'. Retrying with '{1}'", machineName,
                        Environment.MachineName, ex);
                    machineName = Environment.MachineName;
                    if (string.IsNullOrEmpty(machineName))
                    {
                        throw new SPS2003HandlerException("Environment.MachineName is invalid");
                    }
                    dci = ADReadManager.GetDomainControllerInfo(machineName);
                }

                // A null result becomes an exception, so callers receive either a usable
                // DomainControllerInfo or a fault.
                if (dci == null)
                {
                    throw new SPS2003HandlerException("Invalid Domain Controller Information was returned for '{0}'",
                        machineName);
                }

                SPSContentsManagerBase.LogWriteLine(
                    "Succeed to obtain Domain Controller Informations from '{0}' - Domain Name is: '{1}'", machineName,
                    dci.DomainName ?? "<NULL>");
                return dci;
            }
            catch (Exception e)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to get GetDomainControllerInfoOfLocalComputer", e);
                // The error is logged, then wrapped so a service client receives the exception
                // details and message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Returns whether the domain can be accessed with the given credentials. An empty
        /// srcDomain is resolved to the local computer's domain.
        /// </summary>
        public bool IsAdReachable(string username, string password, string srcDomain)
        {
            try
            {
                using (var userImpersonation = new UserImpersonation())
                {
                    // Impersonation happens only when both the user name and the password are
                    // supplied. Otherwise the check runs as the service's own identity.
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        userImpersonation.ImpersonateUser(srcDomain, username, password);
                    }

                    if (string.IsNullOrEmpty(srcDomain))
                    {
                        var dci = GetDomainControllerInfoOfLocalComputer();
                        if (dci == null)
                        {
                            return false;
                        }

                        srcDomain = dci.DomainName;
                    }

                    try
                    {
                        return ADServices.CheckPermissionsThread(
                            new DirectoryEntry(string.Format("LDAP://{0}", srcDomain))
                        );
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached by failures outside the permission check, such as impersonation or the
                // domain controller lookup. srcDomain may already hold the resolved local name.
                SPSContentsManagerBase.LogWriteLine(
                    "Failed to connect to Domain '{0}'. Check that the account running Remote Service has sufficient privilege to access the domain.",
                    srcDomain, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
    }
}
