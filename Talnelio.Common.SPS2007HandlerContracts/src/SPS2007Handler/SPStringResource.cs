/*
 * Stores localized strings as language id → (resource key → text) in one serialized dictionary.
 * Strings go in either as a whole per-language dictionary or one key at a time, and GetString
 * reads them back with no fallback between languages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [Serializable]
    [DataContractAttribute]
    public class SPStringResource
    {
        //[constants]
        public const string DEFAULT_VISITOR_GROUP_NAME = "DefaultVisitorGroupName";
        public const string DEFAULT_VISITOR_GROUP_DESCRIPTION = "DefaultVisitorGroupDescription";
        public const string DEFAULT_MEMBER_GROUP_NAME= "DefaultMemberGroupName";
        public const string DEFAULT_MEMBER_GROUP_DESCRIPTION = "DefaultMemberGroupDescription";
        public const string DEFAULT_OWNER_GROUP_NAME = "DefaultOwnerGroupName";
        public const string DEFAULT_OWNER_GROUP_DESCRIPTION = "DefaultOwnerGroupDescription";
        public const string GROUP_NAME_VIEWERS = "GroupNameViewers";
        public const string GROUP_DESCRIPTION_VIEWERS = "GroupDescriptionViewers";

        public const string GUEST_TITLE_V2_UPGRADE = "GuestTitle_V2UPGRADE";
        public const string GUEST_DESC_V2_UPGRADE = "GuestDesc_V2UPGRADE";
        public const string READER_TITLE_V2_UPGRADE = "ReaderTitle_V2UPGRADE";
        public const string READER_DESC_V2_UPGRADE = "ReaderDesc_V2UPGRADE";
        public const string CONTRIBUTOR_TITLE_V2_UPGRADE = "ContributorTitle_V2UPGRADE";
        public const string CONTRIBUTOR_DESCS_V2_UPGRADE = "ContributorDescs_V2UPGRADE";
        public const string DESIGNER_TITLE_V2_UPGRADE = "DesignerTitle_V2UPGRADE";
        public const string DESIGNER_DESC_V2_UPGRADE = "DesignerDesc_V2UPGRADE";
        public const string ADMIN_TITLE_V2_UPGRADE = "AdminTitle_V2UPGRADE";
        public const string ADMIN_DESC_V2_UPGRADE = "AdminDesc_V2UPGRADE";

        /// <summary>
        /// Used only as the initial capacity for new per-language dictionaries. It stays 0 after
        /// the parameterless constructor or deserialization, since it is not a DataMember.
        /// </summary>
        readonly int _resourcesCount;
        /// <summary>
        /// A public field, so callers can replace it or set it to null. Deserialization that omits
        /// it leaves it null, because the constructors are not run.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, string>> LangResources;

        public SPStringResource()
        {
            LangResources = new Dictionary<int, Dictionary<string, string>>();
        }

        public SPStringResource(int languagesCount, int resourcesCount)
        {
            _resourcesCount = resourcesCount;
            // languagesCount only presizes the outer dictionary; it does not limit how many
            // languages can be added.
            LangResources = new Dictionary<int, Dictionary<string, string>>(languagesCount);
        }

        /// <summary>
        /// Replaces any existing set for that language outright. The caller's dictionary is stored
        /// by reference, so later changes to it show up here.
        /// </summary>
        public void Add(int language, System.Collections.Generic.Dictionary<string, string> resources)
        {
            LangResources[language] = resources;
        }

        /// <summary>
        /// Creates the language's dictionary on first use. An existing key is left alone:
        /// Add("A","x",1033) then Add("A","y",1033) keeps "x".
        /// </summary>
        public void Add(string key, string value, int language)
        {
            if (!LangResources.ContainsKey(language))
                LangResources.Add(language, new Dictionary<string, string>(_resourcesCount));

            Dictionary<string, string> dict = LangResources[language];

            if (!dict.ContainsKey(key))
                dict.Add(key, value);
        }

        /// <summary>
        /// Returns null when either the language or the key is missing; it never throws for a
        /// missing entry.
        /// </summary>
        public string GetString(string key, int language)
        {
            System.Collections.Generic.Dictionary<string, string> dctLang;
            string val;

            if (LangResources.TryGetValue(language, out dctLang))
                if (dctLang.TryGetValue(key, out val))
                    return val;

            return null;
        }
    }
}
