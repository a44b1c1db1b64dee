/*
 * Declares a twelve-member enum numbered 0 to 11 and a P/Invoke binding to the Windows Setup API
 * function that walks a cabinet's files, calling the callback for each notification with the given
 * context.
 */
using System.Runtime.InteropServices;

internal enum InternalCode
{
    Code0,
    Code1,
    Code2,
    Code3,
    Code4,
    Code5,
    Code6,
    Code7,
    Code8,
    Code9,
    Code10,
    Code11
}

internal static class SetupApi
{
    public const uint FileInCabinet = 0x00000011;
    public const uint NeedNewCabinet = 0x00000012;
    public const uint FileExtracted = 0x00000013;
    public const uint NoError = 0x00000000;

    /// <summary>
    /// CharSet.Auto selects the Unicode entry point on current Windows.
    /// </summary>
    [DllImport("SetupApi.dll", EntryPoint = "SetupIterateCabinet", CharSet = CharSet.Auto)]
    public static extern bool IterateCabinet(string cabinetFile, uint reserved, Talnelio.Common.CabinetFile.PSP_FILE_CALLBACK callback, uint context);
}
