/*
 * Reads and writes the rule-set locations kept in RuleEngine.xml beside the executable. The getter
 * parses the file on every access, and the setter loads, rewrites and saves it on every
 * assignment, so nothing is cached. To change one entry, read the list, edit it and assign the
 * whole list back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
    public class RuleEngineOptions
    {
        private const string RuleEngineFilename = "RuleEngine.xml";


        public static List<string> RulesSetsLocations
        {
            get
            {
                string filename = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), RuleEngineFilename);

                // A missing file is not an error; it reads as no locations.
                if (!File.Exists(filename))
                    return new List<string>(0);

                XmlDocument xmlDocOptions = new XmlDocument();
                xmlDocOptions.Load(filename);
                XmlNodeList nodes = xmlDocOptions.SelectNodes("RuleEngine//RulesSetsLocations//RulesSetLocation");

                if (nodes == null || nodes.Count == 0)
                    return new List<string>(0);

                // Collects the path attribute of each RulesSetLocation element anywhere below
                // RulesSetsLocations. Entries with a missing or empty path are dropped, so path=""
                // yields nothing.
                return nodes.OfType<XmlElement>().Select(le =>
                {
                    return le.GetAttribute("path");
                }).Where(p => !string.IsNullOrEmpty(p)).ToList();
            }

            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                string filename = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), RuleEngineFilename);

                XmlDocument document = new XmlDocument();
                XmlNode ruleEngineNode;

                // With no file yet, a new document with a RuleEngine root is built, so the first
                // assignment creates the file.
                if (!File.Exists(filename))
                {
                    ruleEngineNode = document.CreateElement("RuleEngine");
                    document.AppendChild(ruleEngineNode);
                }
                else
                {
                    document.Load(filename);
                    ruleEngineNode = document.SelectSingleNode("RuleEngine");
                }

                // An existing file whose root element is not RuleEngine is left untouched, and the
                // new list is not saved.
                if (ruleEngineNode == null)
                    return;

                var oldRulesLocations = ruleEngineNode.SelectSingleNode("RulesSetsLocations");
                var newRulesLocations = document.CreateElement("RulesSetsLocations");

                foreach (var location in value)
                {
                    var newLocation = document.CreateElement("RulesSetLocation");

                    newLocation.SetAttribute("path", location);
                    newRulesLocations.AppendChild(newLocation);
                }

                // The whole RulesSetsLocations element is swapped, so assigning an empty list
                // leaves an empty element and removes every earlier location; other children of
                // RuleEngine are kept.
                if (oldRulesLocations != null)
                    ruleEngineNode.ReplaceChild(newRulesLocations, oldRulesLocations);
                else
                    ruleEngineNode.AppendChild(newRulesLocations);

                document.Save(filename);
            }
        }
    }
}
