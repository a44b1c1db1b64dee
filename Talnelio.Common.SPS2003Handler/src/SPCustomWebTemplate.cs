/*
 * Holds the settings of a custom web template built on a base template: the base template's ID and
 * name, the providing feature, and portal, locale and time-zone values. Apart from the
 * constructors, the class is plain get/set state.
 */
using System;
using Talnelio.Common.SPS2007Handler;
#pragma warning disable 1591

namespace Talnelio.Common.SPS2003Handler
{
    public class SPCustomWebTemplate : SPWebTemplate
    {
        private int _baseTemplateID;
        private string _baseTemplateName;
        private int _baseConfigurationID;
        private int _locale;
        private string _templateName;
        private Guid _featureID;
        private int _timeZoneID;
        private string _portalName;
        private string _portalUrl;


        /// <summary>
        /// Every field stays at its default, so callers fill in the properties afterwards.
        /// </summary>
        public SPCustomWebTemplate() { }
        /// <summary>
        /// The name goes to the SPWebTemplate base constructor, and the title is set through the
        /// inherited Title property; time zone, portal and locale are left for their setters.
        /// </summary>
        public SPCustomWebTemplate(int baseTemplateID, int baseConfigurationID, string baseTemplateName, Guid featureId, string name, string title) : base(name)
        {
            _featureID = featureId;
            Title = title;
            _baseTemplateID = baseTemplateID;
            _baseConfigurationID = baseConfigurationID;
            _baseTemplateName = baseTemplateName;
        }

        /// <summary>
        /// Set only by the parameterized constructor or this setter.
        /// </summary>
        public Guid FeatureID
        {
            get { return _featureID; }
            set { _featureID = value; }
        }

        public int TimeZoneID
        {
            get { return _timeZoneID; }
            set { _timeZoneID = value; }
        }

        public int BaseTemplateID
        {
            get { return _baseTemplateID; }
            set { _baseTemplateID = value; }
        }

        public string BaseTemplateName
        {
            get { return _baseTemplateName; }
            set { _baseTemplateName = value; }
        }

        public string PortalName
        {
            get { return _portalName; }
            set { _portalName = value; }
        }

        public string PortalUrl
        {
            get { return _portalUrl; }
            set { _portalUrl = value; }
        }

        public int Locale
        {
            get { return _locale; }
            set { _locale = value; }
        }
    }
}
