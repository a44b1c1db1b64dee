/*
 * Carries the options for one find-items search as a plain value. The five-argument constructor
 * fills the text, scope, case, whole-word and usage options and switches off the property-type,
 * property-name and item-type filters. A caller that wants one of those filters sets its flag and
 * value afterwards.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// params for search
    /// </summary>
    public struct FindItemParams 
    {
        public string FindText;
        public FindLookIn LookIn;
        public bool MatchCase;
        public bool MatchWholeWords;
        public FindUse Use;

        public bool FilterPropertyType;
        public PropertyType PropertyType;

        public bool FilterPropertyName;
        public string PropertyName;

		public bool FilterItemsType;
		public FindItemTypes ItemsType;

        /// <summary>
        /// A struct constructor must assign every field, so the three filters are given neutral
        /// values: each flag is false and its paired value is only a placeholder.
        /// </summary>
        public FindItemParams(string findText, FindLookIn lookIn, bool matchCase, bool matchWholeWords, FindUse use)
        {
            FindText = findText;
            LookIn = lookIn;
            MatchCase = matchCase;
            MatchWholeWords = matchWholeWords;
            Use = use;

            FilterPropertyType = false;
            PropertyType = PropertyType.Boolean;

            FilterPropertyName = false;
            PropertyName = "";

			FilterItemsType = false;
			ItemsType = FindItemTypes.All;
        }
    }
}
