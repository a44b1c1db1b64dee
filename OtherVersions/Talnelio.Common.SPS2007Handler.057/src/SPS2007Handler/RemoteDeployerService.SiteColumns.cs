/*
 * Site columns are moved between SharePoint sites as SPFieldData records, and web parts on
 * migrated pages are patched up, all exposed as WCF operations. GetSiteColumns reads the columns a
 * site can see, including those inherited from parent sites. GetSiteColumnsToAdd then compares
 * incoming columns with the target site and each of its parents, renames clashing ones and records
 * each rename in the instance list renamedSiteCols. GetRenamedColumnsInfo returns that list, so it
 * reflects only the most recent GetSiteColumnsToAdd call on this instance. CreateSiteColumns adds
 * the surviving columns, numbering internal names that are already taken, and returns the data of
 * what it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Web.Security;
using System.Xml;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.Office.InfoPath.Server;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.Global;
using Talnelio.Common.SPS2007Handler.Navigation;
using System.Web.UI;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007Handler.WebParts;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2016Handler.JavaScript;
using Talnelio.Common;

// ReSharper disable InconsistentNaming

namespace Talnelio.Common.SPS2007Handler

{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// For each source web part that has a counterpart in addedWebParts and a non-empty Fixer
        /// id in its mapping, the registered fixer's PostFixWebPartProperties is run against the
        /// pair. An exception from one fixer is logged with the page URL and fixer id, and the loop
        /// goes on to the next part.
        /// </summary>
        private static void FixWebParts(IEnumerable<TzSPWebPart> webParts,
            WebParts.PageContext context, SPFile page, Dictionary<Talnelio.Common.SPS2003Handler.TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart> addedWebParts)
        {
            // A null or empty map means nothing was added to the page, so there is nothing to pair
            // with and no fixer runs.
            if (addedWebParts == null || addedWebParts.Count <= 0)
                return;

            foreach (var webPart in webParts)
            {
                System.Web.UI.WebControls.WebParts.WebPart otherWebPart;
                // Source parts that did not produce a web part on the page are skipped.
                if (!addedWebParts.TryGetValue(webPart, out otherWebPart))
                    continue;

                var fixerId = webPart.Mapping.Fixer;

                if (string.IsNullOrEmpty(fixerId))
                    continue;

                try
                {
                    LogHelper.LogInfo(Resources.InvokingRestorePropertiesOn, otherWebPart.Title, fixerId);
                    // An unknown fixer id yields null here; the part is then left as is after the
                    // info log above.
                    var fixer = FixerRegistry.GetFixer(fixerId);
                    if (fixer != null)
                        fixer.PostFixWebPartProperties(context, webPart, otherWebPart);
                }
                catch (Exception err)
                {
                    Log.WriteLine(LogLevel.Error, Resources.RestoreWebPartPropertiesFailed, Resources.RestoreProperties, otherWebPart.Title, page.Url, fixerId, err);
                }
            }
        }

        /// <summary>
        /// Deletes the web parts on a page that SharePointUtils.DeleteFilteredWebParts selects,
        /// using the shared personalization scope. The result is true even when the page is null or
        /// missing. It is false only when an exception was caught, in which case it is logged
        /// rather than thrown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RemoveExistingWebParts(string siteUrl, string pageUrl)
        {
            LogHelper.LogInfo(Resources.RemoveExistingWebPart, pageUrl);
            try
            {
                using (SPWeb web = SharePointUtils.OpenWebByUrl(siteUrl))
                {
                    SPFile webPage = web.GetFile(pageUrl);
                    if (webPage != null)
                        if (webPage.Exists)
                        {
                            using (SPLimitedWebPartManager limitedWebPartManager =
                                web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared))
                            {
                                try
                                {
                                    SharePointUtils.DeleteFilteredWebParts(limitedWebPartManager);
                                    web.Update();
                                }
                                finally
                                {
                                    // The manager's own Web is disposed here whether or not the
                                    // delete or the update succeeded.
                                    limitedWebPartManager.Web.Dispose();
                                }
                            }
                        }
                }
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(Resources.RemoveExistingWebPartFailed, pageUrl, exp);
            }

            return false;
        }

        /// <summary>
        /// Returns false for a null or empty id and for an id with no registered fixer; otherwise
        /// it returns the fixer's own flag.
        /// </summary>
        private static bool RequiresHttpContext(string fixerId)
        {
            IFullWebPartFixer fixer = null;
            var noEmpty = !String.IsNullOrEmpty(fixerId);
            if (noEmpty) fixer = FixerRegistry.GetFixer(fixerId);

            return (fixer != null) && fixer.RequiresHttpContext;
        }

        /// <summary>
        /// Same lookup as RequiresHttpContext; a missing or unknown fixer id counts as not needing
        /// browser information.
        /// </summary>
        private static bool RequiresBrowserInformation(string fixerId)
        {
            IFullWebPartFixer fixer = null;
            var noEmpty = !String.IsNullOrEmpty(fixerId);
            if (noEmpty) fixer = FixerRegistry.GetFixer(fixerId);

            return (fixer != null) && fixer.RequiresBrowserInformation;
        }

        #region IRemoteDeployer Members

        /// <summary>
        /// Returns the site's AvailableFields, which include columns from parent sites, as
        /// SPFieldData. Unlike the other operations here, any failure is logged and yields an empty
        /// array instead of a fault, so callers cannot tell an error from a site with no columns.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumns(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                // An empty URL is turned into an exception so that it ends up in the same
                // log-and-return-empty path.
                if (String.IsNullOrEmpty(siteUrl)) throw new ArgumentOutOfRangeException(Resources.IllegalSiteCollectionUrlPassedAsArgument);
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                    throw new NullReferenceException(String.Format(Resources.RequestedSiteNotFoundUrl, siteUrl));
                return DataUtils.CreateSPFieldDatasFromSPFields(web.AvailableFields).ToArray();
            }
            catch (Exception err)
            {
                LogHelper.LogInfo(Resources.GetSiteCollectionColumnsServiceFailed, siteUrl, err);
                return new SPFieldData[0];
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns a copy of the renames recorded by the last GetSiteColumnsToAdd call, or an empty
        /// array if that list was never built.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RenamedSiteCol[] GetRenamedColumnsInfo()
        {
            return renamedSiteCols != null ? renamedSiteCols.ToArray() : new RenamedSiteCol[0];
        }

        /// <summary>
        /// Filters and rewrites the requested columns against the target site and every ancestor. A
        /// column whose internal name exists with the same type and title is dropped. Otherwise a
        /// clash causes a rename, where a matching title gets a numeric suffix. Its DisplayName,
        /// StaticName and Name are rewritten to that title and the rename is recorded. Columns with
        /// no clash pass through unchanged. Any failure is logged and rethrown as a FaultException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumnsToAdd(string siteUrl, SPFieldData[] siteColumns)
        {
            SPFieldData[] fieldDatasToAdd;

            var globalIndex = 0;
            SPFieldData siteColumnToAdd;
            RenamedSiteCol renamedSiteCol;
            SPWeb tempWeb;

            SPWeb web = null;
            try
            {
                if (String.IsNullOrEmpty(siteUrl)) throw new ArgumentOutOfRangeException(Resources.IllegalSiteCollectionUrlPassedAsArgument);
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                    throw new NullReferenceException(String.Format(Resources.RequestedSiteNotFoundUrl, siteUrl));
                var siteColumnsWhichNeedToBeCreated = new List<SPFieldData>();
                // The rename list is rebuilt on every call, so suffix numbering and
                // GetRenamedColumnsInfo only see this call's renames.
                renamedSiteCols = new List<RenamedSiteCol>();
                while (globalIndex < siteColumns.Length)
                {
                    var tmp = false;
                    siteColumnToAdd = siteColumns[globalIndex];
                    renamedSiteCol = new RenamedSiteCol();
                    // Each column is checked starting at the target site and then up the parent
                    // chain, using its possibly already renamed internal name.
                    tempWeb = web;
                    do
                    {
                        if (tempWeb.Fields.ContainsField(siteColumnToAdd.InternalName))
                        {
                            XmlDocument newSiteColXml;
                            SPField existingField;
                            // If lookup by internal name throws, GetField is tried with the same
                            // name, which also matches by title.
                            try { existingField = tempWeb.Fields.GetFieldByInternalName(siteColumnToAdd.InternalName); }
                            catch { existingField = tempWeb.Fields.GetField(siteColumnToAdd.InternalName); }
                            newSiteColXml = new XmlDocument();
                            newSiteColXml.LoadXml(siteColumnToAdd.SchemaXml);

                            // The incoming schema must have a Type attribute on its root element;
                            // if it is missing, the resulting exception ends the whole call as a
                            // fault.
                            if (existingField.TypeAsString.Equals(newSiteColXml.DocumentElement.Attributes["Type"].Value))
                            {
                                if (existingField.Title.Equals(siteColumnToAdd.Title))
                                {
                                    tmp = true;
                                    // The break leaves the walk up the parent chain, and tmp keeps
                                    // this column out of the result.
                                    if (tmp) break;
                                }
                            }

                            foreach (var col in renamedSiteCols)
                            {
                                if (col.OldName.Equals(siteColumnToAdd.InternalName))
                                {
                                    //On the second and consquent runs ignore the column if it's name has been changed in the renamed list and the new type is the same.
                                    if (existingField.TypeAsString.Equals(col.DataType))
                                    {
                                        // This break ends only the scan of renamedSiteCols; tmp
                                        // stays true, so the column is still left out of the
                                        // result even though the code below runs.
                                        tmp = true;
                                        if (tmp) break;
                                    }
                                }
                            }

                            // The old internal name is captured before Title and InternalName are
                            // overwritten below.
                            renamedSiteCol.OldName = siteColumnToAdd.InternalName;

                            // Suffixes are appended to the already changed title, not the
                            // original. For example, "Status" becomes "Status1"; if "Status1" is
                            // already a recorded new name, it becomes "Status12". Only names
                            // recorded in renamedSiteCols are checked, not the site's fields.
                            if (existingField.Title.Equals(siteColumnToAdd.Title))
                            {
                                int indexNumber = 0;
                                do
                                {
                                    indexNumber = indexNumber + 1;
                                    siteColumnToAdd.Title = siteColumnToAdd.Title + indexNumber.ToString();

                                } while (IsNewNameTaken(siteColumnToAdd.Title));

                            }

                            renamedSiteCol.NewName = siteColumnToAdd.Title;
                            renamedSiteCol.DataType = siteColumnToAdd.TypeAsString;
                            renamedSiteCols.Add(renamedSiteCol);

                            // DisplayName must be present on the schema root; StaticName and Name
                            // are optional and are only rewritten if they exist.
                            newSiteColXml.DocumentElement.Attributes["DisplayName"].Value = siteColumnToAdd.Title;

                            
                            if (newSiteColXml.DocumentElement.Attributes["StaticName"] != null)
                            {
                                newSiteColXml.DocumentElement.Attributes["StaticName"].Value = siteColumnToAdd.Title;
                            }
                            if (newSiteColXml.DocumentElement.Attributes["Name"] != null)
                            {
                                newSiteColXml.DocumentElement.Attributes["Name"].Value = siteColumnToAdd.Title;
                            }
                            // The internal name is set to the new title, so the parent-site checks
                            // that follow test the renamed column.
                            siteColumnToAdd.InternalName = siteColumnToAdd.Title;
                            siteColumnToAdd.SchemaXml = newSiteColXml.InnerXml;
                        }
                        // The walk stops at the root site, whose ParentWeb is null.
                        if (tempWeb.ParentWeb == null)
                        {
                            break;
                        }

                        tempWeb = tempWeb.ParentWeb;
                    } while (tempWeb != null);

                    if (!tmp)
                        siteColumnsWhichNeedToBeCreated.Add(siteColumnToAdd);
                    globalIndex = globalIndex + 1;
                }
                fieldDatasToAdd = siteColumnsWhichNeedToBeCreated.ToArray();

            }
            catch (Exception error)
            {
                LogHelper.LogInfo(Resources.GetSiteCollectionColumnsService_RenamedFailed, siteUrl, error);
                // The fault carries the exception details to the WCF caller; the finally block
                // still disposes the opened site.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return fieldDatasToAdd;
        }

        /// <summary>
        /// Compares the candidate only with the NewName values recorded so far in this call, using
        /// case-sensitive ordinal equality.
        /// </summary>
        private bool IsNewNameTaken(string newName)
        {
            foreach (var col in renamedSiteCols)
            {
                if (col.NewName.Equals(newName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks from the given site up through its parents. It returns true as soon as a site has
        /// a field with this internal name whose title is exactly the same string. A field with the
        /// name but a different title does not count. Any exception is logged, with the site URL
        /// when one is at hand, and reported as false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckFieldNameExistsInCurrentAndParentSite(SPWeb web, string fieldName)
        {
            string displayName;
            try
            {
                if (web.Fields.ContainsField(fieldName))
                {
                    displayName = web.Fields.GetFieldByInternalName(fieldName).Title;

                    if (displayName.Equals(fieldName))
                    {
                        LogHelper.LogAtLevel(LogLevel.Debug, Resources.FieldsAlreadyExists, fieldName, web.Url);
                        return true;
                    }
                }
                // The recursion ends when the root site's ParentWeb is null.
                web = web.ParentWeb;

                if (web != null)
                {
                    return CheckFieldNameExistsInCurrentAndParentSite(web, fieldName);
                }
            }
            catch (Exception error)
            {
                if (web != null)
                {
                    LogHelper.LogInfo(Resources.CheckFieldNameExistsInCurrentAndParentSite_RenamedFailed, fieldName, web.Url, error);
                }
                else
                {
                    LogHelper.LogInfo(Resources.CheckFieldNameExistsInCurrentAndParentSite_RenamedFailed_LastCondition, fieldName, error);
                }
            }
            return false;
        }


        /// <summary>
        /// Adds each requested column to the site opened at siteUrl and returns SPFieldData read
        /// back from each field it created. Columns of type Extentions.SPGuid are skipped, and so
        /// are columns that CheckFieldNameExistsInCurrentAndParentSite already finds. A failure on
        /// one column is logged and the loop moves on. Only failures outside the per-column work
        /// become a FaultException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] CreateSiteColumns(string siteUrl, SPFieldData[] siteColumnsToAdd)
        {
            SPFieldData[] fieldDatasToRecreate;

            var globalIndex = 0;
            SPFieldData siteColumnToAdd;
            SPWeb tempWeb;
            List<SPFieldData> currentSiteColumns = null;
            var newSiteColName = String.Empty;

            SPWeb web = null;
            try
            {
                var site = new SPSite(siteUrl);
                using (site)
                {
                    tempWeb = web = site.OpenWeb();
                    using (tempWeb)
                    {
                        if (web == null)
                            throw new NullReferenceException(String.Format(Resources.RequestedSiteNotFoundUrl, siteUrl));
                        // Capacity is the request size, but only columns that were actually
                        // created are added.
                        currentSiteColumns = new List<SPFieldData>(siteColumnsToAdd.Length);
                        while (globalIndex < siteColumnsToAdd.Length)
                        {
                            siteColumnToAdd = siteColumnsToAdd[globalIndex];
                            // Cleared for every column so that a failed add leaves it empty and
                            // the update block below is skipped.
                            newSiteColName = String.Empty;
                            LogHelper.LogInfo(Resources.TryingToCreateNewSiteColumn, siteColumnToAdd.Title, siteUrl);
                            try
                            {
                                if (!siteColumnToAdd.TypeAsString.Equals(Extentions.SPGuid)
                                    && !CheckFieldNameExistsInCurrentAndParentSite(web, siteColumnToAdd.InternalName))
                                {
                                    var schemaXml = new XmlDocument();
                                    schemaXml.LoadXml(siteColumnToAdd.SchemaXml);
                                    if (schemaXml.DocumentElement != null)
                                    {
                                        // The Group attribute is dropped from the schema before
                                        // the field is added.
                                        schemaXml.DocumentElement.RemoveAttribute("Group");

                                        try
                                        {
                                            // A name taken anywhere in the site's available fields
                                            // gets the first free numeric suffix. For example,
                                            // with "Region" and "Region1" taken, i goes 1, 2 and
                                            // stops with Name set to "Region2".
                                            if (web.AvailableFields.ContainsField(siteColumnToAdd.InternalName))
                                            {
                                                var i = 0;
                                                var s = true;
                                                var newSchemaXml = String.Empty;
                                                while (s)
                                                {
                                                    i++;
                                                    var suffix = siteColumnToAdd.InternalName + i.ToString();
                                                    if (!web.AvailableFields.ContainsField(suffix))
                                                    {
                                                        s = false;
                                                    }
                                                    // Each pass replaces Name in the unmodified
                                                    // schemaXml, so only the last, free suffix ends up
                                                    // in newSchemaXml.
                                                    newSchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(schemaXml.InnerXml, "Name", suffix);
                                                }
                                                // AddFieldAsXml returns the internal name SharePoint
                                                // assigned, which is used below to fetch the new
                                                // field.
                                                newSiteColName = web.Fields.AddFieldAsXml(newSchemaXml);
                                                siteColumnToAdd.SchemaXml = newSchemaXml;
                                            }
                                            else
                                                newSiteColName = web.Fields.AddFieldAsXml(schemaXml.InnerXml);
                                        }
                                        catch (Exception)
                                        {
                                            try
                                            {
                                                LogHelper.LogInfo(Resources.CreateSiteColumnFailed, siteColumnToAdd.Title, siteColumnToAdd.TypeAsString,
                                                    siteColumnToAdd.Hidden, siteColumnToAdd.Sealed, siteColumnToAdd.ReadOnlyField, siteUrl);
                                                // The retry drops ShowInNewForm and uses schemaXml,
                                                // which still carries the unsuffixed name. A second
                                                // failure is only logged, leaving newSiteColName
                                                // empty.
                                                schemaXml.DocumentElement.RemoveAttribute("ShowInNewForm");
                                                newSiteColName = web.Fields.AddFieldAsXml(schemaXml.InnerXml);
                                                LogHelper.LogInfo(Resources.NotLookupCompensatingAndTryingToAddFieldRegardless, siteColumnToAdd.Title);
                                            }
                                            catch (Exception e)
                                            {
                                                LogHelper.LogInfo(Resources.CreateSiteColumnFailed, siteColumnToAdd.Title,
                                                    siteColumnToAdd.TypeAsString, siteColumnToAdd.Hidden,
                                                    siteColumnToAdd.Sealed,
                                                    siteColumnToAdd.ReadOnlyField, siteUrl, e);
                                            }
                                        }
                                    }

                                    // Reached only when one of the adds returned a name.
                                    if (!newSiteColName.Equals(String.Empty))
                                    {
                                        var newSiteCol = web.Fields.GetFieldByInternalName(newSiteColName);
                                        try
                                        {
                                            // The data object takes the name SharePoint assigned
                                            // before its values are copied onto the new field.
                                            siteColumnToAdd.InternalName = newSiteCol.InternalName;
                                            DataUtils.UpdateSPFieldFromSPFieldData(newSiteCol, siteColumnToAdd);
                                            newSiteCol.Update();
                                        }
                                        catch (Exception err)
                                        {
                                            LogHelper.LogInfo(Resources.UpdateSPFieldFromSPFieldDataFailed, newSiteColName, err);
                                        }
                                        // Sealed is applied in a separate update on a freshly
                                        // fetched field when it still differs, and a failure there
                                        // is only logged.
                                        if (newSiteCol.Sealed != siteColumnToAdd.Sealed)
                                        {
                                            newSiteCol = web.Fields.GetFieldByInternalName(newSiteColName);
                                            try
                                            {
                                                newSiteCol.Sealed = siteColumnToAdd.Sealed;
                                                newSiteCol.Update();
                                            }
                                            catch (Exception err)
                                            {
                                                LogHelper.LogInfo(Resources.UpdateSPFieldFromSPFieldDataFailed, newSiteColName, err);
                                                // We need to keep silent this exception since it will interrupt the proccess
                                            }
                                        }

                                        LogHelper.LogInfo(Resources.NewSiteColumnCreated, newSiteCol.Type);
                                        // The returned entry is read back from the created field,
                                        // so it reflects what SharePoint stored rather than the
                                        // requested data.
                                        currentSiteColumns.Add(DataUtils.CreateSPFieldDataFromSPField(newSiteCol));
                                        LogHelper.LogInfo(Resources.FieldAlreadyExistsDuplicate, siteColumnToAdd.Title);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                LogHelper.LogInfo(Resources.CreateSiteColumnFailed, siteColumnToAdd.Title, siteColumnToAdd.TypeAsString,
                                    siteColumnToAdd.Hidden, siteColumnToAdd.Sealed, siteColumnToAdd.ReadOnlyField, siteUrl, error);
                            }

                            globalIndex++;
                        }
                        fieldDatasToRecreate = currentSiteColumns.ToArray();
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.LogInfo(Resources.CreateSiteCollectionColumnsServiceFailed, siteUrl, err);
                // Reached for failures such as opening the site; per-column errors never get here.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(err), err.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
                currentSiteColumns = null;
            }
            return fieldDatasToRecreate;
        }

        /// <summary>
        /// Returns the site's AvailableContentTypes, converted by ContentTypeUtils, for the URL in
        /// the request; failures are logged and rethrown as a FaultException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
        {
            GetContentTypesResponse spContentTypes = null, tempSPContentTypes = null;
            SPWeb web = null;

            try
            {
                if (string.IsNullOrEmpty(request.Url)) throw new ArgumentOutOfRangeException(Resources.IllegalSiteCollectionUrlPassedAsArgument);
                web = SharePointUtils.OpenWebByUrl(request.Url);
                if (web == null)
                    throw new InvalidOperationException(string.Format(Resources.RequestedSiteNotFoundUrl, request.Url));
                LogHelper.LogInfo(Resources.GatheringContentTypes, request.Url);
                spContentTypes = new GetContentTypesResponse
                {
                    ContentTypes =
                        ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes)
                };
                LogHelper.LogInfo(Resources.ProcessingOfHiddenAndSealedContentTypesRequired, request.Url);
                // The finally block nulls spContentTypes, so the result is returned through this
                // second reference.
                tempSPContentTypes = spContentTypes;
            }
            catch (Exception error)
            {
                LogHelper.LogInfo(Resources.GetSiteContentTypesServiceFailed, request.Url, error);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            }
            finally
            {
                // Runs on both success and failure, so the opened site is released before the
                // response or the fault goes out.
                SharePointUtils.DisposeWebAndSite(web);
                spContentTypes = null;
            }
            return tempSPContentTypes;
        }

        #endregion // IRemoteDeployer Members
    }
}
