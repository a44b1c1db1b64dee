/*
 * Holds the fixed description of a site template together with its list definitions, and answers
 * queries over those lists. The lists are copied into a new array once at construction, so later
 * changes to the source sequence do not reach the template. The other constructor values are
 * read-only, while Id, features, base template name and content types stay settable. The default
 * document library search and the creatable-list and auto-created-list filters all walk that array
 * in order. The creatable filter calls HasAutocreatedListOfType to drop unique lists the template
 * already creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003SiteTemplate
    {
        private int _id;
        readonly int _templateId;
        readonly int _configurationId;
        readonly string _title;
        readonly string _name;
        readonly bool _isUnique;
        readonly bool _isHidden;
        readonly bool _isPortal;
        readonly string _imageUrl;
        readonly bool _isCustom;
        readonly uint _languageID;
        readonly SPS2003SiteTemplateList[] _lists;
        readonly Guid[] _associatedSiteFeatures;
        /// <summary>
        /// The lists sequence is materialised with ToArray, which throws on null, while
        /// associatedSiteFeatures is kept as the given array; Id is not set here and reads 0 until
        /// assigned.
        /// </summary>
        public SPS2003SiteTemplate(int templateId, int configurationId, string title, string name, bool isUnique, bool isPortal, bool isHidden, string imageUrl, bool isCustom, uint lcid, IEnumerable<SPS2003SiteTemplateList> lists, Guid[] associatedSiteFeatures)
        {
            _templateId = templateId;
            _title = title;
            _name = name;
            _isUnique = isUnique;
            _isPortal = isPortal;
            _isHidden = isHidden;
            _imageUrl = imageUrl;
            _isCustom = isCustom;
            _languageID = lcid;
            _lists = lists.ToArray();
            _associatedSiteFeatures = associatedSiteFeatures;
            _configurationId = configurationId;
        }

        /// <summary>
        /// Applies the same filter as GetDefaultDocLib and returns true exactly when that method
        /// would return a list: a visible, auto-created list with the document-library base type
        /// whose type is not one of the types skipped below.
        /// </summary>
        public bool HasDefaultDocLib()
        {
            if (_lists == null || _lists.Length == 0)
                return false;

            foreach (var l in _lists)
            {
                if (l.IsHidden || !l.AutoCreated || l.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    continue;

                switch (l.Type)
                {
                    // These types are passed over even though they already passed the
                    // document-library base-type check.
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataConnectionLibrary:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataSources:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ListTemplateCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MasterPageCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPartCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebTemplateCatalog:
                        continue;
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary:
                        return true;
                    // Any other type reaching this branch already has the document-library base
                    // type, so it counts.
                    default:
                        if (l.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                            return true;
                        break;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Prefers a list whose type is DocumentLibrary, returning it as soon as it is met, and
        /// otherwise falls back to the first other qualifying list. For example, with lists A
        /// (custom type, document-library base) then B (DocumentLibrary type), B is returned;
        /// without B the result is A. Returns null when nothing qualifies.
        /// </summary>
        public SPS2003SiteTemplateList GetDefaultDocLib()
        {
            if (_lists == null || _lists.Length == 0)
                return null;

            SPS2003SiteTemplateList firstbaseListDoclib = null;

            foreach (var l in _lists)
            {
                if (l.IsHidden || !l.AutoCreated || l.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    continue;

                switch (l.Type)
                {
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataConnectionLibrary:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DataSources:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.HomePageLibrary:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.ListTemplateCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.MasterPageCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebPartCatalog:
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.WebTemplateCatalog:
                        continue;
                    case (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DocumentLibrary:
                        return l;
                    default:
                        // Only the first fallback is kept, so later qualifying lists do not
                        // replace it.
                        if (firstbaseListDoclib == null && l.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                            firstbaseListDoclib = l;
                        break;
                }
            }
            return firstbaseListDoclib;
        }
        
        public bool HasAutocreatedListOfType(SPS2003SiteTemplateList listTemplate)
        {
            return HasAutocreatedListOfType(listTemplate.Type);
        }

        /// <summary>
        /// Matches on Type among auto-created lists, whether they are hidden or not.
        /// </summary>
        public bool HasAutocreatedListOfType(int listTemplate)
        {
            foreach (var l in _lists)
                if (l.AutoCreated && l.Type == listTemplate)
                    return true;
            return false;
        }

        public IEnumerable<SPS2003SiteTemplateList> GetCreatableLists(bool rootSite)
        {
            return GetCreatableLists(rootSite, -1);
        }

        /// <summary>
        /// Lazily yields, in array order, the lists that are visible and not auto-created, leaving
        /// out unique lists whose type is already auto-created and root-web-only lists unless
        /// rootSite is true. A baseType of -1 turns off the base type filter, which the
        /// one-argument overload relies on.
        /// </summary>
        public IEnumerable<SPS2003SiteTemplateList> GetCreatableLists(bool rootSite, int baseType)
        {
            foreach (var l in _lists)
            {
                if (l.IsHidden || l.AutoCreated)
                    continue;
                if (l.IsUnique && HasAutocreatedListOfType(l))
                    continue;
                if (l.RootWebOnly && !rootSite)
                    continue;
                if (baseType != -1 && l.BaseType != baseType)
                    continue;
                yield return l;
            }
        }

        public IEnumerable<SPS2003SiteTemplateList> GetAutocreatedLists(bool rootSite)
        {
            return GetAutocreatedLists(rootSite, -1);
        }

        /// <summary>
        /// Lazily yields the auto-created lists for a root site or subsite; hidden lists are still
        /// returned when they are catalogs, and a baseType of -1 means any base type.
        /// </summary>
        public IEnumerable<SPS2003SiteTemplateList> GetAutocreatedLists(bool rootSite, int baseType)
        {

            foreach (var l in _lists)
            {
                if (!l.AutoCreated)
                    continue;
                if (l.RootWebOnly && !rootSite)
                    continue;
                if (l.IsHidden && !l.IsCatalog)
                    continue;
                if (baseType != -1 && l.BaseType != baseType)
                    continue;
                yield return l;
            }
        }

        /// <summary>
        /// Falls back to Name only when Title is null; an empty title is still returned.
        /// </summary>
        public override string ToString()
        {
            return _title ?? _name;
        }

        /// <summary>
        /// Returns the first list whose title matches case-insensitively under the current culture,
        /// or null when none does.
        /// </summary>
        public SPS2003SiteTemplateList GetSiteTemplateListByTitle(string title)
        {
            foreach (var l in _lists)
            {
                if (String.Compare(l.Title, title, true) == 0)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Setting 0 throws ArgumentException, so Id is non-zero after any successful assignment
        /// and reads 0 before one.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                if (value == 0)
                    throw new ArgumentException("id");
                _id = value;
            }
        }

        public int TemplateId
        {
            get { return _templateId; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsUnique
        {
            get { return _isUnique; }
        }

        public bool IsPortal
        {
            get { return _isPortal; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
        }

        public bool IsCustom
        {
            get { return _isCustom; }
        }

        public uint LanguageID
        {
            get { return _languageID; }
        }

        /// <summary>
        /// Returns a shallow copy: callers may replace entries without touching the template's
        /// array, but the list objects themselves are shared.
        /// </summary>
        public SPS2003SiteTemplateList[] Lists
        {
            get { return (SPS2003SiteTemplateList[])_lists.Clone(); }
        }

        /// <summary>
        /// Unlike Lists, returns the stored array itself, so changes to its elements are visible to
        /// the template.
        /// </summary>
        public Guid[] AssociatedSiteFeatures
        {
            get { return _associatedSiteFeatures; }
        }

        public List<Guid> WebFeatures { get; set; }

        public string WebTemplateFeatureId { get; set; }

        public int ConfigurationId
        {
            get { return _configurationId; }

        }

        public string BaseTemplateName { get; set; }

        public List<SPContentTypeData> ContentTypes { get; set; }
    }
}
