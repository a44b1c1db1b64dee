/*
 * Copies a migrated data form web part's properties onto its target, then rewrites the references
 * inside them so they point at assets and fields in the target site. FixWebPart copies everything,
 * resolves the client-side properties and the XSL link, remaps identifiers in two
 * parameter-binding properties, and finally calls Set_2013DataSource. That step reads the target's
 * DataSourcesString and finds a list ID in it. It then builds a field-name map for that list and
 * rewrites the data source and XSL text with it, either by editing an attribute of a parsed
 * element or by replacing text inside the Select element. Most failures are logged and leave the
 * input string unchanged.
 */
using System;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class DataFormWebPartFixer : BaseWebPartFixer
    {
        #region СТАТИЧЕСКИЕ ПЕРЕМЕННЫЕ
        /// <summary>
        /// Captures the text after "&lt;Select" and whitespace up to the nearest following
        /// "&lt;/Select&gt;", without the tags themselves; Singleline is not set, so a match cannot
        /// span a line break.
        /// </summary>
        private static readonly Regex SelectRegex = new Regex("(?<=<Select\\s).*?(?=</Select>)", RegexOptions.Compiled);
        #endregion

        #region КОНСТАНТЫ
        private const string ConstViewTagStart = "&lt;View&gt;";
        private const string ConstViewTagEnd = "&lt;/View&gt;";
        /// <summary>
        /// Greedy, so with several escaped View pairs the match runs from the first opening tag to
        /// the last closing one.
        /// </summary>
        private const string ConstMatchInnerTag = @"(?<=&lt;View&gt;).*(?=&lt;/View&gt;)";
        /// <summary>
        /// Matches a hyphenated 8-4-4-4-12 hexadecimal GUID without braces.
        /// </summary>
        private const string ConstGuidPattern = @"[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}";
        #endregion

        #region ОСНОВНЫЕ ФУНКЦИИ
        /// <summary>
        /// The bulk copy and the common fixes come first, so the property-specific values written
        /// below replace the copied ones.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            if (sourceWebPart.WebPartXml != null)
            {
                LogHelper.LogInfo(String.Format("Свойства конечного веб-компонента \"{0}\" установлены по умолчанию. Исходный веб-компонент не содержит свойства WebPartXml."
                    , targetWebPart.Title) + sourceWebPart.WebPartXml.InnerXml, new object[0]);
            }

            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // The resolved value is written even when resolution fails; in that case the property
            // is also reported as unresolved.
            String clientSideWebPartProperties = sourceWebPart.GetPropertyValue(ResourceStrings.GetString(71997));
            if (!String.IsNullOrEmpty(clientSideWebPartProperties))
            {
                String target;
                bool resolved = WebPartHelper.TryResolveRawAssetUrl(clientSideWebPartProperties, ResourceStrings.GetString(74711), out target);
                SetWebPartProperty(ResourceStrings.GetString(71997), target, targetWebPart);
                if (!resolved)
                {
                    ReportNonResolvedProperty(context, targetWebPart, ResourceStrings.GetString(71997));
                }
            }

            // The XSL link is read only when the source part declares that field.
            if (sourceWebPart.Fields.Contains(ResourceStrings.GetString(71978)))
            {
                String xslLink = sourceWebPart.GetPropertyValue(ResourceStrings.GetString(71978));
                if (!String.IsNullOrEmpty(xslLink))
                {
                    String target;
                    bool resolved = WebPartHelper.TryResolveDecodedUrl(xslLink, ResourceStrings.GetString(74711), out target);
                    SetWebPartProperty(ResourceStrings.GetString(71978), target, targetWebPart);
                    if (!resolved)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, ResourceStrings.GetString(71978));
                    }
                }
            }

            // Both binding properties are read from the source part, not from the values already
            // copied to the target.
            Change_ParameterBindings(ResourceStrings.GetString(71954), sourceWebPart, targetWebPart);
            Change_ParameterBindings(ResourceStrings.GetString(71936), sourceWebPart, targetWebPart);

            // Set_2013DataSource can throw, for example when the value it finds is null or does
            // not parse as a GUID; the exception is logged with the part title and is not
            // rethrown.
            try
            {
                Set_2013DataSource(context, targetWebPart);
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Ошибка при установке DataSource", new object[] { targetWebPart.Title, e });
            }
        }
        #endregion

        #region ВНУТРЕННИЕ ФУНКЦИИ
        /// <summary>
        /// Works only on DataFormWebPart targets with a non-empty DataSourcesString; any other
        /// target returns unchanged.
        /// </summary>
        private static void Set_2013DataSource(IContext context, WebPart targetWebPart)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(72388), new object[] { targetWebPart.Title });

            PageContext pageContext = context as PageContext;
            Microsoft.SharePoint.WebPartPages.DataFormWebPart dataFormWebPart = targetWebPart as Microsoft.SharePoint.WebPartPages.DataFormWebPart;
            if (dataFormWebPart == null)
            {
                return;
            }

            String dataSourceString = dataFormWebPart.DataSourcesString;
            if (String.IsNullOrEmpty(dataSourceString))
            {
                return;
            }

            // The value found here is later used as the ID of a list in the page's web, not as a
            // view ID.
            String listDefaultViewGuid = Find2007_NewDataSourceView(dataSourceString);
            Boolean listDefaultViewFound = true;
            if (String.IsNullOrEmpty(listDefaultViewGuid))
            {
                LogHelper.LogInfo("Для веб-компонента не найден GUID представления по умочанию в ListView, будет использоваться представление по-умолчанию списка", new object[0]);
                listDefaultViewFound = false;
                // Fallback: the first match of resource pattern 71231 anywhere in the string, or
                // null when nothing matches.
                listDefaultViewGuid = Locate2013XmlDefinitionViewGuid(dataSourceString);
                LogHelper.LogInfo(ResourceStrings.GetString(72224), new object[] { listDefaultViewGuid });
            }

            SPList searchedList = pageContext.Web.Lists[new Guid(listDefaultViewGuid)];
            SPS2003BaseListSourceXmlGenerator targetWebPartListGenerator = DeployerHelpers.GetListSourceXmlGenerator(pageContext.Web, searchedList);
            if (targetWebPartListGenerator == null)
            {
                LogHelper.LogInfo("Не найден генератор решения для поиска в списке {0}", new object[] { listDefaultViewGuid });
                return;
            }

            // Map keys are the texts to search for and values their replacements; a null or empty
            // map ends processing with nothing rewritten.
            Dictionary<string, string> dictSearchErsatz = DeployerHelpers.BuildFieldNameMap(pageContext.Web.Url, searchedList.ID, targetWebPartListGenerator.RelatedPropertyMapping);
            if (dictSearchErsatz == null || dictSearchErsatz.Count == 0)
            {
                LogHelper.LogInfo("Не удалось определить ласта, подвергнутого ассилиции {0},", new object[] { targetWebPartListGenerator.RelatedPropertyMapping });
                return;
            }

            LogHelper.LogInfo("Перезапись DataSource на версию сервера 2013. Строка DataSourcesString:\r\n{0}\r\n", new object[] { dataSourceString });
            // When a view node was found, the attribute of the parsed element is rewritten;
            // otherwise only text inside the Select element is replaced. Both paths write the same
            // property 71954.
            if (listDefaultViewFound == true)
            {
                String sourceWebPart = FixTargetSourceXml(dataSourceString, dictSearchErsatz);
                SetWebPartProperty(ResourceStrings.GetString(71954), sourceWebPart, targetWebPart);
            }
            else
            {
                LogHelper.LogInfo("Копируем свойства источника данных (те, что внутри тэга SPSWebPart) в существующий источник данных DataFormWebPart.", new object[0]);
                String targetSource = GetNewSourceFrom2007DataSource(dataSourceString, dictSearchErsatz);
                SetWebPartProperty(ResourceStrings.GetString(71954), targetSource, targetWebPart);
            }

            // Xsl is read from the target part after the data source was rewritten, and the result
            // goes to a different property, 76770.
            String targetXslLink = dataFormWebPart.Xsl;
            if (String.IsNullOrEmpty(targetXslLink) == false)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(72538), new object[] { targetXslLink });
                String targetXsl = FixTargetXsl(targetXslLink, dictSearchErsatz);
                SetWebPartProperty(ResourceStrings.GetString(76770), targetXsl, targetWebPart);
            }

            LogHelper.LogInfo("... Перезапись DataSource на версию сервера 2013 для веб-компонента \"{0}\" завершена ...", new object[] { targetWebPart.Title });
        }

        /// <summary>
        /// Splits the string two characters past the last occurrence of marker 70859, parses the
        /// tail as XML, replaces map keys in attribute 70738 of its first node, and rejoins it with
        /// the untouched prefix. If the marker is missing, LastIndexOf gives -1, so the prefix is
        /// only the first character. Any exception returns the input unchanged.
        /// </summary>
        private static String FixTargetSourceXml(String dataSourcesString, Dictionary<String, String> relatedPropertyMapping)
        {
            try
            {
                int viewTagIndex = dataSourcesString.LastIndexOf(ResourceStrings.GetString(70859));
                String preXml = dataSourcesString.Substring(0, viewTagIndex + 2);
                String sourceXml = dataSourcesString.Substring(viewTagIndex + 2);

                XmlDocument xDocument = new XmlDocument();
                XmlNamespaceManager manager = new XmlNamespaceManager(xDocument.NameTable);

                // These prefixes let the parsed text use ows:, rs: and z: names without declaring
                // them.
                manager.AddNamespace("ows", "Windows Services");
                manager.AddNamespace("rs", "Report Server Query Schema");
                manager.AddNamespace("z", "#RowsetSchema");

                XmlParserContext context = new XmlParserContext(xDocument.NameTable, manager, "", XmlSpace.Default);
                XmlTextReader reader = new XmlTextReader(sourceXml, XmlNodeType.Element, context);
                // With no resolver set, the reader fetches no external entities or DTDs.
                reader.XmlResolver = null;
                xDocument.Load(reader);

                XmlNode node = xDocument.FirstChild;
                if (node == null)
                {
                    LogHelper.LogInfo(ResourceStrings.GetString(70770), new object[0]);
                    return dataSourcesString;
                }

                String viewAttributeValue = xDocument.FirstChild.Attributes[ResourceStrings.GetString(70738)].Value;
                if (String.IsNullOrEmpty(viewAttributeValue))
                {
                    LogHelper.LogInfo(ResourceStrings.GetString(70748), new object[0]);
                    return dataSourcesString;
                }

                String newViewAttributeValue = TargetViewAttributeValue(viewAttributeValue, relatedPropertyMapping);
                xDocument.FirstChild.Attributes[ResourceStrings.GetString(70738)].Value = newViewAttributeValue;

                // Strips escaped "&lt;" and literal View tags from the rebuilt element before
                // appending it to the kept prefix.
                return preXml + xDocument.FirstChild.OuterXml.Replace("&lt;", "").Replace("<View>", "").Replace("</View>", "");
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Ошибка при обработке строки запроса: {0}", new object[] { dataSourcesString, e });
                return dataSourcesString;
            }
        }

        /// <summary>
        /// String.Replace swaps every occurrence of the matched Select text in the whole string,
        /// not only the matched one; with no Select match the input is returned as is.
        /// </summary>
        private static String GetNewSourceFrom2007DataSource(String originalDataSourceString, Dictionary<String, String> newValues)
        {
            Match selectMatch = SelectRegex.Match(originalDataSourceString);
            if (!selectMatch.Success)
            {
                return originalDataSourceString;
            }

            String selectValue = selectMatch.Value;
            String newSelectValue = SetNew_SourceForm(selectValue, newValues);
            return originalDataSourceString.Replace(selectValue, newSelectValue);
        }

        /// <summary>
        /// Closing braces in each key get a backslash, so a key "{x}" is searched as "{x\}" between
        /// two 75853 delimiters, while the value is inserted unescaped. Replacements run in
        /// dictionary order on the running result.
        /// </summary>
        private static String TargetViewAttributeValue(String viewAttributeValue, Dictionary<String, String> newValues)
        {
            String result = viewAttributeValue;
            foreach (KeyValuePair<string, string> item in newValues)
            {
                String replaceFrom = item.Key.Replace("}", "\\}");
                String delimiter = ResourceStrings.GetString(75853);
                result = result.Replace(delimiter + replaceFrom + delimiter, delimiter + item.Value + delimiter);
                LogHelper.LogInfo(ResourceStrings.GetString(71027), new object[] { replaceFrom, item.Value });
            }

            return result;
        }

        /// <summary>
        /// Same replacement scheme as TargetViewAttributeValue, but with delimiter 70977.
        /// </summary>
        private static String SetNew_SourceForm(String originalDataSourceString, Dictionary<String, String> newValues)
        {
            foreach (KeyValuePair<string, string> item in newValues)
            {
                String replaceFrom = item.Key.Replace("}", "\\}");
                String delimiter = ResourceStrings.GetString(70977);
                originalDataSourceString = originalDataSourceString.Replace(delimiter + replaceFrom + delimiter, delimiter + item.Value + delimiter);
                LogHelper.LogInfo(ResourceStrings.GetString(71027), new object[] { replaceFrom, item.Value });
            }

            return originalDataSourceString;
        }

        /// <summary>
        /// Parses the text after the same split point as FixTargetSourceXml, looks for a node by
        /// XPath 71422 and then 71331, and returns its attribute 71350. A missing attribute throws
        /// inside the try, which logs and returns null.
        /// </summary>
        private static String Find2007_NewDataSourceView(String dataSourcesString)
        {
            if (String.IsNullOrEmpty(dataSourcesString))
            {
                LogHelper.LogInfo(ResourceStrings.GetString(70939), new object[0]);
                return null;
            }

            try
            {
                String sourceXml = dataSourcesString.Substring(dataSourcesString.LastIndexOf(ResourceStrings.GetString(70859)) + 2);

                XmlDocument xDocument = new XmlDocument();
                XmlNamespaceManager manager = new XmlNamespaceManager(xDocument.NameTable);

                manager.AddNamespace("ows", "Windows Services");
                manager.AddNamespace("rs", "Report Server Query Schema");
                manager.AddNamespace("z", "#RowsetSchema");

                XmlParserContext context = new XmlParserContext(xDocument.NameTable, manager, "", XmlSpace.Default);
                XmlTextReader reader = new XmlTextReader(sourceXml, XmlNodeType.Element, context);
                reader.XmlResolver = null;
                xDocument.Load(reader);

                XmlNode viewNode = xDocument.SelectSingleNode(ResourceStrings.GetString(71422), manager);
                if (viewNode == null)
                {
                    viewNode = xDocument.SelectSingleNode(ResourceStrings.GetString(71331), manager);
                }

                if (viewNode != null)
                {
                    return viewNode.Attributes[ResourceStrings.GetString(71350)].Value;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(71272), new object[] { e });
            }

            return null;
        }

        /// <summary>
        /// Returns the first match of resource pattern 71231, or null for empty input or no match.
        /// </summary>
        private static String Locate2013XmlDefinitionViewGuid(String dataSourcesString)
        {
            if (String.IsNullOrEmpty(dataSourcesString))
            {
                return null;
            }

            Match match = Regex.Match(dataSourcesString, ResourceStrings.GetString(71231));
            if (match.Success)
            {
                return match.Value;
            }

            return null;
        }
        #endregion

        #region РАБОТА С XSL
        /// <summary>
        /// Пытаемся подправить Xsl-шаблон DataFormWebPart.
        /// </summary>
        private static String FixTargetXsl(String xslHref, Dictionary<String, String> newValues)
        {
            String result = xslHref;
            foreach (KeyValuePair<string, string> item in newValues)
            {
                String replaceFrom = item.Key.Replace("}", "\\}");
                String prefix = ResourceStrings.GetString(56076);
                String delimiter = ResourceStrings.GetString(70984);
                // Two passes per key: first an unterminated replace after prefix 56076, then a
                // replace between 70984 delimiters; the first pass can already change text the
                // second would have matched.
                result = result.Replace(prefix + replaceFrom, prefix + item.Value);
                result = result.Replace(delimiter + replaceFrom + delimiter, delimiter + item.Value + delimiter);
                LogHelper.LogInfo(ResourceStrings.GetString(70990), new object[] { replaceFrom, item.Value });
            }

            return result;
        }

        /// <summary>
        /// Collects distinct matches of pattern 71231 in first-seen order and wraps each between
        /// 63480 and 63486 to resolve it as an asset URL. A resolved match is replaced everywhere
        /// by the link trimmed of StringSplits.BracketsCurly, while an unresolved one stays and is
        /// logged. The property is written only when at least one match exists.
        /// </summary>
        private static void Change_ParameterBindings(String propertyName, TzSPWebPart sourceWebPart, WebPart webPartById)
        {
            String parameterBindings = sourceWebPart.GetPropertyValue(propertyName);
            if (string.IsNullOrEmpty(parameterBindings))
            {
                return;
            }

            MatchCollection mc = Regex.Matches(parameterBindings, ResourceStrings.GetString(71231));
            List<String> identifers = new List<string>(0);

            foreach (Match xsMatch in mc)
            {
                if (identifers.Contains(xsMatch.Value) == false)
                {
                    identifers.Add(xsMatch.Value);
                }
            }

            if (identifers.Count > 0)
            {
                StringBuilder not_found = new StringBuilder();
                foreach (String xsMapGuid in identifers)
                {
                    String xmlMappingSolutionLink;

                    bool result = WebPartHelper.TryResolveRawAssetUrl(ResourceStrings.GetString(63480) + xsMapGuid + ResourceStrings.GetString(63486), ResourceStrings.GetString(74711), out xmlMappingSolutionLink);
                    if (result == true)
                    {
                        parameterBindings = parameterBindings.Replace(xsMapGuid, xmlMappingSolutionLink.Trim(StringSplits.BracketsCurly));
                    }
                    else
                    {
                        not_found.Append(xsMapGuid + " ");
                    }
                }
                SetWebPartProperty(propertyName, parameterBindings, webPartById);

                if (not_found.Length > 0)
                {
                    // Entries are appended with a trailing space, so TrimEnd removes the last one.
                    LogHelper.LogInfo("Некоторые точки ассоциаций не были найдены: {0} в свойстве {1}", new object[] { not_found.ToString().TrimEnd(' ', ','), propertyName });
                }
            }
        }

        #endregion
    }
}
