using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;

using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic;

using SPS2003Security = Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Has no instance state. The only shared state is the four cache dictionaries and their size
    /// limits, so every caller in the process reads and writes the same caches.
    /// </summary>
    static class SPS2003Converter
    {
        #region constructors

        /// <summary>
        /// Runs once, before any member of the class is first used, so the readonly cache fields
        /// are set before any Get* method or cache helper reads them.
        /// </summary>
        static SPS2003Converter()
        {
            // The four caches are keyed by item URL using ordinal, case-sensitive comparison. Each
            // one is locked on its own dictionary instance.
            _folderManagerCache = new Dictionary<string, Talnelio.Common.SPS2003Handler.Folder>();
            _listItemManagerCache = new Dictionary<string, Talnelio.Common.SPS2003Handler.ListItem>();
            _listManagerCache = new Dictionary<string, Talnelio.Common.SPS2003Handler.SPList>();
            _siteManagerCache = new Dictionary<string, Talnelio.Common.SPS2003Handler.Site>();
        }

        #endregion
        #region instance

        /// <summary>
        /// Builds the handler Folder for a source folder. The folder holds the manager of its
        /// parent list, so that list, and through it the site, is converted or fetched first.
        /// Folder metadata is copied only when OptionLoadFolderMetaData is true. When it is false,
        /// the folder gets an empty property collection.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.Folder GetFolderManager(SPS2003Folder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Returns non-null only while the folder's info store is reading or refreshing. At any
            // other time every call builds a new Folder object.
            Talnelio.Common.SPS2003Handler.Folder cachedFolderManager = GetFolderFromCache(folder);
            if (cachedFolderManager != null)
            {
                return cachedFolderManager;
            }

            InfoItemPropertySet propertySet = folder.PropertySet;
            Dictionary<string, Talnelio.Common.SPS2003Handler.Property> properties = new Dictionary<string, Talnelio.Common.SPS2003Handler.Property>();

            if (Options.OptionLoadFolderMetaData == true)
            {
                // Only properties that also appear in the parent's first children property set are
                // copied onto the folder. Any other folder property is dropped.
                InfoItemPropertySet foldersChildrenPropertyset = folder.Parent.ChildrenPropertySets[0];

                foreach (InfoItemProperty property in propertySet)
                {
                    // Url, version, name and open-command URL are passed to the target object as
                    // constructor arguments, so they are kept out of the property collection.
                    if (property.Name != InfoItemProperty.UrlPropertyName &&
                        property.Name != InfoItemProperty.VersionPropertyName &&
                        property.Name != InfoItemProperty.NamePropertyName &&
                        property.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                    {
                        // The value is read through the item's property indexer and may be null. A
                        // null value is not a DateTime, so it skips the date handling and is
                        // passed on as it is.
                        object propertyValue = folder.Properties[property];

                        // A boxed DateTime matches here. A boxed nullable DateTime that has a
                        // value also matches, because boxing a nullable stores the underlying
                        // DateTime.
                        if (propertyValue is DateTime)
                        {
                            DateTime date = (DateTime)propertyValue;
                            // A date equal to Utils.DateTimeTodayValueIndication stands for
                            // "today" and is resolved at conversion time in UTC. The clamping
                            // below does not apply to that value.
                            if (date == Utils.DateTimeTodayValueIndication)
                            {
                                propertyValue = DateTime.UtcNow;
                            }
                            else if (Options.OptionAutoFixDateTimeValues)
                            {
                                // When the option is on, out-of-range years are clamped into
                                // [1900, 8900]. For example, year 9999 becomes 8900-12-31 and year
                                // 1 becomes 1900-01-01. The clamped values are created with
                                // DateTimeKind.Unspecified.
                                if (date.Year > 8900)
                                {
                                    propertyValue = new DateTime(8900, 12, 31);
                                }
                                else if (date.Year < 1900)
                                {
                                    propertyValue = new DateTime(1900, 1, 1);
                                }
                            }
                        }

                        // A property counts only if the parent's children property set contains
                        // it. For example, a custom folder column that the parent list does not
                        // define is dropped, even when it has a value.
                        if (foldersChildrenPropertyset.Contains(property))
                        {
                            // The value passed here is the one after the "today" and clamping
                            // steps above, not the raw stored value.
                            Talnelio.Common.SPS2003Handler.Property sharePointProperty = CreatePropertyFromInfoItemProperty(property, propertyValue);
                            // Only the first property with a given target name is kept, so
                            // duplicate names never throw on Add.
                            if (!properties.ContainsKey(sharePointProperty.Name))
                                properties.Add(sharePointProperty.Name, sharePointProperty);
                        }
                    }
                } // foreach
            }

            // Built from the dictionary values, so after the duplicate check there is one Property
            // per target name.
            Talnelio.Common.SPS2003Handler.PropertyCollection spPropertySet =
                new Talnelio.Common.SPS2003Handler.PropertyCollection(properties.Values);
            // The name, URL and id go into the constructor rather than into the property
            // collection, which is why those property names are filtered out above.
            Talnelio.Common.SPS2003Handler.Folder folderManager = new Talnelio.Common.SPS2003Handler.Folder(
                folder.Name,
                folder.Url,
                folder.SpsId,
                GetListManager(folder.GetParentList()),
                spPropertySet);

            // Set after construction because the constructor takes no unique id.
            folderManager.UniqueID = folder.InfoItemUniqueId;
            // The folder is added to the cache before SourceXml is set. A later cache hit returns
            // this same object, so it still sees the value assigned on the next line.
            AddToCache(folderManager, folder, false);
            folderManager.SourceXml = folder.SourceXml;

            return folderManager;
        }

        /// <summary>
        /// Converts a plain list. This overload has no useListFromCache flag, so it reads from and
        /// writes to the list cache only while the store is reading or refreshing. The final
        /// CreateList argument is null here. Only the document library overload passes a real
        /// value, ParserDisabled.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003List list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            Talnelio.Common.SPS2003Handler.SPList cachedListManager = GetListFromCache(list);
            if (cachedListManager != null)
            {
                return cachedListManager;
            }

            // Parent is cast before it is used. A parent of another type throws
            // InvalidCastException. A null parent passes the cast, and GetSiteManager then throws
            // ArgumentNullException for "site", because neither type test matches null.
            SPS2003Site site = (SPS2003Site)list.Parent;
            // The typeof argument names the handler class to create. The document and image
            // library overloads cast the result to that class, so those casts throw if CreateList
            // returns a different type.
            Talnelio.Common.SPS2003Handler.SPList listManager = Talnelio.Common.SPS2003Handler.SPList.CreateList(
                list.ManagerXml,
                typeof(Talnelio.Common.SPS2003Handler.SPList),
                list.Title,
                list.Url,
                GetSiteManager(site),
                list.Guid,
                list.Description,
                list.SupportVersions,
                list.ContentApproval,
                list.CanListBeDeleted,
                list.ServerTemplate,
                list.BaseType,
                list.EnableQuickLaunch,
                (int)list.DraftVersionVisibility,
                null);

            // ChildrenPropertySet holds the column definitions of the list. They are converted
            // without values, because the list manager describes columns, not item data.
            Talnelio.Common.SPS2003Handler.PropertyCollection properties =
                SPS2003Converter.ConvertToPropertyCollection(list.ChildrenPropertySet);

            listManager.Properties = properties;
            // The security object is indexed by the list, and the result is cast to the handler
            // permission type. A result of another type throws InvalidCastException, while a null
            // result is stored as null.
            listManager.Permissions = (Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection)list.InfoStore.InfoStoreSecurity[list];
            listManager.AllowMultipleResponses = list.AllowMultipleResponses;
            listManager.EnableAttachments = list.SupportAttachments;
            listManager.SupportContentType = list.SupportContentType;
            // Each content type is converted inside its own try/catch, so a type that fails to
            // convert is left out of the list and no error is raised.
            listManager.ContentTypes = SPS2003Converter.ConvertSPSContentTypeToListManagerContentType(list);
            listManager.ContentTypeOrder = list.ContentTypeOrder;
            listManager.RssSettings = list.RssSettings;
            listManager.MetaDataDefaults = list.MetaDataDefaults;

            // The shared list settings are applied after the type-specific ones, so a value set in
            // both places ends up with the value from GetListManagerCommon.
            GetListManagerCommon(listManager, list);
            AddToCache(listManager, list);

            return listManager;
        }

        /// <summary>
        /// Passes false, so this library uses the cache only during store reading or refreshing.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003DocumentLibrary documentLibrary)
        {
            return GetListManager(documentLibrary, false);
        }

        /// <summary>
        /// When useListFromCache is true, the list cache is read and written even when the info
        /// store is neither reading nor refreshing. Callers use this to reuse a library manager
        /// across separate conversions.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003DocumentLibrary documentLibrary, bool useListFromCache)
        {
            if (documentLibrary == null)
            {
                throw new ArgumentNullException("documentLibrary");
            }

            Talnelio.Common.SPS2003Handler.SPList cachedListManager = GetListFromCache(documentLibrary, useListFromCache);
            if (cachedListManager != null)
            {
                return cachedListManager;
            }

            SPS2003Site site = (SPS2003Site)documentLibrary.Parent;
            // The parser-disabled flag is passed only for document libraries. The other list kinds
            // pass null in that position.
            Talnelio.Common.SPS2003Handler.DocumentLibrary sharePointDocumentLibrary =
                (Talnelio.Common.SPS2003Handler.DocumentLibrary)Talnelio.Common.SPS2003Handler.SPList.CreateList(documentLibrary.ManagerXml,
                                                typeof (Talnelio.Common.SPS2003Handler.DocumentLibrary),
                                                documentLibrary.Title,
                                                documentLibrary.Url,
                                                GetSiteManager(site),
                                                documentLibrary.Guid,
                                                documentLibrary.Description,
                                                documentLibrary.SupportVersions,
                                                documentLibrary.ContentApproval,
                                                documentLibrary.CanListBeDeleted,
                                                documentLibrary.ServerTemplate,
                                                documentLibrary.BaseType,
                                                documentLibrary.EnableQuickLaunch,
                                                (int)documentLibrary.DraftVersionVisibility,
                                                documentLibrary.ParserDisabled);

            sharePointDocumentLibrary.SupportContentType = documentLibrary.SupportContentType;
            // The helper converts every content type in source order and has no exception
            // handling. A field that fails to convert aborts this whole library conversion, unlike
            // plain lists, where only the failing type is dropped.
            sharePointDocumentLibrary.ContentTypes = SPS2003Converter.ConvertDocumentSPSContentTypeToSiteManagerContentType(documentLibrary).ToList();
            sharePointDocumentLibrary.ContentTypeOrder = documentLibrary.ContentTypeOrder;
            sharePointDocumentLibrary.RssSettings = documentLibrary.RssSettings;
            sharePointDocumentLibrary.MetaDataDefaults = documentLibrary.MetaDataDefaults;

            Talnelio.Common.SPS2003Handler.PropertyCollection spsPropertyCollection =
                SPS2003Converter.ConvertToPropertyCollection(documentLibrary.ChildrenPropertySet);

            sharePointDocumentLibrary.Properties = spsPropertyCollection;
            // The document library gets the same permission lookup as plain lists. The cast rules
            // described for plain lists apply here too.
            sharePointDocumentLibrary.Permissions = (Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection)documentLibrary.InfoStore.InfoStoreSecurity[documentLibrary];

            GetListManagerCommon(sharePointDocumentLibrary, documentLibrary);
            AddToCache(sharePointDocumentLibrary, documentLibrary, useListFromCache);

            return sharePointDocumentLibrary;
        }

        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003ImageLibrary imageLibrary)
        {
            return GetListManager(imageLibrary, false);
        }

        /// <summary>
        /// Works like the document library overload. The differences are the content-approval rule
        /// below, ImageLibrary as the created class, and the image content-type helper.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003ImageLibrary imageLibrary, bool useListFromCache)
        {
            if (imageLibrary == null)
            {
                throw new ArgumentNullException("imageLibrary");
            }

            Talnelio.Common.SPS2003Handler.SPList cachedListManager = GetListFromCache(imageLibrary, useListFromCache);
            if (cachedListManager != null)
            {
                return cachedListManager;
            }

            SPS2003Site site = (SPS2003Site)imageLibrary.Parent;

            // SharePoint 2005 and later versions support content approval on Picture libaries
            bool supportsContentApproval = false;
            if (imageLibrary.InfoStore != null)
            {
                // For example, an image library in an SPSList store with ContentApproval true is
                // created with content approval false, while the same library in any other store
                // type keeps true. When InfoStore is null, the value stays false.
                supportsContentApproval = (imageLibrary.InfoStore.InfoStoreType != InfoStoreType.SPSList)
                                          && imageLibrary.ContentApproval;
            }

            Talnelio.Common.SPS2003Handler.ImageLibrary sharePointImageLibrary =
                (Talnelio.Common.SPS2003Handler.ImageLibrary)Talnelio.Common.SPS2003Handler.SPList.CreateList(imageLibrary.ManagerXml,
                                                    typeof(Talnelio.Common.SPS2003Handler.ImageLibrary),
                                                    imageLibrary.Title,
                                                    imageLibrary.Url,
                                                    GetSiteManager(site),
                                                    imageLibrary.Guid,
                                                    imageLibrary.Description,
                                                    imageLibrary.SupportVersions,
                                                    supportsContentApproval,
                                                    imageLibrary.CanListBeDeleted,
                                                    imageLibrary.ServerTemplate,
                                                    imageLibrary.BaseType,
                                                    imageLibrary.EnableQuickLaunch,
                                                    (int)imageLibrary.DraftVersionVisibility,
                                                    null);

            Talnelio.Common.SPS2003Handler.PropertyCollection spsPropertyCollection =
                SPS2003Converter.ConvertToPropertyCollection(imageLibrary.ChildrenPropertySet);

            sharePointImageLibrary.Properties = spsPropertyCollection;
            sharePointImageLibrary.Permissions = (Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection)imageLibrary.InfoStore.InfoStoreSecurity[imageLibrary];
            sharePointImageLibrary.SupportContentType = imageLibrary.SupportContentType;
            // Uses the image variant of the content-type helper. It also has no exception
            // handling, so a failing field aborts the conversion.
            sharePointImageLibrary.ContentTypes = SPS2003Converter.ConvertImageSPSContentTypeToSiteManagerContentType(imageLibrary).ToList();
            sharePointImageLibrary.ContentTypeOrder = imageLibrary.ContentTypeOrder;
            sharePointImageLibrary.RssSettings = imageLibrary.RssSettings;
            sharePointImageLibrary.MetaDataDefaults = imageLibrary.MetaDataDefaults;
            GetListManagerCommon(sharePointImageLibrary, imageLibrary);
            AddToCache(sharePointImageLibrary, imageLibrary, useListFromCache);

            return sharePointImageLibrary;
        }

        /// <summary>
        /// An area listing is constructed directly instead of through CreateList. It gets only a
        /// site and the converted column set, with no permissions, content types or RSS settings,
        /// before the common list settings are applied.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003AreaListing areaListing)
        {
            if (areaListing == null)
            {
                throw new ArgumentNullException("areaListing");
            }

            Talnelio.Common.SPS2003Handler.SPList cachedListManager = GetListFromCache(areaListing);
            if (cachedListManager != null)
            {
                return cachedListManager;
            }

            SPS2003Site site = (SPS2003Site)areaListing.Parent;

            Talnelio.Common.SPS2003Handler.PropertyCollection spsPropertyCollection =
                SPS2003Converter.ConvertToPropertyCollection(areaListing.ChildrenPropertySet);

            // The handler constructor takes only the site manager and columns. Title, URL and id
            // for the listing come from the handler class, not from the source object.
            Talnelio.Common.SPS2003Handler.AreaListing sharePointAreaListing = new Talnelio.Common.SPS2003Handler.AreaListing(
                GetSiteManager(site),
                spsPropertyCollection);

            GetListManagerCommon(sharePointAreaListing, areaListing);
            AddToCache(sharePointAreaListing, areaListing);

            return sharePointAreaListing;
        }

        /// <summary>
        /// A list template is created through CreateList as a ListTemplate. Unlike plain lists it
        /// uses CanBeDeleted, and it gets no permissions or content types.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003ListTemplate listTemplate)
        {
            if (listTemplate == null)
            {
                throw new ArgumentNullException("listTemplate");
            }

            Talnelio.Common.SPS2003Handler.SPList cachedListManager = GetListFromCache(listTemplate);
            if (cachedListManager != null)
            {
                return cachedListManager;
            }

            SPS2003Site site = (SPS2003Site)listTemplate.Parent;

            Talnelio.Common.SPS2003Handler.SPList listManager = Talnelio.Common.SPS2003Handler.SPList.CreateList(
                listTemplate.ManagerXml,
                typeof(Talnelio.Common.SPS2003Handler.ListTemplate),
                listTemplate.Title,
                listTemplate.Url,
                GetSiteManager(site),
                listTemplate.Guid,
                listTemplate.Description,
                listTemplate.SupportVersions,
                listTemplate.ContentApproval,
                listTemplate.CanBeDeleted,
                listTemplate.ServerTemplate,
                listTemplate.BaseType,
                listTemplate.EnableQuickLaunch,
                (int)listTemplate.DraftVersionVisibility,
                null);

            Talnelio.Common.SPS2003Handler.PropertyCollection spsPropertyCollection =
                SPS2003Converter.ConvertToPropertyCollection(listTemplate.ChildrenPropertySet);

            listManager.Properties = spsPropertyCollection;
            // This assigns the property to itself and leaves the value the list manager already
            // had.
            listManager.SupportContentType = listManager.SupportContentType;

            GetListManagerCommon(listManager, listTemplate);
            AddToCache(listManager, listTemplate);

            return listManager;
        }

        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003BaseList list)
        {
            return GetListManager(list, false);
        }

        /// <summary>
        /// A null list matches none of the type tests. It therefore ends in the assertion and
        /// InvalidOperationException, not ArgumentNullException. Only the document and image
        /// library branches pass useListFromCache on; area listings and templates fall back to
        /// reading-or-refreshing caching.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPList GetListManager(SPS2003BaseList list, bool useListFromCache)
        {
            // More specific list types are tested first: document, image, area listing and
            // template, then plain list. Reordering these tests would send derived types to the
            // wrong overload. An unrecognised type asserts in debug builds and throws in all
            // builds.
            if (list is SPS2003DocumentLibrary)
            {
                return GetListManager(list as SPS2003DocumentLibrary, useListFromCache);
            }
            else if (list is SPS2003ImageLibrary)
            {
                return GetListManager(list as SPS2003ImageLibrary, useListFromCache);
            }
            else if (list is SPS2003AreaListing)
            {
                return GetListManager(list as SPS2003AreaListing);
            }
            else if (list is SPS2003ListTemplate)
            {
                return GetListManager(list as SPS2003ListTemplate);

            }
            else if (list is SPS2003List)
            {
                return GetListManager(list as SPS2003List);
            }
            System.Diagnostics.Debug.Assert(false);
            throw new InvalidOperationException("Unknown list type");
        }

        /// <summary>
        /// Returns the declared base type. For areas and WSS webs, the object returned is the Area
        /// or WSS built by the more specific overload.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.Site GetSiteManager(SPS2003Site site)
        {
            // Areas and WSS sites have their own overloads, so null and generic sites reach the
            // else branch. The null check there runs only after both type tests have failed.
            if (site is SPS2003Area)
            {
                return GetSiteManager(site as SPS2003Area);
            }
            else if (site is SPS2003Wss)
            {
                return GetSiteManager(site as SPS2003Wss);
            }
            else
            {
                if (site == null)
                {
                    throw new ArgumentNullException("site");
                }

                Talnelio.Common.SPS2003Handler.Site cachedSiteManager = GetSiteFromCache(site);
                if (cachedSiteManager != null)
                {
                    return cachedSiteManager;
                }

                // The root site id comes from casting GetRootSite() to SPS2003Site, which throws
                // InvalidCastException for a root of another type. The virtual server id is read
                // straight from GetVirtualServer(), so a null server throws
                // NullReferenceException.
                Talnelio.Common.SPS2003Handler.Site siteManager = new Talnelio.Common.SPS2003Handler.Site(
                    site.Guid,
                    site.Title,
                    site.Url,
                    site.SiteDbName,
                    site.Users,
                    ((SPS2003Site)site.GetRootSite()).Guid,
                    site.GetVirtualServer().Guid,
                    site.Description,
                    site.Owner, null);

                // The store's security object must be an SPSInfoStoreSecurity. Any other type
                // throws InvalidCastException before groups, roles, users or permissions are read.
                SPS2003Security.SPSInfoStoreSecurity infoStoreSecurity = (SPS2003Security.SPSInfoStoreSecurity)site.InfoStore.InfoStoreSecurity;

                // Cross-site groups come from the security object for this site, whatever the
                // store type.
                siteManager.CrossSiteGroups = infoStoreSecurity.GetSiteSPGroups(site);

                // SPSAreaList stores take roles from the security object. Other stores take the
                // site's own role definitions.
                if (site.InfoStore.InfoStoreType == InfoStoreType.SPSAreaList)
                {
                    siteManager.Roles = infoStoreSecurity.GetSiteSPRoles(site);
                }
                else
                {
                    siteManager.SetRoleDefinitions(site.Roles);
                }

                GetSiteManagerCommon(siteManager, site, infoStoreSecurity);
                AddToCache(siteManager, site);

                return siteManager;
            }
        }

        /// <summary>
        /// Unlike the generic site overload, the root id comes from the area's RootSiteId property
        /// rather than from the root site object. The root object is still fetched to read roles.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.Area GetSiteManager(SPS2003Area area)
        {
            if (area == null)
            {
                throw new ArgumentNullException("area");
            }

            Talnelio.Common.SPS2003Handler.Site cachedSiteManager = GetSiteFromCache(area);
            if (cachedSiteManager != null)
            {
                // The cast with "as" returns null if a non-Area object is cached under the same
                // URL. Callers then get null instead of a fresh conversion.
                return cachedSiteManager as Talnelio.Common.SPS2003Handler.Area;
            }

            var siteManager = new Talnelio.Common.SPS2003Handler.Area(area.Guid,
                area.Title,
                area.Url,
                area.SiteDbName,
                area.Users,
                area.RootSiteId,
                area.GetVirtualServer().Guid,
                area.Description,
                area.Owner,
                null);

            // GetRootSite() is called even when this area is the home area itself. In that case
            // roles come from the area's own root as returned by that call.
            var rootParent = (SPS2003HomeArea)area.GetRootSite();

            SPS2003Security.SPSInfoStoreSecurity infoStoreSecurity = (SPS2003Security.SPSInfoStoreSecurity)area.InfoStore.InfoStoreSecurity;

            siteManager.CrossSiteGroups = infoStoreSecurity.GetSiteSPGroups(area);
            // Roles come from the home area at the root, not from the area itself. The cast throws
            // if the root site is not an SPS2003HomeArea.
            siteManager.Roles = infoStoreSecurity.GetSiteSPRoles(rootParent);
            siteManager.TimeZone = area.TimeZone;
            // True for SPS2003HomeArea and any class derived from it, and false for every other
            // area.
            siteManager.IsHomeArea = area is SPS2003HomeArea;
            GetSiteManagerCommon(siteManager, area, infoStoreSecurity);
            AddToCache(siteManager, area);

            return siteManager;
        }

        /// <summary>
        /// Converts a WSS web. After the constructor it copies navigation, content types and site
        /// columns, then groups and roles, owner, security inheritance, language and the
        /// member/owner/visitor groups, and finally runs GetSiteManagerCommon.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.WSS GetSiteManager(SPS2003Wss wss)
        {
            if (wss == null)
            {
                throw new ArgumentNullException("wss");
            }

            Talnelio.Common.SPS2003Handler.Site cachedSiteManager = GetSiteFromCache(wss);
            if (cachedSiteManager != null)
            {
                // As for areas, a cached object of another Site class under the same URL makes
                // this return null.
                return cachedSiteManager as Talnelio.Common.SPS2003Handler.WSS;
            }

            var siteManager =
                new Talnelio.Common.SPS2003Handler.WSS(
                    wss.Guid,
                    wss.Title,
                    wss.Url,
                    wss.SiteDbName,
                    wss.Users,
                    wss.RootSiteId,
                    wss.GetVirtualServer().Guid,
                    wss.Description,
                    wss.Owner, null);

            // Description is assigned again although the constructor already received
            // wss.Description.
            siteManager.Description = wss.Description;
            siteManager.InheritNavigation = wss.InheritNavigation;
            siteManager.InheritCurrentNavigation = wss.InheritCurrentNavigation;
            siteManager.OnQuickLaunch = wss.OnQuickLaunch;
            siteManager.OnTopNavigationBar = wss.OnTopNavigationBar;
            siteManager.TimeZone = (wss.TimeZone);
            siteManager.QuickLaunch = wss.QuickLaunch;
            siteManager.TopNavigationBar = wss.TopNavigationBar;
            siteManager.IncludePageNavigation = wss.IncludePageNavigation;
            siteManager.IncludeSubSiteNavigation = wss.IncludeSubSiteNavigation;
            siteManager.GlobalIncludeSubSites = wss.GlobalIncludeSubSites;
            siteManager.GlobalIncludePages = wss.GlobalIncludePages;
            siteManager.CurrentIncludeSubsites = wss.CurrentIncludeSubsites;
            siteManager.CurrentIncludePages = wss.CurrentIncludePages;
            siteManager.ExcludedUrlsWithGuid = wss.ExcludedUrlsWithGuid;
            siteManager.ExcludedCurrentNavUrlsWithGuid = wss.ExcludedCurrentNavUrlsWithGuid;
            // Content types come from the site's own types plus template types whose names are not
            // yet taken. See ConvertSPSContentTypeToSiteManagerContentType.
            siteManager.ContentTypes = ConvertSPSContentTypeToSiteManagerContentType(wss).ToArray();
            // Site columns are converted only when present. When they are null, SiteColumns keeps
            // whatever the WSS constructor set.
            if (wss.SiteColumns != null)
            {
                siteManager.SiteColumns = SPS2003Converter.ConvertToPropertyCollection(wss.SiteColumns);
            }

            //
            // Set groups and roles
            //
            SPS2003Security.SPSInfoStoreSecurity infoStoreSecurity = (SPS2003Security.SPSInfoStoreSecurity)wss.InfoStore.InfoStoreSecurity;
            // In SPSAreaList stores, groups and roles both come from the security object for this
            // web. Other stores take groups from the root WSS and roles from the web's own role
            // definitions.
            if (wss.InfoStore.InfoStoreType == InfoStoreType.SPSAreaList)
            {
                siteManager.CrossSiteGroups = infoStoreSecurity.GetSiteSPGroups(wss);
                siteManager.Roles = infoStoreSecurity.GetSiteSPRoles(wss);
            }
            else
            {
                SPS2003RootWss rootWss = wss.GetRootSite() as SPS2003RootWss;
                // Outside area-list stores, the groups come from the root WSS when there is one,
                // and fall back to this site when there is not.
                siteManager.CrossSiteGroups = infoStoreSecurity.GetSiteSPGroups(rootWss ?? wss);
                siteManager.SetRoleDefinitions(wss.Roles);
            }

            // Owner is assigned again after the constructor, which was already given wss.Owner.
            siteManager.Owner = wss.Owner;
            siteManager.InheritedSecurity = wss.InheritSecurity;
            // Only a non-null Language sets LCID here. GetSiteManagerCommon repeats the same
            // assignment from the same site object.
            if (wss.Language != null)
            {
                siteManager.LCID = (uint)wss.Language.LanguageId;
            }

            //
            // Set site groups
            //
            foreach (Talnelio.Common.SPS2003Handler.Security.SPGroup spgroup in siteManager.CrossSiteGroups)
            {
                // Group ids are compared ignoring case. Each group is tested against the member id
                // first, then owner, then visitor. A group whose id matches both the member and
                // the owner setting becomes Members only. If several groups match the same
                // setting, the last one in CrossSiteGroups wins.
                if (!string.IsNullOrEmpty(wss.AssociateMemberGroup) && string.Compare(spgroup.SpsId, wss.AssociateMemberGroup, true) == 0)
                {
                    siteManager.Members = spgroup;
                }
                else if (!string.IsNullOrEmpty(wss.AssociateOwnerGroup) && string.Compare(spgroup.SpsId, wss.AssociateOwnerGroup, true) == 0)
                {
                    siteManager.Owners = spgroup;
                }
                else if (!string.IsNullOrEmpty(wss.AssociateVisitorGroup) && string.Compare(spgroup.SpsId, wss.AssociateVisitorGroup, true) == 0)
                {
                    siteManager.Visitors = spgroup;
                }
            }

            // The common step runs last and sets LCID and TimeZone again from the generic site.
            // When site.Language is null, the LCID set earlier in this method is kept.
            GetSiteManagerCommon(siteManager, wss, infoStoreSecurity);
            AddToCache(siteManager, wss);

            return siteManager;
        }

        /// <summary>
        /// Passes false, so the parent list is cached only during store reading or refreshing.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.ListItem GetFileManager(SPS2003File file)
        {
            return GetFileManager(file, false);
        }

        /// <summary>
        /// Builds the handler list item for a file. It filters and fixes the file's property values
        /// against the parent's columns, converts the parent list, and picks the item class from
        /// the store type and list base type. It then copies version, source item, attachments and
        /// welcome-page data before caching. useListFromCache affects only the parent list
        /// conversion.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.ListItem GetFileManager(SPS2003File file, bool useListFromCache)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // A cache hit returns the earlier object, including its SourceItem and ParentItem
            // links, without rechecking the file's current properties.
            Talnelio.Common.SPS2003Handler.ListItem cachedFileManager = GetListItemFromCache(file);
            if (cachedFileManager != null)
            {
                return cachedFileManager;
            }

            // Computed once and used inside the loop to decide whether the "url" column is
            // rewritten.
            bool fileParentIsAreaListing = file.Parent is SPS2003AreaListing;

            Dictionary<string, Talnelio.Common.SPS2003Handler.Property> properties = new Dictionary<string, Talnelio.Common.SPS2003Handler.Property>();

            // Only the parent's first children property set decides which file properties are
            // kept. The same rule applies to folders.
            InfoItemPropertySet parentChildrenPropertySet = file.Parent.ChildrenPropertySets[0];
            foreach (InfoItemProperty property in file.PropertySet)
            {
                if (property.Name != InfoItemProperty.UrlPropertyName &&
                    property.Name != InfoItemProperty.VersionPropertyName &&
                    property.Name != InfoItemProperty.NamePropertyName &&
                    property.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    object propertyValue = file.Properties[property];

                    if (propertyValue is DateTime)
                    {
                        DateTime date = (DateTime)propertyValue;
                        // This uses the same "today" marker and year clamping as the folder
                        // conversion. A value of exactly the marker becomes the current UTC time,
                        // even when automatic date fixing is off.
                        if (date == Utils.DateTimeTodayValueIndication)
                        {
                            propertyValue = DateTime.UtcNow;
                        }
                        else if (Options.OptionAutoFixDateTimeValues)
                        {
                            if (date.Year > 8900)
                            {
                                propertyValue = new DateTime(8900, 12, 31);
                            }
                            else if (date.Year < 1900)
                            {
                                propertyValue = new DateTime(1900, 1, 1);
                            }
                        }
                    }

                    if (parentChildrenPropertySet.Contains(property))
                    {
                        // For items in an area listing, the "url" column is replaced with the
                        // URL-path-encoded target of the item's link. If encoding throws, the raw
                        // LinkToItem object is stored instead of a string.
                        if (fileParentIsAreaListing && property.Name == "url")
                        {
                            try
                            {
                                if (file.LinkToItem != null)
                                {
                                    // UrlPathEncode is applied to the link target's URL. When
                                    // LinkToItem is null, the stored value of the "url" property
                                    // is kept.
                                    propertyValue = Utils.UrlPathEncode(file.LinkToItem.Url);
                                }
                            }
                            catch
                            {
                                // If the exception came from reading LinkToItem itself, that read
                                // is repeated here.
                                propertyValue = file.LinkToItem;
                            }
                        }
                        Talnelio.Common.SPS2003Handler.Property sharePointProperty = CreatePropertyFromInfoItemProperty(property, propertyValue);
                        if (!properties.ContainsKey(sharePointProperty.Name))
                            properties.Add(sharePointProperty.Name, sharePointProperty);
                    }
                }
            } // foreach

            // Credentials come from the store's network configuration. With no configuration the
            // item is built with a null credential.
            var networkConnectionManager = file.InfoStore.NetworkConfiguration;
            NetworkCredential credential = null;
            if (networkConnectionManager != null)
                credential = networkConnectionManager.TargetCredentials;

            Talnelio.Common.SPS2003Handler.PropertyCollection spsPropertySet =
                new Talnelio.Common.SPS2003Handler.PropertyCollection(properties.Values);

            SPS2003BaseList listFile = file.GetParentList();
            // The parent list goes through the dispatching overload, so its runtime type picks the
            // library, listing, template or plain list conversion.
            Talnelio.Common.SPS2003Handler.SPList listManager = GetListManager(listFile, useListFromCache);
            Talnelio.Common.SPS2003Handler.ListItem fileManager = null;
            // The item class is chosen by two things: the store type, and whether the parent list
            // has BaseType 3, which marks a discussion list. Only items outside SPSAreaList get
            // UniqueID and ExistingItemID here.
            if (file.InfoStore.InfoStoreType == InfoStoreType.SPSAreaList)
            {
                // SPSAreaList stores use DiscussionItem or ListItem without a UniqueID or
                // ExistingItemID. The discussion constructor takes no version comments or
                // credential, so the credential is set afterwards.
                if (listFile.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard) // Discussion
                {
                    fileManager =
                        new Talnelio.Common.SPS2003Handler.DiscussionItem(file.Name,
                                            file.Url,
                                            file.SpsId,
                                            listManager,
                                            spsPropertySet);
                    fileManager.Credential = credential;
                }
                else
                {
                    fileManager =
                        new Talnelio.Common.SPS2003Handler.ListItem(file.Name,
                                        file.Url,
                                        file.SpsId,
                                        file.VersionComments,
                                        listManager,
                                        spsPropertySet,
                                        credential);
                }
            }
            else
            {
                if (listFile.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard) // Discussion
                {
                    // A reply's parent item is converted recursively through GetFileManager. If
                    // ParentItem is not an SPS2003File, the "as" cast gives null and that call
                    // throws ArgumentNullException. If the parent converts to a class other than
                    // MOSSDiscussionItem, ParentItem is set to null.
                    fileManager =
                        new Talnelio.Common.SPS2003Handler.MOSSDiscussionItem(file.Name,
                                            file.Url,
                                            file.SpsId,
                                            listManager,
                                            spsPropertySet);
                    fileManager.UniqueID = file.InfoItemUniqueId;
                    ((Talnelio.Common.SPS2003Handler.MOSSDiscussionItem)fileManager).ExistingItemID = file.ExistingItemID; //primary key!
                    fileManager.Credential = credential;
                    // If this is a reply/child entry it will have a ParentItem reference
                    if (file.ParentItem != null && file.ParentItem != file)
                    {
                        ((Talnelio.Common.SPS2003Handler.MOSSDiscussionItem)fileManager).ParentItem = GetFileManager(file.ParentItem as SPS2003File) as Talnelio.Common.SPS2003Handler.MOSSDiscussionItem;
                    }
                }
                else
                {
                    // Ordinary items outside SPSAreaList stores get the existing item id as well
                    // as the unique id, so they can be matched to an existing target item.
                    fileManager =
                        new Talnelio.Common.SPS2003Handler.ListItem(file.Name, file.Url, file.SpsId, file.VersionComments, listManager, spsPropertySet, credential);
                    fileManager.UniqueID = file.InfoItemUniqueId;
                    fileManager.ExistingItemID = file.ExistingItemID; //primary key!
                }
            }

            // The version is read from the property bag. A value that is not a string becomes null
            // here.
            fileManager.Version = file.Properties[InfoItemProperty.VersionPropertyName] as string;
            fileManager.ProgId = file.ProgId;
            fileManager.PageZones = file.PageZones;
            // If the file itself has no version comment, the check-in comment property is used
            // instead.
            if (String.IsNullOrEmpty(file.VersionComments))
            {
                // When the check-in comment property holds no string, VersionComments is set to
                // null.
                fileManager.VersionComments = file.Properties["_CheckinComment"] as string;
            }

            if (file.DeploySource != null)
            {
                InfoItem deploySource = file.DeploySource;
                // A deploy source that is not a file becomes a bare ListItem with an empty id. Its
                // open-command URL is used when one exists, and its plain URL otherwise.
                if (deploySource is SPS2003File)
                {
                    // The deploy source is converted with the default flag, so its parent list is
                    // cached only during store reading or refreshing.
                    fileManager.SourceItem = GetFileManager((SPS2003File)deploySource);
                }
                else if (string.IsNullOrEmpty(deploySource.UrlForOpenCommand))
                {
                    // The empty string is passed as the item id, because a deploy source that is
                    // not a file has no SharePoint id to carry over.
                    fileManager.SourceItem = new Talnelio.Common.SPS2003Handler.ListItem(deploySource.Name, deploySource.Url, string.Empty);
                }
                else
                {
                    fileManager.SourceItem = new Talnelio.Common.SPS2003Handler.ListItem(deploySource.Name, deploySource.UrlForOpenCommand, string.Empty);
                }
            }

            FileDetails[] fileDetails = file.Attachments;
            // An empty attachment array is treated the same as null, and Attachments is left
            // unset.
            if (fileDetails != null && fileDetails.Length > 0)
            {
                // The attachment details are wrapped in a FileDetailsCollection, which is given
                // the source array.
                fileManager.Attachments =
                    new FileDetailsCollection(fileDetails);
            }

            fileManager.IsWelcomePage = file.IsWelcomePage;

            // Nested conversions (the parent list, the discussion parent and the deploy source)
            // run before this item is cached. A cycle among items therefore is not cut off by the
            // cache.
            AddToCache(fileManager, file);

            return fileManager;
        }

        /// <summary>
        /// Templates are not cached, so each call returns a new SPWebTemplate. IsVisible is the
        /// inverse of the source's IsHidden flag, and the remaining values are copied across
        /// unchanged.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.SPWebTemplate GetManagerTemplate(SPS2003SiteTemplate siteTemplate)
        {
            if (siteTemplate == null)
            {
                throw new ArgumentNullException("siteTemplate");
            }

            Talnelio.Common.SPS2003Handler.SPWebTemplate spWebTemplate =
                new Talnelio.Common.SPS2003Handler.SPWebTemplate(siteTemplate.Name,
                    siteTemplate.TemplateId,
                    siteTemplate.Title,
                    siteTemplate.ImageUrl,
                    siteTemplate.IsPortal,
                    siteTemplate.IsUnique,
                    siteTemplate.IsCustom);

            spWebTemplate.IsVisible = !siteTemplate.IsHidden;
            spWebTemplate.WebTemplateFeatureId = siteTemplate.WebTemplateFeatureId;
            spWebTemplate.AssociatedSiteFeatures = siteTemplate.AssociatedSiteFeatures;
            spWebTemplate.BaseTemplateName = siteTemplate.BaseTemplateName;
            spWebTemplate.ContentTypes = siteTemplate.ContentTypes;
            spWebTemplate.WebFeatures = siteTemplate.WebFeatures;

            return spWebTemplate;
        }

        /// <summary>
        /// No argument check and no caching. A null server throws NullReferenceException when Guid
        /// is read, and each call builds a new VirtualServer from the id and URL.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.VirtualServer GetVirtualServerManager(SPS2003VirtualServer vs)
        {
            return new Talnelio.Common.SPS2003Handler.VirtualServer(vs.Guid, vs.Url);
        }

        /// <summary>
        /// Clears only the list cache. Folder, site and list-item entries stay, and may still refer
        /// to list managers that were cleared here.
        /// </summary>
        public static void ClearListManagerCache()
        {
            lock (_listManagerCache)
                _listManagerCache.Clear();
        }

        public static void ClearCache()
        {
            // Each cache is cleared under its own lock, one at a time, so the four are not cleared
            // as a single atomic step.
            lock (_folderManagerCache)
                _folderManagerCache.Clear();

            lock (_listManagerCache)
                _listManagerCache.Clear();

            lock (_siteManagerCache)
                _siteManagerCache.Clear();

            lock (_listItemManagerCache)
                _listItemManagerCache.Clear();
        }

        /// <summary>
        /// Copies the settings that every list kind shares. Each GetListManager overload calls it
        /// after its type-specific assignments, so these values overwrite any earlier ones.
        /// </summary>
        private static void GetListManagerCommon(Talnelio.Common.SPS2003Handler.SPList listManager, SPS2003BaseList list)
        {
            listManager.EnableMinorVersion = list.EnableMinorVersion;
            listManager.RequireCheckout = list.RequireCheckOut;
            listManager.MultipleDataList = list.MultipleDataList;
            listManager.SupportFolderCreation = list.SupportFolders;
            listManager.InheritedSecurity = list.InheritSecurity;
            listManager.FeatureId = list.FeatureId;
            listManager.SourceXml = list.SourceXml;
            listManager.Views = list.Views;
            listManager.HandleViews = list.HandleViewsOption;
        }

        /// <summary>
        /// Applies the settings shared by all site kinds: users and permissions from the security
        /// object, custom metadata, property bag, welcome page, locale, language, time zone and
        /// publishing flags.
        /// </summary>
        private static void GetSiteManagerCommon(Talnelio.Common.SPS2003Handler.Site siteManager,
            SPS2003Site site, SPS2003Security.SPSInfoStoreSecurity infoStoreSecurity)
        {
            siteManager.SiteUsers = infoStoreSecurity.GetSiteSPUsers(site);
            // The permission cast follows the same rule as for lists: a result of another type
            // throws InvalidCastException.
            siteManager.Permissions = (Talnelio.Common.SPS2003Handler.Security.SPPermissionCollection)infoStoreSecurity[site];

            siteManager.SourceSiteCustomMetaData = site.SourceSiteCustomMetaData;
            siteManager.PropertyBag = site.PropertyBag;
            siteManager.IsSPS2003PortalArea = site.IsSPS2003PortalArea;
            siteManager.WelcomePageUrl = site.WelcomePageUrl;

            // LocaleId and LCID are set only when the source value is present, so a null Locale or
            // Language leaves the value already on the handler object.
            if (site.Locale != null)
                siteManager.LocaleId = (uint)site.Locale.LanguageId;

            if (site.Language != null)
                siteManager.LCID = (uint)site.Language.LanguageId;

            // TimeZone is set unconditionally, so any time zone set earlier by the area or WSS
            // conversion is replaced by site.TimeZone.
            siteManager.TimeZone = site.TimeZone;
            siteManager.IsPublishingActivated = site.IsPublishingActivated;
            siteManager.IsPublishingInfrastructureActivated = site.IsPublishingInfrastructureActivated;
        }

        #region cache management

        /// <summary>
        /// Dispatches on the source item's type. Lists go to AddListToCache, folders, sites and
        /// files to their own dictionaries, and any other item type is not cached. For each URL the
        /// first object stored stays. A later add for the same URL is ignored, even though the
        /// caller still returns its newer object.
        /// </summary>
        private static void AddToCache(object manager, InfoItem item, bool addListToCache = false)
        {
            // Reads and writes to the caches only happen while the info store is reading or
            // refreshing, so a converter built at any other time is not reused later. Lists are
            // the exception: the caller can still cache them outside those phases through
            // addListToCache.
            if (item.InfoStore.IsReading || item.InfoStore.IsRefreshing)
            {
                // Lists are tested first, so a list type that also derived from one of the later
                // types would still go to the list cache.
                if (item is SPS2003BaseList)
                {
                    AddListToCache(manager, item);
                }
                else if (item is SPS2003Folder)
                {
                    lock (_folderManagerCache)
                    {
                        // Caches are bounded by wiping them, not by eviction. Once the count
                        // exceeds the limit the whole dictionary is cleared before the new entry
                        // is added, so a cache can hold at most limit + 1 entries. For example,
                        // with CACHE_SIZE_FOLDER = 50 the 52nd add finds 51 entries, clears them,
                        // and leaves just that one.
                        if (_folderManagerCache.Count > CACHE_SIZE_FOLDER)
                        {
                            _folderManagerCache.Clear();
                        }

                        if (!_folderManagerCache.ContainsKey(item.Url))
                        {
                            _folderManagerCache.Add(item.Url, (Talnelio.Common.SPS2003Handler.Folder)manager);
                        }
                    }
                }
                else if (item is SPS2003Site)
                {
                    // The site cache holds Sites, Areas and WSS objects together under their URLs.
                    // This is why the area and WSS lookups cast a cached hit back to their own
                    // class.
                    lock (_siteManagerCache)
                    {
                        // With CACHE_SIZE_SITE = 20, the 22nd add finds 21 entries, clears them,
                        // and stores only the new site.
                        if (_siteManagerCache.Count > CACHE_SIZE_SITE)
                        {
                            _siteManagerCache.Clear();
                        }

                        if (!_siteManagerCache.ContainsKey(item.Url))
                        {
                            _siteManagerCache.Add(item.Url, (Talnelio.Common.SPS2003Handler.Site)manager);
                        }
                    }
                }
                else if (item is SPS2003File)
                {
                    lock (_listItemManagerCache)
                    {
                        // With CACHE_SIZE_LISTITEM = 100, up to 101 items are cached before the
                        // next add clears the dictionary.
                        if (_listItemManagerCache.Count > CACHE_SIZE_LISTITEM)
                        {
                            _listItemManagerCache.Clear();
                        }

                        if (!_listItemManagerCache.ContainsKey(item.Url))
                        {
                            _listItemManagerCache.Add(item.Url, (Talnelio.Common.SPS2003Handler.ListItem)manager);
                        }
                    }
                }
            }
            else if (addListToCache && (item is SPS2003BaseList))
            {
                AddListToCache(manager, item);
            }
        }

        /// <summary>
        /// Shared by both list paths in AddToCache. The manager is cast to SPList, and a manager of
        /// another type throws InvalidCastException while the lock is held.
        /// </summary>
        private static void AddListToCache(object manager, InfoItem item)
        {
            lock (_listManagerCache)
            {
                // With CACHE_SIZE_LIST = 20, the cache is wiped when the 22nd list is added.
                if (_listManagerCache.Count > CACHE_SIZE_LIST)
                {
                    _listManagerCache.Clear();
                }

                if (!_listManagerCache.ContainsKey(item.Url))
                {
                    _listManagerCache.Add(item.Url, (Talnelio.Common.SPS2003Handler.SPList)manager);
                }
            }
        }

        /// <summary>
        /// Reads the folder cache only while the folder's store is reading or refreshing. At any
        /// other time it returns null and skips the lock.
        /// </summary>
        private static Talnelio.Common.SPS2003Handler.Folder GetFolderFromCache(SPS2003Folder folder)
        {
            Talnelio.Common.SPS2003Handler.Folder manager = null;

            if (folder.InfoStore.IsReading || folder.InfoStore.IsRefreshing)
            {
                lock (_folderManagerCache)
                {
                    _folderManagerCache.TryGetValue(folder.Url, out manager);
                }
            }

            return manager;
        }

        /// <summary>
        /// The useListFromCache default is false, so overloads that do not pass it read the cache
        /// only during store reading or refreshing.
        /// </summary>
        private static Talnelio.Common.SPS2003Handler.SPList GetListFromCache(SPS2003BaseList list, bool useListFromCache = false)
        {
            Talnelio.Common.SPS2003Handler.SPList manager = null;

            // The non-short-circuit "|" evaluates both sides. It gives the same result as "||"
            // here because useListFromCache is a plain bool with no side effects. A lookup happens
            // during reading or refreshing, or whenever the caller asks for it.
            if ((list.InfoStore.IsReading || list.InfoStore.IsRefreshing) | useListFromCache)
            {
                lock (_listManagerCache)
                {
                    _listManagerCache.TryGetValue(list.Url, out manager);
                }
            }

            return manager;
        }

        /// <summary>
        /// The site cache is read by URL only. An entry made for one site class is returned to
        /// callers asking for another class, which then cast it themselves.
        /// </summary>
        private static Talnelio.Common.SPS2003Handler.Site GetSiteFromCache(SPS2003Site site)
        {
            Talnelio.Common.SPS2003Handler.Site manager = null;

            if (site.InfoStore.IsReading || site.InfoStore.IsRefreshing)
            {
                lock (_siteManagerCache)
                {
                    _siteManagerCache.TryGetValue(site.Url, out manager);
                }
            }

            return manager;
        }

        /// <summary>
        /// Reads list items under the same reading-or-refreshing rule as folders and sites.
        /// </summary>
        private static Talnelio.Common.SPS2003Handler.ListItem GetListItemFromCache(SPS2003File file)
        {
            Talnelio.Common.SPS2003Handler.ListItem manager = null;

            if (file.InfoStore.IsReading || file.InfoStore.IsRefreshing)
            {
                lock (_listItemManagerCache)
                {
                    _listItemManagerCache.TryGetValue(file.Url, out manager);
                }
            }

            return manager;
        }


        #endregion

        #endregion
        #region conversion

        /// <summary>
        /// Maps a source property type to a handler property type. Several source types share a
        /// target: Number and FloatingPoint both give Number, DocLinks and HyperLink give URL, and
        /// HTML, XML, Computed and every unlisted type give Note.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.PropertyType InfoItemPropertyTypeToSpsPropertyType(InfoItemProperty infoItemProperty)
        {
            switch (infoItemProperty.PropertyType)
            {
                case PropertyType.Text:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Text;

                case PropertyType.DateTime:
                    return Talnelio.Common.SPS2003Handler.PropertyType.DateTime;

                case PropertyType.Choice:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Choice;

                case PropertyType.MultipleChoice:
                    return Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice;

                case PropertyType.User:
                    return Talnelio.Common.SPS2003Handler.PropertyType.User;

                case PropertyType.UserMulti:
                    return Talnelio.Common.SPS2003Handler.PropertyType.UserMulti;

                case PropertyType.Number:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Number;

                case PropertyType.Integer:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Integer;

                case PropertyType.Note:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Note;

                case PropertyType.FloatingPoint:
                    // A floating-point source column becomes a Number column.
                    return Talnelio.Common.SPS2003Handler.PropertyType.Number;

                case PropertyType.Currency:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Currency;

                case PropertyType.Counter:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Counter;

                case PropertyType.LookUpMulti:
                    return Talnelio.Common.SPS2003Handler.PropertyType.LookupMulti;

                case PropertyType.DocLinks:
                    // Document links and hyperlinks map to the same URL type, so the target cannot
                    // tell them apart by type.
                    return Talnelio.Common.SPS2003Handler.PropertyType.URL;

                case PropertyType.Thumbnail:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Thumbnail;

                case PropertyType.HyperLink:
                    return Talnelio.Common.SPS2003Handler.PropertyType.URL;

                case PropertyType.Boolean:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Boolean;

                case PropertyType.HTML:
                case PropertyType.XML:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Note;

                case PropertyType.Lookup:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Lookup;

                case PropertyType.File:
                    return Talnelio.Common.SPS2003Handler.PropertyType.File;

                case PropertyType.ContentTypeComputed:
                    return Talnelio.Common.SPS2003Handler.PropertyType.ContentTypeId;

                case PropertyType.Computed:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Note;

                case PropertyType.Guid:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Guid;

                case PropertyType.Geolocation:
                    return Talnelio.Common.SPS2003Handler.PropertyType.Geolocation;

                default:
                    // Unknown or new source types fall back to Note, so a new enum value converts
                    // without error but as a text note.
                    return Talnelio.Common.SPS2003Handler.PropertyType.Note;
            }
        }

        /// <summary>
        /// Converts a column definition with no item value. List, library and content-type
        /// conversions use this form.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.Property CreatePropertyFromInfoItemProperty(InfoItemProperty property)
        {
            return SPS2003Converter.CreatePropertyFromInfoItemProperty(property, null);
        }

        /// <summary>
        /// Builds one handler Property from a source property and an optional value. The
        /// constructor takes the core fields, and the steps after it apply extra-data entries and
        /// subtype-specific details.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.Property CreatePropertyFromInfoItemProperty(InfoItemProperty property, object value)
        {
            // extraData is a cloned copy of the property's entries. All later checks read this
            // copy, and setting extra data on the result does not change the source property.
            Dictionary<string, string> extraData = property.ExtraDataCloned;

            var origName = property.GetExtraData("PropertyOrigNameEntry");
            // When no original internal name was recorded, it is derived by XML-encoding the
            // display-independent name. For example, "My Field" becomes "My_x0020_Field".
            if (string.IsNullOrEmpty(origName))
            {
                origName = XmlConvert.EncodeName(property.Name);
            }

            // ReadOnly is true when either CanBeModified or CanChangeValue is false. For example,
            // CanBeModified true with CanChangeValue false gives a read-only property. Required is
            // the inverse of CanBeEmpty, and ListValues becomes an array, or null when there are
            // none. Choice format is always Dropdown here.
            Talnelio.Common.SPS2003Handler.Property result =
                new Talnelio.Common.SPS2003Handler.Property(property.Name,
                                    origName,
                                    property.DisplayName,
                                    property.Description,
                                    InfoItemPropertyTypeToSpsPropertyType(property),
                                    !property.CanBeModified || !property.CanChangeValue, // Default, may be overridden below
                                    property.IsHidden,
                                    !property.CanBeEmpty,
                                    property.DefaultValue,
                                    value,
                                    property.ListValues == null ? null : property.ListValues.ToArray(),
                                    Talnelio.Common.SPS2003Handler.ChoiceFormatsEnum.Dropdown,
                                    property.CanAddValues,
                                    property.BuiltInProperty);
            // The constructor was already given the same expression, so this only reassigns an
            // unchanged value when it is true.
            if (result.ReadOnly)
                result.ReadOnly = !property.CanBeModified || !property.CanChangeValue;

            // Percentage, decimals, maximum text length and integer bounds are copied as the raw
            // extra-data strings, without parsing.
            if (extraData.ContainsKey("Percentage"))
                result.IsPercentage = extraData["Percentage"];

            if (extraData.ContainsKey("Decimals"))
                result.DecimalPlaces = extraData["Decimals"];

            if (extraData.ContainsKey("PropertyMaxTextLengthEntry"))
                result.MaxLength = extraData["PropertyMaxTextLengthEntry"];

            if (extraData.ContainsKey("PropertyMinIntegerEntry"))
                result.MinValue = extraData["PropertyMinIntegerEntry"];

            if (extraData.ContainsKey("PropertyMaxIntegerEntry"))
                result.MaxValue = extraData["PropertyMaxIntegerEntry"];

            // The date format is copied only for SPS2003InfoItemProperty sources whose mapped type
            // is DateTime.
            if (property is MetaData.SPS2003InfoItemProperty && result.Type == Talnelio.Common.SPS2003Handler.PropertyType.DateTime)
                result.DateFormat = ((MetaData.SPS2003InfoItemProperty)property).DateTimeFormat;

            if (extraData.ContainsKey("PropertyNoteTextType"))
            {
                // The cast throws for a property that carries this key but is not an
                // SPS2003InfoItemProperty. A "FullHtml" rich text mode overrides the copied type
                // with EnhancedRichText.
                result.NoteTextType = ((MetaData.SPS2003InfoItemProperty)property).NoteTextType;
                if (extraData.ContainsKey("RichTextMode") && extraData["RichTextMode"] == "FullHtml")
                {
                    result.NoteTextType = Talnelio.Common.SPS2003Handler.NoteTextTypeEnum.EnhancedRichText;
                }
            }

            // A missing currency format entry gives an empty Format string rather than leaving the
            // earlier value.
            if (extraData.ContainsKey("PropertyFormatCurrencyEntry"))
                result.Format = extraData["PropertyFormatCurrencyEntry"];
            else
                result.Format = string.Empty;

            // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding white
            // space. Any other value throws FormatException, which is not caught here, unlike the
            // LCID, RichText and Hidden parses below.
            if (extraData.ContainsKey("PropertyDefaultViewEntry"))
                result.DefaultView = Boolean.Parse(extraData["PropertyDefaultViewEntry"]);
            else
                result.DefaultView = false;

            // Order is always copied, whatever the property's subtype.
            result.Order = property.Order;

            // Group is copied only from SPS2003InfoItemProperty sources. Other sources leave Group
            // at whatever the constructor set.
            if (property is MetaData.SPS2003InfoItemProperty)
                result.Group = ((MetaData.SPS2003InfoItemProperty)property).Group;

            // For choice and multi-choice columns, the multiple-values flag is copied. The user
            // selection mode is copied as well when the source is an SPS2003InfoItemProperty.
            if ((result.Type == Talnelio.Common.SPS2003Handler.PropertyType.Choice) || (result.Type == Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice))
            {
                result.AllowMultipleValues = property.AllowMultipleValues;
                if (property is MetaData.SPS2003InfoItemProperty)
                    result.UserSelectionMode = ((MetaData.SPS2003InfoItemProperty)property).UserSelectionMode;
            }

            // Lookups copy the multiple-values flag as well, whatever their source subtype.
            if (result.IsLookup)
            {
                result.AllowMultipleValues = property.AllowMultipleValues;
            }

            if (extraData.ContainsKey("PropertyExtraAttributesEntry"))
            {
                result.ExtraAttributes = extraData["PropertyExtraAttributesEntry"];
                // The extra data is copied onto the result only when the extra-attributes entry
                // exists. Without that entry none of the keys are forwarded.
                foreach (KeyValuePair<string, string> pair in extraData)
                {
                    result.SetExtraData(pair.Key, pair.Value);
                }
            }

            // An LCID entry that is not a valid integer is ignored, and LCID keeps the value set
            // earlier.
            try
            {
                if (extraData.ContainsKey("PropertyLCIDEntry"))
                    result.LCID = Int32.Parse(extraData["PropertyLCIDEntry"]);
            }
            catch { }

            // A RichText entry that is not a valid boolean is ignored.
            if (extraData.ContainsKey("RichText"))
            {
                try
                {
                    result.RichText = Boolean.Parse(extraData["RichText"]);
                }
                catch { }
            }

            // A valid Hidden entry overrides the IsHidden value passed to the constructor. The
            // content-type conversions rely on this when they write a "Hidden" entry onto cloned
            // fields.
            if (extraData.ContainsKey("Hidden"))
            {
                try
                {
                    result.Hidden = Boolean.Parse(extraData["Hidden"]);
                }
                catch { }
            }

            // The web a lookup refers to is resolved only when the converted property already has
            // an id for it. The result then replaces both the URL and the id.
            if (result.IsLookup && !string.IsNullOrEmpty(result.IdOfWebLookingAt))
            {
                string url;
                Guid id;
                // The helper works from the source property and returns both the web URL and its
                // id.
                SPS2003.Utilities.LookupUtils.GetUrlAndGuidOfLookingAtWeb(property, out url, out id);
                result.UrlOfWebLookingAt = url;
                result.IdOfWebLookingAt = id.ToString();
            }

            return result;
        }

        /// <summary>
        /// Converts a column set without values, skipping the four names carried elsewhere. Unlike
        /// the folder and file paths, there is no duplicate-name check here.
        /// </summary>
        public static Talnelio.Common.SPS2003Handler.PropertyCollection ConvertToPropertyCollection(InfoItemPropertySet propertySet)
        {
            Talnelio.Common.SPS2003Handler.PropertyCollection properties = new Talnelio.Common.SPS2003Handler.PropertyCollection();
            foreach (InfoItemProperty property in propertySet)
            {
                if (property.Name != InfoItemProperty.NamePropertyName
                    && property.Name != InfoItemProperty.UrlPropertyName
                    && property.Name != InfoItemProperty.VersionPropertyName
                    && property.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    Talnelio.Common.SPS2003Handler.Property sharePointProperty = CreatePropertyFromInfoItemProperty(property);

                    properties.Add(sharePointProperty);
                }
            }
            return properties;
        }

        /// <summary>
        /// Rebuilds source content types from a list manager's content types by matching each field
        /// to a column of the list. When the manager has no content types, the result is an empty
        /// list.
        /// </summary>
        public static List<MetaData.SPS2007ContentType> ConvertListManagerContentTypeToSPSContentType(SPS2003BaseList list, Talnelio.Common.SPS2003Handler.SPList listManager)
        {
            Dictionary<string, InfoItemProperty> byID = new Dictionary<string, InfoItemProperty>();
            Dictionary<string, InfoItemProperty> byName = new Dictionary<string, InfoItemProperty>();
            foreach (InfoItemProperty fld in list.ChildrenPropertySet)
            {
                // A later property with the same name or SPID overwrites an earlier one in these
                // maps.
                byName[fld.Name] = fld;
                if (fld is MetaData.SPS2003InfoItemProperty)
                {
                    MetaData.SPS2003InfoItemProperty spsFld = fld as MetaData.SPS2003InfoItemProperty;
                    // Columns with a null SPID can be found only by name.
                    if (spsFld.SPID != null)
                        byID[spsFld.SPID] = spsFld;
                }
            }

            // Create our items and remap fields first
            List<MetaData.SPS2007ContentType> ct = new List<MetaData.SPS2007ContentType>();
            if (listManager.ContentTypes != null)
            {
                foreach (SPContentTypeData d in listManager.ContentTypes)
                {
                    // The source content type is built from the handler data. Only fields found
                    // among the list's columns are added to it.
                    MetaData.SPS2007ContentType sc = new MetaData.SPS2007ContentType(d);
                    foreach (SPFieldData f in d.Fields)
                    {
                        InfoItemProperty property;
                        // A field is matched by internal name first, then by SharePoint id. Fields
                        // with no match are dropped from the content type silently.
                        if (!byName.TryGetValue(f.InternalName, out property))
                        {
                            byID.TryGetValue(f.Id.ToString(), out property);
                        }

                        if (property != null)
                        {
                            // The property is cloned so that hidden and required overrides stay
                            // local to this content type and do not change the list's column.
                            InfoItemProperty p = property.Clone();

                            // For example, a column with CanBeEmpty true used by a field with
                            // Required true gets CanBeEmpty false and the "Required" entry "True".
                            // Convert.ToString on a bool gives "True" or "False".
                            if (p.CanBeEmpty != !f.Required ||
                                p.IsHidden != f.Hidden)
                            {
                                if (p.IsHidden != f.Hidden)
                                {
                                    p.IsHidden = f.Hidden;
                                    p.SetExtraData("Hidden", Convert.ToString(f.Hidden));
                                }
                                if (p.CanBeEmpty != !f.Required)
                                {
                                    p.CanBeEmpty = !f.Required;
                                    p.SetExtraData("Required", Convert.ToString(f.Required));
                                }
                            }

                            // The clone is cast to SPS2003InfoItemProperty. Any other column type
                            // throws InvalidCastException, and nothing here catches it, so the
                            // whole conversion fails.
                            sc.AddField((MetaData.SPS2003InfoItemProperty)p);
                        }
                    }
                    ct.Add(sc);
                }
            }

            return ct;
        }

        /// <summary>
        /// Copies the scalar content-type fields one to one. Fields are not filled here; every
        /// caller adds the converted fields to the result afterwards.
        /// </summary>
        public static SPContentTypeData ConvertToSPContentTypeData(MetaData.SPS2007ContentType sps2007ContentType)
        {
            SPContentTypeData spcd =
                new SPContentTypeData()
                {
                    Name = sps2007ContentType.Name,
                    ParentContentTypeId = sps2007ContentType.ParentContentTypeId,
                    Description = sps2007ContentType.Description,
                    DisplayFormTemplateName = sps2007ContentType.DisplayFormTemplateName,
                    DisplayFormUrl = sps2007ContentType.DisplayFormUrl,
                    DocumentTemplate = sps2007ContentType.DocumentTemplate,
                    DocumentTemplateUrl = sps2007ContentType.DocumentTemplateUrl,
                    EditFormTemplateName = sps2007ContentType.EditFormTemplateName,
                    EditFormUrl = sps2007ContentType.EditFormUrl,
                    Group = sps2007ContentType.Group,
                    Id = sps2007ContentType.Id,
                    NewDocumentControl = sps2007ContentType.NewDocumentControl,
                    NewFormTemplateName = sps2007ContentType.NewFormTemplateName,
                    NewFormUrl = sps2007ContentType.NewFormUrl,
                    ReadOnly = sps2007ContentType.ReadOnly,
                    RequireClientRenderingOnNew = sps2007ContentType.RequireClientRenderingOnNew,
                    SchemaXml = sps2007ContentType.SchemaXml,
                    Scope = sps2007ContentType.Scope,
                    Sealed = sps2007ContentType.Sealed,
                    Version = sps2007ContentType.Version
                };

            return spcd;
        }

        /// <summary>
        /// Converts a plain list's content types for the list manager. Any exception while
        /// converting a type drops that type and moves on.
        /// </summary>
        public static List<SPContentTypeData> ConvertSPSContentTypeToListManagerContentType(SPS2003List list)
        {
            List<SPContentTypeData> result = new List<SPContentTypeData>();

            foreach (MetaData.SPS2007ContentType sps in list.ContentTypes)
            {
                try
                {
                    SPContentTypeData spcd = ConvertToSPContentTypeData(sps);

                    // The typed foreach casts each field to SPS2003InfoItemProperty. A null field
                    // or a field of another type throws inside the try, so the whole content type
                    // is dropped rather than the single field.
                    foreach (MetaData.SPS2003InfoItemProperty f in sps.Fields)
                    {
                        Talnelio.Common.SPS2003Handler.Property p = CreatePropertyFromInfoItemProperty(f);
                        spcd.Fields.Add(Talnelio.Common.SPS2003Handler.Property.ToField(p));
                    }

                    result.Add(spcd);
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// Converts a web's own content types, skipping null fields and dropping any type that
        /// throws. It then appends template content types as described below.
        /// </summary>
        public static List<SPContentTypeData> ConvertSPSContentTypeToSiteManagerContentType(SPS2003Wss wss)
        {
            List<SPContentTypeData> result = new List<SPContentTypeData>();

            foreach (MetaData.SPS2007ContentType sps in wss.ContentTypes)
            {
                try
                {
                    // Conversion is inside the try, so an error in ConvertToSPContentTypeData also
                    // drops just that content type.
                    SPContentTypeData spcd = ConvertToSPContentTypeData(sps);

                    foreach (MetaData.SPS2003InfoItemProperty f in sps.Fields)
                    {
                        if (f != null)
                        {
                            Talnelio.Common.SPS2003Handler.Property p = CreatePropertyFromInfoItemProperty(f);
                            spcd.Fields.Add(Talnelio.Common.SPS2003Handler.Property.ToField(p));
                        }
                    }
                    result.Add(spcd);
                }
                catch
                {

                }
            }

            if (wss.Template != null && wss.Template.ContentTypes != null && wss.Template.ContentTypes.Count > 0)
            {
                foreach (SPContentTypeData ct in wss.Template.ContentTypes)
                {
                    // Template content types are appended after the site's own types. Hidden-group
                    // types and the listed id are excluded, and a template type is added only when
                    // no type with the same name exists yet, so the site's versions win.
                    if (ct.Group == "_Hidden")
                        continue;

                    if (ct.Id == "0x0120D520")
                        continue;

                    // Names are compared with ==, which is ordinal and case-sensitive. A template
                    // type "Item" is skipped when the site already has "Item", but is still added
                    // next to "item".
                    if (result.Where((n) => n.Name == ct.Name).ToList().Count() == 0)
                    {
                        // The template's own SPContentTypeData object is added, not a copy, so
                        // later changes to the result also affect the template's list.
                        result.Add(ct);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds source content types from the site manager's content types for a WSS web. It
        /// indexes the site columns of the web and its WSS ancestors, then for each field it skips
        /// read-only ones, finds the nearest matching column and clones it. Hidden, required and
        /// display-name changes are written into the clone and its extra-attribute XML. Errors are
        /// logged per field and per content type.
        /// </summary>
        public static List<MetaData.SPS2007ContentType> ConvertSiteManagerContentTypeToSPSContentType(SPS2003Wss wss, Talnelio.Common.SPS2003Handler.Site siteManager)
        {
            Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>> byID =
                new Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>>();
            Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>> byName =
                new Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>>();

            // Site columns are indexed for this web and every WSS ancestor. A failure on one web
            // leaves that web's maps empty but still registered, so the lookup loop below can
            // index them safely.
            SPS2003Wss _rover = wss;
            while (_rover != null)
            {
                try
                {
                    // The maps use the invariant culture comparer, which is case-sensitive, so
                    // "Title" and "title" are separate columns.
                    byID[_rover] = new Dictionary<string, InfoItemProperty>(StringComparer.InvariantCulture);
                    byName[_rover] = new Dictionary<string, InfoItemProperty>(StringComparer.InvariantCulture);
                    if (_rover.SiteColumns != null)
                    {
                        foreach (InfoItemProperty fld in _rover.SiteColumns)
                        {
                            byName[_rover][fld.Name] = fld;
                            if (fld is MetaData.SPS2003InfoItemProperty)
                            {
                                MetaData.SPS2003InfoItemProperty spsFld = fld as MetaData.SPS2003InfoItemProperty;
                                if (spsFld.SPID != null)
                                    byID[_rover][spsFld.SPID] = spsFld;
                            }
                        }
                    }
                }
                catch { }
                // The walk stops at the first parent that is not an SPS2003Wss, such as an area,
                // so columns above that point are not indexed.
                _rover = _rover.Parent as SPS2003Wss;
            }

            // Create our items and remap fields first
            List<MetaData.SPS2007ContentType> ct =
                new List<MetaData.SPS2007ContentType>();
            foreach (SPContentTypeData d in siteManager.ContentTypes)
            {
                try
                {
                    MetaData.SPS2007ContentType sc =
                        new MetaData.SPS2007ContentType(d);

                    foreach (SPFieldData f in d.Fields)
                    {
                        try
                        {
                            // Don't include anything that is hidden from the target
                            int result = string.Compare(f.Group, "_Hidden");
                            // The four clauses reduce to "f.ReadOnlyField is true": group and
                            // Hidden do not change the outcome. Every read-only field is skipped
                            // except a Calculated one outside the "_Hidden" group, which falls
                            // through and is converted.
                            if (result == 0 && f.Hidden && f.ReadOnlyField ||
                                result == 0 && f.ReadOnlyField ||
                                result != 0 && f.Hidden && f.ReadOnlyField ||
                                result != 0 && f.ReadOnlyField)
                            {
                                if (!(string.Compare(f.TypeAsString, "Calculated") == 0 && result != 0 && f.ReadOnlyField))
                                {
                                    continue;
                                }
                            }

                            InfoItemProperty property;
                            SPS2003Wss _property_rover = wss;
                            // Column lookup walks from this web up through its parents and stops
                            // at the first match. A nearer web's column shadows an inherited
                            // column with the same name.
                            do {
                                // The maps for every web on this chain were registered in the loop
                                // above, even for webs whose columns failed to load, so these
                                // indexers find an entry.
                                if (!byName[_property_rover].TryGetValue(f.InternalName, out property))
                                {
                                    byID[_property_rover].TryGetValue(f.Id.ToString(), out property);
                                }
                                _property_rover = _property_rover.Parent as SPS2003Wss;
                            } while (property == null && _property_rover != null);

                            // A field with no matching column on any web of the chain is logged by
                            // internal name and left out of the content type.
                            if (property == null)
                            {
                                Log.WriteLine(typeof(SPS2003Converter), "Unable to find property:{0} in property collection", f.InternalName);
                                continue;
                            }

                            // The clone takes the content-type-specific changes. Some updates
                            // below are also written to the original column.
                            InfoItemProperty p = property.Clone();

                            XmlDocument propXml = new XmlDocument();
                            string props = p.GetExtraData("PropertyExtraAttributesEntry");
                            // LoadXml throws when the extra-attributes entry is missing or is not
                            // XML. The catch below then logs the error and skips just this field.
                            propXml.LoadXml(props);
                            // Snapshot of the XML before any change, used at the end to decide
                            // whether to write it back.
                            string origProps = propXml.InnerXml;

                            if (p.CanBeEmpty != !f.Required ||
                                p.IsHidden != f.Hidden)
                            {
                                if (p.IsHidden != f.Hidden)
                                {
                                    p.IsHidden = f.Hidden;

                                    // A missing Hidden attribute is appended to the root element,
                                    // and an existing one is overwritten with "True" or "False".
                                    if (propXml.DocumentElement.Attributes["Hidden"] == null)
                                    {
                                        var att = propXml.CreateAttribute("Hidden");
                                        att.Value = Convert.ToString(f.Hidden);
                                        propXml.DocumentElement.Attributes.Append(att);
                                    }
                                    else
                                    {
                                        propXml.DocumentElement.Attributes["Hidden"].Value = Convert.ToString(f.Hidden);
                                    }
                                }

                                if (p.CanBeEmpty != !f.Required)
                                {
                                    p.CanBeEmpty = !f.Required;

                                    if (propXml.DocumentElement.Attributes["CanBeEmpty"] == null)
                                    {
                                        var att = propXml.CreateAttribute("CanBeEmpty");
                                        att.Value = Convert.ToString(!f.Required);
                                        propXml.DocumentElement.Attributes.Append(att);
                                    }
                                    else
                                    {
                                        propXml.DocumentElement.Attributes["Required"].Value = Convert.ToString(f.Required);
                                    }

                                    // Here, and for DisplayName below, the original property is
                                    // updated rather than the clone. This change is shared beyond
                                    // this content type.
                                    property.SetExtraData("Required", Convert.ToString(f.Required));
                                }
                            }

                            XmlDocument schemaXml = new XmlDocument();
                            // The field's schema XML is parsed only to read DisplayName. A null or
                            // malformed schema throws, so the field is logged and skipped.
                            schemaXml.LoadXml(f.SchemaXml);
                            if (schemaXml.DocumentElement != null && schemaXml.DocumentElement.Attributes["DisplayName"] != null)
                            {
                                string displayName = schemaXml.DocumentElement.Attributes["DisplayName"].Value;
                                // The comparison is ordinal and case-sensitive, so a change only
                                // in letter case still updates the display name.
                                if (!displayName.Equals(p.DisplayName))
                                {
                                    p.DisplayName = displayName;

                                    if (propXml.DocumentElement != null && propXml.DocumentElement.Attributes["DisplayName"] != null)
                                    {
                                        propXml.DocumentElement.Attributes["DisplayName"].Value = displayName;
                                    }
                                    else
                                    {
                                        propXml.DocumentElement.Attributes.Append(
                                            propXml.CreateAttribute("DisplayName")).Value = displayName;
                                    }

                                    property.SetExtraData("DisplayName", displayName);
                                }
                            }

                            // The extra-attributes entry is rewritten only if the XML actually
                            // changed. Comparing against origProps avoids needless rewrites.
                            if (!origProps.Equals(propXml.InnerXml))
                            {
                                // Writes the updated XML back only onto the clone's extra data.
                                p.SetExtraData("PropertyExtraAttributesEntry", propXml.InnerXml);
                            }

                            // The cast throws for columns that are not SPS2003InfoItemProperty.
                            // The field catch then logs and skips just that field.
                            sc.AddField((MetaData.SPS2003InfoItemProperty)p);
                        }
                        catch (Exception ex)
                        {
                            // The log message names the field by its type display name, not its
                            // internal name.
                            Log.WriteLine(typeof(SPS2003Converter), "Failed updating field:" +
                                f.TypeDisplayName, ex);
                        }
                    }
                    // The content type is added even when all of its fields were skipped, so a
                    // type can come back with no fields.
                    ct.Add(sc);
                }
                catch (Exception ex)
                {
                    // An error outside the field loop, such as in the SPS2007ContentType
                    // constructor, drops the whole content type and is logged.
                    Log.WriteLine(typeof(SPS2003Converter), "Failed updating field properties"
                        , ex);
                }
            }

            return ct;
        }

        public static SPContentTypeData[] ConvertDocumentSPSContentTypeToSiteManagerContentType(SPS2003DocumentLibrary sps2003DocumentLibrary)
        {
            // The output array keeps the source order and length, one entry per content type. Null
            // fields inside a type are skipped.
            SPContentTypeData[] ct =
                new SPContentTypeData[sps2003DocumentLibrary.ContentTypes.Count];

            for (int i = 0; i < sps2003DocumentLibrary.ContentTypes.Count; i++)
            {
                MetaData.SPS2007ContentType sps = sps2003DocumentLibrary.ContentTypes[i];

                SPContentTypeData spcd = ConvertToSPContentTypeData(sps);

                foreach (MetaData.SPS2003InfoItemProperty f in sps.Fields)
                {
                    if (f != null)
                    {
                        Talnelio.Common.SPS2003Handler.Property p = CreatePropertyFromInfoItemProperty(f);
                        spcd.Fields.Add(Talnelio.Common.SPS2003Handler.Property.ToField(p));
                    }
                }

                ct[i] = spcd;
            }

            return ct;
        }

        /// <summary>
        /// Same as the document library version: one array entry per content type in source order,
        /// null fields skipped, and no exception handling.
        /// </summary>
        public static SPContentTypeData[] ConvertImageSPSContentTypeToSiteManagerContentType(SPS2003ImageLibrary sps2003ImageLbrary)
        {
            SPContentTypeData[] ct =
                new SPContentTypeData[sps2003ImageLbrary.ContentTypes.Count];

            for (int i = 0; i < sps2003ImageLbrary.ContentTypes.Count; i++)
            {
                MetaData.SPS2007ContentType sps = sps2003ImageLbrary.ContentTypes[i];

                SPContentTypeData spcd = ConvertToSPContentTypeData(sps);

                foreach (MetaData.SPS2003InfoItemProperty f in sps.Fields)
                {
                    if (f != null)
                    {
                        Talnelio.Common.SPS2003Handler.Property p = CreatePropertyFromInfoItemProperty(f);
                        spcd.Fields.Add(Talnelio.Common.SPS2003Handler.Property.ToField(p));
                    }
                }

                ct[i] = spcd;
            }

            return ct;
        }

        /// <summary>
        /// Turns rule-set selections keyed by store-type name into a map keyed by InfoStoreType.
        /// Names are parsed ignoring case. Enum.Parse also accepts numeric strings, so a key such
        /// as "5" becomes the enum value 5 even if no member has that value.
        /// </summary>
        public static Dictionary<InfoStoreType, string> ConvertIS(Dictionary<string, string> optionselectedRuleSets)
        {
            Dictionary<InfoStoreType, string> sps2003convertselectedRuleSets = new Dictionary<InfoStoreType, string>();
            foreach (KeyValuePair<string, string> item in optionselectedRuleSets)
            {
                string key = item.Key;
                string value = item.Value;
                try
                {
                    InfoStoreType infoStoreType = (InfoStoreType)Enum.Parse(typeof(InfoStoreType), key, true);
                    // The indexer overwrites, so two keys that parse to the same type, such as
                    // "spslist" and "SPSList", keep the value that comes later in enumeration.
                    sps2003convertselectedRuleSets[infoStoreType] = value;
                    // A rule set chosen for SPSArea also applies to SPSWSS, overwriting any WSS
                    // entry already set. Keys that are not InfoStoreType names, matched ignoring
                    // case, are skipped.
                    if (infoStoreType == InfoStoreType.SPSArea)
                    {
                        // The outcome depends on enumeration order. If an SPSWSS key comes after
                        // SPSArea, its own value replaces the one copied here. If it comes before,
                        // the SPSArea value wins.
                        sps2003convertselectedRuleSets[InfoStoreType.SPSWSS] = value;
                    }
                }
                catch { }
            }

            return sps2003convertselectedRuleSets;
        }

        /// <summary>
        /// Turns a map keyed by InfoStoreType back into one keyed by the enum's name. A value with
        /// no enum member is written under its number, for example "5". Unlike ConvertIS, it adds
        /// no SPSArea to SPSWSS copy.
        /// </summary>
        public static Dictionary<string, string> ConvertToSS(Dictionary<InfoStoreType, string> optionselectedRuleSets)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (KeyValuePair<InfoStoreType, string> item in optionselectedRuleSets)
            {
                string value = item.Value;
                try
                {
                    result[item.Key.ToString()] = value;
                }
                catch { }
            }

            return result;
        }

     
        #endregion
        #region private fields

        /// <summary>
        /// These are the entry counts above which each cache is cleared entirely. See AddToCache.
        /// </summary>
        private const int CACHE_SIZE_LISTITEM = 100;

        /// <summary>
        /// Folder cache limit: up to 51 folders are held before the next add clears the dictionary.
        /// </summary>
        private const int CACHE_SIZE_FOLDER = 50;

        /// <summary>
        /// List cache limit, shared by all list kinds, so up to 21 lists are held before a wipe.
        /// </summary>
        private const int CACHE_SIZE_LIST = 20;

        /// <summary>
        /// Site cache limit, shared by sites, areas and WSS webs.
        /// </summary>
        private const int CACHE_SIZE_SITE = 20;


        /// <summary>
        /// Each cache maps an item URL to the handler object built for it. It is filled by
        /// AddToCache and AddListToCache, read by the Get*FromCache helpers, and emptied by a size
        /// wipe, ClearCache or ClearListManagerCache.
        /// </summary>
        private static readonly Dictionary<string, Talnelio.Common.SPS2003Handler.Folder> _folderManagerCache;
        private static readonly Dictionary<string, Talnelio.Common.SPS2003Handler.ListItem> _listItemManagerCache;
        private static readonly Dictionary<string, Talnelio.Common.SPS2003Handler.SPList> _listManagerCache;
        private static readonly Dictionary<string, Talnelio.Common.SPS2003Handler.Site> _siteManagerCache;

        #endregion
    }
}
