// Stand-in for SharePoint Server's list event receivers (Microsoft.SharePoint): the receiver base
// class SharePoint calls when a list is added or deleted, and the properties it passes; the list,
// view and field settings such a receiver changes (offline client, version limits, inline edit,
// form visibility, view field order).
using System;

namespace Microsoft.SharePoint
{
    /// <summary>What SharePoint hands a list event receiver: the list, its web and site.</summary>
    public class SPListEventProperties
    {
        public SPListEventProperties(SPList list)
        {
            List = list;
        }

        public SPList List { get; private set; }
        public Guid ListId { get { return List.ID; } }
        public string ListTitle { get { return List.Title; } }
        public SPWeb Web { get { return List.ParentWeb; } }
        public Guid WebId { get { return Web.ID; } }
        public Guid SiteId { get { return Web.Site.ID; } }
        public string WebUrl { get { return Web.Url; } }
        public bool Cancel { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>Code SharePoint calls when lists are added to or deleted from a web.</summary>
    public class SPListEventReceiver
    {
        public virtual void ListAdding(SPListEventProperties properties) { }
        public virtual void ListAdded(SPListEventProperties properties) { }
        public virtual void ListDeleting(SPListEventProperties properties) { }
        public virtual void ListDeleted(SPListEventProperties properties) { }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        public bool ExcludeFromOfflineClient { get; set; }
        public int MajorVersionLimit { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
    }

    public partial class SPField
    {
        public bool? ShowInNewForm { get; set; }
        public bool? ShowInEditForm { get; set; }
        public bool? ShowInDisplayForm { get; set; }
    }

    public partial class SPView
    {
        /// <summary>"TRUE" when the view's rows can be edited in place.</summary>
        public string InlineEdit { get; set; }
    }

    public static class SPViewFieldCollectionExtensions
    {
        /// <summary>The view's field names (SPViewFieldCollection.ToStringCollection).</summary>
        public static System.Collections.Specialized.StringCollection ToStringCollection(this SPViewFieldCollection fields)
        {
            var names = new System.Collections.Specialized.StringCollection();
            names.AddRange(fields.ToArray());
            return names;
        }

        /// <summary>Moves a field to the given position (SPViewFieldCollection.MoveFieldTo).</summary>
        public static void MoveFieldTo(this SPViewFieldCollection fields, string strField, int index)
        {
            if (!fields.Remove(strField))
                throw new System.ArgumentException("The view has no field " + strField + ".");
            fields.Insert(System.Math.Min(index, fields.Count), strField);
        }
    }
}
