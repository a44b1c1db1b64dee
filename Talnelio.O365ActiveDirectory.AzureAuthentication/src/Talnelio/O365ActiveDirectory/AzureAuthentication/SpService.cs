/*
 * Wraps SharePoint client object model calls for one site URL. Every operation gets a fresh
 * ClientContext from GetClientContext. That method fetches an access token from
 * AzureAppAuthentication and attaches it, with a fixed user agent, to each request, then runs an
 * empty query to prove the context works. The read methods load SharePoint objects and map them to
 * contract types such as SpSite, SpList, SpFolder and SpProperty. GetSite returns null on any
 * error, while GetSiteGroups, LoadChildItems and GetItemProperties return an empty list, so
 * callers cannot tell a failure from an empty result. GetClientContext itself rethrows. Two static
 * helpers translate list template numbers and field type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Security.Cryptography;
using Microsoft.SharePoint.Client;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    public class SpService
    {
        #region Private

        /// <summary>
        /// Set as the User-Agent of every request a context from GetClientContext makes.
        /// </summary>
        public const string UserAgent = "ISV|TalnelioInc|TalnelioDeployerforOffice365/V3.4";
        private const string _spConnectionString = "SPConnection";

        #endregion

        #region Fields

        private ClientContext _ctx;

        private string _userName;
        private string _password;
        private string _site;
        private SharePointOnlineCredentials _credentials;
        #endregion

        #region Properties

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
        public string Site
        {
            get
            {
                return _site;
            }
            set
            {
                _site = value;
            }
        }
        public string GetServerUrl
        {
            get
            {
                var uri = new Uri(Site);
                return uri.AbsoluteUri.Split(new string[] { "://" }, StringSplitOptions.None)[0] + "://" + uri.Host;
            }
        }
        private SharePointOnlineCredentials Credentials
        {
            get
            {
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }
        #endregion

        #region CTor

        public int index = 1;

        /// <summary>
        /// Only stores the URL; no token is fetched and nothing is contacted until a method calls
        /// GetClientContext.
        /// </summary>
        public SpService(string siteUrl)
        {
            Site = siteUrl;
        }
        #endregion Ctor
        #region Public Methods

        /// <summary>
        /// True only when a token was obtained and the probe query in GetClientContext succeeded; a
        /// null token or any exception gives false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (GetClientContext(Site) != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public SpSite GetSite()
        {
            Microsoft.SharePoint.Client.Web web;

            try
            {
                ClientContext ctx = GetClientContext(Site);

                if (ctx != null)
                {
                    web = ctx.Web;
                    ctx.ExecuteQuery();

                    // Only these properties are requested; reading any other property of web
                    // afterwards would throw.
                    ctx.Load(web, w => w.Id, w => w.Title, w => w.Description, w => w.Url);
                    ctx.ExecuteQuery();

                    // SiteUrl is set to the web's own URL, so LoadChildItems on the result opens a
                    // context for this web.
                    return new SpSite() { GUID = web.Id, Name = web.Title, Url = web.Url, SiteUrl = web.Url };
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each call fetches a token and builds a new context; nothing is cached in this class.
        /// </summary>
        public ClientContext GetClientContext(string url = null)
        {
            try
            {
                ClientContext ctx = null;

                // Result blocks until the token call finishes; a failure there surfaces as an
                // exception that the catch rethrows.
                string accessToken = AzureAppAuthentication.GetAuthenticationResult(url).Result.AccessToken;

                if (accessToken != null)
                {
                    // Anonymous mode keeps the client library from adding its own credentials, so
                    // the bearer header set below is the only authentication sent.
                    ctx = new ClientContext(url)
                    {
                        AuthenticationMode = ClientAuthenticationMode.Anonymous
                    };

                    // The handler captures this one token, so every request made through this
                    // context carries the same token.
                    ctx.ExecutingWebRequest += delegate (object sender, WebRequestEventArgs e)
                    {
                        e.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + accessToken;

                        e.WebRequestExecutor.WebRequest.UserAgent = UserAgent;
                    };

                    // Probe round trip: an unreachable URL or a rejected token throws here, so
                    // callers get either a working context or an exception, or null when the token
                    // is null.
                    ctx.ExecuteQuery();
                }

                return ctx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Maps list base template numbers to SpListType; any number not listed, such as 105 or
        /// 107, gives Unknown.
        /// </summary>
        public static SpListType GetSpListType(int type)
        {
            switch (type)
            {
                case 100:
                    return SpListType.GenericList;
                case 101:
                    return SpListType.DocumentLibrary;
                case 102:
                    return SpListType.Survey;
                case 103:
                    return SpListType.Links;
                case 104:
                    return SpListType.Announcements;
                case 106:
                    return SpListType.Events;
                case 108:
                    return SpListType.DiscussionBoard;
                case 109:
                    return SpListType.PictureLibrary;
                default:
                    return SpListType.Unknown;
            }
        }


        #endregion


        #region Get


        /// <summary>
        /// Queries the site passed in, not the Site property. Groups are visible and have no
        /// e-mail, and Sid holds the numeric group id as a string, e.g. 5 becomes "5".
        /// </summary>
        public List<SpSecurityEntity> GetSiteGroups(string site)
        {
            List<SpSecurityEntity> result;
            try
            {
                ClientContext ctx = GetClientContext(site);

                GroupCollection GroupCollection = ctx.Web.SiteGroups;
                ctx.Load(GroupCollection);
                ctx.ExecuteQuery();

                result = GroupCollection.Select(g => new SpSecurityEntity()
                    {
                        DisplayName = g.Title,
                        Email = null,
                        IsGroup = true,
                        Name = g.LoginName,
                        Sid = g.Id.ToString(),
                        IsVisible = true,
                    }).ToList();
            }
            catch (Exception)
            {
                result = new List<SpSecurityEntity>();
            }
            return result;
        }

        /// <summary>
        /// The children of a site are its sub sites and its visible lists; those of a list or a
        /// folder are its folders. Any error yields an empty list, as for GetSiteGroups.
        /// </summary>
        public List<SpItem> LoadChildItems(SpItem item)
        {
            List<SpItem> result = new List<SpItem>();
            try
            {
                // The context is opened on the item's SiteUrl, so children of a sub site are read
                // from that sub site.
                ClientContext ctx = GetClientContext(item.SiteUrl);
                if (item is SpSite)
                {
                    Microsoft.SharePoint.Client.Web web = ctx.Web;
                    // Both collections are loaded in a single round trip.
                    ctx.Load(web.Webs);
                    ctx.Load(web.Lists);
                    ctx.ExecuteQuery();

                    // Sub sites inherit this item as Parent and use their own URL as SiteUrl.
                    result.AddRange(web.Webs.Select(w => new SpSite() { GUID = w.Id, Name = w.Title, Url = w.Url, SiteUrl = w.Url, Parent = item }));
                    result.AddRange(web.Lists.Where(l => !l.Hidden).Select(l => new SpList()
                    {
                        GUID = l.Id,
                        Name = l.Title,
                        Url = l.RootFolder.ServerRelativeUrl,
                        SiteUrl = item.SiteUrl,
                        ItemType = GetSpListType(l.BaseTemplate),
                        Parent = item
                    }));
                }
                else
                {
                    // Lists are looked up by GUID; folders by the server-relative URL stored in
                    // their Url when they were created below.
                    Folder folder = item is SpList ? ctx.Web.Lists.GetById(item.GUID).RootFolder : ctx.Web.GetFolderByServerRelativeUrl(item.Url);
                    ctx.Load(folder.Folders);
                    ctx.ExecuteQuery();

                    // SiteUrl is copied from the parent, so deeper calls on these folders stay on
                    // the same site; the folder's UniqueId becomes its GUID.
                    result.AddRange(folder.Folders.Select(f => new SpFolder() { GUID = f.UniqueId, Name = f.Name, Url = f.ServerRelativeUrl, SiteUrl = item.SiteUrl, Parent = item }));
                }
            }
            catch (Exception)
            {
                result = new List<SpItem>();
            }
            return result;
        }

        /// <summary>
        /// The fields of the item's list (a folder uses its parent list), or the site columns of a
        /// site. Any error yields an empty list.
        /// </summary>
        public List<SpProperty> GetItemProperties(SpItem item)
        {
            List<SpProperty> result;
            try
            {
                ClientContext ctx = GetClientContext(item.SiteUrl);
                // A folder uses the list that GetParentList returns; a list or site is used as is.
                SpItem list = item is SpFolder ? ((SpFolder)item).GetParentList() : item;
                // Anything that is not a list, such as a site, reads the web's fields, i.e. its
                // site columns.
                FieldCollection fields = list is SpList ? ctx.Web.Lists.GetById(list.GUID).Fields : ctx.Web.Fields;
                ctx.Load(fields);
                ctx.ExecuteQuery();

                // Hidden and read-only fields are kept and only flagged, so callers must filter
                // them themselves.
                result = fields.Select(f => new SpProperty()
                {
                    DisplayName = f.Title,
                    Name = f.InternalName,
                    PropertyType = GetSpPropertyType(f.TypeAsString),
                    IsReadOnly = f.ReadOnlyField,
                    IsHidden = f.Hidden,
                    BuildIn = f.FromBaseType,
                    Choices = f is FieldMultiChoice ? ((FieldMultiChoice)f).Choices.ToList() : new List<string>()
                }).ToList();
            }
            catch (Exception)
            {
                result = new List<SpProperty>();
            }
            return result;
        }

        /// <summary>
        /// Field type names that have no own property type, such as "Lookup", map to Text.
        /// </summary>
        public static SpPropertyType GetSpPropertyType(string fieldType)
        {
            // The match is exact and case-sensitive, so "boolean" or an unknown name such as
            // "Lookup" falls through to Text.
            switch (fieldType)
            {
                case "Boolean":
                    return SpPropertyType.Boolean;
                case "Integer":
                case "Counter":
                    return SpPropertyType.Integer;
                case "Number":
                case "Currency":
                    return SpPropertyType.Number;
                case "DateTime":
                    return SpPropertyType.DateTime;
                case "Choice":
                    return SpPropertyType.Choice;
                case "MultiChoice":
                    return SpPropertyType.MultiChoice;
                case "User":
                case "UserMulti":
                    return SpPropertyType.User;
                case "Computed":
                case "Calculated":
                    return SpPropertyType.Computed;
                case "Recurrence":
                    return SpPropertyType.Recurrence;
                case "Note":
                    return SpPropertyType.Note;
                case "URL":
                    return SpPropertyType.Url;
                case "File":
                    return SpPropertyType.Blob;
                default:
                    return SpPropertyType.Text;
            }
        }
        #endregion

        public static object _lockGetPermissionUser = new object();
    }
}
