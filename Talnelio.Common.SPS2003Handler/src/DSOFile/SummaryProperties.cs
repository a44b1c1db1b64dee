/*
 * COM interface for a document's standard summary properties, each a read-write string passed as a
 * BSTR: title, subject, author, keywords, comments, category and company.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DSOFile
{
   /// <summary>
   /// _OleDocumentProperties.SummaryProperties returns this type.
   /// </summary>
   [ComImport, TypeIdentifier]
    [Guid("58968145-CF02-4341-995F-2EE093F6ABA3")]
    public interface SummaryProperties
    {
        /// <summary>
        /// Every member must keep the DispId of its COM definition. The numbers jump from 0x20005
        /// to 0x20013 and 0x2001d, so a new member needs its own defined DispId, not the next free
        /// number.
        /// </summary>
        [DispId(0x20001)]
        string Title { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20001)] get; [DispId(0x20001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x20002)]
        string Subject { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20002)] get; [DispId(0x20002)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x20003)]
        string Author { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20003)] get; [DispId(0x20003)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x20004)]
        string Keywords { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20004)] get; [DispId(0x20004)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x20005)]
        string Comments { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20005)] get; [DispId(0x20005)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x20013)]
        string Category { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x20013)] get; [DispId(0x20013)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x2001d)]
        string Company { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x2001d)] get; [DispId(0x2001d)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
