/*
 * Keeps a list of source-to-target property pairs between two distinct property sets. Through Add,
 * each target gets at most one source, and a hidden "Created" or "Modified" target is kept in step
 * with its visible "Created Date" or "Last Modified" counterpart on add and remove. Once Register
 * is called, the mapping listens to both sets, drops pairs whose property is removed, and raises
 * Modified. Import reads the XML layout that GetDetailedXml and Export write, resolves each named
 * source and target, and applies, counts or queues each pair; queued sources get new target
 * properties through AddMissingProperties. Other methods report source properties that lack a
 * fitting target, serialise the pairs and clone the mapping, locking on the instance around most
 * list access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Pri.LongPath;
using Talnelio.Common;
using Talnelio.DE2.Common;

using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Implements IEnumerable over the live pair list, ICloneable through a shallow copy of the
    /// pairs, and IDisposable to detach the event handlers that Register attached.
    /// </summary>
    public class PropertyMapping : IEnumerable<PropertyPair>, ICloneable, IDisposable
    {
        /// <summary>
        /// Holds pairs in insertion order. Mutations and most lookups lock on this instance, but
        /// GetEnumerator, Count, Pairs and the XML writers read the list without taking the lock.
        /// </summary>
        private readonly List<PropertyPair> _mappings = new List<PropertyPair>();
        /// <summary>
        /// Set by Dispose(true), so the handlers are detached only once however often Dispose is
        /// called.
        /// </summary>
        private bool _disposed;
        public readonly InfoItemPropertySet SourceSet;
        public readonly InfoItemPropertySet TargetSet;
        /// <summary>
        /// Raised with empty args after either set reports a modified or removed property. Because
        /// it is a public field, callers can also replace or clear it, and Clone sets it to null on
        /// the copy.
        /// </summary>
        public EventHandler Modified;
        /// <summary>
        /// Nothing in this class reads or writes this flag; callers set and read it.
        /// </summary>
        public bool CreatedByRuleEngine;

        /// <summary>
        /// Rejects null sets and a set mapped to itself. No handlers are attached here, so a new
        /// mapping does not react to changes in its sets until Register is called.
        /// </summary>
        public PropertyMapping(InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet)
        {
            if (sourceSet == null)
                throw new ArgumentNullException("sourceSet");
            if (targetSet == null)
                throw new ArgumentNullException("targetSet");
            if (ReferenceEquals(sourceSet, targetSet))
                throw new ArgumentException("Cannot map property set to itself", "targetSet");

            SourceSet = sourceSet;
            TargetSet = targetSet;
        }

        /// <summary>
        /// Only the managed path does work: it detaches the four handlers Register attached and
        /// marks the mapping disposed. A call with false leaves _disposed unset and changes
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                SourceSet.PropertyModified -= OnPropertyModified;
                SourceSet.PropertyRemoved -= OnPropertyRemoved;
                TargetSet.PropertyModified -= OnPropertyModified;
                TargetSet.PropertyRemoved -= OnPropertyRemoved;
                _disposed = true;
            }
        }

        /// <summary>
        /// Subscribes both handlers to both sets. Each call adds one more subscription of each
        /// handler, so it is meant to be called once per mapping.
        /// </summary>
        internal void Register()
        {
            SourceSet.PropertyModified += OnPropertyModified;
            SourceSet.PropertyRemoved += OnPropertyRemoved;
            TargetSet.PropertyModified += OnPropertyModified;
            TargetSet.PropertyRemoved += OnPropertyRemoved;
        }

        /// <summary>
        /// Detaches the set handlers. Later calls return at once because _disposed is already true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwards any property change in either set as a Modified event on this mapping; the
        /// sender and args are not examined.
        /// </summary>
        protected void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            if (Modified != null)
                Modified(this, EventArgs.Empty);
        }

        /// <summary>
        /// Drops each pair that uses the removed property on the side it came from, then raises
        /// Modified even when no pair matched. Pairs are matched by Name, not by reference.
        /// Example: removing target "Title" drops every pair whose target is named "Title";
        /// removing a source drops all its pairs, including hidden companions.
        /// </summary>
        protected void OnPropertyRemoved(object sender, InfoItemPropertyEventArgs e)
        {
            // An event from any set other than the two this mapping was built on is treated as an
            // internal error.
            if (!ReferenceEquals(e.PropertySet, SourceSet) &&
                   !ReferenceEquals(e.PropertySet, TargetSet))
                throw new DEUnexpectedException("InfoItemPropertySet");

            // The lock is reentrant for the same thread, so the locks that Remove and GetSourceOf
            // take inside this block do not block.
            lock (this)
            {
                // The list is copied with ToArray because Remove changes _mappings while this loop
                // runs.
                foreach (PropertyPair p in _mappings.ToArray())
                {
                    if (p == null)
                        continue;
                    // && binds tighter than ||, so a source-set event is tested only against pair
                    // sources and a target-set event only against pair targets.
                    if (ReferenceEquals(e.PropertySet, SourceSet) && e.Property.Name == p.Source.Name ||
                        ReferenceEquals(e.PropertySet, TargetSet) && e.Property.Name == p.Target.Name)
                    {
                        // When a source is removed, both its visible pair and its hidden companion
                        // match. The cascade in Remove deletes the companion first, and the later
                        // Remove call for the companion does not throw, because Remove exempts
                        // "Created" and "Modified" targets from its membership check.
                        Remove(p);
                    }
                }
            }

            if (Modified != null)
                Modified(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same as the three-argument overload with hidden companion mappings enabled.
        /// </summary>
        public PropertyPair Add(InfoItemProperty sourceProperty,
                                InfoItemProperty targetProperty)
        {
            return Add(sourceProperty, targetProperty, true);
        }

        /// <summary>
        /// Validates that both properties belong to this mapping's sets. Returns the existing pair
        /// if the target already maps from this source, rejects a different source for an already
        /// mapped target, and otherwise appends a new pair and, if asked, the hidden companion.
        /// </summary>
        public PropertyPair Add(InfoItemProperty sourceProperty,
                                InfoItemProperty targetProperty, bool addHiddenProperties)
        {
            if (sourceProperty == null)
                throw new ArgumentNullException("sourceProperty");
            if (targetProperty == null)
                throw new ArgumentNullException("targetProperty");

            if (!ReferenceEquals(sourceProperty.InfoItemPropertySet, SourceSet))
                throw new ArgumentException(
                    "Provided source property is not part of the source property set",
                    "sourceProperty");

            if (!ReferenceEquals(targetProperty.InfoItemPropertySet, TargetSet))
                throw new ArgumentException(
                    "Provided target property is not part of the target property set",
                    "targetProperty");

            // Returns the source of the first pair with this target, or null when the target is
            // unmapped.
            InfoItemProperty sourceCurrentlyMappedToTarget = GetSourceOf(targetProperty);
            if (ReferenceEquals(sourceCurrentlyMappedToTarget, sourceProperty))
            {
                // it already is mapped as you want. Just get the already existing mapping and return it
                return GetPair(sourceProperty, targetProperty);
            }

            // Another source already feeds this target.
            if (sourceCurrentlyMappedToTarget != null)
            {
                // For these two targets the request is resolved to the existing pair instead of
                // throwing. The pair returned can therefore have a different source than the one
                // passed in.
                if (targetProperty.Name == "Created" ||
                    targetProperty.Name == "Modified")
                {
                    //We have two properties: "Modified" and "Last Modified", both mappings to the same target
                    //Same goes to "Created" and "Created Date"
                    return GetPair(sourceCurrentlyMappedToTarget, targetProperty);
                }
                throw new ArgumentException(
                    "Provided target property is already mapped to a different source property",
                    "targetProperty");
            }

            // IsLegalMapping returns true for any input, so as written this check always passes.
            if (!IsLegalMapping(sourceProperty, targetProperty))
                throw new InvalidOperationException(
                    "Mapping source property to target property is not a legal mapping");

            // A new PropertyPair is created even when the caller passed one in; enumeration and
            // GetXml list pairs in the order they were appended.
            PropertyPair pair = new PropertyPair(sourceProperty, targetProperty);
            lock (this)
            {
                _mappings.Add(pair);
            }

            // A companion is added only when the hidden target exists in TargetSet and has no
            // source yet. The recursive Add targets "Created" or "Modified", which match neither
            // branch, so the cascade stops there.
            if (addHiddenProperties)
            {
                //If we are mapping to "Created Date" then we need to add a mapping to "Created"
                if (targetProperty.Name == "Created Date")
                {
                    // Looks the property up by name; the null check below handles a target set
                    // without a "Created" property.
                    InfoItemProperty hiddenCreated = TargetSet["Created"];
                    if (hiddenCreated != null && (GetSourceOf(hiddenCreated) == null))
                    {
                        Add(sourceProperty, hiddenCreated);
                    }
                }
                else if (targetProperty.Name == "Last Modified")
                {
                    InfoItemProperty hiddenModified = TargetSet["Modified"];
                    if (hiddenModified != null && (GetSourceOf(hiddenModified) == null))
                    {
                        Add(sourceProperty, hiddenModified);
                    }
                }
            }

            // Returns the visible pair, not the companion that may have been added with it.
            return pair;
        }

        /// <summary>
        /// Adds a pair by its parts. The instance passed in is not stored, and the pair that Add
        /// returns is discarded.
        /// </summary>
        public void Add(PropertyPair pair, bool addHiddenProperties)
        {
            Add(pair.Source, pair.Target, addHiddenProperties);
        }

        /// <summary>
        /// Adds a pair by its parts with companions enabled. The passed instance is not stored.
        /// </summary>
        public void Add(PropertyPair pair)
        {
            Add(pair.Source, pair.Target);
        }

        /// <summary>
        /// Adds the pairs one at a time with companions enabled. An exception stops the loop and
        /// leaves the earlier pairs in place.
        /// </summary>
        public void AddRange(IEnumerable<PropertyPair> pairs)
        {
            foreach (PropertyPair pair in pairs)
                Add(pair);
        }

        /// <summary>
        /// Removes the pairs one at a time. A pair not in the mapping throws ArgumentException and
        /// stops the loop, leaving the earlier removals done.
        /// </summary>
        public void RemoveAll(IEnumerable<PropertyPair> pairs)
        {
            foreach (PropertyPair pair in pairs)
                Remove(pair);
        }

        /// <summary>
        /// Removes the pair, then any hidden companion pair tied to a "Created Date" or "Last
        /// Modified" target.
        /// </summary>
        public void Remove(PropertyPair pair)
        {
            if ((pair == null))
                throw new ArgumentNullException("pair");

            // Membership uses List.Contains and so PropertyPair equality. Pairs targeting
            // "Created" or "Modified" are exempt, so removing one that is already gone does
            // nothing instead of throwing.
            if (!_mappings.Contains(pair) && pair.Target.Name != "Created" && pair.Target.Name != "Modified")
                throw new ArgumentException("Provided pair is not part of mapping", "pair");

            lock (this)
            {
                // List.Remove removes only the first equal pair.
                _mappings.Remove(pair);
            }

            //If we remove the mapping to "Created Date" then we need to remove the hidden item "Created" too
            if (pair.Target.Name == "Created Date")
            {
                InfoItemProperty hiddenCreatedDate = TargetSet["Created"];
                // The companion is removed through the property overload, which checks its source
                // again and then calls Remove(pair). Because that pair targets "Created", it does
                // not cascade any further.
                if (hiddenCreatedDate != null && (GetSourceOf(hiddenCreatedDate) != null))
                {
                    Remove(GetSourceOf(hiddenCreatedDate), hiddenCreatedDate);
                }
            }
            else if (pair.Target.Name == "Last Modified")
            {
                // Handled like "Created Date", but the companion's source is read once and reused
                // for the call.
                InfoItemProperty hiddenModifiedDate = TargetSet["Modified"];

                if (hiddenModifiedDate != null)
                {
                    InfoItemProperty hiddenSource = GetSourceOf(hiddenModifiedDate);

                    if (hiddenSource != null)
                        Remove(hiddenSource, hiddenModifiedDate);
                }
            }
        }

        /// <summary>
        /// Removes a pair only when the target is currently mapped from exactly this source,
        /// checked by reference. The first pair with that target is handed to Remove(pair), which
        /// also removes any companion.
        /// </summary>
        public void Remove(InfoItemProperty sourceProperty, InfoItemProperty targetProperty)
        {
            if (sourceProperty == null)
                throw new ArgumentNullException("sourceProperty");
            if (targetProperty == null)
                throw new ArgumentNullException("targetProperty");

            if (!ReferenceEquals(sourceProperty.InfoItemPropertySet, SourceSet))
                throw new ArgumentException(
                    "Source property does not match source property set of mapping",
                    "sourceProperty");

            if (!ReferenceEquals(targetProperty.InfoItemPropertySet, TargetSet))
                throw new ArgumentException(
                    "Target property does not match target property set of mapping",
                    "targetProperty");

            if (!ReferenceEquals(GetSourceOf(targetProperty), sourceProperty))
                throw new ArgumentException(
                    "Provided source property does not match mapped source",
                    "sourceProperty");

            lock (this)
            {
                // The loop breaks right after Remove changes the list, so the enumerator never
                // advances over the modified collection.
                foreach (PropertyPair pair in _mappings)
                {
                    if (ReferenceEquals(pair.Target, targetProperty))
                    {
                        Remove(pair);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a snapshot array, so callers can change the mapping while iterating over it.
        /// </summary>
        public IEnumerable<PropertyPair> Pairs
        {
            get
            {
                return _mappings.ToArray<PropertyPair>();
            }
        }

        /// <summary>
        /// Collects every target mapped from this source, compared by reference. For example, a
        /// source mapped to "Created Date" yields both that target and the hidden "Created".
        /// Returns null instead of an empty sequence when the source has no target, so callers must
        /// check for null.
        /// </summary>
        public IEnumerable<InfoItemProperty> GetTargetsOf(InfoItemProperty sourceProperty)
        {
            if (sourceProperty == null)
                throw new ArgumentNullException("sourceProperty");

            List<InfoItemProperty> result = new List<InfoItemProperty>();

            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                {
                    if (ReferenceEquals(pair.Source, sourceProperty))
                        result.Add(pair.Target);
                }
            }
            if (result.Count == 0)
                return null;
            return result;
        }

        /// <summary>
        /// Linear scan by reference; the first pair with this target decides the result.
        /// </summary>
        public InfoItemProperty GetSourceOf(InfoItemProperty targetProperty)
        {
            if (targetProperty == null)
                throw new ArgumentNullException("targetProperty");

            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                {
                    if (ReferenceEquals(pair.Target, targetProperty))
                        return pair.Source;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the pair with exactly these two property instances, or returns null. Add uses it
        /// to return an existing pair instead of creating a duplicate.
        /// </summary>
        private PropertyPair GetPair(InfoItemProperty sourceProperty, InfoItemProperty targetProperty)
        {
            if (sourceProperty == null)
                throw new ArgumentNullException("sourceProperty");
            if (targetProperty == null)
                throw new ArgumentNullException("targetProperty");

            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                {
                    if (ReferenceEquals(pair.Target, targetProperty) && ReferenceEquals(pair.Source, sourceProperty))
                        return pair;
                }
            }
            return null;
        }

        /// <summary>
        /// Two mappings are equal when they share the same set instances, have the same count, and
        /// every pair here has a pair there with the same source and target references; pair order
        /// does not matter. A null argument throws NullReferenceException at the Count comparison.
        /// </summary>
        public bool Equals(PropertyMapping mapper)
        {
            // Comparing counts first stops a mapping that holds extra pairs from passing, since
            // only this mapping's pairs are searched for below.
            if (Count != mapper.Count)
                return false;
            if (!ReferenceEquals(SourceSet, mapper.SourceSet) || !ReferenceEquals(TargetSet, mapper.TargetSet))
                return false;
           
            lock (this)
            {
                foreach (PropertyPair pair in this)
                {
                    bool found = false;
                    lock (mapper)
                    {
                        foreach (PropertyPair mapperPair in mapper)
                        {
                            if (ReferenceEquals(pair.Source, mapperPair.Source) && ReferenceEquals(pair.Target, mapperPair.Target))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pair overload; a null pair throws NullReferenceException when its Source is read.
        /// </summary>
        public static bool IsLegalMapping(PropertyPair pair)
        {
            return IsLegalMapping(pair.Source, pair.Target);
        }

        /// <summary>
        /// Accepts every combination of source and target; the arguments are not inspected.
        /// </summary>
        public static bool IsLegalMapping(InfoItemProperty sourceProperty, InfoItemProperty targetProperty)
        {
            return true;
        }

        /// <summary>
        /// True when every target that CanMapTo accepts has a source. Hidden, read-only, computed,
        /// recurrence and URL or version targets are ignored, and an empty TargetSet yields true.
        /// </summary>
        public bool AllMapped {
            get
            {
                foreach (InfoItemProperty targetProperty in TargetSet)
                {
                    if (CanMapTo(targetProperty) && GetSourceOf(targetProperty) == null)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true at the first source property that would need a new target. Such a property
        /// has a best-fit type the target store can update, is visible, holds a value in some
        /// source item, is not already mapped by name, and has no target that passes the type and
        /// match-score tests. Unlike GetMissingProperties, the names of source and target need not
        /// agree here.
        /// </summary>
        public bool HasMissingProperties(InfoItemCollection sourceItems)
        {
            IEnumerable<InfoItemProperty> emptyProperties = GetEmptyProperties(sourceItems);
            // The property types that the target store accepts for updates; a source whose
            // best-fit type is not listed is ignored.
            PropertyType[] supportedPropertyTypes = TargetSet.InfoStore.SupportedTypesForUpdate;
            foreach(InfoItemProperty srcProp in SourceSet)
            {
                int numMatches;
                // Asks the target store which property type best fits this source's values across
                // sourceItems.
                PropertyType bestMatch =TargetSet.InfoStore.GetBestMatchPropertyType(sourceItems, srcProp, out numMatches);
                Type dataType = srcProp.SystemType;
                // Sources with no value in any item are skipped, because GetEmptyProperties has
                // listed them.
                if (Array.IndexOf<PropertyType>(supportedPropertyTypes, bestMatch) != -1 && !srcProp.IsHidden && !emptyProperties.Contains(srcProp))
                {
                    //we already mapped this property => need to continue
                    if (IsPropertyMapped(srcProp))
                    {
                        continue;
                    }
                   
                    bool propertymappingNeeded = true;
                    foreach (InfoItemProperty tgtProp in TargetSet)
                    {
                        // A target counts as a home for the source when its hidden flag matches,
                        // its type is not Undefined, the system types can be mapped, and
                        // MatchesProperty scores at least 6. Any one such target is enough.
                        if (srcProp.IsHidden == tgtProp.IsHidden && !(tgtProp.Type.ToString()=="Undefined") && InfoItemProperty.SystemTypesCanBeMapped(dataType, tgtProp.SystemType) && srcProp.MatchesProperty(tgtProp) >= 6)
                        {
                            propertymappingNeeded = false;
                            break;
                        }
                    }

                    if (propertymappingNeeded)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the source properties that no item in sourceItems carries, judged by the keys of
        /// each item's Properties dictionary. For example, a source set {A, B, C} with items
        /// holding only A and C returns {B}. Null or empty input returns an empty array, so then no
        /// property counts as empty.
        /// </summary>
        public IEnumerable<InfoItemProperty> GetEmptyProperties(InfoItemCollection sourceItems)
        {
            if (sourceItems == null || sourceItems.Count == 0)
                return Talnelio.Common.Collection.EmptyArray<InfoItemProperty>.Instance;

            HashSet<InfoItemProperty> sourceProperties = new HashSet<InfoItemProperty>();
            foreach (InfoItemProperty sourceProperty in SourceSet)
            {
                sourceProperties.Add(sourceProperty);
            }

            // Every item is walked and the enumerator is disposed by the using block. Removing a
            // property that is already gone from the HashSet is harmless.
            using (ItemsEnumerator enumerator = new ItemsEnumerator(sourceItems))
            {
                while (enumerator.MoveNext())
                {
                    foreach (InfoItemProperty property in enumerator.Current.Properties.Keys)
                        sourceProperties.Remove(property);
                }
            }

            // Returns the HashSet itself, so the Contains checks in the two missing-property
            // methods are hash lookups.
            return sourceProperties;
        }

        /// <summary>
        /// Passes null items: nothing counts as empty, and GetBestMatchPropertyType receives null
        /// as well.
        /// </summary>
        public IEnumerable<InfoItemProperty> GetMissingProperties()
        {
            return GetMissingProperties(null);
        }

        /// <summary>
        /// Lists, in Order sequence, the source properties that need a new target. Each one is
        /// visible, has a best-fit type the target store can update, holds values, and is not
        /// already mapped, unless it is the set's display-name property. It is listed when no
        /// unclaimed target has the same name (ignoring case) and passes the hidden, system-type
        /// and match-score tests.
        /// </summary>
        public IEnumerable<InfoItemProperty> GetMissingProperties(InfoItemCollection sourceItems)
        {
            List<InfoItemProperty> result = new List<InfoItemProperty>();
            IEnumerable<InfoItemProperty> emptyProperties=GetEmptyProperties(sourceItems);
            PropertyType[] supportedPropertyTypes = TargetSet.InfoStore.SupportedTypesForUpdate;
           // Targets already claimed by an earlier source in this call. Each target can satisfy
           // only one source, so if two sources both match a single "Title" target, the later one
           // in Order is listed.
           HashSet<InfoItemProperty> matchesProperties = new HashSet<InfoItemProperty>();
           // Sorts a copy, so SourceSet keeps its own order. List.Sort is not stable, so
           // properties with equal Order values can come out in either relative order.
           var sortedProperties = new List<InfoItemProperty>(SourceSet.Properties);
            sortedProperties.Sort(
                delegate(InfoItemProperty p1, InfoItemProperty p2)
                {
                    return p1.Order.CompareTo(p2.Order);
                }); 

            foreach (InfoItemProperty srcProp in sortedProperties)
            {
                int numMatches;
                PropertyType bestMatch = TargetSet.InfoStore.GetBestMatchPropertyType(sourceItems, srcProp, out numMatches);
                Type dataType = srcProp.SystemType;
                
                if (Array.IndexOf(supportedPropertyTypes, bestMatch) != -1 && !srcProp.IsHidden)
                {
                    // Empty properties are skipped. An already mapped property is skipped as well,
                    // except the display-name property, which is still tested against targets and
                    // can be listed while mapped.
                    if (emptyProperties.Contains(srcProp))
                        continue;
                    //do not add the srcProp if it is already mapped => because we already have an existing mapping to a target property
                    if (IsPropertyMapped(srcProp) && srcProp!=SourceSet.DisplayNameProperty)
                    {  
                        continue;
                    }

                    bool matchesProperty = false;

                    foreach (InfoItemProperty prop in TargetSet)
                    {
                        if (srcProp.IsHidden == prop.IsHidden && InfoItemProperty.SystemTypesCanBeMapped(dataType, prop.SystemType) && srcProp.MatchesProperty(prop) >= 6 && !matchesProperties.Contains(prop) && srcProp.Name.Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            matchesProperties.Add(prop);
                            matchesProperty = true;
                            break;
                        }
                    }
                   // Side effect: when the global option is on and the best-fit type is HyperLink,
                   // the source property's own PropertyType is changed to Note, whether or not it
                   // ends up in the result.
                   if (Talnelio.Common.Options.OptionHyperLinkToNoteType && bestMatch == PropertyType.HyperLink)
                    {
                       srcProp.PropertyType = PropertyType.Note;
                    }
                    if (!matchesProperty)
                    {
                        result.Add(srcProp);

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Enumerates the live list without locking or copying. Changing the mapping inside such a
        /// foreach makes List's enumerator throw InvalidOperationException, so callers that modify
        /// should iterate Pairs instead.
        /// </summary>
        public IEnumerator<PropertyPair> GetEnumerator()
        {
            return _mappings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _mappings.GetEnumerator();
        }

        /// <summary>
        /// Read without the lock.
        /// </summary>
        public int Count
        {
            get
            {
                return _mappings.Count;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares both sets and the same PropertyPair instances. It has no
        /// Modified subscribers and does not react to set events until Register is called on it.
        /// </summary>
        public object Clone()
        {
            PropertyMapping result = new PropertyMapping(SourceSet, TargetSet);
            result.Modified = null;
            result._mappings.Clear();
            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                    result._mappings.Add(pair);
            }
            return result;
        }

        /// <summary>
        /// Builds a mapping from the same source set to another target set, looking each target up
        /// by name in the new set. Pairs are appended directly, so Add's checks and companion
        /// handling do not run. The constructor throws if targetSet is null or is the source set
        /// itself.
        /// </summary>
        public PropertyMapping CloneToNewTargetSet(InfoItemPropertySet targetSet)
        {
            PropertyMapping result = new PropertyMapping(SourceSet, targetSet);
            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                    result._mappings.Add(new PropertyPair(pair.Source, targetSet[pair.Target.Name]));
            }
            return result;
        }

        /// <summary>
        /// Checks only the source side and compares by Name, not by reference. Any property whose
        /// name equals a mapped source's name counts as mapped, even if it comes from another set.
        /// </summary>
        public bool IsPropertyMapped(InfoItemProperty property)
        {
            lock (this)
            {
                foreach (PropertyPair pair in _mappings)
                {
                    if (pair.Source.Name == property.Name)
                        return true;
                }
            }
            return false;
        }

        public int Id { get; set; }


        /// <summary>
        /// Writes a compact form: a PropertyMapping element carrying both set names, and one Pair
        /// with Source and Target name attributes for each pair whose two sides are visible. Hidden
        /// companion pairs are therefore left out, and display names and types are not written, so
        /// Import cannot read this layout. ToString returns this text.
        /// </summary>
        public string GetXml()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.Encoding = Encoding.UTF8;
            settings.CloseOutput = true;
           

            // The XmlWriter sits inside the StringWriter, and the result is read before either is
            // disposed.
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw, settings))
                {
                    xw.WriteStartElement("PropertyMapping");
                    xw.WriteAttributeString("SourceSet", SourceSet.Name);
                    xw.WriteAttributeString("TargetSet", TargetSet.Name);

                    foreach (PropertyPair pair in _mappings)
                    {
                        if (!pair.Source.IsHidden && !pair.Target.IsHidden)
                        {
                            xw.WriteStartElement("Pair");
                            xw.WriteAttributeString("Source", pair.Source.Name);
                            xw.WriteAttributeString("Target", pair.Target.Name);
                            xw.WriteEndElement();
                        }
                    }
                    xw.WriteEndElement();
                    // Flush pushes buffered output into the StringWriter before its text is read;
                    // all end tags are already written, so the text is complete.
                    xw.Flush();
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Builds the XML again on every call, so its cost grows with the number of pairs.
        /// </summary>
        public override string ToString()
        {
            return GetXml();
        }

        /// <summary>
        /// Writes every pair, hidden companions included, as a Pair with Source and Target child
        /// elements that carry DisplayName, Name and PropertyType. This is the layout Import reads.
        /// The DontAddProperty and ValueMapping attributes that Import honours are not written
        /// here.
        /// </summary>
        public string GetDetailedXml()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.Encoding = Encoding.UTF8;
            settings.CloseOutput = true;

            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw, settings))
                {
                    xw.WriteStartElement("PropertyMapping");
                    xw.WriteAttributeString("SourceSet", SourceSet.Name);
                    xw.WriteAttributeString("TargetSet", TargetSet.Name);
                    foreach (PropertyPair pair in _mappings)
                    {
                        xw.WriteStartElement("Pair");
                        xw.WriteStartElement("Source");
                        xw.WriteAttributeString("DisplayName", pair.Source.DisplayName);
                        xw.WriteAttributeString("Name", pair.Source.Name);
                        xw.WriteAttributeString("PropertyType", pair.Source.PropertyType.ToString());
                        xw.WriteEndElement();
                        xw.WriteStartElement("Target");
                        xw.WriteAttributeString("DisplayName", pair.Target.DisplayName);
                        xw.WriteAttributeString("Name", pair.Target.Name);
                        xw.WriteAttributeString("PropertyType", pair.Target.PropertyType.ToString());
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    xw.Flush();
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Writes the detailed XML to the file, replacing any content it already has. File is
        /// Pri.LongPath.File through the using alias. Any exception is logged and swallowed, so
        /// callers get no sign of failure.
        /// </summary>
        public void Export(string filename)
        {
            try
            {
                using (TextWriter tw = File.CreateText(filename))
                {
                    tw.Write(GetDetailedXml());
                    tw.Flush();
                    tw.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed mapping property mapping pair for filename. Filename Excceeds{0}", filename, ex);
            }
        }

        /// <summary>
        /// Imports without overwriting, without creating missing targets and without collecting
        /// value mappings; the report is discarded.
        /// </summary>
        public bool Import(string filename)
        {
            string reportOut;
            InfoItemProperty[] propAdded;
            return Import(filename, false, false, null, out reportOut, out propAdded);
        }

        /// <summary>
        /// Same as the single-argument overload, but the caller chooses whether existing mappings
        /// are overwritten.
        /// </summary>
        public bool Import(string filename, bool overwriteExistingMappings)
        {
            string reportOut;
            InfoItemProperty[] propAdded;
            return Import(filename, overwriteExistingMappings, false, null, out reportOut, out propAdded);
        }

        /// <summary>
        /// Lets the caller create missing targets and receive the report; value mappings are not
        /// collected.
        /// </summary>
        public bool Import(string filename, bool overwriteExistingMappings, bool addMissingProperties, out string report)
        {
            InfoItemProperty[] propAdded;
            return Import(filename, overwriteExistingMappings, addMissingProperties, null, out report, out propAdded);
        }

        /// <summary>
        /// Collects value-mapping files into the caller's dictionary; the report is discarded.
        /// </summary>
        public bool Import(string filename, bool overwriteExistingMappings, bool addMissingProperties, Dictionary<PropertyPair, string> valueMappings)
        {
            string reportOut;
            InfoItemProperty[] propAdded;
            return Import(filename, overwriteExistingMappings, addMissingProperties, valueMappings, out reportOut, out propAdded);
        }

        /// <summary>
        /// Loads the file, indexes source and target properties by name (names may repeat, hence
        /// lists), then resolves a target and a source for each Pair element. Each pair is then
        /// mapped, counted as existing or skipped, or queued for a new target property. Returns
        /// false when the file cannot be read or parsed, or as soon as a name is ambiguous; pairs
        /// applied before that stay applied. Otherwise it returns true with a report of counts.
        /// </summary>
        public bool Import(string filename, bool overwriteExistingMappings, bool addMissingProperties, Dictionary<PropertyPair, string> valueMappings, out string report, out InfoItemProperty[] propToAdd)
        {
            int totalCount = 0;
            int importCount = 0;
            int overwriteCount = 0;
            int existsAlreadyCount = 0;
            int skippedCount = 0;
            int addedPropCount = 0;
            StringBuilder reportSb = new StringBuilder();
            report = String.Empty;
            propToAdd = null;


            XmlDocument doc = new XmlDocument();
            // With no resolver, the load does not fetch external DTDs or entities.
            doc.XmlResolver = null;

            try
            {
               
                // Only IOException and XmlException are caught here; other load failures, such as
                // UnauthorizedAccessException, reach the caller.
                doc.Load(filename);
            }
            catch (IOException ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed importing Property Mapping from file {0}", filename, ex);
                return false;
            }
            catch (XmlException ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed importing Property Mapping from file {0}", filename, ex);
                return false;
            }

            Dictionary<string, List<InfoItemProperty>> sourcePropsByName = new Dictionary<string, List<InfoItemProperty>>();
            Dictionary<string, List<InfoItemProperty>> targetPropsByName = new Dictionary<string, List<InfoItemProperty>>();

            // Keyed by target. If several pairs share a target, the last one in the list wins.
            Dictionary<InfoItemProperty, PropertyPair> existingMappingsDict = new Dictionary<InfoItemProperty, PropertyPair>();

            foreach (InfoItemProperty property in SourceSet)
            {
                List<InfoItemProperty> properties;
                if (!sourcePropsByName.TryGetValue(property.Name, out properties))
                {
                    properties = new List<InfoItemProperty>();
                    sourcePropsByName[property.Name] = properties;
                }
                properties.Add(property);
            }
            foreach (InfoItemProperty property in TargetSet)
            {
                List<InfoItemProperty> properties;
                if (!targetPropsByName.TryGetValue(property.Name, out properties))
                {
                    properties = new List<InfoItemProperty>();
                    targetPropsByName[property.Name] = properties;
                }
                properties.Add(property);
            }
            foreach (PropertyPair propertyPair in _mappings)
            {
                existingMappingsDict[propertyPair.Target] = propertyPair;
            }

            // Matches Pair elements at any depth under any PropertyMapping element. Files in the
            // compact GetXml layout are found too, but their Pairs lack Source and Target children
            // and are all skipped.
            XmlNodeList pairNodes = doc.SelectNodes("//PropertyMapping//Pair");
            Dictionary<InfoItemProperty, NewPropertyDetails> propertiesToAdd = new Dictionary<InfoItemProperty, NewPropertyDetails>();

            foreach (XmlNode pairNode in pairNodes)
            {
                try
                {
                    string targetDisplayName, targetPropertyName, sourceDisplayName, sourceName;
                    PropertyType sourcePropertyType;
                    XmlElement pairElement = pairNode as XmlElement;
                    if (pairElement == null)
                        continue; //shouldn't happen
                    // Counts every Pair element, whether it is later applied, skipped or queued.
                    totalCount++;

                    InfoItemProperty sourceProp;
                    InfoItemProperty targetProp = null;

                    XmlElement sourceElement = pairNode.SelectSingleNode("Source") as XmlElement;
                    XmlElement targetElement = pairNode.SelectSingleNode("Target") as XmlElement;
                    if (sourceElement == null || targetElement == null)
                    {
                        skippedCount++;
                        continue; //shouldn't happen
                    }
                    bool dontAddProperty ;
                    // An absent or unparsable attribute leaves the flag false.
                    bool.TryParse(pairElement.GetAttribute("DontAddProperty"), out dontAddProperty);

                    PropertyType targetPropertyType = PropertyType.Undefined;

                    try
                    {
                        targetDisplayName = targetElement.GetAttribute("DisplayName");
                        targetPropertyName = targetElement.GetAttribute("Name");
                        // A missing or empty PropertyType keeps Undefined. An unknown type name
                        // makes Enum.Parse throw, and the pair is skipped.
                        if (targetElement.HasAttribute("PropertyType"))
                        {
                            string targetPropertyTypeAtrb = targetElement.GetAttribute("PropertyType");
                            if (!String.IsNullOrEmpty(targetPropertyTypeAtrb)) //Added if for backward compatibility
                                targetPropertyType = (PropertyType)Enum.Parse(typeof(PropertyType), targetPropertyTypeAtrb, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed importing property mapping pair from file {0}", filename, ex);
                        skippedCount++;
                        continue;
                    }


                    {
                        // Resolution order: a single property with the name wins; failing that, a
                        // single one with the file's PropertyType; failing that, a single one
                        // whose display name matches ignoring case. For example, with two "Status"
                        // targets of types Note and HyperLink, a file type of Note picks the
                        // first. Several display-name matches abort the whole import. No name or
                        // display-name match leaves targetProp null, which later means the target
                        // is missing.
                        List<InfoItemProperty> targetProps;
                        targetPropsByName.TryGetValue(targetPropertyName, out targetProps);
                        if (targetProps != null)
                        {
                            if (targetProps.Count == 1)
                            {
                                targetProp = targetProps[0];
                            }
                            else
                            {
                                if (targetPropertyType != PropertyType.Undefined)
                                {
                                    List<InfoItemProperty> targetPropsList =
                                    targetProps.FindAll(prop => prop.PropertyType == targetPropertyType);

                                    if (targetPropsList.Count == 1)
                                        targetProp = targetPropsList[0];
                                }

                                if (targetProp == null)
                                {
                                    List<InfoItemProperty> items = targetProps.FindAll(prop =>
                                                        String.Compare(prop.DisplayName, targetDisplayName, true) == 0);
                                    if (items.Count == 1)
                                    {
                                        targetProp = items[0];
                                    }
                                    else if (items.Count != 0)
                                    {
                                        Log.WriteLine(LogLevel.Error, this, "Failed importing property mapping pair from file {0}:\r\n Ambiguity in target: {1}", filename, targetElement.OuterXml);
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    // Targets that cannot be written, such as hidden, computed, recurrence or URL
                    // targets, are skipped.
                    if (targetProp!=null && !CanMapTo(targetProp))
                    {
                        skippedCount++;
                        continue;
                    }
                    // A target that already has a pair is left alone unless overwriting is
                    // requested.
                    if (targetProp != null && existingMappingsDict.ContainsKey(targetProp) && !overwriteExistingMappings)
                    {
                        existsAlreadyCount++;
                        continue;
                    }
                    try
                    {
                        sourceDisplayName = sourceElement.GetAttribute("DisplayName");
                        sourceName = sourceElement.GetAttribute("Name");
                        // Unlike the target, the source's PropertyType attribute is required: a
                        // missing or unknown value makes Enum.Parse throw and the pair is skipped.
                        sourcePropertyType = (PropertyType)Enum.Parse(typeof(PropertyType), sourceElement.GetAttribute("PropertyType"), true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed importing property mapping pair from file {0}", filename, ex);
                        skippedCount++;
                        continue;
                    }


                    {
                        List<InfoItemProperty> sourceProps;
                        // When the name is not found and is a GUID, the first name group holding
                        // any property whose display name equals the file's (case-sensitive) and
                        // whose own name is a GUID is used instead. Otherwise the pair is skipped.
                        if (!sourcePropsByName.TryGetValue(sourceName, out sourceProps))
                        {
                            //meta data store case: the name in properties might have been changed
                            Guid sourceGuid;
                            if (Guid.TryParse(sourceName, out sourceGuid))
                            {
                                sourceProps = sourcePropsByName.Values.FirstOrDefault(x => x.Any(y =>
                                {
                                    Guid sourceElementGuid;
                                    return y.DisplayName.Equals(sourceDisplayName) && Guid.TryParse(y.Name, out sourceElementGuid);
                                }));
                                if (sourceProps == null)
                                {
                                    skippedCount++;
                                    continue;
                                }
                            }
                            else
                            {
                                skippedCount++;
                                continue;
                            }
                        }
                        // Same order as for the target, except that the type filter always runs
                        // and zero display-name matches skip the pair. Several matches abort the
                        // import and return false.
                        if (sourceProps.Count == 1)
                        {
                            sourceProp = sourceProps[0];
                        }
                        else
                        {
                            List<InfoItemProperty> items = sourceProps.FindAll(prop => prop.PropertyType == sourcePropertyType);
                            if (items.Count == 1)
                            {
                                sourceProp = items[0];
                            }
                            else
                            {
                                items = sourceProps.FindAll(prop => String.Compare(prop.DisplayName, sourceDisplayName, true) == 0);
                                if (items.Count == 1)
                                {
                                    sourceProp = items[0];
                                }
                                else if (items.Count == 0)
                                {
                                    skippedCount++;
                                    continue;
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Error, this, "Failed importing property mapping pair from file {0}:\r\n Ambiguity in source: {1}", filename, sourceElement.OuterXml);
                                    return false;
                                }
                            }
                        }
                    }
                    // Hidden sources are never mapped.
                    if (!CanMapFrom(sourceProp))
                    {
                        skippedCount++;
                        continue;
                    }

                    //Get value mapping (File or Dictionary string from project editor.
                    string valueMapping = ((XmlElement) pairNode).GetAttribute("ValueMapping");

                    // No target was found. With addMissingProperties set and no DontAddProperty
                    // flag, the source is queued to get a new target property, and the pair counts
                    // as both imported and added. A second such pair with the same source makes
                    // Dictionary.Add throw, and the outer catch counts it as skipped.
                    if (targetProp == null)
                    {
                        if (addMissingProperties && !dontAddProperty)
                        {
                            propertiesToAdd.Add(sourceProp, new NewPropertyDetails(targetDisplayName, targetPropertyType, valueMapping));
                            addedPropCount++;
                            importCount++;
                        }
                        else
                        {
                            skippedCount++;
                        }
                        continue;
                    }


                    // The pair for this target is replaced only when overwriting is on.
                    if (overwriteExistingMappings && existingMappingsDict.ContainsKey(targetProp))
                    {
                        overwriteCount++;
                        // The old pair is removed through Remove, so its hidden companion pairs
                        // are removed too.
                        Remove(existingMappingsDict[targetProp]);
                        existingMappingsDict.Remove(targetProp);
                    }

                    // Add also maps the hidden companion for a "Created Date" or "Last Modified"
                    // target; those companion pairs are not entered in existingMappingsDict.
                    PropertyPair propertyPair = Add(sourceProp, targetProp);
                    // Recording the new pair makes a later Pair element for the same target count
                    // as existing, or replace this one when overwriting is on, so then the last
                    // element in the file wins.
                    existingMappingsDict[targetProp] = propertyPair;
                    importCount++;

                    // add it to the value mapping dictionary.
                    if (valueMappings != null && !String.IsNullOrEmpty(valueMapping))
                    {
                        // A leading @DEPLOYER@ or @PROJECT@ token, matched ignoring case, is
                        // replaced by Utils.GetExeFilePath() or the project's ProjectFolder, and
                        // the rest of the string is appended unchanged. For example,
                        // "@PROJECT@\map.csv" becomes ProjectFolder followed by "\map.csv".
                        if (valueMapping.StartsWith("@DEPLOYER@", true, CultureInfo.CurrentCulture))
                            valueMapping = Utils.GetExeFilePath() + valueMapping.Substring("@DEPLOYER@".Length);
                        else if (valueMapping.StartsWith("@PROJECT@", true, CultureInfo.CurrentCulture))
                            valueMapping = TargetSet.InfoStore.InfoProject.ProjectFolder + valueMapping.Substring("@PROJECT@".Length);
                        // User and UserMulti targets share one entry under
                        // PropertyPair.UserPropertyPair, so the last such file in the import wins.
                        // Every other target is keyed by its own pair.
                        if (targetProp.PropertyType == PropertyType.User || targetProp.PropertyType == PropertyType.UserMulti)
                        {
                            valueMappings[PropertyPair.UserPropertyPair] = valueMapping;
                        }
                        else
                        {
                            valueMappings[propertyPair] = valueMapping;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure in a single pair is logged and counted as skipped, so one
                    // bad element does not stop the rest. Only the two ambiguity cases end the
                    // import early.
                    Log.WriteLine(LogLevel.Error, this, "Failed importing property mapping pair from file {0}", filename, ex);
                    skippedCount++;
                }
            }

            // Add the new properties to the target set and add to the mappings.
            if (addMissingProperties && propertiesToAdd.Count > 0)
            {
                // With the delta-migration option on, no properties are created and no pairs are
                // added; the queued source properties are only handed back through propToAdd. They
                // still count in the applied and added totals of the report.
                if (Talnelio.Common.Options.OptionDeployAsDeltaMigration)
                {
                    propToAdd = propertiesToAdd.Keys.ToArray();
                }
                else
                {
                    propToAdd = AddMissingProperties(propertiesToAdd, valueMappings);
                }
            }

            // The report is built only when the import finishes without an early return.
            reportSb.AppendFormat("Property mapping pairs in file: {0}\r\n", totalCount);
            reportSb.AppendFormat("Mappings applied: {0}\r\n", importCount);
            reportSb.AppendFormat("Mappings skipped (mapping already exists): {0}\r\n", existsAlreadyCount);
            reportSb.AppendFormat("Mappings skipped (other): {0}\r\n", skippedCount);
            reportSb.Append("\r\n");
            reportSb.AppendFormat("Existing mapping overridden: {0}\r\n", overwriteCount);
            reportSb.AppendFormat("Missing properties added: {0}", addedPropCount);

            report = reportSb.ToString();
            return true;
        }

        /// <summary>
        /// Creates one new target property per queued source, adds them all to TargetSet in a
        /// single AddRange, then maps each source to its new property and records value-mapping
        /// files the way Import does. Returns the source properties, not the created ones; an empty
        /// queue returns null.
        /// </summary>
        private InfoItemProperty[] AddMissingProperties(IDictionary<InfoItemProperty, NewPropertyDetails> propertiesToAdd, Dictionary<PropertyPair, string> valueMappings)
        {
            if (propertiesToAdd.Count == 0)
                return null;
            // Highest positive Order in the target set. Each new property is placed after it by
            // adding the source's Order: a maximum of 12 and a source Order of 3 give 15.
            int maxOrder = 0;

            Dictionary<InfoItemProperty, InfoItemProperty> sourceTargetMap = new Dictionary<InfoItemProperty, InfoItemProperty>();
            HashSet<string> displayNames = new HashSet<string>();
            HashSet<string> names = new HashSet<string>();
            foreach (InfoItemProperty property in TargetSet)
            {
                if (property.Order > 0 && property.Order > maxOrder)
                    maxOrder = property.Order;
                // Names are stored in lower case for collision checks that ignore case, while
                // display names are compared exactly.
                names.Add(property.Name.ToLower());
                displayNames.Add(property.DisplayName);
            }

            int counter = 0;
            InfoItemProperty[] forDeltaMigration = new InfoItemProperty[propertiesToAdd.Count];
            foreach (KeyValuePair<InfoItemProperty, NewPropertyDetails> pair in propertiesToAdd)
            {
                InfoItemProperty sourceProperty = pair.Key;
                NewPropertyDetails details = pair.Value;
                int matches;
                PropertyType propertyType;

                // The type from the file is used when the file gave one. Otherwise the store picks
                // a type from the source property alone, since an empty item collection supplies
                // no values.
                if (details.PropertyType != PropertyType.Undefined)
                {
                    propertyType = details.PropertyType;
                }
                else
                {
                    propertyType = TargetSet.InfoStore.GetBestMatchPropertyType(new InfoItemCollection(), sourceProperty, out matches);
                }

                string newName = PropertiesInfoStore.GenerateNewPropertyName(sourceProperty.Name, TargetSet.InfoStore.InfoStoreType);
                // On a clash, a numeric suffix is appended and the base is trimmed so the name
                // stays within 255 characters. The prefix is first cut to 253 characters, then to
                // 254 minus the digits of i, so "_" plus i fits. Example: a long name gives 253
                // characters plus "_1", which is 255; at i = 10 the prefix drops to 252 characters
                // plus "_10", again 255.
                if (names.Contains(newName.ToLower()))
                {
                    int i = 1;
                    string prefix = newName.Substring(0, Math.Min(newName.Length, 253));
                    do
                    {
                        prefix = prefix.Substring(0, Math.Min(prefix.Length, 254 - i.ToString().Length));
                        newName = String.Format("{0}_{1}", prefix, i++);
                    } while (names.Contains(newName.ToLower()));
                }

                // Starts from the display name given in the file. On a clash it tries the source's
                // display name with 1, 2 and so on appended; for example, "Status" already taken
                // gives "Status1". The chosen name is recorded so later properties in this call
                // avoid it.
                string newDisplayName = details.DisplayName;
                int displayNameCounter = 0;
                while (displayNames.Contains(newDisplayName))
                {
                    displayNameCounter++;
                    newDisplayName = sourceProperty.DisplayName + displayNameCounter;
                }
                displayNames.Add(newDisplayName);

                List<string> values = null;
                // Copies the list values so the new property does not share the source's
                // collection.
                if (sourceProperty.ListValues != null)
                {
                    values = new List<string>(sourceProperty.ListValues);
                }
                // Creates the property through the target store, carrying over the source's
                // description, list settings, emptiness rule, hidden flag and default value;
                // AddRange below adds it to TargetSet.
                InfoItemProperty newProperty = TargetSet.InfoStore.CreateProperty(newName, newDisplayName,
                                                                          sourceProperty.Description,
                                                                          propertyType, true, true, true, sourceProperty.IsList, values,
                                                                          sourceProperty.CanAddValues, sourceProperty.CanBeEmpty, false, sourceProperty.IsHidden, sourceProperty.DefaultValue);

                // UserMulti targets are marked as holding several values.
                if (propertyType == PropertyType.UserMulti)
                {
                    newProperty.AllowMultipleValues = true;
                }

                // Uses the maxOrder computed above, so new properties follow the existing ones in
                // their source order.
                newProperty.Order = maxOrder + sourceProperty.Order;

                // Slot filled in dictionary enumeration order; counter advances once per queued
                // source, so every slot is filled.
                forDeltaMigration[counter] = newProperty;
                // Each extra-data value has the first occurrence of text such as Sealed="TRUE"
                // removed before it is copied, with case-sensitive matching, so these flags from
                // the source do not carry over. For example, `Sealed="TRUE" Foo="x"` becomes `
                // Foo="x"`.
                string[] attributesToExcludeFromExtradata = { "ShowAddressBookButton", "Sealed", "FromBaseType",};

                foreach (KeyValuePair<string, string> extraData in sourceProperty.ExtraDataCloned)
                {
                    string extraDataVal = extraData.Value;
                    try
                    {
                        foreach (var attributeToExclude in attributesToExcludeFromExtradata)
                        {
                            var attributeToExcludeVal = attributeToExclude + "=\"TRUE\"";
                            if (extraDataVal.Contains(attributeToExcludeVal))
                            {
                                extraDataVal = extraDataVal.Remove(extraDataVal.IndexOf(attributeToExcludeVal), attributeToExcludeVal.Length);
                                Log.WriteLine(this, "Removing Extradata attribute '{0}' from property {1}", attributeToExclude, sourceProperty.Name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while stripping is logged, and the value is copied as far as
                        // it had been stripped.
                        Log.WriteLine(this, "An error occurred when clearing attributes in extradata of property {0}.\r\nExtradataVal: {1}", sourceProperty.Name, extraDataVal, ex);
                    }

                    newProperty.SetExtraData(extraData.Key, extraDataVal);
                }
              

                counter++;
                sourceTargetMap.Add(sourceProperty, newProperty);
            }

            // Pairs are added only after this call, since Add checks that each target's
            // InfoItemPropertySet is TargetSet.
            TargetSet.AddRange(forDeltaMigration);

            // Each source is mapped to the property created for it, with companion handling
            // enabled.
            foreach (KeyValuePair<InfoItemProperty, InfoItemProperty> pair in sourceTargetMap)
            {
                PropertyPair newPair = Add(pair.Key, pair.Value);

                // details is a copy of the struct, so rewriting ValueMappingFile below does not
                // change the dictionary entry.
                NewPropertyDetails details = propertiesToAdd[pair.Key];
                if (valueMappings != null && !String.IsNullOrEmpty(details.ValueMappingFile))
                {
                    if (details.ValueMappingFile.StartsWith("@DEPLOYER@", true, CultureInfo.CurrentCulture))
                        details.ValueMappingFile = Utils.GetExeFilePath() + details.ValueMappingFile.Substring("@DEPLOYER@".Length);
                    else if (details.ValueMappingFile.StartsWith("@PROJECT@", true, CultureInfo.CurrentCulture))
                        details.ValueMappingFile = TargetSet.InfoStore.InfoProject.ProjectFolder + details.ValueMappingFile.Substring("@PROJECT@".Length);
                    // As in Import, User and UserMulti targets share the single
                    // PropertyPair.UserPropertyPair entry.
                    if (pair.Value.PropertyType == PropertyType.User || pair.Value.PropertyType == PropertyType.UserMulti)
                    {
                        valueMappings[PropertyPair.UserPropertyPair] = details.ValueMappingFile;
                    }
                    else
                    {
                        valueMappings[newPair] = details.ValueMappingFile;
                    }
                }
            }


            return propertiesToAdd.Keys.ToArray();
        }

        /// <summary>
        /// Carries what the file said about a target that must be created: its display name, its
        /// type (Undefined lets the store choose) and its raw value-mapping path.
        /// </summary>
        private struct NewPropertyDetails
        {
            public readonly string DisplayName;
            public readonly PropertyType PropertyType;
            /// <summary>
            /// Left writable so the placeholder tokens can be expanded on a copy.
            /// </summary>
            public string ValueMappingFile;

            public NewPropertyDetails(string displayName, PropertyType propertyType, string valueMappingFile)
            {
                this.DisplayName = displayName;
                this.PropertyType = propertyType;
                this.ValueMappingFile = valueMappingFile;
            }
        }

        /// <summary>
        /// Only visible properties can act as sources; Import skips hidden ones.
        /// </summary>
        public static bool CanMapFrom(InfoItemProperty property)
        {
            return (!property.IsHidden);
        }

        /// <summary>
        /// A target must be visible and writable, must not be computed or a recurrence type, and
        /// must not be the URL, version or open-command URL property. AllMapped and Import both
        /// rely on this filter.
        /// </summary>
        public static bool CanMapTo(InfoItemProperty property)
        {
            return (!property.IsHidden &&
                property.CanChangeValue &&
                property.PropertyType != PropertyType.Computed &&
                property.PropertyType != PropertyType.Recurrence &&
                property.PropertyType != PropertyType.RecurrenceData &&
                property.Name != InfoItemProperty.UrlPropertyName &&
                property.Name != InfoItemProperty.VersionPropertyName &&
                property.Name != InfoItemProperty.UrlForOpenCommandPropertyName);
        }

        public List<string> ContentTypeAddedFromRule { get; set; }
    }
}
