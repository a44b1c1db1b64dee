/*
 * Gathers SharePoint web, list and template data into the remote deployer's transfer types, and
 * writes list item properties back from XML. Web metadata comes either from an external security
 * provider, which is loaded by reflection from the web's ExternalSecurityProviderSetting, or from
 * SharePoint's own role assignments. Subweb and list reads switch
 * SPSecurity.CatchAccessDeniedException off, so that a denied read arrives as an
 * UnauthorizedAccessException that the code can catch, and they restore the previous value in a
 * finally block. Each helper is static except UpdateListItemFromXml, which calls instance members
 * of the partial class.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using Microsoft.SharePoint;
    using Talnelio.Common;

  public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
  {
    /// <summary>
    /// Writes one root element holding one child element per web, with the web's title and URL as
    /// attributes, and returns the XML text. An empty collection gives just the root element.
    /// </summary>
    private static string BuildWebTreeXml(SPWebCollection sPWebCollection)
    {
      StringBuilder builder = new StringBuilder();
      using (StringWriter w = new StringWriter(builder))
      using (XmlTextWriter writer2 = new XmlTextWriter(w))
      {
        writer2.WriteStartElement(StringTable.zm(61309));
        foreach (SPWeb web in sPWebCollection)
        {
          // The collection hands out SPWeb objects that this loop owns, so each one is disposed as
          // soon as its attributes are written.
          using (web)
          {
            writer2.WriteStartElement(StringTable.zm(61290));
            writer2.WriteAttributeString(StringTable.zm(30913), web.Title);
            writer2.WriteAttributeString(StringTable.zm(45543), web.Url);
            writer2.WriteEndElement();
          }
        }
        writer2.WriteEndElement();
        writer2.Close();
      }
      return builder.ToString();
    }

    private static RSTemplate ToRemoteTemplate(SPWebTemplate sPWebTemplate)
    {
      // IsUnique and IsCustom are fixed at false and true for every template. HasProvisionClass is
      // true only when ProvisionClass is neither null nor empty.
      return new RSTemplate { Id = sPWebTemplate.ID, Title = sPWebTemplate.Title, Name = sPWebTemplate.Name, IsUnique = false, IsHidden = sPWebTemplate.IsHidden, IsCustom = true, IsSubWebOnly = sPWebTemplate.IsSubWebOnly, IsRootWebOnly = sPWebTemplate.IsRootWebOnly, ImageUrl = sPWebTemplate.ImageUrl, DisplayCategory = sPWebTemplate.DisplayCategory, FilterCategories = sPWebTemplate.FilterCategories, HasProvisionClass = !string.IsNullOrEmpty(sPWebTemplate.ProvisionClass) };
    }

    /// <summary>
    /// Reading Author can throw SPException, for example when the author's account can no longer be
    /// resolved. The list is then reported with an empty author rather than failing.
    /// </summary>
    private static string GetListAuthorName(SPList list)
    {
      try
      {
        return list.Author.Name;
      }
      catch (SPException)
      {
      }
      return string.Empty;
    }

    private static void CopyPropertyBag(SPWeb web, RS_sWebMetadata metadata)
    {
      string key;
      string str2;
      LogHelper.LogInfo(StringTable.zm(61298), new object[] { web.Title });
      // When the bag is missing or empty, metadata.PropertyBag is left as it was and not replaced
      // with an empty dictionary.
      if ((web.Properties == null) || (web.Properties.Count <= 0))
      {
        return;
      }
      metadata.PropertyBag = new Dictionary<string, string>(web.Properties.Count);
      IEnumerator enumerator = web.Properties.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          DictionaryEntry current = (DictionaryEntry) enumerator.Current;
          key = current.Key as string;
          str2 = current.Value as string;
          // Entries whose key or value is not a string are skipped, so non-string properties never
          // reach the copy.
          if ((key == null) || (str2 == null))
          {
            continue;
          }
          // A key that matches this name in any letter case is stored under the StringTable
          // spelling. The dictionary itself compares case-sensitively, so if two spellings of that
          // key appear, the one enumerated last wins.
          if (string.Compare(key, StringTable.zm(6791), true) == 0)
          {
            metadata.PropertyBag[StringTable.zm(6791)] = str2;
          }
          else
          {
            metadata.PropertyBag[key] = str2;
          }
        }
      }
      finally
      {
        // The enumerator is disposed by hand because the loop uses the non-generic IEnumerator
        // directly.
        IDisposable disposable = enumerator as IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
    }

    private static void GetListsWithTime(SPWeb parentWeb, out RS_sListWithTime[] ListsWithTime)
    {
      List<RS_sListWithTime> list = new List<RS_sListWithTime>();
      // Builds the log label as the title, followed by the web name wrapped in two StringTable
      // fragments when the name is not empty.
      string str = parentWeb.Title + (string.IsNullOrEmpty(parentWeb.Name) ? string.Empty : (StringTable.zm(60578) + parentWeb.Name + StringTable.zm(60581)));
      LogHelper.LogInfo(StringTable.zm(60583), new object[] { str, parentWeb.Lists.Count });
      for (int i = 0; i < parentWeb.Lists.Count; i++)
      {
        SPList list2 = parentWeb.Lists[i];
        // Hidden lists are left out of the result entirely.
        if (!list2.Hidden)
        {
          // The list ID is formatted with a StringTable format string and uppercased. IsEmpty is
          // true only when ItemCount is exactly zero.
          RS_sListWithTime item = new RS_sListWithTime {
            InternalName = list2.ID.ToString(StringTable.zm(31410)).ToUpper(),
            LastModified = list2.LastItemModifiedDate,
            IsEmpty = list2.ItemCount == 0
          };
          list.Add(item);
        }
      }
      ListsWithTime = list.ToArray();
      LogHelper.LogInfo(StringTable.zm(60621), new object[] { str });
    }

    private static void GetWebsWithTime(SPWeb parentWeb, out RS_sWebWithTime[] subwebWithTime, string URL)
    {
      List<RS_sWebWithTime> list;
      LogHelper.LogInfo(StringTable.zm(60431), new object[] { URL });
      // With CatchAccessDeniedException turned off, SharePoint throws UnauthorizedAccessException
      // instead of handling the denial itself, which is what the catch below depends on. The
      // original value is restored in finally.
      bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
      SPSecurity.CatchAccessDeniedException = false;
      // The site opened from URL supplies LastModified for every entry, so all subwebs in the
      // result share the site's LastContentModifiedDate.
      SPSite site = global::SharePointHelper.OpenSite(URL);
      try
      {
        LogHelper.LogInfo(StringTable.zm(60512), new object[] { parentWeb.Webs.Count });
        list = new List<RS_sWebWithTime>(parentWeb.Webs.Count);
        IEnumerator enumerator = parentWeb.Webs.GetEnumerator();
        while (enumerator.MoveNext())
        {
          SPWeb current = (SPWeb) enumerator.Current;
          using (current)
          {
            LogHelper.LogInfo(StringTable.zm(60511), new object[] { current.Url });
            RS_sWebWithTime item = new RS_sWebWithTime {
              Url = current.Url,
              LastModified = site.LastContentModifiedDate
            };
            list.Add(item);
          }
        }
      }
      catch (UnauthorizedAccessException)
      {
        // If enumerating Webs is denied, the partial list is discarded and rebuilt from only the
        // subwebs the current user may see. Each of those webs is closed after use.
        SPWebCollection subwebsForCurrentUser = parentWeb.GetSubwebsForCurrentUser();
        list = new List<RS_sWebWithTime>(subwebsForCurrentUser.Count);
        foreach (SPWeb web2 in subwebsForCurrentUser)
        {
          RS_sWebWithTime time2 = new RS_sWebWithTime {
            Url = web2.Url,
            LastModified = site.LastContentModifiedDate
          };
          list.Add(time2);
          web2.Close();
        }
      }
      finally
      {
        SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
        if (site != null)
        {
          site.Dispose();
        }
      }
      // Any exception other than UnauthorizedAccessException leaves the method before this point,
      // after the finally block has run.
      subwebWithTime = list.ToArray();
      LogHelper.LogInfo(StringTable.zm(60810), new object[0]);
    }

    private static void GetWebMetadata(SPWeb currentWeb, out RS_sWebMetadata webMetadata)
    {
      RS_sWebMetadata metadata = new RS_sWebMetadata {
        WebID = currentWeb.ID.ToString(StringTable.zm(31410)).ToUpper()
      };
      metadata.Title = currentWeb.Title;
      metadata.Description = currentWeb.Description;
      metadata.Author = GetWebAuthorName(currentWeb);
      metadata.Language = currentWeb.Language;
      metadata.NoIndex = currentWeb.Properties[StringTable.zm(60904)];
      metadata.InheritNavigation = currentWeb.Navigation.UseShared;
      metadata.TimeZone = currentWeb.RegionalSettings.TimeZone.ID;
      // The out parameter is assigned here, early, so the remaining steps fill the same object.
      webMetadata = metadata;
      SourceSiteCustomMetaData data = new SourceSiteCustomMetaData {
        Locale = new uint?(currentWeb.RegionalSettings.LocaleId),
        Collation = new short?(currentWeb.RegionalSettings.Collation),
        TimeZone = new ushort?(currentWeb.RegionalSettings.TimeZone.ID),
        CalendarType = new short?(currentWeb.RegionalSettings.CalendarType),
        AdjustHijriDays = new short?(currentWeb.RegionalSettings.AdjustHijriDays),
        ShowWeeks = currentWeb.RegionalSettings.ShowWeeks,
        AlternateCalendarType = new short?(currentWeb.RegionalSettings.AlternateCalendarType),
        WorkDays = new short?(currentWeb.RegionalSettings.WorkDays),
        FirstDayOfWeek = new uint?(currentWeb.RegionalSettings.FirstDayOfWeek),
        FirstWeekOfYear = new short?(currentWeb.RegionalSettings.FirstWeekOfYear),
        WorkDayStartHour = new short?(currentWeb.RegionalSettings.WorkDayStartHour),
        WorkDayEndHour = new short?(currentWeb.RegionalSettings.WorkDayEndHour),
        Time24 = currentWeb.RegionalSettings.Time24
      };
      webMetadata.SourceSiteCustomMetaData = data;
      webMetadata.LastModified = currentWeb.Site.LastContentModifiedDate;
      // MinValue marks that no forced recrawl time exists. Only the external provider branch
      // overwrites it.
      webMetadata.LastModifiedForceRecrawl = DateTime.MinValue;
      webMetadata.ExternalSecurity = HasExternalSecurityProvider(currentWeb);
      if (HasExternalSecurityProvider(currentWeb))
      {
        var value = CreateExternalSecurityProvider(currentWeb);
        webMetadata.InheritedSecurity = false;
        webMetadata.AllowAnonymousAccess = value.GetAnonymousState();
        webMetadata.AnonymousViewListItems = true;
        webMetadata.Permissions = value.GetPermission();
        // ValidSecurityInfo is true only when the provider returns at least one permission entry.
        webMetadata.ValidSecurityInfo = webMetadata.Permissions.Length > 0;
        webMetadata.LastModifiedForceRecrawl = value.GetLastModified();
        // The reported modification time is raised to the provider's time when that is later. For
        // example, if the site changed at 10:00 and the provider reports 11:00, LastModified
        // becomes 11:00.
        if (webMetadata.LastModifiedForceRecrawl > webMetadata.LastModified)
        {
          webMetadata.LastModified = webMetadata.LastModifiedForceRecrawl;
        }
        var properties = value.GetProperties();
        webMetadata.CategoryId = FindPropertyValue(properties, StringTable.zm(60896));
        webMetadata.CategoryName = FindPropertyValue(properties, StringTable.zm(60894));
        webMetadata.CategoryIdPath = FindPropertyValue(properties, StringTable.zm(60718));
        // UsedInAutocat and IsBucketWeb depend only on whether the property is present, so any
        // value, even an empty one, sets them to true.
        webMetadata.UsedInAutocat = FindPropertyValue(properties, StringTable.zm(60689)) != null;
        webMetadata.CategoryBucketID = FindPropertyValue(properties, StringTable.zm(60737));
        webMetadata.IsBucketWeb = FindPropertyValue(properties, StringTable.zm(58047)) != null;
        return;
      }
      bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
      SPSecurity.CatchAccessDeniedException = false;
      try
      {
        webMetadata.InheritedSecurity = !currentWeb.HasUniqueRoleAssignments;
        webMetadata.AllowAnonymousAccess = currentWeb.AllowAnonymousAccess;
        webMetadata.AnonymousViewListItems = true;
        // A web with its own role assignments sends its permission XML. An inheriting web sends
        // its parent's URL in the same field instead.
        webMetadata.Permissions = currentWeb.HasUniqueRoleAssignments ? currentWeb.Permissions.Xml2 : currentWeb.ParentWeb.Url;
        // If a read above is denied, the catch swallows the error, so the fields assigned before
        // it stay set and ValidSecurityInfo is not set to true here.
        webMetadata.ValidSecurityInfo = true;
      }
      catch (UnauthorizedAccessException)
      {
      }
      finally
      {
        SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
      }
    }

    private static string GetWebAuthorName(SPWeb currentWeb)
    {
      try
      {
        return currentWeb.Author.Name;
      }
      catch (SPException)
      {
      }
      return string.Empty;
    }

    private static bool HasExternalSecurityProvider(SPWeb currentWeb)
    {
      return ((currentWeb.ExternalSecurityProviderSetting != null) && (currentWeb.ExternalSecurityProviderSetting.Length > 0));
    }

    private static IExternalSecurityWeb CreateExternalSecurityProvider(SPWeb currentWeb)
    {
      // The setting is split on StringSplits.SemiColon. The first part is taken as an assembly
      // name and the second as a type name; a setting with fewer than two parts throws
      // IndexOutOfRangeException.
      var providerDetailsArray = currentWeb.ExternalSecurityProviderSetting.Split(StringSplits.SemiColon);
      // The assembly is loaded by name only to get its file location, which CreateInstanceFrom
      // needs. The unwrapped instance must implement IExternalSecurityWeb, or the cast throws.
      var obj = (IExternalSecurityWeb)Activator.CreateInstanceFrom(Assembly.Load(providerDetailsArray[0]).Location, providerDetailsArray[1]).Unwrap();
      // Init receives the site and web before the object is returned, so callers get a ready
      // provider.
      obj.Init(currentWeb.Site, currentWeb);
      return obj;
    }

    /// <summary>
    /// Returns the value of the first property whose name equals key exactly, comparing
    /// case-sensitively, or null when none matches.
    /// </summary>
    private static string FindPropertyValue(IEnumerable<ExternalSecurityWebProperty> properties, string key)
    {
      foreach (var property in properties)
      {
        if (property.PropertyName == key)
        {
          return property.PropertyValue;
        }
      }

      return null;
    }

    private string UpdateListItemFromXml(SPList sList, XmlNode xNode)
    {
      string stringFileSystemObjectType = string.Empty;
      // ItemId stays -1 when the XML carries no ID node. int.Parse throws if the node's text is
      // not an integer.
      int ItemId = -1;
      LogHelper.LogInfo(StringTable.zm(57995), new object[0]);
      XmlNode node = xNode.SelectSingleNode(StringTable.zm(58009));
      if (node != null)
      {
        stringFileSystemObjectType = node.InnerText;
      }
      string itemIdText = string.Empty;
      XmlNode node2 = xNode.SelectSingleNode(StringTable.zm(58084));
      if (node2 != null)
      {
        LogHelper.LogInfo(StringTable.zm(58056), new object[0]);
        itemIdText = node2.InnerText;
        ItemId = int.Parse(itemIdText);
        LogHelper.LogInfo(StringTable.zm(57899), new object[] { ItemId });
      }
      LogHelper.LogInfo(StringTable.zm(57871), new object[] { itemIdText });
      // If the type node is missing, the empty string fails Enum.Parse with an ArgumentException.
      SPFileSystemObjectType Type = (SPFileSystemObjectType) Enum.Parse(typeof(SPFileSystemObjectType), stringFileSystemObjectType);
      XmlNodeList list = xNode.SelectNodes(StringTable.zm(57976));
      // Properties are rewritten only when there are more child nodes than a folder or file always
      // carries. For example, a file with 5 nodes is updated and one with 4 is not. Any other
      // object type never is.
      if ((Type == SPFileSystemObjectType.Folder && list.Count > 5) || (Type == SPFileSystemObjectType.File && list.Count > 4))
      {
        Dictionary<string, object> Props = ReadPropertyMap(xNode);
        StringBuilder builder = new StringBuilder();
        foreach (string str3 in Props.Keys)
        {
          // Builds a list of the property names, each followed by a separator, for the log line
          // only.
          builder.Append(str3 + StringTable.zm(19022));
        }
        string str4 = builder.ToString();
        LogHelper.LogInfo(StringTable.zm(57968), new object[] { Props.Count, str4 });
        UpdateItemProperties(sList.ParentWeb.Url, sList.ID, ItemId, Props);
      }
      LogHelper.LogInfo(StringTable.zm(57940), new object[0]);
      // The item is loaded again after the property update so that the returned Xml reflects the
      // saved values.
      SPListItem itemById = sList.GetItemById(ItemId);
      itemById.Update();
      return itemById.Xml;
    }
  }
}
