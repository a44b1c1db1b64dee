/*
 * Holds a sorted copy of the given strings as the standard values for a dropdown editor, and null
 * input yields an empty list.
 */
namespace Talnelio.Common.Windows.PropertyGrid
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The values for the dropdown user editor
    /// </summary>
    public sealed class StandardValuesCollectionAttribute : Attribute
    {
        readonly List<string> values;

        public StandardValuesCollectionAttribute(IEnumerable<string> inputValsArray)
        {
            if (inputValsArray == null)
            {
                inputValsArray = new List<string>();
            }

            this.values = new List<string>(inputValsArray);
            // Sort with no comparer uses the current culture's default string ordering.
            this.values.Sort();
        }

        public string[] StandardValuesCollection
        {
            // A fresh array is returned on each call, so callers cannot reorder or change the
            // stored list.
            get { return this.values.ToArray(); }
        }
    }
}
