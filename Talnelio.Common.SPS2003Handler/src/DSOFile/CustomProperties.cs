/*
 * COM interface over the DSOFile collection of a document's custom properties, each element being
 * a CustomProperty. The collection can be counted, walked with foreach, indexed and extended with
 * Add.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DSOFile
{
    /// <summary>
    /// TypeIdentifier with this Guid lets the runtime treat the interface as the same type as any
    /// other declaration of this COM interface.
    /// </summary>
    [ComImport, Guid("58968145-CF04-4341-995F-2EE093F6ABA3"), TypeIdentifier]
    public interface CustomProperties : IEnumerable
    {
        [DispId(0x30001)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x30001)] get; }
        
        /// <summary>
        /// The custom marshaler turns the COM enumerator returned for DispId -4 into a .NET
        /// IEnumerator, which is what lets foreach walk the collection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
        
        [DispId(0x30002)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        CustomProperty Add([MarshalAs(UnmanagedType.BStr), In] string sPropName, [MarshalAs(UnmanagedType.Struct), In] ref object Value);

        [DispId(0)]
        CustomProperty this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
