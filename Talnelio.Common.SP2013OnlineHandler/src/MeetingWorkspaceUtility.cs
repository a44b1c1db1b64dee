/*
 * Finds a folder by name at the root of a list in a meeting workspace and returns it as a loaded
 * client-object-model list item, or null. It queries the Lists web service for the rows under the
 * list's root folder and matches their file leaf names against the requested name. Only the
 * matched item is then loaded through the ClientContext.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.SPWebServicesHelper.SPS2007ListsWs;
using ClientContextExtension = Talnelio.SP2013Online.Utils.ClientContextExtension;

namespace Talnelio.Common.SP2013OnlineHandler
{
    class MeetingWorkspaceUtility
    {
        internal static Microsoft.SharePoint.Client.ListItem GetExistingMeetingWorkspaceInstanceFolder(Microsoft.SharePoint.Client.ClientContext clientContext, Microsoft.SharePoint.Client.List spList, string listUrl, string folderName, Guid webId)
        {
            try
            {

                Lists listsWS = new Lists(listUrl, true);
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement query = xmlDoc.CreateElement("Query");
                XmlElement viewFields = xmlDoc.CreateElement("ViewFields");
                XmlElement queryOptions = xmlDoc.CreateElement("QueryOptions");
                viewFields.InnerXml = @"<FieldRef Name='Title'/>";
                // spList.RootFolder.ServerRelativeUrl and spList.Id must already be loaded on the
                // context. Reading them unloaded throws, and the catch below turns that into a
                // logged null result.
                queryOptions.InnerXml = @"<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><IncludeAllUserPermissions>FALSE</IncludeAllUserPermissions><Folder>" +
                                        spList.RootFolder.ServerRelativeUrl + "</Folder><MeetingInstanceID>-2</MeetingInstanceID>";
                var docElement = listsWS.GetListItems(spList.Id.ToString(), null, query, viewFields, null, queryOptions, webId.ToString());
                var itemNodes =
                    docElement.SelectNodes("rs:data/z:row", XmlNamespaceContants.RowSet);
                if (itemNodes == null)
                {
                    return null;
                }

                foreach (XmlNode itemNode in itemNodes)
                {
                    string fileName = SPSRemoteUtils.GetNodeAttr(itemNode, "ows_FileLeafRef");
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Strips the lookup prefix from the leaf value, so "4;#Agenda" becomes
                        // "Agenda".
                        fileName = fileName.Substring(fileName.LastIndexOf(";#") + 2);
                    }

                    // Compares ignoring case under the current culture; the first matching row
                    // wins.
                    if (string.Compare(fileName, folderName, true) == 0)
                    {
                        string spsItemId = SPSRemoteUtils.GetNodeAttr(itemNode, "ows_ID");
                        var item = spList.GetItemById(spsItemId);
                        clientContext.Load(item);
                        clientContext.Load(item, i => i.DisplayName);
                        clientContext.Load(item.ParentList.ContentTypes);
                        // One round trip loads the item, its DisplayName and the parent list's
                        // content types, so callers can read them without another query.
                        ClientContextExtension.ExecuteQueryWithIncrementalRetry(clientContext);
                        return item;
                    }
                }

                return null;

            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to retrieve the meeting instance folder in list '{0}'", listUrl, ex);
            }

            return null;
        }


    }
}
