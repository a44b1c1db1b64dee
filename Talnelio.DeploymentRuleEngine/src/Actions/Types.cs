/*
 * Serializable entry types under the DRE contract namespace that map source values to target
 * server template numbers. They hold data only and have no behavior.
 */
using System.Runtime.Serialization;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    /// <summary>
    /// Maps a source property value to a target server template, with a PreferExisting flag.
    /// </summary>
    [DataContract(Name = "EcmItemTemplateMapEntry", Namespace = "DRE")]
    public struct EcmItemTemplateMapEntry
    {
        [DataMember]
        public string SourcePropertyValue;
        [DataMember]
        public int TargetServerTemplate;
        [DataMember]
        public bool PreferExisting;
    }

    /// <summary>
    /// Like EcmItemTemplateMapEntry, but without the PreferExisting flag.
    /// </summary>
    [DataContract(Name = "EcmItemTemplateMapEntryAdv", Namespace = "DRE")]
    public struct EcmItemTemplateMapEntryAdv
    {
        [DataMember]
        public string SourcePropertyValue;
        [DataMember]
        public int TargetServerTemplate;
    }

    [DataContract(Name = "ListTemplateMapAdvEntry", Namespace = "DRE")]
    public struct ListTemplateMapAdvEntry
    {
        [DataMember]
        public int SourceServerTemplate;
        [DataMember]
        public int TargetServerTemplate;
    }

    /// <summary>
    /// Maps source to target server template numbers, adding the PreferExisting flag that
    /// ListTemplateMapAdvEntry lacks.
    /// </summary>
    [DataContract(Name="ListTemplateMapEntry", Namespace="DRE")]
    public struct ListTemplateMapEntry
    {
        [DataMember]
        public int SourceServerTemplate;
        [DataMember]
        public int TargetServerTemplate;
        [DataMember]
        public bool PreferExisting;
    }
}
