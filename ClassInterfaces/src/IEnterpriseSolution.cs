/*
 * Describes a solution whose name, paths and Guid id map to XML attributes, together with its
 * project id list and a membership test by Guid.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ClassInterfaces
{
    [XmlRoot]
    public interface IEnterpriseSolution
    {
        #region Properties

        [XmlAttribute("Name")]
        string Name { get; set; }
        [XmlAttribute("FullPath")]
        string FullPath { get; set; }
        [XmlAttribute("DeployerPath")]
        string DeployerPath { get; set; }
        [XmlAttribute("SolutionId")]
        Guid SolutionId { get; set; }
        /// <summary>
        /// Only a getter is required, but the returned list is still mutable.
        /// </summary>
        List<Guid> ProjectIDs
        {
            get;
        }
        bool ContainsProject(Guid guid);

        #endregion
    }
}
