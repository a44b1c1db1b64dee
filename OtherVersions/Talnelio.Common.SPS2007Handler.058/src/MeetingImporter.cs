/*
 * Post-processes imported meeting data in SharePoint, linking event items to meeting workspaces
 * and meeting items back to their events. ImportMeetingSeries sorts the incoming field sets and
 * hands those with event type 0 or 1 to the streaming handler, repairing open-ended end times
 * first. ResolveLinkedItem maps an event's Owner URL to a subweb through that web's stored
 * metadata, finds the matching meeting item with find_event, and rewrites Owner to point at that
 * web. SyncMeetingEvents writes the owner list URL and a list-GUID.item-ID key onto the meeting
 * item; find_event later searches that same key field.
 */
using System;
using CalneNia;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common;
using item_set = System.Collections.Generic.Dictionary<string, object>;
using Talnelio.Common.SPS2007Handler;

class MeetingImporter
{
  /// <summary>
  /// Returns the first list in the web built on the Meetings template, or null when there is none;
  /// ResolveLinkedItem uses it to reach a workspace's meeting items.
  /// </summary>
  static SPList FindMeetingsList(SPWeb web)
  {
    foreach (SPList list in web.Lists)
    {
      if (list.BaseTemplate != SPListTemplateType.Meetings)
        continue;

      return list;
    }

    return null;
  }

  /// <summary>
  /// Searches only the list's root folder and compares names case-insensitively with the invariant
  /// culture, returning the first match or null.
  /// </summary>
  internal static SPListItem FindItemByName(SPList list, string name)
  {
    var query = new SPQuery
    {
      IncludeMandatoryColumns = false,
      IncludeAllUserPermissions = false,
      MeetingInstanceId = -2,
      Folder = list.RootFolder
    };

    foreach (SPListItem item in list.GetItems(query))
    {
      if (String.Compare(item.Name, name, true, CultureInfo.InvariantCulture) != 0)
        continue;

      return item;
    }

    foreach (SPListItem item in list.GetItems(query))
    {
      if (String.Compare(item.Name, name, true, CultureInfo.InvariantCulture) != 0)
        continue;

      return item;
    }

    return null;
  }

  /// <summary>
  /// Only Events lists are handled; any other list, or a field set without an Owner value, returns
  /// null and leaves itemSet untouched. Exceptions, including the throw when a matched web has no
  /// Meetings list, are logged, and the method returns whatever item was found before the failure.
  /// </summary>
  internal static SPListItem ResolveLinkedItem(SPList list, item_set itemSet)
  {
    SPListItem item = null;

    try
    {
      if (list.BaseTemplate != SPListTemplateType.Events)
        return null;

      var ownerId = null as string;
      var name = null as string;

      if(itemSet.ContainsKey("Owner"))
        ownerId = itemSet["Owner"] as string;

      if(itemSet.ContainsKey("Name"))
        name = itemSet["Name"] as string;

      if (String.IsNullOrEmpty(ownerId))
        return null;

      // Owner holds an SPFieldUrlValue string; its Url is compared below with each subweb's stored
      // source URL.
      var url = new SPFieldUrlValue(ownerId);
      var guid = Guid.Empty;

      foreach (SPWeb web in list.ParentWeb.Webs)
      {
        try
        {
          // Subwebs without the Talnelio_WebMeta property cannot match and are skipped, though the
          // finally block still disposes them.
          string meta = web.Properties["Talnelio_WebMeta"];
          if (String.IsNullOrEmpty(meta))
            continue;

          var sx = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(meta);

          var localmeta = new Uri(sx.Url);
          var wurl = new Uri(url.Url);

          // A subweb matches only when both path and host agree case-insensitively; scheme and
          // port are not compared.
          if (String.Compare(localmeta.LocalPath, wurl.LocalPath, true, CultureInfo.InvariantCulture) != 0)
            continue;

          if (String.Compare(localmeta.Host, wurl.Host, true, CultureInfo.InvariantCulture) != 0)
            continue;

          var owner = web;

          var list2 = FindMeetingsList(owner);

          if (list2 == null)
            throw new FormattedException("Could not find recurring meeting events ({0})", new object[] { owner.Url });

          // From here Owner points at the matched workspace itself, described by its title,
          // instead of at the source URL.
          url.Url = owner.Url;
          url.Description = owner.Title;

          item = find_event(name, list2);

          if (item != null)
          {
            // Recording this web's ID stops the finally block from disposing the web that the
            // returned item belongs to.
            guid = owner.ID;

            // For event type 0 the owner URL gets an instance suffix, e.g. workspace URL .../mtg
            // with InstanceID 3 becomes .../mtg_3.
            if ((int)item[SPBuiltInFieldId.EventType] == 0)
            {
              var instanceId = (int)item[SPBuiltInFieldId.InstanceID];
              url.Url = url.Url + "_" + instanceId;
            }
          }

          // Owner is replaced by the rewritten SPFieldUrlValue object even when find_event found
          // nothing, and the loop ends at the first matching subweb.
          itemSet["Owner"] = url;

          break;
        }
        finally
        {
          // Each enumerated subweb is disposed here except the one holding the found item; guid
          // stays Guid.Empty until an item is found.
          if (!web.ID.Equals(guid))
            web.Dispose();
        }
      }
    }
    catch (Exception e)
    {
      LogHelper.LogInfo(ResourceStrings.zm(957), new object[] { e });
    }

    return item;
  }

  /// <summary>
  /// Links an event item to its meeting item; a null metaItem is a no-op, and metaItem's web is
  /// disposed at the end.
  /// </summary>
  internal static void SyncMeetingEvents(SPListItem item, item_set itemSet, SPListItem metaItem)
  {
    if (metaItem == null)
      return;

    SPWeb web = null;

    try
    {
      var list = item.ParentList;
      SPFieldUrlValue url;

      try
      {
        var itemWeb = item.Web;
        web = metaItem.Web;

        LogHelper.LogInfo(ResourceStrings.zm(31988), new object[] { metaItem.Web.Url, item.Url });
        LogHelper.LogInfo(ResourceStrings.zm(817), new object[0]);

        // Key form: the list GUID, formatted and upper-cased, then a dot and the item ID, e.g.
        // item 7 gives "<GUID>.7".
        string id = string.Format("{0}.{1}", list.ID.ToString(ResourceStrings.zm(842)).ToUpperInvariant(), item.ID);

        url = new SPFieldUrlValue
        {
          Url = itemWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl),
          Description = list.Title
        };

        // If writing either field or the update fails, the method logs and returns before any
        // sibling item is touched.
        metaItem[ResourceStrings.zm(890)] = url.ToString();
        metaItem[ResourceStrings.zm(840)] = id;
        metaItem.Update();
      }
      catch (Exception)
      {
        LogHelper.LogInfo("Can not set meeting item\'s owner {0}, {1}", new object[] { metaItem.Web.Url, item.Url });
        return;
      }

      try
      {
        // For event type 1, each other item in the meeting list with the same UID (compared
        // case-insensitively) gets the same owner URL; the key field is not copied to them.
        if ((int)metaItem[SPBuiltInFieldId.EventType] == 1)
        {
          LogHelper.LogInfo(ResourceStrings.zm(31926), new object[0]);

          var uid = metaItem[SPBuiltInFieldId.UID] as string;

          foreach (SPListItem other in metaItem.ParentList.Items)
          {
            if (other.ID == metaItem.ID)
              continue;

            var otherUid = other[SPBuiltInFieldId.UID] as string;

            if (String.Compare(uid, otherUid, true, CultureInfo.InvariantCulture) != 0)
              continue;

            other[ResourceStrings.zm(890)] = url.ToString();
            other.Update();
          }
        }
      }
      catch (Exception e)
      {
        LogHelper.LogInfo("Can not update owner's updated xml, {0}", new object[] { e });
      }
    }
    finally
    {
      if (web != null)
        web.Dispose();
    }
  }

  /// <summary>
  /// Returns the first item whose lower-cased key field contains both the series GUID and the
  /// prefixed event ID read from the XML in data. Returns null when list is null, data is empty, or
  /// nothing matches.
  /// </summary>
  private static SPListItem find_event(string data, SPList list)
  {
    SPListItem result = null;

    if (list == null)
    {
      LogHelper.LogInfo(ResourceStrings.zm(31745), new object[0]);
      return null;
    }

    if(String.IsNullOrEmpty(data))
    {
      LogHelper.LogInfo("Can't initiate search for event, owner is not specified", new object[0]);
      return null;
    }

    LogHelper.LogInfo("Looking for a recurring meeting event using data {0}", new object[] { data });

    CalneNia.SPS2003FileSourceXmlGenerator owner_data = Utils.DeserializeFromXml<CalneNia.SPS2003FileSourceXmlGenerator>(data);

    var event_id = owner_data.SpsId;
    var series_id = owner_data.ParentListUid;

    foreach (SPListItem candidate in list.Items)
    {
      var properties = candidate[ResourceStrings.zm(840)] as string;

      if(String.IsNullOrEmpty(properties))
        continue;

      // Lower-casing the stored value makes the GUID test case-insensitive; the event-ID test uses
      // a fixed prefix plus the ID exactly as given.
      properties = properties.ToLowerInvariant();

      if(!properties.Contains(series_id.ToString(ResourceStrings.zm(2429)).ToLowerInvariant()))
        continue;

      if (!properties.Contains(ResourceStrings.zm(32067) + event_id))
        continue;

      result = candidate;
      break;
    }

    return result;
  }

  /// <summary>
  /// Logs and stops early when the field sets are null or empty, or when web is not a meeting
  /// workspace.
  /// </summary>
  internal static void ImportMeetingSeries(List<item_set> itemSet, SPWeb web)
  {
    try
    {
      LogHelper.LogInfo(ResourceStrings.zm(32069), new object[] { web.Url });

      if (itemSet == null || itemSet.Count == 0)
      {
        LogHelper.LogInfo(ResourceStrings.zm(32011), new object[] { web.Url });
        return;
      }

      if (!Microsoft.SharePoint.Meetings.SPMeeting.IsMeetingWorkspaceWeb(web))
      {
        LogHelper.LogInfo("Web {0} is not a meeting workspace, abandoning post processing", new object[] { web.Url });
        return;
      }

      SPList events = null;

      // The loop has no break, so the last Meetings list in web.Lists is used; events stays null
      // when web has none.
      foreach (SPList candidate in web.Lists)
      {
        if (candidate.BaseTemplate != SPListTemplateType.Meetings)
          continue;

        events = candidate;
      }

      var handler = new RemoteDeployerStreaming();
      // Field sets are processed in the order ScoreComparer gives, and the sort reorders the
      // caller's list in place.
      itemSet.Sort(new ScoreComparer());

      foreach (var item in itemSet)
      {
        // A failure in one field set is logged and the remaining sets are still processed.
        try
        {
          // The event type comes from a parsed string or an int. A null value, any other type, or
          // a number other than 0 or 1 skips the item; a missing key throws and is logged by the
          // per-item catch.
          object sms_event_type = item[ResourceStrings.zm(3657)];

          int event_type = -1;

          if (sms_event_type is string)
          {
            if (!Int32.TryParse(sms_event_type as string, out event_type))
            {
              event_type = -1;
            }
          }

          if (sms_event_type is int)
            event_type = (int) sms_event_type;

          if (event_type != 0 && event_type != 1)
            continue;

          int parent_id;
          object uid;
          // A missing or non-numeric UID leaves parent_id at 0, so the loop below keeps the first
          // returned item.
          item.TryGetValue("UID", out uid);
          Int32.TryParse(uid as string, out parent_id);

          var name = item[ResourceStrings.zm(32324)] as string;

          LogHelper.LogInfo("Names of the files imported {0} of type {1}", new object[] { name, event_type });

          if (!item.ContainsKey(ResourceStrings.zm(7890)))
            item.Add(ResourceStrings.zm(7890), 0);

          if (item.ContainsKey(ResourceStrings.zm(7932)) && item.ContainsKey(ResourceStrings.zm(7908)) && item.ContainsKey(ResourceStrings.zm(32334)))
          {
            var endObj = item[ResourceStrings.zm(7932)];
            var startObj = item[ResourceStrings.zm(7908)];
            var durationObj = item[ResourceStrings.zm(32334)];

            if (endObj != null && endObj is DateTime
                && startObj != null && startObj is DateTime
                && durationObj != null)
            {
              var endDate = (DateTime) endObj;

              // Year 9999 marks an open end: the end date is kept but its time becomes start plus
              // duration seconds, e.g. start 09:00 with duration 5400 gives 10:30 on that date. A
              // duration that is neither an int nor a parsable string keeps the double.MinValue
              // sentinel and leaves the end unchanged.
              if (endDate.Year == 9999)
              {
                var startDate = (DateTime) startObj;

                var duration = double.MinValue;

                if (durationObj is string)
                {
                  if (!Double.TryParse(durationObj as string, out duration))
                  {
                    duration = double.MinValue;
                  }
                }
                else if (durationObj is int)
                {
                  duration = Convert.ToDouble((int)durationObj);
                }

                if (duration != double.MinValue)
                {
                  DateTime actualEnd = startDate.AddSeconds(duration);
                  endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, actualEnd.Hour, actualEnd.Minute, actualEnd.Second);
                  item[ResourceStrings.zm(7932)] = endDate;
                }
              }
            }
          }

          // For event type 1 the first returned item is kept. For type 0, each returned item with
          // an ID below parent_id is deleted and the call repeated, e.g. with parent_id 5, IDs 3
          // and 4 are deleted and 5 is kept.
          for (;;)
          {
            var newItem = handler.tp(events, null, 0, name, SPFileSystemObjectType.File, item,
              null, false, String.Empty, String.Empty, false);

            if (event_type == 1)
              break;

            if (newItem.ID >= parent_id)
              break;

            newItem.Delete();
          }

        }
        catch (Exception e)
        {
          LogHelper.LogInfo("Exception while trying to cleanup new created item. {0}", new object[] { e });
        }
      }

    }
    catch (Exception e)
    {
      LogHelper.LogInfo("Exception while trying to cleanup new created item. {0}", new object[] { e });
    }
  }
}
