/*
 * Produces the user folders that sit under a parent folder in the export tree. For a domain-level
 * export it lists the users of the signed-in account's customer through the Admin Directory API
 * and makes one folder per user. Otherwise it makes a single folder for the credential's own user.
 * Each folder is tagged with the user item type, both as the enum and as its integer, and with a
 * user context value.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Talnelio.Common.EcmExporter;
using ItemTypeIds = Talnelio.Common.EcmGoogleExporter.ItemType;

namespace Talnelio.Common.EcmGoogleExporter
{
    public class DirectoryServiceProvider
    {
        private readonly UserCredential _credential;
        private bool _domainLevelExport;
        private readonly DirectoryService _directoryService;

        public DirectoryServiceProvider(UserCredential credential, bool domainLevelExport)
        {
            _credential = credential;
            _domainLevelExport = domainLevelExport;

            // The directory client is built only for a domain-level export. Otherwise
            // _directoryService stays null, and GetUsers never touches it.
            if (_domainLevelExport)
            {
                _directoryService = new DirectoryService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = _credential,
                    ApplicationName = "TalnelioExporter"
                });
            }
        }

        public List<Folder> GetUsers(Folder parent)
        {
            List<Folder> users = new List<Folder>();
            if (_domainLevelExport)
            {
                try
                {
                    UsersResource.ListRequest request = _directoryService.Users.List();
                    // my_customer is the Directory API alias for the customer of the authenticated
                    // account.
                    request.Customer = "my_customer";
                    // Every page of results is read by following the page token.
                    Users page;
                    do
                    {
                    page = request.Execute();
                    // The folder name is the user's primary e-mail, its id is the directory user
                    // id, and the e-mail also becomes the user context.
                    users.AddRange(page.UsersValue.Select(u =>
                    {
                        Folder user = new Folder(parent, u.PrimaryEmail, u.Id, GooglePropertySets.FolderPropertySet);
                        user.AddPropertyValue(GoogleProperties.ItemTypeProperty, ItemType.User);
                        user.AddPropertyValue(GoogleProperties.ItemTypeIdProperty, (int)ItemTypeIds.User);
                        user.AddPropertyValue(GoogleProperties.UserContextProperty, u.PrimaryEmail);
                        return user;
                    }));
                    request.PageToken = page.NextPageToken;
                    } while (!string.IsNullOrEmpty(page.NextPageToken));

                }
                catch (System.Exception ex)
                {
                    // A failure on any page is logged and swallowed. Folders from pages already
                    // read are still returned.
                    Log.WriteLine(LogLevel.Error, Consts.LogName, "An error occurred while creating user folders.", ex);
                }
            }
            else
            {
                // Without directory access, the credential's UserId serves as name, id and user
                // context.
                Folder user = new Folder(parent, _credential.UserId, _credential.UserId, GooglePropertySets.FolderPropertySet);
                user.AddPropertyValue(GoogleProperties.ItemTypeProperty, ItemType.User);
                user.AddPropertyValue(GoogleProperties.ItemTypeIdProperty, (int)ItemTypeIds.User);
                user.AddPropertyValue(GoogleProperties.UserContextProperty, _credential.UserId);
                users.Add(user);
            }
            return users;
        }
    }
}
