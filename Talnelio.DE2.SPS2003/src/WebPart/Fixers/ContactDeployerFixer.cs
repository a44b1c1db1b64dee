/*
 * Proposes a source and target user or group name for a web part property that holds a user or
 * group id. Both items must be files or both sites, so that the source root site and both info
 * stores can be resolved. For a SPS2003InfoStore source, a value mapping XML file is checked
 * first. Otherwise the id is looked up among the root site's users, then its groups. The target is
 * then sought through the target store's entity mapping, with a retry through a user's AdEntity.
 * NotFixed means nothing could be suggested. PartiallyFix carries whatever names were resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;


namespace Talnelio.DE2.SPS2003.WebPart.Fixers {
    public class ContactDeployerFixer : IDeployerFixer {

        /// <summary>
        /// Any null argument, or a file paired with a site, returns NotFixed with the suggestion
        /// left null.
        /// </summary>
        public DeployerFixerResult FixWebPart(PropertyEntry propToFix, TzSPWebPart webPart, InfoItem sourceItem, InfoItem targetItem, out Dictionary<string, string> suggestion) {
            suggestion = null;

            if (propToFix == null) {
                return DeployerFixerResult.NotFixed;
            }

            if (webPart == null) {
                return DeployerFixerResult.NotFixed;
            }

            if (sourceItem == null) {
                return DeployerFixerResult.NotFixed;
            }

            if (targetItem == null) {
                return DeployerFixerResult.NotFixed;
            }

            InfoItem sourceRootSite;
            InfoStore sourceInfoStore;
            InfoStore targetInfoStore;
            if (sourceItem is SPS2003File && targetItem is SPS2003File) {
                var sourceFile = sourceItem as SPS2003File;
                var targetFile = targetItem as SPS2003File;
                // For a file, the security scope is the root site above its parent list's site,
                // not the file itself.
                sourceRootSite = sourceFile.GetParentList().GetParentSite().GetRootSite() as InfoItem;
                sourceInfoStore = sourceFile.InfoStore;
                targetInfoStore = targetFile.InfoStore;
            } else if (sourceItem is SPS2003Site && targetItem is SPS2003Site) {
                sourceRootSite = ((SPS2003Site)sourceItem).GetRootSite() as InfoItem;
                sourceInfoStore = ((SPS2003Site)sourceItem).InfoStore;
                targetInfoStore = ((SPS2003Site)targetItem).InfoStore;
            } else {
                return DeployerFixerResult.NotFixed;
            }

            if (sourceInfoStore == null) {
                return DeployerFixerResult.NotFixed;
            }

            if (targetInfoStore == null) {
                return DeployerFixerResult.NotFixed;
            }


            // The property value is the user or group id searched for below. An empty or missing
            // value ends with NotFixed.
            var sourceSubjectValue = webPart.GetPropertyValue(propToFix.SourceProperty);
            if (string.IsNullOrEmpty(sourceSubjectValue)) {
                return DeployerFixerResult.NotFixed;
            }

            var sourceSecurity = sourceInfoStore.InfoStoreSecurity;
            var targetSecurity = targetInfoStore.InfoStoreSecurity;

            if (sourceSecurity == null) {
                return DeployerFixerResult.NotFixed;
            }

            if (targetSecurity == null) {
                return DeployerFixerResult.NotFixed;
            }

            // A hit in the mapping file returns its target name at once, without touching the
            // security entities.
            if (sourceInfoStore is SPS2003InfoStore) {
                suggestion = new Dictionary<string, string>();
                XDocument overridedWebpartsValueMappingDocument;
                string valueMappingXmlFileLocation = Assembly.GetExecutingAssembly().Location;
                // The file is read from the folder of the executing assembly. XDocument.Load
                // throws if it cannot be read, and that exception leaves this method.
                valueMappingXmlFileLocation = Path.GetDirectoryName(valueMappingXmlFileLocation) + "\\" + propToFix.ValueMappingFile;
                overridedWebpartsValueMappingDocument = XDocument.Load(valueMappingXmlFileLocation);
                if (overridedWebpartsValueMappingDocument.Root != null) {
                    // Keys come from each root child's Source attribute and values from its Target
                    // attribute, matched ignoring case. ToDictionary throws when two children
                    // share a Source in any casing, or when a Source attribute is missing.
                    var overridesDictionary = overridedWebpartsValueMappingDocument.Root.Elements().ToDictionary(a => (string)a.Attribute("Source"),
                                                                                                           a => (string)a.Attribute("Target"),
                                                                                                           StringComparer.InvariantCultureIgnoreCase);
                    if (overridesDictionary.ContainsKey(sourceSubjectValue)) {
                        suggestion["SourceEntityName"] = sourceSubjectValue;
                        suggestion["TargetEntityName"] = overridesDictionary[sourceSubjectValue];
                        return DeployerFixerResult.PartiallyFix;
                    }
                }
            }

            // Entities come from the source root site. Users are searched before groups, so a user
            // with the same SpsId wins.
            var securityEntityCollection = sourceSecurity.GetItemSecurityEntities(sourceRootSite);

            //look for user:
            var sourceSearchEntity =
                securityEntityCollection.Find(
                                             (e) => e is SPUser && (e as SPUser).SpsId == sourceSubjectValue);

            //look for group:
            if (sourceSearchEntity == null) {
                sourceSearchEntity =
               securityEntityCollection.Find(
                                            (e) => e is SPGroup && (e as SPGroup).SpsId == sourceSubjectValue);
            }

            if (object.ReferenceEquals(sourceSearchEntity, null)) {
                return DeployerFixerResult.NotFixed;
            }

            // A new dictionary is made here, so an empty one from the mapping-file branch is not
            // kept.
            suggestion = new Dictionary<string, string>();

            suggestion["SourceEntityName"] = sourceSearchEntity.Name;

            // Without a mapping, only SourceEntityName is filled.
            var mapping = targetSecurity.GetEntitiesMapping(sourceInfoStore);
            if (mapping == null) {
                return DeployerFixerResult.PartiallyFix;
            }

            //check if site has a direct mapping of the user:
            var tgt = mapping.GetTarget(sourceSearchEntity);
            // When the entity itself has no target, a user is retried through its AdEntity and a
            // group through the SecurityEntity-typed lookup. Still finding nothing leaves
            // TargetEntityName unset.
            if (tgt == null) {
                //the source WP may point to a SP2003 user while the
                //mapping holds the AD user it stands for
                if (sourceSearchEntity is SPUser) {
                    var user = sourceSearchEntity as SPUser;
                    tgt = mapping.GetTarget(user.AdEntity as Talnelio.Common.Security.SecurityEntity);
                }
                else if (sourceSearchEntity is SPGroup) {
                    tgt = mapping.GetTarget(sourceSearchEntity as Talnelio.Common.Security.SecurityEntity);
                }
                else {
                    return DeployerFixerResult.PartiallyFix;
                }

                if (tgt == null) {
                    return DeployerFixerResult.PartiallyFix;
                }

            }

            suggestion["TargetEntityName"] = tgt.Name;

            // Every path that fills a suggestion returns PartiallyFix, even when both names are
            // present.
            return DeployerFixerResult.PartiallyFix;
        }

    }
}
