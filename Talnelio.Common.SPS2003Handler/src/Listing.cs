/*
 * An Item subtype with pass-through constructors and a static helper that turns a Property's raw
 * value into a typed value chosen by its PropertyType, using a default when the value is null or
 * fails to convert.
 */
using System;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class Listing : Item
	{
		#region Constructor
		public Listing()
			: base()
		{
		}

		public Listing(string name, string url, string id)
			: base(name, url, id, null, null)
		{
		}
		public Listing(string name, string url, string id, SPList list)
			: base(name, url, id, list, null)
		{
		}
		public Listing(string name, string url, string id, PropertyCollection properties)
			: base(name, url, id, null, properties)
		{
		}
		public Listing(string name, string url, string id, SPList list, PropertyCollection properties)
			: base(name, url, id, list, properties)
		{
		}
		#endregion //Constructor

		#region Methods

		public static object FormatPropertyValue(Property prop)
		{
			var value = prop.DirectValue;
			var stringValue = value as string;
			switch (prop.Type)
			{
				case PropertyType.Text:
				case PropertyType.Note:
					// Text and Note return the value as a string, or "" when it is null; a
					// non-null value that is not a string yields null because the as-cast fails.
					return value != null ? stringValue : "";

				case PropertyType.Number:
				case PropertyType.Currency:
					try
					{
						// Number and Currency become double, and a null or unconvertible value
						// gives 0.
						return value == null ? 0d : Convert.ToDouble(value);
					}
					catch
					{
						return 0d;
					}
				case PropertyType.Integer:
					try
					{
						// Convert rounds, so 2.7 becomes 3, and values out of int range give 0.
						return value == null ? 0 : Convert.ToInt32(value);
					}
					catch
					{
						return 0;
					}
				case PropertyType.DateTime:
					if (value == null)
					{
						return DateTime.MinValue;
					}
					else
					{
						if (value is string)
						{
							try
							{
								// Strings are parsed with DateTime.Parse under the current
								// culture, and unparseable ones give DateTime.MinValue; values
								// that are not strings are returned unchanged.
								return DateTime.Parse(stringValue);
							}
							catch
							{
								return DateTime.MinValue;
							}
						}

						return value;
					}

				case PropertyType.Boolean:
					if (value == null)
					{
						return false;
					}
					else
					{
						if (value is string)
						{
							try
							{
								// bool.Parse accepts only "true" or "false", ignoring case and
								// surrounding whitespace, so "1" or "yes" gives false.
								return bool.Parse(stringValue);
							}
							catch
							{
								return false;
							}
						}

						return value;
					}
			}

			// Types without a case end up here; a long is narrowed to int, and one outside the int
			// range throws OverflowException, which is not caught.
			if (value is long)
			{
				return Convert.ToInt32(value);
			}
			return value;
		}
		#endregion //Methods

	}
}
