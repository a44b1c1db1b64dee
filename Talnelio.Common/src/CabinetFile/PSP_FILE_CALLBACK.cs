/*
 * Callback shape taking a notification code, a number and two raw pointers, and returning a uint.
 * Unlike the cabinet handler delegates, it has no calling-convention attribute, so marshalling
 * uses the platform default.
 */
using System;

namespace Talnelio.Common.CabinetFile
{
    public delegate uint PSP_FILE_CALLBACK(uint Notification, uint Param1, IntPtr Param2, IntPtr Param3);
}
