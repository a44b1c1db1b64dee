/*
 * Serves the remote deployer's site-column, content-type and web-part operations against
 * SharePoint webs. Each service method opens the web from a URL and releases it through
 * SharePointHelper when done. GetSiteColumnsToAdd compares incoming column definitions with the
 * fields on the target web and its parent webs, renames colliding columns, and records each rename
 * in the instance's renamedColumns list. GetRenamedColumnsInfo returns that list, so it only has
 * content after GetSiteColumnsToAdd has run. CreateSiteColumns then adds the chosen columns,
 * skipping names that CheckFieldNameExistsInCurrentAndParentSite finds up the web chain. On
 * failure, GetSiteColumns and RemoveExistingWebParts log and return an empty array or false, while
 * GetSiteColumnsToAdd, CreateSiteColumns and GetSiteContentTypes log and rethrow as
 * FaultException<ExceptionDetail>.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using Microsoft.SharePoint;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using Talnelio.Common;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler.ContentTypes;
    using Talnelio.Common.SPS2007Handler.WebParts;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Runs each web part's configured fixer against the WebPart instance recorded for it in
        /// map. Parts with no entry in map, or with an empty Fixer name, are passed over. An
        /// exception from one fixer is logged with the page URL and does not stop the remaining
        /// parts.
        /// </summary>
        private static void PostFixWebParts(IEnumerable<TzSPWebPart> webParts, PageContext context, SPFile spPage, Dictionary<TzSPWebPart, WebPart> map)
        {
            // A null or empty map means no web parts were created for this page, so there is
            // nothing to post-fix.
            if ((map == null) || (map.Count <= 0))
            {
                return;
            }
            foreach (TzSPWebPart current in webParts)
            {
                WebPart part;
                if (!map.TryGetValue(current, out part))
                {
                    continue;
                }
                string fixer = current.Mapping.Fixer;
                if (string.IsNullOrEmpty(fixer))
                {
                    continue;
                }
                try
                {
                    LogHelper.LogInfo("Starting Fixed WebPart '{0}' ({1}).", new object[] { part.Title, fixer });
                    // GetFixer may give back null for the name; that part is then skipped, after
                    // its start message has already been logged.
                    IFullWebPartFixer o = FixerFactory.GetFixer(fixer);
                    if (o != null)
                    {
                        o.PostFixWebPartProperties(context, current, part);
                    }
                }
                catch (Exception exception)
                {
                    Log.WriteLine(LogLevel.Error, StringTable.GetString(34721), StringTable.GetString(34750), new object[] { part.Title, spPage.Url, fixer, exception });
                }
            }
        }

        /// <summary>
        /// Strips the web parts that SharePointHelper.RemoveCopiedWebParts treats as copied from
        /// the shared, not personal, view of one page. It returns true when the page is missing as
        /// well as when removal succeeds; false only means an exception was caught and logged.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public bool RemoveExistingWebParts(string siteUrl, string pageUrl)
        {
            LogHelper.LogInfo("RemoveExistingWebParts on web '{0}'.", new object[] { pageUrl });
            try
            {
                using (SPWeb web = SharePointHelper.OpenWeb(siteUrl))
                {
                    SPFile file = web.GetFile(pageUrl);
                    if ((file != null) && file.Exists)
                    {
                        using (Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared))
                        {
                            try
                            {
                                SharePointHelper.RemoveCopiedWebParts(limitedWebPartManager);
                                web.Update();
                            }
                            finally
                            {
                                // The limited web part manager holds its own SPWeb, apart from the
                                // one opened above, and it is released here even when removal or
                                // the update fails.
                                limitedWebPartManager.Web.Dispose();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("Error RemoveExistingWebParts, couldn't remove webParts from file: {0}, {1}", new object[] { pageUrl, exception });
            }
            return false;
        }

        /// <summary>
        /// Returns false when the name is null or empty or when the factory resolves no fixer for
        /// it, so only a resolved fixer can demand an HTTP context.
        /// </summary>
        private static bool FixerNeedsHttpContext(string providerName)
        {
            IFullWebPartFixer fixer = null;
            if (!string.IsNullOrEmpty(providerName))
            {
                fixer = FixerFactory.GetFixer(providerName);
            }
            return ((fixer != null) && fixer.RequiresHttpContext);
        }

        /// <summary>
        /// Same lookup as FixerNeedsHttpContext, but reports whether the resolved fixer needs
        /// browser information; an unresolved or empty name gives false.
        /// </summary>
        private static bool FixerNeedsBrowserInfo(string providerName)
        {
            IFullWebPartFixer fixer = null;
            if (!string.IsNullOrEmpty(providerName))
            {
                fixer = FixerFactory.GetFixer(providerName);
            }
            return ((fixer != null) && fixer.RequiresBrowserInformation);
        }

        /// <summary>
        /// Lists every field available on the web, which in SharePoint includes fields inherited
        /// from parent webs, as SPFieldData. Any failure, including an empty URL, is logged and
        /// turned into an empty array, so callers cannot tell an error from a web with no columns.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumns(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format("Failed to Open Web '{0}'.", siteUrl));
                }
                return DataUtils.CreateSPFieldDatasFromSPFields(web.AvailableFields).ToArray<SPFieldData>();
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("Error GetSiteColumns '{0}': {1}", new object[] { siteUrl, exception });
                return Talnelio.Common.Collection.EmptyArray<SPFieldData>.Instance;
            }
            finally
            {
                // Runs on both the success and the error path, so the web and its site are
                // released whatever is returned.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns a copy of the renames recorded by the most recent GetSiteColumnsToAdd call on
        /// this service instance, or an empty array if none has run.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public RenamedSiteCol[] GetRenamedColumnsInfo()
        {
            if (this.renamedColumns != null)
            {
                return this.renamedColumns.ToArray();
            }
            return new RenamedSiteCol[0];
        }

        /// <summary>
        /// Filters the incoming columns down to those that still need creating on the target web,
        /// rewriting the names of columns that clash with an existing field. Each column is checked
        /// against the fields of the web and then of every parent web in turn. A column is dropped
        /// once a level holds a field with the same internal name, type and title. Errors are
        /// logged and rethrown as a fault, so no partial result is returned.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public SPFieldData[] GetSiteColumnsToAdd(string siteUrl, SPFieldData[] siteColumns)
        {
            SPFieldData[] dataArray;
            SPWeb web2 = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }
                web2 = SharePointHelper.OpenWeb(siteUrl);
                if (web2 == null)
                {
                    throw new NullReferenceException(string.Format("Failed to Open Web '{0}'.", siteUrl));
                }
                List<SPFieldData> list = new List<SPFieldData>(0);
                // Resetting the list here means GetRenamedColumnsInfo only reports this call's
                // renames; a call that fails midway leaves the renames made up to that point.
                this.renamedColumns = new List<RenamedSiteCol>();
                dataArray = siteColumns;
                for (int num = 0; num < dataArray.Length; num++)
                {
                    SPFieldData fieldData = dataArray[num];
                    RenamedSiteCol item = new RenamedSiteCol();
                    SPWeb web3 = web2;
                    bool flag = false;
                    // The walk continues upward after a rename, now searching for the new internal
                    // name, so a renamed column that clashes again on a higher web is renamed
                    // again or dropped there.
                    do
                    {
                        if (web3.Fields.ContainsField(fieldData.InternalName))
                        {
                            SPField fieldByInternalName;
                            try
                            {
                                fieldByInternalName = web3.Fields.GetFieldByInternalName(fieldData.InternalName);
                            }
                            catch
                            {
                                // If the lookup by internal name throws, GetField is tried instead
                                // with the same string.
                                fieldByInternalName = web3.Fields.GetField(fieldData.InternalName);
                            }
                            XmlDocument document = new XmlDocument();
                            document.LoadXml(fieldData.SchemaXml);
                            // The incoming type comes from the Type attribute of the schema XML. A
                            // schema without that attribute throws here and, through the outer
                            // catch, fails the whole call.
                            if (fieldByInternalName.TypeAsString.Equals(document.DocumentElement.Attributes["Type"].Value) && fieldByInternalName.Title.Equals(fieldData.Title))
                            {
                                // An identical field already exists at this level, so the column
                                // is not added; this break leaves the do-while, ending the walk
                                // for this column.
                                flag = true;
                                break;
                            }
                            // A rename recorded earlier in this call from the same old name, whose
                            // type matches the existing field, also marks the column as not to be
                            // added; this break only leaves the foreach.
                            foreach (RenamedSiteCol current in this.renamedColumns)
                            {
                                if (current.OldName.Equals(fieldData.InternalName) && fieldByInternalName.TypeAsString.Equals(current.DataType))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            item.OldName = fieldData.InternalName;
                            // A collision with the same title but a different type gets a numeric
                            // suffix, appended cumulatively. For Title 'Status' the tries are
                            // 'Status1', then 'Status12', then 'Status123', stopping at the first
                            // one that is not yet a recorded NewName.
                            if (fieldByInternalName.Title.Equals(fieldData.Title))
                            {
                                int num2 = 0;
                                bool flag2 = true;
                                while (flag2)
                                {
                                    num2++;
                                    fieldData.Title = fieldData.Title + num2.ToString();
                                    // The check uses the suffixed title, so the loop ends as soon
                                    // as that name is not yet a recorded NewName.
                                    flag2 = this.NewNameExists(fieldData.Title);
                                }
                            }
                            // When the titles differ, the incoming title itself becomes the new
                            // internal name, with no suffix.
                            item.NewName = fieldData.Title;
                            // DataType records the incoming column's type, which the rename check
                            // above compares against the type of a field found under the same old
                            // name.
                            item.DataType = fieldData.TypeAsString;
                            this.renamedColumns.Add(item);
                            // Name, and StaticName and DisplayName where present, are all
                            // rewritten to the chosen title, so the returned schema agrees with
                            // the new InternalName.
                            document.DocumentElement.Attributes["Name"].Value = fieldData.Title;
                            if (document.DocumentElement.Attributes["StaticName"] != null)
                            {
                                document.DocumentElement.Attributes["StaticName"].Value = fieldData.Title;
                            }
                            if (document.DocumentElement.Attributes["DisplayName"] != null)
                            {
                                document.DocumentElement.Attributes["DisplayName"].Value = fieldData.Title;
                            }
                            fieldData.InternalName = fieldData.Title;
                            fieldData.SchemaXml = document.InnerXml;
                        }
                        web3 = web3.ParentWeb;
                    }
                    while (web3 != null);
                    // Only columns for which no level matched, directly or through an earlier
                    // rename, end up in the result.
                    if (!flag)
                    {
                        list.Add(fieldData);
                    }
                }
                dataArray = list.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("Error GetSiteColumnsToAdd '{0}': {1}", new object[] { siteUrl, exception });
                // Wrapping the error in FaultException<ExceptionDetail> sends it to the WCF client
                // as a fault carrying the exception details.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web2);
            }
            return dataArray;
        }

        /// <summary>
        /// Linear scan of this call's renames, using ordinal, case-sensitive string comparison.
        /// </summary>
        private bool NewNameExists(string InternalName)
        {
            foreach (RenamedSiteCol current in this.renamedColumns)
            {
                if (current.NewName.Equals(InternalName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks from the given web up through its parents and returns true at the first level that
        /// has a field with this internal name whose Title is exactly that same string. A field
        /// whose title differs does not count. Any exception is logged and answered with false, so
        /// CreateSiteColumns goes on to create the column.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public bool CheckFieldNameExistsInCurrentAndParentSite(SPWeb web, string fieldName)
        {
            try
            {
                if (web.Fields.ContainsField(fieldName) && web.Fields.GetFieldByInternalName(fieldName).Title.Equals(fieldName))
                {
                    LogHelper.LogWithLevel(LogLevel.Debug, "internalname can be used in {0}", new object[] { fieldName, web.Url });
                    return true;
                }
                // Recursion ends when ParentWeb is null, at the top web of the site collection.
                web = web.ParentWeb;
                if (web != null)
                {
                    return this.CheckFieldNameExistsInCurrentAndParentSite(web, fieldName);
                }
            }
            catch (Exception exception)
            {
                // A null web, for instance one passed in as null, is logged through the
                // string-table message, which omits the URL.
                if (web != null)
                {
                    LogHelper.LogInfo("Error in CheckFieldNameExistsInCurrentAndParentSite'{0}','{1}':'{2}'", new object[] { fieldName, web.Url, exception });
                }
                else
                {
                    LogHelper.LogInfo(StringTable.GetString(34034), new object[] { fieldName, exception });
                }
            }
            return false;
        }

        /// <summary>
        /// Adds each given column to the target web and returns the created fields as SharePoint
        /// reports them afterwards. Columns typed 'Invalid', and names already taken up the web
        /// chain, are skipped. A column that fails to add is logged and left out of the result
        /// without stopping the rest. Failing to open the site is logged and rethrown as a fault.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public SPFieldData[] CreateSiteColumns(string siteUrl, SPFieldData[] siteColumnsToAdd)
        {
            SPFieldData[] dataArray2;
            List<SPFieldData> list;
            SPWeb web2 = null;
            try
            {
                using (SPSite site = new SPSite(siteUrl))
                {
                    // web2 refers to the using-scoped web, so the finally block can also hand it
                    // to DisposeWebAndSite.
                    using (SPWeb web4 = web2 = site.OpenWeb())
                    {
                        if (web2 == null)
                        {
                            throw new NullReferenceException(string.Format("Failed to Open Web '{0}'.", siteUrl));
                        }
                        list = new List<SPFieldData>(siteColumnsToAdd.Length);
                        dataArray2 = siteColumnsToAdd;
                        for (int num = 0; num < dataArray2.Length; num++)
                        {
                            SPFieldData data = dataArray2[num];
                            string internalName = string.Empty;
                            LogHelper.LogInfo("Adding column '{0}' to site '{1}'.", new object[] { data.Title, siteUrl });
                            try
                            {
                                if (data.TypeAsString.Equals("Invalid"))
                                {
                                    continue;
                                }
                                // Skips the column when a web in the chain already has a field
                                // whose internal name and title both equal the column's internal
                                // name.
                                if (this.CheckFieldNameExistsInCurrentAndParentSite(web2, data.InternalName))
                                {
                                    continue;
                                }
                                XmlDocument document = new XmlDocument();
                                document.LoadXml(data.SchemaXml);
                                if (document.DocumentElement != null)
                                {
                                    // The source column's ID is removed so the added field does
                                    // not carry it over.
                                    document.DocumentElement.RemoveAttribute("ID");
                                    try
                                    {
                                        // AvailableFields also covers inherited fields, so a name
                                        // taken on a parent web forces a suffix too. The suffix is
                                        // a single counter appended to the unchanged internal
                                        // name: with 'Status' and 'Status1' taken, the loop tries
                                        // 'Status1', then 'Status2', and stops there. The schema
                                        // built on the last pass carries the free name.
                                        if (web2.AvailableFields.ContainsField(data.InternalName))
                                        {
                                            int num2 = 0;
                                            bool flag = true;
                                            string schemaXml = string.Empty;
                                            while (flag)
                                            {
                                                num2++;
                                                string name = data.InternalName + num2.ToString();
                                                if (!web2.AvailableFields.ContainsField(name))
                                                {
                                                    flag = false;
                                                }
                                                schemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(document.InnerXml, "Name", name);
                                            }
                                            // AddFieldAsXml returns the internal name SharePoint
                                            // gave the field, which is used below to read the
                                            // field back.
                                            internalName = web2.Fields.AddFieldAsXml(schemaXml);
                                            data.SchemaXml = schemaXml;
                                        }
                                        else
                                        {
                                            internalName = web2.Fields.AddFieldAsXml(document.InnerXml);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // After a failed add, the column is tried once more with
                                        // its Version attribute removed; if that also fails,
                                        // internalName stays empty.
                                        try
                                        {
                                            LogHelper.LogInfo("Error CreateSiteColumns '{0}','{1}','{2}','{3}','{4}','{5}': {6}", new object[] { data.Title, data.TypeAsString, data.Hidden, data.Sealed, data.ReadOnlyField, siteUrl });
                                            document.DocumentElement.RemoveAttribute("Version");
                                            internalName = web2.Fields.AddFieldAsXml(document.InnerXml);
                                            LogHelper.LogInfo("Error CreateSiteColumns AddContentTypeXml: {0}", new object[] { data.Title });
                                        }
                                        catch (Exception exception)
                                        {
                                            LogHelper.LogInfo("Error CreateSiteColumns2 '{0}','{1}','{2}','{3}','{4}','{5}': {6}", new object[] { data.Title, data.TypeAsString, data.Hidden, data.Sealed, data.ReadOnlyField, siteUrl, exception });
                                        }
                                    }
                                }
                                // Empty means neither attempt added a field, or the schema had no
                                // root element, so the column is left out of the result.
                                if (internalName.Equals(string.Empty))
                                {
                                    continue;
                                }
                                SPField fieldByInternalName = web2.Fields.GetFieldByInternalName(internalName);
                                try
                                {
                                    // The caller's data first takes the real internal name, then
                                    // its properties are copied onto the new field. A failure here
                                    // is logged and the column is still returned.
                                    data.InternalName = fieldByInternalName.InternalName;
                                    DataUtils.UpdateSPFieldFromSPFieldData(fieldByInternalName, data);
                                    fieldByInternalName.Update();
                                }
                                catch (Exception exception2)
                                {
                                    LogHelper.LogInfo("Error Setting Required Fields '{0}': {1}", new object[] { internalName, exception2 });
                                }
                                // Sealed is compared after the general update. If it still
                                // differs, it is set on a freshly fetched copy of the field in a
                                // separate update.
                                if (fieldByInternalName.Sealed != data.Sealed)
                                {
                                    fieldByInternalName = web2.Fields.GetFieldByInternalName(internalName);
                                    try
                                    {
                                        fieldByInternalName.Sealed = data.Sealed;
                                        fieldByInternalName.Update();
                                    }
                                    catch (Exception exception3)
                                    {
                                        LogHelper.LogInfo("Error Setting Required Fields '{0}': {1}", new object[] { internalName, exception3 });
                                    }
                                }
                                LogHelper.LogInfo("Field type3 = {0}.", new object[] { fieldByInternalName.Type });
                                // The result entry is built from the field as read back, so it
                                // carries the final internal name and properties rather than the
                                // requested ones.
                                list.Add(DataUtils.CreateSPFieldDataFromSPField(fieldByInternalName));
                                LogHelper.LogInfo("Done adding column '{0}'.", new object[] { data.Title });
                            }
                            catch (Exception exception4)
                            {
                                // Any other error for this column, such as schema XML that does
                                // not parse, is logged and the loop moves on to the next column.
                                LogHelper.LogInfo("Error CreateSiteColumns '{0}','{1}','{2}','{3}','{4}','{5}': {6}", new object[] { data.Title, data.TypeAsString, data.Hidden, data.Sealed, data.ReadOnlyField, siteUrl, exception4 });
                            }
                        }
                        dataArray2 = list.ToArray();
                    }
                }
            }
            catch (Exception exception5)
            {
                LogHelper.LogInfo("Error CreateSiteColumns '{0}': {1}", new object[] { siteUrl, exception5 });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception5), exception5.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web2);
                list = null;
            }
            return dataArray2;
        }

        /// <summary>
        /// Returns every content type available on the web named in request.Url, converted by
        /// ContentTypeUtils. An empty URL or a web that cannot be opened is logged and rethrown as
        /// a fault, and the web is disposed in either case.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
        {
            GetContentTypesResponse response2;
            GetContentTypesResponse response;
            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("request.Url");
                }
                web = SharePointHelper.OpenWeb(request.Url);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format("Failed to Open Web '{0}'.", request.Url));
                }
                LogHelper.LogInfo("Getting content types on web '{0}'.", new object[] { request.Url });
                response = new GetContentTypesResponse();
                response.ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes);
                LogHelper.LogInfo("Got site content types on web '{0}'.", new object[] { request.Url });
                response2 = response;
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo("Error GetSiteContentTypesTypes '{0}': {1}", new object[] { request.Url, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
                response = null;
            }
            return response2;
        }
    }
}
