/*
 * Holds the same solution fields as EnterpriseSolutionData (deployer path, name, full path, id,
 * project ids, modified project ids) but has no events and no project record list, so every setter
 * only stores its value. Membership is a Guid list: ConcreteAddProject keeps it free of
 * duplicates, and ConcreteRemoveProject removes an id from both lists. UpdateSolutionData pulls
 * the three descriptive strings from an EnterpriseSolutionData and leaves the id and the lists
 * unchanged.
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
     XmlRoot("ServiceSideSolutionData")]
    public class ServiceSideSolutionData
    {
        #region Members

        
        private string _deployerPath = string.Empty;
        /// <summary>
        /// A new instance is named "Untitled" until Name is assigned, matching
        /// EnterpriseSolutionData.
        /// </summary>
        private string _name = "Untitled";
        private string _fullPath = string.Empty;
        private Guid _solutionId = Guid.Empty;
        private List<Guid> _projectIds = new List<Guid>();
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
                if(_deployerPath != value)
                {
                    _deployerPath = value;
                } 

            }
        }
        [DataMember]
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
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
                }

            }

        }
        [XmlAttribute("SolutionId")]
        [DataMember]
        public Guid SolutionId
        {
            get { return _solutionId; }
            set
            {
                if (_solutionId != value)
                {
                    _solutionId = value;
                }

            }
        }
        /// <summary>
        /// Excluded from XML, so only the data contract carries membership; an XML round trip
        /// returns an empty list.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public List<Guid> ProjectIds
        {
            get { return _projectIds; }
            set { 
                 if(_projectIds != value)
                 {
                     _projectIds = value;
                 }
            }
        }
        
        [DataMember]
        [XmlIgnore]
        public List<Guid> ModifiedProjects
        {
            get { return _modifiedProjects; }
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

        /// <summary>
        /// Clears membership only; ModifiedProjects keeps its ids. Count is read before the lock,
        /// and the lock is on the list itself.
        /// </summary>
        public void ClearProjects()
        {
            if (ProjectIds.Count > 0)
            {
                lock (ProjectIds)
                {
                    ProjectIds.Clear();
                }
            }

        }
        /// <summary>
        /// Same pattern as ClearProjects, applied to the modified list alone.
        /// </summary>
        public void ClearModifiedProjects()
        {
            if (ModifiedProjects.Count > 0)
            {
                lock (ModifiedProjects)
                {
                    ModifiedProjects.Clear();
                }
            }

        }
        /// <summary>
        /// Copies DeployerPath, FullPath and Name from the event-raising class. SolutionId and both
        /// lists stay as they are, and a null argument throws NullReferenceException.
        /// </summary>
        public void UpdateSolutionData(EnterpriseSolutionData solutionData)
        {
            DeployerPath = solutionData.DeployerPath;
            FullPath     = solutionData.FullPath;
            Name         = solutionData.Name;
        }

        /// <summary>
        /// Removes the id from both lists and ignores ids that are absent. List.Remove drops only
        /// the first match, which fully clears ProjectIds because ConcreteAddProject keeps it
        /// unique.
        /// </summary>
        public void ConcreteRemoveProject(Guid projectId)
        {
            if(ProjectIds.Contains(projectId))
            {
                ProjectIds.Remove(projectId);
            }
            if (ModifiedProjects.Contains(projectId))
            {
                ModifiedProjects.Remove(projectId);
            }
        }
        /// <summary>
        /// Adds the id only when it is absent, so repeated calls leave a single entry;
        /// ModifiedProjects is not touched.
        /// </summary>
        public void ConcreteAddProject(Guid projectId)
        {
            if (!ProjectIds.Contains(projectId))
            {
                ProjectIds.Add(projectId);
            }
        }
        #endregion     
    }
}
