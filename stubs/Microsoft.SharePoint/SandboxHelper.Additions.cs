// Stand-in for the parts of SharePoint Server's object model (Microsoft.SharePoint) that the
// sandboxed Deployer helper (MiviNia) reads and writes: multi-choice, calculated, moderation-status
// and business-data fields, user and lookup value collections, field type definitions, file
// version properties and the XML date format helper. Values are kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>The definition of a field type; custom types name the built-in type they render as.</summary>
    public class SPFieldTypeDefinition
    {
        public string TypeName { get; set; }
        public string BaseRenderingTypeName { get; set; }
    }

    public partial class SPField
    {
        private SPFieldTypeDefinition _fieldTypeDefinition;

        public SPFieldTypeDefinition FieldTypeDefinition
        {
            get { return _fieldTypeDefinition ?? (_fieldTypeDefinition = new SPFieldTypeDefinition { TypeName = TypeAsString, BaseRenderingTypeName = TypeAsString }); }
            set { _fieldTypeDefinition = value; }
        }
    }

    /// <summary>A multi-choice value in its ";#a;#b;#" text form.</summary>
    public class SPFieldMultiChoiceValue
    {
        private readonly List<string> _choices = new List<string>();

        public SPFieldMultiChoiceValue() { }

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
                _choices.AddRange(fieldValue.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public int Count { get { return _choices.Count; } }
        public string this[int index] { get { return _choices[index]; } }
        public void Add(string choice) { _choices.Add(choice); }
        public override string ToString() { return _choices.Count == 0 ? string.Empty : ";#" + string.Join(";#", _choices) + ";#"; }
    }

    public class SPFieldMultiChoice : SPField
    {
        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName) : base(fields, "MultiChoice", fieldName) { }
        public override object GetFieldValue(string value) { return string.IsNullOrEmpty(value) ? null : new SPFieldMultiChoiceValue(value); }
    }

    public class SPFieldCalculated : SPField
    {
        public SPFieldCalculated(SPFieldCollection fields, string fieldName) : base(fields, "Calculated", fieldName) { }
        public SPFieldType OutputType { get; set; } = SPFieldType.Text;
        public string Formula { get; set; }
    }

    /// <summary>The approval status field; its values are the numbers of SPModerationStatusType.</summary>
    public class SPFieldModStat : SPField
    {
        public SPFieldModStat(SPFieldCollection fields, string fieldName) : base(fields, "ModStat", fieldName) { }

        public static string TextFieldValueFromValue(object value)
        {
            int status = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (!Enum.IsDefined(typeof(SPModerationStatusType), status))
                throw new ArgumentOutOfRangeException("value");
            return ((SPModerationStatusType)status).ToString();
        }
    }

    /// <summary>A field whose value comes from an external (business data) system; the related
    /// field holds the entity's identifier.</summary>
    public class SPBusinessDataField : SPField
    {
        public SPBusinessDataField(SPFieldCollection fields, string fieldName) : base(fields, "BusinessData", fieldName) { }

        public string RelatedField { get; set; }

        /// <summary>Stores the display value on the item.</summary>
        public void ParseAndSetValue(SPListItem item, string value)
        {
            item[InternalName] = value;
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection() { }

        /// <summary>Reads "id;#name;#id;#name" text.</summary>
        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldUserValue(web, int.Parse(parts[i], CultureInfo.InvariantCulture), parts[i + 1]));
        }

        public override string ToString() { return string.Join(";#", this.Select(v => v.ToString())); }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection() { }

        public SPFieldLookupValueCollection(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldLookupValue(int.Parse(parts[i], CultureInfo.InvariantCulture), parts[i + 1]));
        }

        public override string ToString() { return string.Join(";#", this.Select(v => v.ToString())); }
    }

    public partial class SPFieldUserValue
    {
        /// <summary>A value naming a user by id only; the item's web resolves it.</summary>
        public SPFieldUserValue() { }
    }

    public partial class SPFileVersion
    {
        /// <summary>The version's file properties ("vti_filesize", ...).</summary>
        public Hashtable Properties { get; } = new Hashtable(StringComparer.OrdinalIgnoreCase);
    }

    public static partial class SPBuiltInFieldId
    {
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
        public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
        public static readonly Guid FileSizeDisplay = new Guid("78a07ba4-bda8-4357-9e0f-580d64487583");
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>Reads a date in SharePoint's XML data form ("2011-01-30T05:12:00Z" or "2011-01-30 05:12:00").</summary>
        public static DateTime CreateSystemDateTimeFromXmlDataDateTimeFormat(string strDateTime)
        {
            return DateTime.Parse(strDateTime.TrimEnd('Z'), CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
