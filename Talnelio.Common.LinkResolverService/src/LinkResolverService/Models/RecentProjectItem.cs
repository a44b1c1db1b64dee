/*
 * Settable, serializable implementation of IRecentProjectItem. It holds the same fields as
 * RecentProjectsResponse, but OpenedAt is a string rather than a DateTime, and the machine
 * property is spelled MachineName rather than Machinename, so the two serialize under different
 * member names.
 */
namespace Talnelio.Common.LinkResolverService.Models
{
    using System.Runtime.Serialization;
    using Talnelio.Common.LinkResolverService.Interfaces;

    [DataContract]
    public class RecentProjectItem : IRecentProjectItem
    {
        [DataMember]
        public string ProjectId { get; set; }
        
        [DataMember]
        public string ProjectName { get; set; }
        
        [DataMember]
        public string ProjectPath { get; set; }
        
        [DataMember]
        public string OpenedAt { get; set; }
        
        [DataMember]
        public string MachineName { get; set; }
    }
}
