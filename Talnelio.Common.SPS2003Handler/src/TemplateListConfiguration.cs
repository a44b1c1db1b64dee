/*
 * Builds a list template configuration either from explicit values or by copying another
 * ListTemplate and then overriding its URL, title and root-web flag.
 */
using System;
using System.ComponentModel;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class TemplateListConfiguration : ListTemplate
	{
		public TemplateListConfiguration() : this(null, null, 0, false, false, null)
		{
		}

		public TemplateListConfiguration(string title, string listUrl, int type, bool rootWebOnly, bool requireCheckOut, PropertyCollection properties)
		{
			Title = title;
			Url = listUrl;
			ServerTemplate = type;
			RootWebOnly = rootWebOnly;
			Properties = properties;
		    RequireCheckout = requireCheckOut;
		}

		public TemplateListConfiguration(ListTemplate lt, string url, string title, bool rootWebOnly)
		{
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(lt))
			{
				// Copies each property that TypeDescriptor reports for lt onto this instance
				// before the overrides below.
				property.SetValue(this, property.GetValue(lt));
				
			}
            // Stays true only when both the argument and the source template are true.
            RootWebOnly = rootWebOnly && lt.RootWebOnly;
			// A null url or title falls back to the source template's value.
			Url = url ?? lt.Url;
			Title = title ?? lt.Title;
		}

	}
}
