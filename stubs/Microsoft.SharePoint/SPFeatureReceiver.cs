// Stand-in for SharePoint Server's feature receivers and request context (Microsoft.SharePoint):
// SPFeatureReceiver with its properties, a feature's property collection and its parent, and
// SPContext (the site and web of the current request), kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.SharePoint
{
    /// <summary>Code SharePoint calls when a feature is installed, activated, deactivated or removed.</summary>
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    /// <summary>What SharePoint hands a receiver: the feature being activated or deactivated.</summary>
    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get { return Feature == null ? null : Feature.Definition; } }
    }

    public partial class SPFeature
    {
        /// <summary>The object the feature is activated on: an SPWeb, SPSite, SPWebApplication or SPFarm.</summary>
        public object Parent { get; set; }
    }

    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The name/value properties of a feature; a missing name gives null.</summary>
    public class SPFeaturePropertyCollection : IEnumerable<SPFeatureProperty>
    {
        private readonly List<SPFeatureProperty> _properties = new List<SPFeatureProperty>();

        public int Count { get { return _properties.Count; } }

        public SPFeatureProperty this[string name]
        {
            get { return _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(SPFeatureProperty property)
        {
            if (this[property.Name] != null)
                throw new ArgumentException("A property named " + property.Name + " already exists.");
            _properties.Add(property);
        }

        public void Remove(string name) { _properties.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }

        public void Update() { }

        public IEnumerator<SPFeatureProperty> GetEnumerator() { return _properties.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The site and web of the request being served. SharePoint sets it for each request; a
    /// host (or a test doing SharePoint's part) sets <see cref="Current"/> through <see cref="GetContext(SPWeb)"/>.</summary>
    public class SPContext
    {
        private static readonly AsyncLocal<SPContext> _current = new AsyncLocal<SPContext>();

        private SPContext(SPWeb web)
        {
            Web = web;
        }

        public static SPContext Current
        {
            get { return _current.Value; }
            set { _current.Value = value; }
        }

        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext(web);
        }

        public SPWeb Web { get; private set; }
        public SPSite Site { get { return Web.Site; } }
    }
}
