/*
 * Looks up SharePoint lists and items, and relinks meeting workspace events to their source items.
 * ResolveLinkedItem matches a workspace link in an event's columns to a child web by the site
 * source URL stored on that web, rewrites the link to point at the web, and finds the series item
 * there through FindSeriesItem and ContainsWholeId. UpdateLinkedEvents writes a back-reference to
 * a source item onto such a target item and onto its siblings that share the same UID.
 * ProcessMeetingWorkspace replays sorted event entries into a workspace's Meetings list,
 * normalising event type, end time and item ID on the way. Most failures are caught and logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Meetings;

internal class SharePointLookups
{
    /// <summary>
    /// Returns the first list built on the Meetings template, or null when the web has none.
    /// </summary>
    private static SPList FindMeetingsList(SPWeb web)
    {
        foreach (SPList list in web.Lists)
        {
            if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.Meetings)
                return list;
        }

        return null;
    }

    internal static SPListItem FindItemByName(SPList list, string name)
    {
        // The query is limited to the root folder and leaves out mandatory columns and per-user
        // permissions. Names are matched case-insensitively with the invariant culture, and null
        // is returned when nothing matches.
        SPQuery query = new SPQuery
        {
            IncludeMandatoryColumns = false,
            IncludeAllUserPermissions = false,
            MeetingInstanceId = -2,
            Folder = list.RootFolder
        };

        foreach (SPListItem item in list.GetItems(query))
        {
            if (string.Compare(item.Name, name, true, CultureInfo.InvariantCulture) == 0)
                return item;
        }

        foreach (SPListItem item in list.GetItems(query))
        {
            if (string.Compare(item.Name, name, true, CultureInfo.InvariantCulture) == 0)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Only Events lists are handled; any other list returns null and leaves columns untouched. On
    /// a match, the zm(19814) entry in columns is replaced with an SPFieldUrlValue pointing at the
    /// child web, even when no series item is found there. Exceptions are logged rather than
    /// thrown, including the DeploymentException raised for a matching web that has no Meetings
    /// list.
    /// </summary>
    internal static SPListItem ResolveLinkedItem(SPList list, Dictionary<string, object> columns)
    {
        SPListItem linkedItem = null;
        try
        {
            if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.Events)
            {
                string workspaceLink = null;
                if (columns.ContainsKey(StringTable.zm(19814)))
                    workspaceLink = columns[StringTable.zm(19814)] as string;

                string sourceXml = null;
                if (columns.ContainsKey(StringTable.zm(21413)))
                    sourceXml = columns[StringTable.zm(21413)] as string;

                if (!string.IsNullOrEmpty(workspaceLink))
                {
                    SPFieldUrlValue linkValue = new SPFieldUrlValue(workspaceLink);
                    Guid keptWebId = Guid.Empty;
                    // Each child web is disposed in the finally block unless it holds the returned
                    // item, which keeps that item's web open for the caller.
                    foreach (SPWeb subWeb in list.ParentWeb.Webs)
                    {
                        try
                        {
                            // Webs without the zm(27824) property are skipped; the property holds
                            // XML whose Url is compared against the link.
                            string siteSource = subWeb.Properties[StringTable.zm(27824)];
                            if (string.IsNullOrEmpty(siteSource))
                                continue;

                            Uri sourceUri = new Uri(Talnelio.Common.Utils.DeserializeFromXml<CalneNia.SiteSourceXmlGenerator>(siteSource).Url);
                            Uri linkUri = new Uri(linkValue.Url);
                            // Only host and local path are compared, ignoring case, so query
                            // strings, ports and schemes do not affect the match.
                            if (string.Compare(sourceUri.LocalPath, linkUri.LocalPath, true, CultureInfo.InvariantCulture) == 0 &&
                                string.Compare(sourceUri.Host, linkUri.Host, true, CultureInfo.InvariantCulture) == 0)
                            {
                                SPList meetingsList = FindMeetingsList(subWeb);
                                if (meetingsList == null)
                                    throw new DeploymentException(StringTable.zm(19820), new object[] { subWeb.Url });

                                linkValue.Url = subWeb.Url;
                                linkValue.Description = subWeb.Title;
                                linkedItem = FindSeriesItem(sourceXml, meetingsList);
                                if (linkedItem != null)
                                {
                                    keptWebId = subWeb.ID;
                                    // When the found item has event type 0, zm(19633) and its
                                    // instance ID are appended to the web URL; other event types
                                    // keep the plain web URL.
                                    if ((int)linkedItem[SPBuiltInFieldId.EventType] == 0)
                                    {
                                        int instanceId = (int)linkedItem[SPBuiltInFieldId.InstanceID];
                                        linkValue.Url = linkValue.Url + StringTable.zm(19633) + instanceId.ToString();
                                    }
                                }

                                columns[StringTable.zm(19814)] = linkValue;
                                break;
                            }
                        }
                        finally
                        {
                            if (!subWeb.ID.Equals(keptWebId))
                                subWeb.Dispose();
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogHelper.LogInfo(StringTable.zm(19620), new object[] { e });
        }

        return linkedItem;
    }

    /// <summary>
    /// A null target does nothing. Otherwise the target gets a link to the source list, with the
    /// list's full URL and its title, plus a reference built from the upper-case list ID and the
    /// source item ID. The target is saved before any sibling is touched.
    /// </summary>
    internal static void UpdateLinkedEvents(SPListItem sourceItem, Dictionary<string, object> columns, SPListItem targetItem)
    {
        if (targetItem == null)
            return;

        SPWeb targetWeb = null;
        try
        {
            SPList sourceList = sourceItem.ParentList;
            SPWeb sourceWeb = sourceItem.Web;
            targetWeb = targetItem.Web;
            LogHelper.LogInfo(StringTable.zm(19504), new object[] { targetItem.Web.Url, sourceItem.Url });
            LogHelper.LogInfo(StringTable.zm(19570), new object[0]);

            string itemReference = string.Format(StringTable.zm(19689),
                sourceList.ID.ToString(StringTable.zm(19506)).ToUpperInvariant(), sourceItem.ID);

            SPFieldUrlValue listLink = new SPFieldUrlValue
            {
                Url = sourceWeb.Site.MakeFullUrl(sourceList.RootFolder.ServerRelativeUrl),
                Description = sourceList.Title
            };

            targetItem[StringTable.zm(19682)] = listLink.ToString();
            targetItem[StringTable.zm(19707)] = itemReference;
            targetItem.Update();

            // The sibling update has its own try, so a failure there is logged without affecting
            // the target already saved.
            try
            {
                // For event type 1, every other item in the target's list whose UID matches,
                // ignoring case, receives the same list link; the reference column is written on
                // the target only.
                if ((int)targetItem[SPBuiltInFieldId.EventType] == 1)
                {
                    LogHelper.LogInfo(StringTable.zm(13247), new object[0]);
                    string uid = targetItem[SPBuiltInFieldId.UID] as string;
                    foreach (SPListItem other in targetItem.ParentList.Items)
                    {
                        if (other.ID == targetItem.ID)
                            continue;

                        string otherUid = other[SPBuiltInFieldId.UID] as string;
                        if (string.Compare(uid, otherUid, true, CultureInfo.InvariantCulture) == 0)
                        {
                            other[StringTable.zm(19682)] = listLink.ToString();
                            other.Update();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(StringTable.zm(13301), new object[] { e });
            }
        }
        catch (Exception)
        {
            LogHelper.LogInfo(StringTable.zm(13260), new object[] { targetItem.Web.Url, sourceItem.Url });
        }
        finally
        {
            // targetWeb comes from targetItem.Web and is disposed here whether or not the updates
            // succeeded.
            if (targetWeb != null)
                targetWeb.Dispose();
        }
    }

    /// <summary>
    /// Returns null, after logging, when the list is missing or the source XML is empty. Otherwise
    /// the XML supplies the SPS id and the parent list GUID that an item's reference value must
    /// contain.
    /// </summary>
    private static SPListItem FindSeriesItem(string sourceXml, SPList list)
    {
        if (list == null)
        {
            LogHelper.LogInfo(StringTable.zm(13056), new object[0]);
            return null;
        }

        if (string.IsNullOrEmpty(sourceXml))
        {
            LogHelper.LogInfo(StringTable.zm(13142), new object[0]);
            return null;
        }

        LogHelper.LogInfo(StringTable.zm(12970), new object[] { sourceXml });

        CalneNia.SPS2003FileSourceXmlGenerator source =
            Talnelio.Common.Utils.DeserializeFromXml<CalneNia.SPS2003FileSourceXmlGenerator>(sourceXml);
        string spsId = source.SpsId;
        Guid parentListId = source.ParentListUid;

        SPListItem found = null;
        // This returns the first item whose reference holds both the parent list id and the
        // prefixed item id. The item id must not be followed by another letter or digit.
        foreach (SPListItem item in list.Items)
        {
            string reference = item[StringTable.zm(19707)] as string;
            if (string.IsNullOrEmpty(reference))
                continue;

            // Lower-casing both the reference and the formatted GUID makes the GUID test
            // case-insensitive.
            reference = reference.ToLowerInvariant();
            if (reference.Contains(parentListId.ToString(StringTable.zm(18148)).ToLowerInvariant()) &&
                ContainsWholeId(reference, StringTable.zm(12994) + spsId))
            {
                found = item;
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// Runs an ordinal search that accepts a hit only when it ends the text or is followed by a
    /// non-alphanumeric character, and otherwise retries from the next position. Example: for text
    /// "=123 =12" and value "=12", the hit at 0 is followed by '3' and rejected, while the hit at 5
    /// ends the text, so the method returns true.
    /// </summary>
    private static bool ContainsWholeId(string text, string value)
    {
        int index = text.IndexOf(value, StringComparison.Ordinal);
        while (index >= 0)
        {
            int end = index + value.Length;
            if (end == text.Length || !char.IsLetterOrDigit(text[end]))
                return true;
            index = text.IndexOf(value, index + 1, StringComparison.Ordinal);
        }
        return false;
    }

    /// <summary>
    /// Only logging happens when items is null or empty, or when the web is not a meeting
    /// workspace.
    /// </summary>
    internal static void ProcessMeetingWorkspace(List<Dictionary<string, object>> items, SPWeb web)
    {
        try
        {
            LogHelper.LogInfo(StringTable.zm(13004), new object[] { web.Url });

            if (items == null || items.Count == 0)
            {
                LogHelper.LogInfo(StringTable.zm(12810), new object[] { web.Url });
                return;
            }

            if (!SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                LogHelper.LogInfo(StringTable.zm(12730), new object[] { web.Url });
                return;
            }

            SPList meetingsList = null;
            // Unlike FindMeetingsList, this loop keeps the last Meetings list found rather than
            // the first.
            foreach (SPList list in web.Lists)
            {
                if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.Meetings)
                    meetingsList = list;
            }

            Talnelio.Common.SPS2007Handler.RemoteDeployerStreaming deployer = new Talnelio.Common.SPS2007Handler.RemoteDeployerStreaming();
            // The list passed in is sorted in place, so the caller's list order changes.
            items.Sort(new DictionaryValueComparer());

            foreach (Dictionary<string, object> entry in items)
            {
                // Each entry has its own try, so a failing entry is logged and the remaining
                // entries still run.
                try
                {
                    // The event type may arrive as a string or an int. Anything unparsable or of
                    // another type becomes -1, and only types 0 and 1 are processed.
                    object typeValue = entry[StringTable.zm(16840)];
                    int eventType = -1;
                    if (typeValue is string)
                    {
                        if (!int.TryParse(typeValue as string, out eventType))
                            eventType = -1;
                    }
                    else if (typeValue is int)
                    {
                        eventType = (int)typeValue;
                    }

                    if (eventType != 0 && eventType != 1)
                        continue;

                    int targetId;
                    object idValue;
                    entry.TryGetValue(StringTable.zm(31153), out idValue);
                    // A missing or non-string ID leaves targetId at 0.
                    int.TryParse(idValue as string, out targetId);

                    string url = entry[StringTable.zm(12749)] as string;
                    LogHelper.LogInfo(StringTable.zm(12795), new object[] { url, eventType });

                    if (!entry.ContainsKey(StringTable.zm(21075)))
                        entry.Add(StringTable.zm(21075), 0);

                    if (entry.ContainsKey(StringTable.zm(21093)) &&
                        entry.ContainsKey(StringTable.zm(21101)) &&
                        entry.ContainsKey(StringTable.zm(12599)))
                    {
                        object endValue = entry[StringTable.zm(21093)];
                        object startValue = entry[StringTable.zm(21101)];
                        object durationValue = entry[StringTable.zm(12599)];

                        if (endValue != null && endValue is DateTime &&
                            startValue != null && startValue is DateTime &&
                            durationValue != null)
                        {
                            DateTime endDate = (DateTime)endValue;
                            // For an end date in year 9999, the date part is kept and the time is
                            // replaced by start plus duration. Example: a start of 09:00:00 with a
                            // duration of "5400" gives an end of 10:30:00 on the same 9999 date. A
                            // duration that is neither a parsable string nor an int leaves the end
                            // date unchanged.
                            if (endDate.Year == 9999)
                            {
                                DateTime startDate = (DateTime)startValue;
                                double seconds = double.MinValue;
                                if (durationValue is string)
                                {
                                    if (!double.TryParse(durationValue as string, out seconds))
                                        seconds = double.MinValue;
                                }
                                else if (durationValue is int)
                                {
                                    seconds = Convert.ToDouble((int)durationValue);
                                }

                                if (seconds != double.MinValue)
                                {
                                    DateTime finish = startDate.AddSeconds(seconds);
                                    endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, finish.Hour, finish.Minute, finish.Second);
                                    entry[StringTable.zm(21093)] = endDate;
                                }
                            }
                        }
                    }

                    // For event type 1, the first item returned by deployer.tp is kept. For type
                    // 0, any returned item with an ID below targetId is deleted and the call
                    // repeats. For example, with targetId 7 and calls returning IDs 5, 6 and 7,
                    // the first two are deleted. A targetId of 0 keeps the first item.
                    while (true)
                    {
                        SPListItem created = deployer.tp(meetingsList, null, 0, url, SPFileSystemObjectType.File, entry, null, false, string.Empty, string.Empty, false);
                        if (eventType == 1)
                            break;
                        if (created.ID >= targetId)
                            break;
                        created.Delete();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo(StringTable.zm(12606), new object[] { e });
                }
            }
        }
        catch (Exception e)
        {
            LogHelper.LogInfo(StringTable.zm(12606), new object[] { e });
        }
    }
}
