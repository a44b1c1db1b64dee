/*
 * Describes a project record: command counters, a completion percentage, name and path, identity,
 * comments, timestamps, a database version and a DeployerStatus. Most members carry an
 * XmlAttribute name for XML serialization and DataMember for data-contract serialization. Members
 * marked Browsable(false) are hidden from property grids.
 */
using System;
using System.Xml.Serialization;
using DPMT.Common.Utilities;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ClassInterfaces
{
    public interface IProjectInfo
    {

        [XmlAttribute("NumberOfPendingCommands")]
        [DataMember]
        int NumberOfPendingCommands { get; set; }

        [XmlAttribute("CommittedCommands")]
        [DataMember]
        int CommittedCommands { get; set; }

        [XmlAttribute("FailedCommands")]
        [DataMember]
        int FailedCommands { get; set; }

        /// <summary>
        /// Has only a getter, so callers cannot assign it through this interface.
        /// </summary>
        [XmlAttribute("PercentComplete")]
        [DataMember]
        double PercentComplete { get; }

        [XmlAttribute("ProjectName")]
        [DataMember]
        string ProjectName { get; set; }

        [XmlAttribute("ProjectFullPath")]
        [DataMember]
        string ProjectFullPath { get; set; }

        [Browsable(false)]
        [XmlAttribute("IsSelected")]
        [DataMember]
        bool IsSelected { get; set; }

        [Browsable(false)]
        [XmlAttribute("ProjectID")]
        [DataMember]
        Guid ProjectID { get; set; }

        [XmlAttribute("Comments")]
        [DataMember]
        string Comments { get; set; }

        [XmlAttribute("LastTimeSaved")]
        [DataMember]
        DateTime LastTimeSaved { get; set; }

        [XmlAttribute("CommitTaskTime")]
        [DataMember]
        DateTime CommitTaskTime { get; set; }

        [Browsable(false)]
        [XmlAttribute("DbVersion")]
        [DataMember]
        string DbVersion { get; set; }

        [XmlAttribute("Status")]
        [DataMember]
        DeployerStatus Status { get; set; }

        /// <summary>
        /// XmlIgnore leaves this out of XML output, while DataMember still marks it for data
        /// contracts; it has only a getter.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        [DataMember]
        string DbPath { get; }
    }
}
