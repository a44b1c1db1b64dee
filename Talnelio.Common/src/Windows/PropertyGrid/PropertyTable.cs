namespace Talnelio.Common.Windows.PropertyGrid
{
    using System.Collections;

    /// <summary>
    /// Simple table of key-value pairs
    /// </summary>
    public class PropertyTable : PropertyBag
    {
        /// <summary>
        /// The hashtable of property values
        /// </summary>
        readonly Hashtable table;

        /// <summary>
        /// Initializes a new instance of the "PropertyTable" class.
        /// </summary>
        public PropertyTable()
        {
            // Keys are property names; a name never stored reads back as null rather than
            // throwing.
            this.table = new Hashtable();
        }

        /// <summary>
        /// Gets or sets the "PropertyTable" value
        /// </summary>
        public object this[string key]
        {
            get { return this.table[key]; }
            set { this.table[key] = value; }
        }

        /// <summary>
        /// Reads values from the hash table
        /// </summary>
        /// 
        /// <param name="e">
        /// the property value event args
        /// </param>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            // Fill the value from the table before the base call so any handlers it raises see the
            // stored value.
            e.Value = this.table[e.Property.Name];
            base.OnGetValue(e);
        }

        /// <summary>
        /// Stores values into the hash table
        /// </summary>
        /// <param name="e">
        /// the property value event args
        /// </param>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            // Store first, then let the base class raise its event, so listeners reading the table
            // see the new value.
            this.table[e.Property.Name] = e.Value;
            base.OnSetValue(e);
        }
    }
}
