/*
 * Adds to the partial RemoteDeployerService the service operations that read, compare and create
 * site columns on a SharePoint site, read its content types, clear custom web parts from a page
 * and run web part fixers. Columns flow in stages: GetSiteColumns reads them from a site,
 * GetSiteColumnsToAdd checks them against a target site and its parent sites, renaming clashes and
 * recording each rename in the instance field renamedSiteCols, and CreateSiteColumns adds an array
 * of the same kind to a site. GetRenamedColumnsInfo and IsNewNameTaken read renamedSiteCols, so
 * they only see renames after GetSiteColumnsToAdd has run on the same instance. Failures are
 * reported differently by operation: GetSiteColumns returns an empty array, RemoveExistingWebParts
 * returns false, and the other column and content type operations log the error and throw
 * FaultException<ExceptionDetail>.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.AccessServices;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.PackageObjectInterfaces;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.Extractors;
using Talnelio.Common.SPS2007Handler.Sites;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.GeneralLicenseService.ServiceReference;
using Talnelio.Common.License;
using Talnelio.Common.Net3;
using Talnelio.Common.SPS2003Handler.WorkflowNamedServices;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Arguments;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.Navigation;
using Talnelio.Common.SPS2007Handler.Sites.Builder;
using Talnelio.Common.SPS2007Handler.SourceXmlGenerators;
using Talnelio.Common.SPS2007Handler.WebParts;
using Talnelio.Common.SPS2007RH.Utils;
using Talnelio.Common.SPS2010RH.SvcImp;
using Talnelio.Common.SPOMigration.ServiceReference;
using Talnelio.Common.SPOMigration.Contracts;
using System.ServiceModel;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2007RH.Logging;
using Microsoft.SharePoint.Fields;
using Talnelio.Common.SPS2007RH.LinkResolver;


namespace Talnelio.Common.SPS2007Handler
{
    #region RemoteDeployerService class

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Runs the post-fix step of each web part's configured fixer against the built control
        /// that webPartMap pairs with it. sPFile is only used to name the page in error logs.
        /// </summary>
        private static void FixWebPartProperties(IEnumerable<TzSPWebPart> webParts, PageContext context, SPFile sPFile, Dictionary<TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart> webPartMap)
        {
            // With no built controls there is nothing to fix, so the method returns before
            // webParts is read.
            if (null == webPartMap || webPartMap.Count <= 0)
            {
                return;
            }

            foreach (TzSPWebPart webPart in webParts)
            {
                System.Web.UI.WebControls.WebParts.WebPart target;
                // Web parts that have no built control in the map are skipped.
                if (!webPartMap.TryGetValue(webPart, out target))
                {
                    continue;
                }

                // The fixer is chosen per web part by the name in its mapping; parts with no fixer
                // name are left as built.
                string strFixerName = webPart.Mapping.Fixer;
                if (String.IsNullOrEmpty(strFixerName))
                {
                    continue;
                }

                // The try sits inside the loop, so a failing fixer is logged with the page URL and
                // the remaining web parts are still fixed.
                try
                {
                    LogHelper.WriteInfoLog("Attempting to fix webpart '{0}' with '{1}'", target.Title, strFixerName);

                    IFullWebPartFixer fixer = WebPartUtilities.GetWebPartFixer(strFixerName);
                    // An unknown fixer name gives null here, and the web part is left unchanged
                    // without an error.
                    if (null != fixer)
                    {
                        fixer.PostFixWebPartProperties(context, webPart, target);
                    }
                }
                catch (Exception ex)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Error, "Error", "Failed fixing webpart '{0}' on page '{1}' (fixer='{2}' error='{3}')", target.Title, sPFile.Url, strFixerName, ex);
                }
            }
        }
        /// <summary>
        /// Deletes the custom web parts from one page and returns true, including when the page
        /// does not exist; any exception is logged and gives false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RemoveExistingWebParts(string siteUrl, string pageUrl)
        {
            LogHelper.WriteInfoLog("RemoveExistingWebParts Started on page '{0}' ...", pageUrl);
            try
            {
                using (SPWeb targetSPWeb = SharePointUtils.OpenWeb(siteUrl))
                {
                    SPFile targetSPFile;
                    if (null != (targetSPFile = targetSPWeb.GetFile(pageUrl)) && targetSPFile.Exists)
                    {
                        // Shared scope makes the manager work on the web parts shared by all users
                        // rather than one user's personalized view.
                        using (SPLimitedWebPartManager targetSPLWPManager = targetSPWeb.GetLimitedWebPartManager(pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
                        {
                            try
                            {
                                SharePointUtils.DeleteCustomWebParts(targetSPLWPManager);
                                targetSPWeb.Update();
                            }
                            finally
                            {
                                // The manager's Web is disposed here, separately from targetSPWeb,
                                // which the outer using disposes.
                                targetSPLWPManager.Web.Dispose();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("RemoveExistingWebParts: Error removing webparts from page '{0}'.  Error: {1}", pageUrl, ex);
            }
            return false;
        }

        /// <summary>
        /// Returns false when the name is empty or no fixer is found for it, using the same lookup
        /// as FixWebPartProperties.
        /// </summary>
        private static bool FixerRequiresHttpContext(string webPartFixerName)
        {
            IFullWebPartFixer fixer = null;
            if (!String.IsNullOrEmpty(webPartFixerName) && null != (fixer = WebPartUtilities.GetWebPartFixer(webPartFixerName)))
            {
                return fixer.RequiresHttpContext;
            }
            return false;
        }

        /// <summary>
        /// Same lookup as FixerRequiresHttpContext; an empty name or unknown fixer gives false.
        /// </summary>
        private static bool FixerRequiresBrowserInformation(string webPartFixerName)
        {
            IFullWebPartFixer fixer = null;
            if (!String.IsNullOrEmpty(webPartFixerName) && null != (fixer = WebPartUtilities.GetWebPartFixer(webPartFixerName)))
            {
                return fixer.RequiresBrowserInformation;
            }
            return false;
        }

        /// <summary>
        /// Returns every column available to the site, which through AvailableFields includes
        /// columns inherited from parent sites.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumns(String siteUrl)
        {

            SPWeb web = null;
            try
            {
                // These throws land in the catch below, so an empty URL or a site that cannot be
                // opened gives the caller an empty array, not a fault.
                if (String.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }

                web = SharePointUtils.OpenWeb(siteUrl);
                if (null == web)
                {
                    throw new NullReferenceException(String.Format(Strings.RemoteDeployer_ObjectSiteWasNotFound_Format, siteUrl));
                }

                return DataUtils.CreateSPFieldDatasFromSPFields(web.AvailableFields).ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in remote method 'GetSiteColumns' SiteUrl:'{0}'.  Error: {1}", siteUrl, ex);
                return Collection.EmptyArray<SPFieldData>.Instance;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RenamedSiteCol[] GetRenamedColumnsInfo()
        {
            // Copies the renames recorded by the latest GetSiteColumnsToAdd call on this instance;
            // before any call the list is null and an empty array is returned.
            return (null != renamedSiteCols) ? renamedSiteCols.ToArray() : new RenamedSiteCol[0];
        }

        /// <summary>
        /// Filters the source columns down to those the target site still needs, renaming any whose
        /// name clashes with an existing column in the site or one of its parents. Columns found as
        /// an exact match (same type and title) are dropped; all others are returned, possibly
        /// renamed, and each rename is recorded in renamedSiteCols.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumnsToAdd(String siteUrl, SPFieldData[] siteColumns)
        {

            SPWeb web = null;
            try
            {
                if (String.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }

                web = SharePointUtils.OpenWeb(siteUrl);
                if (null == web)
                {
                    throw new NullReferenceException(String.Format(Strings.RemoteDeployer_ObjectSiteWasNotFound_Format, siteUrl));
                }

                List<SPFieldData> targetSiteCols = new List<SPFieldData>(0);
                // The rename list is reset on each call, so GetRenamedColumnsInfo only reports the
                // latest comparison.
                renamedSiteCols = new List<RenamedSiteCol>();
                SPFieldData[] sourceSiteCols = siteColumns;

                int i = 0;
                while (i < sourceSiteCols.Length)
                {
                    var col = sourceSiteCols[i];
                    var renamedFId = new RenamedSiteCol();
                    bool bExists = false;
                    var currentSite = web;
                    // Walks from the target site up through each ParentWeb until the root's null
                    // parent, testing the column at every level.
                    do
                    {
                        if (currentSite.Fields.ContainsField(col.InternalName))
                        {
                            SPField exsitingField;
                            try
                            {
                                exsitingField = currentSite.Fields.GetFieldByInternalName(col.InternalName);
                            }
                            catch
                            {
                                // If the lookup by internal name throws, the column is fetched
                                // with GetField using the same name instead.
                                exsitingField = currentSite.Fields.GetField(col.InternalName);
                            }

                            XmlDocument schemaDoc = new XmlDocument();
                            schemaDoc.LoadXml(col.SchemaXml);
                            // Compares the existing field's type with the Type attribute of the
                            // source column's schema.
                            if (exsitingField.TypeAsString.Equals(schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_Type].Value))
                            {
                                if (exsitingField.Title.Equals(col.Title))
                                {
                                    // Same type and same title count as the column already being
                                    // there; the break leaves the parent walk, so no rename is
                                    // recorded.
                                    bExists = true;
                                    if (bExists)
                                    {
                                        break;
                                    }
                                }
                            }
                            // A column renamed earlier in this call under the same old name and
                            // with the existing field's type also counts as present.
                            foreach (var deletedField in renamedSiteCols)
                            {
                                if (deletedField.OldName.Equals(col.InternalName))
                                {
                                    if (exsitingField.TypeAsString.Equals(deletedField.DataType))
                                    {
                                        bExists = true;
                                        
                                        // This break ends only the foreach; the rename steps below
                                        // still run for this level, while bExists keeps the column
                                        // out of the result.
                                        break;
                                    }
                                }
                            }

                            renamedFId.OldName = col.InternalName;
                            if (exsitingField.Title.Equals(col.Title))
                            {
                                // A matching title gets a number appended, and the result is
                                // tested against the new names already recorded. Suffixes
                                // accumulate: for a title of Status the first try is Status1, and
                                // if that name is taken the next is Status12, then Status123.
                                int fieldNum = 0;
                                // The loop body always runs at least once, since found starts
                                // true. Later passes test the column's suffixed title against new
                                // names already recorded for earlier columns.
                                for (bool found = true; found; found = IsNewNameTaken(col.Title))
                                {
                                    ++fieldNum;
                                    col.Title = col.Title + fieldNum.ToString();
                                }
                            }
                            // When the titles differ the column keeps its title, but a rename
                            // entry is still recorded with the same old and new name.
                            renamedFId.NewName = col.Title;
                            
                            renamedFId.DataType = col.TypeAsString;
                            renamedSiteCols.Add(renamedFId);
                            

                            // Name, and DisplayName and StaticName where present, are all set to
                            // the new title in the schema.
                            schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_Name].Value = col.Title;
                            if (schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_DisplayName] != null)
                            {
                                schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_DisplayName].Value = col.Title;
                            }
   

                            if (schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_StaticName] != null)
                                schemaDoc.DocumentElement.Attributes[Strings.SchemaXml_Attr_StaticName].Value = col.Title;

                            // The internal name becomes the title, so the parent levels still to
                            // be walked test the column under its new name.
                            col.InternalName = col.Title;
                            col.SchemaXml = schemaDoc.InnerXml;
                        }
                        currentSite = currentSite.ParentWeb;
                    } while (currentSite != null);
                    // Columns not found at any level, and clashing columns not marked as present,
                    // go into the result.
                    if (!bExists)
                    {
                        targetSiteCols.Add(col);
                    }
                    i++;
                }

                siteColumns = targetSiteCols.ToArray();

            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in remote method 'GetSiteColumnsToAdd' SiteUrl:'{0}'.  Error: {1}", siteUrl, ex);
                // Any error, including a null siteColumns array or schema XML that fails to parse,
                // is logged and returned to the caller as a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
            return siteColumns;
        }

        /// <summary>
        /// Tests a proposed name against the new names recorded so far with an ordinal,
        /// case-sensitive comparison. renamedSiteCols must already be set, which
        /// GetSiteColumnsToAdd does before calling this.
        /// </summary>
        private bool IsNewNameTaken(string fieldName)
        {
            foreach (var rSite in renamedSiteCols)
            {
                if (rSite.NewName.Equals(fieldName))
                {
                    return true;
                }
                
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the site or one of its parents has a field found by this internal
        /// name whose title is the same string, so a field that matches by internal name but has
        /// another title does not count.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckFieldNameExistsInCurrentAndParentSite(SPWeb web, string fieldName)
        {
            var bExists = false;
            try
            {
                var currentSP = web;
                do
                {
                    if (currentSP.Fields.ContainsField(fieldName))
                    {
                        // GetFieldByInternalName can throw when ContainsField matched the name
                        // some other way; the catch below then logs it and the method returns
                        // false.
                        if (currentSP.Fields.GetFieldByInternalName(fieldName).Title.Equals(fieldName))
                        {
                            LogHelper.WriteLevelLog(LogLevel.Verbose, Strings.FieldNameExists, fieldName, currentSP.Url);
                            bExists = true;
                            break;
                        }
                    }
                            
                    
                    
                    currentSP = currentSP.ParentWeb;
                } while (currentSP != null);
                    
                
            }
            catch (Exception ex)
            {
                // A null web makes the first Fields access throw, which is caught here and logged
                // with the message that has no site URL.
                if (web != null)
                {
                    LogHelper.WriteInfoLog(Strings.Err_AUGC_FieldNameExists, fieldName, web.Url, ex);
                }
                else LogHelper.WriteInfoLog(Strings.Err_AUGC_FieldNameExists1, fieldName, ex);
                
            }
            return bExists;
        }

        /// <summary>
        /// Adds each given column to the site and returns data read back from the columns actually
        /// created. Reference-type columns, columns whose title and internal name already exist in
        /// the site or a parent, and columns that fail to be added are left out of the result.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPFieldData[] CreateSiteColumns(String siteUrl, SPFieldData[] siteColumnsToAdd)
        {
            SPWeb web = null;
            List<SPFieldData> createdSiteColumns;
            try
            {

                // The site and web are opened directly here; both usings dispose them when the
                // loop ends or throws.
                using (SPSite site = new SPSite(siteUrl))
                using (SPWeb lweb = (web = site.OpenWeb()))
                {
                    if (null == web)
                    {
                        throw new NullReferenceException(String.Format(Strings.RemoteDeployer_ObjectSiteWasNotFound_Format, siteUrl));
                    }

                    createdSiteColumns = new List<SPFieldData>(siteColumnsToAdd.Length);

                    for (int i = 0; i < siteColumnsToAdd.Length; i++)
                    {
                        SPFieldData targetSPFieldData = siteColumnsToAdd[i];
                        string strOldFieldID = string.Empty;
                        LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_CreatingColumnOnSite_Fmt1, targetSPFieldData.Title, siteUrl);

                        try
                        {


                            // Columns of the reference field type are never created.
                            if (targetSPFieldData.TypeAsString.Equals(Strings.WssFieldTypeReference))
                            {
                                continue;
                            }
                            if (CheckFieldNameExistsInCurrentAndParentSite(web, targetSPFieldData.InternalName))
                            {
                                continue;
                            }

                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(targetSPFieldData.SchemaXml);

                            if (xmlDoc.DocumentElement != null)
                            {
                                // The source ID attribute is removed so the new field does not
                                // carry the source column's ID.
                                xmlDoc.DocumentElement.RemoveAttribute(Strings.FieldAttr_ID);
                                try
                                {
                                    // A name already in use among the available fields gets the
                                    // first free numbered form: if Region and Region1 exist,
                                    // Region2 is used.
                                    if (web.AvailableFields.ContainsField(targetSPFieldData.InternalName))
                                    {
                                        int i2 = 0;
                                        bool bExists = true;
                                        var newSchemaXml = string.Empty;
                                        while (bExists)
                                        {
                                            ++i2;
                                            string proposedNewInternalName = targetSPFieldData.InternalName + i2.ToString();
                                            if (!web.AvailableFields.ContainsField(proposedNewInternalName))
                                            {
                                                bExists = false;
                                            }
                                            // The schema is rebuilt from the original XML on each
                                            // pass, so only the last, unused name is kept.
                                            newSchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(xmlDoc.InnerXml, Strings.SchemaXml_Attr_Name, proposedNewInternalName);
                                        }
                                        // AddFieldAsXml returns the new field's internal name;
                                        // strOldFieldID holds it and is later used to look the
                                        // field up by internal name.
                                        strOldFieldID = web.Fields.AddFieldAsXml(newSchemaXml);
                                        // The stored schema is replaced so later property updates
                                        // work from the numbered name.
                                        targetSPFieldData.SchemaXml = newSchemaXml;
                                    }
                                    else
                                    {
                                        strOldFieldID = web.Fields.AddFieldAsXml(xmlDoc.InnerXml);
                                    }
                                }
                                catch (Exception)
                                {
                                    // After a failed add, one retry is made without the
                                    // DisplayName attribute, using the parsed schema without any
                                    // numbered Name from the branch above.
                                    try
                                    {
                                        LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_UnableToCreateColumn_Fmt6, targetSPFieldData.Title, targetSPFieldData.TypeAsString, targetSPFieldData.Hidden, targetSPFieldData.Sealed, targetSPFieldData.ReadOnlyField, siteUrl);
                                        xmlDoc.DocumentElement.RemoveAttribute(Strings.SchemaXml_Attr_DisplayName);
                                        strOldFieldID = web.Fields.AddFieldAsXml(xmlDoc.InnerXml);
                                        LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_TryingToRecreateColumn_Fmt1, targetSPFieldData.Title);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_UnableToCreateColumn_Fmt8, targetSPFieldData.Title, targetSPFieldData.TypeAsString, targetSPFieldData.Hidden, targetSPFieldData.Sealed, targetSPFieldData.ReadOnlyField, siteUrl, ex);
                                    }
                                }
                            }
                            // An empty name means no field was created, either because the schema
                            // had no root element or both attempts failed; the column is left out
                            // of the result.
                            if (strOldFieldID.Equals(string.Empty)) continue;

                            SPField spField = web.Fields.GetFieldByInternalName(strOldFieldID);
                            try
                            {
                                // The input data takes the internal name SharePoint actually
                                // assigned before its properties are copied onto the field.
                                targetSPFieldData.InternalName = spField.InternalName;
                                DataUtils.UpdateSPFieldFromSPFieldData(spField, targetSPFieldData);
                                spField.Update();

                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_FailedToCreateSPField_Fmt1, strOldFieldID, ex);
                            }

                            // Sealed is applied last in its own update, on the field fetched again
                            // by internal name, and only when the field's value still differs.
                            if (spField.Sealed != targetSPFieldData.Sealed)
                            {
                                spField = web.Fields.GetFieldByInternalName(strOldFieldID);
                                try
                                {
                                    spField.Sealed = targetSPFieldData.Sealed;
                                    spField.Update();
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_FailedToCreateSPField_Fmt1, strOldFieldID, ex);
                                }
                            }

                            LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_CreatedFieldOfType_Fmt1, spField.Type);

                            // The result entry is built from the created field, not from the
                            // input, so it holds the field's values as created.
                            createdSiteColumns.Add(DataUtils.CreateSPFieldDataFromSPField(spField));
                            LogHelper.WriteInfoLog("Site column '{0}' was created successfully.", targetSPFieldData.Title);
                        }
                        catch (Exception unableToCreateSassColumnEx)
                        {
                            // A failure on one column is logged and the loop goes on to the next
                            // one.
                            LogHelper.WriteInfoLog(Strings.Log_RDS_CSC_UnableToCreateColumn_Fmt8, targetSPFieldData.Title, targetSPFieldData.TypeAsString, targetSPFieldData.Hidden, targetSPFieldData.Sealed, targetSPFieldData.ReadOnlyField, siteUrl, unableToCreateSassColumnEx);
                        }
                    }

                    siteColumnsToAdd = createdSiteColumns.ToArray();
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error in remote method 'CreateSiteColumns' SiteUrl:'{0}'.  Error: {1}", siteUrl, ex);
                // Errors outside the per-column loop, such as a site that cannot be opened or a
                // null input array, are logged and thrown as a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
                createdSiteColumns = null;
            }

            return siteColumnsToAdd;
        }

        /// <summary>
        /// Returns the content types available to the site, including those inherited from parent
        /// sites through AvailableContentTypes.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
        {
            GetContentTypesResponse response = null;
            SPWeb web = null;

            try
            {
                if (String.IsNullOrEmpty(request.Url))
                {
                    // An empty URL or a missing site throws inside the try, so the caller gets a
                    // fault rather than an empty response.
                    throw new ArgumentOutOfRangeException("request.Url");
                }

                web = SharePointUtils.OpenWeb(request.Url);
                if (null == web)
                {
                    throw new InvalidOperationException(String.Format(Strings.RemoteDeployer_CurrentWebNotFound, request.Url));
                }

                LogHelper.WriteInfoLog("Getting content types of SPSite {0}...", request.Url);

                response = new GetContentTypesResponse()
                {
                    ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes)
                };

                LogHelper.WriteInfoLog("Content types were returned successfully.", request.Url);

                // The returned reference is taken before the finally block runs, so setting
                // response to null there does not change what the caller receives.
                return response;
            }
            catch (Exception ex)
            {
                // Errors are logged under the name GetSiteContent and rethrown as
                // FaultException<ExceptionDetail> carrying the original message.
                LogHelper.WriteInfoLog("Error in remote method 'GetSiteContent' SiteUrl:'{0}'.  Error: {1}", request.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
                response = null;
            }
        }
    }
    #endregion
}
