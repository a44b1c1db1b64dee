namespace Talnelio.Common.Windows.PropertyGrid
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;

    /// <summary>
    /// Describes one property shown by a <see cref="PropertyBag"/>: its name, type and how the grid
    /// groups and explains it.
    /// </summary>
    public class PropertySpec
    {
        public PropertySpec(string name, Type type)
            : this(name, type, null, null)
        {
        }

        public PropertySpec(string name, Type type, string category, string description)
        {
            this.Name = name;
            this.Type = type;
            this.Category = category;
            this.Description = description;
        }

        public string Name { get; set; }

        public Type Type { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        public object DefaultValue { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>Further attributes the grid sees on the property (converters, editors...).</summary>
        public Attribute[] Attributes { get; set; }

        /// <summary>Full name of the UITypeEditor that edits the value, or null.</summary>
        public string EditorTypeName { get; set; }

        /// <summary>Full name of the TypeConverter of the value, or null.</summary>
        public string ConverterTypeName { get; set; }

        internal Attribute[] GetAllAttributes()
        {
            var attributes = new List<Attribute>();
            attributes.Add(new CategoryAttribute(this.Category));
            attributes.Add(new DescriptionAttribute(this.Description));
            if (this.ReadOnly)
                attributes.Add(ReadOnlyAttribute.Yes);
            if (this.EditorTypeName != null)
                attributes.Add(new EditorAttribute(this.EditorTypeName, typeof(UITypeEditor)));
            if (this.ConverterTypeName != null)
                attributes.Add(new TypeConverterAttribute(this.ConverterTypeName));
            if (this.Attributes != null)
                attributes.AddRange(this.Attributes);
            return attributes.ToArray();
        }
    }

    /// <summary>
    /// The property a value is read for or written to, and that value.
    /// </summary>
    public class PropertySpecEventArgs : EventArgs
    {
        public PropertySpecEventArgs(PropertySpec property, object value)
        {
            this.Property = property;
            this.Value = value;
        }

        public PropertySpec Property { get; private set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// An object whose properties are the <see cref="PropertySpec"/>s in <see cref="Properties"/>,
    /// for a PropertyGrid. Values are not held here: reading raises GetValue, writing raises
    /// SetValue.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        private readonly List<PropertySpec> properties = new List<PropertySpec>();

        public List<PropertySpec> Properties
        {
            get { return this.properties; }
        }

        /// <summary>
        /// Removes every property from the bag.
        /// </summary>
        public void Clear()
        {
            this.properties.Clear();
        }

        public event EventHandler<PropertySpecEventArgs> GetValue;

        public event EventHandler<PropertySpecEventArgs> SetValue;

        protected virtual void OnGetValue(PropertySpecEventArgs e)
        {
            if (this.GetValue != null)
                this.GetValue(this, e);
        }

        protected virtual void OnSetValue(PropertySpecEventArgs e)
        {
            if (this.SetValue != null)
                this.SetValue(this, e);
        }

        private class PropertySpecDescriptor : PropertyDescriptor
        {
            private readonly PropertyBag bag;
            private readonly PropertySpec spec;

            public PropertySpecDescriptor(PropertyBag bag, PropertySpec spec)
                : base(spec.Name, spec.GetAllAttributes())
            {
                this.bag = bag;
                this.spec = spec;
            }

            public override Type ComponentType
            {
                get { return this.bag.GetType(); }
            }

            public override bool IsReadOnly
            {
                get { return this.spec.ReadOnly; }
            }

            public override Type PropertyType
            {
                get { return this.spec.Type; }
            }

            public override object GetValue(object component)
            {
                var e = new PropertySpecEventArgs(this.spec, null);
                this.bag.OnGetValue(e);
                return e.Value;
            }

            public override void SetValue(object component, object value)
            {
                this.bag.OnSetValue(new PropertySpecEventArgs(this.spec, value));
            }

            public override bool CanResetValue(object component)
            {
                return this.spec.DefaultValue != null && !this.spec.DefaultValue.Equals(this.GetValue(component));
            }

            public override void ResetValue(object component)
            {
                this.SetValue(component, this.spec.DefaultValue);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return this.CanResetValue(component);
            }
        }

        #region ICustomTypeDescriptor

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var descriptors = new List<PropertyDescriptor>();
            foreach (PropertySpec spec in this.properties)
                descriptors.Add(new PropertySpecDescriptor(this, spec));
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return this.GetProperties(new Attribute[0]);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return this.properties.Count > 0 ? this.GetProperties()[0] : null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }
}
