using System;

namespace Talnelio.Common.MetadataProvider
{
	/// <summary>
	/// Value kinds a Property can hold; Undefined covers anything else.
	/// </summary>
	public enum PropertyType
	{
		Bool,
		DateTime,
		Integer,
		Number,
		Text,
		User,
		Undefined
	}
}
