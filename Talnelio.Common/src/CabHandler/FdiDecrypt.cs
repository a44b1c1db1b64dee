namespace Talnelio.Common.CabHandler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The cabinet library's decrypt record (FDIDECRYPT), passed by reference to FdiDecryptDelegate.
    /// The three native variants share the fields after UserData; DecryptType tells which one
    /// came.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FdiDecrypt
    {
        public FdiDecryptType DecryptType;
        public IntPtr UserData;
        /// <summary>Reserve area of the cabinet, folder or data block.</summary>
        public IntPtr Reserve;
        public short ReserveCount;
        /// <summary>Set id (NewCabinet), folder index (NewFolder) or data pointer part (Decrypt).</summary>
        public short SetIdOrFolder;
        public int CabinetIndex;
    }
}
