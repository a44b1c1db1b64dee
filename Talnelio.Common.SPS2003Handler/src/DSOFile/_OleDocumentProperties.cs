/*
 * COM interface for a document's property store. It is opened by file name with a read-only flag
 * and dsoFileOpenOptions, read through its SummaryProperties and CustomProperties objects, and
 * ended by Close, whose flag defaults to false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DSOFile
{
    [DefaultMember("Name"), TypeIdentifier]
    [Guid("58968145-CF01-4341-995F-2EE093F6ABA3")]
    [ComImport]
    public interface _OleDocumentProperties
    {
        /// <summary>
        /// Because of the default arguments, Open(path) runs with ReadOnly false and
        /// dsoOptionDefault (0).
        /// </summary>
        [DispId(0x10001)]
        void Open([In, MarshalAs(UnmanagedType.BStr)] string sFileName, [In] bool ReadOnly = false, [In] dsoFileOpenOptions Options = dsoFileOpenOptions.dsoOptionDefault);
        [DispId(0x10002)]
        void Close([In] bool SaveBeforeClose = false);
        [DispId(0x10003)]
        bool IsReadOnly { [DispId(0x10003)] get; }
        [DispId(0x10005)]
        void Save();
        [DispId(0x10006)]
        SummaryProperties SummaryProperties { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0x10006)] get; }
        [DispId(0x10007)]
        CustomProperties CustomProperties { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0x10007)] get; }
        /// <summary>
        /// Name carries DispId 0 and is named by DefaultMember, so it is the interface's default
        /// member.
        /// </summary>
        [DispId(0)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }
        [DispId(0x1000a)]
        bool IsOleFile { [DispId(0x1000a)] get; }
    }
}
