/*
 * Declares the managed shapes of native callbacks. Each delegate is marked Cdecl, so a function
 * pointer made from it uses the C calling convention, and each string parameter is marshalled as a
 * single-byte ANSI pointer. The Fci file and open-info callbacks carry a ref error code perr and
 * an opaque context pointer pv; the Fdi callbacks carry neither. Any delegate instance handed to
 * native code must stay referenced for as long as the native side may call it, or the collector
 * can free the thunk behind the pointer.
 */
namespace Talnelio.Common.CabHandler
{
    using System;
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileCloseDelegate(IntPtr hf, ref int perr, IntPtr pv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileDeleteDelegate([MarshalAs(UnmanagedType.LPStr)] string pszFile, ref int perr, IntPtr pv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciFileOpenDelegate([MarshalAs(UnmanagedType.LPStr)] string pszFile, int oflag, int pmode, ref int perr, IntPtr pv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileSeekDelegate(IntPtr hf, int dist, int seektype, ref int perr, IntPtr pv);

    /// <summary>
    /// SizeParamIndex=2 sizes the marshalled array from cb, so a native buffer of cb bytes arrives
    /// as a cb-element array; [In] means changes to it are not copied back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileWriteDelegate(IntPtr hf, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] [In] byte[] memory, int cb, ref int perr, IntPtr pv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciGetOpenInfoDelegate([MarshalAs(UnmanagedType.LPStr)] string pszName, ref short pdate, ref short ptime, ref short pattribs, ref int perr, IntPtr pv);

    /// <summary>
    /// pszTempName is a raw pointer to a buffer of cbTempName bytes, not a marshalled string, so
    /// any text must be written into it by hand; the bool return is marshalled as a 4-byte Win32
    /// BOOL by default.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool FciGetTempFileDelegate(IntPtr pszTempName, int cbTempName, IntPtr pv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciMemAllocDelegate(int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FciMemFreeDelegate(IntPtr memory);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciStatusDelegate(FciStatus typeStatus, int cb1, int cb2, IntPtr pv);

    /// <summary>
    /// decrypt is passed by reference, so the callback reads and may write the caller's structure
    /// directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiDecryptDelegate(ref FdiDecrypt decrypt);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileCloseDelegate(IntPtr hf);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FdiFileOpenDelegate([MarshalAs(UnmanagedType.LPStr)] string pszFile, int oflag, int pmode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileSeekDelegate(IntPtr hf, int dist, int seektype);

    /// <summary>
    /// Same array sizing as the Fci write callback: memory gets cb elements, taken from the third
    /// parameter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileWriteDelegate(IntPtr hf, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] [In] byte[] memory, int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FdiMemAllocDelegate(int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FdiMemFreeDelegate(IntPtr memory);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiNotifyDelegate(FdiNotificationType notificationType, FdiNotification notification);
}
