/*
 * Models a site node in an in-memory site tree, with its template, navigation flags, content types
 * and associate-group assignments. Constructors chain down to one full overload, which resolves
 * the template identifiers and the root-site id from the parent. Group ids live in single-id slots
 * for visitor, member and owner, plus two semicolon-separated lists. Those lists are kept as
 * strings, and all reads and updates split and rebuild them. Each change to a group property or to
 * the content types raises the base InfoItemModified notification so listeners can react.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003Wss : SPS2003Site
    {
        /// <summary>
        /// Each of these three slots holds a single group id or null.
        /// </summary>
        private string _associateVisitorGroup;
        private string _associateMemberGroup;
        private string _associateOwnerGroup;
        /// <summary>
        /// Semicolon-separated group ids, for example "a;b;c". Null means no entries, and the Add
        /// and Is methods treat null as an empty list.
        /// </summary>
        private string _createdAssociateGroups;
        private string _associateGroups;

    	/// <summary>
    	/// Builds the site from a WSS source record. The url is passed as both url and name. The
    	/// template lookup reads wss.Language.LCID, so a template without a language is left unset.
    	/// </summary>
    	public SPS2003Wss(CompositeInfoItem parent, WSS wss)
			: this( ((SPS2003InfoStore)parent.InfoStore), 
						  parent,
						  wss.Url, 
						  wss.Url,
						  wss.Name, 
						  wss.Description, 
						  wss.Guid,
						  wss.Language == null ? null : ((SPS2003InfoStore)parent.InfoStore).GetLanguageById(wss.Language.LCID), 
						  wss.Template == null || wss.Language == null ? null : ((SPS2003InfoStore)parent.InfoStore).GetSiteTemplateByName(wss.Template.Name, false, wss.Language.LCID), 
						  wss.PropertyBag)
        {
			// These two values come from the source record and are not handled by the chained
			// constructors, so they are copied after the chain runs.
			SourceSiteCustomMetaData = wss.SourceSiteCustomMetaData;
            SiteDbName = wss.SiteDbName;
        }


		/// <summary>
		/// Defaults all three navigation flags to true and passes no property bag.
		/// </summary>
		public SPS2003Wss(SPS2003InfoStore infoStore, CompositeInfoItem parent,
			   string url, string name, string title, string description,
			   Guid guid, SPS2003Language language, SPS2003SiteTemplate template)
            : this(infoStore, parent, url, name, title, description, guid, language, template, 
			true, true, true, null)
        {            
        }

        /// <summary>
        /// Same defaults as the overload above, but keeps the supplied property bag.
        /// </summary>
        public SPS2003Wss(SPS2003InfoStore infoStore, CompositeInfoItem parent,
				string url, string name, string title, string description,
				Guid guid, SPS2003Language language, SPS2003SiteTemplate template,
				Dictionary<string, string> propertyBag)
            : this(infoStore, parent, url, name, title, description, guid, language, template, 
			true, true, true, propertyBag)
        {
            
        }

        /// <summary>
        /// Leaves both publishing flags false when passing on to the full constructor.
        /// </summary>
        public SPS2003Wss(SPS2003InfoStore infoStore, CompositeInfoItem parent,
				string url, string name, string title, string description,
				Guid guid, SPS2003Language language, SPS2003SiteTemplate template,
				bool inheritNavigation, bool onQuickLaunch, bool onTopNavBar,
				Dictionary<string, string> propertyBag)
            : this(infoStore, parent, url, name, title, description, guid, language, template,
					inheritNavigation, onQuickLaunch, onTopNavBar, propertyBag, false, false)
        { }

		public SPS2003Wss(SPS2003InfoStore infoStore, CompositeInfoItem parent,
				string url, string name, string title, string description,
				Guid guid, SPS2003Language language, SPS2003SiteTemplate template,
				bool inheritNavigation, bool onQuickLaunch, bool onTopNavBar,
				Dictionary<string, string> propertyBag, bool isPublishingActivated, bool isPublishingInfrastructureFeatureActivate)
			: base(infoStore, parent, language, url, name, title, description, guid, propertyBag, isPublishingActivated, isPublishingInfrastructureFeatureActivate)
		{
			// The list starts empty here so AddContentType and AddContentTypeRange can call
			// Contains without a null check.
			ContentTypes = new List<SPS2007ContentType>();
			Template = template;
			// With a null template, TemplateId and ConfigurationId keep whatever value the base
			// gives them.
			if (template != null)
			{
				TemplateId = template.TemplateId;
				ConfigurationId = Template.ConfigurationId;
			}
            // A nested site takes the Guid of the root found through its parent. Any other parent
            // makes this site its own root, so RootSiteId equals its own guid.
            if (parent is SPS2003Wss)
			    RootSiteId = ((SPS2003Site)((SPS2003Wss)parent).GetRootSite()).Guid;
            else
                RootSiteId = guid;

			_inheritNavigation = inheritNavigation;
			_onQuickLaunch = onQuickLaunch;
			_onTopNavBar = onTopNavBar;
		}

    	/// <summary>
    	/// Left empty, so url and name are never derived from each other. They stay exactly as
    	/// passed in.
    	/// </summary>
    	protected override void CalcUrlByName()
        {
        }

        protected override void CalcNameByUrl()
        {
        }

        /// <summary>
        /// Only these five exact types are accepted as children. Subclasses fail the check because
        /// it compares with ==.
        /// </summary>
        protected override bool IsValidChildItemTypes(Type type)
        {
            return type == typeof(SPS2003Wss)            ||
                   type == typeof(SPS2003DocumentLibrary)||
                   type == typeof(SPS2003ImageLibrary)   ||
                   type == typeof(SPS2003List)           ||
                   type == typeof(SPS2003ListTemplate);
        }

        public override string UrlForOpenCommand
        {
            get
            {
                // A site whose guid is still empty gets no open-command url.
                if (_guid == Guid.Empty)
                {
                    return null;
                }
                return base.UrlForOpenCommand;
            }
        }

        /// <summary>
        /// Returns true for SPS2003Wss itself or any type derived from it, and false for null.
        /// </summary>
        public static bool IsOrParentOfType( Type type )
        {
            return type != null && (type == typeof(SPS2003Wss) || type.IsSubclassOf( typeof(SPS2003Wss )) );
        }

        public string AssociateVisitorGroup
        {
            get { return _associateVisitorGroup; }
            // Assigning the same value does nothing. Any other value, null included, is stored and
            // raises a modified event named after the property. The other group setters follow the
            // same pattern.
            set
            {
                if (_associateVisitorGroup == value)
                {
                    return;
                }
                _associateVisitorGroup = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateVisitorGroup"));
            }
        }

        public string AssociateMemberGroup
        {
            get { return _associateMemberGroup; }
            set
            {
                if (_associateMemberGroup == value)
                {
                    return;
                }
                _associateMemberGroup = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateMemberGroup"));
            }
        }

        public string AssociateOwnerGroup
        {
            get { return _associateOwnerGroup; }
            set
            {
                if (_associateOwnerGroup == value)
                {
                    return;
                }
                _associateOwnerGroup = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateOwnerGroup"));
            }
        }

        /// <summary>
        /// Appends a group id to the created-groups list unless an exact, case-sensitive match is
        /// already there.
        /// </summary>
        public void AddCreatedAssociateGroup(string groupId)
        {
            // On an empty list the id becomes the whole value, so no separator is added.
            if (CreatedAssociateGroups == null)
            {
                CreatedAssociateGroups = groupId;
                return;
            }
            if( _createdAssociateGroups.Split(StringSplits.SemiColon).Any(id => id == groupId))
            {
                return;
            }
            // Stray semicolons are trimmed from both ends first, so a separator is never doubled.
            // For example, ";a;" becomes "a" and then "a;c" after adding "c". Each write here goes
            // through the setter, which can raise its own event before the explicit one below.
            CreatedAssociateGroups = _createdAssociateGroups.Trim(StringSplits.SemiColon);
            CreatedAssociateGroups += ";" + groupId;
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "CreatedAssociateGroups"));
        }

        /// <summary>
        /// Uses an exact match against the split entries. A null list yields false.
        /// </summary>
        public bool IsCreatedAssociateGroup(string groupId)
        {
            if (CreatedAssociateGroups == null)
            {
                return false;
            }
            return _createdAssociateGroups.Split(StringSplits.SemiColon).Any(id => id == groupId); 
        }

        /// <summary>
        /// Same append rules as AddCreatedAssociateGroup, applied to the AssociateGroups list.
        /// </summary>
        public void AddAssociateGroup(string groupId)
        {
            if( AssociateGroups == null )
            {
                AssociateGroups = groupId;
                return;
            }
            if( _associateGroups.Split(StringSplits.SemiColon).Any(id => id == groupId) )
            {
                return;
            }
            AssociateGroups = _associateGroups.Trim(StringSplits.SemiColon);
            AssociateGroups += ";" + groupId;
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateGroups"));
        }

        public bool IsAssociateGroup(string groupId)
        {
            if (AssociateGroups == null)
            {
                return false;
            }
            return _associateGroups.Split(StringSplits.SemiColon).Any(id => id == groupId);
        }

        /// <summary>
        /// Renames a group id everywhere it occurs: in the three single slots through their
        /// setters, and inside both lists.
        /// </summary>
        public void UpdateAssociateGroup(string oldGroupId, string newGroupId)
        {
            if (AssociateVisitorGroup == oldGroupId)
            {
                AssociateVisitorGroup = newGroupId;
            }
            if (AssociateMemberGroup == oldGroupId)
            {
                AssociateMemberGroup = newGroupId;
            }
            if (AssociateOwnerGroup == oldGroupId)
            {
                AssociateOwnerGroup = newGroupId;
            }
            if( CreatedAssociateGroups != null )
            {
                // Rebuilds the list entry by entry, replacing every match. For example, "1;2;3"
                // with old id 2 and new id 9 gives "1;9;3". Inner empty entries are kept, and only
                // trailing semicolons are removed.
                var sb = new StringBuilder(_createdAssociateGroups.Length);
                foreach (var id in _createdAssociateGroups.Split(StringSplits.SemiColon))
                {
                    if (id == oldGroupId)
                    {
                        sb.Append(newGroupId);
                    }
                    else
                    {
                        sb.Append(id);
                    }
                    sb.Append(';');
                }
                // This writes the field directly, bypassing the setter, so the event is raised
                // explicitly below even when nothing matched.
                _createdAssociateGroups = sb.ToString().TrimEnd(StringSplits.SemiColon);
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "CreatedAssociateGroups"));
            }
            if( AssociateGroups != null )
            {
                var sb = new StringBuilder(_associateGroups.Length);
                foreach (var id in _associateGroups.Split(StringSplits.SemiColon))
                {
                    if (id == oldGroupId)
                    {
                        sb.Append(newGroupId);
                    }
                    else
                    {
                        sb.Append(id);
                    }
                    sb.Append(';');
                }
                // Like the created-groups list, the field is written directly and the event is
                // raised unconditionally.
                _associateGroups = sb.ToString().TrimEnd(StringSplits.SemiColon);
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateGroups"));
            }
        }

        /// <summary>
        /// Returns a new list on each call, so changes to it do not reach the stored string. Empty
        /// entries such as those from ";;" are dropped.
        /// </summary>
        public IList<string> CreatedAssociateGroupsId
        {
            get
            {
                if (CreatedAssociateGroups == null)
                {
                    return new List<string>(0);
                }
                return new List<string>(CreatedAssociateGroups.Split(StringSplits.SemiColon, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public string CreatedAssociateGroups
        {
            get { return _createdAssociateGroups; }
            set
            {
                if (_createdAssociateGroups == value)
                {
                    return;
                }
                _createdAssociateGroups = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "CreatedAssociateGroups"));
            }
        }

        public string AssociateGroups
        {
            get { return _associateGroups; }
            set
            {
                if (_associateGroups == value)
                {
                    return;
                }
                _associateGroups = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "AssociateGroups"));
            }
        }

        /// <summary>
        /// A plain auto-property that raises no modified event when assigned.
        /// </summary>
        public InfoItemPropertySet SiteColumns { get; set; }

        /// <summary>
        /// Contains relies on the content type's equality, so an item already present, by that
        /// equality, is ignored. The event carries an empty property name.
        /// </summary>
        public void AddContentType(SPS2007ContentType ct)
        {
            if( ContentTypes.Contains(ct))
            {
                return;
            }
            ContentTypes.Add(ct);
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, ""));
        }

        /// <summary>
        /// Duplicates are skipped one by one. The single modified event is raised even when nothing
        /// was added.
        /// </summary>
        public void AddContentTypeRange(List<SPS2007ContentType> contentTypes)
        {
            foreach (var ct in contentTypes)
            {
                if (ContentTypes.Contains(ct))
                {
                    continue;
                }
                ContentTypes.Add(ct);
            }
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, ""));
        }

        /// <summary>
        /// Assigning a new list here bypasses the duplicate checks and raises no event.
        /// </summary>
        public List<SPS2007ContentType> ContentTypes { get; set; }
    }
}
