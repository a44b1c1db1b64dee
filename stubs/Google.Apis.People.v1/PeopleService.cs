// Stand-in for the generated Google People API v1 client (Google.Apis.People.v1): a user's contacts are the
// file <content folder>\<user>\Contacts.json, a JSON array of people (see Google.Apis.Drive.v2/StandIn.cs).
// Only the members the exporter calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.People.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.StandIn;

namespace Google.Apis.People.v1
{
    public class PeopleService : BaseClientService
    {
        public PeopleService(Initializer initializer) : base(initializer)
        {
            string user = StandInContent.UserOf(initializer);
            StandInContent.Attach(this, user);
            People = new PeopleResource(user);
        }

        public PeopleResource People { get; private set; }

        public override string Name { get { return "people"; } }
        public override string BaseUri { get { return "https://people.googleapis.com/"; } }
        public override string BasePath { get { return ""; } }
        public override IList<string> Features { get { return new string[0]; } }

        public static class Scope
        {
            public const string ContactsReadonly = "https://www.googleapis.com/auth/contacts.readonly";
        }
    }

    public class PeopleResource
    {
        internal PeopleResource(string user) { Connections = new ConnectionsResource(user); }

        public ConnectionsResource Connections { get; private set; }

        public class ConnectionsResource
        {
            private readonly string _user;
            internal ConnectionsResource(string user) { _user = user; }

            public ListRequest List(string resourceName) { return new ListRequest(_user); }

            public class ListRequest
            {
                private readonly string _user;
                internal ListRequest(string user) { _user = user; }

                public enum SortOrderEnum { LASTMODIFIEDASCENDING, LASTMODIFIEDDESCENDING, FIRSTNAMEASCENDING, LASTNAMEASCENDING }

                public string RequestMaskIncludeField { get; set; }
                public int? PageSize { get; set; }
                public string PageToken { get; set; }
                public SortOrderEnum? SortOrder { get; set; }

                /// <summary>One page of PageSize people; NextPageToken holds the index the next page starts at.</summary>
                public ListConnectionsResponse Execute()
                {
                    string path = Path.Combine(StandInContent.Root, _user ?? string.Empty, "Contacts.json");
                    List<Person> all = File.Exists(path) ? StandInContent.ReadJson<Person>(path).ToList() : new List<Person>();
                    string next;
                    return new ListConnectionsResponse { Connections = StandInContent.Page(all, PageToken, PageSize ?? 100, out next), NextPageToken = next };
                }
            }
        }
    }
}

namespace Google.Apis.People.v1.Data
{
    public class ListConnectionsResponse : IDirectResponseSchema
    {
        public IList<Person> Connections { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }

    public class Source
    {
        public string Id { get; set; }
    }

    public class FieldMetadata
    {
        public bool? Primary { get; set; }
        public Source Source { get; set; }
    }

    public class Date
    {
        public int? Year { get; set; }
        public int? Month { get; set; }
        public int? Day { get; set; }
    }

    public class Name
    {
        public FieldMetadata Metadata { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string MiddleName { get; set; }
        public string PhoneticGivenName { get; set; }
        public string PhoneticFamilyName { get; set; }
    }

    public class Nickname { public string Value { get; set; } }
    public class Biography { public string Value { get; set; } }
    public class Birthday { public Date Date { get; set; } public string Text { get; set; } }
    public class EmailAddress { public string Value { get; set; } public string Type { get; set; } }
    public class PhoneNumber { public string Value { get; set; } public string Type { get; set; } }
    public class Url { public string Value { get; set; } public string Type { get; set; } }
    public class Relation { public string Person { get; set; } public string Type { get; set; } }
    public class ImClient { public string Username { get; set; } public string FormattedProtocol { get; set; } }
    public class Organization { public string Name { get; set; } public string Title { get; set; } }
    public class Address { public string FormattedValue { get; set; } public string Type { get; set; } }

    public class Person : IDirectResponseSchema
    {
        public string ResourceName { get; set; }
        public IList<Name> Names { get; set; }
        public IList<Nickname> Nicknames { get; set; }
        public IList<Biography> Biographies { get; set; }
        public IList<Birthday> Birthdays { get; set; }
        public IList<EmailAddress> EmailAddresses { get; set; }
        public IList<PhoneNumber> PhoneNumbers { get; set; }
        public IList<Url> Urls { get; set; }
        public IList<Relation> Relations { get; set; }
        public IList<ImClient> ImClients { get; set; }
        public IList<Organization> Organizations { get; set; }
        public IList<Address> Addresses { get; set; }
        public string ETag { get; set; }
    }
}
