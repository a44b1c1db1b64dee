/*
 * Describes a feature as a data contract, with identity, display text, version, activation flags,
 * an event receiver type, dependency ids, element definition files and a root directory.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class RSFeature
    {
        /// <summary>
        /// Presets Scope to a fixed string only for objects built in code; DataContractSerializer
        /// creates instances without running constructors, so a deserialized object holds whatever
        /// Scope the message carried, or null.
        /// </summary>
        public RSFeature()
        { Scope = "Rs on Talnelio migration"; }
        [DataMember]
        public Guid FeatureId { get; set; }
        [DataMember]
        public string Scope { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public Guid SolutionId { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }
        [DataMember]
        public bool ActivateOnDefault { get; set; }
        [DataMember]
        public bool AutoActivateInCentralAdmin { get; set; }
        [DataMember]
        public string ReceiverAssembly { get; set; }
        [DataMember]
        public string ReceiverClass { get; set; }
        [DataMember]
        public Guid[] Dependencies { get; set; }
        [DataMember]
        public string[] ElementDefinitions { get; set; }
        [DataMember]
        public string RootDirectory { get; set; }
    }
}
