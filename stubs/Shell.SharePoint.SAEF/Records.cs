// Stand-in for Shell.SharePoint.SAEF's site column names and records settings (SAEFField,
// Shell.SharePoint.SAEF.DeclareAsRecord): which kinds of record declaration a site collection allows,
// kept through the configuration store, and the web application's records (SRP) settings, kept in
// its properties.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Shell.SharePoint.SAEF
{
    /// <summary>A site column of the framework, by its internal name.</summary>
    public class SAEFField
    {
        public static readonly SAEFField SecurityClassification = new SAEFField("Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassification");
        public static readonly SAEFField ExportControl = new SAEFField("Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassification");
        public static readonly SAEFField KeepFileLocal = new SAEFField("Shell_x0020_SharePoint_x0020_SAEF_x0020_KeepFileLocal");

        public SAEFField(string name) { Name = name; }

        public string Name { get; private set; }
    }
}

namespace Shell.SharePoint.SAEF.DeclareAsRecord
{
    /// <summary>The site columns of record declaration.</summary>
    public static class DARField
    {
        public static readonly SAEFField IsRecord = new SAEFField("Shell_x0020_SharePoint_x0020_SAEF_x0020_IsRecord");
    }

    /// <summary>Whether a site collection allows explicit (by the user) and implicit (by the system)
    /// record declaration.</summary>
    public class RecordManagementSetting
    {
        public Guid SiteId { get; set; }
        public bool ExplicitEnabled { get; set; }
        public bool ImplicitEnabled { get; set; }
    }

    /// <summary>The record declaration settings of the site collections of a web application.</summary>
    public class RecordManagementSettings : BaseConfiguration
    {
        public List<RecordManagementSetting> Sites { get; set; } = new List<RecordManagementSetting>();

        /// <summary>The settings of a site collection; one with both kinds disabled when none are stored.</summary>
        public RecordManagementSetting Get(Guid siteId)
        {
            return Sites.FirstOrDefault(s => s.SiteId == siteId) ?? new RecordManagementSetting { SiteId = siteId };
        }
    }

    /// <summary>The records settings of a web application: whether its farm may keep export controlled
    /// files local (read from the web application's property "Shell.SharePoint.SAEF.SRP.KeepFileLocal").</summary>
    public class SRPSettings
    {
        public const string KeepFileLocalProperty = "Shell.SharePoint.SAEF.SRP.KeepFileLocal";

        public bool KeepFileLocal { get; private set; }

        public static SRPSettings Lookup(SPWebApplication webApplication)
        {
            return new SRPSettings { KeepFileLocal = Convert.ToBoolean(webApplication.Properties[KeepFileLocalProperty]) };
        }
    }
}
