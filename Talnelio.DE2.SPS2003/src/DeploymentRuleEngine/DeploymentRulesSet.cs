/*
 * Holds a named set of deployment rules together with its deployment settings and the mapping XML
 * for entities, groups and roles, all exposed as data-contract members. Clone builds an
 * independent copy whose rules receive fresh Ids, then rewrites the references between rules
 * through an old-to-new Id map. KnownTypes supplies the serializer with the rule-part types: a
 * fixed list plus any types named in RuleEngine.xml beside the executable, and that file is read
 * again on every access. The ResolvePath overloads expand a leading deployer or project keyword
 * into a real folder.
 */
namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using Talnelio.Common;
    using Talnelio.Common.RuleEngine;
    using Talnelio.DE2.BusinessLogic;

    [DataContract(Name = "DeploymentRulesSet", Namespace = "DRE")]
    public class DeploymentRulesSet : RulesSet, ICloneable
    {
        public static string RulesSetFileExtension = "xml";
        /// <summary>
        /// Matched only at the very start of a path and without regard to case; see ResolvePath.
        /// </summary>
        public static string DeployerLocationKeyword = "@DEPLOYER@";
        public static string ProjectLocationKeyword = "@PROJECT@";

        /// <summary>
        /// A rule set created this way has an empty display name.
        /// </summary>
        public DeploymentRulesSet() : this(string.Empty) { }
        public DeploymentRulesSet(string displayName)
            : base(displayName)
        { }

        [DataMember]
        public InfoStoreType StoreType { get; set; }

        /// <summary>
        /// Not required, so XML that lacks this element still deserializes and the property keeps
        /// its default of false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsBuiltIn { get; set; }

        [DataMember()]
        public DeployVersions DeployVersions { get; set; }

        [DataMember()]
        public DeployItemsOptions.ExistingItemsHandling? ExistingItemsHandling { get; set; }

        [DataMember(IsRequired = false)]
        public string EntitiesMappingXml { get; set; }

        // Vice versa export & import users groups.
        // Here we add GroupsMappingXml as a new mapping string that will be used to Save\Load the mapping between group id and group name.
        [DataMember(IsRequired = false)]
        public string GroupsMappingXml { get; set; }

        /// <summary>
        /// Mapping between role id and role name
        /// </summary>
        [DataMember(IsRequired = false)]
        public string RolesMappingXml { get; set; }


        public object Clone()
        {
            // Scalar settings are copied directly; rules and mappings are handled below.
            var ruleSet = new DeploymentRulesSet(DisplayName)
            {
                StoreType = StoreType,
                IsBuiltIn = IsBuiltIn,
                ExistingItemsHandling = ExistingItemsHandling
            };
            if (this.DeployVersions != null)
            {
                // A new DeployVersions object is built from the source's three fields, so later
                // changes to the clone's DeployVersions object do not touch the original's.
                ruleSet.DeployVersions = new DeployVersions()
                {
                    ItemVersions = this.DeployVersions.ItemVersions,
                    NumVersions = this.DeployVersions.NumVersions,
                    OnlyApproved = this.DeployVersions.OnlyApproved
                };
            }

            // Maps each original rule Id to the Id of its clone.
            var tempMapping = new Dictionary<Guid, Guid>();

            // clone rules and keep track of changes in guids
            foreach (var rule in this.AllRules.Cast<DeploymentRule>())
            {
                var oldId = rule.Id;

                var newRule = (DeploymentRule)rule.Clone();
                // The map is filled for every rule before any references are rewritten, because a
                // rule can refer to another rule that is cloned after it.
                tempMapping[oldId] = newRule.Id;

                ruleSet.AddRule(newRule);
            }

            // after cloning rules we need to replace all references to old Ids
            foreach (var rule in ruleSet.AllRules.Cast<DeploymentRule>())
            {
                rule.ReplaceProjectIDs(tempMapping);
            }
            // The mapping strings are assigned as they are; strings are immutable, so sharing them
            // is harmless.
            ruleSet.GroupsMappingXml = GroupsMappingXml;
            ruleSet.EntitiesMappingXml = EntitiesMappingXml;
            ruleSet.RolesMappingXml = RolesMappingXml;
            return ruleSet;

        }

        /// <summary>
        /// Gets the Default KnownTypes for this RulesSet.
        /// </summary>
        public static IEnumerable<Type> DefaultKnownTypes
        {
            get
            {
                // A new list is built on every get, so a caller can add to it without affecting
                // later calls.
                var list = new List<Type>
                {
                    typeof(Type),
                    typeof(RulePart),
                    typeof(RuleAction),
                    typeof(RuleActions),
                    typeof(RuleCondition),
                    typeof(RuleConditions),
                    typeof(DeploymentAction),
                    typeof(DeploymentCondition),
                    typeof(DeploymentRule),
                    typeof(RulesSet),					
                    typeof(DeploymentRulesSet),
					typeof(ValuesList),
					typeof(DeployVersions)
				};
                // Types named in RuleEngine.xml are appended after the fixed ones.
                GetAllTypesFromXmlFile(list); //To be on the safe side
                return list;
            }
        }

        private static void GetAllTypesFromXmlFile(List<Type> knownTypes)
        {
            var rulePartsFile = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "RuleEngine.xml");
            // With no RuleEngine.xml in the executable's folder, only the fixed list is used.
            if (!File.Exists(rulePartsFile)) return;

            var xmlDoc = new XmlDocument();
            // Load is outside the try block, so an unreadable or malformed file throws out of
            // DefaultKnownTypes and KnownTypes.
            xmlDoc.Load(rulePartsFile);

            // Selects RulePart elements nested at any depth under RuleParts, which in turn sits at
            // any depth under the RuleEngine root.
            var ruleParts = xmlDoc.SelectNodes("RuleEngine//RuleParts//RulePart");
            if (ruleParts == null || ruleParts.Count == 0) return;
            var ruleList = ruleParts.OfType<XmlElement>();

            foreach (var rule in ruleList)
            {
                // Placeholder shown in the log if reading the attribute fails before a name is
                // known.
                var type = "<Unknown>";
                try
                {
                    type = rule.GetAttribute("TypeName");
                    if (string.IsNullOrEmpty(type)) continue;

                    // Type.GetType returns null for a name it cannot resolve, and that entry is
                    // skipped silently. A name that is not assembly-qualified is looked up only in
                    // the calling assembly and the core library.
                    var ruleType = Type.GetType(type);
                    if (ruleType == null) continue;
                    // A type that is already listed is not added twice.
                    if (knownTypes.Contains(ruleType)) continue;

                    knownTypes.Add(ruleType);
                }
                catch (Exception ex)
                {
                    // A failure on one element is logged, and the loop moves on to the remaining
                    // elements.
                    Log.WriteLine(LogLevel.Error, typeof(DeploymentRulesSet), "Failed loading rule part: {0}", type, ex);
                }
            }
        }

        /// <summary>
        /// Gets the KnownTypes for this RulesSet, not including its rules.
        /// </summary>
        public override IEnumerable<Type> KnownTypes
        {
            // Every instance reports the same list as DefaultKnownTypes; the rules' own types are
            // not included.
            get { return DefaultKnownTypes; }
        }

        /// <summary>
        /// Resolves the given path. Currently supports the following paths:
        /// 1) Explicit paths. E.g. C:\Temp\RuleSet.xml
        /// 2) Deployer location paths: @DEPLOYER@\RuleSets\MyRuleSet.xml
        /// </summary>
        /// <param name="path">The path to resolve</param>
        /// <returns>The resolved path</returns>
        public static string ResolvePath(string path)
        {
            // With no project folder, only the deployer keyword is expanded and a path starting
            // with @PROJECT@ is returned unchanged.
            return ResolvePath(path, string.Empty);
        }
        public static string ResolvePath(string path, InfoProject project)
        {
            if (null != project)
            {
                // A null project behaves like the single-argument overload.
                return ResolvePath(path, project.ProjectFolder);
            }
            return ResolvePath(path, string.Empty);
        }
        public static string ResolvePath(string path, string projectFolder)
        {
            string resolvedPath = path;
            // For example, "@deployer@\RuleSets\A.xml" becomes the executable path followed by
            // "\RuleSets\A.xml". The text is joined by plain concatenation, so the separator after
            // the keyword is kept. The path must not be null, because StartsWith is called on it.
            if (resolvedPath.StartsWith(DeployerLocationKeyword, true, CultureInfo.CurrentCulture))
                resolvedPath = Talnelio.Common.Utils.GetExeFilePath() + resolvedPath.Substring(DeployerLocationKeyword.Length);
            else if (!string.IsNullOrEmpty(projectFolder) && resolvedPath.StartsWith(ProjectLocationKeyword, true, CultureInfo.CurrentCulture))
                resolvedPath = projectFolder + resolvedPath.Substring(ProjectLocationKeyword.Length);

            return resolvedPath;
        }
    }
}
