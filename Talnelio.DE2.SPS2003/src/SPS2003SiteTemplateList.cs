/*
 * Describes one list definition inside a site template, the unit that SPS2003SiteTemplate filters
 * by type, base type and flags to pick default, auto-created and creatable lists. The internal
 * constructor fixes the identity fields and the stored folder capability, and it sets most of the
 * settable flags from its arguments. CanSupportFolders is worked out from the base type and type,
 * not only from what was stored. Because the flags can be set, changing them after construction
 * changes what the site template's queries return.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// One list definition inside a site template. Identity fields are fixed at construction, while
    /// the flags stay settable.
    /// </summary>
    public class SPS2003SiteTemplateList
    {

        /// <summary>
        /// Internal, so only this assembly builds list templates. Description is never assigned
        /// here, so it stays null.
        /// </summary>
        internal SPS2003SiteTemplateList(string name, string title, string displayName, string url, int type, int baseType, bool rootWebOnly, BusinessLogic.InfoItemPropertySet propertySet, bool autoCreated, bool isUnique, bool isHidden, bool supportFolders, bool canSupportFolders, bool isCatalog, bool supportMinorVersions, bool enableQuickLaunch, bool requireCheckOut, int draftVersionVisibility)
        {
            _name = name;
            _title = title;
            _displayName = displayName;
            _url = url;
            _type = type;
            _baseType = baseType;
            _rootWebOnly = rootWebOnly;
            _propertySet = propertySet;
            // AutoCreated, IsUnique, IsHidden and IsCatalog are the flags the site template's list
            // filters read, so their values here decide whether a list counts as auto-created,
            // creatable or a default library candidate.
            AutoCreated = autoCreated;
            IsUnique = isUnique;
            IsHidden = isHidden;
            SupportFolders = supportFolders;
            // Stored in a readonly field rather than a settable property, because the
            // CanSupportFolders getter may override it.
            _canSupportFolders = canSupportFolders;
            IsCatalog = isCatalog;
            SupportMinorVersions = supportMinorVersions;
            EnableQuickLaunch = enableQuickLaunch;
            RequireCheckOut = requireCheckOut;
            DraftVersionVisibility = draftVersionVisibility;

        }
        /// <summary>
        /// Stays zero until Id is assigned, since the setter refuses zero.
        /// </summary>
        private int _id;
        readonly string _title;
        readonly string _name;
        readonly string _displayName;
        readonly string _description;
        readonly string _url;
        readonly int _type;
        readonly int _baseType;
        readonly bool _rootWebOnly;
        readonly BusinessLogic.InfoItemPropertySet _propertySet;
        readonly bool _canSupportFolders;

        public string Title
        {
            get { return _title; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Url
        {
            get { return _url; }
        }

        public int Type
        {
            get { return _type; }
        }

        public int BaseType
        {
            get { return _baseType; }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                // Zero is refused, so a set Id is never zero.
                if (value == 0)
                    throw new ArgumentException("id");
                _id = value;
            }
        }

        public bool RootWebOnly
        {
            get { return _rootWebOnly; }
        }

        public BusinessLogic.InfoItemPropertySet PropertySet
        {
            get { return _propertySet; }
        }

        public bool AutoCreated { get; set; }
        public bool IsUnique { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>
        /// SupportsVersions, AllowAttachments, ContentApproval, AllowMultipleResponses,
        /// CanBeDeleted and SupportContentType are not set by the constructor, so they start false
        /// until a caller sets them.
        /// </summary>
        public bool SupportsVersions { get; set; }
        public bool SupportFolders { get; set; }
        public bool AllowAttachments { get; set; }
        public bool ContentApproval { get; set; }
        public bool AllowMultipleResponses { get; set; }
        public bool SupportMinorVersions { get; set; }
        public bool CanBeDeleted { get; set; }
        /// <summary>
        /// The stored flag is overruled by two rules checked in order: base type 3 never supports
        /// folders, and type 171 always does otherwise.
        /// </summary>
        public bool CanSupportFolders
        {
            get
            {
                // Checked first, so a type 171 list with base type 3 still reports false.
                if (_baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    return false;
                if (_type == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HierarchyTasks)
                    return true;

                // Reached only when neither rule applies; for example, a type 101 list of base
                // type 1 reports whatever canSupportFolders was given to the constructor.
                return _canSupportFolders;

            }
        }
        /// <summary>
        /// Not set by the constructor, so it is null until assigned.
        /// </summary>
        public List<string> ContentTypesId { get; set; }

        public bool IsCatalog { get; set; }

        /// <summary>
        /// Not set by the constructor, so it is Guid.Empty until assigned.
        /// </summary>
        public Guid FeatureId { get; set; }
        public bool EnableQuickLaunch { get; set; }
        public bool RequireCheckOut { get; set; }
        public bool SupportContentType { get; set; }
        public int DraftVersionVisibility { get; set; }
    }
}
