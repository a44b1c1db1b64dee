// Stand-in for the PnP Core SDK's SharePoint model: webs, lists, items, fields, users and field
// values, each a thin view of an object of the SharePoint Online stand-in tenant
// (stubs/Microsoft.SharePoint.Client). Load and Get calls read from memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PnP.Core.Model.Security;
using PnP.Core.Services;
using SP = Microsoft.SharePoint.Client;

namespace PnP.Core.Model
{
    public interface IDataModel<TModel>
    {
        PnPContext PnPContext { get; }
        bool IsPropertyAvailable(Expression<Func<TModel, object>> expression);
    }

    public interface IQueryableDataModelCollection<TModel> : IEnumerable<TModel>
    {
        PnPContext PnPContext { get; }
        int Length { get; }
    }
}

namespace PnP.Core.QueryModel
{
    public static class QueryableExtensions
    {
        /// <summary>The items already loaded into the collection.</summary>
        public static IEnumerable<T> AsRequested<T>(this IEnumerable<T> source) { return source.ToList(); }

        public static Task LoadAsync<T>(this Model.IQueryableDataModelCollection<T> source, params Expression<Func<T, object>>[] selectors) { return Task.FromResult(0); }
    }
}

namespace PnP.Core.Model.Security
{
    public interface ISharePointPrincipal
    {
        int Id { get; }
        string Title { get; }
        string LoginName { get; }
    }

    public interface ISharePointUser : ISharePointPrincipal
    {
        string Mail { get; }
        bool IsSiteAdmin { get; }
    }

    public interface ISharePointGroup : ISharePointPrincipal
    {
        string Description { get; }
    }

    public interface ISharePointGroupCollection : IQueryableDataModelCollection<ISharePointGroup> { }

    internal class SharePointUser : ISharePointUser
    {
        internal SharePointUser(SP.User user) { Id = user.Id; Title = user.Title; LoginName = user.LoginName; Mail = user.Email; IsSiteAdmin = user.IsSiteAdmin; }
        public int Id { get; private set; }
        public string Title { get; private set; }
        public string LoginName { get; private set; }
        public string Mail { get; private set; }
        public bool IsSiteAdmin { get; private set; }
    }

    internal class SharePointGroup : ISharePointGroup
    {
        internal SharePointGroup(SP.Group group) { Id = group.Id; Title = group.Title; LoginName = group.LoginName; Description = group.Description; }
        public int Id { get; private set; }
        public string Title { get; private set; }
        public string LoginName { get; private set; }
        public string Description { get; private set; }
    }

    internal class SharePointGroupCollection : ISharePointGroupCollection
    {
        private readonly SP.Web _web;
        internal SharePointGroupCollection(PnPContext context, SP.Web web) { PnPContext = context; _web = web; }
        public PnPContext PnPContext { get; private set; }
        public int Length { get { return _web.SiteGroups.Count; } }
        public IEnumerator<ISharePointGroup> GetEnumerator() { return _web.SiteGroups.Select(g => (ISharePointGroup)new SharePointGroup(g)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
