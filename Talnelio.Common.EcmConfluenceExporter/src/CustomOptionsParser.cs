/*
 * Builds a CustomOptions from an XML configuration node. Each setting is looked up first as an
 * attribute of the node and then as a child element with the same name. When neither gives a
 * usable value, a default is used. These defaults differ from the CustomOptions constructor, since
 * most export switches default to true here.
 */
using System.Xml;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;


namespace Talnelio.Common.EcmConfluenceExporter
{
    public class CustomOptionsParser : ICustomOptionsParser
    {
        public object GetCustomOptions(XmlNode node)
        {
            // An attribute or element that is present but empty comes back as an empty string
            // rather than the default, so it is replaced here before the enum parse.
            string wikiPageLibraryList = GetStringValue(node, "ExportedWikiPageLibraryList", "WikiPageLibrary");
            if (string.IsNullOrEmpty(wikiPageLibraryList))
                wikiPageLibraryList = "WikiPageLibrary";
            // Enum.Parse ignores case but throws for a name that is not a LibraryType member.
            // ExportIncludeMacro and ExportIncludeMacroContentType are not read, so they keep the
            // constructor's values of true and Content.
            return new CustomOptions
            {
                ExportBlog = GetBoolValue(node, "ExportBlog", true),
                ExportAttachments = GetBoolValue(node, "ExportAttachments", true),
                ExportBookMarks = GetBoolValue(node, "ExportBookMarks", true),
                ExportComments = GetBoolValue(node, "ExportComments", true),
                ExportPage = GetBoolValue(node, "ExportPage", true),
                ExportSecurity = GetBoolValue(node, "ExportSecurity", true),
                ExportVersions = GetBoolValue(node, "ExportVersions", true),
                ExportEmails = GetBoolValue(node, "ExportEmails", true),
                MaxNosOfVersions = GetIntValue(node, "MaxNosOfVersions", 0),
                ExportAttachmentsAsItems = GetBoolValue(node, "ExportAttachmentsAsItems", false),
                AdditionalRootFolders = GetAdditionalRootFolders(node),
                ExportPersonalSpaces = GetBoolValue(node, "ExportPersonalSpaces", false),
                ExportCrossSpaceAttachments = GetBoolValue(node, "ExportCrossSpaceAttachments", false),
                ExportedWikiPageLibraryList = (LibraryType) System.Enum.Parse(typeof (LibraryType), wikiPageLibraryList, true),                
            };
        }

        /// <summary>
        /// Collects the text of each string child under AdditionalRootFolders and returns an empty
        /// list, never null, when there are none.
        /// </summary>
        private List<string> GetAdditionalRootFolders(XmlNode node)
        {
            List<string> AdditionalRootFolders = new List<string>();
            XmlNodeList AdditionalRootFolderList = node.SelectNodes("AdditionalRootFolders/string");
            foreach (XmlNode n in AdditionalRootFolderList)
            {
                AdditionalRootFolders.Add(n.InnerText);
            }
            return AdditionalRootFolders;
        }

        /// <summary>
        /// An attribute wins over a child element of the same name, and an empty attribute value is
        /// returned as it is.
        /// </summary>
        private static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            var childnode = node.Attributes[name];
            if (childnode != null)
            {
                return childnode.Value;
            }
            var childElement = node.SelectSingleNode(name); 
            if (childElement != null)
            {
                return childElement.InnerText;
            }
            return defaultVal;
        }

        /// <summary>
        /// An empty attribute falls through to the child element, but a non-numeric attribute
        /// returns the default without looking at the element. For example, MaxNosOfVersions="abc"
        /// gives 0, while MaxNosOfVersions="" with a child element holding 5 gives 5.
        /// </summary>
        private static int GetIntValue(XmlNode node, string name, int defaultVal)
        {
            int val;
            var childnode = node.Attributes[name];
            if (childnode != null)
            {                
                string result = childnode.Value;
                if(!string.IsNullOrEmpty(result))
                {
                    if(int.TryParse(result, out val))
                        return val;
                    return defaultVal;

                }
            }
            var childElement = node.SelectSingleNode(name);
            
            if (childElement != null)
            {
                if (int.TryParse(childElement.InnerText, out val))
                    return val;
                return defaultVal;
            }
            return defaultVal;
        }

        /// <summary>
        /// Uses the same lookup order as GetIntValue; bool.TryParse accepts only true or false, in
        /// any letter case, so values such as 1 or yes fall back to the default.
        /// </summary>
        private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool val;
            var childnode = node.Attributes[name];
            if (childnode != null)
            {                
                string result = childnode.Value;
                if(!string.IsNullOrEmpty(result))
                {
                    if(bool.TryParse(result, out val))
                        return val;
                    return defaultVal;

                }
            }

            var childElement = node.SelectSingleNode(name);
            if (childElement != null)
            {
                if (bool.TryParse(childElement.InnerText, out val))
                    return val;
                return defaultVal;
            }
            return defaultVal;
        }
    }
}
