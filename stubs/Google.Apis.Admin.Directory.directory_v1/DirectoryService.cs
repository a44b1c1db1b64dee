// Stand-in for the generated Google Admin SDK Directory API client (Google.Apis.Admin.Directory.directory_v1):
// the domain's users are the user folders of the content folder (see Google.Apis.Drive.v2/StandIn.cs).
// Only the members the exporter calls.
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.StandIn;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer) : base(initializer)
        {
            StandInContent.Attach(this, StandInContent.UserOf(initializer));
            Users = new UsersResource();
        }

        public UsersResource Users { get; private set; }

        public override string Name { get { return "admin"; } }
        public override string BaseUri { get { return "https://admin.googleapis.com/"; } }
        public override string BasePath { get { return ""; } }
        public override IList<string> Features { get { return new string[0]; } }

        public static class Scope
        {
            public const string AdminDirectoryUserReadonly = "https://www.googleapis.com/auth/admin.directory.user.readonly";
        }
    }

    public class UsersResource
    {
        public ListRequest List() { return new ListRequest(); }

        public class ListRequest
        {
            public string Customer { get; set; }
            public string PageToken { get; set; }

            /// <summary>One page of users, 100 as the API's default page size; NextPageToken names the next page.</summary>
            public Users Execute()
            {
                string next;
                var users = StandInContent.Page(StandInContent.Users().Select(u => new User { Id = u, PrimaryEmail = u }), PageToken, 100, out next);
                return new Users { UsersValue = users, NextPageToken = next };
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class User : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string PrimaryEmail { get; set; }
        public string ETag { get; set; }
    }

    public class Users : IDirectResponseSchema
    {
        public IList<User> UsersValue { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }
}
