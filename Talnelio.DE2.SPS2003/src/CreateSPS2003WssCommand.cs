/*
 * Builds a new site object under a virtual server, which makes a root site, or under an existing
 * site, which makes a subsite, then equips it with security, metadata and its template's lists.
 * The constructors settle a unique URL and name first, and ConcreteExecute does all the creation
 * work when the command runs. ConcreteExecute stores the result in _newWss and _commitInfoItem.
 * NewWss, CreatedItem, GetProperties, GetParameters and the license details all read those fields
 * afterwards. SetProperties can fill the same fields from a saved database id without running
 * ConcreteExecute again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.License;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using System.Linq;
using Talnelio.Common.SPS2007LicenseService;
using CalneNia;

namespace Talnelio.DE2.SPS2003 {
   //Command that creates a WSS
   public class CreateSPS2003WssCommand : CommitItemCommand, ICreateSPS2003ObjectCommand {
      /// <summary>
      /// Maps a list key (new site URL + separator + list URL part) to the column set for that
      /// list; when a key matches, the list also gets AssignColumnSetToListCommand.
      /// </summary>
      readonly Dictionary<string, InfoItemPropertySet> _listTemplateToNewPropertySet;
      readonly bool _useUniquePermissions;
      readonly string _wssDescription;
      readonly SPS2003Language _wssLanguage;
      readonly ADUser _wssOwnerLogin;
      readonly SPS2003SiteTemplate _wssTemplate;
      /// <summary>
      /// When set, every auto-created document library uses this set as-is, and the map in
      /// _listTemplateToNewPropertySet is not checked.
      /// </summary>
      readonly InfoItemPropertySet _documentLibraryPropertySet;
      /// <summary>
      /// Null until ConcreteExecute or SetProperties runs; most members below read it without a
      /// null check.
      /// </summary>
      SPS2003Wss _newWss;
      CompositeInfoItem _sourceItem;
      CompositeInfoItem _targetComposite;
      /// <summary>
      /// After the constructor this holds the same final, de-duplicated URL as _wssUrl, not just
      /// the last segment.
      /// </summary>
      string _wssName;
      readonly string _wssTitle;
      string _wssUrl;
      /// <summary>
      /// These three navigation flags only reach the subsite constructor; the root-site branch does
      /// not use them.
      /// </summary>
      readonly bool _inheritNavigation;
      readonly bool _onQuickLaunch;
      readonly bool _onTopNavBar;
      readonly InfoItemPropertySet _siteColumns;
      readonly List<SPS2007ContentType> _contentTypes;
      /// <summary>
      /// Passed to WSS.DefaultSite in the root branch; in the subsite branch, false makes the
      /// command call WSS.SetAutoCreatedGroupsPermissions.
      /// </summary>
      readonly bool _securityDeployed;
      #region C'tors
      /// <summary>
      /// Leaves every field at its default; SetProperties can later fill _newWss, _commitInfoItem
      /// and _infoItem.
      /// </summary>
      public CreateSPS2003WssCommand() { }
      //Constructor
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl)
         : this(targetComposite, wssUrl, "", "", null, null, null) {
      }
      /// <summary>
      /// Same as the next overload with no document-library column set.
      /// </summary>
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle, string description, SPS2003Language language, SPS2003SiteTemplate template, ADUser ownerLogin) : this(targetComposite, wssUrl, wssTitle, description, language, template, ownerLogin, null) {
      }
      /// <summary>
      /// Same as the next overload with useUniquePermissions false.
      /// </summary>
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle, string description, SPS2003Language language, SPS2003SiteTemplate template, ADUser ownerLogin, InfoItemPropertySet documentLibrarySet) : this(targetComposite, wssUrl, wssTitle, description, language, template, ownerLogin, documentLibrarySet, false) {
      }
      //Constructor
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle,
                                     string description, SPS2003Language language, SPS2003SiteTemplate template,
                                     ADUser ownerLogin, InfoItemPropertySet documentLibrarySet, bool useUniquePermissions)
         : this(targetComposite, wssUrl, wssTitle, description, language, template, ownerLogin, documentLibrarySet, useUniquePermissions, null, null, null, false) {
      }

      /// <summary>
      /// Lets the caller choose the navigation flags, with no list map, site columns or content
      /// types, and securityDeployed false.
      /// </summary>
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle,
                                     string description, SPS2003Language language, SPS2003SiteTemplate template,
                                     ADUser ownerLogin, InfoItemPropertySet documentLibrarySet, bool useUniquePermissions, bool inheritNavigation, bool onQuickLaunch,
                                     bool onTopNavBar)
         : this(
            targetComposite, wssUrl, wssTitle, description, language, template, ownerLogin, documentLibrarySet,
            useUniquePermissions, inheritNavigation, onQuickLaunch, onTopNavBar, null, null, null, false) {
      }
      /// <summary>
      /// Turns inheritNavigation, onQuickLaunch and onTopNavBar all on.
      /// </summary>
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle,
                                     string description, SPS2003Language language, SPS2003SiteTemplate template,
                                     ADUser ownerLogin, InfoItemPropertySet documentLibrarySet, bool useUniquePermissions, Dictionary<string, InfoItemPropertySet> listTemplateToNewPropertySet, InfoItemPropertySet siteColumns, List<SPS2007ContentType> contentTypes, bool securityDeployed)
         : this(targetComposite, wssUrl, wssTitle, description, language, template, ownerLogin, documentLibrarySet,
                useUniquePermissions, true, true, true, listTemplateToNewPropertySet, siteColumns, contentTypes, securityDeployed) {
      }
      //Constructor
      public CreateSPS2003WssCommand(CompositeInfoItem targetComposite, string wssUrl, string wssTitle,
                                     string description, SPS2003Language language, SPS2003SiteTemplate template,
                                     ADUser ownerLogin, InfoItemPropertySet documentLibrarySet, bool useUniquePermissions,
                                     bool inheritNavigation, bool onQuickLaunch, bool onTopNavBar, Dictionary<string, InfoItemPropertySet> listTemplateToNewPropertySet, InfoItemPropertySet siteColumns, List<SPS2007ContentType> contentTypes, bool securityDeployed)
         : base(targetComposite) {
         _targetComposite = targetComposite;
         _listTemplateToNewPropertySet = listTemplateToNewPropertySet;
         _wssUrl = wssUrl.TrimEnd(new char[] { '/', ' ' });
         // The last segment after '/' becomes the name candidate; with no '/', LastIndexOf gives
         // -1, so +1 yields 0 and the whole string is used.
         string name = SPSUtils.GetValidSPSSiteName(_wssUrl.Substring(_wssUrl.LastIndexOf('/') + 1), _targetComposite.InfoStore.ServerVersionNumber);
         if (targetComposite is SPS2003VirtualServer) {
            // Comparison ignores case; an exact match with the server URL means a root site, whose
            // URL ends with the separator.
            if (string.Compare(_wssUrl, targetComposite.Url, true) == 0) {
               _wssUrl += targetComposite.InfoStore.UrlSeparator;
            }
            else {
               // Swaps the last segment of the given URL for the validated name, keeping
               // everything before it.
               _wssUrl = _wssUrl.Substring(0, _wssUrl.LastIndexOf(targetComposite.InfoStore.UrlSeparator)) + targetComposite.InfoStore.UrlSeparator + name;
            }
         }
         else {
            _wssUrl = targetComposite.Url.TrimEnd(new char[] { targetComposite.InfoStore.UrlSeparator }) + targetComposite.InfoStore.UrlSeparator + name;
         }
         _inheritNavigation = inheritNavigation;
         _onQuickLaunch = onQuickLaunch;
         _onTopNavBar = onTopNavBar;
         // Suffixing starts at 1: if ".../Docs" is taken, ".../Docs1" is tried, then ".../Docs2",
         // with no separator before the number.
         int index = 1;
         string wssUrlWithoutIndex = _wssUrl;
         // Locking the parent serializes this scan with other code that locks the same parent
         // object, but the URL is not reserved once the lock is released.
         lock (targetComposite) {
            while (true) {
               bool isfound = false;
               // Compares the candidate against each child's URL ignoring case; the first hit
               // forces another candidate.
               foreach (InfoItem infoItem in targetComposite) {
                  if (string.Compare(infoItem.Url, _wssUrl, true) == 0) {
                     isfound = true;
                     break;
                  }
               }
               if (!isfound) {
                  break;
               }
               _wssUrl = wssUrlWithoutIndex + index++;
            }
            _wssName = _wssUrl;
         }

         _wssDescription = description;
         _wssLanguage = language;
         _wssTemplate = template;
         _wssOwnerLogin = ownerLogin;
         // Titles longer than 255 characters are cut to their first 255.
         _wssTitle = wssTitle.Length > 255 ? wssTitle.Substring(0, 255) : wssTitle;
         _documentLibraryPropertySet = documentLibrarySet;
         _useUniquePermissions = useUniquePermissions;
         _siteColumns = siteColumns;
         _contentTypes = contentTypes;
         _securityDeployed = securityDeployed;
      }
      #endregion

      /// <summary>
      /// Fixed text shown for this command, independent of the site being created.
      /// </summary>
      public override string Description {
         get {
            return "Creating new Site";
         }
      }

      public override CommitCommandType CommandType {
         get {
            return CommitCommandType.CreateItem;
         }
      }

      public SPS2003Wss NewWss {
         get {
            return _newWss;
         }
      }

      /// <summary>
      /// When this is an SPS2003Site, ConcreteExecute copies its source XML, publishing and
      /// navigation flags, and it decides whether meeting-site libraries get the folder "1".
      /// </summary>
      public CompositeInfoItem SourceItem {
         get {
            return _sourceItem;
         }
         set {
            _sourceItem = value;
         }
      }
      /// <summary>
      /// Needs _newWss to be set; copies the site's current Parent and Name into the cached fields,
      /// putting Name into both _wssName and _wssUrl, and reports true only when something
      /// differed.
      /// </summary>
      bool ICreateSPS2003ObjectCommand.Refresh() {
         if (_targetComposite != _newWss.Parent || _wssName != _newWss.Name || _wssUrl != _newWss.Url) {
            _targetComposite = _newWss.Parent;
            _wssName = _newWss.Name;
            _wssUrl = _newWss.Name;
            return true;
         }
         return false;
      }

      public InfoItem CreatedItem {
         get {
            return _newWss;
         }
      }

      /// <summary>
      /// Only virtual-server and site parents produce a site; each branch sets up security its own
      /// way, then the shared tail sets metadata and builds the template's lists.
      /// </summary>
      protected override bool ConcreteExecute() {
         if (_targetComposite is SPS2003VirtualServer) {
            // The root-site constructor takes no info store argument and gets Guid.Empty as its
            // id, the same as subsites below.
            _newWss = new SPS2003RootWss(_targetComposite, _wssUrl, _wssName, _wssTitle, _wssDescription, Guid.Empty, _wssLanguage, _wssTemplate);
            SPS2003VirtualServer spVirtualServer = (SPS2003VirtualServer)_targetComposite;
            //Get logic userName 
            string siteOwnerLoginName;
            if (spVirtualServer.UserName == null) {
               siteOwnerLoginName = Environment.GetEnvironmentVariable("USERDOMAIN") + "\\" + Environment.UserName;
            }
            else {
               siteOwnerLoginName = spVirtualServer.UserName;
            }
            ADUser adUser = null;
            // First user whose Name matches ignoring case wins; with no match adUser stays null
            // and the user collection is empty.
            foreach (ADUser user in spVirtualServer.InfoStore.InfoStoreSecurity.Users) {
               if (string.Compare(user.Name, siteOwnerLoginName, true) == 0) {
                  adUser = user;
                  break;
               }
            }

            SPUserCollection spUserCollection = adUser != null
                                                   ? new SPUserCollection(new SPUser(adUser))
                                                   : new SPUserCollection(0);
            ((SPS2003RootWss)_newWss).SetSpsUsers(spUserCollection);
            InfoStoreSecurity infoStoreSecurity = _newWss.InfoStore.InfoStoreSecurity;
            // The == test on ADUser decides whether the owner reuses the SPUser already in the
            // collection or wraps _wssOwnerLogin in a new one.
            if (adUser != null && _wssOwnerLogin == adUser) {
               _newWss.Owner = spUserCollection[0];
            }
            else {
               _newWss.Owner = new SPUser(_wssOwnerLogin);
            }

            WSS webSite = WSS.DefaultSite(InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_targetComposite.InfoStore.InfoStoreType), _newWss.Title, _newWss.Url, _newWss.Owner, _newWss.Language.LanguageId, false, _newWss.Template.AssociatedSiteFeatures, false, _securityDeployed);
            // Permissions are registered for the new site before the owner and groups are added,
            // and Permissions.Owner then points back at the site.
            infoStoreSecurity[_newWss] = webSite.Permissions;
            infoStoreSecurity.AddItemSecurityEntity(_newWss, _newWss.Owner);
            webSite.Permissions.Owner = _newWss;
            if (InfoStore.InfoStoreType == InfoStoreType.SPS2010) { //if there is user role breakage in the xml then add the user role only to the site for sps2010 because sps2010 are set in the RootWeb base securityscope, if sps2012 then break the inheritance from the root site as before.
               infoStoreSecurity.AddItemSecurityEntity(_newWss, webSite.Roles);
            }
            else {
               // Each default group gets a fresh GUID as SpsId. Members, Owners and Visitors
               // groups are also recorded as the site's associated groups. All groups, including
               // other types, go into the site's entity list.
               SPGroupCollection spGroupCollection = new SPGroupCollection();
               foreach (SPGroup spGroup in webSite.Groups) {
                  spGroup.SpsId = Guid.NewGuid().ToString();
                  if (spGroup.Type == GroupType.Members) {
                     _newWss.AssociateMemberGroup = spGroup.SpsId;
                     _newWss.AddCreatedAssociateGroup(spGroup.SpsId);
                  }
                  else if (spGroup.Type == GroupType.Owners) {
                     _newWss.AssociateOwnerGroup = spGroup.SpsId;
                     _newWss.AddCreatedAssociateGroup(spGroup.SpsId);
                  }
                  else if (spGroup.Type == GroupType.Visitors) {
                     _newWss.AssociateVisitorGroup = spGroup.SpsId;
                     _newWss.AddCreatedAssociateGroup(spGroup.SpsId);
                  }
                  spGroupCollection.Add(spGroup);
               }
               infoStoreSecurity.AddItemSecurityEntity(_newWss, spGroupCollection);
               // Role definitions are cast first to SPRoleDefinition and then to SecurityRole, to
               // fit AddItemSecurityRole's list type.
               infoStoreSecurity.AddItemSecurityRole(_newWss, webSite.RoleDefinitions.Cast<SPRoleDefinition>().Cast<SecurityRole>().ToList());
            }

            // Site users are added for both store types, after the groups or roles.
            infoStoreSecurity.AddItemSecurityEntity(_newWss, (SecurityEntityCollection)webSite.SiteUsers);
            // During deployment the access control lists are applied straight away through
            // ManageSPS2007AccessControlListCommand.
            if (InfoStore.IsDeploying) {
               new ManageSPS2007AccessControlListCommand(_newWss).Execute();
            }
         }
         else if (_targetComposite is SPS2003Wss) {

            _newWss = new SPS2003Wss((SPS2003InfoStore)_targetComposite.InfoStore, _targetComposite, _wssUrl, _wssName, _wssTitle, _wssDescription, Guid.Empty, _wssLanguage, _wssTemplate, _inheritNavigation, _onQuickLaunch, _onTopNavBar, null);
            // Without unique permissions the subsite gets no security entries of its own here.
            if (_useUniquePermissions) {
               InfoStoreSecurity infoStoreSecurity = _newWss.InfoStore.InfoStoreSecurity;
               // The owner always comes from the root site, whatever owner login the command was
               // given.
               SPUser owner = ((SPS2003RootWss)_newWss.GetRootSite()).Owner as SPUser;
               //Create webSite Property
               WSS webSite = WSS.DefaultSite(!(_targetComposite.InfoStore.InfoStoreType == InfoStoreType.SPS2010), _newWss.Title, _newWss.Url, owner, _newWss.Language.LanguageId, true, _newWss.Template.AssociatedSiteFeatures, _useUniquePermissions);
               webSite.Permissions.Owner = _newWss;
               if (InfoStore.InfoStoreType == InfoStoreType.SPS2010) { //if there is user role breakage in the xml then add the user role only to the site for sps2010 because sps2010 are set in the RootWeb base securityscope, if sps2012 then break the inheritance from the root site as before.
                  // For this store type only inheritance is broken; no groups or role definitions
                  // are created.
                  infoStoreSecurity.BreakInheritance(_newWss);
               }
               else {
                  SPGroupCollection spGroupCollection = new SPGroupCollection();
                  Dictionary<string, SPGroup> spGroupNamesHT = new Dictionary<string, SPGroup>();
                  Dictionary<string, SPGroup> spGroupDisNamesHT = new Dictionary<string, SPGroup>();
                  SPS2003RootWss parent = (SPS2003RootWss)_newWss.GetRootSite();
                  // Indexes the root site's groups by name and by display name; Dictionary.Add
                  // throws if two of them share either value.
                  foreach (SecurityEntity entity in infoStoreSecurity.GetItemSecurityEntities(parent)) {
                     if (entity is SPGroup) {
                        spGroupNamesHT.Add(entity.Name, (SPGroup)entity);
                        spGroupDisNamesHT.Add(entity.DisplayName, (SPGroup)entity);
                     }
                  }
                  foreach (SPGroup spGroup in webSite.Groups) {
                     // Everyone groups are skipped; each other default group gets a name that is
                     // free among root-site groups.
                     if (spGroup.Type != GroupType.Everyone) {
                        int i = 1;
                        string name = spGroup.Name;
                        string displayName = spGroup.DisplayName;
                        // Name and display name share one counter and change together: if "Team
                        // Members" is taken, "Team Members 1" is tried, then "Team Members 2",
                        // until neither is in use.
                        while (spGroupNamesHT.ContainsKey(name) || spGroupDisNamesHT.ContainsKey(displayName)) {
                           name = spGroup.Name + " " + i;
                           displayName = spGroup.DisplayName + " " + i;
                           ++i;
                        }
                        spGroup.Name = name;
                        spGroup.DisplayName = displayName;
                        spGroup.SpsId = Guid.NewGuid().ToString();
                        // Adding the new names lets later groups in this same loop avoid them too.
                        spGroupNamesHT.Add(name, spGroup);
                        spGroupDisNamesHT.Add(displayName, spGroup);
                        if (spGroup.Type == GroupType.Members) {
                           _newWss.AssociateMemberGroup = spGroup.SpsId;
                        }
                        else if (spGroup.Type == GroupType.Owners) {
                           _newWss.AssociateOwnerGroup = spGroup.SpsId;
                        }
                        else if (spGroup.Type == GroupType.Visitors) {
                           _newWss.AssociateVisitorGroup = spGroup.SpsId;
                        }
                        // Unlike the root-site branch, every non-Everyone group is recorded as
                        // created here, not just the three associated types.
                        _newWss.AddCreatedAssociateGroup(spGroup.SpsId);

                        //Create Group in SPSite
                        List<SPS2003Wss> sites = new List<SPS2003Wss>(1);
                        sites.Add(_newWss);
                        // The group is created in the root site and linked to a one-element list
                        // holding only the new subsite.
                        new CreateGroupInRootSiteCommand(parent, sites, spGroup).Execute();
                        spGroupCollection.Add(spGroup);
                     }
                  }
                  // Groups are registered on the root site, where they live, not on the subsite.
                  infoStoreSecurity.AddItemSecurityEntity(parent, spGroupCollection);
                  // GroupRole

                  List<SPRoleDefinition> newRoles = new List<SPRoleDefinition>();
                  // Role definitions are cloned from the parent site, so the subsite's list does
                  // not share instances; OfType drops entries that are not SPRoleDefinition.
                  foreach (SPRoleDefinition sr in infoStoreSecurity.GetItemSecurityRoles(_targetComposite).OfType<SPRoleDefinition>()) {
                     newRoles.Add((SPRoleDefinition)sr.Clone());
                  }
                  webSite.RoleDefinitions.Clear();
                  webSite.RoleDefinitions = newRoles;

                  // Role
                  if (!_securityDeployed) {
                     WSS.SetAutoCreatedGroupsPermissions(webSite, true);
                  }
                  // Roles are registered before the permissions, and during deployment the access
                  // control lists follow at once.
                  infoStoreSecurity.AddItemSecurityRole(_newWss, newRoles.Cast<SecurityRole>().ToList());
                  infoStoreSecurity[_newWss] = webSite.Permissions;
                  if (InfoStore.IsDeploying) {
                     new ManageSPS2007AccessControlListCommand(_newWss).Execute();
                  }
               }
            }
         }

         // Set the template name for infoStore mapping
         if (_wssTemplate != null) {
            _newWss.TemplateName = _wssTemplate.Name;
         }
         // Add the source xml (set properties)
         if (SourceItem is SPS2003Site) {
            _newWss.AddValueToPropertyBagSiteInfo(SourceItem.SourceXml);
            _newWss.IsPublishingActivated = ((SPS2003Site)SourceItem).IsPublishingActivated;
            _newWss.IsPublishingInfrastructureActivated = ((SPS2003Site)SourceItem).IsPublishingInfrastructureActivated;
            _newWss.IncludeSubSiteNavigation = ((SPS2003Site)SourceItem).IncludeSubSiteNavigation;
            _newWss.IncludePageNavigation = ((SPS2003Site)SourceItem).IncludePageNavigation;
         }
         _newWss.SiteColumns = _siteColumns;
         // Each content type is cloned and null entries are skipped, so the caller's list and
         // objects stay unchanged.
         if (_contentTypes != null && _contentTypes.Count > 0) {
            foreach (SPS2007ContentType spc in _contentTypes) {
               if (spc != null) {
                  _newWss.ContentTypes.Add((SPS2007ContentType)spc.Clone());
               }
            }
         }

         // The commit item is set before list creation, so lists are built against the finished
         // site object.
         _commitInfoItem = _newWss;
         SPS2003InfoStore infoStore = _newWss.InfoStore;

         // create site templates list
         foreach (SPS2003SiteTemplateList siteTemplateList in _newWss.Template.Lists) {
            // No need to add root the lists if not root web
            if (siteTemplateList.RootWebOnly && !(_newWss is SPS2003RootWss)) {
               // Root-web-only lists are created only on root sites.
               continue;
            }
            if (siteTemplateList.AutoCreated) {
               // Special handling of Document Library
               if ((_newWss.IsProjectSite && siteTemplateList.Type == (int)SPListTemplateType.Tasks) || !siteTemplateList.IsHidden) {
                  bool listPS = false;
                  InfoItemPropertySet children;
                  // The list URL part is the template's Url with separators trimmed, e.g. "/Shared
                  // Documents/" gives "Shared Documents"; a null or blank Url falls back to the
                  // Title.
                  string urlStr = (siteTemplateList.Url == null || siteTemplateList.Url.Trim(new char[] { infoStore.UrlSeparator }).Length == 0) ? siteTemplateList.Title : siteTemplateList.Url.Trim(new char[] { infoStore.UrlSeparator });
                  if (siteTemplateList.Type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary && _documentLibraryPropertySet != null) {
                     children = _documentLibraryPropertySet;
                  }
                  else {
                     // The key has the same form as param.url below, so map entries must use the
                     // new site's final, suffixed URL.
                     string key = _newWss.Url + infoStore.UrlSeparator + urlStr;
                     if (_listTemplateToNewPropertySet != null && _listTemplateToNewPropertySet.ContainsKey(key)) {
                        children = _listTemplateToNewPropertySet[key];
                        listPS = true;

                     }
                     else {
                        // Without a supplied set, a new one is made for this list, and each
                        // mapping from the template's set is copied to it. This keeps a mapper per
                        // source set whose pairs point at properties of the new set.
                        children = infoStore.CreatePropertySet(siteTemplateList, key);
                        IEnumerable<PropertyMapping> oiPropertyMappings = infoStore.GetPropertySetMappers(siteTemplateList.PropertySet);
                        if (oiPropertyMappings != null) {
                           foreach (PropertyMapping propertyMapping in oiPropertyMappings) {
                              PropertyMapping pmMapper =
                                  infoStore.GetPropertyMapper(propertyMapping.SourceSet,
                                                              children);
                              if (pmMapper == null) {
                                 pmMapper =
                                     infoStore.CreateDefaultPropertyMapping(propertyMapping.SourceSet,
                                                                            children);
                              }
                              // Existing pairs are removed so the mapper holds only the template's
                              // pairs after the re-add.
                              foreach (PropertyPair pair in pmMapper.Pairs) {
                                 pmMapper.Remove(pair);
                              }

                              foreach (PropertyPair pair in propertyMapping.Pairs) {
                                 // Targets are looked up by property name in the new set, so each
                                 // template target name must exist there.
                                 pmMapper.Add(pair.Source, children[pair.Target.Name]);
                              }
                              infoStore.AddPropertiesMapper(pmMapper);
                           }
                        }
                     }
                  }

                  ListCreationParamsStruct param = new ListCreationParamsStruct();
                  param.allowMultipleResponses = siteTemplateList.AllowMultipleResponses;
                  param.automaticallyCreated = true;
                  param.baseType = siteTemplateList.BaseType;
                  // Root-web-only lists are never deletable, whatever CanBeDeleted says.
                  param.canListBeDeleted = !siteTemplateList.RootWebOnly && siteTemplateList.CanBeDeleted;
                  param.childrenPropertySet = children;
                  param.contentApproval = siteTemplateList.ContentApproval;
                  // A null description becomes an empty string.
                  param.description = !string.IsNullOrEmpty(siteTemplateList.Description) ? siteTemplateList.Description : String.Empty;
                  param.enableMinorVersion = siteTemplateList.SupportMinorVersions;
                  param.enableQuickLaunch = siteTemplateList.EnableQuickLaunch;
                  param.featureId = siteTemplateList.FeatureId;
                  param.guid = Guid.Empty;
                  param.infoStore = infoStore;
                  // The list name is the Title, or Name when the Title is null or empty.
                  if (string.IsNullOrEmpty(siteTemplateList.Title)) {
                     param.name = siteTemplateList.Name;
                  }
                  else {
                     param.name = siteTemplateList.Title;
                  }
                  param.parent = _newWss;
                  param.requireCheckout = siteTemplateList.RequireCheckOut;
                  param.serverTemplate = siteTemplateList.Type;
                  param.propertySet = null;
                  param.supportFolders = siteTemplateList.SupportFolders;
                  param.supportsAttachments = siteTemplateList.AllowAttachments;
                  param.supportsVersions = siteTemplateList.SupportsVersions;
                  param.supportContentType = siteTemplateList.SupportContentType;
                  param.url = _newWss.Url + infoStore.UrlSeparator + urlStr;
                  param.title = siteTemplateList.Title;

                  SPS2003BaseList baseList = SPS2003List.CreateList(param, siteTemplateList.BaseType, siteTemplateList.Type);
                  // Catalog lists on meeting sites have MultipleDataList turned off.
                  if (_newWss.IsMeetingSite && baseList.IsCatalog) {
                     baseList.MultipleDataList = false;
                  }
                  // GeneratePropertyMapping returns string.Empty, so RelatedPropertyMapping is set
                  // to an empty string below.
                  string generateProperties = GeneratePropertyMapping(infoStore, children);
                  // Looks for a mapping from the template's property set to this list's set,
                  // creates a default one if missing, and registers it with the store.
                  PropertyMapping propMap = infoStore.GetPropertyMapper(siteTemplateList.PropertySet, children);
                  if (propMap == null) {
                     propMap = infoStore.CreateDefaultPropertyMapping(siteTemplateList.PropertySet, children);
                  }
                  //2010
                  baseList.OldGuid = Guid.NewGuid();
                  _newWss.InfoStore.AddPropertiesMapper(propMap);
                  if (baseList.SourceXml != null) {
                     SourceXmlGenerator newXmlGen = baseList.SourceXml;
                     newXmlGen.RelatedPropertyMapping = generateProperties;
                     _newWss.AddValueToPropertyBagListInfo(baseList.OldGuid, newXmlGen);
                  }
                  // Assign a group of fields which will be setting manually(without column set which configured XML)
                  if (listPS) {
                     new AssignColumnSetToListCommand(children, baseList).Execute();
                  }
                  // On meeting sites, non-catalog document libraries that support folders get a
                  // folder named "1", unless the source item is itself a meeting site.
                  if (baseList.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary && _newWss.IsMeetingSite && !baseList.IsCatalog) {
                     if (baseList.SupportFolders) {
                        if (null == _sourceItem || !SPS2003Site.IsOrParentOfType(_sourceItem.GetType()) || !((SPS2003Site)_sourceItem).IsMeetingSite) // when imported: site<-wss(projectDetails)<-project-wss<-tasks
                        {
                           SPS2003Folder newFolder = new SPS2003Folder(baseList,
                                                                       baseList.Url + infoStore.UrlSeparator + "1", "1");
                        }
                     }
                  }
                  // The list's column set is always left visible.
                  if (children.IsHidden) {
                     children.IsHidden = false;
                  }
               }
            }
         }
         return true;
      }

      static string GeneratePropertyMapping(InfoStore infoStore, InfoItemPropertySet listPropertySet) {
         infoStore.GetPropertyMapper(null, listPropertySet);
         return string.Empty;
      }
      /// <summary>
      /// A single entry, the new site's id; SetProperties reads it back at index 0.
      /// </summary>
      public override ArrayList GetProperties() {
         return new ArrayList(1) { _newWss.Id };
      }

      public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container) {
         // The first entry must be an integer database id once turned into a string; int.Parse
         // throws otherwise.
         int wssDbID = int.Parse(properties[0].ToString());
         _newWss = (SPS2003Wss)container.GetInfoItemByDbId(wssDbID, typeof(SPS2003Wss));
         _commitInfoItem = _newWss;
         // The parent becomes the command's item again, as in a freshly executed command.
         _infoItem = _newWss.Parent;
      }

      public override ArrayList GetParameters() {
         ArrayList parameters = new ArrayList();

         // Store type, store location and parent URL are added only when an item is set, so later
         // positions shift when it is missing.
         if (_infoItem != null) {
            
            parameters.Add(FirstItem.InfoStore.GetType().ToString());
            parameters.Add(FirstItem.InfoStore.Location.ToString());
            parameters.Add(_infoItem.Url);
         }
         parameters.Add(_wssUrl);
         parameters.Add(_wssName);
         parameters.Add(_wssTitle);
         parameters.Add(_wssDescription);
         // Language, owner and document-library set names are added only when present, so the list
         // length varies.
         if (_wssLanguage != null) {
            parameters.Add(_wssLanguage.Name);
         }
         if (_wssOwnerLogin != null) {
            parameters.Add(_wssOwnerLogin.Name);
         }
         if (_documentLibraryPropertySet != null) {
            parameters.Add(_documentLibraryPropertySet.Name);
         }
         return parameters;
      }

      public override LicenseActionDetails GenerateLicenseActionDetails() {
         // Records a new-site action with a size of 5000 and asks for a license check; store
         // details come from the created site.
         LicenseActionDetails licenseActionDetails = new LicenseActionDetails { action = ELicenseActions.NewWss, actionSize = 5000, needToCheckLS = true };
         GetInfoStoresDetailsStr(licenseActionDetails, _newWss);
         return licenseActionDetails;
      }

   }
}
