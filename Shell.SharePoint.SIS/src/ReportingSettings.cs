using Microsoft.SharePoint.Administration;
using Shell.SharePoint.SAEF;

namespace Shell.SharePoint.SIS
{
    /// <summary>
    /// Reporting settings
    /// <para> Maintains two levels of thresholds for GRM capacity, and InfoLink URLs for GRM and MMS.</para>
    /// </summary>
    public sealed class ReportingSettings : BaseConfiguration
    {
        /// <summary>
        /// Lower of the two GRM capacity thresholds.
        /// </summary>
        public int GRMLower { get; set; }
        /// <summary>
        /// Higher of the two GRM capacity thresholds.
        /// </summary>
        public int GRMHigher { get; set; }
        public string InfoLinkGRM { get; set; }
        public string InfoLinkMMS { get; set; }
    }
}
