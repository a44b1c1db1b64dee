/*
 * Links imported calendar events to meeting workspaces and recreates meeting records in a
 * workspace's calendar. SyncListItemFromSettings finds the child web whose stored connection
 * settings point at an event's URL, looks up the matching item in that web's meetings list and
 * rewrites the URL property; UpdateRelatedItems then stamps that found item with a reference back
 * to the source event list. ImportListRecords separately replays property dictionaries, in sorted
 * order, into a meeting workspace's calendar. SyncListItemFromSettings, UpdateRelatedItems and
 * ImportListRecords log and swallow exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using CalneNia;

internal class ListItemOperations
{
    /// <summary>
    /// Returns the first list built on the Meetings template, or null when the web has none;
    /// callers decide whether null is an error.
    /// </summary>
    private static SPList FindMeetingsList(SPWeb Web)
    {
        foreach (SPList Ls in Web.Lists)
        {
            if (Ls.BaseTemplate == SPListTemplateType.Meetings)
            {
                return Ls;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares item names case-insensitively under the invariant culture and returns the first
    /// match, or null; the query is limited to the list's root folder.
    /// </summary>
    internal static SPListItem FindItemByName(SPList List, string sFilename)
    {
        SPQuery oQuery1 = new SPQuery();
        {
            oQuery1.IncludeMandatoryColumns = false;
            oQuery1.IncludeAllUserPermissions = false;
            oQuery1.MeetingInstanceId = -2;
            oQuery1.Folder = List.RootFolder;
        }

        foreach (SPListItem Item in List.GetItems(oQuery1))
            if (string.Compare(Item.Name, sFilename, true, CultureInfo.InvariantCulture) == 0)
            {
                return Item;
            }

        foreach (SPListItem Item in List.GetItems(oQuery1))
            if (string.Compare(Item.Name, sFilename, true, CultureInfo.InvariantCulture) == 0)
            {
                return Item;
            }

        return null;
    }


    /// <summary>
    /// Only Events lists are handled; for any other template, or when no URL is given, the method
    /// returns null and Properties is left unchanged. A matching web with no matching item still
    /// gets URL rewritten while null is returned.
    /// </summary>
    internal static SPListItem SyncListItemFromSettings(SPList DestinationList, Dictionary<string, object> Properties)
    {
        SPListItem newItem = null;

        try
        {
            if (DestinationList.BaseTemplate == SPListTemplateType.Events)
            {
                // EventId holds the XML that FindItemByInstance parses; a missing or non-string
                // value leaves it null, which makes that lookup return null.
                string InstanceIdentifier = null;
                if (Properties.ContainsKey("EventId"))
                {
                    InstanceIdentifier = Properties["EventId"] as string;
                }


                string sFileURL = null;
                if (Properties.ContainsKey("URL"))
                {
                    sFileURL = Properties["URL"] as string;
                }

                SPFieldUrlValue pFile = null;
                if (!string.IsNullOrEmpty(sFileURL))
                {
                    // pFile starts from the raw URL; on a match its Url and Description are
                    // replaced by the matched web's own URL and title.
                    pFile = new SPFieldUrlValue(sFileURL);
                    // pLastSite marks the web that must stay open because the returned item
                    // belongs to it; Guid.Empty matches no web, so every other web enumerated is
                    // disposed in the finally block.
                    Guid pLastSite = Guid.Empty;
                    foreach (SPWeb pKnownSite in DestinationList.ParentWeb.Webs)
                    {
                        try
                        {
                            // Webs without the SPS2007RH property are skipped; its value is XML
                            // describing that web's source site.
                            string sConnectParam = (string)pKnownSite.Properties["SPS2007RH"];
                            if (string.IsNullOrEmpty(sConnectParam))
                            {
                                continue;
                            }

                            SiteSourceXmlGenerator pSiteConf = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(sConnectParam);
                            Uri pSourceUrl = new Uri(pSiteConf.Url);
                            Uri pTestUrl = new Uri(pFile.Url);
                            if ((string.Compare(pSourceUrl.LocalPath, pTestUrl.LocalPath, true, CultureInfo.InvariantCulture) == 0)
                             && (string.Compare(pSourceUrl.Host, pTestUrl.Host, true, CultureInfo.InvariantCulture) == 0))
                            {
                                SPWeb pSite = pKnownSite;
                                SPList pCalendar = FindMeetingsList(pSite);
                                if (pCalendar == null)
                                {
                                    // A matched web without a meetings list aborts the whole sync:
                                    // the outer catch logs it and the method returns null.
                                    throw new FormattedException("No Calendar List was found in the Site {0}", pSite.Url);
                                }

                                pFile.Url = pSite.Url;
                                pFile.Description = pSite.Title;
                                newItem = FindItemByInstance(InstanceIdentifier, pCalendar);

                                if (newItem != null)
                                {
                                    // Keep the site open, the found item belongs to it
                                    pLastSite = pSite.ID;
                                    if ((int)newItem[SPBuiltInFieldId.EventType] == 0)
                                    {
                                        int nInstanceId = (int)newItem[SPBuiltInFieldId.InstanceID];
                                        pFile.Url += "?InstanceID=" + nInstanceId.ToString();
                                    }
                                }

                                // The string stored under URL is replaced by the SPFieldUrlValue,
                                // and the loop stops at the first matching web.
                                Properties["URL"] = pFile;
                                break;
                            }
                        }
                        finally
                        {
                            // The finally block also runs on continue and break, so each
                            // enumerated web is disposed except the one that owns the returned
                            // item.
                            if (!pKnownSite.ID.Equals(pLastSite))
                            {
                                pKnownSite.Dispose();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged; the method then returns whatever newItem holds, which may
            // already be set if a later step such as the EventType cast failed.
            LogHelper.WriteInfoLog("Failed - {0}", ex);
        }

        return newItem;
    }


    /// <summary>
    /// Sets FileDirRef on newItem to a URL value pointing at the source list's root folder, and
    /// FileLeafRef to the upper-cased, formatted source list ID with the source item ID appended
    /// directly. newItem's web is disposed on exit, whatever the outcome.
    /// </summary>
    internal static void UpdateRelatedItems(SPListItem DestinationItem, Dictionary<string, object> Properties, SPListItem newItem)
    {
        // Nothing to link when no item was found.
        if (newItem == null)
        {
            return;
        }

        SPWeb pItemWeb = null;
        try
        {
            SPList pSourceList = DestinationItem.ParentList;
            SPWeb WebCurrent = DestinationItem.Web;
            pItemWeb = newItem.Web;
            LogHelper.WriteInfoLog(StringResolver.GetString(5226), newItem.Web.Url, DestinationItem.Url);
            LogHelper.WriteInfoLog(StringResolver.GetString(5345));
            string instanceID = string.Format("{0}{1}", pSourceList.ID.ToString(StringResolver.GetString(5347)).ToUpperInvariant(), DestinationItem.ID);
            string BaseUrl = WebCurrent.Site.MakeFullUrl(pSourceList.RootFolder.ServerRelativeUrl);
            SPFieldUrlValue pEventReference = new SPFieldUrlValue() { Url = BaseUrl, Description = pSourceList.Title };
            newItem["FileDirRef"] = pEventReference.ToString();
            newItem["FileLeafRef"] = instanceID;
            // Saved before the occurrence pass, so a failure there leaves this reference in place.
            newItem.Update();

            try
            {
                //
                // Fix Occurrences
                //
                if ((int)newItem[SPBuiltInFieldId.EventType] == 1)
                {
                    LogHelper.WriteInfoLog("Occurrence found...");

                    string uUID = newItem[SPBuiltInFieldId.UID] as string;

                    foreach (SPListItem pFound in newItem.ParentList.Items)
                    {
                        if (pFound.ID == newItem.ID)
                        {
                            continue;
                        }

                        string compareUid = pFound[SPBuiltInFieldId.UID] as string;
                        if (string.Compare(uUID, compareUid, true, CultureInfo.InvariantCulture) != 0)
                        {
                            continue;
                        }

                        pFound["FileDirRef"] = pEventReference.ToString();
                        pFound.Update();
                    }
                }
            }
            catch (Exception e)
            {
                // Occurrence failures are logged here and never reach the outer handler, so the
                // main update still counts as done.
                LogHelper.WriteInfoLog(StringResolver.GetString(5476), e);
            }
        }
        catch (Exception)
        {
            LogHelper.WriteInfoLog("Content: Item Reference Update: Failed!", newItem.Web.Url, DestinationItem.Url);
        }
        finally
        {
            // pItemWeb is assigned only after the first lines succeed; if reading DestinationItem
            // throws first, nothing is disposed.
            if (pItemWeb != null)
            {
                pItemWeb.Dispose();
            }
        }
    }


    /// <summary>
    /// Logs and returns null for a missing list or an empty instanceId; otherwise it scans every
    /// item in the list.
    /// </summary>
    private static SPListItem FindItemByInstance(string instanceId, SPList pList)
    {
        if (pList == null)
        {
            LogHelper.WriteInfoLog("No list available");
            return null;
        }

        if (string.IsNullOrEmpty(instanceId))
        {
            LogHelper.WriteInfoLog("Instance ID is null/empty");
            return null;
        }

        LogHelper.WriteInfoLog("Instance ID Parameter: {0}", instanceId);

        // instanceId is XML that names the source item ID and the parent list GUID, and an item's
        // FileLeafRef must contain both.
        SPS2003FileSourceXmlGenerator source = Utils.DeserializeFromXml<SPS2003FileSourceXmlGenerator>(instanceId);
        string itemidx = source.SpsId;
        Guid eventId = source.ParentListUid;

        foreach (SPListItem item in pList.Items)
        {
            string itemcid = item["FileLeafRef"] as string;
            if (string.IsNullOrEmpty(itemcid))
            {
                continue;
            }

            // The test is a lower-case substring check: FileLeafRef must contain the GUID as 32
            // hex digits without dashes, plus id= followed by the source ID as given. The first
            // item in list order that passes both is returned.
            itemcid = itemcid.ToLowerInvariant();
            if (itemcid.Contains(eventId.ToString("N").ToLowerInvariant()))
                if (itemcid.Contains("id=" + itemidx))
                {
                    return item;
                }
        }

        return null;
    }


    /// <summary>
    /// Works only on meeting workspace webs with at least one record; records are sorted with
    /// RecordScoreComparer and each one is added to the web's meetings calendar.
    /// </summary>
    internal static void ImportListRecords(List<Dictionary<string, object>> Properties, SPWeb TargetWeb)
    {
        try
        {
            LogHelper.WriteInfoLog("Processing the Web \"{0}\"", TargetWeb.Url);
            if ((Properties == null) || (Properties.Count == 0))
            {
                LogHelper.WriteInfoLog("Skipping the Web \"{0}\"", TargetWeb.Url);
                return;
            }


            if (!Microsoft.SharePoint.Meetings.SPMeeting.IsMeetingWorkspaceWeb(TargetWeb))
            {
                LogHelper.WriteInfoLog("Skipping the Web \"{0}\"", TargetWeb.Url);
                return;
            }


            // Get calendar
            SPList pCalendar = null;
            // Unlike FindMeetingsList, this loop keeps scanning, so the last Meetings list wins;
            // with none, pCalendar stays null and is passed to every AddListItem call.
            foreach (SPList list in TargetWeb.Lists)
            {
                if (list.BaseTemplate == SPListTemplateType.Meetings)
                {
                    pCalendar = list;
                }
            }


            RemoteDeployerStreaming Imps = new RemoteDeployerStreaming();

            // Sorts the caller's list in place.
            Properties.Sort(new RecordScoreComparer());

            foreach (Dictionary<string, object> Property in Properties)
            {
                try
                {
                    object oEventType;
                    Property.TryGetValue(StringResolver.GetString(2908), out oEventType);
                    // The event type may be a string or an int; anything unparseable stays -1 and
                    // is skipped, as is any type other than 0 and 1.
                    int nEventType = -1;
                    if (oEventType is string)
                    {
                        if (!int.TryParse(oEventType as string, out nEventType))
                        {
                            nEventType = -1;
                        }
                    }
                    else if (oEventType is int)
                    {
                        nEventType = (int)oEventType;
                    }

                    if ((nEventType != 0) && (nEventType != 1))
                    {
                        continue;
                    }

                    int XmlVersion;
                    object oXmlVersion;
                    Property.TryGetValue(StringResolver.GetString(9326), out oXmlVersion);
                    // A missing or non-string value leaves XmlVersion at 0.
                    int.TryParse(oXmlVersion as string, out XmlVersion);

                    String pInstanceId = Property[StringResolver.GetString(7018)] as string;
                    LogHelper.WriteInfoLog(StringResolver.GetString(7028), pInstanceId, nEventType);

                    // Adds the key with value 0 when it is absent, changing the caller's
                    // dictionary.
                    if (!Property.ContainsKey(StringResolver.GetString(15047)))
                    {
                        Property.Add(StringResolver.GetString(15047), 0);
                    }

                    if (Property.ContainsKey(StringResolver.GetString(15081)))
                        if (Property.ContainsKey(StringResolver.GetString(15089)))
                            if (Property.ContainsKey(StringResolver.GetString(7078)))
                            {
                                object oStartDate = Property[StringResolver.GetString(15081)];
                                object oEndDate = Property[StringResolver.GetString(15089)];
                                object oIsRepeat = Property[StringResolver.GetString(7078)];
                                // Start and end must both be DateTime values and the duration
                                // value must be non-null.
                                if ((oStartDate is DateTime) && (oEndDate != null) && (oEndDate is DateTime) && (oIsRepeat != null))
                                {
                                    DateTime dUTCFrom = (DateTime)oStartDate;
                                    // Only a start date in year 9999 is rewritten: it keeps its
                                    // own date but takes its time of day from the end time plus
                                    // the duration. For example, start 9999-03-05 with end
                                    // 10:00:00 and a duration of 1800 gives a start of 9999-03-05
                                    // 10:30:00.
                                    if (dUTCFrom.Year == DateTime.MaxValue.Year)
                                    {
                                        DateTime dUTCTo = (DateTime)oEndDate;

                                        double UTCdurationInSec = double.MinValue;
                                        // The duration may be a numeric string or an int; anything
                                        // else leaves double.MinValue, and the start is left
                                        // alone.
                                        if (oIsRepeat is string)
                                        {
                                            if (!double.TryParse(oIsRepeat as string, out UTCdurationInSec))
                                            {
                                                UTCdurationInSec = double.MinValue;
                                            }
                                        }
                                        else if (oIsRepeat is int)
                                        {
                                            UTCdurationInSec = Convert.ToDouble((int)oIsRepeat);
                                        }

                                        if (UTCdurationInSec != double.MinValue)
                                        {
                                            DateTime dUTCNewTo = dUTCTo.AddSeconds(UTCdurationInSec);
                                            oStartDate = new DateTime(dUTCFrom.Year, dUTCFrom.Month, dUTCFrom.Day, dUTCNewTo.Hour, dUTCNewTo.Minute, dUTCNewTo.Second);
                                            Property[StringResolver.GetString(15081)] = oStartDate;
                                        }
                                    }

                                }
                            }

                    // For EventType 1 one item is added. For type 0, items are added and deleted
                    // until the new item's ID reaches XmlVersion, so an XmlVersion of 0 stops
                    // after the first add.
                    while (true)
                    {
                        // Create
                        SPListItem Item1 = Imps.AddListItem(pCalendar, null, 0, pInstanceId, SPFileSystemObjectType.File, Property, null, false, string.Empty, string.Empty, false);

                        if (nEventType == 1)
                        {
                            break;
                        }

                        if (Item1.ID >= XmlVersion)
                        {
                            break;
                        }

                        Item1.Delete();
                    }
                }
                catch (System.Exception e)
                {
                    // A failure on one record is logged, and the loop moves on to the next record.
                    LogHelper.WriteInfoLog("Error refreshing event: {0}", e);
                }
            }
        }
        catch (System.Exception e)
        {
            LogHelper.WriteInfoLog("Error refreshing event: {0}", e);
        }
    }

}
