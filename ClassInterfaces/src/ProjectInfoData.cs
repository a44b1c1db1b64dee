/*
 * Describes one project: its source and target info stores, path and name, comments, command
 * counters by state, save and commit timestamps, status and selection flag. Most setters only
 * store their value. The Comments and CommitTaskTime setters also raise Modified, and both report
 * the property name "Comments". In XML, scalars become attributes and info stores become nested
 * arrays. The file watcher and the solution link are neither XML nor data contract members, so
 * they exist only at runtime. UpdateProjectInfoData overlays another instance's persisted state
 * onto this one.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DPMT.Common.Utilities;

#endregion

namespace ClassInterfaces
{
    [DataContract,
    XmlRoot("ProjectInformation", IsNullable = false)]
    public class ProjectInfoData
    {
        #region Events

        /// <summary>
        /// Raised only by the Comments and CommitTaskTime setters, always with null old and new
        /// values.
        /// </summary>
        public event EventHandler<ProjectInfoDataEventArgs> Modified;
        public event EventHandler<ProjectInfoEventArgs> Removed;

        #endregion

        #region Members

        /// <summary>
        /// All four command counters start at zero, and no setter checks them against each other or
        /// against negatives.
        /// </summary>
        private int _pendingCommands;
        private int _selectedForCommitCommands;
        private int _failedCommands;
        private int _committedCommands;
        private bool _isSelected;
        /// <summary>
        /// Both collections start empty and non-null; their setters accept any reference, including
        /// null.
        /// </summary>
        private InfoStoreDataDataCollection _sourceInfoStores = new InfoStoreDataDataCollection();
        private InfoStoreDataDataCollection _targetInfoStores = new InfoStoreDataDataCollection();
        private string _projectFullPath = string.Empty;
        private string _projName = string.Empty;
        private string _comments = string.Empty;
        private Guid _projectID = Guid.Empty;
        /// <summary>
        /// All three timestamps start at DateTime.MinValue and serialize like any other value until
        /// they are assigned.
        /// </summary>
        private DateTime _lastTimeSaved = DateTime.MinValue;
        private DateTime _commitTaskTime = DateTime.MinValue;
        private DateTime _commitStartTime = DateTime.MinValue;
        private string _dbVersion = string.Empty;
        /// <summary>
        /// This class never creates or disposes the watcher; the object that assigns it is
        /// responsible for it.
        /// </summary>
        private FileSystemWatcher _fileWatcher;
        private DeployerStatus _status = DeployerStatus.NotRunning;
        /// <summary>
        /// A runtime back-reference to the owning solution; it is excluded from both serializers,
        /// so it is null after deserialization.
        /// </summary>
        private IEnterpriseSolution _enterpriseSolution;
        private List<string> _modifiedProperties = new List<string>();
        private bool _disposed;
        #endregion

        #region Properties

        /// <summary>
        /// Carried by the data contract but not by XML; nothing in this class adds to the list.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Browsable(false)]
        public List<string> ModifiedProperties
        {
            get { return _modifiedProperties; }
            set { _modifiedProperties = value; }
        }
        [XmlArray("SourceInfoStores"),
        XmlArrayItem("SourceInfoStore", typeof(InfoStoreDataData))]
        [DataMember]
        public InfoStoreDataDataCollection SourceInfoStores
        {
            get { return _sourceInfoStores; }
            set { _sourceInfoStores = value; }
        }
        [XmlArray("TargetInfoStores"),
        XmlArrayItem("TargetInfoStore", typeof(InfoStoreDataData))]
        [DataMember]
        public InfoStoreDataDataCollection TargetInfoStores
        {
            get { return _targetInfoStores; }
            set { _targetInfoStores = value; }
        }
        [XmlAttribute("ProjectFullPath")]
        [DataMember]
        public string ProjectFullPath
        {
            get { return _projectFullPath; }
            set { _projectFullPath = value; }
        }
        [XmlAttribute("ProjName")]
        [DataMember]
        public string ProjName
        {
            get { return _projName; }
            set { _projName = value; }
        }
        [XmlAttribute("Comments")]
        [DataMember]
        public string Comments
        {
            get { return _comments; }
            set { _comments = value;
            // Modified is raised on every assignment, even when the value is unchanged, unlike the
            // change-guarded setters of EnterpriseSolutionData.
            if (Modified != null)
               {
                   Modified(this,
                            new ProjectInfoDataEventArgs(this,
                                                         "Comments",
                                                         null,
                                                         null));
               } 
            }
        }
        [XmlAttribute("SelectedForCommitCommands")]
        [DataMember]
        public int SelectedForCommitCommands
        {
            get { return _selectedForCommitCommands; }
            set { _selectedForCommitCommands = value; }
        }
        [XmlAttribute("PendingCommands")]
        [DataMember]
        public int PendingCommands
        {
            get { return _pendingCommands; }
            set { _pendingCommands = value; }
        }
        [XmlAttribute("FailedCommands")]
        [DataMember]
        public int FailedCommands
        {
            get { return _failedCommands; }
            set { _failedCommands = value; }
        }
        [XmlAttribute("CommittedCommands")]
        [DataMember]
        public int CommittedCommands
        {
            get { return _committedCommands; }
            set { _committedCommands = value; }
        }
        [XmlIgnore]
        [DataMember]
        [Browsable(false)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
        [XmlAttribute("ProjectID")]
        [DataMember]
        [Browsable(false)]
        public Guid ProjectID
        {
            get { return _projectID; }
            set { _projectID = value; }
        }
        [XmlAttribute("LastTimeSaved")]
        [DataMember]
        public DateTime LastTimeSaved
        {
            get { return _lastTimeSaved; }
            set { _lastTimeSaved = value; }
        }
        [XmlAttribute("CommitStartTime")]
        [DataMember]
        public DateTime CommitStartTime
        {
            get { return _commitStartTime; }
            set { _commitStartTime = value; }
        }
        [DataMember]
        [XmlAttribute("CommitTaskTime")]
        public DateTime CommitTaskTime
        {
            get { return _commitTaskTime; }
            set { _commitTaskTime = value;
            // Modified is raised on every assignment, with the property name "Comments", the same
            // name the Comments setter sends.
            if (Modified != null)
               {
                   Modified(this, new ProjectInfoDataEventArgs(this, "Comments", null, null));
               } 
            }
        }
        [XmlAttribute("DbVersion")]
        [DataMember]
        [Browsable(false)]
        public string DbVersion
        {
            get { return _dbVersion; }
            set { _dbVersion = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public FileSystemWatcher FileWatcher
        {
            get { return _fileWatcher; }
            set { _fileWatcher = value; }
        }
        [XmlAttribute("Status")]
        [DataMember]
        public DeployerStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public IEnterpriseSolution EnterpriseSolution
        {
            get { return _enterpriseSolution; }
            set { _enterpriseSolution = value; }
        }
        /// <summary>
        /// An alias for ProjectFullPath. XML writes both the ProjectFullPath and DBPath attributes
        /// with the same value, and reading either one overwrites the same field.
        /// </summary>
        [XmlAttribute("DBPath")]
        [DataMember]
        [Browsable(false)]
        public string DBPath
        {
            get { return ProjectFullPath; }
            set { ProjectFullPath = value; }
        }
        [XmlIgnore]
        [DataMember]
        [Browsable(false)]
        public bool Disposed
        {
            get { return _disposed; }
            set { _disposed = value; }
        }

        #endregion

        /// <summary>
        /// Releases nothing; FileWatcher is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Copies persisted state from newData. ProjectID, IsSelected, FileWatcher,
        /// EnterpriseSolution, ModifiedProperties and Disposed are not copied. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public void UpdateProjectInfoData(ProjectInfoData newData)
        {
            // The same collection objects are assigned, not copies, so later edits through either
            // project show up in both.
            SourceInfoStores = newData.SourceInfoStores;
            TargetInfoStores = newData.TargetInfoStores;
            ProjectFullPath = newData.ProjectFullPath;
            ProjName = newData.ProjName;
            // Comments is written to the backing field, so the Comments setter's Modified event is
            // not raised here.
            _comments = newData.Comments;
            SelectedForCommitCommands = newData.SelectedForCommitCommands;
            FailedCommands = newData.FailedCommands;
            CommittedCommands = newData.CommittedCommands;
            LastTimeSaved = newData.LastTimeSaved;
            // This goes through the setter, so each call to this method raises Modified once,
            // named "Comments".
            CommitTaskTime = newData.CommitTaskTime;
            DbVersion = newData.DbVersion;
            Status = newData.Status;
            PendingCommands = newData.PendingCommands;
            CommitStartTime = newData.CommitStartTime;
        }
    }
}
