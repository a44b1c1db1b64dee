using System;
using System.Security.Cryptography;
using System.Text;

namespace Talnelio.Common.License
{
    /// <summary>
    /// The machine hash a licence is bound to: the challenge key carries it to the issuer, and it
    /// is the key the licence envelope is encrypted with on this machine.
    /// </summary>
    internal static class MachineKey
    {
        internal static int Generate()
        {
            string machine = Environment.MachineName.ToUpperInvariant() + "|" + Environment.ProcessorCount;
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(machine)), 0);
            }
        }
    }

    public partial class LicensingServiceLicenseKey
    {
        /// <summary>
        /// Generates the local key (the hash of this machine).
        /// </summary>
        public static int GenerateLocalKey()
        {
            return MachineKey.Generate();
        }
    }

    public partial class LicenseKey
    {
        /// <summary>
        /// Generates the local key (the hash of this machine), as the licensing service's key does.
        /// </summary>
        public static int GenerateLocalKey()
        {
            return MachineKey.Generate();
        }
    }
}
