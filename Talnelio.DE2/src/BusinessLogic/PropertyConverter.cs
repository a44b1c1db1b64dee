/*
 * Converts a property value from one system type to another, dispatching first on the source
 * property's SystemType and then on the target's. Convert returns the value itself when both types
 * match, a converted value for each supported pair, and null when no mapping exists. CanConvert
 * reuses that table instead of keeping its own: it builds a sample value for the source type and
 * checks whether Convert yields anything. Source types outside the seven handled ones throw
 * DEUnexpectedException in both methods.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic
{
    public static class PropertyConverter
    {
        /// <summary>
        /// The result depends only on the two properties' system types; a target type with no
        /// branch for the source type gives false, while an unhandled source type throws before
        /// Convert is reached.
        /// </summary>
        public static bool CanConvert(InfoItemProperty sourceProperty, InfoItemProperty targetProperty)
        {
            object sourceValue;

            Type sourceType = sourceProperty.SystemType;

            // Each sample value only stands for its type so Convert can report whether a mapping
            // exists; CanConvert is true exactly when Convert returns non-null for it.
            if (sourceType == typeof(Boolean))
                sourceValue = true;
            else if (sourceType == typeof(String))
                sourceValue = "";
            else if (sourceType == typeof(String[]))
                sourceValue = new int[] { 1 };
            else if (sourceType == typeof(Double))
                sourceValue = 1;
            else if (sourceType == typeof(Int64))
                sourceValue = 1;
            else if (sourceType == typeof(DateTime))
                sourceValue = DateTime.MinValue;
            else if (sourceType == typeof(Guid))
                sourceValue = Guid.Empty;
            else
                throw new DEUnexpectedException("SystemType");

            return Convert(sourceProperty, sourceValue,
                targetProperty) != null;
        }

        /// <summary>
        /// Values are cast or turned into strings without a null check, and a same-type pair
        /// returns value as passed in, so a null value in that case comes back as null, the same
        /// result as an unsupported pair.
        /// </summary>
        public static object Convert(InfoItemProperty sourceProperty, object value, InfoItemProperty targetProperty)
        {
            Type sourceType = sourceProperty.SystemType;
            Type targetType = targetProperty.SystemType;

            if (sourceType == typeof(Boolean))
            {
                if (targetType == typeof(Boolean))
                    return value;

                if (targetType == typeof(Double))
                    return (((Boolean)value) ? 1.0 : 0.0);

                // An Int64 target gets a long here (1 or 0).
                if (targetType == typeof(Int64))
                    return (((Boolean)value) ? 1L : 0L);

                // Only a Boolean source maps to an Int32 target, and it gets a boxed int rather
                // than a long.
                if (targetType == typeof(Int32))
                    return (((Boolean)value) ?1:0);
                
                if (targetType == typeof(String))
                    return value.ToString();

                return null;
            }
            else if (sourceType == typeof(String))
            {
                if (targetType == typeof(String))
                    return value;

                // A single string becomes a one-element array, e.g. "x" becomes {"x"}; the reverse
                // direction joins elements instead.
                if (targetType == typeof(String[]))
                    return new String[] { value.ToString() };

                return null;
            }
            else if (sourceType == typeof(String[]))
            {
                if (targetType == typeof(String[]))
                    return value;

                if (targetType == typeof(String))
                {
                    // Elements are joined with "; ", e.g. {"a","b"} becomes "a; b"; an empty array
                    // gives "" and a null element throws.
                    String res = "";
                    foreach (Object element in (IEnumerable)value)
                    {
                        if (res != "")
                            res += "; ";
                        res += element.ToString();
                    }
                    return res;
                }

                return null;
            }
            else if (sourceType == typeof(Double))
            {
                if (targetType == typeof(Double))
                    return value;

                // An Int64 target gets an Int64 conversion result, so values outside the Int64
                // range depend on Utils.Convert's handling.
                if (targetType == typeof(Int64))
                    return Utils.Convert(value, typeof(Int64));

                // Double to string uses the default ToString, so the decimal separator follows the
                // current culture.
                if (targetType == typeof(String))
                    return value.ToString();

                return null;
            }
            else if (sourceType == typeof(Int64))
            {
                if (targetType == typeof(Int64))
                    return value;

                // Int64 to Double is delegated to Utils.Convert, which mirrors the Double-to-Int64
                // branch.
                if (targetType == typeof(Double))
                    return Utils.Convert(value, typeof(Double));

                if (targetType == typeof(String))
                    return value.ToString();

                return null;
            }
            else if (sourceType == typeof(DateTime))
            {
                if (targetType == typeof(DateTime))
                    return value;

                // DateTime.ToString() without a format uses the current culture's short date and
                // long time patterns.
                if (targetType == typeof(String))
                    return value.ToString();

                return null;
            }
            else if (sourceType == typeof(Guid))
            {
                if (targetType == typeof(Guid))
                    return value;

                // Guid.ToString() gives the 36-character hyphenated form.
                if (targetType == typeof(String))
                    return value.ToString();

                return null;
            }
            else
                throw new DEUnexpectedException("SystemType");
        }
    }
}
