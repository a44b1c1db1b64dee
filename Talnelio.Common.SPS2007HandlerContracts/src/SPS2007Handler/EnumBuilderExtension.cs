/*
 * Declares marker attributes with no behaviour beyond storing values: IdAttribute keeps the
 * property name passed to its constructor, and SPPropertyAttribute has a settable Name.
 */
using System;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Mark an enum as a set of bitwise identifiers.
	/// </summary>
	public sealed class EnumFlagsAttribute : Attribute
	{
		public static object GetSetValue(string val)
		{
			return Enum.Parse(typeof(object), val);
		}
	}

	public sealed class IdsAttribute : Attribute
	{
	}

	public sealed class NamesAttribute : Attribute
	{
	}

	public sealed class SubObjectsAttribute : Attribute
	{
	}

	public sealed class IdAttribute : Attribute
	{
		public IdAttribute(string realPropName)
		{
			RealPropName = realPropName;
		}

		public string RealPropName { get; set; }
	}

	public sealed class SPPropertyAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
