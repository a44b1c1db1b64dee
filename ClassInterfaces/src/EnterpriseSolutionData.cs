/*
 * Holds one solution's descriptive settings (deployer path, name, full path, id) together with its
 * project ids, its project records and the ids of modified projects, for both data contract and
 * XML serialization. The setters for these values raise EnterpriseSolutionDataModified only when
 * the new value differs from the stored one. Remove and Modified let callers raise the two events
 * directly. UpdateSolutionData copies the three descriptive strings from another instance through
 * the same setters, so each value that actually changes raises its own notification. ProjectIds,
 * ModifiedProjects and Disposed are kept out of XML and travel only through the data contract.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ClassInterfaces
{
    [DataContract,
     XmlRoot("EnterpriseSolution")]
    public class EnterpriseSolutionData
    {
        #region Events

        /// <summary>
        /// Both events are raised with null EventArgs, so handlers must not dereference the second
        /// argument.
        /// </summary>
        public event EventHandler EnterpriseSolutionDataModified;
        public event EventHandler EnterpriseSolutionDataRemoved;
        #endregion
        #region Members

        public const int ALLOWEDPROJECTSINTIMESPAN = 1;
        public const int SPANTIME = 2;
        private string _deployerPath = string.Empty;
        /// <summary>
        /// A new solution is named "Untitled" until Name is assigned.
        /// </summary>
        private string _name = "Untitled";
        private string _fullPath = string.Empty;
        private Guid _solutionId = Guid.Empty;
        private List<Guid> _projectIds = new List<Guid>();
        private List<ProjectInfoData> _projects = new List<ProjectInfoData>();
        private List<Guid> _modifiedProjects = new List<Guid>();
        private bool _disposed;

        #endregion

        #region Properties

        [XmlAttribute("DeployerPath")]
        [DataMember]
        public string DeployerPath
        {
            get { return _deployerPath; }
            set { 
                // String != compares by value, so assigning an equal string raises nothing;
                // assigning null over the empty default counts as a change and raises.
                if(_deployerPath != value)
                {
                    _deployerPath = value;
                    RaiseModified();
                } 

            }
        }
        [DataMember]
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _name; }
            set { 
                  if(_name != value)
                  {
                      _name = value;
                      RaiseModified(); 
                  }
            
            }
        }
        [DataMember]
        [XmlAttribute("FullPath")]
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    RaiseModified();
                }

            }

        }
        [XmlAttribute("SolutionId")]
        [DataMember]
        public Guid SolutionId
        {
            get { return _solutionId; }
            set { 
                if(_solutionId != value)
                {
                    _solutionId = value;
                    RaiseModified();
                }
            
            }
        }
        [DataMember]
        [XmlIgnore]
        public List<Guid> ProjectIds
        {
            get { return _projectIds; }
            set { 
                 // This compares list references, not contents: assigning a different list with
                 // identical items still raises, while Add or Remove on the current list never
                 // does.
                 if(_projectIds != value)
                 {
                     _projectIds = value;
                     RaiseModified();
                 }
            }
        }
        [XmlArray("Projects"),
        XmlArrayItem("Project", typeof(ProjectInfoData))]
        [DataMember]
        public List<ProjectInfoData> Projects
        {
            get { return _projects; }
            set { 
                if(_projects != value)
                {
                    _projects = value;
                    RaiseModified();
                
                }
            }
        }
        [DataMember]
        [XmlIgnore]
        public List<Guid> ModifiedProjects
        {
            get { return _modifiedProjects; }
            // Unlike the lists above, this setter raises no event.
            set { _modifiedProjects = value; }
        }
        [DataMember]
        [XmlIgnore]
        public bool Disposed
        {
            get { return _disposed; }
            set { _disposed = value; }
        }

        #endregion

       

        #region Methods

        private void RaiseModified()
        {
            // The event field is null when no handler is attached; invoking it without this check
            // would throw NullReferenceException.
            if (EnterpriseSolutionDataModified != null)
            {
                EnterpriseSolutionDataModified(this, null);
            }
        }
        private void RaiseRemoved()
        {
            if (EnterpriseSolutionDataRemoved != null)
            {
                EnterpriseSolutionDataRemoved(this, null);
            }
        }
        public void Remove()
        {
            RaiseRemoved();
        }
        /// <summary>
        /// This lets a caller announce in-place changes, such as edits inside ProjectIds or
        /// Projects, that the reference-comparing setters cannot detect.
        /// </summary>
        public void Modified()
        {
            RaiseModified();
        }
        public void ClearModifiedProjects()
        {
            // Count is read before the lock is taken, and the lock is on the list object itself,
            // so any other code that clears or fills it must lock the same list.
            if (ModifiedProjects.Count > 0)
            {
                lock (ModifiedProjects)
                {
                    ModifiedProjects.Clear();
                }
            }

        }
        /// <summary>
        /// DeployerPath, FullPath and Name are copied in that order, which raises up to three
        /// Modified events per call. SolutionId and the lists are left untouched. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public void UpdateSolutionData(EnterpriseSolutionData solutionData)
        {
            DeployerPath = solutionData.DeployerPath;
            FullPath     = solutionData.FullPath;
            Name         = solutionData.Name;
        }        

        #endregion     
    }
}
