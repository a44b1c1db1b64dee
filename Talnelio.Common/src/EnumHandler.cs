#region Usings

using System;
using System.ComponentModel;
using System.Reflection;

#endregion

namespace Talnelio.Common
{
    public static class EnumHandler
    {
        #region Methods

        /// <summary>
        /// Parses the supplied enum and returns the result.
        /// </summary>
        /// <typeparam name="T">The type name of the enum.</typeparam>
        /// <param name="value">The value to parse.</param>
        /// <param name="output">The output.</param>
        public static bool EnumTryParse<T>(string value, ref T output)
        {
            // Check arguments
            try
            {
                if (value == null)
                {
                    return false;
                }
                output = (T)Enum.Parse(typeof (T), value);
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Gets the enum value from the Description Attribute
        /// </summary>
        public static T GetValueFromDescription<T>(string description) where T : Enum
        {
            // GetFields also returns the instance value__ field, which can match only by name.
            foreach (FieldInfo fi in typeof(T).GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T)fi.GetValue(null);
                }
                else
                {
                    if (fi.Name == description)
                        return (T)fi.GetValue(null);
                }
            }

            throw new ArgumentException(df.bxy(24489), df.bxy(37716));


        }

        #endregion
    }
}
