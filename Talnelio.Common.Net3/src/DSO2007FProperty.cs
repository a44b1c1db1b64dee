/*
 * Holds a named property whose type is fixed at construction and whose value can change, reading a
 * null Text value back as an empty string.
 */
using System;
namespace Talnelio.Common
{
	public class DSO2007FProperty
	{
		private readonly string name;

		private object value;

		private readonly TzDso2007.PropertyTypes type;

		public DSO2007FProperty(string name, TzDso2007.PropertyTypes type, object val)
		{
			this.name = name;
			this.type = type;
			this.value = val;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public TzDso2007.PropertyTypes Type
		{
			get
			{
				return this.type;
			}
		}

		public object Value
		{
			get
			{
				// Only reads are substituted: the field itself stays null, so a Text property set
				// to null still reads as an empty string.
				if (this.value == null && this.type == TzDso2007.PropertyTypes.Text)
				{
					return "";
				}
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
	}
}
