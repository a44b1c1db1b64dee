/*
 * Describes a site template on top of the base Template type. Every constructor marks the template
 * as visible. ListConfigurations and ListTemplates can be set through their properties only once,
 * while SetListConfigurations can replace the configurations at any time. ConvertToSiteTemplate
 * copies the identity and flag values into a SiteTemplate.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;

#endregion

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    [DebuggerDisplay("Name: {Name} - Title: {Title} - ListTemplates: {ListTemplates.Count}")]
    public class SPWebTemplate : Template
    {
        #region fields

        /// <summary>
        /// site template setup path
        /// </summary>
        public string SetupPath;

        private TemplateListConfiguration[] _listConfigurations;
        private ListTemplateCollection _listTemplates;

        #endregion

        #region constructors

        public SPWebTemplate()
        {
            this.IsVisible = true;
        }

        public SPWebTemplate(string name)
        {
            this.IsVisible = true;
            Name = name;
        }

        public SPWebTemplate(string name, int id)
        {
            this.IsVisible = true;
            Name = name;
            ID = id;
        }

        /// <summary>
        /// Assigns ID, title, name, uniqueness, hidden flag, image URL and custom flag.
        /// </summary>
        public SPWebTemplate(string name, int id, string title, string imageUrl, bool isHidden, bool isUnique, bool isCustom)
        {
            this.IsVisible = true;
            ID = id;
            Title = title;
            Name = name;
            IsUnique = isUnique;
            IsHidden = isHidden;
            ImageUrl = imageUrl;
            IsCustom = isCustom;
        }

        #endregion

        #region methods (public)

        public SiteTemplate ConvertToSiteTemplate()
        {
            // SiteTemplate takes its arguments in the order ID, Title, Name, which differs from
            // the order of this class's constructors.
            return new SiteTemplate(ID, Title, Name, IsUnique, IsHidden, ImageUrl, IsCustom);
        }

        #endregion

        #region methods (public properties)

        public bool IsPortal
        {
            get
            {
                // Reports the same value as IsHidden.
                return this.IsHidden;
            }
        }

        public bool IsVisible { get; set; }

        public string WebTemplateFeatureId { get; set; }

        public int ConfigurationId { get; set; }

        /// <summary>
        /// Base template to use when re-creating site without custom template. 
        /// Will be used for all custom webs.
        /// </summary>
        public string BaseTemplateName { get; set; }

        public TemplateListConfiguration[] ListConfigurations
        {
            get { return this._listConfigurations; }
            // A set only takes effect while the field is null. Assigning null first leaves later
            // sets possible, but once a value is stored, further sets are silently ignored.
            set
            {
                if (this._listConfigurations == null)
                {
                    this._listConfigurations = value;
                }
            }
        }

        public ListTemplateCollection ListTemplates
        {
            get { return this._listTemplates; }
            // Write-once like ListConfigurations, and no method here can bypass it.
            set { if (this._listTemplates == null) { this._listTemplates = value; } }
        }

        #endregion

        #region members

        public Guid[] AssociatedSiteFeatures { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Replaces the configurations even when some are already stored, unlike the property
        /// setter.
        /// </summary>
        public void SetListConfigurations(TemplateListConfiguration[] listConfig)
        {
            this._listConfigurations = listConfig;
        }

        public List<SPContentTypeData> ContentTypes { get; set; }

        public List<Guid> WebFeatures { get; set; }
        #endregion

    }
}
