using System;

namespace Talnelio.Common.LongPath
{
    /// <summary>
    /// These values are Win32 error codes, not bits, despite [Flags]. ORing 2 | 3 gives 3, which is
    /// indistinguishable from ErrorPathNotFound.
    /// </summary>
    [Flags]
    public enum Errors : int
    {
        None = 0x000,
        ErrorFileNotFound = 0x002,
        ErrorPathNotFound = 0x003,
        ErrorAccessDenied = 0x005,
        // Not an error code: asks an enumeration to pass over folders it may not read.
        IgnoreInaccessible = 0x10000,
    }
}
