using System.Collections;
using Microsoft.SharePoint.Administration;

namespace Shell.SharePoint.SIS
{
    /// <summary>
    /// The help links of the site information web part, set for a whole web application on the SIS
    /// administration site's configuration page and kept in the web application's properties.
    /// </summary>
    public sealed class SiteInformationSettings
    {
        private const string PropertyPrefix = "Shell.SharePoint.SIS.SiteInformation.";
        private readonly SPWebApplication _webApplication;

        private SiteInformationSettings(SPWebApplication webApplication)
        {
            _webApplication = webApplication;
            Hashtable properties = webApplication.Properties;
            ExportControlHelpLink = properties[PropertyPrefix + "ExportControlHelpLink"] as string;
            RecordFocalPointLink = properties[PropertyPrefix + "RecordFocalPointLink"] as string;
            RecordManagementHelpLink = properties[PropertyPrefix + "RecordManagementHelpLink"] as string;
            SecurityClassificationHelpLink = properties[PropertyPrefix + "SecurityClassificationHelpLink"] as string;
            SiteOwnerHelpLink = properties[PropertyPrefix + "SiteOwnerHelpLink"] as string;
        }

        public string ExportControlHelpLink { get; set; }
        public string RecordFocalPointLink { get; set; }
        public string RecordManagementHelpLink { get; set; }
        public string SecurityClassificationHelpLink { get; set; }
        public string SiteOwnerHelpLink { get; set; }

        /// <summary>The settings of the web application (empty links when none are saved).</summary>
        public static SiteInformationSettings Lookup(SPWebApplication webApplication)
        {
            return new SiteInformationSettings(webApplication);
        }

        /// <summary>Stores the links in the web application.</summary>
        public void Save()
        {
            Hashtable properties = _webApplication.Properties;
            properties[PropertyPrefix + "ExportControlHelpLink"] = ExportControlHelpLink;
            properties[PropertyPrefix + "RecordFocalPointLink"] = RecordFocalPointLink;
            properties[PropertyPrefix + "RecordManagementHelpLink"] = RecordManagementHelpLink;
            properties[PropertyPrefix + "SecurityClassificationHelpLink"] = SecurityClassificationHelpLink;
            properties[PropertyPrefix + "SiteOwnerHelpLink"] = SiteOwnerHelpLink;
            _webApplication.Update();
        }
    }
}
