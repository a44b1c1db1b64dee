/*
 * Exposes SharePoint operations on the remote deployer service, all callable under impersonation,
 * for web parts, site columns and content types. Web-part handling applies named fixers to created
 * parts after creation and can strip a page's existing web parts. The site-column operations read
 * the available fields, work out which incoming columns need adding (renaming ones whose names
 * collide), and create them. The RenamedSites list is rebuilt by GetSiteColumnsToAdd and read by
 * GetRenamedColumnsInfo and RenamedNameExists, so its contents reflect only the latest
 * GetSiteColumnsToAdd call. Failures are logged and then either turned into a fallback value or
 * rethrown as FaultException<ExceptionDetail>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Xml.XPath;
using Microsoft.SharePoint.Administration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.IO.Compression;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.WebParts;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
namespace Talnelio.Common.SPS2007Handler
{
  public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
  {
    /// <summary>
    /// Runs a post-creation fixer on each mapped web part that was created and names a fixer.
    /// Nothing happens when webPartsCreated is null or empty, and one part failing does not stop
    /// the others.
    /// </summary>
    private static void ApplyWebPartFixes(IEnumerable<TzSPWebPart> WebPartMapping, PageContext ctx, SPFile p, Dictionary<TzSPWebPart, WebPart> webPartsCreated)
    {

      /* fix the web part's properties here */
      if (webPartsCreated == null)
        return;

      if (webPartsCreated.Count <= 0)
        return;

      foreach (TzSPWebPart wpm in WebPartMapping)
      {
        WebPart wpc;
        // Mappings without an entry in webPartsCreated are skipped, so only parts that exist as
        // WebPart objects reach a fixer.
        if (!webPartsCreated.TryGetValue(wpm, out wpc))
          continue;

        string wpFixerName = wpm.Mapping.Fixer;

        /* Skip if WebPart doesn't have fixer */

        if (String.IsNullOrEmpty(wpFixerName))
          continue;

        /* if there is a fixer specified */

        try
        {
          LogHelper.LogMessage(Messages.RemoteDeployer_CreateWebPartMappingFixers_Creating_WebPart___0__with_fixer_, wpc.Title, wpFixerName);
          IFullWebPartFixer fixer = WebPartUtils.GetFullWebPartFixer(wpFixerName);
          // An unresolved fixer name yields null, and that part is silently left as created.
          if (fixer != null)
            fixer.PostFixWebPartProperties(ctx, wpm, wpc);
        }
        catch (Exception ex)
        {
          // Caught per web part, so a failing or unknown fixer is logged at low level and the loop
          // continues with the next mapping.
          Talnelio.Common.Log.WriteLine(LogLevel.Low, Messages.RemoteDeployer_CreateWebPartMappingFixers_Unable_to_fix_the_webpart_with_the_fixer_specified_, Messages.RemoteDeployer_CreateWebPartMappingFixers_Webpart___0__couldn_t_be_created_on___1___page__Unknown_fixer____2___Connection_string_used__Exception_occured___3__, wpc.Title, p.Url, wpFixerName, ex);
        }
      }
    }
    /// <summary>
    /// Deletes web parts through the shared-scope limited manager and then updates the web. It
    /// returns true when the page is missing too, and false only when an exception was caught and
    /// logged.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool RemoveExistingWebParts(string siteUrl, string pageUrl)
    {
      LogHelper.LogMessage(Messages.RemoteDeployer_RemoveExistingWebParts_Removing_WebParts_from___0__, pageUrl);
      try
      {
        using (SPWeb spWeb = SharePointHelper.OpenWeb(siteUrl))
        {
          SPFile page = spWeb.GetFile(pageUrl);
          if (page != null && page.Exists)
          {
            using (SPLimitedWebPartManager manager = spWeb.GetLimitedWebPartManager(pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
            {
              try
              {
                SharePointHelper.DeleteWebPartsOfType(manager);
                spWeb.Update();
              }
              finally
              {
                // Placed in finally so the manager's web is released even when deletion or Update
                // throws.
                manager.Web.Dispose();
              }
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        LogHelper.LogMessage(Messages.RemoteDeployer_RemoveExistingWebParts__Could_not_remove_web_parts_from___0__, pageUrl, ex);
        return false;
      }
    }

    /// <summary>
    /// Resolves the fixer on every call. An empty name or an unresolved fixer gives false rather
    /// than an exception.
    /// </summary>
    private static bool FixerRequiresHttpContext(string fixerName)
    {
      IFullWebPartFixer fixer = null;
      if (!String.IsNullOrEmpty(fixerName))
        fixer = WebPartUtils.GetFullWebPartFixer(fixerName);
      return fixer != null && fixer.RequiresHttpContext;
    }

    /// <summary>
    /// Same lookup as FixerRequiresHttpContext, reporting the browser-information requirement
    /// instead.
    /// </summary>
    private static bool FixerRequiresBrowserInformation(string fixerName)
    {
      IFullWebPartFixer fixer = null;
      if (!String.IsNullOrEmpty(fixerName))
        fixer = WebPartUtils.GetFullWebPartFixer(fixerName);
      return fixer != null && fixer.RequiresBrowserInformation;
    }

    /// <summary>
    /// Returns the web's AvailableFields as SPFieldData. Any failure, including an empty siteUrl,
    /// is logged and answered with a shared empty array instead of a fault.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public SPFieldData[] GetSiteColumns(string siteUrl)
    {
      SPWeb web = null;
      try
      {
        /* validate input parameters */

        if (string.IsNullOrEmpty(siteUrl))
          throw new ArgumentOutOfRangeException("siteUrl");

        /* initialize the requested web */

        web = SharePointHelper.OpenWeb(siteUrl);

        /* validate SPWeb object */

        if (null == web)
          throw new NullReferenceException(string.Format(Messages.Handler_WebObjectNull, siteUrl));

        /* create an array of SPFieldData to return */

        return DataUtils.CreateSPFieldDatasFromSPFields(web.AvailableFields).ToArray();
      }
      catch (Exception ex)
      {
        LogHelper.LogMessage(Messages.Handler_Error_GetSiteColumns, siteUrl, ex);
        return Talnelio.Common.Collection.EmptyArray<SPFieldData>.Instance;
      }
      finally
      {
        // Runs on every path. web is still null if the URL check or OpenWeb failed.
        SharePointHelper.DisposeWebAndSite(web);
      }
    }

    /// <summary>
    /// Returns a copy of the renames recorded by the last GetSiteColumnsToAdd call, or an empty
    /// array before any such call.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public RenamedSiteCol[] GetRenamedColumnsInfo()
    {
      if (RenamedSites != null)
        return RenamedSites.ToArray();
      else
        return new RenamedSiteCol[0];
    }
    /// <summary>
    /// For each incoming column, walks from the given web up through each ParentWeb. A level
    /// holding the same name with equal type and title counts as a match, and matched columns are
    /// left out of the result. Otherwise the column is renamed, the old and new names are recorded
    /// in RenamedSites, and its schema is rewritten to the new name. Errors are logged and rethrown
    /// as a fault.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public SPFieldData[] GetSiteColumnsToAdd(string siteUrl, SPFieldData[] siteColumns)
    {
      SPWeb web = null;
      SPField spField;

      try
      {
        /* validate input parameters */

        if (string.IsNullOrEmpty(siteUrl))
          throw new ArgumentOutOfRangeException("siteUrl");

        /* initialize the requested web */

        web = SharePointHelper.OpenWeb(siteUrl);

        /* validate SPWeb object */

        if (null == web)
          throw new NullReferenceException(string.Format(Messages.Handler_WebObjectNull, siteUrl));

        /* Create list for array of site columns , which we shall return */

        var spfieldToAddList = new List<SPFieldData>(0);
        // Reset on each call, so rename collision checks and GetRenamedColumnsInfo cover only this
        // call's columns.
        RenamedSites = new List<RenamedSiteCol>();

        foreach (SPFieldData spf in siteColumns)
        {
          var ss = new RenamedSiteCol();
          SPWeb currentWeb = web;
          bool isMatch = false;
          do
          {

            if (currentWeb.Fields.ContainsField(spf.InternalName))
            {
              try
              {
                // If lookup by internal name throws, GetField is tried with the same string.
                spField = currentWeb.Fields.GetFieldByInternalName(spf.InternalName);
              }
              catch
              {
                spField = currentWeb.Fields.GetField(spf.InternalName);
              }
              var tempXmlDoc = new XmlDocument();
              tempXmlDoc.LoadXml(spf.SchemaXml);
              // The incoming type is read from the schema's Type attribute. A schema without it
              // throws and the whole call faults.
              if (spField.TypeAsString.Equals(tempXmlDoc.DocumentElement.Attributes["Type"].Value))
              {
                if (spField.Title.Equals(spf.Title))
                {
                  isMatch = true;
                  if (isMatch)
                    break;
                }
              }
              // A rename recorded earlier in this call with the same old name and type also counts
              // as a match. Finding one only ends this foreach; the steps below still run at this
              // level.
              foreach (var jls in RenamedSites)
              {
                if (jls.OldName.Equals(spf.InternalName))
                {
                  if (spField.TypeAsString.Equals(jls.DataType))
                  {
                    isMatch = true;
                    if (isMatch)
                      break;
                  }
                }
              }

              ss.OldName = spf.InternalName;
              if (spField.Title.Equals(spf.Title))
              {
                // Appends a counter until the title is unused among recorded new names. Because
                // each pass appends to the already changed title, "Status" becomes "Status1", and
                // if that is taken, "Status12".
                int i = 0;
                bool chk = true;
                while (chk)
                {
                  i = i + 1;
                  spf.Title = spf.Title + i;
                  chk = RenamedNameExists(spf.Title);
                }
              }
              ss.NewName = spf.Title;
              ss.DataType = spf.TypeAsString;
              RenamedSites.Add(ss);
              // Name is assumed present. Title and StaticName are rewritten only when the schema
              // has them.
              tempXmlDoc.DocumentElement.Attributes["Name"].Value = spf.Title;
              if (tempXmlDoc.DocumentElement.Attributes["Title"] != null)
                tempXmlDoc.DocumentElement.Attributes["Title"].Value = spf.Title;
              if (tempXmlDoc.DocumentElement.Attributes["StaticName"] != null)
                tempXmlDoc.DocumentElement.Attributes["StaticName"].Value = spf.Title;
              // The renamed internal name is what the next, parent-level ContainsField check looks
              // for.
              spf.InternalName = spf.Title;
              spf.SchemaXml = tempXmlDoc.InnerXml;
            }
            // The walk ends after the root web, whose ParentWeb is null.
            currentWeb = currentWeb.ParentWeb;
          }
          while (currentWeb != null);

          if (!isMatch)
            spfieldToAddList.Add(spf);
        }
        // The input parameter is reused to hold the filtered, possibly renamed, columns.
        siteColumns = spfieldToAddList.ToArray();
        return siteColumns;
      }
      catch (Exception ex)
      {
        LogHelper.LogMessage(Messages.Handler_Error_GetSiteColumnsToAdd, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        SharePointHelper.DisposeWebAndSite(web);
      }
    }
    /// <summary>
    /// A linear, case-sensitive scan of the recorded new names.
    /// </summary>
    private bool RenamedNameExists(string fieldname)
    {
      foreach (var renamedField in RenamedSites)
      {
        if (renamedField.NewName.Equals(fieldname))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Searches this web and then each parent recursively. It gives true only where a field found
    /// under fieldName has a Title exactly equal to fieldName. Example: internal name "Region" with
    /// title "Area" does not count, and the search moves to the parent. Exceptions are logged and
    /// yield false.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool CheckFieldNameExistsInCurrentAndParentSite(SPWeb web, string fieldName)
    {
      bool preCheck = false;
      try
      {
        bool isChild = web.Fields.ContainsField(fieldName);
        if (isChild)
        {
          // Can throw when ContainsField matched the string only as a display name. The catch
          // below logs this and returns false.
          string spfieldname = web.Fields.GetFieldByInternalName(fieldName).Title;
          if (spfieldname.Equals(fieldName))
          {
            LogHelper.LogLevelMessage(LogLevel.Normal, Messages.Renamed_Filed_Column_Check, fieldName, web.Url);
            preCheck = true;
            return preCheck;
          }
        }

        // Reassigning the parameter lets the catch log the URL of the level where the failure
        // happened.
        web = web.ParentWeb;
        if (web != null)
        {
          return CheckFieldNameExistsInCurrentAndParentSite(web, fieldName);
        }
      }
      catch (Exception ex)
      {
        if (web != null)
          LogHelper.LogMessage(Messages.RemoteDeployer_CheckFieldNameExistsInCurrentAndParentSite_Index_was_out_of_range_while_checking_for_field____0____on_site____1__, fieldName, web.Url, ex);
        else
          LogHelper.LogMessage(Messages.RemoteDeployer_CheckFieldNameExistsInCurrentAndParentSite_Index_was_out_of_range_while_checking_for_field____0____, fieldName, ex);
      }
      return false;
    }
    /// <summary>
    /// Opens the site's root web and adds each column as XML. It skips columns whose type equals
    /// the literal below and columns that CheckFieldNameExistsInCurrentAndParentSite already finds.
    /// Each added field gets its remaining properties and Sealed applied afterwards. The result
    /// holds SPFieldData only for fields actually created. A failing column is logged and skipped,
    /// and only setup failures fault.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public SPFieldData[] CreateSiteColumns(string siteUrl, SPFieldData[] siteColumnsToAdd)
    {
      XmlDocument tempXmlDoc;
      SPField spField;
      String newName = String.Empty;
      SPWeb spWeb = null;
      List<SPFieldData> spFieldsCreated;
      try
      {
        using (SPSite spSite = new SPSite(siteUrl))
        {
          using (spWeb = spSite.OpenWeb())
          {
            if (null == spWeb)
              throw new NullReferenceException(string.Format(Messages.Handler_WebObjectNull, siteUrl));

            spFieldsCreated = new List<SPFieldData>(siteColumnsToAdd.Length);

            foreach (SPFieldData siteColumnToAdd in siteColumnsToAdd)
            {
              newName = String.Empty;
              LogHelper.LogMessage(Messages.RemoteDeployer_CreateSiteColumns_Creating_SiteColumn___0____on_SiteCollection___1__, siteColumnToAdd.Title, siteUrl);
              try
              {
                // A null TypeAsString throws here and is handled by the per-column catch, so only
                // that column is skipped.
                if (!siteColumnToAdd.TypeAsString.Equals("micr"))
                {
                  if (!CheckFieldNameExistsInCurrentAndParentSite(spWeb, siteColumnToAdd.InternalName))
                  {
                    tempXmlDoc = new XmlDocument();
                    tempXmlDoc.LoadXml(siteColumnToAdd.SchemaXml);
                    if (tempXmlDoc.DocumentElement != null)
                    {
                      // SourceID is dropped before either add path, so neither the plain nor the
                      // renamed XML carries it.
                      tempXmlDoc.DocumentElement.RemoveAttribute("SourceID");
                      try
                      {
                        // On a name clash, counters are tried until one is free. With "Region" and
                        // "Region1" taken, i reaches 2, and the XML is added with Name "Region2".
                        if (spWeb.AvailableFields.ContainsField(siteColumnToAdd.InternalName))
                        {
                          var i = 0;
                          var hiddenFlag = true;
                          var spfName = "";
                          while (hiddenFlag)
                          {
                            i = i + 1;
                            var breakname = siteColumnToAdd.InternalName + i;
                            if (!spWeb.AvailableFields.ContainsField(breakname))
                            {
                              hiddenFlag = false;
                            }
                            // Rebuilt on each pass. Only the value from the pass that found a free
                            // name is used.
                            spfName = ContentTypeUtils.ReplaceXmlAttributeValue(tempXmlDoc.InnerXml, "Name", breakname);
                          }
                          // AddFieldAsXml returns the internal name SharePoint assigned, which is
                          // used below to fetch the new field.
                          newName = spWeb.Fields.AddFieldAsXml(spfName);
                          siteColumnToAdd.SchemaXml = spfName;

                        }
                        else
                        {
                          newName = spWeb.Fields.AddFieldAsXml(tempXmlDoc.InnerXml);
                        }
                      }
                      catch (Exception)
                      {
                        try
                        {
                          LogHelper.LogMessage(Messages.Renamed_Here_Test, siteColumnToAdd.Title, siteColumnToAdd.TypeAsString, siteColumnToAdd.Hidden, siteColumnToAdd.Sealed, siteColumnToAdd.ReadOnlyField, siteUrl);

                          // Retries once without the attribute named in the message resources. A
                          // second failure leaves newName empty, so the column is not added to the
                          // results.
                          tempXmlDoc.DocumentElement.RemoveAttribute(Messages.RemoteDeployer_CreateSiteColumns_Retry_Removed_Attribute);
                          newName = spWeb.Fields.AddFieldAsXml(tempXmlDoc.InnerXml);
                          LogHelper.LogMessage(Messages.RemoteDeployer_CreateSiteColumns_Column__0__added_on_retry, siteColumnToAdd.Title);
                        }
                        catch (Exception fnfe)
                        {
                          LogHelper.LogMessage(Messages.Field_Not_Found_Exception, siteColumnToAdd.Title, siteColumnToAdd.TypeAsString, siteColumnToAdd.Hidden, siteColumnToAdd.Sealed, siteColumnToAdd.ReadOnlyField, siteUrl, fnfe);
                        }
                      }
                    }


                    // An empty newName means the column was not added, so it falls through without
                    // a result entry.
                    if (!newName.Equals(String.Empty))
                    {
                      spField = spWeb.Fields.GetFieldByInternalName(newName);

                      // Update the rest of its attributes
                      try
                      {
                        // Syncs the data to the name SharePoint actually assigned before
                        // properties are copied and the result is built.
                        siteColumnToAdd.InternalName = spField.InternalName;
                        DataUtils.UpdateSPFieldFromSPFieldData(spField, siteColumnToAdd);
                        spField.Update();
                      }
                      catch (Exception ex)
                      {
                        LogHelper.LogMessage(Messages.Handler_Error_CannotModifyProperty, newName, ex);
                      }

                      // Workaround, some Field attributes cannot be set before adding the field, eg. SPField.Sealed
                      if (spField.Sealed != siteColumnToAdd.Sealed)
                      {
                        // Fetched again after the earlier Update before Sealed is set on its own.
                        // A failure here is only logged.
                        spField = spWeb.Fields.GetFieldByInternalName(newName);
                        try
                        {
                          spField.Sealed = siteColumnToAdd.Sealed;
                          spField.Update();
                        }
                        catch (Exception ex)
                        {
                          LogHelper.LogMessage(Messages.Handler_Error_CannotModifyProperty, newName, ex);
                        }
                      }
                      LogHelper.LogMessage(Messages.Handler_Info_AddSPFieldFromString, spField.Type);

                      // add to list of fields created
                      spFieldsCreated.Add(DataUtils.CreateSPFieldDataFromSPField(spField));
                      LogHelper.LogMessage(Messages.RemoteDeployer_CreateSiteColumns_Column__0__created, siteColumnToAdd.Title);
                      continue;
                    }
                  }
                }
              }
              catch (Exception ex)
              {
                LogHelper.LogMessage(Messages.Handler_Error_ExceptionOccured_AddSPFieldFromString, siteColumnToAdd.Title, siteColumnToAdd.TypeAsString, siteColumnToAdd.Hidden, siteColumnToAdd.Sealed, siteColumnToAdd.ReadOnlyField, siteUrl, ex);
              }
            }
            // The parameter is reused as the return value and now holds only the created fields.
            siteColumnsToAdd = spFieldsCreated.ToArray();
          }
        }
        return siteColumnsToAdd;
      }
      catch (Exception ex)
      {
        LogHelper.LogMessage(Messages.Handler_Error_CreateSiteColumns, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        // Runs on every path. spWeb is null when SPSite construction or OpenWeb failed before
        // assignment.
        SharePointHelper.DisposeWebAndSite(spWeb);
        spFieldsCreated = null;
      }
    }

    // Content Types ---------------------------------------------------------

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
    {
      // Returns the web's AvailableContentTypes converted to data objects. An empty URL, a null
      // web or any conversion error is logged and rethrown as a FaultException<ExceptionDetail>,
      // and the web is released in finally.
      GetContentTypesResponse response = null;
      SPWeb web = null;
      try
      {
        /* validate input parameters */

        if (string.IsNullOrEmpty(request.Url))
          throw new ArgumentOutOfRangeException("request.Url");

        /* initialize the requested web */

        web = SharePointHelper.OpenWeb(request.Url);

        /* validate SPWeb object */

        if (null == web)
          throw new InvalidOperationException(String.Format(Messages.Handler_WebObjectNull, request.Url));

        LogHelper.LogMessage(Messages.Info_Handler_GetSiteContentTypes, request.Url);

        /* return content types */

        response = new GetContentTypesResponse
        {
          ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes)
        };

        LogHelper.LogMessage(Messages.Info_Handler_GetSiteContentTypes_DoneOK, request.Url);
        return response;
      }
      catch (Exception ex)
      {
        LogHelper.LogMessage(Messages.Handler_Error_GetSiteContentTypes, request.Url, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        SharePointHelper.DisposeWebAndSite(web);
      }
    }
  }
}
