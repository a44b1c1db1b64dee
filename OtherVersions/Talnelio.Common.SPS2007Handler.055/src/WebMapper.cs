/*
 * Maps SharePoint SPWeb and SPUser objects onto plain TSPWeb and TSPUser objects by copying their
 * properties. The quick launch navigation of a web is read through a navigation migrator, which is
 * resolved once through DataUtils.GetIOC when the class is first used. ConvertWeb logs any failure
 * with the web's URL and rethrows it. ConvertUser turns a null user into null.
 */
using System;
using System.Xml;
using System.Linq;

using System.Collections.Generic;

using System.Web;
using System.Security.Principal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;

using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

using Microsoft.SharePoint.Navigation;

class WebMapper
{
    static readonly Talnelio.Common.SPS2007Handler.Navigation.INavigationMigrator navigationMigrator;

    /// <summary>
    /// The static constructor runs once per application domain, so every conversion shares this
    /// single migrator instance.
    /// </summary>
    static WebMapper()
    {
        navigationMigrator = DataUtils.GetIOC<Talnelio.Common.SPS2007Handler.Navigation.INavigationMigrator>();
    }
     
    /// <summary>
    /// A null web and any failure while reading its properties, the quick launch read included, end
    /// in the catch block. That block logs and rethrows with the original stack trace.
    /// </summary>
    internal static TSPWeb ConvertWeb(SPWeb spweb)
    {
        try
        {
            if (spweb == null)
                throw new ArgumentNullException("spWeb");

            TSPWeb result = new TSPWeb()
            {
                AllowAnonymousAccess = spweb.AllowAnonymousAccess,
                Author = ConvertUser(spweb.Author),
                Configuration = spweb.Configuration,
                CurrentUser = ConvertUser(spweb.CurrentUser),
                Description = spweb.Description,
                HasUniqueRoleAssignments = spweb.HasUniqueRoleAssignments,
                HasUniqueRoleDefinitions = spweb.HasUniqueRoleDefinitions,
                Id = spweb.ID,
                Language = spweb.Language,
                QuickLaunch = navigationMigrator.ReadQuickLaunch(spweb),
            };
            if (spweb.Properties != null)
            {
                // PropertyBag is left at its default when the web has no properties. The
                // dictionary is presized to the bag's count. Keys come from the web's
                // StringDictionary-based property bag and are therefore lowercase and unique, so
                // Add cannot meet a duplicate.
                if (spweb.Properties.Count > 0)
                {
                    result.PropertyBag = new Dictionary<string, string>(spweb.Properties.Count);
                    foreach (string key in spweb.Properties.Keys)
                        result.PropertyBag.Add(key, spweb.Properties[key]);
                }
            }
            result.Title = spweb.Title;
            result.Url = spweb.Url;
            result.WebTemplate = spweb.WebTemplate;
            result.WebTemplateId = spweb.WebTemplateId;
            return result;
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog("Error while trying to convert SPWeb: {0} (exception: {1})", (spweb == null ? "spweb is NULL" : spweb.Url), ex);
            throw;
        }
    }

    /// <summary>
    /// Null maps to null, so Author and CurrentUser on a converted web can be null.
    /// </summary>
    internal static TSPUser ConvertUser(SPUser spuser)
    {
        if (spuser == null)
            return null;
        return new TSPUser()
        {
            Email = spuser.Email,
            Id = spuser.ID,
            IsDomainGroup = spuser.IsDomainGroup,
            IsSiteAdmin = spuser.IsSiteAdmin,
            IsSiteAuditor = spuser.IsSiteAuditor,
            LoginName = spuser.LoginName,
            Name = spuser.Name,
            Notes = spuser.Notes,
            Sid = spuser.Sid,
            Xml = spuser.Xml,
        };
    }
}
