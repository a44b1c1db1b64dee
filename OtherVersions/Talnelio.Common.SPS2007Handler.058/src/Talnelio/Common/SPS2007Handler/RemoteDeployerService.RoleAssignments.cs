/*
 * Exposes remote operations that read and change SharePoint permissions, namely site role
 * definitions and the role assignments and inheritance of lists and list items, plus a query for
 * publishing page layouts. Each operation opens its own SPWeb (or SPSite) from the given URL, does
 * its work, and releases it in a finally block, so no SharePoint object is shared between calls.
 * Any exception is logged and rethrown as a FaultException<ExceptionDetail> so the caller receives
 * a service fault. Role assignment XML is applied through ApplyRoleAssignmentsXml and read back
 * through SerializeRoleAssignments, whose root carries Cleared="True".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using PublishingPage = Microsoft.SharePoint.Publishing.PublishingPage;

namespace Talnelio.Common.SPS2007Handler
{
  public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
  {

    /// <summary>
    /// Makes the site's role definitions match the XML: site definitions whose ID is absent from
    /// the XML are deleted, matching ones are overwritten, and the remaining XML entries are
    /// created or merged by name. All changes are committed with one web.Update at the end.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void SetSiteRoles(string siteUrl, string newRolesXml)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        var xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(newRolesXml);
        var xmlNodes = new Dictionary<int, XmlNode>();
        var newRoleDefFromXml = new List<XmlNode>();
        // Only the first child with a given positive ID is matched by ID. Duplicates and IDs of
        // zero or below go to the "new" list, so for IDs 5, 5 and 0 the first 5 is keyed and the
        // second 5 and the 0 are treated as new roles.
        foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
        {
          // A missing or non-numeric ID attribute throws here and ends the whole call as a fault
          // before anything on the site is changed.
          var roleId = int.Parse(childNode.Attributes["ID"].Value);
          if (!xmlNodes.ContainsKey(roleId) && roleId > 0)
            xmlNodes.Add(roleId, childNode);
          else
            newRoleDefFromXml.Add(childNode);
        }

        // Definitions inherited from the parent cannot be edited or deleted here, so the web first
        // gets its own copy of them.
        if (!web.HasUniqueRoleDefinitions)
          web.RoleDefinitions.BreakInheritance(true, true);

        var roleDefForDelete = new List<SPRoleDefinition>();
        var roleDefForEdit = new List<SPRoleDefinition>();
        LogHelper.LogInfo("Try to sort RoleDefinitions");
        // Every existing definition is sorted into exactly one list: delete if the XML has no
        // entry with its ID, otherwise edit.
        foreach (SPRoleDefinition roleDefinition in web.RoleDefinitions)
        {
          if (!xmlNodes.ContainsKey(roleDefinition.Id))
            roleDefForDelete.Add(roleDefinition);
          else
            roleDefForEdit.Add(roleDefinition);
        }
        // A known id that no definition on the site has is created as a new role.
        foreach (var pair in xmlNodes)
          if (!roleDefForEdit.Exists(r => r.Id == pair.Key))
            newRoleDefFromXml.Add(pair.Value);

        LogHelper.LogInfo("Try to delete RoleDefinition");

        // Deletion runs after the enumeration above has finished, so the collection is not changed
        // while it is being walked.
        foreach (var roleDefinition in roleDefForDelete)
        {
          web.RoleDefinitions.DeleteById(roleDefinition.Id);
        }

        LogHelper.LogInfo("Try to Update RoleDefinition");
        foreach (var roleDefinition in roleDefForEdit)
        {
          var node = xmlNodes[roleDefinition.Id];
          var originalDescr = node.Attributes["Description"].Value;
          var orginalName = node.Attributes["NAme"].Value;
          var permisionStr = node.Attributes["BasePermissions"].Value;
          ulong longPermissions;
          SPBasePermissions basePermissions;
          // BasePermissions may be a numeric mask or enum names; a name string is parsed
          // case-insensitively and may hold several comma-separated names such as "ViewListItems,
          // Open", which are combined as flags.
          if (ulong.TryParse(permisionStr, out longPermissions))
            basePermissions = (SPBasePermissions)longPermissions;
          else
            basePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), permisionStr, true);

          roleDefinition.Description = originalDescr;
          roleDefinition.Name = orginalName;
          roleDefinition.BasePermissions = basePermissions;

          roleDefinition.Update();
        }

        LogHelper.LogInfo("Try to Add RoleDefinition");
        //Add new
        foreach (var xmlNode in newRoleDefFromXml)
        {
          var newRole = new SPRoleDefinition();
          var originalDescr = xmlNode.Attributes["Description"].Value;
          var originalName = xmlNode.Attributes["NAme"].Value;
          var permisionStr = xmlNode.Attributes["BasePermissions"].Value;
          ulong longPermissions;
          SPBasePermissions basePermissions;
          if (ulong.TryParse(permisionStr, out longPermissions))
            basePermissions = (SPBasePermissions)longPermissions;
          else
            basePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), permisionStr, true);

          // When a definition with this name already exists, for example one whose ID did not
          // match, it is updated in place instead of adding a second definition with the same
          // name.
          if (DeployerHelpers.RoleDefinitionExists(web, originalName))
          {
            var permittedRole = web.RoleDefinitions[originalName];

            permittedRole.Description = originalDescr;
            permittedRole.BasePermissions = basePermissions;
            permittedRole.Update();
          }
          else
          {
            newRole.Description = originalDescr;
            newRole.Name = originalName;
            newRole.BasePermissions = basePermissions;

            web.RoleDefinitions.Add(newRole);
          }
        }
        web.Update();
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("error set site roles for web {0} message: {1}", siteUrl, ex);
        // The original exception is logged, then wrapped so its details and message reach the
        // service client.
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Applies role assignment XML to a whole list. The method either returns true or throws a
    /// fault, so callers never see false.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool SetListRoleAssignments(string siteUrl, Guid listId, string newRoleAssignmentXml)
    {
      bool result = false;
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        SPList list = web.Lists[listId];
        ApplyRoleAssignmentsXml(list.RoleAssignments, newRoleAssignmentXml);
        list.Update();
        result = true;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("error set item permissions: {0}", ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }

      return result;
    }

    /// <summary>
    /// Returns the item's role assignments as XML from SerializeRoleAssignments, or the marker
    /// element NotUniqueRoleAssignments when the item still inherits its permissions, so callers
    /// can tell inherited from explicitly empty.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        var targetList = web.Lists[listId];
        // The explicit null checks replace a bare null dereference with a message naming the list,
        // item and site; that message becomes the fault text.
        if (targetList == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));
        var listItem = DeployerHelpers.GetItemElevated(targetList, itemId);
        if (listItem == null)
          throw new NullReferenceException(string.Format("Cannot get list item by ID [{0}] from List listId [{1}] from site [{2}]",
            itemId, listId, siteUrl));

        if (listItem.HasUniqueRoleAssignments)
          return SerializeRoleAssignments(listItem.RoleAssignments);

        return "<NotUniqueRoleAssignments/>";
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("error set item permissions: {0}", ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Applies role assignment XML to a single item while preserving its approval state. If a
    /// publish is pending or the item is approved in a moderated list, the item is taken offline or
    /// set to Draft first. After the assignments change, the captured moderation date, user and
    /// comment are handed back to UpdateListItem to re-approve it. Returns true or throws a fault.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool SetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, string newRoleAssignmentXml)
    {
      bool status = false;
      string moderatorComment = string.Empty;
      DateTime? moderationDate = null;
      SPUser moderativeUser = null;

      SPWeb sourceSite = null;
      SPWeb impersonatedWeb = null;
      try
      {
        sourceSite = DeployerHelpers.OpenWebByUrl(siteUrl);
        // The item is worked on through a web opened as the first site administrator, so the site
        // needs at least one entry in SiteAdministrators.
        impersonatedWeb = DeployerHelpers.OpenWebAsUser(siteUrl, sourceSite.SiteAdministrators[0]);
        SPList targetList = impersonatedWeb.Lists[listId];
        if (targetList == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));

        SPListItem listitem = DeployerHelpers.GetItemElevated(targetList, itemId);
        if (listitem == null)
          throw new NullReferenceException(string.Format("Cannot get list item by ID [{0}] from List listId [{1}] from site [{2}]", itemId, listId, siteUrl));
        LogHelper.LogInfo("Try set role permissions for file [{0}]", listitem.Url);


        // Moderation date, user and comment are captured before the file is taken offline so they
        // can be restored when the item is approved again below.
        if (DeployerHelpers.IsPublishPending(listitem))
        {
          try
          {
            LogHelper.LogInfo("Try to Checkout");

            moderationDate = (DateTime)listitem["Modified_x0020_Date"];
            moderativeUser = DeployerHelpers.ResolveUserFromLookup(impersonatedWeb, listitem["Modified_x002c__x0020_M_x002e__x0020_Od"]);
            if (listitem.ModerationInformation != null)
            {
              moderatorComment = listitem.ModerationInformation.Comment;
            }
            listitem.File.TakeOffline();
            // The item is re-read from the file after TakeOffline, and status records that an
            // approval must follow. A failure here is only logged; the permission change still
            // goes ahead with status false.
            listitem = listitem.File.Item;
            status = true;
          }
          catch (Exception ex)
          {
            LogHelper.LogInfo("Cannot checkout element: {0}", ex);
            status = false;
          }
        }
        // The stored moderation status is compared as a string against the integer value of
        // TSP_Approved converted to text.
        string approvalStatus = listitem["_ModerationStatus"].ToString();
        int SPModerationStatusApproved = (int)TSPModerationStatusType.TSP_Approved;
        if (string.Equals(approvalStatus, SPModerationStatusApproved.ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
          if (targetList.EnableModeration)
          {
            // An approved item in a moderated list is moved to Draft with SystemUpdate, which
            // leaves version and modified metadata untouched, and status then triggers re-approval
            // below.
            listitem["_ModerationStatus"] = (int)SPModerationStatusType.Draft;
            listitem.SystemUpdate();
            status = true;
          }
        }
        ApplyRoleAssignmentsXml(listitem.RoleAssignments, newRoleAssignmentXml);
        // Re-approval runs when either branch above changed the item or when the helper reports
        // the version as published.
        if (status || DeployerHelpers.IsVersionPublished(listitem))
        {
          try
          {
            LogHelper.LogInfo("Trying SetModerationStatus");
            // The item is fetched again by ID so UpdateListItem works on a fresh copy after the
            // role changes and the SystemUpdate.
            listitem = DeployerHelpers.GetItemElevated(targetList, listitem.ID);
            UpdateListItem(listitem, true, TSPModerationStatusType.TSP_Approved, moderatorComment, moderationDate, moderativeUser);
          }
          catch (Exception ex)
          {
            // A failed re-approval is logged and swallowed, so the new permissions stay in place
            // and the method still returns true.
            LogHelper.LogInfo("Error SetModerationStatus: {0}", ex);
          }
        }

      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("error set item permissions: {0}", ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(impersonatedWeb);
        DeployerHelpers.DisposeWeb(sourceSite);
      }

      // The return value does not depend on status; a failure anywhere else surfaces as a fault
      // instead.
      return true;
    }

    /// <summary>
    /// Writes one RoleAssignment element per pairing of member and bound role. A member holding
    /// roles 1073741826 and 1073741827 yields two elements with the same Member ID, and an empty
    /// collection yields only the root element.
    /// </summary>
    private static string SerializeRoleAssignments(SPRoleAssignmentCollection coll)
    {
      StringBuilder builder = new StringBuilder();
      using (StringWriter writer = new StringWriter(builder, CultureInfo.InvariantCulture))
      {
        using (XmlTextWriter xmlTextWriter = new XmlTextWriter(writer))
        {
          xmlTextWriter.WriteStartElement("RoleAssignments");
          xmlTextWriter.WriteAttributeString("Cleared", "True");
          foreach (SPRoleAssignment roleAssignment in coll)
          {
            foreach (SPRoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings)
            {
              xmlTextWriter.WriteStartElement("RoleAssignment");

              xmlTextWriter.WriteAttributeString("Member", roleAssignment.Member.ID.ToString());
              xmlTextWriter.WriteAttributeString("Role", roleDefinition.Id.ToString());
              xmlTextWriter.WriteEndElement();
            }
          }
          // The root is closed before the builder is read, so the returned string is complete XML.
          xmlTextWriter.WriteEndElement();
          xmlTextWriter.Close();
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Returns the site's role definitions in SharePoint's own XML form; the value is taken before
    /// the finally block releases the web.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string GetRoleDefinitions(string siteUrl)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        return web.RoleDefinitions.Xml;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("Error get role definitions: {0}", ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Returns the page layout names of a publishing site, or an empty list when
    /// IsPublishingSiteSafe or IsPublishingWeb rejects it. Those two early exits are logged and are
    /// not errors.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<string> GetPageLayouts(string publishingSiteUrl)
    {
      List<string> lst;
      var result = new List<string>();
      try
      {
        LogHelper.LogInfo("Get page layouts for {0}", publishingSiteUrl);
        result = new List<string>();

        // The site collection is released by the using block, while the web opened inside it is
        // released by the nested finally, so both are freed on every return path.
        using (var targetSite = DeployerHelpers.OpenSite(publishingSiteUrl))
        {
          if (!IsPublishingSiteSafe(targetSite))
          {
            LogHelper.LogInfo("READ ONLY EXIT for {0}", publishingSiteUrl);
            return result;
          }

          SPWeb publishingWeb = null;
          try
          {
            publishingWeb = DeployerHelpers.OpenWebByUrl(publishingSiteUrl);

            if (!IsPublishingWeb(publishingWeb))
            {
              LogHelper.LogInfo("no Publishing Web {0}", publishingSiteUrl);
              lst = result;
              return lst;
            }

            // Layouts are read from the site collection and not from the web; the web is opened
            // only to run the publishing check.
            result = GetPageLayoutNames(targetSite);
            LogHelper.LogInfo("{0} page layout(s) found for {1}", result.Count, publishingSiteUrl);
          }
          finally
          {
            DeployerHelpers.DisposeWeb(publishingWeb);
          }
        }
        lst = result;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("error get PageLayouts: {0}", ex.Message);
        // In this operation only the exception message is logged, and the fault is built from the
        // ExceptionDetail alone.
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
      }

      return lst;
    }

    /// <summary>
    /// Gives the item its own permissions, copying the inherited assignments when
    /// copyRoleAssignments is true. An item that already has unique assignments is left unchanged
    /// and the call still returns true.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        var targetList = web.Lists[listId];
        if (targetList == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));
        var listItem = DeployerHelpers.GetItemElevated(targetList, itemId);

        if (listItem == null)
          throw new NullReferenceException(string.Format("Cannot get list item by ID [{0}] from List listId [{1}] from site [{2}]", itemId, listId, siteUrl));

        if (!listItem.HasUniqueRoleAssignments)
          listItem.BreakRoleInheritance(copyRoleAssignments);
        else
        {
          LogHelper.LogInfo("File \"{0}\" already has unique role assignments. Not Break Inheritance", listItem.Name);
        }
        return true;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("Break Role Inheritance Failed for item [{0}] in list [{1}] from [{2}] Message:  {3}",
          itemId, listId, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Makes the item inherit permissions from its parent again, discarding any unique assignments.
    /// It runs unconditionally, whatever the current inheritance state.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        var targetList = web.Lists[listId];
        if (targetList == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));
        var listItem = DeployerHelpers.GetItemElevated(targetList, itemId);

        if (listItem == null)
          throw new NullReferenceException(string.Format("Cannot get list item by ID [{0}] from List listId [{1}] from site [{2}]",
            itemId, listId, siteUrl));

        listItem.ResetRoleInheritance();

        return true;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("Reset Role Inheritance Failed for item [{0}] in list [{1}] from [{2}] Message:  {3}",
          itemId, listId, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// List-level counterpart of BreakListItemRoleInheritance: inheritance is broken only when the
    /// list does not already have unique assignments, and either way the call returns true.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
    {
      SPList list = null;
      SPWeb web = null;
      try
      {
        LogHelper.LogInfo("BreakListRoleInheritance for [{0}] in list [{1}]", siteUrl, listId);
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        list = web.Lists[listId];
        if (list == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));

        if (!list.HasUniqueRoleAssignments)
        {
          list.BreakRoleInheritance(copyRoleAssignments);
          list.ParentWeb.Dispose();
        }
        else
        {
          LogHelper.LogInfo("List \"{0}\" already has unique role assignments. Not Break Inheritance", list.Title);
        }
        LogHelper.LogInfo("BreakListRoleInheritance exit, for [{0}] in list [{1}]", siteUrl, listId);
        return true;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("Break Role Inheritance Failed for list [{0}] from [{1}] Message:  {2}",
          listId, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

    /// <summary>
    /// Makes the list inherit permissions from its web again; the reset is not checked against the
    /// current state and returns true unless SharePoint throws.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool ResetListRoleInheritance(string siteUrl, Guid listId)
    {
      SPWeb web = null;
      try
      {
        web = DeployerHelpers.OpenWebByUrl(siteUrl);
        var targetList = web.Lists[listId];

        if (targetList == null)
          throw new NullReferenceException(string.Format("Cannot get list by listId [{0}] from site [{1}]", listId, siteUrl));

        targetList.ResetRoleInheritance();

        return true;
      }
      catch (Exception ex)
      {
        LogHelper.LogInfo("Reset Role Inheritance Failed for list [{0}] from [{1}] Message:  {2}",
          listId, siteUrl, ex);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
      }
      finally
      {
        DeployerHelpers.DisposeWeb(web);
      }
    }

  }


}
