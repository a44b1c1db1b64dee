/*
 * Remaps references in a migrated data form web part. FixWebPart first copies the source
 * properties and applies the common fixes. It then maps one URL property and one link property
 * through FixerRegistry, and rewrites the GUIDs embedded in two more properties with
 * FixFieldProperty. Last, it calls TryFix, which reads the target part's data source string and
 * finds the list from a view name or the first GUID in it. TryFix then fetches field-name mappings
 * for that list and rewrites the view or item-view settings and the XSL with those renames.
 * Failures inside TryFix are only logged, so the properties set earlier stay in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Xml;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPOMigration;
using Talnelio.Common.SPS2007SDC;
using System.Web;
using CalneNia;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;


namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class DataFormWebPartFixer : BaseWebPartFixer
    {


        private const string NO_RECORD_FORMAT = "&lt;View&gt;";
        private const string VIEW_FORMAT = "&lt;/View&gt;";
        private const string SETTINGS_REGEX_EXPRESSION = "(?<=&lt;View&gt;).*(?=&lt;/View&gt;)";
        /// <summary>
        /// Captures the text between an entity-encoded opening and closing View tag. The match is
        /// greedy and, without RegexOptions.Singleline, cannot cross a line break, so within one
        /// line it runs from the first opening tag to the last closing tag.
        /// </summary>
        private static readonly Regex settingsRegex = new Regex("(?<=&lt;View&gt;).*(?=&lt;/View&gt;)", RegexOptions.Compiled);

        /// <summary>
        /// Matches a bare hyphenated 8-4-4-4-12 hex GUID without braces, in either letter case.
        /// </summary>
        private const string GUID_REGEX_EXPRESSION = "[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}";

        /// <summary>
        /// The specific fixes run after the bulk copy and the common fixes, so they write to the
        /// target last. TryFix runs at the very end and works on the target part as filled in by
        /// these steps.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            string loadingurl = null;
            XmlElement WebPartMapping = sourceWebPart.WebPartXml;
            if (WebPartMapping != null)
            {
                LogHelper.LogInfo(string.Format("No BaseFields mapping in this webpart '{0}'. Output will be Webpart title and its XML. ", targetWebPart.Title) + sourceWebPart.WebPartXml.InnerXml);
            }
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            loadingurl = sourceWebPart.GetPropertyValue(StringTable.Get(87588));
            if (!string.IsNullOrEmpty(loadingurl))
            {
                string mappedUrl;
                bool urlMapped = FixerRegistry.TryMapGuid(loadingurl, StringTable.Get(93534), out mappedUrl);
                // The mapped value is written even when mapping fails; in that case the property
                // is also reported as unresolved rather than skipped.
                BaseWebPartFixer.SetWebPartProperty(StringTable.Get(87588), mappedUrl, targetWebPart);
                if (!urlMapped)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, StringTable.Get(87588));
                }
            }

            // This property is considered only when the source part lists it among its fields, and
            // it is resolved as a link rather than as a GUID.
            if (sourceWebPart.Fields.Contains(StringTable.Get(87595)))
            {
                string linkValue = sourceWebPart.GetPropertyValue(StringTable.Get(87595));
                if (!string.IsNullOrEmpty(linkValue))
                {
                    string mappedLink;
                    bool linkMapped = FixerRegistry.TryMapLink(linkValue, StringTable.Get(93534), out mappedLink);
                    BaseWebPartFixer.SetWebPartProperty(StringTable.Get(87595), mappedLink, targetWebPart);
                    if (!linkMapped)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, StringTable.Get(87595));
                    }
                }
            }

            // Both properties get their embedded GUIDs mapped. The first is written again by
            // TryFix below, which replaces the value set here when field mappings are found.
            FixFieldProperty(StringTable.Get(87571), sourceWebPart, targetWebPart);

            FixFieldProperty(StringTable.Get(87553), sourceWebPart, targetWebPart);


            // Any exception from TryFix, such as a list identifier that new Guid cannot parse, is
            // logged and swallowed, so the properties already set above are kept.
            try
            {
                TryFix(context, targetWebPart);
            }
            catch (Exception ex)
            {

                LogHelper.LogInfo("Failed while trying to fix query for DFWP \"{0}\". error: {1}", targetWebPart.Title, ex);
            }

        }

        /// <summary>
        /// Try to fix list and item related datasources.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="wp"></param>
        private static void TryFix(IContext context, WebPart wp)
        {
            LogHelper.LogInfo(StringTable.Get(87629), wp.Title);
            // PageContext supplies the web whose lists are searched. Only DataFormWebPart
            // instances with a non-empty DataSourcesString go further.
            PageContext pc = context as PageContext;
            DataFormWebPart dfwp = wp as DataFormWebPart;
            if (dfwp == null)
                return;
            string datasourceSettings = dfwp.DataSourcesString;
            if (string.IsNullOrEmpty(datasourceSettings))
                return;

            // search for list or item view
            bool forItem = false;
            // A parsed view name selects the view path; otherwise forItem is set and the first
            // GUID in the settings is used. Either value is then parsed as a list GUID, so a view
            // name that is not GUID-shaped makes new Guid throw into FixWebPart's catch.
            string itemViewName = TryGetViewName(datasourceSettings);
            if (string.IsNullOrEmpty(itemViewName))
            {
                LogHelper.LogInfo("Trying to handle a viewname search.");
                forItem = true;
                itemViewName = TryGetViewID(datasourceSettings);
                LogHelper.LogInfo(StringTable.Get(87329), itemViewName);
            }

            SPList sourceList = pc.Web.Lists[new Guid(itemViewName)];
            SPS2003BaseListSourceXmlGenerator sxg = SharePointUtils.GetListSourceGenerator(pc.Web, sourceList);

            if (sxg == null)
            {
                LogHelper.LogInfo("datasource '{0}' is not a list or document library or or does not exists. skipping.", itemViewName);
                return;
            }


            // Mappings are looked up by web URL, list ID and the generator's
            // RelatedPropertyMapping. A null or empty result leaves the part unchanged.
            IDictionary<string, string> fieldchanges = SharePointUtils.GetFieldNameMappings(pc.Web.Url, sourceList.ID, ((SourceXmlGenerator)sxg).RelatedPropertyMapping);

            if (fieldchanges == null || fieldchanges.Count == 0)
            {
                LogHelper.LogInfo(StringTable.Get(87399), ((SourceXmlGenerator)sxg).RelatedPropertyMapping);
                return;
            }
            LogHelper.LogInfo(StringTable.Get(87228), datasourceSettings);
            // Both branches write the same property. The view branch rewrites the Name attribute
            // of the parsed settings element; the item branch rewrites delimited names between the
            // encoded View tags.
            if (!forItem)
            {
                string viewname = UpdateViewName(datasourceSettings, fieldchanges);
                BaseWebPartFixer.SetWebPartProperty(StringTable.Get(87571), viewname, wp);
            }
            else
            {
                LogHelper.LogInfo(StringTable.Get(87179));
                string itemview = UpdateItemView(datasourceSettings, fieldchanges);
                BaseWebPartFixer.SetWebPartProperty(StringTable.Get(87571), itemview, wp);
            }

            // The XSL is read from the target part, and the renamed result is written back through
            // a separate property. An empty XSL is left alone.
            string xsl = dfwp.Xsl;
            if (!string.IsNullOrEmpty(xsl))
            {
                LogHelper.LogInfo(StringTable.Get(87259), xsl);
                string updatedXsl = UpdateXsl(xsl, fieldchanges);
                BaseWebPartFixer.SetWebPartProperty(StringTable.Get(91491), updatedXsl, wp);
            }
            LogHelper.LogInfo(StringTable.Get(87098), wp.Title);
        }
        private static string UpdateViewName(string sourceSettings, IDictionary<string, string> renames)
        {
            string viewName = null;
            string updatedViewName = sourceSettings;

            try
            {
                // Splits one character past the last '>': the prefix keeps that character, and the
                // rest is parsed as an XML fragment. If the string ends with '>', Substring(i + 2)
                // is out of range and the catch returns the input unchanged.
                int i = sourceSettings.LastIndexOf(">");
                var newString = sourceSettings.Substring(0, i + 2);
                string settings = sourceSettings.Substring(i + 2);


                XmlDocument document = new XmlDocument();

                XmlNamespaceManager nsmanager = new XmlNamespaceManager(document.NameTable);
                nsmanager.AddNamespace("js", StringTable.Get(89020));
                nsmanager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                nsmanager.AddNamespace("ddwrt", "urn:frontpage:internal");


                // The parser context pre-declares the js, xsl and ddwrt prefixes, so a fragment
                // that uses them without xmlns declarations still loads. XmlNodeType.Element lets
                // the reader take element content as a fragment.
                XmlParserContext context = new XmlParserContext(document.NameTable, nsmanager, "", XmlSpace.Default);
                XmlTextReader xmlReader = new XmlTextReader(settings, XmlNodeType.Element, context);
                document.Load(xmlReader);


                if (document.FirstChild != null)
                {
                    // A missing Name attribute makes this throw, and the catch then returns the
                    // input unchanged. An empty name is logged and also returns the input.
                    viewName = document.FirstChild.Attributes["Name"].Value;

                    if (string.IsNullOrEmpty(viewName))
                    {
                        LogHelper.LogInfo(StringTable.Get(89029));
                        return sourceSettings;
                    }

                    updatedViewName = ReplaceSourceWithTargetValues(viewName, renames);

                    document.FirstChild.Attributes["Name"].Value = updatedViewName;

                    // The result is the kept prefix plus the re-serialized element, with the dvt,
                    // x and ddwrt namespace declarations stripped from it.
                    updatedViewName = newString + document.FirstChild.OuterXml.Replace(" xmlns:dvt=\"http://schemas.microsoft.com/WebPart/v3/DataView\"", "").Replace(" xmlns:x=\"http://schemas.microsoft.com/WebPart/v3/Viewer\"", "").Replace("xmlns:ddwrt=\"urn:frontpage:internal\"", "");
                }
                else
                {
                    // No node was parsed, so updatedViewName still holds sourceSettings and the
                    // input is returned unchanged.
                    LogHelper.LogInfo(StringTable.Get(89075));
                }

            }
            catch (Exception exception)
            {
                LogHelper.LogInfo(StringTable.Get(88743), sourceSettings, exception);
                return sourceSettings;
            }

            return updatedViewName;
        }

        /// <summary>
        /// Replaces the mapped values inside the item view settings.
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <param name="renames"></param>
        /// <returns></returns>
        private static string UpdateItemView(string sourceSettings, IDictionary<string, string> renames)
        {
            // No match leaves the settings unchanged. Otherwise String.Replace swaps every
            // occurrence of the captured text in the whole string, not only the matched span.
            Match settingsMatch = settingsRegex.Match(sourceSettings);
            if (!settingsMatch.Success)
            {
                return sourceSettings;
            }

            string itemView = settingsMatch.Value;
            string updatedItemView = ReplaceItemValues(itemView, renames);
            return sourceSettings.Replace(itemView, updatedItemView);
        }

        /// <summary>
        /// Replaces all mapped values to new values.
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <param name="renames"></param>
        /// <returns></returns>
        private static string ReplaceSourceWithTargetValues(string sourceSettings, IDictionary<string, string> renames)
        {
            string currentValue = null;
            string updatedViewName = sourceSettings;
            // Renames run in dictionary enumeration order, each on the previous output, so A to B
            // followed by B to C turns A into C. Encoded CR LF in keys becomes Environment.NewLine
            // first, so keys match literal line breaks. Plain substring replacement also hits
            // longer names: with Title to Heading, 'Title2' becomes 'Heading2'.
            foreach (var r in renames)
            {
                currentValue = r.Key.Replace("&#xD;&#xA;", Environment.NewLine);
                updatedViewName = updatedViewName.Replace("" + currentValue + "", "" + r.Value + "");
                LogHelper.LogInfo(StringTable.Get(88818), currentValue, r.Value);
            }

            return updatedViewName;
        }

        /// <summary>
        /// Replaces all mapped values in item view settings to new values.
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <param name="renames"></param>
        /// <returns></returns>
        private static string ReplaceItemValues(string sourceSettings, IDictionary<string, string> renames)
        {
            string currentValue = null;
            string updatedValue = sourceSettings;
            foreach (var r in renames)
            {
                currentValue = r.Key.Replace("&#xD;&#xA;", Environment.NewLine);
                // Key and value are wrapped in the same delimiter, so only delimited occurrences
                // of a field name change. As in the other loops, later renames see the output of
                // earlier ones.
                updatedValue = updatedValue.Replace(StringTable.Get(88768) + currentValue + StringTable.Get(88768), StringTable.Get(88768) + r.Value + StringTable.Get(88768));
                LogHelper.LogInfo(StringTable.Get(88818), currentValue, r.Value);
            }

            return updatedValue;
        }

        /// <summary>
        /// Replaces all mapped field names in the xsl to new values.
        /// </summary>
        /// <param name="xsl"></param>
        /// <param name="renames"></param>
        /// <returns></returns>
        private static string UpdateXsl(string xsl, IDictionary<string, string> renames)
        {
            string currentValue = null;
            string updatedXsl = xsl;
            foreach (var r in renames)
            {
                currentValue = r.Key.Replace("&#xD;&#xA;", Environment.NewLine);
                // The first pass replaces the key after a fixed prefix with no closing delimiter,
                // so names that merely start with the key also change. The second pass replaces
                // only occurrences enclosed on both sides by another delimiter.
                updatedXsl = updatedXsl.Replace(StringTable.Get(37990) + currentValue, StringTable.Get(37990) + r.Value);
                updatedXsl = updatedXsl.Replace(StringTable.Get(88777) + currentValue + StringTable.Get(88777), StringTable.Get(88777) + r.Value + StringTable.Get(88777));
                LogHelper.LogInfo(StringTable.Get(88631), currentValue, r.Value);
            }

            return updatedXsl;
        }

        /// <summary>
        /// Parses the view name from data source settings.
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <returns></returns>
        private static string TryGetViewName(string sourceSettings)
        {
            string viewName = null;
            if (string.IsNullOrEmpty(sourceSettings))
            {
                LogHelper.LogInfo(StringTable.Get(88602));
                return null;
            }
            try
            {
                // Uses the same split as UpdateViewName. Any failure, including a string ending in
                // '>' or unparsable XML, is logged and yields null.
                int i = sourceSettings.LastIndexOf(">");
                string settings = sourceSettings.Substring(i + 2);

                XmlDocument document = new XmlDocument();

                XmlNamespaceManager nsmanager = new XmlNamespaceManager(document.NameTable);
                nsmanager.AddNamespace("js", StringTable.Get(89020));
                nsmanager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                nsmanager.AddNamespace("ddwrt", "urn:frontpage:internal");

                XmlNode node = null;
                XmlParserContext context = new XmlParserContext(document.NameTable, nsmanager, "", XmlSpace.Default);
                XmlTextReader xmlReader = new XmlTextReader(settings, XmlNodeType.Element, context);
                document.Load(xmlReader);
                // The second XPath query is tried only when the first finds no node. The result is
                // one attribute's value of the found node, and a missing attribute throws into the
                // catch.
                string query = StringTable.Get(88679);
                node = document.SelectSingleNode(query, nsmanager);
                if (node == null)
                {
                    query = StringTable.Get(88482);
                    node = document.SelectSingleNode(query, nsmanager);
                }
                if (node != null)
                {
                    viewName = node.Attributes[StringTable.Get(88511)].Value;
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo(StringTable.Get(88553), exception);
            }
            return viewName;
        }

        /// <summary>
        /// Parses the view id from data source settings.
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <returns></returns>
        private static string TryGetViewID(string sourceSettings)
        {
            string viewname = null;
            if (string.IsNullOrEmpty(sourceSettings))
            {
                return null;

            }
            // Returns the first GUID in the string, without braces, or null when none matches or
            // the input is empty.
            Match settingsMatch = Regex.Match(sourceSettings, GUID_REGEX_EXPRESSION);
            if (settingsMatch.Success)
            {
                viewname = settingsMatch.Value;
            }

            return viewname;
        }

        /// <summary>
        /// Maps every distinct GUID found in the property value and writes the result to the target webpart.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="sourceWebPart"></param>
        /// <param name="targetWebpart"></param>
        private static void FixFieldProperty(string propertyName, TzSPWebPart sourceWebPart, WebPart targetWebpart)
        {
            string value = sourceWebPart.GetPropertyValue(propertyName);
            if (!string.IsNullOrEmpty(value))
            {
                MatchCollection matched = Regex.Matches(value, GUID_REGEX_EXPRESSION);
                // The distinct check is case-sensitive, so the same GUID written in upper and
                // lower case is looked up twice. For 'g1 g2 g1' the list is g1, g2.
                List<string> distinctvalues = new List<string>(0);
                foreach (Match m in matched)
                {
                    if (!distinctvalues.Contains(m.Value) == true)
                        distinctvalues.Add(m.Value);
                }
                if (distinctvalues.Count > 0)
                {
                    StringBuilder notFixedLog = new StringBuilder();
                    foreach (string g in distinctvalues)
                    {
                        string t;
                        // Each GUID is wrapped in delimiters before lookup. On success, every
                        // occurrence in the value is replaced by the mapped result with the
                        // StringSplits.BracketsCurly characters trimmed from its ends.
                        if (FixerRegistry.TryMapGuid(StringTable.Get(47481) + g + StringTable.Get(47463), StringTable.Get(93534), out t))
                        {
                            value = value.Replace(g, t.Trim(StringSplits.BracketsCurly));
                        }
                        else
                        {
                            notFixedLog.Append(g + ", ");
                        }
                    }
                    // The value is written whenever at least one GUID was found, even if none
                    // mapped. A value without GUIDs is not written here.
                    BaseWebPartFixer.SetWebPartProperty(propertyName, value, targetWebpart);

                    if (notFixedLog.Length > 0)
                    {
                        // Unmapped GUIDs collect as 'g1, g2, ', and the trailing comma and space
                        // are trimmed to 'g1, g2' before logging.
                        LogHelper.LogInfo(StringTable.Get(88406), notFixedLog.ToString().TrimEnd(' ', ','), propertyName);
                    }
                }
            }
        }
    }

   

}
