// Stand-in for SharePoint Server's typed lists, field types and field values (Microsoft.SharePoint):
// document libraries, issue lists, user/URL/lookup/date fields and their values, built-in field ids
// and resource texts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string url, string description, SPListTemplateType templateType)
            : base(web, url, description, templateType)
        {
        }

        /// <summary>Files of the library that are checked out.</summary>
        public IList<SPCheckedOutFile> CheckedOutFiles
        {
            get
            {
                return AllItems.Where(i => i.File != null && i.File.CheckOutType != SPFile.SPCheckOutStatus.None)
                    .Select(i => new SPCheckedOutFile { ListItemId = i.ID, CheckedOutBy = i.File.CheckedOutBy, LeafName = i.File.Name }).ToList();
            }
        }
    }

    public class SPIssueList : SPList
    {
        internal SPIssueList(SPWeb web, string url, string description, SPListTemplateType templateType)
            : base(web, url, description, templateType)
        {
        }

        public bool EnableAssignedToEmail { get; set; }
    }

    public class SPCheckedOutFile
    {
        public int ListItemId { get; set; }
        public SPUser CheckedOutBy { get; set; }
        public string LeafName { get; set; }
    }

    public enum SPFieldUserSelectionMode
    {
        PeopleOnly = 0,
        PeopleAndGroups = 1
    }

    public enum SPDateTimeFieldFormatType
    {
        DateOnly = 0,
        DateTime = 1
    }

    public class SPFieldUser : SPFieldLookup
    {
        public SPFieldUser(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { TypeAsString = "User"; }
        public SPFieldUserSelectionMode SelectionMode { get; set; }
        public int SelectionGroup { get; set; }
    }

    public class SPFieldDateTime : SPField
    {
        public SPFieldDateTime(SPFieldCollection fields, string fieldName) : base(fields, "DateTime", fieldName) { }
        public SPDateTimeFieldFormatType DisplayFormat { get; set; } = SPDateTimeFieldFormatType.DateTime;
    }

    /// <summary>A lookup value in its "id;#value" text form.</summary>
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue() { }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int sep = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (sep >= 0 && int.TryParse(fieldValue.Substring(0, sep), out id))
            {
                LookupId = id;
                LookupValue = fieldValue.Substring(sep + 2);
            }
            else if (int.TryParse(fieldValue, out id))
                LookupId = id;
            else
                LookupValue = fieldValue;
        }

        public int LookupId { get; set; }
        public string LookupValue { get; set; }
        public override string ToString() { return LookupId + ";#" + LookupValue; }
    }

    public partial class SPFieldUserValue : SPFieldLookupValue
    {
        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue)
        {
            Web = web;
        }

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }
        public SPUser User { get { return Web.SiteUsers.GetByID(LookupId); } }
    }

    /// <summary>A hyperlink value in its "url, description" text form.</summary>
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue() { }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int sep = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            Url = sep >= 0 ? fieldValue.Substring(0, sep) : fieldValue;
            Description = sep >= 0 ? fieldValue.Substring(sep + 2) : fieldValue;
        }

        public string Url { get; set; }
        public string Description { get; set; }
        public override string ToString() { return Url + ", " + Description; }
    }

    /// <summary>Ids of the fields SharePoint lists carry.</summary>
    public static partial class SPBuiltInFieldId
    {
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
        public static readonly Guid ContentTypeId = new Guid("03e45e84-1992-4d42-9116-26f756012634");
        public static readonly Guid EndDate = new Guid("2684f9f2-54be-429f-ba06-76754fc056bf");
        public static readonly Guid EventType = new Guid("5d1d4e76-091a-4e03-ae83-6a59847731c0");
        public static readonly Guid InstanceID = new Guid("50a54da4-1528-4e67-954a-e2d24f1e9efb");
        public static readonly Guid MetaInfo = new Guid("687c7f94-686a-42d3-9b67-2782eac4b4f8");
        public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
        public static readonly Guid Notes = new Guid("e11f8aa5-2e2d-4b8b-a4a7-a3f8fa4ccd7b");
        public static readonly Guid StartDate = new Guid("64cd368d-2f95-4bfc-a1f9-8d4324ecb007");
        public static readonly Guid UID = new Guid("63055d04-01b5-48f3-9e1e-e564e7c6b23b");
        /// <summary>The stand-in keeps an item's approval state in one field, _ModerationStatus.</summary>
        public static readonly Guid WorkflowStatus = new Guid("fdc3b2ed-5bf2-4835-a4bc-b885f3396a61");
    }

    /// <summary>SharePoint's resource texts; the stand-in has none, so a text is its key.</summary>
    public static class SPResource
    {
        public static string GetString(string strResourceName, params object[] values)
        {
            return values == null || values.Length == 0 ? strResourceName : strResourceName + ": " + string.Join(", ", values);
        }

        public static string GetString(System.Globalization.CultureInfo culture, string strResourceName, params object[] values)
        {
            return GetString(strResourceName, values);
        }
    }

    public class SPUserInfo
    {
        public string LoginName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart : WebPart
    {
        public string ListName { get; set; }
        public string ViewGuid { get; set; }
        public string ListViewXml { get; set; }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class SPWorkflow
    {
        public SPWorkflowAssociation ParentAssociation { get; set; } = new SPWorkflowAssociation();
        public Guid WebId { get; set; }
    }
}
