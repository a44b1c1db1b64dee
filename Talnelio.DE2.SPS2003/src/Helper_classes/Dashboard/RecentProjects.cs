/*
 * Holds one recently opened project for the dashboard, copied from a service response.
 */
using System;

namespace Talnelio.DE2.SPS2003.Helper_classes.Dashboard
{
    public class RecentProjects
    {
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectPath { get; set; }
        public DateTime OpenedAt { get; set; }
        public string MachineName { get; set; }
    }
}
