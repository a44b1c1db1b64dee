/*
 * Holds an ordered list of conditions tied to the property sets passed at construction, and tests
 * items against them. CheckItem ANDs the conditions. Within one condition, any of its properties
 * that is present on the item and whose value passes is enough. Values of the version-named
 * property are turned into a major.minor double before they are checked. Clone rebuilds every
 * condition, and PrepareFilter prepares a clone, never this instance. RemoveProperty strips a
 * property from the conditions that use it and drops any condition left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.DE2.BusinessLogic
{
    [Serializable]
    public class InfoStoreFilter  :IEnumerable<InfoStoreFilterCondition>,ICloneable
    {

        #region Members

        /// <summary>
        /// Kept in insertion order. AddCondition refuses a condition that List.Contains already
        /// finds, which uses the condition's Equals.
        /// </summary>
        readonly List<InfoStoreFilterCondition> _conditions = new List<InfoStoreFilterCondition>();
        /// <summary>
        /// Kept as given, not copied. Clone passes the same reference to the new filter.
        /// </summary>
        readonly IEnumerable<InfoItemPropertySet> _propertySets;
        #endregion

        #region Constructor

        /// <summary>
        /// Wraps the single set in a collection and lets the other constructor do the null check.
        /// </summary>
        public InfoStoreFilter(InfoItemPropertySet propertySet)
            : this(new InfoItemPropertySetCollection(propertySet))
        {
        }


        #endregion

        #region Ctr
        public InfoStoreFilter(IEnumerable<InfoItemPropertySet> propertySets)
        {
            if (propertySets == null)
            {
                throw new ArgumentNullException("propertySets");
            }
            _propertySets = propertySets;

        }

        #endregion
        #region Public Methods
        public void AddCondition(InfoStoreFilterCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }
            if (_conditions.Contains(condition))
            {
                throw new ArgumentException("Provided condition is already part of filter", "condition");
            }
            _conditions.Add(condition);
            
        }

        /// <summary>
        /// An index outside 0..NumConditions-1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public void RemoveAt(int index)
        {
            _conditions.RemoveAt(index);
        }
      
        public bool RemoveProperty(InfoItemProperty property)
        {
           
               // Returns true if any condition referenced the property, even when that condition
               // still has other properties and stays in the filter.
               bool hasRemoved = false;
                // The indexer returns a new list, so removing from _conditions inside this loop
                // does not break the enumeration.
                foreach (InfoStoreFilterCondition condition in this[property])
                {
                    hasRemoved = true;
                    condition.RemoveProperty(property);
                    if (condition.IsEmpty)
                    {
                        _conditions.Remove(condition);
                    }

                }

                return hasRemoved;
        
        }
        /// <summary>
        /// Drops each matching condition whole, even if it also filters on other properties. It
        /// iterates the same snapshot list.
        /// </summary>
        public void RemoveConditionsOfProperty(InfoItemProperty property)
        {
                foreach (InfoStoreFilterCondition condition in this[property])
                {
                    _conditions.Remove(condition);
                }
            
        }
        #endregion
        #region Properties
        public InfoStoreFilterCondition this[int index]
        {
            get
            {
                return _conditions[index];
            }
        }
        /// <summary>
        /// Matches by reference identity, so a distinct but equal property instance finds nothing.
        /// An empty list is returned when there is no match.
        /// </summary>
        public IEnumerable<InfoStoreFilterCondition> this[InfoItemProperty property]
        {
            get
            {
            
                int numConditions = _conditions.Count;
                List<InfoStoreFilterCondition> propertyConditions = new List<InfoStoreFilterCondition>();
                for (int i = 0; i < numConditions; i++)
                {
                    if (_conditions[i].InfoItemProperties.Any(filterProperty => ReferenceEquals(filterProperty, property)))
                    propertyConditions.Add(_conditions[i]);
                }
                return propertyConditions;
                
            
            }
        }

        /// <summary>
        /// Works on a clone so that PrepareCondition changes only the copies and leaves this
        /// filter's conditions as they were.
        /// </summary>
        internal InfoStoreFilter PrepareFilter()
        {
            InfoStoreFilter newFilter = (InfoStoreFilter)this.Clone();
            for (int i = 0, count = newFilter.NumConditions; i < count; i++)
            {
                newFilter._conditions[i].PrepareCondition();
            }
            return newFilter;
        }
        public void Clear()
        {
            _conditions.Clear();
        }
        #endregion
        #region IEnumerable<InfoStoreFilterCondition> Members

        public IEnumerator<InfoStoreFilterCondition> GetEnumerator()
        {
            return _conditions.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {

            return _conditions.GetEnumerator();
        }

        #endregion




        /// <summary>
        /// An empty filter passes every item. Otherwise every condition must pass, and the loop
        /// stops at the first one that fails.
        /// </summary>
        public bool CheckItem(InfoItem item)
        {
            bool passedFilter = true;
            foreach (InfoStoreFilterCondition condition in _conditions)
            {
                bool hasFilteredProp = false;
                bool passedCondition = false;
                foreach (InfoItemProperty property in condition.InfoItemProperties)
                {
                    // A property missing from the item's property set is skipped. It neither
                    // passes nor fails the condition.
                    if (item.PropertySet.Contains(property))
                    {
                        hasFilteredProp = true;
                        object val = item.Properties[property];
                        // Version needs at least two parts, hence the added ".0". For example, "3"
                        // becomes "3.0" and then 3.0, and "1.2.5" becomes 1.2. A value that cannot
                        // be parsed becomes null, and CheckValue then decides on null.
                        if (property.Name == InfoItemProperty.VersionPropertyName && val != null)
                        {
                            try
                            {
                                if (!val.ToString().Contains("."))
                                {
                                    val = val + ".0";
                                }
                                Version ver = new Version(val.ToString());
                                // Parsing goes through a string with the invariant culture, so the
                                // dot is always read as the decimal separator.
                                val = double.Parse(ver.Major + "." + ver.Minor, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                val = null;
                            }

                        }
                        // The first passing property satisfies the condition, and the remaining
                        // properties are not checked.
                        if (condition.CheckValue(val))
                        {
                            passedCondition = true;
                            break;
                        }
                    }
                }
                // Applies only when none of the condition's properties exist on the item.
                // FilterItemsWithoutFilteredProp then decides the condition's outcome alone.
                if (!hasFilteredProp)
                {
                    if (FilterItemsWithoutFilteredProp)
                    {
                        passedCondition = true;
                    }
                    else
                    {
                        passedCondition = false;
                    }
                }
                if (!passedCondition)
                {
                    passedFilter = false;
                    break;
                }
            }
            return passedFilter;



        }
        public IEnumerable<InfoItemPropertySet> PropertySets
        {
            get { return _propertySets; }
        }

        #region ICloneable Members

        /// <summary>
        /// Each condition is rebuilt with the same property collection, operator and date type and
        /// a clone of its parameters, so later edits to a copy's parameters do not reach this
        /// filter.
        /// </summary>
        public object Clone()
        {
            InfoStoreFilter newFilter = new InfoStoreFilter(_propertySets);
            foreach (InfoStoreFilterCondition condition in _conditions)
            {
                newFilter.AddCondition(new InfoStoreFilterCondition(condition.InfoItemProperties, condition.Operator,
                    condition.DateFilterType, new object[] { condition.Parameters.Clone() }));
            }
            // Without this the clone would fall back to the default false and would treat items
            // lacking a condition's properties differently.
            newFilter.FilterItemsWithoutFilteredProp = FilterItemsWithoutFilteredProp;
            return newFilter;
        }

        #endregion

        #region Public Properties

        public bool IsEmpty
        {
            get { return _conditions.Count == 0; }
        }

        public int NumConditions
        {
            get { return _conditions.Count; }
        }


        /// <summary>
        /// Defaults to false, so an item having none of a condition's properties fails the whole
        /// filter.
        /// </summary>
        public bool FilterItemsWithoutFilteredProp { get; set; }

        #endregion

        /// <summary>
        /// Joins the conditions with a line break and "AND ", which matches the AND logic in
        /// CheckItem.
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
            {
                return "Empty filter";
            }
            else
            {
                string ret = "";
                foreach (InfoStoreFilterCondition condition in _conditions)
                {
                    if (ret.Length > 0)
                    {
                        ret += "\r\nAND ";
                    }
                    ret += condition.ToString();
                }
                return ret;
            }
        }
    }

}
