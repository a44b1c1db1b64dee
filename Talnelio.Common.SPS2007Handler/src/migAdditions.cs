/*
 * Rebuilds meeting workspace content during deployment and links it back to calendar items.
 * ProcessDeploymentItems sorts incoming field dictionaries by type and ID, rewrites the time of
 * year-9999 dates, and creates each entry in the workspace's meetings list through
 * RemoteDeployerStreaming, recreating items until their ID reaches the stored one. For an Events
 * list, UpdateLinkField maps a link URL onto a matching subweb, rewrites it, and returns the
 * meeting item found by FindLinkedItem. SyncItemLinks then writes the list URL and reference back
 * onto that item and disposes its web, which UpdateLinkField leaves open.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Meetings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using CalneNia;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

internal class DeploymentHelper
{
    /// <summary>
    /// Returns the first list in the web built from the Meetings template, or null when the web has
    /// none; UpdateLinkField turns that null into a DeployerException.
    /// </summary>
    private static SPList FindMeetingList(SPWeb web)
    {
        foreach (SPList list in web.Lists)
        {
            if (list.BaseTemplate == SPListTemplateType.Meetings)
            {
                return list;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans the items in the list's root folder and returns the first whose Name equals name
    /// ignoring case under the invariant culture, or null if none matches.
    /// </summary>
    internal static SPListItem FindItemByName(SPList list, string name)
    {
        SPQuery query = new SPQuery();
        query.IncludeMandatoryColumns = false;
        query.IncludeAllUserPermissions = false;
        query.MeetingInstanceId = -2;
        query.Folder = list.RootFolder;
        foreach (SPListItem item in list.GetItems(query))
        {
            if (string.Compare(item.Name, name, true, CultureInfo.InvariantCulture) == 0)
            {
                return item;
            }
        }
        foreach (SPListItem item in list.GetItems(query))
        {
            if (string.Compare(item.Name, name, true, CultureInfo.InvariantCulture) == 0)
            {
                return item;
            }
        }
        return null;
    }

    internal static SPListItem UpdateLinkField(SPList list, Dictionary<string, object> values)
    {
        SPListItem result = null;
        try
        {
            // Only Events lists are handled; for any other template, values is left untouched and
            // null is returned.
            if (list.BaseTemplate == SPListTemplateType.Events)
            {
                string urlText = null;
                if (values.ContainsKey(ResourceStrings.wd(16486)))
                {
                    urlText = values[ResourceStrings.wd(16486)] as string;
                }
                string sourceXml = null;
                if (values.ContainsKey(ResourceStrings.wd(25207)))
                {
                    sourceXml = values[ResourceStrings.wd(25207)] as string;
                }
                if (!string.IsNullOrEmpty(urlText))
                {
                    SPFieldUrlValue urlValue = new SPFieldUrlValue(urlText);
                    // Holds the ID of the subweb whose item is returned, so the finally block
                    // leaves that web open; the item still needs it, and SyncItemLinks disposes it
                    // through linkedItem.Web.
                    Guid keptWebId = Guid.Empty;
                    foreach (SPWeb subWeb in list.ParentWeb.Webs)
                    {
                        try
                        {
                            // Subwebs without this property are skipped; for the others the stored
                            // XML is deserialized to get a source URL to compare against the link.
                            string siteXml = subWeb.Properties[ResourceStrings.wd(24940)];
                            if (string.IsNullOrEmpty(siteXml))
                            {
                                continue;
                            }
                            Uri sourceUri = new Uri(Utils.DeserializeFromXml<SiteSourceXmlGenerator>(siteXml).Url);
                            Uri targetUri = new Uri(urlValue.Url);
                            // A match needs the same path and the same host, both compared
                            // ignoring case; scheme and port are not compared, so http and https
                            // forms of one address match.
                            if (string.Compare(sourceUri.LocalPath, targetUri.LocalPath, true, CultureInfo.InvariantCulture) == 0)
                            {
                                if (string.Compare(sourceUri.Host, targetUri.Host, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    SPList meetingList = FindMeetingList(subWeb);
                                    if (meetingList == null)
                                    {
                                        throw new DeployerException(ResourceStrings.wd(16488), new object[] { subWeb.Url });
                                    }
                                    // The link is rewritten to point at the subweb itself,
                                    // labelled with its title, whether or not a linked item is
                                    // found.
                                    urlValue.Url = subWeb.Url;
                                    urlValue.Description = subWeb.Title;
                                    result = FindLinkedItem(sourceXml, meetingList);
                                    if (result != null)
                                    {
                                        keptWebId = subWeb.ID;
                                        // For EventType 0 the item's InstanceID is appended after
                                        // a resource-string separator; other event types keep the
                                        // plain subweb URL.
                                        if ((int)result[SPBuiltInFieldId.EventType] == 0)
                                        {
                                            int instanceId = (int)result[SPBuiltInFieldId.InstanceID];
                                            urlValue.Url = urlValue.Url + ResourceStrings.wd(16467)
                                                + instanceId.ToString();
                                        }
                                    }
                                    // The string under this key is replaced by the SPFieldUrlValue
                                    // object, so callers reading values afterwards see that type;
                                    // the loop stops at the first matching subweb.
                                    values[ResourceStrings.wd(16486)] = urlValue;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // Each enumerated subweb is disposed here except the one holding the
                            // returned item; an exception inside the loop still disposes the
                            // current subweb before reaching the outer catch.
                            if (!subWeb.ID.Equals(keptWebId))
                            {
                                subWeb.Dispose();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged, and whatever result was set before it is returned.
            LogHelper.LogMessage(ResourceStrings.wd(16416), new object[] { ex });
        }
        return result;
    }

    /// <summary>
    /// Writes a link back from linkedItem to item: the URL of item's list root folder and a
    /// reference built from the list ID and item ID. Does nothing when linkedItem is null.
    /// </summary>
    internal static void SyncItemLinks(SPListItem item, Dictionary<string, object> values, SPListItem linkedItem)
    {
        if (linkedItem == null)
        {
            return;
        }
        SPWeb linkedWeb = null;
        try
        {
            SPList parentList = item.ParentList;
            SPWeb web = item.Web;
            // linkedWeb takes ownership of the web that UpdateLinkField left open for this item;
            // the finally block disposes it on every path past the null check.
            linkedWeb = linkedItem.Web;
            LogHelper.LogMessage(ResourceStrings.wd(16409), new object[] { linkedItem.Web.Url, item.Url });
            LogHelper.LogMessage(ResourceStrings.wd(16800), new object[0]);
            string format = ResourceStrings.wd(16739);
            // The list ID is formatted with a resource format specifier and upper-cased;
            // FindLinkedItem lowercases references before searching, so this case does not affect
            // matching there.
            string reference = string.Format(format, parentList.ID.ToString(ResourceStrings.wd(16714)).ToUpperInvariant(), item.ID);
            SPFieldUrlValue urlValue = new SPFieldUrlValue();
            urlValue.Url = web.Site.MakeFullUrl(parentList.RootFolder.ServerRelativeUrl);
            urlValue.Description = parentList.Title;
            linkedItem[ResourceStrings.wd(16863)] = urlValue.ToString();
            linkedItem[ResourceStrings.wd(16724)] = reference;
            linkedItem.Update();
            // Caught separately, so a failure while updating sibling items does not mask the
            // update already saved on linkedItem.
            try
            {
                // For EventType 1, every other item in the same list sharing linkedItem's UID,
                // compared ignoring case, gets the same URL field; the reference field is not
                // copied to them.
                if ((int)linkedItem[SPBuiltInFieldId.EventType] == 1)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(16733), new object[0]);
                    string uid = linkedItem[SPBuiltInFieldId.UID] as string;
                    foreach (SPListItem otherItem in linkedItem.ParentList.Items)
                    {
                        if (otherItem.ID == linkedItem.ID)
                        {
                            continue;
                        }
                        string otherUid = otherItem[SPBuiltInFieldId.UID] as string;
                        if (string.Compare(uid, otherUid, true, CultureInfo.InvariantCulture) == 0)
                        {
                            otherItem[ResourceStrings.wd(16863)] = urlValue.ToString();
                            otherItem.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(16663), new object[] { ex });
            }
        }
        catch (Exception)
        {
            // Logs both URLs for a failure in the main update; the exception object itself is not
            // logged.
            LogHelper.LogMessage(ResourceStrings.wd(17096), new object[] { linkedItem.Web.Url, item.Url });
        }
        finally
        {
            if (linkedWeb != null)
            {
                linkedWeb.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the first item in list whose reference field contains both the source's parent list
    /// UID and the marker plus SpsId read from sourceXml; null for a null list, empty XML or no
    /// match.
    /// </summary>
    private static SPListItem FindLinkedItem(string sourceXml, SPList list)
    {
        if (list == null)
        {
            LogHelper.LogMessage(ResourceStrings.wd(17036), new object[0]);
            return null;
        }
        if (string.IsNullOrEmpty(sourceXml))
        {
            LogHelper.LogMessage(ResourceStrings.wd(17014), new object[0]);
            return null;
        }
        LogHelper.LogMessage(ResourceStrings.wd(16938), new object[] { sourceXml });
        SPS2003FileSourceXmlGenerator source = Utils.DeserializeFromXml<SPS2003FileSourceXmlGenerator>(sourceXml);
        string spsId = source.SpsId;
        Guid parentListUid = source.ParentListUid;
        foreach (SPListItem item in list.Items)
        {
            string reference = item[ResourceStrings.wd(16724)] as string;
            if (!string.IsNullOrEmpty(reference))
            {
                // Lowercasing the reference, with the GUID also lowercased, makes the GUID check
                // case-insensitive.
                reference = reference.ToLowerInvariant();
                if (reference.Contains(parentListUid.ToString(ResourceStrings.wd(18656)).ToLowerInvariant()))
                {
                    // The item id must not be followed by another digit, so id 1 does not match the
                    // reference of item 12.
                    if (Regex.IsMatch(reference, Regex.Escape(ResourceStrings.wd(17346) + spsId) + @"(?!\d)"))
                    {
                        return item;
                    }
                }
            }
        }
        return null;
    }

    internal static void ProcessDeploymentItems(List<Dictionary<string, object>> items, SPWeb web)
    {
        try
        {
            LogHelper.LogMessage(ResourceStrings.wd(17352), new object[] { web.Url });
            // A null or empty item list, or a web that is not a meeting workspace, ends the method
            // after logging, with nothing created.
            if (items == null || items.Count == 0)
            {
                LogHelper.LogMessage(ResourceStrings.wd(17290), new object[] { web.Url });
                return;
            }
            if (!SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                LogHelper.LogMessage(ResourceStrings.wd(17242), new object[] { web.Url });
                return;
            }
            SPList meetingList = null;
            // The loop does not stop at the first match, so the last Meetings list in web.Lists is
            // the one used.
            foreach (SPList list in web.Lists)
            {
                if (list.BaseTemplate == SPListTemplateType.Meetings)
                {
                    meetingList = list;
                }
            }
            RemoteDeployerStreaming deployer = new RemoteDeployerStreaming();
            // Reorders the caller's list in place: all type 0 entries come before type 1, each
            // group in ascending target ID, so items are created in ID order.
            items.Sort(new SortKeyComparer());
            foreach (Dictionary<string, object> item in items)
            {
                try
                {
                    object typeValue = item[ResourceStrings.wd(30154)];
                    // The type may arrive as a string or an int; anything else, or an unparsable
                    // string, becomes -1, and the entry is skipped, as only types 0 and 1 are
                    // deployed.
                    int itemType = -1;
                    if (typeValue is string)
                    {
                        if (!int.TryParse(typeValue as string, out itemType))
                        {
                            itemType = -1;
                        }
                    }
                    else if (typeValue is int)
                    {
                        itemType = (int)typeValue;
                    }
                    if (itemType != 0 && itemType != 1)
                    {
                        continue;
                    }
                    int targetId;
                    object idValue;
                    // A missing or non-string ID leaves targetId at 0, so the first created item
                    // is kept.
                    item.TryGetValue(ResourceStrings.wd(17177), out idValue);
                    int.TryParse(idValue as string, out targetId);
                    string contentType = item[ResourceStrings.wd(17610)] as string;
                    LogHelper.LogMessage(ResourceStrings.wd(17636), new object[] { contentType, itemType });
                    if (!item.ContainsKey(ResourceStrings.wd(25740)))
                    {
                        item.Add(ResourceStrings.wd(25740), 0);
                    }
                    // All three keys must exist, the date and time base must be DateTime and the
                    // offset non-null. The offset in seconds is added to the time base, and the
                    // resulting hour, minute and second replace the time of a year-9999 date.
                    // Example: time base 08:00:00 with offset "3600" gives 09:00:00 on the date's
                    // own day.
                    if (item.ContainsKey(ResourceStrings.wd(25778)))
                    {
                        if (item.ContainsKey(ResourceStrings.wd(25786)))
                        {
                            if (item.ContainsKey(ResourceStrings.wd(17616)))
                            {
                                object dateValue = item[ResourceStrings.wd(25778)];
                                object timeBaseValue = item[ResourceStrings.wd(25786)];
                                object offsetValue = item[ResourceStrings.wd(17616)];
                                if (dateValue != null)
                                {
                                    if (dateValue is DateTime)
                                    {
                                        if (timeBaseValue != null)
                                        {
                                            if (timeBaseValue is DateTime)
                                            {
                                                if (offsetValue != null)
                                                {
                                                    DateTime date = (DateTime)dateValue;
                                                    if (date.Year == 9999)
                                                    {
                                                        DateTime timeBase = (DateTime)timeBaseValue;
                                                        // double.MinValue marks an offset that is neither an
                                                        // int nor a parseable string; the date then stays
                                                        // unchanged.
                                                        double seconds = double.MinValue;
                                                        if (offsetValue is string)
                                                        {
                                                            if (!double.TryParse(offsetValue as string, out seconds))
                                                            {
                                                                seconds = double.MinValue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (offsetValue is int)
                                                            {
                                                                seconds = Convert.ToDouble((int)offsetValue);
                                                            }
                                                        }
                                                        if (seconds != double.MinValue)
                                                        {
                                                            DateTime shifted = timeBase.AddSeconds(seconds);
                                                            // The rebuilt DateTime has Unspecified kind and no
                                                            // milliseconds, whatever the original date had.
                                                            date = new DateTime(date.Year, date.Month
                                                                , date.Day, shifted.Hour, shifted.Minute, shifted.Second);
                                                            item[ResourceStrings.wd(25778)] = date;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Type 0 items are created and deleted until the new item's ID reaches
                    // targetId; type 1 keeps the first item created. Example: targetId 5 with next
                    // list IDs 3, 4, 5 deletes 3 and 4 and keeps 5.
                    while (true)
                    {
                        SPListItem created = deployer.qb(meetingList, null, 0
                            , contentType, SPFileSystemObjectType.File, item, null, false
                            , string.Empty, string.Empty, false);
                        if (itemType == 1 || created.ID >= targetId)
                        {
                            break;
                        }
                        created.Delete();
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one entry is logged and the loop moves on to the next entry.
                    LogHelper.LogMessage(ResourceStrings.wd(17625), new object[] { ex });
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogMessage(ResourceStrings.wd(17625), new object[] { ex });
        }
    }
}

/// <summary>
/// Orders deployment entries by a long key combining type and target ID, for
/// ProcessDeploymentItems.
/// </summary>
internal class SortKeyComparer : IComparer<Dictionary<string, object>>
{
    public int Compare(Dictionary<string, object> x
        , Dictionary<string, object> y)
    {
        return GetSortKey(x).CompareTo(GetSortKey(y));
    }

    private long GetSortKey(Dictionary<string, object> values)
    {
        // Entries without the type key get key 0 and no ID part, so they sort with type 0 entries
        // whose ID is 0.
        int key = 0;
        if (!values.ContainsKey(ResourceStrings.wd(30154)))
        {
            return key;
        }
        object typeValue = values[ResourceStrings.wd(30154)];
        if (typeValue is string)
        {
            int.TryParse(typeValue as string, out key);
        }
        else
        {
            if (typeValue is int)
            {
                key = (int)typeValue;
            }
            else
            {
                // Other types go through Convert.ToInt32; a conversion failure is swallowed and
                // key stays 0.
                try
                {
                    key = Convert.ToInt32(typeValue);
                }
                catch
                {
                }
            }
        }
        // Multiplying by a long keeps the product from overflowing int. Type 1 with ID 7 gives
        // 200000007, and type 0 with ID 12 gives 12, so types stay apart while IDs are below
        // 200000000.
        long sortKey = key * 200000000L;
        if (!values.ContainsKey(ResourceStrings.wd(17177)))
        {
            return sortKey;
        }
        object idValue = values[ResourceStrings.wd(17177)];
        int id = 0;
        // An ID that is neither a string nor an int, or a string that does not parse, adds 0.
        if (idValue is string)
        {
            int.TryParse(idValue as string, out id);
        }
        else
        {
            if (idValue is int)
            {
                id = (int)idValue;
            }
        }
        sortKey += id;
        return sortKey;
    }
}
