using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Talnelio.Common.Windows.PropertyGrid
{
	/// <summary>
	/// Tells the choice converter whether only the listed values may be chosen.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class ExclusiveValuesAttribute : Attribute
	{
		private readonly bool _exclusive;

		public ExclusiveValuesAttribute(bool exclusive)
		{
			_exclusive = exclusive;
		}

		public bool Exclusive
		{
			get { return _exclusive; }
		}
	}

	/// <summary>
	/// A drop-down of the values in the property's StandardValuesCollectionAttribute; its
	/// ExclusiveValuesAttribute tells whether other text may be typed.
	/// </summary>
	public class ChoiceTypeConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			ExclusiveValuesAttribute exclusive = FindAttribute<ExclusiveValuesAttribute>(context);
			return exclusive != null && exclusive.Exclusive;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollectionAttribute values = FindAttribute<StandardValuesCollectionAttribute>(context);
			return new StandardValuesCollection(values != null ? values.StandardValuesCollection : new string[0]);
		}

		private static T FindAttribute<T>(ITypeDescriptorContext context) where T : Attribute
		{
			if (context == null || context.PropertyDescriptor == null)
				return null;
			return context.PropertyDescriptor.Attributes.OfType<T>().FirstOrDefault();
		}
	}

	/// <summary>
	/// A double converter that shows a missing value as empty text and reads empty text back as
	/// no value.
	/// </summary>
	public class DoubleConverterWithNullSupport : DoubleConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null && text.Trim().Length == 0)
				return null;
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value == null && destinationType == typeof(string))
				return string.Empty;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
