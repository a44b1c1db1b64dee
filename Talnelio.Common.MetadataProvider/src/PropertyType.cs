/*
 * Lists the kinds of value a property can hold.
 */
using System;

namespace Talnelio.Common.MetadataProvider
{
	public enum PropertyType
	{
		Bool,
		DateTime,
		Integer,
		Number,
		Text,
		User,
		Undefined,
		MoneyProperty,
		// The providers name the same kinds in their own words.
		Boolean = Bool, Flag = Bool, Date = DateTime, Datetime = DateTime, Int = Integer,
		/// <summary>
		/// Aliases share their target's value, so NumberProperty equals Integer, not Number.
		/// </summary>
		Float = Number, Real = Number, Decimal = Number, String = Text, Person = User, PersonName = User,
		Binary = Undefined,
		StringProperty = Text, DateProperty = DateTime, NumberProperty = Integer, DoubleProperty = Number,
		BooleanProperty = Bool
	}
}
