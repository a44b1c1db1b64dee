/*
 * Row returned by GetRecentlyOpenedProjects. Machinename keeps this exact casing on the wire,
 * unlike MachineName in DashboardDetailsInfo and RecentProjectItem.
 */
namespace Talnelio.LinkResolver.Common.HelperClasses
{
    using System;
    using System.Runtime.Serialization;
    
    [DataContract]
    public class RecentProjectsResponse
    {
        [DataMember]
        public string ProjectId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string ProjectPath { get; set; }

        [DataMember]
        public DateTime OpenedAt { get; set; }

        [DataMember]
        public string Machinename { get; set; }
    }
}
