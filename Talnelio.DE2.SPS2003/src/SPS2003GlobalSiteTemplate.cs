/*
 * Represents a global site template as a node in the info-store tree, built on the common site
 * base with its language looked up from the store by id. Its template, configuration, feature and
 * language ids are fixed at construction, and it accepts only list templates as children.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003GlobalSiteTemplate : SPS2003Site, ISPS2003RootSite
    {
        public readonly int ConfigurationId;
        public readonly Guid WebTemplateFeatureId;
        readonly int _languageId;

        /// <summary>
        /// Same as the full constructor, with no property bag.
        /// </summary>
        public SPS2003GlobalSiteTemplate(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name,
            string title, string description, Guid guid, Guid webTemplateFeatureId, int templateId, int configurationId, int languageId)
            : this(infoStore, parent, url, name, title, description, guid, webTemplateFeatureId, templateId, configurationId,
                   languageId, null)
        {

        }

        /// <summary>
        /// The language object passed to the base comes from infoStore.GetLanguageById, and the raw
        /// id is also kept so LanguageId can return it.
        /// </summary>
        public SPS2003GlobalSiteTemplate(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name,
            string title, string description, Guid guid, Guid webTemplateFeatureId, int templateId, int configurationId, int languageId, Dictionary<string, string> propertyBag)
            : base(infoStore, parent, infoStore.GetLanguageById(languageId), url, name, title, description, guid, propertyBag)
        {
            Initializing = true;
            TemplateId = templateId;
            _languageId = languageId;
            WebTemplateFeatureId = webTemplateFeatureId;
            ConfigurationId = configurationId;
            Initializing = false;
        }

        public int LanguageId
        {
            get { return _languageId; }
        }

        #region SPS global overrides

        /// <summary>
        /// Uses exact type equality, so a subclass of SPS2003ListTemplate is rejected, as is any
        /// other item type.
        /// </summary>
        protected override bool IsValidChildItemTypes(Type type)
        {
            return type == typeof(SPS2003ListTemplate);
        }

        #endregion

        #region ISPS2003RootSite

        public void SetSpsUsers(SPUserCollection spsUserNames)
        {
           
        }

        public SPUserCollection GetSpsUsers()
        {
            return null;
        }

        public SPGroupCollection GetSpsGroups()
        {
            return null;
        }

        public void AddSpsUser(SPUser user)
        {
            
        }

        public SPS2003Site GetSiteByWebID(Guid webID)
        {
            return null;
        }
        #endregion
    }
}
