using Microsoft.SharePoint;

namespace Shell.SharePoint.SIS
{
    public static class SPFeaturePropertyCollectionExtension
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="propertyName">Name of the property.</param>
        public static string GetValue(this SPFeaturePropertyCollection properties, string propertyName)
        {
            // A missing property gives an empty string, so callers cannot tell an absent property
            // from an empty one.
            return properties[propertyName] == null ? string.Empty : properties[propertyName].Value;
        }
    }
}
