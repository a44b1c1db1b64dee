namespace Talnelio.Common.CabHandler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The cabinet library's notification record (FDINOTIFICATION), passed to FdiNotifyDelegate by
    /// pointer; field order sets the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class FdiNotification
    {
        public int cb;
        public IntPtr psz1;
        public IntPtr psz2;
        public IntPtr psz3;
        public IntPtr pv;
        public IntPtr hf;
        public short date;
        public short time;
        public short attribs;
        public short setID;
        public short iCabinet;
        public short iFolder;
        public int fdie;
    }
}
