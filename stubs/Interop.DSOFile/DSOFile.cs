// Stand-in for DSOFile's OleDocumentProperties (a COM library that reads and writes the summary and
// custom OLE properties of a file), with the members 050's TzDSOFile calls. It opens a file and tells
// whether it is an OLE compound file; it reads no property set from the file: the summary and custom
// properties start empty, are kept in memory, and Save writes nothing back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSOFile
{
    [Flags]
    public enum dsoFileOpenOptions
    {
        dsoOptionDefault = 0,
        dsoOptionOnlyOpenOLEFiles = 1,
        dsoOptionOpenReadOnlyIfNoWriteAccess = 2
    }

    /// <summary>The value types, in the order DsofPropertyType (050) mirrors.</summary>
    public enum dsoFilePropertyType
    {
        dsoPropertyTypeUnknown,
        dsoPropertyTypeString,
        dsoPropertyTypeLong,
        dsoPropertyTypeDouble,
        dsoPropertyTypeBool,
        dsoPropertyTypeDate
    }

    public interface _OleDocumentProperties
    {
        void Open(string sFileName, bool ReadOnly, dsoFileOpenOptions Options);
        void Close(bool SaveBeforeClose);
        void Save();
        bool IsReadOnly { get; }
        bool IsOleFile { get; }
        SummaryProperties SummaryProperties { get; }
        CustomProperties CustomProperties { get; }
    }

    public class OleDocumentProperties : _OleDocumentProperties
    {
        private static readonly byte[] OleSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public void Open(string sFileName, bool ReadOnly, dsoFileOpenOptions Options)
        {
            byte[] head = new byte[OleSignature.Length];
            using (FileStream file = File.OpenRead(sFileName))
                IsOleFile = file.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(OleSignature);
            if (!IsOleFile && (Options & dsoFileOpenOptions.dsoOptionOnlyOpenOLEFiles) != 0)
                throw new IOException("Not an OLE file: " + sFileName);

            bool writable = (File.GetAttributes(sFileName) & FileAttributes.ReadOnly) == 0;
            if (!ReadOnly && !writable && (Options & dsoFileOpenOptions.dsoOptionOpenReadOnlyIfNoWriteAccess) == 0)
                throw new UnauthorizedAccessException("No write access to " + sFileName);
            IsReadOnly = ReadOnly || !writable;
            SummaryProperties = new SummaryProperties();
            CustomProperties = new CustomProperties();
        }

        public void Close(bool SaveBeforeClose)
        {
            SummaryProperties = null;
            CustomProperties = null;
        }

        public void Save()
        {
        }

        public bool IsReadOnly { get; private set; }
        public bool IsOleFile { get; private set; }
        public SummaryProperties SummaryProperties { get; private set; }
        public CustomProperties CustomProperties { get; private set; }
    }

    public class SummaryProperties
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Keywords { get; set; }
        public string Comments { get; set; }
        public string Category { get; set; }
        public string Company { get; set; }
    }

    public class CustomProperties : IEnumerable
    {
        private readonly List<CustomProperty> _properties = new List<CustomProperty>();

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>A property by its position or its name.</summary>
        public CustomProperty this[object Index]
        {
            get { return Index is int ? _properties[(int)Index] : _properties.FirstOrDefault(p => p.Name == (string)Index); }
        }

        public CustomProperty Add(string sPropName, ref object Value)
        {
            var property = new CustomProperty(this, sPropName) { Value = Value };
            _properties.Add(property);
            return property;
        }

        internal void Remove(CustomProperty property)
        {
            _properties.Remove(property);
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.ToList().GetEnumerator();
        }
    }

    public class CustomProperty
    {
        private readonly CustomProperties _owner;

        internal CustomProperty(CustomProperties owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        public string Name { get; private set; }
        public object Value { get; set; }

        public dsoFilePropertyType Type
        {
            get
            {
                if (Value is string) return dsoFilePropertyType.dsoPropertyTypeString;
                if (Value is int) return dsoFilePropertyType.dsoPropertyTypeLong;
                if (Value is double) return dsoFilePropertyType.dsoPropertyTypeDouble;
                if (Value is bool) return dsoFilePropertyType.dsoPropertyTypeBool;
                if (Value is DateTime) return dsoFilePropertyType.dsoPropertyTypeDate;
                return dsoFilePropertyType.dsoPropertyTypeUnknown;
            }
        }

        public void Remove()
        {
            _owner.Remove(this);
        }
    }
}
