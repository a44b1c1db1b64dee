using PnP.Core.Model.SharePoint;
using System;
using System.Globalization;

namespace Talnelio.Common.PnPCoreHandler
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the "id;#value" form, or null when LookupId is zero or negative. For example, id
        /// 7 and value "Sales" give "7;#Sales".
        /// </summary>
        public static string ToString2(this IFieldLookupValue val)
        {
            if (val.LookupId <= 0)
                return null;
            return val.LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + val.LookupValue;
        }


        /// <summary>
        /// Only a LookupId of exactly zero yields null here, so a negative id still produces
        /// "id;#value".
        /// </summary>
        public static string ToString2(this IFieldUserValue val)
        {
            if (val.LookupId == 0)
                return null;
            return val.LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + val.LookupValue;
        }

        public static string ToString2(this IFieldUrlValue val)
        {
            if (string.IsNullOrEmpty(val.Url) && string.IsNullOrEmpty(val.Description))
                return string.Empty;
            // A trailing comma is removed first so it is not doubled by the escape below; this
            // also changes the Url on the passed object.
            if (val.Url.EndsWith(","))
                val.Url = val.Url.Substring(0, val.Url.Length - 1);
            // Commas inside the Url are doubled, so that ", " separates it from the description.
            // For example, "a,b" with "Home" gives "a,,b, Home".
            return val.Url.Replace(",", ",,") + ", " + val.Description;
        }

		/// <summary>
		/// The account name (without its claims prefix) of the web's user or group with the given id.
		/// </summary>
		public static string GetIdOfADGroup(this IWeb web, int id)
		{
			var loginName = web.GetUserById(id).LoginName;
			return loginName.Substring(loginName.LastIndexOf('|') + 1);
		}

		/// <summary>
		/// Check if a SharePoint field is a MMS field
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public static bool IsManagedMetadata(this IField field)
		{
			if (string.Compare(field.TypeAsString, "TaxonomyFieldType", true) == 0)
				return true;
			if (string.Compare(field.TypeAsString, "TaxonomyFieldTypeMulti", true) == 0)
				return true;

			return false;
		}
	}
}
