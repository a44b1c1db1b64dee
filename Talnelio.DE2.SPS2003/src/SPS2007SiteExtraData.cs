/*
 * Turns a site's extended settings into a flat set of public fields and moves them to and from
 * XML. The constructor copies the values from a site object, adding team-site group names when the
 * site is a team site. WriteXml writes every section in a fixed sequence. ReadXml walks the same
 * sequence: the Roles and web part sections are searched for with ReadToFollowing, while every
 * other section is read only if the reader already sits on an element of that name. The two static
 * helpers write and read the tables of excluded navigation URLs, in the same Property, key and
 * value layout as the property bag.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Talnelio.Common.SPS2003Handler;
using System.Xml.Serialization;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Security;
using System.Xml.Schema;
using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using CalneNia;


namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Extra site settings carried between export and import. ReadXml consumes elements in the
    /// exact order WriteXml emits them, so both methods must change together.
    /// </summary>
    [Serializable]
    public class SPS2007SiteExtraData : SPS2003SiteExtraData
    {
        /// <summary>
        /// The ten navigation flags below each go to their own element in WriteXml. ReadXml sets
        /// them only when the matching element is found.
        /// </summary>
        public bool InheritNavigation;
        public bool InheritCurrentNavigation;
        public bool OnQuickLaunch;
        public bool OnTopNavigationBar;
        public bool IncludeSubSiteNavigation;
        public bool IncludePageNavigation;
        public bool GlobalIncludeSubSites;
        public bool GlobalIncludePages;
        public bool CurrentIncludeSubsites;
        public bool CurrentIncludePages;

        /// <summary>
        /// Starts as an empty dictionary, not null. A default-constructed object therefore writes
        /// an empty PropertyBag element, and ReadXml replaces this dictionary only when it finds a
        /// PropertyBag element.
        /// </summary>
        public Dictionary<string, string> PropertyBag = new Dictionary<string, string>();





        /// <summary>
        /// The group names start as empty strings, so an object built without a site, or from a
        /// site that is not a team site, still has text to write for each group element.
        /// </summary>
        public string AssociateVisitorGroup = string.Empty;
        public string AssociateMemberGroup = string.Empty;
        public string AssociateOwnerGroup = string.Empty;
        public string CreatedAssociateGroups = string.Empty;
        public string AssociateGroups = string.Empty;
        /// <summary>
        /// These two are copied from any kind of site and can become null that way; WriteXml checks
        /// both for null before writing.
        /// </summary>
        public string QuickLaunch = string.Empty;
        public string TopNavigationBar = string.Empty;

        /// <summary>
        /// Tables of excluded navigation URLs. The constructor replaces them with the site's
        /// tables, and ReadXml replaces them only when their elements are present.
        /// WriteUrlsWithGuid and ReadUrlsWithGuid write and read them.
        /// </summary>
        public Hashtable ExcludedUrlsWithGuid = new Hashtable();
        public Hashtable ExcludedCurrentNavUrlsWithGuid = new Hashtable();



        /// <summary>
        /// Leaves every field at its initializer value, so ReadXml can fill the object from XML
        /// afterwards.
        /// </summary>
        public SPS2007SiteExtraData()
        {
        }

        /// <summary>
        /// A null site leaves every field at its default: empty strings, false flags and empty
        /// collections.
        /// </summary>
        public SPS2007SiteExtraData(SPS2003Site site)
        {
            if (site != null)
            {
                this.TemplateID = site.TemplateId;

                this.TimeZone = site.TimeZone;
                // These flags are copied from the base site type for every kind of site. For a
                // team site, the block further down sets the first four again from the typed
                // members.
                this.InheritNavigation = site.InheritNavigation;
                this.OnTopNavigationBar = site.OnTopNavigationBar;
                this.OnQuickLaunch = site.OnQuickLaunch;
                this.InheritCurrentNavigation = site.InheritCurrentNavigation;
                this.QuickLaunch = site.QuickLaunch;
                this.TopNavigationBar = site.TopNavigationBar;
                this.IncludePageNavigation = site.IncludePageNavigation;
                this.IncludeSubSiteNavigation = site.IncludeSubSiteNavigation;
                this.GlobalIncludeSubSites = site.GlobalIncludeSubSites;
                this.GlobalIncludePages = site.GlobalIncludePages;
                this.CurrentIncludeSubsites = site.CurrentIncludeSubsites;
                this.CurrentIncludePages = site.CurrentIncludePages;

                // The site's Hashtable objects are stored themselves, not copies, so later changes
                // made through either the site or this object show in both.
                this.ExcludedUrlsWithGuid = site.ExcludedUrlsWithGuid;
                this.ExcludedCurrentNavUrlsWithGuid = site.ExcludedCurrentNavUrlsWithGuid;

                this.ConfigurationId = site.ConfigurationId;
                // For a global site template, the template's own ConfigurationId replaces the
                // value taken from the site.
                if (site is SPS2003GlobalSiteTemplate)
                {
                    this.ConfigurationId = ((SPS2003GlobalSiteTemplate)site).ConfigurationId;
                }
                // A null or empty welcome page URL on the site is not copied, so WelcomePageUrl
                // keeps the value it already had.
                if (!string.IsNullOrEmpty(site.WelcomePageUrl))
                {
                    this.WelcomePageUrl = site.WelcomePageUrl;

                }
                this.IsPublishingActivated = site.IsPublishingActivated;
                this.IsPublishingInfrastructureActivated = site.IsPublishingInfrastructureActivated;

                // TemplateName is copied only when the site's property set holds an entry for the
                // site template name property. Otherwise the field keeps its earlier value.
                if (site.PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] != null)
                {
                    this.TemplateName = site.TemplateName;
                }
                // Roles are stored only when the site has its own security. A site that inherits
                // security leaves Roles as the base class set it.
                bool importRolesExplicitly = !site.InheritSecurity;

                // A null Roles list on the site also leaves the field unchanged, whatever the
                // security setting.
                if (site.Roles != null && importRolesExplicitly)
                {
                    // The site's role list object is stored, not a copy.
                    this.Roles = site.Roles;
                }
                // Team sites take the group names and navigation flags from their typed members. A
                // null group name becomes an empty string, so WriteXml always has a value to
                // write.
                if (site is SPS2003Wss)
                {
                    AssociateVisitorGroup = ((SPS2003Wss)site).AssociateVisitorGroup ?? string.Empty;
                    AssociateMemberGroup = ((SPS2003Wss)site).AssociateMemberGroup ?? string.Empty;
                    AssociateOwnerGroup = ((SPS2003Wss)site).AssociateOwnerGroup ?? string.Empty;
                    CreatedAssociateGroups = ((SPS2003Wss)site).CreatedAssociateGroups ?? string.Empty;
                    AssociateGroups = ((SPS2003Wss)site).AssociateGroups ?? string.Empty;
                    InheritNavigation = ((SPS2003Wss)site).InheritNavigation;
                    InheritCurrentNavigation = ((SPS2003Wss)site).InheritCurrentNavigation;
                    OnQuickLaunch = ((SPS2003Wss)site).OnQuickLaunch;
                    OnTopNavigationBar = ((SPS2003Wss)site).OnTopNavigationBar;
                    IncludePageNavigation = site.IncludePageNavigation;
                    IncludeSubSiteNavigation = site.IncludeSubSiteNavigation;
                    GlobalIncludeSubSites = site.GlobalIncludeSubSites;
                    GlobalIncludePages = site.GlobalIncludePages;
                    CurrentIncludeSubsites = site.CurrentIncludeSubsites;
                    CurrentIncludePages = site.CurrentIncludePages;

                }

                // With no deploy source the field is left as it was. GetType().Name gives the
                // class name without its namespace.
                if (site.DeploySource != null)
                {
                    // Only the type name of the source store is kept; it is written and read back
                    // as text.
                    SourceInfoStoreType = site.DeploySource.InfoStore.GetType().Name;
                }

                // An empty or null bag on the site keeps this object's own empty dictionary, so
                // WriteXml never sees a null bag from here.
                if (site.PropertyBag != null && site.PropertyBag.Count > 0)
                {
                    // The site's dictionary object is stored, not a copy, so later edits through
                    // either reference are visible in both.
                    this.PropertyBag = site.PropertyBag;
                }


                // Copied even when the site's value is null.
                this.SourceSiteCustomMetaData = site.SourceSiteCustomMetaData;

                // Only the locale's LanguageId is kept. A null locale leaves LocaleID unchanged.
                if (site.Locale != null)
                {
                    this.LocaleID = site.Locale.LanguageId;
                }
                // An empty GUID is not copied, so WebId keeps its default value.
                if (site.WebID != Guid.Empty)
                {
                    this.WebId = site.WebID;
                }
                // Count is read without a null check, so the site's WelcomePageWebParts must not
                // be null. An empty list leaves this object's list as it was.
                if (site.WelcomePageWebParts.Count > 0)
                {
                    this.WelcomePageWebParts = site.WelcomePageWebParts;
                }
            }
        }
        /// <summary>
        /// Reads the layout written by WriteXml. Sections marked optional are matched by element
        /// name and skipped if absent. Parse errors inside the try blocks are ignored and leave the
        /// field unchanged. TemplateID and the role and web part sections are not guarded, so
        /// errors there propagate.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            
            // Consumes the start tag of the element that wraps this object, leaving the reader on
            // the first section. The final Read at the end of the method moves past the matching
            // end tag.
            reader.ReadStartElement();
            // PropertyBag is optional here. When present, it is rebuilt from scratch.
            if (reader.Name == "PropertyBag")
            {
                PropertyBag = new Dictionary<string, string>();
                bool read = true;
                // Moves into the bag. For an empty bag written as a self-closing element, this
                // moves straight to the next section instead.
                reader.ReadStartElement();
                do
                {
                    if (reader.Name == "Property")
                    {
                        reader.ReadStartElement();
                        // The key and then the value are each read as text and their closing tags
                        // are consumed. For example, key a and value b become the pair ("a", "b").
                        string key = reader.ReadString();
                        reader.ReadEndElement();
                        reader.ReadStartElement();
                        string value = reader.ReadString();
                        reader.ReadEndElement();
                        // Consumes the closing Property tag once key and value are read.
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            reader.ReadEndElement();

                        }
                        // A duplicate key throws from Dictionary.Add and aborts the whole read.
                        PropertyBag.Add(key, value);
                    }
                    else
                    {
                        // Any other node ends the loop. This includes the closing PropertyBag tag
                        // and, for an empty bag, the next section's element.
                        read = false;
                    }

                } while (read);
                // Only a bag with entries has a closing tag here. After an empty bag, the reader
                // is already on the next section.
                if (reader.Name == "PropertyBag")
                {
                    reader.ReadEndElement();
                }
            }
            #region Security
            // Skips forward to Roles, jumping over any unrecognised content before it.
            if (reader.Name != "Roles")
            {
                // If no Roles element follows, ReadToFollowing leaves the reader at the end of the
                // input and the ReadStartElement below throws. This section is therefore required.
                reader.ReadToFollowing("Roles");
            }
            // Roles is always replaced, even when the section is empty, so roles kept by the
            // constructor do not survive a read.
            Roles = new List<SecurityRole>();
            bool containsRoles = true;
            // For an empty <Roles /> element, this moves straight to the TemplateID element. The
            // loop then stops at once, the closing-tag check finds nothing, and Roles ends as an
            // empty list.
            reader.ReadStartElement();
            do
            {
                // The element name selects the parser, matching the names chosen in WriteXml.
                // Empty role text is skipped.
                if (reader.Name == "SPRoleDefinition")
                {

                    // This is the role XML that WriteXml escaped with WriteString; ReadString
                    // returns it unescaped, ready for the builder.
                    string roleXml = reader.ReadString();
                    if (!string.IsNullOrEmpty(roleXml))
                    {
                        Roles.Add((SPRoleDefinition)SPRoleDefinition.BuildSPRoleDefFromXml(roleXml, null));
                    }

                    reader.ReadEndElement();
                }
                else if (reader.Name == "SecurityRole")
                {
                    string roleXml = reader.ReadString();
                    if (!string.IsNullOrEmpty(roleXml))
                    {
                        Roles.Add(BuildSecurityRoleFromXml(roleXml));
                    }

                    reader.ReadEndElement();
                }
                else
                {

                    // Any other node ends the loop, including the closing Roles tag.
                    containsRoles = false;
                }
            } while (containsRoles);
            if (reader.Name == "Roles")
            {
                reader.ReadEndElement();
            }
            #endregion

            #region Template ID
            // TemplateID must follow Roles. int.Parse throws on empty or non-numeric text, and
            // this is not caught.
            string templateID = reader.ReadString();
            if (templateID != null) TemplateID = int.Parse(templateID);
            // Consumes the closing TemplateID tag, so the reader reaches the optional sections on
            // their start tags.
            reader.ReadEndElement();
            #endregion Template ID
            #region Configuration ID
            try
            {
               // Optional element. A bad number leaves ConfigurationId as it was.
               if (string.Compare(reader.Name, "ConfigurationId",false) == 0)
                {
                  
                    string configurationId = reader.ReadString();
                    ConfigurationId = int.Parse(configurationId);
                    // The Read that moves past the closing tag comes after the parse, so it runs
                    // only when int.Parse succeeds. On a bad number, the reader stays at the
                    // closing ConfigurationId tag. None of the following name checks then match,
                    // and those fields keep their values until the web part section is located by
                    // ReadToFollowing.
                    reader.Read();//configure ID
                }
            }
            catch { }
            #endregion Configuration ID

            #region AssociateVisitorGroup
            try
            {
                // Each check looks only at the current element, so these five are matched only in
                // this order. An element that appears before its turn is never matched by a later
                // check.
                if (reader.Name == "AssociateVisitorGroup")
                {
                    string visitorgroup = reader.ReadString();
                    AssociateVisitorGroup = visitorgroup;
                    reader.Read();
                }
                if (reader.Name == "AssociateMemberGroup")
                {
                    string membergroup = reader.ReadString();
                    AssociateMemberGroup = membergroup;
                    reader.Read();
                }
                if (reader.Name == "AssociateOwnerGroup")
                {
                    string ownergroup = reader.ReadString();
                    AssociateOwnerGroup = ownergroup;
                    reader.Read();
                }
                if (reader.Name == "AssociateCreatedGroups")
                {
                    string associatecreatedgroup = reader.ReadString();
                    // The element name AssociateCreatedGroups fills the CreatedAssociateGroups
                    // field, matching the name WriteXml uses for that field.
                    CreatedAssociateGroups = associatecreatedgroup;
                    reader.Read();
                }
                if (reader.Name == "AssociateGroups")
                {
                    string associategroup = reader.ReadString();
                    AssociateGroups = associategroup;
                    reader.Read();
                }
            }
            catch
            { }
            #endregion AssociateVisitorGroup

            #region InfoSource
            try
            {
                // The text read here is the type name that WriteXml wrote; it is kept as a string
                // and not resolved to a type.
                if (reader.Name == "SourceInfoStoreType")
                {
                    string infostoretype = reader.ReadString();
                    SourceInfoStoreType = infostoretype;
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion InfoSource

            #region SourceSiteCustomMetaData

            try
            {
                // Read back as plain text. An empty element gives an empty string.
                if (reader.Name == "SourceSiteCustomMetaData")
                {
                    string _sourceSiteCustomMetaData = reader.ReadString();
                    SourceSiteCustomMetaData = _sourceSiteCustomMetaData;
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion SourceSiteCustomMetaData

            #region InheritNavigation
            try
            {
                // The ignoreCase argument of false makes this a case-sensitive name check, like
                // the == tests used in the sections above.
                if (string.Compare(reader.Name, "InheritNavigation",false) == 0)
                {
                    // TryParse sets the flag to false on unreadable text rather than keeping the
                    // previous value.
                    bool.TryParse(reader.ReadString(), out InheritNavigation);
                    // Moves past the closing tag to the next sibling element, where the next check
                    // looks.
                    reader.Read();
                }
                if (string.Compare(reader.Name, "OnQuickLaunch", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out OnQuickLaunch);
                    reader.Read();
                }
                if (string.Compare(reader.Name, "OnTopNavigationBar", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out OnTopNavigationBar);
                    reader.Read();
                }
                // Read after the other three flags, matching the order in WriteXml; a missing
                // element is simply skipped.
                if (string.Compare(reader.Name, "InheritCurrentNavigation", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out InheritCurrentNavigation);
                    reader.Read();
                }

            }
            catch
            {
            }
            #endregion InheritNavigation

            #region TemplateName
            try
            {
                // When present, the template name replaces whatever the constructor or base class
                // set.
                if (string.Compare(reader.Name, "TemplateName",false) == 0)
                {
                    string _templateName = reader.ReadString();
                    TemplateName = _templateName;
                    reader.Read();
                }

            }
            catch
            {
            }
            #endregion TemplateName

            #region TimeZone
            try
            {
                if (string.Compare(reader.Name, "TimeZone",false) == 0)
                {
                    string TimeZoneString = reader.ReadString();
                    // Values must fit a ushort (0 to 65535); any other value leaves TimeZone
                    // unchanged.
                    TimeZone = ushort.Parse(TimeZoneString);
                    reader.Read();
                }

            }
            catch
            {
            }
            #endregion TimeZone

            #region LocaleID
            try
            {
                if (string.Compare(reader.Name, "LocaleID", false) == 0)
                {
                    // Like the other numeric sections, a bad number leaves LocaleID unchanged and
                    // the reader inside this element.
                    LocaleID = int.Parse(reader.ReadString());
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion LocaleID

            #region WebId
            try
            {
                if (string.Compare(reader.Name, "WebId",false) == 0)
                {
                    string webId = reader.ReadString();
                    // Accepts the brace form produced by ToString("B") in WriteXml.
                    WebId = new Guid(webId);
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion WebId

            #region WelcomePageUrl
            try
            {
                // A present but empty element sets WelcomePageUrl to an empty string.
                if (string.Compare(reader.Name, "WelcomePageUrl",false)==0)
                {
                    WelcomePageUrl = reader.ReadString();
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion WelcomePageUrl

            #region WelcomePageWebParts
            // The web part section is expected; the reader skips forward to find it.
            if (reader.Name != "WelcomePageWebParts")
            {
                // This also resynchronises the reader after a failed parse above left it inside an
                // earlier element. If the section is missing, the reader runs to the end of the
                // input. The loop then finds nothing, the list stays empty, and none of the later
                // sections are read.
                reader.ReadToFollowing("WelcomePageWebParts");
            }
            // The list is replaced before reading, so web parts set by the constructor do not
            // survive a read.
            WelcomePageWebParts = new List<TzSPWebPart>(0);
            // Steps into the first web part. For an empty <WelcomePageWebParts /> element, it
            // steps to the next section instead, so the loop does not run and the closing-tag
            // check below finds nothing.
            reader.Read();
            while (reader.Name == "WelcomePageWebPart")
            {
                // Returns the serialized web part unescaped. An empty element gives an empty
                // string and is skipped.
                string sourceXml = reader.ReadString();
                if (!string.IsNullOrEmpty(sourceXml))
                {
                    try
                    {
                        TzSPWebPart webPart;
                        // Only this exact UTF-16 header followed by a V3 root is read as V3; every
                        // other text is treated as V2.
                        if (sourceXml.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<TzSPWebPartV3 "))
                        {
                            webPart = Utils.DeserializeFromXml<TzSPWebPartV3>(sourceXml);
                        }

                        else // "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<TzSPWebPartV2 "
                        {
                            webPart = Utils.DeserializeFromXml<TzSPWebPartV2>(sourceXml);
                        }
                        if (webPart != null)
                        {
                            WelcomePageWebParts.Add(webPart);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A web part that fails to load is logged and left out; the rest still
                        // load.
                        Log.WriteLine(Talnelio.Common.LogLevel.Error, this, "Failed loading webpart", ex);
                    }
                }
                // Moves past the web part's closing tag, either to the next web part or to the
                // closing WelcomePageWebParts tag, which ends the loop.
                reader.Read();
            }
            if (reader.Name == "WelcomePageWebParts")
            {
                reader.ReadEndElement();
            }
            #endregion WelcomePageWebParts
            #region QuickLaunch
           
            try
            {
                if (string.Compare(reader.Name, "QuickLaunch",false) == 0)
                {
                    // Text is taken as is. An empty element becomes an empty string, which
                    // replaces a null that the constructor may have copied.
                    QuickLaunch = reader.ReadString();
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion
            #region  TopNavigationBar
            try
            {
                if (string.Compare(reader.Name, "TopNavigationBar", false) == 0)
                {
                    TopNavigationBar = reader.ReadString();
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion

            #region IncludeSubSiteNavigation
            try
            {
                if (string.Compare(reader.Name, "IncludeSubSiteNavigation", false) == 0)
                {
                    // This flag has its own try block, but TryParse still sets it to false on
                    // unreadable text, as with the other navigation flags.
                    bool.TryParse(reader.ReadString(), out IncludeSubSiteNavigation);
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion

            #region IncludePageNavigation
            try
            {
                if (string.Compare(reader.Name, "IncludePageNavigation", false) == 0)
                {
                    
                    bool.TryParse(reader.ReadString(), out IncludePageNavigation);
                    reader.Read();
                }
                // The four flags below, like IncludePageNavigation, are matched only in this
                // order, and a missing one is skipped.
                if (string.Compare(reader.Name, "GlobalIncludeSubSites", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out GlobalIncludeSubSites);
                    reader.Read();
                }
                if (string.Compare(reader.Name, "GlobalIncludePages", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out GlobalIncludePages);
                    reader.Read();
                }
                if (string.Compare(reader.Name, "CurrentIncludeSubsites", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out CurrentIncludeSubsites);
                    reader.Read();
                }
                if (string.Compare(reader.Name, "CurrentIncludePages", false) == 0)
                {
                    bool.TryParse(reader.ReadString(), out CurrentIncludePages);
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion

            #region IsPublishingActivated
            try
            {
                if (string.Compare(reader.Name, "IsPublishingActivated", false) == 0)
                {
                    bool result;
                    // These two publishing flags keep their earlier value when the text does not
                    // parse, because the result goes through a local and is assigned only on
                    // success.
                    if (bool.TryParse(reader.ReadString(), out result))
                    {
                        IsPublishingActivated = result;
                    }
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion

            #region IsPublishingInfrastructureActivated
            try
            {
                if (string.Compare(reader.Name, "IsPublishingInfrastructureActivated", false) == 0)
                {
                    bool result;
                    if (bool.TryParse(reader.ReadString(), out result))
                    {
                        IsPublishingInfrastructureActivated = result;
                    }
                    reader.Read();
                }
            }
            catch
            {
            }
            #endregion

            #region ExcludedUrlsWithGuid
            // Both tables are optional. When absent, the fields keep what they held before the
            // read, for example the empty tables of a default-constructed object.
            if (reader.Name == "ExcludedUrlsWithGuid")
            {
                ExcludedUrlsWithGuid = ReadUrlsWithGuid(reader);
            }
            if (reader.Name == "ExcludedCurrentNavUrlsWithGuid")
            {
                ExcludedCurrentNavUrlsWithGuid = ReadUrlsWithGuid(reader);
            }
            #endregion

            // Moves past the end of the enclosing element so the caller's reader is positioned
            // after this object.
            reader.Read();

        }

        /// <summary>
        /// Writes every section unconditionally, in the order ReadXml expects. An empty bag or role
        /// list still produces its wrapper element.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // The wrapper is always written. With no entries, WriteEndElement closes it as a
            // self-closing element, which ReadXml handles by moving straight on.
            writer.WriteStartElement("PropertyBag");
            if (PropertyBag != null)
            {
                foreach (var entry in PropertyBag)
                {
                    // Each entry becomes <Property><key>k</key><value>v</value></Property>, the
                    // shape the ReadXml loop steps through.
                    writer.WriteStartElement("Property");
                    writer.WriteStartElement("key");
                    writer.WriteString(entry.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("value");
                    writer.WriteString(entry.Value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement(); //PropertyBag

            #region Security
            // Always written, because ReadXml fails when no Roles element can be found.
            writer.WriteStartElement("Roles");
            if (Roles != null)
            {
                foreach (SecurityRole role in Roles)
                {
                    // The element name records the role kind, so ReadXml picks the matching
                    // builder.
                    if (role is SPRoleDefinition)
                    {
                        writer.WriteStartElement("SPRoleDefinition");
                        // WriteString escapes the role XML as text, so it does not become nested
                        // elements.
                        writer.WriteString(((SPRoleDefinition)role).Xml);
                    }
                    else
                    {
                        writer.WriteStartElement("SecurityRole");
                        writer.WriteString(role.GetXml());
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            #endregion Security

            #region Template ID
           
            writer.WriteStartElement("TemplateID");           
            // WriteValue writes the integer as digits, for example 12 as "12", which int.Parse in
            // ReadXml reads back.
            writer.WriteValue(TemplateID);
            writer.WriteEndElement();
            #endregion Template ID

            #region ConfigurationId
            // Always written here, although ReadXml treats it as optional and skips it when
            // absent.
            writer.WriteStartElement("ConfigurationId");
            writer.WriteValue(ConfigurationId);
            writer.WriteEndElement(); 
            #endregion ConfigurationId

            #region AssociateVisitorGroup
            writer.WriteStartElement("AssociateVisitorGroup");
            writer.WriteValue(AssociateVisitorGroup);
            writer.WriteEndElement();

            #endregion AssociateVisitorGroup
            #region AssociateMemberGroup
            writer.WriteStartElement("AssociateMemberGroup");
            writer.WriteValue(AssociateMemberGroup);
            writer.WriteEndElement();
            #endregion AssociateMemberGroup
            #region AssociateOwnerGroup
            writer.WriteStartElement("AssociateOwnerGroup");
            writer.WriteValue(AssociateOwnerGroup);
            writer.WriteEndElement();
            #endregion AssociateOwnerGroup
            #region AssociateCreatedGroups
            writer.WriteStartElement("AssociateCreatedGroups");
            // The field CreatedAssociateGroups is written under the element name
            // AssociateCreatedGroups; ReadXml looks for that same name.
            writer.WriteValue(CreatedAssociateGroups);
            writer.WriteEndElement();
            #endregion AssociateCreatedGroups
            #region AssociateGroups
            writer.WriteStartElement("AssociateGroups");
            writer.WriteValue(AssociateGroups);
            writer.WriteEndElement();
            #endregion AssociateGroups

            #region SourceInfoStoreType
            // Written for every object, whether or not the constructor found a deploy source.
            writer.WriteStartElement("SourceInfoStoreType");
            writer.WriteValue(SourceInfoStoreType);
            writer.WriteEndElement();

            #endregion SourceInfoStoreType


            #region SourceSiteCustomMetaData
            writer.WriteStartElement("SourceSiteCustomMetaData");
            writer.WriteValue(SourceSiteCustomMetaData);
            writer.WriteEndElement();

            #endregion SourceSiteCustomMetaData

            #region InheritNavigation
            writer.WriteStartElement("InheritNavigation");
            // WriteValue writes a bool as "true" or "false", which bool.TryParse accepts. For
            // example, true round-trips as true.
            writer.WriteValue(InheritNavigation);
            writer.WriteEndElement();
            #endregion InheritNavigation
            #region OnQuickLaunch
            writer.WriteStartElement("OnQuickLaunch");
            writer.WriteValue(OnQuickLaunch);
            writer.WriteEndElement();
            #endregion OnQuickLaunch
            #region OnTopNavigationBar
            writer.WriteStartElement("OnTopNavigationBar");
            writer.WriteValue(OnTopNavigationBar);
            writer.WriteEndElement();

            #endregion OnTopNavigationBar
            #region InheritCurrentNavigation
            writer.WriteStartElement("InheritCurrentNavigation");
            writer.WriteValue(InheritCurrentNavigation);
            writer.WriteEndElement();
            #endregion InheritCurrentNavigation

            #region TemplateName
            // Written even when the constructor did not copy a template name from the site.
            writer.WriteStartElement("TemplateName");           
            writer.WriteValue(TemplateName);
            writer.WriteEndElement();
            #endregion TemplateName

            #region TimeZone
            writer.WriteStartElement("TimeZone");
            // Written as a plain integer so that ushort.Parse can read it back.
            writer.WriteValue((int)TimeZone);
            writer.WriteEndElement();
            #endregion TimeZone

            #region LocaleID
            writer.WriteStartElement("LocaleID");
            // Written as an integer, which int.Parse in ReadXml reads back.
            writer.WriteValue(LocaleID);
            writer.WriteEndElement();
            #endregion LocaleID

            #region WebId
            writer.WriteStartElement("WebId");
            // "B" gives the braced GUID form, which ReadXml passes to the Guid constructor.
            writer.WriteValue(WebId.ToString("B"));
            writer.WriteEndElement();
            #endregion WebId

            #region WelcomePageUrl
            // Written here in all cases; ReadXml turns an empty element into an empty string.
            writer.WriteStartElement("WelcomePageUrl");
            writer.WriteValue(WelcomePageUrl);
            writer.WriteEndElement();
            #endregion welcomePageUrl

            #region WelcomePageWebParts
            // The wrapper is always written. An empty list gives a self-closing element, which
            // ReadXml steps over in a single Read.
            writer.WriteStartElement("WelcomePageWebParts");
            if (WelcomePageWebParts != null)
            {
                foreach (var webPart in WelcomePageWebParts)
                {
                    writer.WriteStartElement("WelcomePageWebPart");

                    // Each web part is nested as escaped XML text; ReadXml gets it back with
                    // ReadString and checks its header for V2 or V3.
                    writer.WriteValue(Utils.SerializeToXml(webPart));

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            #endregion welcomePageWebParts
            #region QuickLaunch
            writer.WriteStartElement("QuickLaunch");
            // A null string would not be written, leaving an empty element. ReadXml then reads
            // that as an empty string.
            if (QuickLaunch != null)
            {
                writer.WriteValue(QuickLaunch);
            }
            writer.WriteEndElement();
            #endregion QuickLaunch
            #region TopNavigationBar
            writer.WriteStartElement("TopNavigationBar");
            // Uses the same null handling as QuickLaunch.
            if (TopNavigationBar != null)
            {
                writer.WriteValue(TopNavigationBar);
            }
            writer.WriteEndElement();
            #endregion TopNavigationBar

            #region IncludeSubSiteNavigation
            writer.WriteStartElement("IncludeSubSiteNavigation");
            writer.WriteValue(IncludeSubSiteNavigation);
            writer.WriteEndElement();
            #endregion IncludeSubSiteNavigation

            #region IncludePageNavigation
            writer.WriteStartElement("IncludePageNavigation");           
            writer.WriteValue(IncludePageNavigation);
            writer.WriteEndElement();
            // These four follow IncludePageNavigation in the order that ReadXml checks them within
            // one try block.
            writer.WriteStartElement("GlobalIncludeSubSites");
            writer.WriteValue(GlobalIncludeSubSites);
            writer.WriteEndElement();
            writer.WriteStartElement("GlobalIncludePages");
            writer.WriteValue(GlobalIncludePages);
            writer.WriteEndElement();
            writer.WriteStartElement("CurrentIncludeSubsites");
            writer.WriteValue(CurrentIncludeSubsites);
            writer.WriteEndElement();
            writer.WriteStartElement("CurrentIncludePages");
            writer.WriteValue(CurrentIncludePages);
            writer.WriteEndElement();
            #endregion IncludePageNavigation

            #region IsPublishingActivated
            // Both publishing flags are written as "true" or "false"; ReadXml keeps its earlier
            // values if the text does not parse.
            writer.WriteStartElement("IsPublishingActivated");
            writer.WriteValue(IsPublishingActivated);
            writer.WriteEndElement();
            #endregion IsPublishingActivated

            #region IsPublishingInfrastructureActivated
            writer.WriteStartElement("IsPublishingInfrastructureActivated");
            writer.WriteValue(IsPublishingInfrastructureActivated);
            writer.WriteEndElement();
            #endregion IsPublishingInfrastructureActivated

            #region ExcludedUrlsWithGuid
            // The two tables come last, as ReadXml reads them just before its final Read past the
            // wrapper.
            WriteUrlsWithGuid(writer, "ExcludedUrlsWithGuid", ExcludedUrlsWithGuid);
            WriteUrlsWithGuid(writer, "ExcludedCurrentNavUrlsWithGuid", ExcludedCurrentNavUrlsWithGuid);
            #endregion ExcludedUrlsWithGuid
        }

        /// <summary>
        /// Writes a table of hidden navigation URLs and their GUIDs as the property bag is
        /// written: one Property element with its key and value per entry.
        /// </summary>
        private static void WriteUrlsWithGuid(XmlWriter writer, string name, Hashtable urlsWithGuid)
        {
            // A null or empty table adds no children, so WriteEndElement writes a self-closing
            // element; ReadUrlsWithGuid checks for that form first.
            writer.WriteStartElement(name);
            if (urlsWithGuid != null)
            {
                foreach (DictionaryEntry entry in urlsWithGuid)
                {
                    writer.WriteStartElement("Property");
                    writer.WriteStartElement("key");
                    // Keys and values are written with ToString, so every value must be non-null.
                    // A Guid value, for example, is written in its default hyphenated form.
                    writer.WriteString(entry.Key.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("value");
                    writer.WriteString(entry.Value.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a table written by WriteUrlsWithGuid, as the property bag is read; the reader is
        /// left after the table's element.
        /// </summary>
        private static Hashtable ReadUrlsWithGuid(XmlReader reader)
        {
            Hashtable urlsWithGuid = new Hashtable();
            // A self-closing element has no content and no end tag, so a single Read moves past it
            // and the table is returned empty.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return urlsWithGuid;
            }
            reader.ReadStartElement();
            while (reader.Name == "Property")
            {
                // The first call enters Property and the second enters key, leaving the reader on
                // the key text.
                reader.ReadStartElement();
                reader.ReadStartElement();
                string key = reader.ReadString();
                reader.ReadEndElement();
                reader.ReadStartElement();
                string value = reader.ReadString();
                reader.ReadEndElement();
                // Closes the Property element so the loop tests the next sibling.
                reader.ReadEndElement();
                // The indexer lets a later duplicate key overwrite an earlier one instead of
                // throwing. Whatever type the written values had, the rebuilt table holds strings.
                urlsWithGuid[key] = value;
            }
            // Consumes the table's closing tag, leaving the reader on the following sibling or on
            // the end of the wrapper.
            reader.ReadEndElement();
            return urlsWithGuid;
        }

       
    }
}
