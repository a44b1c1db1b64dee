/*
 * Rewrites a Content By Query web part so that its scope, list reference and query strings point
 * at the migrated location. It logs the original XML and checks the publishing feature on the root
 * web, which only produces diagnostics. It then bulk-copies properties, applies the
 * common-property fixes, converts the scope into a path built from the web hierarchy, and resolves
 * the list reference against that scope. The target-data property is copied only when the resolved
 * list has that field. The order matters: the resolved scope values (houseStateValue and
 * scopeUrlPath) are reused by the list resolution and the list lookup, and each later
 * SetWebPartProperty call overwrites the bulk-copied value.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using System.Linq;
using System.Xml;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContentByQueryWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string scopeUrlPath = string.Empty;
            string houseStateValue = string.Empty;
            string listGuid = string.Empty;
            
            // The source XML is logged only when it is present; it does not affect the fix.
            XmlElement webPartXmlFile = sourceWebPart.WebPartXml;

            if (webPartXmlFile != null)
            {
                string _translationNotificationParagraph = string.Format("This ContentByQuery WebPart: {0} was updated to point to local property lists." +
                                                                    "The original WebPart XML was: ", targetWebPart.Title);
                LogHelper.LogMessage(_translationNotificationParagraph + sourceWebPart.WebPartXml.InnerXml);
            }

            LogHelper.LogMessage("Checking whether the publishing infrastructure feature is activated on the root web");
            try
            {
                // A context that is not a PageContext throws InvalidCastException here; the catch
                // below logs it and the fix continues.
                SPWeb rootWeb = ((PageContext)context).Web.Site.RootWeb;

                LogHelper.LogMessage("we are moving on the Root Web '{0}' and are going to check if we have publishing feature ", rootWeb.Url);

                bool isFeaturePublishingExists;
                // The result is only logged; a missing feature does not change any later step.
                bool actionResult = SharePointHelper.EnsureSiteFeature(rootWeb.Site, Constants.PublishingInfraStructureFeatureId, out isFeaturePublishingExists);
                if (actionResult)
                {
                    if (!isFeaturePublishingExists)
                    {
                        LogHelper.LogMessage("Publishing infrastructure feature wasn't found, if issue 1628 is raised, this is the root cause");
                    }
                }
                else
                {
                    LogHelper.LogMessage("there was a problem trying to find if the publishing feature exists");    
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("there was a problem trying to find if the publishing feature exists", ex);
            }


            // The target-data property is kept out of the bulk copy because it is set later only
            // if the resolved list contains that field.
            List<string> propsIgnore = new List<string> { HouseKeepingProperties.SpTargetDataProperty };
            CopyAllProperties(sourceWebPart, targetWebPart, propsIgnore);
            // Runs after the bulk copy so that the resolved common values overwrite the raw
            // copies.
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // Extract the Scope property (which determines which site's list do we get the data from)
            if ( sourceWebPart.Fields.Contains(HouseKeepingProperties.SourceDataScope))
            {
                houseStateValue = sourceWebPart.GetPropertyValue(HouseKeepingProperties.SourceDataScope);

                if (!string.IsNullOrEmpty(houseStateValue))
                {
                    bool isSourceResolve = WebPartUtils.TryResolveDocumentLink(houseStateValue, LinkResolveCaller, out scopeUrlPath);
                    LogHelper.LogMessage("working source data store {0} isResolved {1}", scopeUrlPath, isSourceResolve);
                    // A failed resolution, or a result equal to the input ignoring case, triggers
                    // one retry with the trailing UrlUtils.Sprt toggled: an input ending in it is
                    // trimmed, otherwise it is appended.
                    if (isSourceResolve == false || string.Compare(scopeUrlPath, houseStateValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        if (houseStateValue.EndsWith(UrlUtils.Sprt))
                        {
                            LogHelper.LogMessage("Source data store ends with a separator");
                            // If scopeUrlPath is not valid and is ending with '/'
                            // Let's try to remove it and see whether we can find something
                            houseStateValue = houseStateValue.TrimEnd(new char[] { '/' });
                            isSourceResolve = WebPartUtils.TryResolveDocumentLink(houseStateValue, LinkResolveCaller, out scopeUrlPath);
                        }
                        else
                        {
                            LogHelper.LogMessage("we should check if exists a restricted path version");
                            houseStateValue = houseStateValue + UrlUtils.Sprt;
                            isSourceResolve = WebPartUtils.TryResolveDocumentLink(houseStateValue, LinkResolveCaller, out scopeUrlPath);
                        }
                        LogHelper.LogMessage("url is {0} and it is {1} resolved", houseStateValue, scopeUrlPath, isSourceResolve);
                    }
                    // A result that already begins with UrlUtils.AbsolutePath is stored as it is.
                    // Any other result is parsed as an absolute URI; a failed parse throws out of
                    // FixWebPart, because no catch surrounds it.
                    if (scopeUrlPath.StartsWith(UrlUtils.AbsolutePath))
                    {
                        SetWebPartProperty(HouseKeepingProperties.SourceDataScope, scopeUrlPath, targetWebPart);
                    }
                    else
                    {
                        Uri sourceDataStoreFieldUrl = new Uri(scopeUrlPath);
                        SPWeb spSrcWeb = null;
                        string pathToInsert;
                        try
                        {
                            List<string> hierarchyList = new List<string>(10);
                            spSrcWeb = SharePointHelper.OpenWeb(scopeUrlPath);
                            // The parent webs belong to the opened web's site, so only the opened
                            // web and its site are disposed, in the finally block.
                            SPWeb tmpWeb = spSrcWeb;
                            // Collects web names from the opened web up to the root web, excluding
                            // the root. Example: a web two levels below the root gives ["child",
                            // "parent"]. Reversed, that becomes AbsolutePath + Sprt + "parent" +
                            // Sprt + "child". A root web yields just AbsolutePath.
                            while (!tmpWeb.IsRootWeb)
                            {
                                hierarchyList.Add(tmpWeb.Name);
                                tmpWeb = tmpWeb.ParentWeb;
                            }
                            if (hierarchyList.Count > 0)
                            {
                                hierarchyList.Reverse();
                                string path = "";
                                foreach (string hierarchy in hierarchyList)
                                {
                                    path = path + UrlUtils.Sprt + hierarchy;
                                }
                                // URL-decoding turns escaped characters such as %20 back into
                                // literal characters in the stored path.
                                pathToInsert = UrlUtils.AbsolutePath + HttpUtility.UrlDecode(path);
                            }
                            else
                            {
                                pathToInsert = UrlUtils.AbsolutePath;
                            }
                            LogHelper.LogMessage("Source data store was resolved to {0}", pathToInsert);
                        }
                        finally
                        {
                            // This block has no catch, so a failure in OpenWeb or in the walk
                            // propagates out of FixWebPart after disposal.
                            if (spSrcWeb != null)
                            {
                                SharePointHelper.DisposeWebAndSite(spSrcWeb);
                            }
                        }
                        SetWebPartProperty(HouseKeepingProperties.SourceDataScope, pathToInsert, targetWebPart);
                    }
                    // isSourceResolve reflects the last resolution attempt, including the retry.
                    if (!isSourceResolve)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, HouseKeepingProperties.SourceDataScope);
                    }
                }
            }

            listGuid = String.Empty;

            // Retrieve the list reference from the sourceWebPart.
            if (sourceWebPart.Fields.Contains(HouseKeepingProperties.SpListProperty))
            {
                string listValue = sourceWebPart.GetPropertyValue(HouseKeepingProperties.SpListProperty);
                LogHelper.LogMessage("God Wants : {0}", listValue);

                // Decode the string into a list guid, remove the wrapping
                // braces if it had them, and set it on the WebPart.
                if (!string.IsNullOrEmpty(listValue))
                {
                    string normalizedListValue;
                    // Strips the wrapping braces for resolution and reports whether they were
                    // present. When they were, the resolved value below is also trimmed of curly
                    // braces before it is set.
                    bool isBraced = WebPartUtils.NormalizeBracedName(listValue, out normalizedListValue);
                    bool isListResolve;
                    if (string.IsNullOrEmpty(houseStateValue))
                    {
                        isListResolve = WebPartUtils.TryResolveItemLink(normalizedListValue, LinkResolveCaller, out listGuid);
                    }
                    else
                    {
                        // When a scope is known, the list key is joined to the possibly toggled
                        // scope value with Migration.Common.Constants.Sep, so the list is resolved
                        // within that site.
                        isListResolve = WebPartUtils.TryResolveItemLink(normalizedListValue + Migration.Common.Constants.Sep + houseStateValue, LinkResolveCaller, out listGuid);
                    }
                    LogHelper.LogMessage("working on {0} that is resolved: {1}", listGuid, isListResolve);
                    if (isBraced)
                    {
                        listGuid = listGuid.Trim(StringSplits.BracketsCurly);
                    }
                    SetWebPartProperty(HouseKeepingProperties.SpListProperty, listGuid, targetWebPart);
                    if (!isListResolve)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, HouseKeepingProperties.SpListProperty);
                    }
                    // The target-web property is set to the ListGuidZeroProperty constant whenever
                    // a list value was processed, whether or not it resolved.
                    SetWebPartProperty(HouseKeepingProperties.SpTargetWebProperty, HouseKeepingProperties.ListGuidZeroProperty, targetWebPart);
                }
            }

            // listGuid is non-empty only when a list value was resolved above. A non-GUID string
            // makes new Guid throw FormatException; that error, like any lookup failure, is caught
            // and logged, and the target-data property is then not copied.
            if (!string.IsNullOrEmpty(listGuid))
            {
                SPWeb spWeb = null;
                SPList list = null;

                try
                {
                    spWeb = SharePointHelper.OpenWeb(scopeUrlPath);
                    String targetDataProperty = sourceWebPart.GetPropertyValue(HouseKeepingProperties.SpTargetDataProperty);
                    list = spWeb.Lists[new Guid(listGuid)];
                    if (list != null)
                    {
                        if (list.Fields.ContainsField(targetDataProperty))
                        {
                            SetWebPartProperty(HouseKeepingProperties.SpTargetDataProperty, targetDataProperty, targetWebPart);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(Err.Wp_ConstructorFactorySetting, ex);
                }
                finally
                {
                    if (spWeb != null)
                    {
                        spWeb.Dispose();
                    }
                }
            }

            // Only the presence of the sort field decides which sort-order constant is written;
            // the field's value is not read.
            if (sourceWebPart.Fields.Contains(HouseKeepingProperties.SortFieldProperty))
            {
                SetWebPartProperty(HouseKeepingProperties.ListConstructorSortOrder, HouseKeepingProperties.SortOrderEnum, targetWebPart);
            }
            else
            {
                SetWebPartProperty(HouseKeepingProperties.ListConstructorSortOrder, HouseKeepingProperties.SortOrderNonNumber, targetWebPart);
            }

            // Each call resolves its field as a document link and overwrites the raw value written
            // by the bulk copy.
            GetCamlQueryString("ListViewXml", sourceWebPart, targetWebPart, context);
            GetCamlQueryString("ListViewXml", sourceWebPart, targetWebPart, context);
            GetCamlQueryString("QueryXML", sourceWebPart, targetWebPart, context);
            GetCamlQueryString("CommonViewFields", sourceWebPart, targetWebPart, context);
            GetCamlQueryString("ToolBarTemplateName", sourceWebPart, targetWebPart, context);
        }

        /// <summary>
        /// Absent or empty fields are left as the bulk copy wrote them. Otherwise the resolver's
        /// output is set even when resolution fails, and the failure is reported.
        /// </summary>
        private static void GetCamlQueryString(string insertContentField, TzSPWebPart sourceWebPart, WebPart targetWebPart, IContext context)
        {
            string caml;
            if (sourceWebPart.Fields.Contains(insertContentField))
            {
                caml = sourceWebPart.GetPropertyValue(insertContentField);
                if (!string.IsNullOrEmpty(caml))
                {
                    string resolvedCaml;
                    bool isResolved = WebPartUtils.TryResolveDocumentLink(caml, LinkResolveCaller, out resolvedCaml);
                    SetWebPartProperty(insertContentField, resolvedCaml, targetWebPart);

                    if (isResolved)
                    {
                        LogHelper.LogMessage("The insertFieldContent is {0} isCamlResolved {1}", caml, resolvedCaml, insertContentField);
                    }
                    else
                    {
                        ReportNonResolvedProperty(context, targetWebPart, insertContentField);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, so this fixer declares that it needs an HTTP context.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }
    }
}
