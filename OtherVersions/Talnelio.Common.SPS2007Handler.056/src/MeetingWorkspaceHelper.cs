/*
 * Connects meeting items in a SharePoint web with meeting workspace subwebs, and imports meeting
 * items into a workspace. UpdateWorkspaceLinks finds the subweb whose stored SourceData URL
 * matches an item's encoded URL. It points the item's URL property at that subweb and uses
 * GetLiveMeetingItem and ContainsIdToken to find the workspace calendar entry tied to the item's
 * location. UpdateMeetingItemLinks writes a list URL and a "{listId} - itemId" key from one item
 * onto another, and onto the instances of a series. ImportMeetingWebs orders property bags with
 * ScoreComparer, normalizes event type and end date, and writes each bag to the workspace's
 * Meetings list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler;
using CalneNia;

internal class MeetingWorkspaceHelper
{
    #region helpers for migration
    /// <summary>
    /// Returns the first list built on the Meetings template, or null when the web has none.
    /// </summary>
    private static SPList GetCalendar(SPWeb web)
    {
        foreach (SPList lst in web.Lists)
        {
            if (lst.BaseTemplate == SPListTemplateType.Meetings)
            {
                return lst;
            }
        }
        return null;
    }


    /// <summary>
    /// Matches item names case-insensitively with the invariant culture, and only in the list's
    /// root folder. Returns the first match, or null.
    /// </summary>
    internal static SPListItem FindItemByName(SPList lst, string uid)
    {
        SPQuery query = new SPQuery();
        query.IncludeMandatoryColumns = false;
        query.IncludeAllUserPermissions = false;
        query.MeetingInstanceId = -2;
        query.Folder = lst.RootFolder;
        foreach (SPListItem item in lst.GetItems(query))
        {
            if (string.Compare(item.Name, uid, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                return item;
            }
        }
        foreach (SPListItem item in lst.GetItems(query))
        {
            if (string.Compare(item.Name, uid, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                return item;
            }
        }
        return null;
    }
    #endregion

    #region live meeting rework
    /// <summary>
    /// Works only on Events lists, and only when props holds a non-empty encoded URL. Any exception
    /// is logged and swallowed, and the method then returns whatever res held at that moment.
    /// </summary>
    internal static SPListItem UpdateWorkspaceLinks(SPList lstDestination, Dictionary<string, object> props)
    {
        SPListItem res = null;
        try
        {
            if (lstDestination.BaseTemplate == SPListTemplateType.Events)
            {
                string url = null;
                // A missing key or a value that is not a string leaves url or location null.
                if (props.ContainsKey("fldEncodedAbsUrl"))
                {
                    url = props["fldEncodedAbsUrl"] as string;

                }
                string location = null;
                if (props.ContainsKey("fldMeetingLocation"))
                {
                    location = props["fldMeetingLocation"] as string;
                }

                if (!string.IsNullOrEmpty(url))
                {
                    SPFieldUrlValue urlValue = new SPFieldUrlValue(url);
                    // Holds the ID of the subweb the returned item came from, so the finally block
                    // does not dispose that web while res still depends on it.
                    Guid parentWeb = Guid.Empty;
                    foreach (SPWeb workspaceCand in lstDestination.ParentWeb.Webs)
                    {
                        try
                        {
                            // Subwebs without SourceData are skipped. Bad XML or a bad URI throws
                            // past the inner finally to the outer catch, which ends the whole
                            // scan.
                            string strSourceData = workspaceCand.Properties["SourceData"];
                            if (string.IsNullOrEmpty(strSourceData))
                                continue;
                            SiteSourceXmlGenerator siteXmlCand = Talnelio.Common.Utils.DeserializeFromXml<SiteSourceXmlGenerator>(strSourceData);
                            Uri x = new Uri(siteXmlCand.Url);
                            Uri y = new Uri(urlValue.Url);
                            if (string.Compare(x.LocalPath, y.LocalPath, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                if (string.Compare(x.Host, y.Host, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                                {
                                    SPWeb wrkspc = workspaceCand;
                                    SPList calendar = GetCalendar(wrkspc);
                                    if (calendar == null)
                                    {
                                        // Reaches the outer catch while res is still null, so the
                                        // caller gets null.
                                        throw new DeployerException("Unable to find calendad for [{0}]", new object[] { wrkspc.Url });
                                    }
                                    // The URL is redirected to the workspace even when no matching
                                    // calendar item turns up.
                                    urlValue.Url = wrkspc.Url;
                                    urlValue.Description = wrkspc.Title;
                                    res = GetLiveMeetingItem(location, calendar);
                                    if (res != null)    // live meeting item found
                                    {
                                        parentWeb = wrkspc.ID;
                                        // EventType 0 adds the instance, so instance 5 gives
                                        // "<webUrl>?Instance_ID=5". Other event types keep the
                                        // bare web URL.
                                        if (((int)res[SPBuiltInFieldId.EventType]) == 0)
                                        {
                                            int instanceId = (int)res[SPBuiltInFieldId.InstanceID];
                                            urlValue.Url += "?Instance_ID=" + instanceId;
                                        }
                                    }
                                    // The entry changes from a string to an SPFieldUrlValue
                                    // object, so a later read with "as string" yields null.
                                    props["fldEncodedAbsUrl"] = urlValue;
                                    // The scan stops at the first path and host match, whether or
                                    // not res was found.
                                    break;
                                }
                            }


                        }
                        finally
                        {
                            // Every candidate is disposed except the one that produced res. When
                            // no item was found, parentWeb stays Guid.Empty, so the matched web is
                            // disposed too.
                            if (!workspaceCand.ID.Equals(parentWeb))
                            {
                                workspaceCand.Dispose();
                            }
                        }
                    }

                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo("unable to fix live meeting url:{0}", ex);
        }
        return res;
    }

    /// <summary>
    /// Writes into item a link to res's list and a key built from res's list and item IDs. A null
    /// item does nothing. Failures are logged with the two URLs and the exception is dropped, and
    /// item.Web is disposed at the end.
    /// </summary>
    internal static void UpdateMeetingItemLinks(SPListItem res, Dictionary<string, object> props, SPListItem item)
    {
        if (item == null)
        {
            return;
        }
        SPWeb web = null;
        try
        {
            SPList resList = res.ParentList;
            SPWeb resWeb = res.Web;
            web = item.Web;
            LogHelper.LogInfo(StringTable.zm(1309), item.Web.Url, res.Url);
            LogHelper.LogInfo(StringTable.zm(1498));
            // Example: list GUID in uppercase "B" format and item ID 7 give
            // "{GUID}_x0020_-_x0020_7". Here _x0020_ is SharePoint's encoding of a space, so the
            // value reads "{GUID} - 7".
            string luidStr = string.Format("{0}_x0020_-_x0020_{1}", resList.ID.ToString("B").ToUpperInvariant(), res.ID);
            // MakeFullUrl turns the list root folder's server-relative path into an absolute URL,
            // and the list title becomes its description.
            SPFieldUrlValue siteUrl = new SPFieldUrlValue
            {
                Url = resWeb.Site.MakeFullUrl(resList.RootFolder.ServerRelativeUrl),
                Description = resList.Title
            };
            item[StringTable.zm(1473)] = siteUrl.ToString();
            item[StringTable.zm(31412)] = luidStr;
            // The item is saved before the series pass, so its values stay even if updating
            // instances fails.
            item.Update();

            try
            {
                // A null EventType makes this cast throw, which the inner catch logs and ignores.
                if ((int)item[SPBuiltInFieldId.EventType] == 1)    // for a meeting series - prop also should be set on its instances
                {
                    LogHelper.LogInfo("FinalizeLiveMeetingItem - UpadteInstancesGlobalCalendarSourceURL");

                    string item_UID = item[SPBuiltInFieldId.UID] as string;
                    foreach (SPListItem itm in item.ParentList.Items)
                    {
                        if (itm.ID == item.ID)// master
                        {
                            continue;
                        }
                        string itemUID = (itm[SPBuiltInFieldId.UID] as string);
                        if (String.Compare(item_UID, itemUID, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                        {
                            continue;
                        }

                        itm[StringTable.zm(1473)] = siteUrl.ToString();
                        itm.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("error wile updating GlobalCalendarSourceURL prop in all series. ignore as we dont use it now. {0}", ex);
            }
        }
        catch (Exception)
        {
            LogHelper.LogInfo(StringTable.zm(31280), item.Web.Url, res.Url);
        }
        finally
        {
            if (web != null)
                web.Dispose();
        }
    }

    /// <summary>
    /// Returns null when there is no calendar or no location. Otherwise it deserializes location as
    /// XML and returns the first calendar item whose key field, the same one UpdateMeetingItemLinks
    /// writes, contains both the source list GUID and the source item ID.
    /// </summary>
    private static SPListItem GetLiveMeetingItem(string location, SPList calendar)
    {
        if (calendar == null)
        {
            LogHelper.LogInfo(StringTable.zm(31356));
            return null;
        }
        if (string.IsNullOrEmpty(location))
        {
            LogHelper.LogInfo(StringTable.zm(31318));
            return null;
        }
        LogHelper.LogInfo(StringTable.zm(31634), location);
        SPS2003FileSourceXmlGenerator fileSource = Talnelio.Common.Utils.DeserializeFromXml<SPS2003FileSourceXmlGenerator>(location);
        string spsId = fileSource.SpsId;
        Guid parentListUid = fileSource.ParentListUid;
        foreach (SPListItem itInCalendar in calendar.Items)
        {
            string roomIDInMeeting = itInCalendar[StringTable.zm(31412)] as string;
            if (string.IsNullOrEmpty(roomIDInMeeting)) continue;
            // The field is lowercased so the lowercased GUID match is case-insensitive.
            roomIDInMeeting = roomIDInMeeting.ToLowerInvariant();
            if (roomIDInMeeting.Contains(parentListUid.ToString("B").ToLowerInvariant()))
            {
                // Prefixing ";#" and rejecting a following digit keeps ID 1 from matching an entry
                // for ID 12.
                if (ContainsIdToken(roomIDInMeeting, ";#" + spsId))
                {
                    return itInCalendar;
                }
            }
        }
        return null;

    }

    /// <summary>
    /// True when token occurs in text and is not followed directly by another digit.
    /// </summary>
    private static bool ContainsIdToken(string text, string token)
    {
        int pos = text.IndexOf(token, StringComparison.Ordinal);
        while (pos >= 0)
        {
            int end = pos + token.Length;
            // Example: text ";#45;#4" with token ";#4". The first hit ends at '5', a digit, so the
            // search goes on. The second hit ends at the text's end, so the result is true.
            if (end >= text.Length || !char.IsDigit(text[end]))
            {
                return true;
            }
            // The search restarts one character past the previous hit, so overlapping occurrences
            // are still checked.
            pos = text.IndexOf(token, pos + 1, StringComparison.Ordinal);
        }
        return false;
    }
    #endregion

    #region meeting import
    /// <summary>
    /// Returns early after logging when items is null or empty, or when the web is not a meeting
    /// workspace. The caller's list is sorted in place.
    /// </summary>
    internal static void ImportMeetingWebs(List<Dictionary<string, object>> items, SPWeb web)
    {
        try
        {
            LogHelper.LogInfo(StringTable.zm(31536), web.Url);
            if (items == null || items.Count == 0)
            {
                LogHelper.LogInfo(StringTable.zm(31602), web.Url);
                return;
            }
            if (!Microsoft.SharePoint.Meetings.SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                LogHelper.LogInfo(StringTable.zm(30850), web.Url);
                return;
            }
            SPList meetingsList = null;
            // The loop does not stop early, so the last Meetings-template list wins.
            foreach (SPList lst in web.Lists)
            {
                if (lst.BaseTemplate == SPListTemplateType.Meetings)
                {
                    meetingsList = lst;
                }
            }
            RemoteDeployerStreaming deployer = new RemoteDeployerStreaming();
            items.Sort(new ScoreComparer());
            foreach (Dictionary<string, object> props in items)
            {
                try
                {
                    // A missing event type key throws, and the per-item catch logs it and moves to
                    // the next bag.
                    object eventTypeValue = props[StringTable.zm(2100)];
                    int eventType = -1;
                    if (eventTypeValue is string)
                    {
                        if (!int.TryParse(eventTypeValue as string, out eventType))
                        {
                            eventType = -1;
                        }
                    }
                    else if (eventTypeValue is int)
                    {
                        eventType = (int)eventTypeValue;
                    }
                    // Only types 0 and 1 are imported. Unparsable or other-typed values become -1
                    // and are skipped.
                    if (eventType != 0 && eventType != 1)
                    {
                        continue;
                    }
                    int expectedId;
                    object idValue;
                    props.TryGetValue(StringTable.zm(12427), out idValue);
                    // A missing or unparsable ID leaves expectedId at 0, so the first returned
                    // item is kept.
                    int.TryParse(idValue as string, out expectedId);
                    string name = props[StringTable.zm(30913)] as string;
                    LogHelper.LogInfo(StringTable.zm(30919), name, eventType);
                    if (!props.ContainsKey(StringTable.zm(6313)))
                    {
                        props.Add(StringTable.zm(6313), 0);
                    }
                    if (props.ContainsKey(StringTable.zm(6983)) && props.ContainsKey(StringTable.zm(7007)) && props.ContainsKey(StringTable.zm(30773)))
                    {
                        object endValue = props[StringTable.zm(6983)];
                        object startValue = props[StringTable.zm(7007)];
                        object durationValue = props[StringTable.zm(30773)];
                        if (endValue is DateTime && startValue is DateTime && durationValue != null)
                        {
                            DateTime endDate = (DateTime)endValue;
                            // Only end dates in year 9999 are rebuilt. The date part stays, and
                            // the time of day comes from start plus the duration in seconds.
                            if (endDate.Year == 9999)
                            {
                                DateTime startDate = (DateTime)startValue;
                                double duration = double.MinValue;
                                if (durationValue is string)
                                {
                                    // Parsing uses the current culture. Durations that are neither
                                    // string nor int leave the end date unchanged.
                                    if (!double.TryParse(durationValue as string, out duration))
                                    {
                                        duration = double.MinValue;
                                    }
                                }
                                else if (durationValue is int)
                                {
                                    duration = Convert.ToDouble((int)durationValue);
                                }
                                if (duration != double.MinValue)
                                {
                                    DateTime endTime = startDate.AddSeconds(duration);
                                    // Example: start 09:00 and duration "3600" give 10:00 on the
                                    // year-9999 date. The rebuilt value has no milliseconds and an
                                    // unspecified Kind.
                                    endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, endTime.Hour, endTime.Minute, endTime.Second);
                                    props[StringTable.zm(6983)] = endDate;
                                }
                            }
                        }
                    }
                    // For event type 0, each returned item whose ID is below the source ID is
                    // deleted and the write is repeated. Because list item IDs only grow, with
                    // expectedId 5 the items 3 and 4 are deleted and 5 is kept. Type 1 keeps the
                    // first result.
                    while (true)
                    {
                        SPListItem added = deployer.tp(meetingsList, null, 0, name, SPFileSystemObjectType.File, props, null, false, string.Empty, string.Empty, false);
                        if (eventType == 1 || added.ID >= expectedId)
                        {
                            break;
                        }
                        added.Delete();
                    }
                }
                catch (Exception ex)
                {
                    // A failing bag is logged and the loop continues with the next one.
                    LogHelper.LogInfo(StringTable.zm(30734), ex);
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(30734), ex);
        }
    }
    #endregion
}
