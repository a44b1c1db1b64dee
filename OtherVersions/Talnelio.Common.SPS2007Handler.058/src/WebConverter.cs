/*
 * Copies the properties of a SharePoint web and its users into plain TSPWeb and TSPUser objects.
 * The static constructor resolves the quick-launch reader once through DataUtils.GetIOC, and every
 * call shares it. Any failure while converting a web is logged with the web's URL and then
 * rethrown, so callers still get the original exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Navigation;

internal class WebConverter
{
    private static readonly INavigationMigrator navigationMigrator;

    static WebConverter()
    {
        navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
    }

    internal static TSPWeb ConvertWeb(SPWeb web)
    {
        try
        {
            if (web == null)
                throw new ArgumentNullException("web");
            var result = new TSPWeb();
            result.AllowAnonymousAccess = web.AllowAnonymousAccess;
            result.Author = ConvertUser(web.Author);
            result.Configuration = web.Configuration;
            result.CurrentUser = ConvertUser(web.CurrentUser);
            result.Description = web.Description;
            result.HasUniqueRoleAssignments = web.HasUniqueRoleAssignments;
            result.HasUniqueRoleDefinitions = web.HasUniqueRoleDefinitions;
            result.Id = web.ID;
            result.Language = web.Language;
            result.QuickLaunch = navigationMigrator.ReadQuickLaunch(web);
            var properties = web.Properties;
            // PropertyBag stays unset when the web has no properties. Otherwise a dictionary sized
            // to the count receives each key with its value.
            if (properties != null && web.Properties.Count > 0)
            {
                result.PropertyBag = new Dictionary<string, string>(web.Properties.Count);
                foreach (string key in web.Properties.Keys)
                {
                    result.PropertyBag.Add(key, web.Properties[key]);
                }
            }
            result.Title = web.Title;
            result.WebTemplate = web.WebTemplate;
            result.Url = web.Url;
            result.WebTemplateId = web.WebTemplateId;
            return result;
        }
        catch (Exception exception)
        {
            // The web is checked for null again here because the ArgumentNullException above is
            // thrown inside the try and lands in this handler.
            LogHelper.LogInfo("Failed convert to internal object of Web {0}\r\nException - {1}",
                web == null ? "null" : web.Url, exception);
            throw;
        }
    }

    internal static TSPUser ConvertUser(SPUser user)
    {
        // A null user converts to null, so ConvertWeb can pass Author and CurrentUser without
        // checking them first.
        if (user == null)
        {
            return null;
        }
        return new TSPUser()
        {
            Email = user.Email,
            Id = user.ID,
            IsDomainGroup = user.IsDomainGroup,
            IsSiteAdmin = user.IsSiteAdmin,
            IsSiteAuditor = user.IsSiteAuditor,
            LoginName = user.LoginName,
            Name = user.Name,
            Notes = user.Notes,
            Sid = user.Sid,
            Xml = user.Xml
        };
    }
}
