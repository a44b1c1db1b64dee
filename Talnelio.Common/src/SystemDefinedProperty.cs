/*
 * Decides whether a type counts as a built-in contract type by first excluding enums, then
 * switching on its TypeCode for primitives, String and DateTime, then comparing it against a fixed
 * set of framework types.
 */
using System;
using System.Xml;

namespace Talnelio.Common
{
    /// <summary>
    /// This class will intended to mimic the functionality of 
    /// C:\Windows\Microsoft.NET\Framework\v3.0\Windows Communication Foundation\DataContractSerializer.cs
    /// 
    /// </summary>
    public static class SystemDefinedProperty
    {
        /// <summary>
        /// The type must not be null, since reading IsEnum on a null reference throws
        /// NullReferenceException.
        /// </summary>
        public static Boolean IsBuiltInContract(Type type)
        {
            // Needed first because GetTypeCode reports an enum's underlying type, so an int-backed
            // enum would otherwise match Int32 and return true.
            if (type.IsEnum)
                return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;
                // Object, DBNull and Empty type codes reach here. Each test is exact identity, so
                // derived types and other arrays such as Int32[] return false, while the Enum base
                // type itself returns true.
                default:
                    if (type == typeof(Byte[]))
                        return true;
                    if (type == typeof(Object))
                        return false;
                    if (type == typeof(Uri))
                        return true;
                    else if (type == typeof(XmlQualifiedName))
                        return true;
                    else if (type == typeof(TimeSpan))
                        return true;
                    else if (type == typeof(Guid))
                        return true;
                    else if (type == typeof(Enum) || type == typeof(ValueType))
                        return true;
                    else if (type == typeof(Array))
                        return false;
                    else if (type == typeof(XmlElement) || type == typeof(XmlNode[]))
                        return true;
                    else
                        return false;
            }
        }
    }
}
