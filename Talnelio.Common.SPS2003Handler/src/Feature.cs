using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A SharePoint feature as the feature managers read it from its feature.xml and element
    /// manifests: its identity and scope, and the fields, content types, list instances and list
    /// templates its elements define.
    /// </summary>
    [Serializable]
    public class Feature
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        private readonly List<ContentType> _contentTypes = new List<ContentType>();
        private readonly Dictionary<Guid, List<SPList>> _featureConfigList = new Dictionary<Guid, List<SPList>>();
        private readonly Dictionary<int, ListTemplate> _featureListTemplateHash = new Dictionary<int, ListTemplate>();

        public Feature(Guid featureId, FeatureScopeEnum scope)
        {
            FeatureId = featureId;
            Scope = scope;
            Dependencies = new Guid[0];
        }

        public Feature(Guid featureId, string title, string description, bool isHidden, FeatureScopeEnum scope, string rootDirectory)
            : this(featureId, scope)
        {
            Title = title;
            Description = description;
            IsHidden = isHidden;
            RootDirectory = rootDirectory;
        }

        public Guid FeatureId { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsHidden { get; set; }
        public FeatureScopeEnum Scope { get; set; }
        /// <summary>
        /// The feature's folder; the setup paths of its web templates lie under it.
        /// </summary>
        public string RootDirectory { get; set; }
        public bool ActivateOnDefault { get; set; }
        public bool AutoActivateInCentralAdmin { get; set; }
        public string ReceiverAssembly { get; set; }
        public string ReceiverClass { get; set; }
        public Guid SolutionId { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Ids of the features this one activates first.
        /// </summary>
        public Guid[] Dependencies { get; set; }

        /// <summary>
        /// Site columns, keyed by field id and group ("{id}_{group}").
        /// </summary>
        public Dictionary<string, Field> Fields
        {
            get { return _fields; }
        }

        public List<ContentType> ContentTypes
        {
            get { return _contentTypes; }
        }

        /// <summary>
        /// List instances, keyed by the id of the feature whose list template they use.
        /// </summary>
        public Dictionary<Guid, List<SPList>> FeatureConfigList
        {
            get { return _featureConfigList; }
        }

        /// <summary>
        /// List templates, keyed by their server template number.
        /// </summary>
        public Dictionary<int, ListTemplate> FeatureListTemplateHash
        {
            get { return _featureListTemplateHash; }
        }
    }
}
