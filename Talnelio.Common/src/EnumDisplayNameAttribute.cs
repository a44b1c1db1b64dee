#region

using System;
using System.Collections.Generic;
using System.Reflection;

#endregion

namespace Talnelio.Common
{
    /// <summary>
    /// At most one display name per enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumDisplayNameAttribute : Attribute
    {
        private string displayName;
        #region Properties

        /// <summary>
        /// Gets and sets the name as it should be displayed in the UI
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Gets the display name associated with a specific <see cref="Enum"/> value
        /// </summary>
        public static string GetDisplayName(Enum enumValue)
        {
            FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
            if (field != null)
            {
                object[] attributes = field.GetCustomAttributes(typeof (EnumDisplayNameAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    return ((EnumDisplayNameAttribute)attributes[0]).DisplayName;
                }
            }
            return enumValue.ToString();
        }

        /// <summary>
        /// Gets a dictionary of the values in an enum type's display names
        /// </summary>
        public static Dictionary<object, string> GetDisplayNames(Type enumType)
        {
            var map = new Dictionary<object, string>();
            foreach (Object value in Enum.GetValues(enumType))
            {
                FieldInfo field = enumType.GetField(value.ToString());
                if (field != null)
                {
                    object[] attributes = field.GetCustomAttributes(typeof (EnumDisplayNameAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        map[value] = ((EnumDisplayNameAttribute)attributes[0]).DisplayName;
                        continue;
                    }
                }
                map[value] = value.ToString();
            }
            return map;
        }

        #endregion
    }
}
