/*
 * Describes one SharePoint property, such as a field, with its flags and its allowed choices.
 */
using System.Collections.Generic;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public class SpProperty
    {
        public SpProperty()
        {
           // Choices starts out empty, so callers can add to it without a null check.
           Choices = new List<string>();
        }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public SpPropertyType PropertyType { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsHidden { get; set; }

        public bool BuildIn { get; set; }

        public List<string> Choices { get; set; }

        /// <summary>
        /// Lets lists and debuggers show the display name, which may be null.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

}
