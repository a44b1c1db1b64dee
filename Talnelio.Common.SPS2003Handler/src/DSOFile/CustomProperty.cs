/*
 * COM interface for one custom document property: its name, its dsoFilePropertyType, a value read
 * and written as a VARIANT, and Remove.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DSOFile
{
    /// <summary>
    /// CustomProperty
    /// A custom property element from the DSOFile CustomProperties collection
    /// </summary>
    [DefaultMember("Value"), TypeIdentifier]
    [Guid("58968145-CF03-4341-995F-2EE093F6ABA3")]
    [ComImport]
    public interface CustomProperty
    {
        [DispId(0x40001)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x40001)] get; }
        [DispId(0x40002)]
        dsoFilePropertyType Type { [DispId(0x40002)] get; }
        /// <summary>
        /// Value is exposed as a get_Value/set_Value pair under DispId 0, the default member named
        /// by DefaultMember, and the setter takes the new value by ref.
        /// </summary>
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall), SpecialName]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value();
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall), SpecialName]
        void set_Value([MarshalAs(UnmanagedType.Struct), In] ref object pvValue);
        [DispId(0x40003)]
        void Remove();
    }
}
