/*
 * Wraps each remote Confluence call made through _service in a method that logs failures and then
 * returns null, an empty array or false, while GetAttachmentData and RenderContentClean log and
 * rethrow. It also expands "children" macros in page HTML into generated child-page listings,
 * sorted by title, creation date or modification date as each macro's parameters ask. Leaf folders
 * are sized through a REST or SOAP summary chosen from the server version, and the results are
 * added into a shared AnalysisReport. Page summaries are fetched with CQL in batches, from
 * comma-separated id lists held in the spaceIds dictionary, which has the same space-key-to-ids
 * shape that ReadSpaceKeyAndIdsFromCsvFile builds from a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using Talnelio.Common.CSV;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using System.IO;
using System.Data;
using System.Web;

namespace Talnelio.Common.EcmConfluenceExporter {
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter {

        /// <summary>
        /// for pages with child macros, we need to do extra processing so the links can be written correctly with their parent prefix s.t. they do not conflict with children with the same title. 
        /// E.g. well-beings: Well-Being, Well-Being/Well-Being
        /// </summary>
        /// <param name="pageid"></param>
        /// <param name="pageContent"></param>
        /// <param name="spaceKey"></param>
        private void SetPageLinksUsingChildDisplayMacro(long pageid, StringBuilder pageContent, string spaceKey) {
            // The DOM is used only to find macros and read their parameters. Replacement is done
            // on the raw StringBuilder text by matching macro.OuterHtml, so a macro is expanded
            // only if that markup appears verbatim in pageContent.
            var doc = new HtmlDocument();
            doc.LoadHtml(pageContent.ToString());
            try {
                string structuredPrefix = "";
                // The "structured-" prefix is used when the server version is 5.3 or later.
                if (_service.MajorVersion > 5 || (_service.MajorVersion == 5 && _service.MinorVersion >= 3)) {
                    structuredPrefix = "structured-";
                }
                // With the prefix, the query is ".//ac-structured-macro[@ac-name='children']";
                // without it, it is ".//ac-macro[@ac-name='children']". Macros with any other
                // ac-name are left untouched.
                var childDisplayMacros = doc.DocumentNode.SelectNodes(string.Format(".//ac-{0}macro[@ac-name='children']", structuredPrefix));
                // HtmlAgilityPack's SelectNodes returns null rather than an empty collection when
                // nothing matches, so pages without the macro return before any service call.
                if (childDisplayMacros == null) {
                    return;
                }
                // Children are fetched once and shared by every macro on the page. Each macro
                // sorts this same array in place, so a later macro's sort replaces the order an
                // earlier one used.
                RemotePageSummary[] childPages = _service.GetChildren(pageid);
                foreach (HtmlNode macro in childDisplayMacros) {
                    StringBuilder docWithTitle = new StringBuilder();
                    bool all = false;
                    HtmlNode allParam = macro.SelectSingleNode(".//ac-parameter[@ac-name='all']");
                    if (allParam != null) {
                        // If the text does not parse, TryParse sets all to false, so only a value
                        // such as "true" turns it on.
                        bool.TryParse(allParam.InnerText, out all);
                    }
                    HtmlNode depthParam = macro.SelectSingleNode(".//ac-parameter[@ac-name='depth']");
                    int depth = 1;
                    if (depthParam != null) {
                        // A value that fails to parse sets depth to 0, not 1, and the check below
                        // then treats it as unlimited. For example, depth "abc" becomes 0, which
                        // sets all to true.
                        int.TryParse(depthParam.InnerText, out depth);
                    }
                    // A depth of zero or less means every level below the listed children is
                    // included.
                    if (depth < 1) {
                        all = true;
                    }
                    string sort = "title";
                    // By default every child is listed. A "first" value that fails to parse
                    // becomes 0, and then the loop below emits nothing for this macro.
                    int first = childPages.Length;
                    HtmlNode sortParam = macro.SelectSingleNode(".//ac-parameter[@ac-name='sort']");
                    HtmlNode firstParam = macro.SelectSingleNode(".//ac-parameter[@ac-name='first']");
                    if (firstParam != null) {
                        int.TryParse(firstParam.InnerText, out first);
                    }
                    if (sortParam != null) {
                        // Any sort value other than "creation" or "modified" falls through to the
                        // title comparison.
                        sort = sortParam.InnerText;
                    }

                    if (sort == "creation") {
                        // Each comparison fetches both pages from the server, so sorting n
                        // children costs roughly 2·n·log n GetPage calls. A missing creation date
                        // compares as today.
                        Array.Sort(childPages, delegate(RemotePageSummary page1, RemotePageSummary page2) {
                            return DateTime.Compare(GetPage(page1.id).created ?? DateTime.Today, GetPage(page2.id).created ?? DateTime.Today);
                        });

                    } else if (sort == "modified") {
                        // Same as the creation sort, but on the modified date, with a missing date
                        // also treated as today.
                        Array.Sort(childPages, delegate(RemotePageSummary page1, RemotePageSummary page2) {
                            return DateTime.Compare(GetPage(page1.id).modified ?? DateTime.Today, GetPage(page2.id).modified ?? DateTime.Today);
                        });
                    } else {
                        Array.Sort(childPages, delegate(RemotePageSummary page1, RemotePageSummary page2) {
                            // String.CompareTo is culture-sensitive, so the title order follows
                            // the current culture, not ordinal character codes.
                            return page1.title.CompareTo(page2.title);
                        });
                    }

                    // Both limits apply. For example, first=3 with 10 children emits the first 3
                    // of the sorted array, and first=20 with 10 children emits all 10.
                    for (var k = 0; k < first && k < childPages.Length; k++) {
                        if (all) {
                            // When all is set, 100000000 is passed as the depth in place of depth
                            // - 1.
                            GetChildren(childPages[k], 100000000, sort).Display(docWithTitle);
                        } else {
                            // The listed child takes up one level, so the default depth 1 passes 0
                            // and depth 3 passes 2.
                            GetChildren(childPages[k], depth - 1, sort).Display(docWithTitle);
                        }
                    }
                    // Replace changes every occurrence of this markup. If two identical macros
                    // exist, the first pass expands both, and the second pass finds nothing left
                    // to replace.
                    pageContent.Replace(macro.OuterHtml, docWithTitle.ToString());
                }
            } catch (Exception e) {
                // An exception stops all remaining macros. Macros already replaced stay expanded
                // in pageContent, so the content can end up partly processed.
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get PageLinks, Failed to process child Display Macro",doc,e);
            }
        }

        /// <summary>
        /// Formats the column macros that are not in a section macro.
        /// </summary>
        /// <param name="page"></param>
        private void SupportMacros(RemotePage page) {
            try {
                // The content is overwritten only if formatting succeeds. On an exception, the
                // page keeps its original content.
                page.content = ConfluenceUtils.FormatColumnThatIsOutsideSection(page.content, _service.MajorVersion, _service.MinorVersion );
            } catch (Exception e) {
                Log.WriteLine(LogLevel.Warning, LogName, "Unable to render column macro (outside of section macro) of wiki page '{0}'", page.title, e);
                // The failure is recorded as a warning in both the log and the execution report,
                // and the export carries on.
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "'{0}' wiki page column macro (outside of section macro) cannot be rendered so may not be preserved. See log for detail.", page.title);
            }
        }

        /// <summary>
        /// Gets a valid file name for the parent page. 
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        private string GetParentPageName(long parentId) {
            // Zero or negative ids mean there is no parent, so no lookup or server call is made.
            if (parentId <= 0) {
                return null;
            }
            // The id-to-title cache is checked first, so each parent page is fetched from the
            // server at most once while its name stays cached.
            string validSpsParentFileName = GetFromItemIdToItemTitle(parentId);
            if (!string.IsNullOrEmpty(validSpsParentFileName)) {
                return validSpsParentFileName;
            }
            try {
                // The title is converted to a valid file name and cached only on success. On an
                // exception, nothing is cached and the method returns the empty or null value from
                // the cache lookup.
                validSpsParentFileName = ConfluenceUtils.GetValidSPSFileName(GetPage(parentId).title);
                AddToItemIdToItemTitle(parentId, validSpsParentFileName);
            } catch (Exception e) {
                Log.WriteLine(LogLevel.Error, LogName, "Unable to find the parent page for parentId: {0}", parentId, e);
            }
            return validSpsParentFileName;
        }

        /// <summary>
        /// Retrieve all remote pages in a space.
        /// </summary>
        /// <param name="spaceKey"></param>
        /// <returns></returns>
        private RemotePageSummary[] GetPages(string spaceKey) {
            try {
                // Failures return null rather than an empty array, so callers must check for null
                // before iterating.
                return _service.GetPages(spaceKey);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve Remote Page Summary list using space key {0}", spaceKey, ex);
                return null;
            }
            
        }

        /// <summary>
        /// Retrieve remote space.
        /// </summary>
        /// <param name="space"></param>
        /// <returns></returns>
        private RemoteSpace GetSpace(string space) {
            try {
                // Returns null on failure, and the error goes to the log only.
                return _service.GetSpace(space);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteSpace using space  {0}", space, ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieve remote spaces.
        /// </summary>
        /// <returns></returns>
        private RemoteSpaceSummary[] GetSpaces() {
            try {
                // Returns null on failure, unlike the comment and blog-entry getters, which return
                // empty arrays.
                return _service.GetSpaces();
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteSpaceSummary list", ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieve labels based on page ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteLabel[] GetLabelsById(long id) {
            try {
                // Returns null on failure, so a failed lookup cannot be told apart from a null
                // server result.
                return _service.GetLabelsById(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteLabel list by ID {0}", id, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote page using page id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemotePage GetPage(long id) {
            try {
                // Returns null on failure. The exception message is also written into the log
                // text.
                return _service.GetPage(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemotePage  by ID '{0}'. Exception Message: '{1}'", id, ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote page using page title and spacekey
        /// </summary>
        /// <param name="spaceKey"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        private RemotePage GetPageBySpacekeyAndPageTitle(string spaceKey, string title) {
            try {
                // Looks the page up by space key and title instead of id, and returns null on
                // failure.
                return _service.GetPage(spaceKey, title);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemotePage  by GetPageBySpacekeyAndPageTitle  SpaceKey {0} And Title {1}", spaceKey, title, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote page version history using page id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemotePageHistory[] GetPageHistory(long id) {

            try {
                // Returns null on failure, so callers must check for null before reading versions.
                return _service.GetPageHistory(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemotePageHistory List  by Id {1}", id, ex);
                return null;
            }
        }

        private RemoteAttachment GetAttachment(long id, string fileName, int version) {
            try {
                // The name is HTML-decoded before the request, so "a&amp;b" is requested as "a&b".
                string decodedName = HttpUtility.HtmlDecode(fileName);
                // The version argument selects which attachment version to fetch.
                return _service.GetAttachment(id, decodedName, version);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteAttachment  by GetPageHistory  by Id {1}", id, ex);
                // Besides logging, this getter adds an error entry to the execution report that
                // names the file as given, before HTML-decoding.
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to get attachment {0}", fileName);
                return null;
            }
        }


        /// <summary>
        /// Get the Remote page attachments using page id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteAttachment[] GetAttachments(long id) {
            try {
                // Returns null on failure.
                return _service.GetAttachments(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteAttachmentList  by Id {1}", id, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the attachment data with attachment name and page id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="attachmentName"></param>
        /// <param name="docVersion"></param>
        /// <returns></returns>
        private byte[] GetAttachmentData(long id, string attachmentName, int docVersion) {
            try {
                // Unlike most wrappers here, this one rethrows after logging, so a failed download
                // reaches the caller.
                return _service.GetAttachmentData(id, attachmentName, docVersion);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve GetAttachmentData by Id {0} AttachmentName {1} DocVersion {2}", id, attachmentName, docVersion, ex);
                throw;
            }
        }

        /// <summary>
        /// Get the Remote blog entry using entry id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteBlogEntry GetBlogEntry(long id) {
            try {
                // Returns null on failure.
                return _service.GetBlogEntry(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteBlogEntry by Id {0} ", id, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote blog entry summary using space key
        /// </summary>
        /// <param name="spaceKey"></param>
        /// <returns></returns>
        private RemoteBlogEntrySummary[] GetBlogEntries(string spaceKey) {
            try {
                // Returns an empty array on failure, so callers can iterate without a null check.
                return _service.GetBlogEntries(spaceKey);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteBlogEntrySummary list by spacekey {0} ", spaceKey, ex);
                return new RemoteBlogEntrySummary[0];
            }
        }

        /// <summary>
        /// Get the Remote comments using content id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteComment[] GetComments(long id) {
            try {
                // Returns an empty array on failure, so a page whose comments cannot be read is
                // treated as having none.
                return _service.GetComments(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteComment list by id {0} ", id, ex);
                return new RemoteComment[0];
            }
        }

        /// <summary>
        /// Get the Remote User Permissions For Space
        /// </summary>
        /// <param name="spaceKey"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        private IEnumerable<string> GetPermissionsForUser(string spaceKey, string userName) {
            List<string> result = new List<string>();
            try {
                // The server result is copied into a list, and an empty sequence is returned on
                // failure, so callers never receive null from this method.
                result.AddRange(_service.GetPermissionsForUser(spaceKey, userName));
                return result;
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve PermissionsForUser list by spacekey {0} and username {1} ", spaceKey, userName, ex);
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Get the Remote user using user id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteUser GetUser(string id) {
            try {
                // Returns null on failure.
                return _service.GetUser(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteUser  by Id {0}", id, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote user using user key
        /// </summary>
        /// <param name="userkey"></param>
        /// <returns></returns>
        private RemoteConfluenceUser GetUserByKey(string userkey)
        {
            try {
                // Looks up the user by user key and returns null on failure.
                return _service.GetUserByKey(userkey);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteConfluenceUser  by userkey {0}", userkey, ex);
                return null;
            }
        }

        /// <summary>
        /// Get the Remote user using user name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private RemoteConfluenceUser GetUserByName(string name) {
            try {
                // Looks up the user by name and returns null on failure.
                return _service.GetUserByName(name);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteConfluenceUser  by name {0}", name, ex);
                return null;
            }
        }

        /// <summary>
        /// HasUser method checks whether user exist in Ecm or not
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool HasUser(string id) {
            try {
                // A failed check returns false, the same result as a user that does not exist.
                return _service.HasUser(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to check user by id {0}", id, ex);
                return false;
            }
        }

        /// <summary>
        /// HasGroup method checks whether group exist in Ecm or not
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool HasGroup(string id) {
            try {
                // A failed check returns false, the same result as a group that does not exist.
                return _service.HasGroup(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to check group by id {0}", id, ex);
                return false;
            }
        }

        /// <summary>
        /// Get the Remote page permissions using page id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private RemoteContentPermissionSet[] GetContentPermissionSets(long id) {
            try {
                // Returns an empty array on failure, so the content is treated as having no
                // permission sets.
                return _service.GetContentPermissionSets(id);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve RemoteContentPermissionSet by id {0}", id, ex);
                return new RemoteContentPermissionSet[0];
            }
        }

        /// <summary>
        /// To list all the active users in a site.
        /// </summary>
        /// <param name="viewAll"></param>
        /// <returns>string array of all active users in instance</returns>
        private string[] GetActiveUsers(bool viewAll) {
            try {
                // Returns an empty array on failure.
                return _service.GetActiveUsers(viewAll);
            } catch (Exception ex) {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve Active users ", ex);
                return new string[0];
            }
        }

        /// <summary>
        /// rendering remote page content
        /// </summary>
        /// <param name="spaceKey"></param>
        /// <param name="id"></param>
        /// <param name="pageContent"></param>
        /// <returns></returns>
        private string RenderContentClean(string spaceKey, long id, string pageContent) {
            try {
                // The content is formatted and then HTML-decoded before rendering. The rendered
                // result is decoded again, so entities are decoded once on the way in and once on
                // the way out.
                pageContent = ConfluenceUtils.Confluence3FormatContentForRendering(pageContent);
                pageContent = HttpUtility.HtmlDecode(pageContent);
                return HttpUtility.HtmlDecode(_service.RenderContent(spaceKey, id, pageContent));
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "Confluence API Service", "Failed to retrieve Active users ", ex);
                // Rethrows after logging, so a rendering failure reaches the caller.
                throw;
            }
        }

        public void GetFoldersize(Folder folder, AnalysisReport analysisReport) {
            try {
                // This is null when the folder has no "itemType" property or its value is not an
                // ItemType.
                var itemTypeValue = folder.Properties.FirstOrDefault(item => item.Property.Id == "itemType")?.Value as ItemType?;
                // Only leaf folders are measured. A folder with child folders adds nothing to the
                // report.
                if (folder.HasChildFolders) {
                    return;
                }

                // The REST-or-SOAP choice uses _confluenceVersion, while both summary calls are
                // passed _service.MajorVersion.
                bool canUseRestApi = CheckIfServerSupportRestApi(_confluenceVersion.MajorVersion, _confluenceVersion.MinorVersion);
                AnalysisReport uiAnalysisReport = null;
                if (canUseRestApi) {
                    uiAnalysisReport = folder.GetFolderSummaryRest(itemTypeValue, _customOptions, _service.MajorVersion);
                } else {
                    uiAnalysisReport = folder.GetFolderSummarySoap(_service, itemTypeValue, _customOptions, _service.MajorVersion);
                }

                // Totals are added, not assigned, so calling this for each leaf folder with the
                // same report sums across folders. If a summary call throws, nothing is added.
                analysisReport.FolderCount += uiAnalysisReport.FolderCount;
                analysisReport.ItemCountWithoutVersion += uiAnalysisReport.ItemCountWithoutVersion;
                analysisReport.ItemCountWithVersion += uiAnalysisReport.ItemCountWithVersion;
                analysisReport.SizeWithOutVersion += uiAnalysisReport.SizeWithOutVersion;
                analysisReport.SizeWithVersion += uiAnalysisReport.SizeWithVersion;
                analysisReport.DataItemCount += uiAnalysisReport.DataItemCount;
            } catch (Exception ex) {
                // Exceptions are logged and swallowed, so one failing folder does not stop the
                // analysis of the others.
                Log.WriteLine("EcmConfluenceExporter", ex);
            }
        }

        private bool CheckIfServerSupportRestApi(int majorVersion, int minorVersion) {
            // Only major version 6 uses REST. Versions 5.x and 7 or later fall back to SOAP.
            if (majorVersion == 6 && minorVersion >= 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// OR filtering conditions are reported as unsupported.
        /// </summary>
        public bool SupportOrFilteringCondition => false;

        /// <summary>
        /// Event declared to satisfy the pause-and-resume contract.
        /// </summary>
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        public bool IsDBConnected => true;

        public bool IsFolderAnalyzable => true;

        /// <summary>
        /// Pause and resume, and partial migration, are reported as supported.
        /// </summary>
        public bool SupportsPauseResume => true;

        public bool SuportsPartialMigration => true;

        public void IsAnalyzableFolder(Folder[] folder)
        {
            // The folder array is not inspected. The call only sets the flag that shows the
            // analyzer.
            _analyzerShowHideStatus = true;
        }

        public RemotePageSummary[] GetItemsUsingCQL(string spaceKey, string IdsFilePath)
        {
            List<RemotePageSummary> lstRemotePageSummary = new List<RemotePageSummary>();
            string strIds;

            //GET comma delimited ids using space key from spaceKey and spaceIds dictionary.
            spaceIds.TryGetValue(spaceKey, out strIds);

            // A space with no ids, or one missing from spaceIds, returns an empty array without
            // querying the server.
            if (string.IsNullOrEmpty(strIds))
            {
                return lstRemotePageSummary.ToArray();
            }

            //split array to support large data set
            string[] strIdsSplit = strIds.Split(new[] { "," }, StringSplitOptions.None);
            // Ids are queried 200 at a time. For example, 450 ids become batches of 200, 200 and
            // 50.
            int batchSize = 200;
            List<string[]> splitIdsInToBatches = new List<string[]>();

            for (var i = 0; i < strIdsSplit.Length; i += batchSize)
            {
                // Math.Min sizes the last batch to the ids that remain. At i=400 with 450 ids, the
                // batch length is 50.
                var idsInString = new string[Math.Min(batchSize, strIdsSplit.Length - i)];
                Array.Copy(strIdsSplit, i, idsInString, 0, Math.Min(batchSize, strIdsSplit.Length - i));
                splitIdsInToBatches.Add(idsInString);
            }

            foreach (string[] splitIdsBatch in splitIdsInToBatches)
            {
                try
                {
                    string strIdsToBatch = string.Join(",", splitIdsBatch);
                    // Trailing commas come from empty entries at the end of the list. For example,
                    // "1,2," splits into "1", "2" and "", rejoins as "1,2," and is trimmed to
                    // "1,2". Empty entries in the middle, as in "1,,2", are kept.
                    strIdsToBatch = strIdsToBatch.TrimEnd(',');

                    // The CQL limits results to pages in the given space with the listed ids. The
                    // space key is appended without quotes.
                    RemotePageSummary[] arrRemotePageSummary = HelperExtensions.GetContent("id in (" + strIdsToBatch + ") " +
                   "and type = page " +
                   "and space.key = " + spaceKey.ToString());

                    lstRemotePageSummary.AddRange(arrRemotePageSummary);
                }
                catch (Exception exception)

                {
                    // A failing batch is logged, reported and skipped while the remaining batches
                    // still run, so the result can be partial.
                    Log.WriteLine(LogLevel.Exception, LogName, "There is an error in processing CSV file.", exception);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "There is an error in processing CSV file.", exception.Message);
                }
            }
            return lstRemotePageSummary.ToArray();
        }

        public string[] GetIdListOfSpace(string spaceKey)
        {
            List<string> Ids = new List<string>();
            string strIds;

            //GET comma delimited ids using space key from spaceKey and spaceIds dictionary.
            spaceIds.TryGetValue(spaceKey.ToString(), out strIds);

            if (string.IsNullOrEmpty(strIds))
            {
                return Ids.ToArray();
            }

            // StringSplitOptions.None keeps empty entries, so "1,,2" yields three ids, one of them
            // empty.
            string[] idsSplit = strIds.Split(new[] { "," }, StringSplitOptions.None);
            Ids.AddRange(idsSplit);

            return Ids.ToArray();
        }

        //reads csv file and converts it in to a dictionary.
        public Dictionary<string, string> ReadSpaceKeyAndIdsFromCsvFile(string IdsFilePath)
        {
            Dictionary<string, string> spaceKeyIds = new Dictionary<string, string>();
            try
            {
                Log.WriteLine(LogLevel.Error, LogName, "Reading Space Key and IDs from CSV file.");
                _executionReport.AddEntry(ExecutionReportEntryType.Info, "Reading Space Key and IDs from CSV file.");
                StreamReader streamReader = new StreamReader(IdsFilePath);
                // Each row must have at least two columns. Column 0 holds the space key, and
                // column 1 holds its ids.
                DataTable table = CsvParser.Parse(streamReader, true);

                foreach (DataRow row in table.Rows)
                {
                    // Ids in the file are separated by '|' and stored comma-separated. For
                    // example, "12|34|56" becomes "12,34,56".
                    string value = row[1].ToString().Replace('|', ',');
                    // Dictionary.Add throws on a repeated space key, which jumps to the catch.
                    // Rows read before the duplicate are kept, and later rows are dropped.
                    spaceKeyIds.Add(row[0].ToString(), value);
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Exception, LogName, "Could not read Space Key and IDs from CSV file. Maybe be invalid file.", exception);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not read Space Key and IDs from CSV file. Maybe be invalid file.", exception.Message);
            }
            // On any failure, the dictionary built so far is returned, which may be empty.
            return spaceKeyIds;
        }
    }
}
