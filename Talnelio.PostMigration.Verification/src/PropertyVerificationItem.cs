/*
 * Wraps one split CSV data row together with its file's shared column-name index and its 1-based
 * data-row number. Named columns such as Name, Source URL, Target Parent URL, SP Item Type and ACL
 * are read by name, and other columns by index. Values keep their CSV quotes until read; each
 * named getter trims them and returns an empty string when the column is missing or the row has no
 * fields.
 */
using System.Collections.Generic;

namespace Talnelio.PostMigration.Verification
{
    public class PropertyVerificationItem
    {
        Dictionary<string, int> _propertyNameToIndex;
        string[] _propertyValues;
        private int _line;
        /// <summary>
        /// The index dictionary is shared by every row of one file; only its reference is stored
        /// here.
        /// </summary>
        public PropertyVerificationItem(Dictionary<string, int> index, string[] values, int line)
        {
            _propertyNameToIndex = index;
            _propertyValues = values;
            _line = line;

        }

        public int Line
        {
            get { return _line; }
        }
        public string Name
        {
            get
            {
                // The length check rules out only an empty row; an index past the end of a shorter
                // row still throws.
                if (_propertyNameToIndex.ContainsKey("Name") && PropertyValues.Length > 0)
                {
                    return _propertyValues[PropertyNameToIndex["Name"]].Trim('"');
                }
                return string.Empty;
            }
        }

        public string ItemUrl
        {
            get
            {
                if (_propertyNameToIndex.ContainsKey("Source URL") && PropertyValues.Length > 0)
                {
                    return _propertyValues[PropertyNameToIndex["Source URL"]].Trim('"');
                }
                return string.Empty;
            }
        }

        public string ParentUrl
        {
            get
            {
                if (_propertyNameToIndex.ContainsKey("Target Parent URL") && PropertyValues.Length > 0)
                {
                    return _propertyValues[PropertyNameToIndex["Target Parent URL"]].Trim('"');
                }
                return string.Empty;
            }
        }

        public string ItemType
        {
            get
            {
                if (_propertyNameToIndex.ContainsKey("SP Item Type") && PropertyValues.Length > 0)
                {
                    return _propertyValues[PropertyNameToIndex["SP Item Type"]].Trim('"');
                }
                return string.Empty;
            }
        }

        public string ACL
        {
            get
            {
                if (_propertyNameToIndex.ContainsKey("ACL") && PropertyValues.Length > 0)
                {
                    return _propertyValues[PropertyNameToIndex["ACL"]].Trim('"');
                }
                return string.Empty;
            }
        }



        public Dictionary<string, int> PropertyNameToIndex
        {
            get { return _propertyNameToIndex; }
        }

        public string[] PropertyValues
        {
            get { return _propertyValues; }
        }

        /// <summary>
        /// Takes a raw column index from the header map; surrounding quotes are trimmed, and a null
        /// field stays null.
        /// </summary>
        public string GetProrpertyValue(int index)
        {
            return _propertyValues[index]?.Trim('"');
        }

    }


}
