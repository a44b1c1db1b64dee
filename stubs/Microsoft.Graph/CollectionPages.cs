// Stand-in for the Microsoft Graph client library (v4 API): collection pages and the directory
// objects read from the service's JSON.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class CollectionPage<T, TPage> : List<T> where TPage : CollectionPage<T, TPage>, new()
    {
        public IList<T> CurrentPage
        {
            get { return this; }
        }

        public IDictionary<string, object> AdditionalData { get; } = new Dictionary<string, object>();

        public CollectionRequest<T, TPage> NextPageRequest { get; internal set; }
    }

    public interface ICollectionPage<T, TPage> : IList<T> where TPage : CollectionPage<T, TPage>, new()
    {
        IList<T> CurrentPage { get; }
        IDictionary<string, object> AdditionalData { get; }
        CollectionRequest<T, TPage> NextPageRequest { get; }
    }

    public interface IGraphServiceOrganizationCollectionPage : ICollectionPage<Organization, GraphServiceOrganizationCollectionPage> { }
    public class GraphServiceOrganizationCollectionPage : CollectionPage<Organization, GraphServiceOrganizationCollectionPage>, IGraphServiceOrganizationCollectionPage { }

    public interface IGraphServiceGroupsCollectionPage : ICollectionPage<Group, GraphServiceGroupsCollectionPage> { }
    public class GraphServiceGroupsCollectionPage : CollectionPage<Group, GraphServiceGroupsCollectionPage>, IGraphServiceGroupsCollectionPage { }

    public interface IGroupDeltaCollectionPage : ICollectionPage<Group, GroupDeltaCollectionPage> { }
    public class GroupDeltaCollectionPage : CollectionPage<Group, GroupDeltaCollectionPage>, IGroupDeltaCollectionPage { }

    public interface IGraphServiceUsersCollectionPage : ICollectionPage<User, GraphServiceUsersCollectionPage> { }
    public class GraphServiceUsersCollectionPage : CollectionPage<User, GraphServiceUsersCollectionPage>, IGraphServiceUsersCollectionPage { }

    public interface IUserDeltaCollectionPage : ICollectionPage<User, UserDeltaCollectionPage> { }
    public class UserDeltaCollectionPage : CollectionPage<User, UserDeltaCollectionPage>, IUserDeltaCollectionPage { }

    public class Entity
    {
        public string Id { get; set; }

        /// <summary>
        /// Properties of the JSON that no member holds, such as the "@removed" mark of a delta item.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class DirectoryObject : Entity { }

    public class User : DirectoryObject
    {
        public string UserPrincipalName { get; set; }
        public string Mail { get; set; }
        public string DisplayName { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string Description { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
        public bool? MailEnabled { get; set; }
        public bool? SecurityEnabled { get; set; }
    }

    public class Organization : DirectoryObject { }

    public class Site : Entity { }
}
