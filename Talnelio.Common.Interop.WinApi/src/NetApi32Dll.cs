using System;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// What DsGetDcName returns about a domain controller (DOMAIN_CONTROLLER_INFO).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DOMAIN_CONTROLLER_INFO
    {
        [MarshalAs(UnmanagedType.LPTStr)] public string DomainControllerName;
        [MarshalAs(UnmanagedType.LPTStr)] public string DomainControllerAddress;
        public uint DomainControllerAddressType;
        public Guid DomainGuid;
        [MarshalAs(UnmanagedType.LPTStr)] public string DomainName;
        [MarshalAs(UnmanagedType.LPTStr)] public string DnsForestName;
        public uint Flags;
        [MarshalAs(UnmanagedType.LPTStr)] public string DcSiteName;
        [MarshalAs(UnmanagedType.LPTStr)] public string ClientSiteName;
    }

    /// <summary>
    /// P/Invoke declarations over netapi32 that the common code calls.
    /// </summary>
    public static class NetApi32Dll
    {
        /// <summary>
        /// domainGuid is the GUID's 16 bytes, or null. The returned buffer is freed with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Auto)]
        public static extern int DsGetDcName(string computerName, string domainName, byte[] domainGuid, string siteName, int flags, ref IntPtr domainControllerInfo);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);
    }
}
